// Stand-in for the Upsight ads/analytics SDK: sends nothing; content requests do nothing.
using System;
using System.Collections.Generic;

public static class Upsight
{
    public static void init(string appToken, string appSecret, string gcmProjectNumber)
    {
    }

    public static void registerForPushNotifications()
    {
    }

    public static void requestAppOpen()
    {
    }

    public static void sendContentRequest(string placementID, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions = null)
    {
    }
}

public static class UpsightManager
{
    public static event Action<int> badgeCountRequestSucceededEvent;
    public static event Action<string, string> contentRequestFailedEvent;

    static UpsightManager()
    {
        UnityEngine.Engine.ResetHooks += () => { badgeCountRequestSucceededEvent = null; contentRequestFailedEvent = null; };
    }
}
