using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TrophyPauseTests
{
    readonly List<string> errors = new List<string>();
    GameObject canvas;

    // What every scene holds: sound, camera, the managers, the main canvas and the loading overlay.
    void Scene()
    {
        Engine.Reset();
        PauseMenu.Paused = false;
        TrophyMenuInteraction.TrophyRewardShowing = false;
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(msg + trace); };

        var audio = new GameObject("AudioControl").AddComponent<AudioControl>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.Button = new[] { new AudioClip { name = "Button" } };
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("Translations").AddComponent<TranslationManager>();
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<UIAlphaAtlasFixup>();

        var loadingCanvas = new GameObject("LoadingCanvas");
        loadingCanvas.SetActive(false);
        loadingCanvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        var loading = Child(loadingCanvas, "Loading").AddComponent<Loading>();
        loading.MainCanvas = loadingCanvas.GetComponent<Canvas>();
        loading.Group = loading.gameObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Child(loading.gameObject, "MainScreen").AddComponent<RectTransform>();
        loading.CenterDisc = Child(loading.gameObject, "CenterDisc").AddComponent<RectTransform>();
        loading.LoadingText = Child(loading.gameObject, "LoadingText").AddComponent<Text>();
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();
        loadingCanvas.SetActive(true);
        Engine.Step();
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    static CanvasGroup Group(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<RectTransform>().gameObject.AddComponent<CanvasGroup>();
    }

    static ObjectiveController Objectives()
    {
        var oc = new GameObject("ObjectiveController");
        oc.SetActive(false);
        oc.AddComponent<ObjectiveController>().AllObjectives = new Objective[0];
        oc.SetActive(true);
        return oc.GetComponent<ObjectiveController>();
    }

    // The trophy pop-up prefab under Resources/TrophyUnlocked.
    static void TrophyPopUpResource()
    {
        var popup = new GameObject("TrophyUnlocked").AddComponent<TrophyPopUp>();
        popup.gameObject.AddComponent<RectTransform>();
        popup.MainGroup = popup.gameObject.AddComponent<CanvasGroup>();
        popup.MainGroup.alpha = 0;
        popup.MainTransform = Child(popup.gameObject, "Main").AddComponent<RectTransform>();
        popup.Shine = Child(popup.gameObject, "Shine").AddComponent<RectTransform>();
        popup.Icon = Child(popup.gameObject, "Icon").AddComponent<Image>();
        popup.Description = Child(popup.gameObject, "Description").AddComponent<Text>();
        popup.TrophyIcons = new Sprite[8];
        popup.TranslatedDescs = new TranslationManager.TranslationType[8];
        for (int i = 0; i < 8; i++)
            popup.TrophyIcons[i] = new Sprite { name = "Trophy" + i };
        popup.TranslatedDescs[(int)TrophyMenuInteraction.TrophyType.COMBAT_PRO] = TranslationManager.TranslationType.ATTACK;
        Engine.MakePrefab(popup.gameObject);
        Resources.Register("TrophyUnlocked", popup);
    }

    [Fact]
    public void AFirstUnlockSavesTheTrophyAndShowsThePopUpOnce()
    {
        Scene();
        TrophyPopUpResource();

        TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.COMBAT_PRO);
        Run(0.5f);
        TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.COMBAT_PRO);
        Run(0.5f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(1, PlayerPrefs.GetInt("COMBAT_PRO"));
        var popups = Object.FindObjectsOfType<TrophyPopUp>();
        Assert.Single(popups);
        Assert.Same(canvas.transform, popups[0].transform.parent);
        Assert.Equal("Trophy1", popups[0].Icon.sprite.name);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.ATTACK), popups[0].Description.text);
        Assert.Equal(1f, popups[0].MainGroup.alpha);
        Assert.True(TutorialManager.Singleton.TutorialPause);
        Assert.True(TrophyMenuInteraction.TrophyRewardShowing);

        popups[0].DismissWindow();
        Run(0.5f);
        Assert.Empty(Object.FindObjectsOfType<TrophyPopUp>());
        Assert.False(TutorialManager.Singleton.TutorialPause);
        Assert.False(TrophyMenuInteraction.TrophyRewardShowing);
    }

    PauseMenu PauseMenuInGame(out CanvasGroup hud)
    {
        var ui = Child(canvas, "PauseMenu");
        ui.SetActive(false);
        var pause = ui.AddComponent<PauseMenu>();
        pause.Panel = Child(ui, "Panel").AddComponent<RectTransform>();
        pause.PauseDecal = Child(ui, "Decal").AddComponent<RectTransform>();
        pause.PauseDecalGlow = pause.PauseDecal.gameObject.AddComponent<Image>();
        pause.CentrePanel = Child(ui, "CentrePanel");
        pause.Buttons = new[] { Child(pause.CentrePanel, "Resume").AddComponent<RectTransform>() };
        pause.CanvasGroupOBJ = ui.AddComponent<CanvasGroup>();
        pause.ButtonCanvas = Group(pause.CentrePanel, "Buttons");
        pause.MessageBox = Child(canvas, "MessageBox").AddComponent<RectTransform>();
        pause.MessageBox.gameObject.SetActive(false);
        hud = pause.HUD = Group(canvas, "HUD");
        pause.ObjectivePopUp = Group(canvas, "ObjectivePopUp");
        pause.KeycardDropDown = Child(canvas, "Keycards").AddComponent<Image>();
        ui.SetActive(true);
        Engine.Step();
        return pause;
    }

    [Fact]
    public void PausingFadesTheHudAndClosingRestoresIt()
    {
        Scene();
        var pause = PauseMenuInGame(out CanvasGroup hud);
        Assert.False(pause.gameObject.activeSelf);

        pause.Pause();
        Run(1f);
        Assert.True(PauseMenu.Paused);
        Assert.Equal(0f, hud.alpha);
        Assert.Equal(1f, pause.ButtonCanvas.alpha);
        Assert.Equal(new Vector2(1080, 1280), pause.Panel.sizeDelta);

        pause.ClosePause();
        Run(1f);
        Assert.False(PauseMenu.Paused);
        Assert.Equal(1f, hud.alpha);
        Assert.False(pause.gameObject.activeSelf);

        // The exit question keeps the game paused until it is answered.
        pause.Pause();
        Run(1f);
        pause.OpenMessageBox();
        Run(1f);
        Assert.True(pause.MessageBox.gameObject.activeSelf);
        Assert.True(PauseMenu.Paused);
        pause.CloseMessageBOx();
        Assert.False(pause.MessageBox.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExitingEndsTheRunAndLoadsTheMainMenu(bool exitGame)
    {
        Scene();
        var pause = PauseMenuInGame(out CanvasGroup hud);
        var oc = Objectives();
        var player = new GameObject("Player").AddComponent<PlayerStateController>();
        player.enabled = false;
        player.PlayerSoundCont = player.gameObject.AddComponent<PlayerSound>();
        player.PlayerSoundCont.ReturnToHQ = new[] { new AudioClip { name = "BackToHq" } };
        pause.Pause();
        Run(1f);

        if (exitGame)
            pause.ExitGame();
        else
            pause.ExitToMenu();
        Run(4f);

        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.False(oc);
        Assert.False(PauseMenu.Paused);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.False(Loading.Singleton.gameObject.activeSelf);
    }

    // The HQ's shared buy/upgrade window: index 0 the spy agency, 2 the trophy room, one purchase each.
    HqUpgrades UpgradeWindow()
    {
        var ui = Child(canvas, "HqUpgrades");
        ui.SetActive(false);
        var window = ui.AddComponent<HqUpgrades>();
        window.HqInfo = new HqUpgrades.HqItemInfo[3];
        window.UnlockScreens = new HqUpgrades.UnlockScreen[3];
        for (int i = 0; i < 3; i++)
        {
            window.HqInfo[i].WindowName = new[] { "SpyAgency", "Hackatron", "TrophyRoom" }[i];
            window.HqInfo[i].Upgrades = new[] { new HqUpgrades.UpgradeValues { GoldCost = 500 }, new HqUpgrades.UpgradeValues() };
            window.HqInfo[i].Shine = Child(ui, "Shine" + i).AddComponent<RectTransform>();
            var screen = Child(ui, "Screen" + i);
            screen.AddComponent<RectTransform>();
            window.UnlockScreens[i].Window = screen;
            window.UnlockScreens[i].Title = Child(screen, "Title").AddComponent<Text>();
            window.UnlockScreens[i].Decription = Child(screen, "Description").AddComponent<Text>();
            window.UnlockScreens[i].Icon = Child(screen, "Icon").AddComponent<Image>();
        }
        window.MainBackground = Child(ui, "Background").AddComponent<RectTransform>().gameObject;
        window.BottomPanel = Group(ui, "Bottom");
        window.RedBorder = Group(ui, "RedBorder");
        window.Bars = Group(ui, "Bars");
        window.UnlockButton = Child(ui, "Unlock").AddComponent<Image>();
        window.UpgradeButton = Child(ui, "Upgrade").AddComponent<Image>();
        window.WhiteFlash = Child(ui, "Flash").AddComponent<Image>().gameObject.AddComponent<WhiteFlashAnimation>();
        window.TopTitle = Child(ui, "TopTitle").AddComponent<Text>();
        window.GoldToUpdate = new Text[0];
        window.Hud = Child(canvas, "Hud").AddComponent<HqHUD>();
        window.Hud.HealthText = Child(window.Hud.gameObject, "Hp").AddComponent<Text>();
        window.Hud.TPText = Child(window.Hud.gameObject, "Tp").AddComponent<Text>();
        window.Hud.CoinsText = Child(window.Hud.gameObject, "Coins").AddComponent<Text>();
        window.Hud.BriefcaseText = Child(window.Hud.gameObject, "Briefcases").AddComponent<Text>();
        return window;
    }

    TrophyUnlock TrophyRoomEntrance(HqUpgrades window, GameObject[] doors)
    {
        var entrance = new GameObject("TrophyEntrance");
        entrance.SetActive(false);
        entrance.AddComponent<SpriteRenderer>();
        var unlock = entrance.AddComponent<TrophyUnlock>();
        unlock.HqUpgradeScreen = window;
        unlock.AnimationController = entrance.AddComponent<Animator>();
        unlock.Doors = doors;
        entrance.SetActive(true);
        Engine.Step();
        return unlock;
    }

    [Fact]
    public void TheTrophyRoomOpensOnlyOnceBought()
    {
        Scene();
        PlayerPrefs.SetInt("MaxHealth", 100);
        PlayerPrefs.SetInt("MaxTechPoints", 10);
        PlayerPrefs.SetInt("TotalGold", 800);
        PlayerPrefs.SetInt("SpyAgency", 1);
        var player = new GameObject("Player").AddComponent<PlayerStateController>();
        player.enabled = false;
        var tutorial = new GameObject("TutorialPopUpHQ").AddComponent<HQExtrasTutorial>();
        tutorial.gameObject.AddComponent<UIAlphaAtlasFixup>();
        tutorial.PopUp.PopUpText = Child(tutorial.gameObject, "PopUpText");
        tutorial.PopUp.PopUpText.AddComponent<RectTransform>();
        tutorial.PopUp.Group = tutorial.PopUp.PopUpText.AddComponent<CanvasGroup>();
        tutorial.PopUp.TextBox = Child(tutorial.PopUp.PopUpText, "Text").AddComponent<Text>();
        tutorial.PopUp.Title = Child(tutorial.PopUp.PopUpText, "Title").AddComponent<Text>();
        tutorial.PopUp.Portrait = Child(tutorial.PopUp.PopUpText, "Portrait").AddComponent<Image>();
        tutorial.PopUp.NextButton = Child(tutorial.PopUp.PopUpText, "Next").AddComponent<Button>();
        tutorial.UnlockTrophies = new TutorialManager.TutorialDetails[1];
        tutorial.UnlockTrophies[0].TranslatedPopUpText = TranslationManager.TranslationType.ATTACK;
        Engine.MakePrefab(tutorial.gameObject);
        Resources.Register("TutorialPopUpHQ", tutorial);
        var door = new GameObject("Door") { tag = "Walkable" };
        door.transform.position = new Vector3(4, 0, 0);
        new GameObject("Astar").AddComponent<AstarPath>().Scan();
        var window = UpgradeWindow();
        var entrance = TrophyRoomEntrance(window, new[] { door });
        Assert.True(door.activeSelf);
        Assert.False(AstarPath.active.GetNearest(door.transform.position).node.Walkable);

        // Looked at and closed without buying, then the spy agency's upgrade window closed: still shut.
        entrance.OnPointerClick(null);
        Run(1f);
        Assert.True(window.gameObject.activeSelf);
        window.CloseWindow();
        Run(1f);
        window.ActivateWindow(0, true);
        Run(1f);
        window.CloseWindow();
        Run(3f);
        Assert.True(door.activeSelf);
        Assert.False(PlayerPrefs.HasKey("TrophiesUnlocked"));

        // Bought: the doors open when the window closes, and stay open on the next visit.
        entrance.OnPointerClick(null);
        Run(1f);
        window.Upgrade();
        window.CloseWindow();
        Run(3f);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
        Assert.Equal(300, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("Unlocked", PlayerPrefs.GetString("TrophiesUnlocked"));
        Assert.False(door.activeSelf);
        Assert.True(AstarPath.active.GetNearest(door.transform.position).node.Walkable);
        Assert.True(entrance.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("OpenDoor"));
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.ATTACK), Object.FindObjectOfType<HQExtrasTutorial>().PopUp.TextBox.text);
        door.SetActive(true);
        TrophyRoomEntrance(window, new[] { door });
        Assert.False(door.activeSelf);
    }
}
