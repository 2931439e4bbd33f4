/*
 * Binds the SFX and music sliders to AudioControl: Start loads the current volumes into them, and
 * the setters push slider values back.
 */
using UnityEngine;

public class Settings : MonoBehaviour {

	public UnityEngine.UI.Slider SFXSlider;
	public UnityEngine.UI.Slider MusicSlider;

	private bool changedSFX;

	// Use this for initialization
	void Start () {
		SFXSlider.value = AudioControl.Singleton.GetSFXVolume();
		MusicSlider.value = AudioControl.Singleton.GetMusicVolume();
	}

	public void SetSFXVolume () {
		AudioControl.Singleton.SetSFXVolume (SFXSlider.value);
		changedSFX = true;
	}

	/// <summary>
	/// Plays one sample sound when an SFX drag ends, and only if the volume changed during that
	/// drag; clearing changedSFX makes the next drag start fresh.
	/// </summary>
	public void FinishSFXDrag ()
	{
		if (changedSFX)
		{
			AudioControl.Singleton.PlayOneShot (AudioControl.SoundType.ARROW);
			changedSFX = false;	
		}
	}

	public void SetMusicVolume () {

		AudioControl.Singleton.SetMusicVolume (MusicSlider.value);

	}
}
