/*
 * Checks trophies, the pause menu, the trophy room purchase in the HQ and the debug console, each
 * test building its scene by hand. Scene resets the engine and static flags, collects logged
 * errors and exceptions, and adds the objects every test needs. The builder methods create each
 * component on an inactive object, fill its fields, then switch it on, so its startup sees a
 * complete setup. Tests drive components through their public methods, let time pass with Run, and
 * assert PlayerPrefs, loaded scene names, alpha values and that nothing was logged as an error.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TrophyPauseTests
{
    /// <summary>
    /// Holds every error or exception logged during a test with its stack trace; NoErrors fails and
    /// prints them all joined.
    /// </summary>
    readonly List<string> errors = new List<string>();
    /// <summary>
    /// The tagged MainCanvas made by Scene; menus, windows and the HUD are parented under it.
    /// </summary>
    GameObject canvas;

    // What every scene holds: sound, camera, the managers, the main canvas and the loading overlay.
    void Scene()
    {
        Engine.Reset();
        // Static flags outlive a test, so they are cleared here; a pause or trophy flag left over
        // from another test would change what the next one sees.
        PauseMenu.Paused = false;
        TrophyMenuInteraction.TrophyRewardShowing = false;
        // Only Exception and Error entries are kept; warnings and plain logs are ignored.
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(msg + trace); };

        SceneParts.Audio(new GameObject("AudioControl"));
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("Translations").AddComponent<TranslationManager>();
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        // The trophy test checks that its pop-up ends up parented to this tagged canvas.
        canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<UIAlphaAtlasFixup>();

        var loadingCanvas = new GameObject("LoadingCanvas");
        // The loading canvas is built inactive so the overlay's components already have their
        // fields set when it is switched on.
        loadingCanvas.SetActive(false);
        SceneParts.LoadingOverlay(loadingCanvas);
        loadingCanvas.SetActive(true);
        // One step lets the startup code of everything above run before the test begins.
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
        // Steps at 30 frames a second: Run(1f) is about 30 steps and Run(0.5f) about 15, the float
        // sum deciding the last one.
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    static CanvasGroup Group(GameObject parent, string name)
    {
        // A RectTransform child with a CanvasGroup, used wherever something fades by alpha, such
        // as the HUD.
        return Add<RectTransform>(parent, name).gameObject.AddComponent<CanvasGroup>();
    }

    void NoErrors()
    {
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    static ObjectiveController Objectives()
    {
        var oc = new GameObject("ObjectiveController");
        // The controller gets an empty objective list before it is switched on; tests that exit or
        // cheat later expect it destroyed, which Unity's bool conversion reports as false.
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
        // Alpha starts at 0; the test expects 1 after half a second, so the pop-up has faded in.
        popup.MainGroup.alpha = 0;
        popup.MainTransform = Add<RectTransform>(popup.gameObject, "Main");
        popup.Shine = Add<RectTransform>(popup.gameObject, "Shine");
        popup.Icon = Add<Image>(popup.gameObject, "Icon");
        popup.Description = Add<Text>(popup.gameObject, "Description");
        // Eight icons named Trophy0 to Trophy7 are indexed by trophy type, so the icon name shows
        // which type was chosen; only COMBAT_PRO gets a description.
        popup.TrophyIcons = new Sprite[8];
        popup.TranslatedDescs = new TranslationManager.TranslationType[8];
        for (int i = 0; i < 8; i++)
            popup.TrophyIcons[i] = new Sprite { name = "Trophy" + i };
        popup.TranslatedDescs[(int)TrophyMenuInteraction.TrophyType.COMBAT_PRO] = TranslationManager.TranslationType.ATTACK;
        // The pop-up is made a prefab and registered under TrophyUnlocked, so unlocking a trophy
        // can load and instantiate it by that name.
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
        // A second unlock of the same trophy must neither save again nor open a second pop-up.
        TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.COMBAT_PRO);
        Run(0.5f);

        NoErrors();
        // The unlocked trophy is saved as 1 under its type name.
        Assert.Equal(1, PlayerPrefs.GetInt("COMBAT_PRO"));
        var popups = Object.FindObjectsOfType<TrophyPopUp>();
        Assert.Single(popups);
        Assert.Same(canvas.transform, popups[0].transform.parent);
        Assert.Equal("Trophy1", popups[0].Icon.sprite.name);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.ATTACK), popups[0].Description.text);
        Assert.Equal(1f, popups[0].MainGroup.alpha);
        // While the pop-up shows, the tutorial is paused and TrophyRewardShowing is set;
        // dismissing clears both.
        Assert.True(TutorialManager.Singleton.TutorialPause);
        Assert.True(TrophyMenuInteraction.TrophyRewardShowing);

        popups[0].DismissWindow();
        Run(0.5f);
        Assert.Empty(Object.FindObjectsOfType<TrophyPopUp>());
        Assert.False(TutorialManager.Singleton.TutorialPause);
        Assert.False(TrophyMenuInteraction.TrophyRewardShowing);

        // The trophy room shows the unlocked trophy; a locked one keeps its portrait.
        var shown = new[] { TrophyMenuInteraction.TrophyType.COMBAT_PRO, TrophyMenuInteraction.TrophyType.BOX_SNAKE }.Select(type =>
        {
            // Each trophy is created active and read after one step, so its startup picks
            // UnlockedIcon for a saved type and keeps Portrait otherwise.
            var trophy = new GameObject(type.ToString()).AddComponent<TrophyMenuInteraction>();
            trophy.TypeOfTrophy = type;
            trophy.TrophyIcon = trophy.gameObject.AddComponent<SpriteRenderer>();
            trophy.Portrait = new Sprite { name = "Portrait" };
            trophy.UnlockedIcon = new Sprite { name = "Unlocked" };
            return trophy.TrophyIcon;
        }).ToArray();
        Engine.Step();
        Assert.Equal(new[] { "Unlocked", "Portrait" }, shown.Select(icon => icon.sprite.name));
    }

    PauseMenu PauseMenuInGame(out CanvasGroup hud)
    {
        var ui = Child(canvas, "PauseMenu");
        ui.SetActive(false);
        var pause = ui.AddComponent<PauseMenu>();
        pause.Panel = Add<RectTransform>(ui, "Panel");
        pause.PauseDecal = Add<RectTransform>(ui, "Decal");
        pause.PauseDecalGlow = pause.PauseDecal.gameObject.AddComponent<Image>();
        pause.CentrePanel = Child(ui, "CentrePanel");
        pause.Buttons = new[] { Add<RectTransform>(pause.CentrePanel, "Resume") };
        pause.CanvasGroupOBJ = ui.AddComponent<CanvasGroup>();
        pause.ButtonCanvas = Group(pause.CentrePanel, "Buttons");
        pause.MessageBox = Add<RectTransform>(canvas, "MessageBox");
        pause.MessageBox.gameObject.SetActive(false);
        // The message box, HUD, objective pop-up and keycard image sit on the main canvas beside
        // the menu; the HUD is handed back so tests can read its alpha.
        hud = pause.HUD = Group(canvas, "HUD");
        pause.ObjectivePopUp = Group(canvas, "ObjectivePopUp");
        pause.KeycardDropDown = Add<Image>(canvas, "Keycards");
        // Switched on with every field set, the menu's startup hides it again, as the pause test's
        // first assertion shows.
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
        // After a second paused, the HUD has faded to 0, the buttons have risen to 1, and the
        // panel has grown to 1080 by 1280.
        Assert.Equal(0f, hud.alpha);
        Assert.Equal(1f, pause.ButtonCanvas.alpha);
        Assert.Equal(new Vector2(1080, 1280), pause.Panel.sizeDelta);

        pause.ClosePause();
        Run(1f);
        Assert.False(PauseMenu.Paused);
        // Closing restores the HUD's alpha and switches the menu off.
        Assert.Equal(1f, hud.alpha);
        Assert.False(pause.gameObject.activeSelf);

        // The exit question keeps the game paused until it is answered.
        pause.Pause();
        Run(1f);
        pause.OpenMessageBox();
        Run(1f);
        Assert.True(pause.MessageBox.gameObject.activeSelf);
        Assert.True(PauseMenu.Paused);
        // Answering the exit question unpauses the game as well as hiding the box.
        pause.CloseMessageBOx();
        Assert.False(pause.MessageBox.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
        NoErrors();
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
        // The player stub is disabled so its own update does not run during the exit.
        player.enabled = false;
        player.PlayerSoundCont = player.gameObject.AddComponent<PlayerSound>();
        player.PlayerSoundCont.ReturnToHQ = new[] { new AudioClip { name = "BackToHq" } };
        pause.Pause();
        Run(1f);

        if (exitGame)
            pause.ExitGame();
        else
            pause.ExitToMenu();
        // Four seconds cover the exit and the scene load.
        Run(4f);

        NoErrors();
        // Both exits destroy the objective controller, unpause, load MainMenu and leave the
        // loading overlay hidden.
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
            // The first upgrade of each entry costs 500, so the trophy test's 800 gold drops to
            // 300 after one purchase.
            window.HqInfo[i].Upgrades = new[] { new HqUpgrades.UpgradeValues { GoldCost = 500 }, new HqUpgrades.UpgradeValues() };
            window.HqInfo[i].Shine = Child(ui, "Shine" + i).AddComponent<RectTransform>();
            var screen = Child(ui, "Screen" + i);
            screen.AddComponent<RectTransform>();
            window.UnlockScreens[i].Window = screen;
            // Title and description share one Text, as do the HUD's four counters below.
            window.UnlockScreens[i].Title = window.UnlockScreens[i].Decription = Add<Text>(screen, "Texts");
            window.UnlockScreens[i].Icon = Add<Image>(screen, "Icon");
        }
        window.MainBackground = Add<RectTransform>(ui, "Background").gameObject;
        window.BottomPanel = Group(ui, "Bottom");
        window.RedBorder = Group(ui, "RedBorder");
        window.Bars = Group(ui, "Bars");
        window.UnlockButton = window.UpgradeButton = Add<Image>(ui, "Buttons");
        window.WhiteFlash = Add<Image>(ui, "Flash").gameObject.AddComponent<WhiteFlashAnimation>();
        window.TopTitle = Add<Text>(ui, "TopTitle");
        window.GoldToUpdate = new Text[0];
        window.Hud = Add<HqHUD>(canvas, "Hud");
        window.Hud.HealthText = window.Hud.TPText = window.Hud.CoinsText = window.Hud.BriefcaseText = Add<Text>(window.Hud.gameObject, "Texts");
        return window;
    }

    TrophyUnlock TrophyRoomEntrance(HqUpgrades window, GameObject[] doors)
    {
        var entrance = new GameObject("TrophyEntrance");
        // The entrance is built inactive so TrophyUnlock starts with the window, animator and
        // doors set; its startup reads the saved purchase, which is why a second entrance switches
        // its door off at once.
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
        // 800 gold covers the trophy room's 500 with 300 left.
        PlayerPrefs.SetInt("TotalGold", 800);
        PlayerPrefs.SetInt("SpyAgency", 1);
        var player = new GameObject("Player").AddComponent<PlayerStateController>();
        player.enabled = false;
        var tutorial = new GameObject("TutorialPopUpHQ").AddComponent<HQExtrasTutorial>();
        tutorial.gameObject.AddComponent<UIAlphaAtlasFixup>();
        tutorial.PopUp.PopUpText = Child(tutorial.gameObject, "PopUpText");
        tutorial.PopUp.PopUpText.AddComponent<RectTransform>();
        tutorial.PopUp.Group = tutorial.PopUp.PopUpText.AddComponent<CanvasGroup>();
        tutorial.PopUp.TextBox = tutorial.PopUp.Title = Add<Text>(tutorial.PopUp.PopUpText, "Texts");
        tutorial.PopUp.Portrait = Add<Image>(tutorial.PopUp.PopUpText, "Portrait");
        tutorial.PopUp.NextButton = Add<Button>(tutorial.PopUp.PopUpText, "Next");
        // The HQ tutorial pop-up is registered as a resource with one UnlockTrophies step; after
        // the purchase the test expects its ATTACK text on screen.
        tutorial.UnlockTrophies = new TutorialManager.TutorialDetails[1];
        tutorial.UnlockTrophies[0].TranslatedPopUpText = TranslationManager.TranslationType.ATTACK;
        Engine.MakePrefab(tutorial.gameObject);
        Resources.Register("TutorialPopUpHQ", tutorial);
        var door = new GameObject("Door") { tag = "Walkable" };
        door.transform.position = new Vector3(4, 0, 0);
        // The door exists before the scan, so the graph is built with it in place.
        new GameObject("Astar").AddComponent<AstarPath>().Scan();
        var window = UpgradeWindow();
        var entrance = TrophyRoomEntrance(window, new[] { door });
        Assert.True(door.activeSelf);
        // While the door is active, the node nearest it is not walkable.
        Assert.False(AstarPath.active.GetNearest(door.transform.position).node.Walkable);

        // Looked at and closed without buying, then the spy agency's upgrade window closed: still shut.
        entrance.OnPointerClick(null);
        Run(1f);
        Assert.True(window.gameObject.activeSelf);
        window.CloseWindow();
        Run(1f);
        // Opening the spy agency's entry and closing it must not open the trophy room either.
        window.ActivateWindow(0, true);
        Run(1f);
        window.CloseWindow();
        Run(3f);
        Assert.True(door.activeSelf);
        // Nothing is saved under TrophiesUnlocked until a purchase.
        Assert.False(PlayerPrefs.HasKey("TrophiesUnlocked"));

        // Bought: the doors open when the window closes, and stay open on the next visit.
        entrance.OnPointerClick(null);
        Run(1f);
        // Upgrade buys the trophy room, but the doors open only once the window closes.
        window.Upgrade();
        window.CloseWindow();
        Run(3f);
        NoErrors();
        Assert.Equal(300, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("Unlocked", PlayerPrefs.GetString("TrophiesUnlocked"));
        Assert.False(door.activeSelf);
        // Opening switches the door off, makes its node walkable and sets the entrance animator to
        // OpenDoor.
        Assert.True(AstarPath.active.GetNearest(door.transform.position).node.Walkable);
        Assert.True(entrance.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("OpenDoor"));
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.ATTACK), Object.FindObjectOfType<HQExtrasTutorial>().PopUp.TextBox.text);
        door.SetActive(true);
        // A fresh entrance with the door active again reads the saved purchase and switches the
        // door off during startup.
        TrophyRoomEntrance(window, new[] { door });
        Assert.False(door.activeSelf);
    }

    DebugConsole Console()
    {
        var go = new GameObject("DebugConsole");
        // Built inactive so Print and Menu are set before the console's startup.
        go.SetActive(false);
        var console = go.AddComponent<DebugConsole>();
        console.Print = Add<Text>(canvas, "Log");
        console.Menu = Child(canvas, "DebugMenu");
        go.SetActive(true);
        return console;
    }

    [Fact]
    public void TheDebugConsoleLogsRevealsTheMapAndResetStartsAfresh()
    {
        Scene();
        var console = Console();
        for (int i = 1; i <= 12; i++)
            Debug.Log("message " + i);
        // Twelve lines are logged and only the last ten stay, so messages 1 and 2 are gone; the
        // extra newline lets the check catch message 2 even on the final line.
        Assert.DoesNotContain("message 2\n", console.Print.text + "\n");
        Assert.EndsWith("[Log] : message 12", console.Print.text);
        Assert.Equal(10, console.Print.text.Split("[Log]").Length - 1);

        var room = new GameObject("Room").AddComponent<TaggedDungeonPiece>();
        var floor = Add<SpriteRenderer>(room.gameObject, "Floor");
        floor.color = new Color(1, 1, 1, 0);
        // A floor at alpha 0 is faded fully in within about two and a half seconds, and the room
        // is marked revealed.
        console.RevealRooms();
        Run(2.5f);
        Assert.Equal(1f, floor.color.a);
        Assert.True(room.revealed);

        PlayerPrefs.SetInt("TotalGold", 500);
        TutorialManager.Singleton.PlayedTutorial = true;
        TutorialManager.Singleton.PlayingHQTut = true;
        ComicController.PrefabName = "Comic5_FinalBoss";
        // Reset must clear the saved gold, both tutorial flags and InGameCompleted, return the
        // comic to the intro, and load MainMenu.
        console.Reset();
        Run(4f);

        NoErrors();
        Assert.False(PlayerPrefs.HasKey("TotalGold"));
        Assert.False(TutorialManager.Singleton.PlayedTutorial || TutorialManager.Singleton.PlayingHQTut);
        Assert.False(TutorialManager.Singleton.json.GetBoolean("InGameCompleted"));
        Assert.Equal("Comic1_Intro", ComicController.PrefabName);
        Assert.Equal("MainMenu", Application.loadedLevelName);
    }

    [Theory]
    [InlineData("Cheat", "TotalGold", 9999999)]
    [InlineData("BlueGems", "Gem_Att", 199)]
    public void CheatsWriteTheirValuesAndReturnToTheHq(string cheat, string key, int value)
    {
        Scene();
        var oc = Objectives();
        var console = Console();

        // SendMessage calls the console method named by the case, Cheat or BlueGems, on the
        // console's game object.
        console.SendMessage(cheat);
        Run(4f);

        NoErrors();
        // Within four seconds each cheat writes its value, closes the debug menu, destroys the
        // objective controller and loads GumballHQ.
        Assert.Equal(value, PlayerPrefs.GetInt(key));
        Assert.False(oc);
        Assert.False(console.Menu.activeSelf);
        Assert.Equal("GumballHQ", Application.loadedLevelName);
    }
}
