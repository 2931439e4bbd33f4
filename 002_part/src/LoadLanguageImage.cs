/*
 * Loads a language-specific image from Resources when the component starts, and shows it in a
 * RawImage once loading finishes and enough time has passed since the level loaded. After showing
 * it, the component enables follow-up behaviours and plays an optional sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadLanguageImage : MonoBehaviour
{
	public string english;
	public string spanish;
	public string french;
	public string italian;
	public string japanese;
	public string korean;
	public string portugese;
	public string russian;
	public string turkish;

	public RawImage targetImage;

	public MonoBehaviour[] activateOnceLoaded;

	/// <summary>
	/// Compared against Time.timeSinceLevelLoad, not against when loading began. If the level has
	/// already run longer than this, the texture appears as soon as it loads.
	/// </summary>
	public float delay;

	public AudioSource audio;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine ("LoadImage");
	}

	IEnumerator LoadImage ()
	{
		ResourceRequest rr;

		switch (TranslationManager.Singleton.GetCurrentLanguage())
		{
			case SystemLanguage.English:
				rr = Resources.LoadAsync (english);
				break;
			case SystemLanguage.French:
				rr = Resources.LoadAsync (french);
				break;
			case SystemLanguage.Italian:
				rr = Resources.LoadAsync (italian);
				break;
			case SystemLanguage.Russian:
				rr = Resources.LoadAsync (russian);
				break;
			case SystemLanguage.Turkish:
				rr = Resources.LoadAsync (turkish);
				break;
			case SystemLanguage.Portuguese:
				rr = Resources.LoadAsync (portugese);
				break;
			case SystemLanguage.Spanish:
				rr = Resources.LoadAsync (spanish);
				break;
			case SystemLanguage.Japanese:
				rr = Resources.LoadAsync (japanese);
				break;
			case SystemLanguage.Korean:
				rr = Resources.LoadAsync (korean);
				break;
			// Languages with no field of their own fall back to the English path.
			default:
				rr = Resources.LoadAsync (english);
				break;
		}
			
		while (!rr.isDone)
		{
			yield return null;
		}

		// A null asset, such as from a wrong path, leaves the image untouched and enables and
		// plays nothing.
		if (rr.asset != null)
		{
			while (Time.timeSinceLevelLoad < delay)
			{
				yield return null;
			}
			// The as-cast gives a null texture if the asset loaded is not a Texture.
			targetImage.texture = rr.asset as Texture;
			// The image itself is enabled only inside this check, so it stays as it was when the
			// array is null.
			if (activateOnceLoaded != null)
			{
				targetImage.enabled = true;
				foreach(MonoBehaviour m in activateOnceLoaded)
				{
					m.enabled = true;
				}
			}
			if (audio != null)
			{
				audio.Play ();
			}
		}
	}
}
