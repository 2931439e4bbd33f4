using System;
using UnityEngine;
using Boomlagoon.JSON;
using DG.Tweening;

/// <summary>
/// Persistent owner of the tutorials: the tutorial mission and the HQ walkthrough. Progress is the
/// json ("InGameCompleted", "HqComplete"), kept in PlayerPrefs "TutorialProgress". The prompts are
/// PopUp (mission) and HQPopUp (HQ), under WindowGroup, which the pause menu fades.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    public enum TutorialType
    {
        BATTLE,
        MOVEMENT,
        STEALTH,
        MISSION
    }

    [Serializable]
    public struct TutorialDetails
    {
        public TranslationManager.TranslationType TranslatedPopUpText;
        public TranslationManager.TranslationType TranslatedTitle;
        public GameObject Animation;
    }

    public static TutorialManager Singleton;

    public TutorialPopUp PopUp;
    public TutorialPopUp HQPopUp;
    public CanvasGroup WindowGroup;
    public TutorialObjective TutorialObjective;

    /// <summary>
    /// A tutorial or reward pop-up owns input while this is set.
    /// </summary>
    [NonSerialized]
    public bool TutorialPause;
    [NonSerialized]
    public bool PlayingHQTut;
    [NonSerialized]
    public bool PlayedTutorial;
    [NonSerialized]
    public TutorialTrigger CurrentTrigger;

    public JSONObject json;

    private bool inGameTutorialRunning;
    private const string PROGRESS_KEY = "TutorialProgress";
    private const float FADE_TIME = 0.3f;

    /// <summary>
    /// False while a prompt is fading in or out.
    /// </summary>
    public bool CanSafelyPause
    {
        get { return !(PopUp && PopUp.Animating) && !(HQPopUp && HQPopUp.Animating); }
    }

    void Awake()
    {
        if (Singleton == null)
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            LoadProgress();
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

    private void LoadProgress()
    {
        json = JSONObject.Parse(PlayerPrefs.GetString(PROGRESS_KEY, ""));
        if (json == null)
        {
            json = new JSONObject();
            json.Add("InGameCompleted", false);
            json.Add("HqComplete", false);
        }
    }

    private void SaveProgress()
    {
        PlayerPrefs.SetString(PROGRESS_KEY, json.ToString());
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True while the tutorial mission has not been completed. With loadLevel set the caller is
    /// loading it now.
    /// </summary>
    public bool LoadTutorialLevel(bool loadLevel)
    {
        bool due = !json.GetBoolean("InGameCompleted");
        if (due && loadLevel)
        {
            PlayedTutorial = true;
            inGameTutorialRunning = true;
            CurrentTrigger = null;
        }
        return due;
    }

    /// <summary>
    /// Readies the mission prompt once the tutorial map is loaded.
    /// </summary>
    public void SetUpInGameWindow()
    {
        inGameTutorialRunning = true;
        if (HQPopUp)
            HQPopUp.ClearWindows();
        if (PopUp)
            PopUp.ClearWindows();
        ShowWindowGroup();
    }

    /// <summary>
    /// Without setState it only answers whether the HQ walkthrough is still to be played, and
    /// marks it as playing if so. With setState it stores playing (false = done).
    /// </summary>
    public bool SetHQTutorialState(bool setState, bool playing = true)
    {
        if (setState)
        {
            json.Add("HqComplete", !playing);
            SaveProgress();
            PlayingHQTut = playing;
        }

        bool pending = !json.GetBoolean("HqComplete");
        if (pending && !PlayingHQTut)
        {
            PlayingHQTut = true;
            if (PopUp)
                PopUp.ClearWindows();
            ShowWindowGroup();
        }
        return pending;
    }

    /// <summary>
    /// Moves the current trigger on when it is of the kind the player just practised. MISSION moves
    /// a plain (mission) trigger on.
    /// </summary>
    public void UpdateCurrentTutorial(TutorialType type)
    {
        if (!CurrentTrigger)
            return;

        bool matches;
        switch (type)
        {
            case TutorialType.BATTLE:
                matches = CurrentTrigger is BattleTrigger;
                break;
            case TutorialType.MOVEMENT:
                matches = CurrentTrigger is MovementTrigger;
                break;
            case TutorialType.STEALTH:
                matches = CurrentTrigger is StealthTrigger;
                break;
            default:
                matches = !(CurrentTrigger is BattleTrigger || CurrentTrigger is MovementTrigger || CurrentTrigger is StealthTrigger || CurrentTrigger is HqTrigger);
                break;
        }

        if (matches)
            CurrentTrigger.UpdateTutorial();
    }

    /// <summary>
    /// The pause menu fades the prompts out while it is open and back in when it closes.
    /// </summary>
    public void FadeWindow(bool fadeIn)
    {
        if (!WindowGroup)
            return;

        WindowGroup.DOKill();
        WindowGroup.blocksRaycasts = fadeIn;
        WindowGroup.DOFade(fadeIn ? 1 : 0, FADE_TIME);
    }

    /// <summary>
    /// Closes the prompts at once when leaving the tutorial's scene. Leaving the tutorial mission
    /// this way (its final loot) completes it.
    /// </summary>
    public void HideWindow()
    {
        if (PopUp)
            PopUp.ClearWindows();
        if (HQPopUp)
            HQPopUp.ClearWindows();

        if (inGameTutorialRunning)
            CompleteInGameTutorial();

        CurrentTrigger = null;
        PlayingHQTut = false;
        TutorialPause = false;
    }

    /// <summary>
    /// The Finish button of the tutorial mission's last prompt.
    /// </summary>
    public void FinishTutorial()
    {
        HideWindow();
        PauseMenu.Paused = false;
        Loading.Singleton.LoadLevel("ComicBook", false);
    }

    /// <summary>
    /// A prompt was closed by the player: the game runs again.
    /// </summary>
    public void ResumeGame()
    {
        TutorialPause = false;
        PauseMenu.Paused = false;
    }

    private void CompleteInGameTutorial()
    {
        inGameTutorialRunning = false;
        json.Add("InGameCompleted", true);
        SaveProgress();
        // The comic after the tutorial mission leads to the HQ, where the walkthrough starts.
        ComicController.SceneOnCompletion = "GumballHQ";
    }

    private void ShowWindowGroup()
    {
        if (!WindowGroup)
            return;

        WindowGroup.DOKill();
        WindowGroup.alpha = 1;
        WindowGroup.blocksRaycasts = true;
    }
}
