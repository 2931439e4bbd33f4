/*
 * Sets the attached UI Text or TextMesh to a translated string on Start, using TranslationManager
 * and a font size taken from the inspector or from the Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelTranslator : MonoBehaviour {

    public TranslationManager.TranslationType CurrentStringIndex;
    public bool Header = true;
    /// <summary>
    /// -1 means no fixed size. For a UI Text it is replaced on Start by the best-fit maximum or the
    /// current font size.
    /// </summary>
    public int FixedFontSize = -1;

	// Use this for initialization
	public void Start()
    {

        Text text = GetComponent<Text>();
        if (text == null)
        {
            TextMesh textMesh = GetComponent<TextMesh>();
            string translated = TranslationManager.Singleton.GetTranslatedMeshString(CurrentStringIndex, textMesh, Header, FixedFontSize);            
            textMesh.text = translated;
        }
        else
        {
            CanvasScaler scaler = GetComponentInParent<CanvasScaler>();
            if (FixedFontSize == -1)
            {
                if (text.resizeTextForBestFit)
                {
                    FixedFontSize = text.resizeTextMaxSize;
                }
                else
                {
                    FixedFontSize = text.fontSize;
                }
            }

            // The size is scaled by the canvas scaler's x scale. For example, 30 at scale 0.5
            // passes 15. With no scaler, -1 is passed.
            int fixedSize = FixedFontSize == -1 || scaler == null ? -1 : (int)(FixedFontSize * scaler.transform.localScale.x);
            string translated = TranslationManager.Singleton.GetTranslatedString(CurrentStringIndex, text, Header, fixedSize);
            text.text = translated;

            if (scaler != null)
            {
                // Only with a scaler, the stored size is overwritten with the font size the Text
                // holds after translation.
                FixedFontSize = text.fontSize;
            }
        }
	}
}
