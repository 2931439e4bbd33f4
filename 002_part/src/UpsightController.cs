/*
 * Starts the Upsight SDK once and keeps this object across scene loads, except on devices whose
 * model name passes IsAmazonDevice, where no Upsight calls are made and the object is not kept. On
 * every resume it repeats the app-open request.
 */
using UnityEngine;

public class UpsightController : MonoBehaviour 
{
	public string gcmProjectNumber;
	
	// Separate app keys for Android and iOS because they can't co-habitate an app version == less DAU
	public string androidAppToken = "YOUR_ANDROID_APP_TOKEN";
	public string androidAppSecret = "YOUR_ANDROID_APP_SECRET";
	public string iosAppToken = "YOUR_IOS_APP_TOKEN";
	public string iosAppSecret = "YOUR_IOS_APP_SECRET";

	/// <summary>
	/// Holds the latest badge count from a successful request, and -1 until one arrives.
	/// </summary>
	private int _moreGamesBadgeCount = -1;

	public static bool IsAmazonDevice ()
	{
		// The check ignores case because the model string is lowercased before each substring
		// test.
		if (SystemInfo.deviceModel.ToLower ().Contains ("kindle") || SystemInfo.deviceModel.ToLower ().Contains ("amazon"))
			return true;
		return false;
	}

	void Start()
	{
		if (IsAmazonDevice () == true)
		{
			return;
		}
				
		// Initialize Upsight SDK
		Upsight.init(androidAppToken, androidAppSecret, gcmProjectNumber);
		// The handlers go on static UpsightManager events and are attached before the first
		// requests are sent.
		UpsightManager.badgeCountRequestSucceededEvent += (int badgeCount) =>{
			_moreGamesBadgeCount = badgeCount;
			Debug.Log("metadata request contained a badge with count: " + _moreGamesBadgeCount);
		};

		UpsightManager.contentRequestFailedEvent += OnRequestFailed;
		// Register for notifications
		Upsight.registerForPushNotifications();

		// Optional: Send a app_open event for the session_*/activity report
		Upsight.requestAppOpen();

		// Reached only when the device check fails, so on matching devices this object is unloaded
		// along with its scene.
		DontDestroyOnLoad (gameObject);
	}
	
	void OnRequestFailed (string placement, string error)
	{
		Debug.LogError("Upsight placement request failed: " + placement + " error: " + error);
	}
	
	// Record app_open events for the session_*/activity report
	void OnApplicationPause(bool pauseStatus)
	{
		if (IsAmazonDevice () == true)
		{
			return;
		}

		// A pauseStatus of false means the app is resuming.
		if (!pauseStatus) { Upsight.requestAppOpen(); }
	}
}
