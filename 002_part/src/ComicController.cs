/*
 * Plays a comic slideshow from a Resources prefab named by the static PrefabName, hands this
 * scene's image, text, slider, canvas and audio sources to the prefab's SlideShow, then moves on
 * to SceneOnCompletion. While the slides run, LoadLevel preloads that scene with activation held
 * back and waits for the completed flag, which OnComplete sets when the slideshow finishes or
 * Escape is released. The final boss comic skips the preload; its completion switches PrefabName
 * to the ending comic and reruns Start after a short delay. Both statics keep their values across
 * scene loads, and DebugConsole.Reset sets them back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class ComicController : MonoBehaviour 
{
    public static string PrefabName = "Comic1_Intro";
    public static string SceneOnCompletion = "MainInGame";

    public RawImage TargetImage;
    public Text SpeechBubble;
    public Button NextButton;
    public Button PreviousButton;
    public RectTransform CountDownSlider;
    public CanvasGroup CanvasObjects;
    public AudioSource VoAudioSource;
    public AudioSource AmbienceAudioSource;
    public Image Flash;

    private bool completed;
    private SlideShow slideShow;

    void Start()
    {
        AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.COMICS, 1.5f, 0.1f);

        var prefab = Resources.Load<GameObject>(PrefabName);
        // The asset is deactivated before Instantiate, so the copy starts inactive and its
        // components do not run until every field below is filled; it is activated at the end of
        // Start.
        prefab.SetActive(false);
        prefab = Instantiate(prefab);
        slideShow = prefab.GetComponent<SlideShow>();
        slideShow.TargetImage = TargetImage;
        slideShow.SpeechBubble = SpeechBubble;
        slideShow.CounterDownSlider = CountDownSlider;
        slideShow.CanvasObjects = CanvasObjects;
        slideShow.VoAudioSource = VoAudioSource;
        // Voice lines use the SFX volume and ambience uses the music volume, read once here, so a
        // volume change during the comic does not reach these sources.
        slideShow.VoAudioSource.volume = AudioControl.Singleton.GetSFXVolume();
        slideShow.AmbienceAudioSource = AmbienceAudioSource;
        slideShow.AmbienceAudioSource.volume = AudioControl.Singleton.GetMusicVolume();
        slideShow.onComplete = OnComplete;

        NextButton.onClick.AddListener(() =>
        {
            slideShow.NextSlide();
            // Flash on each Next press: wait 0.05 s, fade to opaque over 0.05 s, hold 0.05 s, then
            // fade out over 0.4 s, about half a second in all.
            var seq = DOTween.Sequence();
            seq.AppendInterval(0.05f);
            seq.Append(Flash.DOFade(1, 0.05f));
            seq.AppendInterval(0.05f).OnComplete(() =>
            {
                Flash.DOFade(0, 0.4f);
            });
        });

        if (PrefabName != "Comic5_FinalBoss")
        {
            StartCoroutine(LoadLevel());
        }

        prefab.SetActive(true);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnComplete();
        }
    }

    IEnumerator LoadLevel()
    {
        AsyncOperation asyncLoad = Application.LoadLevelAsync(SceneOnCompletion);
        // With activation off, the load stops short of switching scenes, so the comic keeps
        // playing until completed is set and Loading takes over the operation.
        asyncLoad.allowSceneActivation = false;

        while (!completed)
        {
            yield return null;
        }

        AudioControl.Singleton.ToggleBackingMusic(true);
        Loading.Singleton.AttachToExistingAsyncLoad(SceneOnCompletion, asyncLoad);
        if (SceneOnCompletion == "MainInGame")
        {
            AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_SCHOOL, 2.0f, -1.0f);
        }
    }

    public void OnComplete()
    {
        if (PrefabName == "Comic5_FinalBoss")
        {
            Loading.Singleton.DontLoad = true;
            Loading.Singleton.gameObject.SetActive(true);
            // Once PrefabName is switched, the ending comic that LoadSecondCinematic starts goes
            // down the normal path through LoadLevel.
            PrefabName = "Comic6_CompletedGame";
            Destroy(slideShow);
            StartCoroutine("LoadSecondCinematic");
        }
        else
        {
            completed = true;
        }
    }

    IEnumerator LoadSecondCinematic()
    {
        yield return new WaitForSeconds(0.5f);
        // On this rerun PrefabName is no longer the final boss comic, so SceneOnCompletion gets
        // preloaded. A click or Escape in the wait must not complete it, and Start adds its Next
        // listener again.
        completed = false;
        NextButton.onClick.RemoveAllListeners();
        Start();
    }
}
