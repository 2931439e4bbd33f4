/*
 * Shows a web page in a UniWebView that is added to this object, inset from top and bottom, over a
 * WebViewBackground that handles closing with the back key. The remote url is tried first; if it
 * fails, a bundled page built from localFile is tried instead. The background appears only once
 * some page has loaded. Loading.waitForWebView stays set until one of the two attempts ends.
 */
using UnityEngine;


public class ShowWebText : MonoBehaviour {

	public string localFile;
	public string url;
	private UniWebView webView;
	public WebViewBackground background;

	public void ShowPage () {

		// Registers this as the page the background will close.
		background.currentWebText = this;

		Loading.Singleton.waitForWebView = true;
		Loading.Singleton.DontLoad = true;
		Loading.Singleton.LoadLevel(string.Empty, false);

		webView = gameObject.AddComponent<UniWebView>();
		webView.OnWebViewShouldClose += OnWebViewShouldClose;

		// Top and bottom insets are each 15% of screen height, so a 1080 px tall screen gives 162
		// px each.
		webView.insets.top = (int)(Screen.height * 0.15);
		webView.insets.left = 0;
		webView.insets.right = 0;
		webView.insets.bottom = webView.insets.top;
		webView.backButtonEnable = true;

		webView.OnLoadComplete += OnLoadComplete;
		webView.Load (url);
	}

	public void ClosePage ()
	{
		if(webView != null)
		{
			webView.Hide();
			if (webView != null)
			{
				Destroy (webView);
			}
			webView = null;
		}
		background.gameObject.SetActive (false);
	}

	private bool OnWebViewShouldClose(UniWebView webView) {
		background.gameObject.SetActive (false);
		return true;
	}

	private void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
		// Each handler unsubscribes itself, so the fallback load doesn't re-enter this method.
		webView.OnLoadComplete -= OnLoadComplete;
		if (success) {
			Loading.Singleton.waitForWebView = false;
			background.gameObject.SetActive (true);
			webView.Show();
		} 
		else 
		{
			webView.OnLoadComplete += OnLoadCompleteLocal;
			// localFile is appended straight after the fixed asset prefix with no separator added.
			webView.Load ("file:///android_asset/Android" + localFile);
			Debug.LogError("Something wrong in webview loading: " + errorMessage);
		}
	}

	private void OnLoadCompleteLocal(UniWebView webView, bool success, string errorMessage) {
		webView.OnLoadComplete -= OnLoadCompleteLocal;
		Loading.Singleton.waitForWebView = false;
		if (success) {
			background.gameObject.SetActive (true);
			webView.Show();
		} 
		else 
		{
			background.gameObject.SetActive (false);
			Debug.LogError("Something wrong in (local) webview loading: " + errorMessage);
		}
	}

}
