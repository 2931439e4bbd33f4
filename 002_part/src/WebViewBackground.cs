/*
 * Closes the current web page when Escape, which is also the Android back key, is released.
 */
using UnityEngine;

public class WebViewBackground : MonoBehaviour {

	public ShowWebText currentWebText;
	void Update () {
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			CloseCurrent ();
		}
	}
	
	public void CloseCurrent ()
	{
		// currentWebText must already be set, normally by ShowWebText.ShowPage.
		currentWebText.ClosePage ();
	}
}
