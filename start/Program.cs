// The start: does the engine's part for the first scenes. It boots the game, builds the main menu's
// objects from the real classes as the scene would, sets their fields as the inspector would, runs
// frames, accepts the terms, presses Play and runs frames until the Loading overlay has loaded the
// next level, printing what the game did.
using System;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Returns 0 when the Loading overlay has closed and the loaded level is the one it was sent
    /// to, else 1.
    /// </summary>
    static int Main()
    {
        Engine.Reset();

        // Boot scene.
        new GameObject("QualitySettings").AddComponent<QualitySettingEditor>();
        // One frame lets the quality settings object run before the frame rate is read.
        Engine.Step();
        Console.WriteLine("Booted: frame rate " + Application.targetFrameRate + ", level " + Application.loadedLevelName);

        // Main menu scene.
        Application.LoadLevel("MainMenu");
        Engine.Step();
        var menu = BuildMainMenu(out Button accept, out Button play);
        // This frame lets the freshly activated menu objects run before the panels' states are
        // read.
        Engine.Step();
        Console.WriteLine("Main menu: terms panel " + Shown(menu.termsOfUse) + ", menu " + Shown(menu.mainMenu));

        // Listeners run in the order they were added: the preference is stored first, then the
        // terms panel hides and the menu shows.
        accept.onClick.Invoke();
        Console.WriteLine("Accepted the terms: TermsAccepted = " + PlayerPrefs.GetInt("TermsAccepted") + ", menu " + Shown(menu.mainMenu));

        play.onClick.Invoke();
        Console.WriteLine("Pressed Play: the Loading overlay is " + Shown(Loading.Singleton.gameObject) + ", going to " + Loading.Singleton.LevelToLoad);

        // At most 300 frames, stopping as soon as the overlay deactivates, so a load that never
        // ends cannot hang the run.
        for (int frame = 0; frame < 300 && Loading.Singleton.gameObject.activeSelf; frame++)
            Engine.Step();

        Console.WriteLine("Loading overlay " + Shown(Loading.Singleton.gameObject) + "; level loaded: " + Application.loadedLevelName);
        return Application.loadedLevelName == Loading.Singleton.LevelToLoad && !Loading.Singleton.gameObject.activeSelf ? 0 : 1;
    }

    static string Shown(GameObject go)
    {
        // Uses activeInHierarchy, so an object whose own flag is on still reads hidden under an
        // inactive parent.
        return go.activeInHierarchy ? "shown" : "hidden";
    }

    /// <summary>
    /// Every root made by Root, kept so BuildMainMenu can switch them all on together; being
    /// static, it also holds roots from any earlier call.
    /// </summary>
    static readonly System.Collections.Generic.List<GameObject> roots = new System.Collections.Generic.List<GameObject>();

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        // Deactivated before any component is added, so AddComponent does not run Awake until the
        // object is switched on.
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child keeps a zero local position and sits on its
        // parent's origin; it stays inactive along with its root.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // The objects the main menu scene holds, created inactive so that the inspector's fields are set
    // before Awake runs, as a scene load does.
    static MainMenu BuildMainMenu(out Button accept, out Button play)
    {
        var managers = Root("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();
        managers.AddComponent<UiSounds>();

        var audio = Root("AudioControl").AddComponent<AudioControl>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.SecondarySource = audio.gameObject.AddComponent<AudioSource>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        // Registers a clip under each music path so that loading these paths from Resources finds
        // one.
        foreach (string track in audio.MusicSoundNames)
            Resources.Register(track, new AudioClip { name = track });
        audio.Button = new[] { new AudioClip { name = "Button" } };

        var loadingCanvas = Root("LoadingCanvas");
        var canvas = loadingCanvas.AddComponent<Canvas>();
        loadingCanvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        // Loading sits under the canvas root and gets its group, screen, disc and text from
        // children built here, linked as the inspector would.
        var loadingObject = Child(loadingCanvas, "Loading");
        var loading = loadingObject.AddComponent<Loading>();
        loading.MainCanvas = canvas;
        loading.Group = loadingObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Child(loadingObject, "MainScreen").AddComponent<Image>().rectTransform;
        loading.CenterDisc = Child(loadingObject, "CenterDisc").AddComponent<Image>().rectTransform;
        loading.LoadingText = Child(loadingObject, "LoadingText").AddComponent<Text>();
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();
        loading.LoadingScreenSound = new AudioClip { name = "LoadingScreen" };

        var menuCanvas = Root("MenuCanvas");
        var menu = menuCanvas.AddComponent<MainMenu>();
        menu.mainMenu = Child(menuCanvas, "MainMenu");
        menu.termsOfUse = Child(menuCanvas, "TermsOfUse");
        menu.ButtonsPanel = Child(menu.mainMenu, "ButtonsPanel");
        menu.SettingsPanel = Child(menu.mainMenu, "SettingsPanel");
        // The settings, credits and connection error panels start hidden; CreditsPanel and
        // CreditsButton live under SettingsPanel, so they can show only with it.
        menu.SettingsPanel.SetActive(false);
        menu.CreditsPanel = Child(menu.SettingsPanel, "CreditsPanel");
        menu.CreditsPanel.SetActive(false);
        menu.CreditsButton = Child(menu.SettingsPanel, "CreditsButton");
        menu.ConnectionErrorPanel = Child(menu.mainMenu, "ConnectionErrorPanel");
        menu.ConnectionErrorPanel.SetActive(false);
        Child(menuCanvas, "Fader").AddComponent<RawImage>().gameObject.AddComponent<MainMenuFader>();

        var acceptObject = Child(menu.termsOfUse, "AcceptButton");
        var setPref = acceptObject.AddComponent<SetPlayerPrefInt>();
        setPref.key = "TermsAccepted";
        setPref.value = 1;
        accept = acceptObject.AddComponent<Button>();
        accept.onClick.AddListener(setPref.Set);
        accept.onClick.AddListener(() => menu.termsOfUse.SetActive(false));
        accept.onClick.AddListener(() => menu.mainMenu.SetActive(true));

        play = Child(menu.ButtonsPanel, "PlayButton").AddComponent<Button>();
        // Play only calls the menu's LoadHQ; Main then expects the Loading overlay to be up.
        play.onClick.AddListener(menu.LoadHQ);

        // Roots switch on in creation order, so Awake runs for the managers, the audio control and
        // the loading overlay before the menu's components.
        foreach (var root in roots)
            root.SetActive(true);
        return menu;
    }
}
