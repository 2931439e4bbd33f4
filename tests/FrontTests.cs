using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The front end: the main menu and the Loading overlay, the settings (volumes, language), comics,
// web pages and promotions, each built as its scene would hold it.
public class FrontTests
{
    // ---- the main menu ----

    [Fact]
    public void NewPlayerAcceptsTheTermsAndPlayTakesThemToTheIntroComic()
    {
        Engine.Reset();
        var menu = StartMenu(out Button accept, out Button play);
        Assert.True(menu.termsOfUse.activeInHierarchy);
        Assert.False(menu.mainMenu.activeInHierarchy);

        accept.onClick.Invoke();
        Assert.Equal(1, PlayerPrefs.GetInt("TermsAccepted"));
        Assert.True(menu.mainMenu.activeInHierarchy);
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));

        play.onClick.Invoke();
        Assert.True(Loading.Singleton.gameObject.activeSelf);
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);

        Assert.Equal("ComicBook", Application.loadedLevelName);
        Assert.False(Loading.Singleton.Group.blocksRaycasts);
    }

    [Fact]
    public void ReturningPlayerSeesTheMenuAndPlayGoesToTheHqOnceTheTutorialIsDone()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("TermsAccepted", 1);
        PlayerPrefs.SetString("TutorialProgress", "{\"InGameCompleted\":true,\"HqComplete\":true}");
        var menu = StartMenu(out _, out Button play);

        Assert.False(menu.termsOfUse.activeSelf);
        Assert.True(menu.mainMenu.activeSelf);

        play.onClick.Invoke();
        StepUntil(() => !Loading.Singleton.gameObject.activeSelf);
        Assert.Equal("GumballHQ", Application.loadedLevelName);
    }

    [Fact]
    public void EscapeClosesCreditsAndSettingsThenTheConnectionErrorAndOnlyThenQuits()
    {
        Engine.Reset();
        PlayerPrefs.SetInt("TermsAccepted", 1);
        var menu = StartMenu(out _, out _);
        menu.ButtonsPanel.SetActive(false);
        menu.SettingsPanel.SetActive(true);
        menu.CreditsPanel.SetActive(true);
        menu.CreditsButton.SetActive(false);
        menu.ConnectionErrorPanel.SetActive(true);

        Escape();
        Assert.False(menu.SettingsPanel.activeSelf);
        Assert.False(menu.CreditsPanel.activeSelf);
        Assert.True(menu.CreditsButton.activeSelf);
        Assert.True(menu.ButtonsPanel.activeSelf);
        Assert.True(menu.ConnectionErrorPanel.activeSelf);
        Assert.False(Application.quitRequested);

        Escape();
        Assert.False(menu.ConnectionErrorPanel.activeSelf);
        Assert.False(Application.quitRequested);

        Escape();
        Assert.True(Application.quitRequested);
    }

    // ---- helpers: the scenes' objects, created inactive, fields set, then activated ----

    static void Escape()
    {
        Input.SetKeyUp(KeyCode.Escape);
        Engine.Step();
    }

    static void StepUntil(Func<bool> done, int frames = 300)
    {
        for (int i = 0; i < frames && !done(); i++)
            Engine.Step();
        Assert.True(done());
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // The persistent objects of the first scene: text, tutorials, audio and the Loading overlay.
    static AudioControl StartManagers(params GameObject[] more)
    {
        var managers = Inactive("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();

        var audio = Inactive("AudioControl").AddComponent<AudioControl>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.SecondarySource = audio.gameObject.AddComponent<AudioSource>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        audio.ArrowSounds = new[] { new AudioClip { name = "Arrow" } };
        audio.Button = new[] { new AudioClip { name = "Button" } };

        var canvas = Inactive("LoadingCanvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        var loading = Child(canvas, "Loading").AddComponent<Loading>();
        loading.MainCanvas = canvas.GetComponent<Canvas>();
        loading.Group = loading.gameObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Child(loading.gameObject, "MainScreen").AddComponent<Image>().rectTransform;
        loading.CenterDisc = Child(loading.gameObject, "CenterDisc").AddComponent<Image>().rectTransform;
        loading.LoadingText = Child(loading.gameObject, "LoadingText").AddComponent<Text>();
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();

        foreach (var go in new[] { managers, audio.gameObject, canvas }.Concat(more))
            go.SetActive(true);
        Engine.Step();
        return audio;
    }

    static MainMenu StartMenu(out Button accept, out Button play)
    {
        var root = Inactive("MenuCanvas");
        var menu = root.AddComponent<MainMenu>();
        menu.mainMenu = Child(root, "MainMenu");
        menu.termsOfUse = Child(root, "TermsOfUse");
        menu.ButtonsPanel = Child(menu.mainMenu, "ButtonsPanel");
        menu.SettingsPanel = Child(menu.mainMenu, "SettingsPanel");
        menu.SettingsPanel.SetActive(false);
        menu.CreditsPanel = Child(menu.SettingsPanel, "CreditsPanel");
        menu.CreditsPanel.SetActive(false);
        menu.CreditsButton = Child(menu.SettingsPanel, "CreditsButton");
        menu.ConnectionErrorPanel = Child(menu.mainMenu, "ConnectionErrorPanel");
        menu.ConnectionErrorPanel.SetActive(false);

        var acceptObject = Child(menu.termsOfUse, "AcceptButton");
        var setPref = acceptObject.AddComponent<SetPlayerPrefInt>();
        setPref.key = "TermsAccepted";
        setPref.value = 1;
        accept = acceptObject.AddComponent<Button>();
        accept.onClick.AddListener(setPref.Set);
        accept.onClick.AddListener(() => menu.termsOfUse.SetActive(false));
        accept.onClick.AddListener(() => menu.mainMenu.SetActive(true));
        play = Child(menu.ButtonsPanel, "PlayButton").AddComponent<Button>();
        play.onClick.AddListener(menu.LoadHQ);

        StartManagers(root);
        return menu;
    }
}
