using UnityEngine;

/// <summary>
/// Persistent click sound for UI elements that are not Buttons wired to AudioControl themselves.
/// </summary>
public class UiSounds : MonoBehaviour
{
    public static UiSounds Singleton;

    void Awake()
    {
        if (Singleton == null)
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Singleton != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (Singleton == this)
            Singleton = null;
    }

    public void PlayButtonClick()
    {
        if (AudioControl.Singleton)
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
    }
}
