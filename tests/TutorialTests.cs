using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // Gives each unset UI field of a component a child of its own, as the scene's hierarchy would.
    static T Fill<T>(T c) where T : Component
    {
        foreach (var f in typeof(T).GetFields())
        {
            if (f.GetValue(c) as Object)
                continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, Add<Transform>(c.transform, f.Name).gameObject);
            else if (new[] { typeof(Text), typeof(Image), typeof(RectTransform), typeof(CanvasGroup) }.Contains(f.FieldType))
                f.SetValue(c, new GameObject(f.Name).AddComponent(f.FieldType));
            else
                continue;
            var child = f.GetValue(c) as Component;
            if (child)
                child.transform.SetParent(c.transform);
        }
        return c;
    }

    static TutorialPopUp PopUp(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var popUp = go.AddComponent<TutorialPopUp>();
        popUp.PopUpText = Add<Text>(go.transform, "Text");
        popUp.Button = Add<Button>(go.transform, "Button");
        popUp.Group = go.AddComponent<CanvasGroup>();
        go.SetActive(true);
        return popUp;
    }

    // The persistent tutorial manager with its mission and HQ prompts and the tutorial objective.
    static TutorialManager Manager()
    {
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        ComicController.SceneOnCompletion = "MainInGame";
        var go = new GameObject("TutorialManager");
        go.SetActive(false);
        var tm = go.AddComponent<TutorialManager>();
        tm.PopUp = PopUp("PopUp");
        tm.HQPopUp = PopUp("HQPopUp");
        tm.WindowGroup = go.AddComponent<CanvasGroup>();
        tm.TutorialObjective = Add<TutorialObjective>(go.transform, "TutorialObjective");
        tm.TutorialObjective.SpawnObjectives = false;
        tm.TutorialObjective.NumberToCollect = 1;
        go.SetActive(true);
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        return tm;
    }

    static void Sound()
    {
        var audio = new GameObject("AudioControl");
        audio.SetActive(false);
        var ac = audio.AddComponent<AudioControl>();
        ac.AudioSourceOBJ = audio.AddComponent<AudioSource>();
        ac.SecondarySource = audio.AddComponent<AudioSource>();
        ac.OneShotAudioSource = audio.AddComponent<AudioSource>();
        ac.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        ac.Button = new[] { new AudioClip { name = "Click" } };
        audio.SetActive(true);
    }

    static Loading LoadingOverlay()
    {
        var canvas = new GameObject("LoadingCanvas");
        canvas.SetActive(false);
        var loading = Add<Loading>(canvas.transform, "Loading");
        loading.MainCanvas = canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        loading.Group = loading.gameObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Add<RectTransform>(loading.transform, "MainScreen");
        loading.CenterDisc = Add<RectTransform>(loading.transform, "CenterDisc");
        loading.LoadingText = Add<Text>(loading.transform, "LoadingText");
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();
        canvas.SetActive(true);
        return loading;
    }

    static GameObject Player()
    {
        var player = new GameObject("Player");
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        player.AddComponent<Rigidbody2D>();
        return player;
    }

    // The fixed "Tutorial" map: a corridor of five floor tiles from the start tile, the trigger on the
    // start tile (the load holds the game until a prompt is dismissed) and the tutorial's loot on the last.
    static void TutorialMap(TutorialTrigger trigger)
    {
        var map = trigger.transform.parent.gameObject;
        new GameObject("StartTile").transform.SetParent(map.transform);
        for (int x = 0; x < 5; x++)
        {
            var floor = Add<SpriteRenderer>(map.transform, "Floor");
            floor.transform.localPosition = new Vector3(x, 0, 0);
            floor.tag = "Walkable";
        }
        var box = trigger.gameObject.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        var arrow = new GameObject("Arrow");
        arrow.transform.SetParent(trigger.transform);
        arrow.SetActive(false);
        trigger.Arrows = new[] { arrow };
        var loot = Add<TutorialLoot>(map.transform, "TutorialLoot");
        loot.transform.localPosition = new Vector3(4, 0, 0);
        Resources.Register("Tutorial", map);
    }

    static MapGenerator MissionScene(Transform player)
    {
        var ocGo = new GameObject("ObjectiveController");
        ocGo.SetActive(false);
        var oc = ocGo.AddComponent<ObjectiveController>();
        oc.AllObjectives = new Objective[0];
        oc.Prefabs = new Objective[0];
        ocGo.SetActive(true);
        new GameObject("A*").AddComponent<AstarPath>();
        var mapGo = new GameObject("MapGenerator");
        mapGo.SetActive(false);
        var map = mapGo.AddComponent<MapGenerator>();
        map.DungeonFlows = new[] { "SchoolFlow" };
        map.Player = player;
        map.Door = new GameObject("Door").AddComponent<Animator>();
        map.Explosion = new GameObject("Explosion").AddComponent<Animator>();
        return map;
    }

    static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f)
            Engine.Step(0.1f);
    }

    [Fact]
    public void TutorialMapPromptsStepThroughAndTheLootEndsTheTutorial()
    {
        Engine.Reset();
        var tm = Manager();
        Sound();
        Loading loading = LoadingOverlay();
        var trigger = new GameObject("Tutorial").transform;
        var movement = Add<MovementTrigger>(trigger, "MovementTrigger");
        movement.TriggerStrings = new[] { "Tap a tile to move", "Doors lead on" };
        TutorialMap(movement);
        var player = Player();
        var map = MissionScene(player.transform);

        // Play on a new game: the intro comic first.
        Assert.True(tm.LoadTutorialLevel(false));
        map.gameObject.SetActive(true);

        Assert.True(map.TutorialLoaded);
        Assert.Same(tm.TutorialObjective, ObjectiveController.Singleton.CurrentObjective);
        Assert.Equal(new Vector3(0, 0, 0.6f), player.transform.position);
        Assert.True(tm.TutorialPause);

        // The player stands in the trigger: its first prompt, the game held, the arrow up.
        Frames(7f);
        Assert.True(player.activeSelf);
        var live = Object.FindObjectOfType<MovementTrigger>();
        Assert.Same(live, tm.CurrentTrigger);
        Assert.True(tm.PopUp.gameObject.activeSelf);
        Assert.Equal("Tap a tile to move", tm.PopUp.PopUpText.text);
        Assert.True(tm.TutorialPause);
        Assert.True(live.Arrows[0].activeSelf);

        // Dismiss: the next prompt, the arrow gone; Dismiss again: the prompt closes, the game runs.
        tm.PopUp.Button.onClick.Invoke();
        Assert.Equal("Doors lead on", tm.PopUp.PopUpText.text);
        Assert.False(live.Arrows[0].activeSelf);
        tm.PopUp.Button.onClick.Invoke();
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(tm.TutorialPause);

        // The tutorial's loot ends it: saved as played, and the comic loads, leading to the HQ.
        Object.FindObjectOfType<TutorialLoot>().Collect();
        Assert.Equal("ComicBook", loading.LevelToLoad);
        Assert.Equal("GumballHQ", ComicController.SceneOnCompletion);
        Assert.Contains("\"InGameCompleted\":true", PlayerPrefs.GetString("TutorialProgress"));
        Assert.False(tm.LoadTutorialLevel(false));
    }

    [Fact]
    public void BattleTriggerWaitsForCombatBeforeItsLastPrompts()
    {
        Engine.Reset();
        var tm = Manager();
        Sound();
        var player = Player();
        var state = player.AddComponent<PlayerStateController>();
        state.enabled = false;
        var battle = new GameObject("BattleTrigger").AddComponent<BattleTrigger>();
        battle.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        battle.Arrows = new[] { new GameObject("Arrow") };
        battle.TriggerStrings = new[] { "A guard!", "Tap him", "Combat: trade blows", "Boost to defend" };

        Engine.Step(0.1f);
        Assert.Equal("A guard!", tm.PopUp.PopUpText.text);
        Assert.True(tm.TutorialPause);
        tm.PopUp.Button.onClick.Invoke();
        Assert.Equal("Tap him", tm.PopUp.PopUpText.text);
        Assert.False(battle.Arrows[0].activeSelf);

        // Nothing more until combat starts: the prompt goes and the player may act.
        tm.PopUp.Button.onClick.Invoke();
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(tm.TutorialPause);
        tm.UpdateCurrentTutorial(TutorialManager.TutorialType.MOVEMENT);
        tm.UpdateCurrentTutorial(TutorialManager.TutorialType.BATTLE);
        Assert.False(tm.PopUp.gameObject.activeSelf);

        // Combat begins: the game holds for the combat prompts, once.
        state.CheckIfCombatTutorialPlayed();
        Assert.True(PauseMenu.Paused);
        Assert.Equal("Combat: trade blows", tm.PopUp.PopUpText.text);
        state.CheckIfCombatTutorialPlayed();
        Assert.Equal("Combat: trade blows", tm.PopUp.PopUpText.text);
        tm.PopUp.Button.onClick.Invoke();
        Assert.Equal("Boost to defend", tm.PopUp.PopUpText.text);
        tm.PopUp.Button.onClick.Invoke();
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
    }

    static TutorialManager.TutorialDetails Page(GameObject parent, TranslationManager.TranslationType text)
    {
        var anim = new GameObject("Anim" + text);
        anim.transform.SetParent(parent.transform);
        anim.SetActive(false);
        return new TutorialManager.TutorialDetails { TranslatedPopUpText = text, TranslatedTitle = TranslationManager.TranslationType.ATTACK, Animation = anim };
    }

    // The additive "InGameTutorial" scene: the tips, their dock and pop-up, beside the mission's
    // main canvas and tutorial camera.
    static InGameTutorial Tips()
    {
        new GameObject("MainCanvas") { tag = "MainCanvas" }.AddComponent<UIAlphaAtlasFixup>();
        new GameObject("TutorialCamera") { tag = "TutorialCamera" };
        var go = new GameObject("InGameTutorial");
        go.SetActive(false);
        var tips = go.AddComponent<InGameTutorial>();
        var text = Add<RectTransform>(go.transform, "PopUpText");
        tips.PopUp.PopUpText = text.gameObject;
        tips.PopUp.TextBox = Add<Text>(text, "TextBox");
        tips.PopUp.Title = Add<Text>(text, "Title");
        tips.PopUp.NextButton = Add<Button>(text, "Next");
        tips.PopUp.Group = text.gameObject.AddComponent<CanvasGroup>();
        tips.Dock = Add<Transform>(go.transform, "Dock").gameObject;
        tips.MiniAnims = Add<Transform>(go.transform, "MiniAnims").gameObject;
        tips.FirstPlayDetails = new[] { Page(go, TranslationManager.TranslationType.DEFENSE), Page(go, TranslationManager.TranslationType.FIND_INTEL) };
        tips.FirstCombat = new TutorialManager.TutorialDetails[0];
        tips.BossBoost = new TutorialManager.TutorialDetails[0];
        tips.UnlockPowerBelt = Page(go, TranslationManager.TranslationType.BLIND);
        tips.UnlockTechWatch = Page(go, TranslationManager.TranslationType.FEAR);
        go.SetActive(true);
        return tips;
    }

    [Fact]
    public void FirstMissionShowsItsTipOnce()
    {
        Engine.Reset();
        PauseMenu.Paused = false;
        var objective = new GameObject("Collect").AddComponent<CollectObjective>();
        objective.NumberToCollect = 2;
        var map = MapTests.MissionScene(objective);
        Sound();
        // The HUD's objective announcement, shown as the mission starts.
        var hud = MapTests.Hud();
        var announceGo = new GameObject("ObjectivePopUp");
        announceGo.SetActive(false);
        announceGo.transform.SetParent(hud.transform);
        var announce = announceGo.AddComponent<ObjectivePopUp>();
        Fill(announce).MissionTextObject = Fill(Add<MissionText>(hud.transform, "MissionText"));
        map.PopUpControl = announce;
        var tips = Tips();
        Assert.False(tips.gameObject.activeSelf);
        map.gameObject.SetActive(true);

        // Three seconds after the player appears, the first tip, with the game held.
        Frames(8f);
        Assert.True(tips.gameObject.activeSelf);
        Assert.True(tips.Dock.activeInHierarchy);
        Assert.Equal("TutorialCamera", tips.Dock.transform.parent.name);
        string page1 = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.DEFENSE);
        Assert.Equal(page1, tips.PopUp.TextBox.text);
        Assert.True(tips.FirstPlayDetails[0].Animation.activeSelf);
        Assert.True(PauseMenu.Paused);
        Assert.True(TutorialManager.Singleton.TutorialPause);
        Assert.Equal(1, PlayerPrefs.GetInt("InGameTut"));

        tips.PopUp.NextButton.onClick.Invoke();
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.FIND_INTEL), tips.PopUp.TextBox.text);
        Assert.False(tips.FirstPlayDetails[0].Animation.activeSelf);
        tips.PopUp.NextButton.onClick.Invoke();
        Engine.Step(0.6f);
        Assert.False(tips.gameObject.activeSelf);
        Assert.False(tips.Dock.activeSelf);
        Assert.False(PauseMenu.Paused);
        Assert.False(TutorialManager.Singleton.TutorialPause);

        // The next mission: seen, not shown again.
        map.CheckForTutorialPopUp();
        Engine.Step(0.1f);
        Assert.False(tips.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
    }
}
