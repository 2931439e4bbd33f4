/*
 * Before Start runs, Awake records whether the Text used best-fit. Start then picks a font size
 * from the Text, or uses -1 for a TextMesh or dynamic sizing, and passes it to
 * TranslationManager.Singleton.SetFont.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoFontSetter : MonoBehaviour {
	public bool ForceDynamic;
	public int FixedFontSize = -1;
	public bool Header = true;

	//ugh, need to remember if the default was bestfit
	public bool wasBestFit = false;

	public AutoFontSetter() {
	}

	public void Awake() {
		var text = GetComponent<Text>();
		if (text != null) {
			if(text.resizeTextForBestFit) {
				//set this!
				wasBestFit = true;
			}
		}

	}

	void Start() {
		var text = GetComponent<Text>();
		if (text == null) {
			var mesh = GetComponent<TextMesh>();
			TranslationManager.Singleton.SetFont(mesh, Header, FixedFontSize);
		}
		else {
			var canvasScaler = GetComponentInParent<CanvasScaler>();
			// With no fixed size set, the size comes from the Text's best-fit maximum or its plain
			// font size.
			if (FixedFontSize == -1 && !ForceDynamic) {
				if(text.resizeTextForBestFit) {
					FixedFontSize = text.resizeTextMaxSize;
				} else {
					FixedFontSize = text.fontSize;
				}
			}
			// Scaled by the canvas's x scale, so 20 at scale 0.5 gives 10.
			int adjustedFontSize = FixedFontSize == -1 || canvasScaler == null ? -1 : (int)(FixedFontSize * canvasScaler.transform.localScale.x);
			if(ForceDynamic) {
				adjustedFontSize = -1;
			}

			TranslationManager.Singleton.SetFont(text, Header, adjustedFontSize);
			if (canvasScaler != null && !ForceDynamic) {
				// Keeps the font size the Text has after SetFont.
				FixedFontSize = text.fontSize;
			}
		}
	}
}
