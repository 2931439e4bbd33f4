// Stand-in for Area730.Notifications (Android local notifications): scheduled and cancelled notifications are recorded.
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class Notification
    {
        public int id;
        public string title;
        public string body;
        public long delay;
        public bool repeating;
        public bool alertOnlyOnce;
        public string smallIcon;
        public bool autoCancel;
    }

    public class NotificationBuilder
    {
        private readonly Notification notification = new Notification();

        public NotificationBuilder(int id, string title, string body)
        {
            notification.id = id;
            notification.title = title;
            notification.body = body;
        }

        public NotificationBuilder setDelay(long delayMs) { notification.delay = delayMs; return this; }
        public NotificationBuilder setRepeating(bool repeating) { notification.repeating = repeating; return this; }
        public NotificationBuilder setAlertOnlyOnce(bool alertOnlyOnce) { notification.alertOnlyOnce = alertOnlyOnce; return this; }
        public NotificationBuilder setSmallIcon(string icon) { notification.smallIcon = icon; return this; }
        public NotificationBuilder setAutoCancel(bool autoCancel) { notification.autoCancel = autoCancel; return this; }

        public Notification build()
        {
            Notification n = notification;
            return new Notification { id = n.id, title = n.title, body = n.body, delay = n.delay, repeating = n.repeating, alertOnlyOnce = n.alertOnlyOnce, smallIcon = n.smallIcon, autoCancel = n.autoCancel };
        }
    }

    public static class AndroidNotifications
    {
        public static readonly List<Notification> Scheduled = new List<Notification>();
        public static readonly List<int> Cancelled = new List<int>();
        public static readonly List<int> Cleared = new List<int>();

        /// <summary>
        /// Unlike the real plugin, which keeps no such lists, Scheduled, Cancelled and Cleared are
        /// emptied each time Engine.ResetHooks runs its handlers.
        /// </summary>
        static AndroidNotifications()
        {
            UnityEngine.Engine.ResetHooks += () => { Scheduled.Clear(); Cancelled.Clear(); Cleared.Clear(); };
        }

        public static void scheduleNotification(Notification notification) { Scheduled.Add(notification); }
        public static void cancelNotification(int id) { Cancelled.Add(id); }
        public static void clear(int id) { Cleared.Add(id); }
    }
}
