// Stand-in for UniWebView (web view component): nothing is shown and every load fails at once (no network here).
using UnityEngine;

public class UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;
}

public class UniWebView : MonoBehaviour
{
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event LoadCompleteDelegate OnLoadComplete;

    private UniWebViewEdgeInsets _insets = new UniWebViewEdgeInsets();
    public UniWebViewEdgeInsets insets { get { return _insets; } set { _insets = value; } }

    public bool backButtonEnable = true;
    public string url;
    public bool shown;

    public void Load(string url)
    {
        this.url = url;
        // Here Load fails inside the call, so the handler runs before Load returns; the real
        // UniWebView loads the page and reports completion later.
        if (OnLoadComplete != null)
            OnLoadComplete(this, false, "No network: cannot load " + url);
    }

    public void Show()
    {
        shown = true;
    }

    public void Hide()
    {
        shown = false;
    }
}
