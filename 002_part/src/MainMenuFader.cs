/*
 * The static doFade is shared by all instances and outlives scene loads. Only the first Start
 * fades the RawImage from opaque white to clear after the delay; later ones start fully
 * transparent.
 */
using UnityEngine;
using DG.Tweening;

public class MainMenuFader : MonoBehaviour
{
    public float duration = 1.0f;
    public float delay = 1.0f;

	// Use this for initialization
	void Start () 
    {
        if (doFade) //fade in
        {
            GetComponent<UnityEngine.UI.RawImage>().color = new Color(1f, 1f, 1f, 1f);
            Sequence fade = DOTween.Sequence();
            fade.AppendInterval(delay);
            fade.Append(GetComponent<UnityEngine.UI.RawImage>().DOFade(0, duration));
            doFade = false;
        }
        else//stay hidden
        {
            GetComponent<UnityEngine.UI.RawImage>().color = new Color(1f, 1f, 1f, 0f);
        }
	}

    public static bool doFade = true;
}
