/*
 * Drives the game's tutorial flows in xUnit by building each scene from bare GameObjects and
 * stepping the engine by hand. Helpers assemble the tutorial manager, audio, loading overlay,
 * player, maps, objective controller and tips object. Most of them add components to an inactive
 * GameObject and activate it only after the fields are set, so the component's startup code sees
 * them. Each test calls Engine.Reset, builds what it needs, advances time with Engine.Step or
 * Frames and clicks pop-up buttons through onClick. It then checks pop-up text, the pause flags
 * and PlayerPrefs. Static flags such as PauseMenu.Paused outlive a test, so every test sets them
 * again before use.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Creates a GameObject with the given name under parent, adds T and returns the new component.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // Gives each unset UI field of a component a child of its own, as the scene's hierarchy would.
    internal static T Fill<T>(T c) where T : Component
    {
        // Walks the public fields declared on the static type T, so extra fields of a derived
        // runtime type are never filled.
        foreach (var f in typeof(T).GetFields())
        {
            // Unity's Object-to-bool conversion is false for null and for destroyed objects, so
            // only live references are kept.
            if (f.GetValue(c) as Object)
                continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, Add<Transform>(c.transform, f.Name).gameObject);
            else if (new[] { typeof(Text), typeof(Image), typeof(Button), typeof(RectTransform), typeof(CanvasGroup) }.Contains(f.FieldType))
                f.SetValue(c, new GameObject(f.Name).AddComponent(f.FieldType));
            else
                continue;
            // The field is read back because a GameObject field gives null here, and that child
            // was already parented by Add; only the new component objects still need moving under
            // c.
            var child = f.GetValue(c) as Component;
            if (child)
                child.transform.SetParent(c.transform);
        }
        return c;
    }

    /// <summary>
    /// Fill runs while the object is inactive, so TutorialPopUp starts only once its Text, Button
    /// and other fields exist.
    /// </summary>
    static TutorialPopUp PopUp(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var popUp = Fill(go.AddComponent<TutorialPopUp>());
        go.SetActive(true);
        return popUp;
    }

    // The persistent tutorial manager with its mission and HQ prompts and the tutorial objective.
    static TutorialManager Manager()
    {
        // These statics persist between tests. SceneOnCompletion starts at "MainInGame" so the
        // first test can see collecting the loot change it to "GumballHQ".
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        ComicController.SceneOnCompletion = "MainInGame";
        var go = new GameObject("TutorialManager");
        // Stays inactive until PopUp, HQPopUp, WindowGroup and TutorialObjective are assigned.
        go.SetActive(false);
        var tm = go.AddComponent<TutorialManager>();
        tm.PopUp = PopUp("PopUp");
        tm.HQPopUp = PopUp("HQPopUp");
        tm.WindowGroup = go.AddComponent<CanvasGroup>();
        tm.TutorialObjective = Add<TutorialObjective>(go.transform, "TutorialObjective");
        go.SetActive(true);
        // A camera tagged MainCamera is created so Camera.main finds one.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        return tm;
    }

    static void Sound()
    {
        // SceneParts.Audio fills this inactive object, and activating it afterwards starts the
        // audio control with everything in place.
        var audio = new GameObject("AudioControl");
        audio.SetActive(false);
        SceneParts.Audio(audio);
        audio.SetActive(true);
    }

    static Loading LoadingOverlay()
    {
        // Returns the Loading component, whose LevelToLoad the tests read to see which scene was
        // requested.
        var canvas = new GameObject("LoadingCanvas");
        canvas.SetActive(false);
        var loading = SceneParts.LoadingOverlay(canvas);
        canvas.SetActive(true);
        return loading;
    }

    static GameObject Player()
    {
        var player = new GameObject("Player");
        // The 0.8 box collider and the Rigidbody2D let the player's overlap with trigger colliders
        // raise trigger events.
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        player.AddComponent<Rigidbody2D>();
        return player;
    }

    // The fixed "Tutorial" map: a corridor of five floor tiles from the start tile, the trigger on the
    // start tile (the load holds the game until a prompt is dismissed) and the tutorial's loot on the last.
    static void TutorialMap(TutorialTrigger trigger)
    {
        // The trigger must already have a parent, and that parent becomes the map root registered
        // below.
        var map = trigger.transform.parent.gameObject;
        new GameObject("StartTile").transform.SetParent(map.transform);
        // The tiles sit at local x = 0, 1, 2, 3 and 4, all tagged Walkable.
        for (int x = 0; x < 5; x++)
        {
            var floor = Add<SpriteRenderer>(map.transform, "Floor");
            floor.transform.localPosition = new Vector3(x, 0, 0);
            floor.tag = "Walkable";
        }
        // The trigger's collider is a trigger, so the player standing on the start tile is
        // reported.
        var box = trigger.gameObject.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        var arrow = new GameObject("Arrow");
        arrow.transform.SetParent(trigger.transform);
        // The arrow starts hidden; the first test expects the first prompt to show it and the next
        // one to hide it.
        arrow.SetActive(false);
        trigger.Arrows = new[] { arrow };
        // x = 4 places the loot on the last of the five tiles.
        var loot = Add<TutorialLoot>(map.transform, "TutorialLoot");
        loot.transform.localPosition = new Vector3(4, 0, 0);
        // Registers the root under "Tutorial" so that a load by that name finds this map.
        Resources.Register("Tutorial", map);
    }

    /// <summary>
    /// Both objective lists are empty, so only the preset current objective and gadget index can
    /// steer what the game shows.
    /// </summary>
    static ObjectiveController Objectives(Objective current = null, int gadget = 0)
    {
        var ocGo = new GameObject("ObjectiveController");
        ocGo.SetActive(false);
        var oc = ocGo.AddComponent<ObjectiveController>();
        oc.AllObjectives = new Objective[0];
        oc.Prefabs = new Objective[0];
        oc.CurrentObjective = current;
        oc.GadgetIndex = gadget;
        ocGo.SetActive(true);
        return oc;
    }

    /// <summary>
    /// Returns the generator still inactive. Callers set its fields before activating it, or call
    /// its methods without ever activating it.
    /// </summary>
    static MapGenerator Map()
    {
        var mapGo = new GameObject("MapGenerator");
        mapGo.SetActive(false);
        return mapGo.AddComponent<MapGenerator>();
    }

    /// <summary>
    /// Creates an objective controller with no current objective, an AstarPath object and the one
    /// flow "SchoolFlow". It also adds door and explosion animators and leaves the generator
    /// inactive for the test to start.
    /// </summary>
    static MapGenerator MissionScene(Transform player)
    {
        Objectives();
        new GameObject("A*").AddComponent<AstarPath>();
        var map = Map();
        map.DungeonFlows = new[] { "SchoolFlow" };
        map.Player = player;
        map.Door = new GameObject("Door").AddComponent<Animator>();
        map.Explosion = new GameObject("Explosion").AddComponent<Animator>();
        return map;
    }

    /// <summary>
    /// Steps 0.1 s while the float sum stays below seconds. Rounding in the sum can add one step,
    /// so Frames(1f) runs about ten steps.
    /// </summary>
    static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f)
            Engine.Step(0.1f);
    }

    [Fact]
    public void TutorialMapPromptsStepThroughAndTheLootEndsTheTutorial()
    {
        // Clears the scene, so the objects built below are the only ones the engine steps.
        Engine.Reset();
        var tm = Manager();
        Sound();
        Loading loading = LoadingOverlay();
        // The "Tutorial" object becomes the map root, with the MovementTrigger as its child.
        var trigger = new GameObject("Tutorial").transform;
        var movement = Add<MovementTrigger>(trigger, "MovementTrigger");
        movement.TriggerStrings = new[] { "Tap a tile to move", "Doors lead on" };
        TutorialMap(movement);
        var player = Player();
        var map = MissionScene(player.transform);

        // Play on a new game: the intro comic first.
        Assert.True(tm.LoadTutorialLevel(false));
        // Activating the generator starts map generation, after LoadTutorialLevel(false) has just
        // returned true.
        map.gameObject.SetActive(true);

        // Loading the tutorial sets the tutorial objective as current, puts the player at the
        // origin with z 0.6 and holds the game.
        Assert.True(map.TutorialLoaded);
        Assert.Same(tm.TutorialObjective, ObjectiveController.Singleton.CurrentObjective);
        Assert.Equal(new Vector3(0, 0, 0.6f), player.transform.position);
        Assert.True(tm.TutorialPause);

        // The player stands in the trigger: its first prompt, the game held, the arrow up.
        Frames(7f);
        // Checks that the manager's current trigger is whichever MovementTrigger the scene now
        // holds, rather than the `movement` reference.
        var live = Object.FindObjectOfType<MovementTrigger>();
        Assert.Same(live, tm.CurrentTrigger);
        Assert.Equal("Tap a tile to move", tm.PopUp.PopUpText.text);
        Assert.True(tm.TutorialPause);
        Assert.True(live.Arrows[0].activeSelf);

        // Dismiss: the next prompt, the arrow gone; Dismiss again: the prompt closes, the game runs.
        tm.PopUp.Button.onClick.Invoke();
        // One click moves to the second of the two TriggerStrings and hides the arrow.
        Assert.Equal("Doors lead on", tm.PopUp.PopUpText.text);
        Assert.False(live.Arrows[0].activeSelf);
        tm.PopUp.Button.onClick.Invoke();
        // Half a second gives the pop-up time to close before the checks below.
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(tm.TutorialPause);

        // The tutorial's loot ends it: saved as played, and the comic loads, leading to the HQ.
        Object.FindObjectOfType<TutorialLoot>().Collect();
        // Collecting the loot requests "ComicBook" and points the comic's next scene at
        // "GumballHQ".
        Assert.Equal("ComicBook", loading.LevelToLoad);
        Assert.Equal("GumballHQ", ComicController.SceneOnCompletion);
        // Tutorial progress is saved as a JSON string under "TutorialProgress".
        Assert.Contains("\"InGameCompleted\":true", PlayerPrefs.GetString("TutorialProgress"));
        // Once the tutorial is saved as played, LoadTutorialLevel returns false.
        Assert.False(tm.LoadTutorialLevel(false));
    }

    [Fact]
    public void BattleTriggerWaitsForCombatBeforeItsLastPrompts()
    {
        // The player and the BattleTrigger both sit at the origin, so they overlap from the first
        // step.
        Engine.Reset();
        var tm = Manager();
        Sound();
        var player = Player();
        // The state controller is disabled so that its own updates stay off; the test calls
        // CheckIfCombatTutorialPlayed itself to start combat.
        var state = player.AddComponent<PlayerStateController>();
        state.enabled = false;
        var battle = new GameObject("BattleTrigger").AddComponent<BattleTrigger>();
        battle.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        battle.Arrows = new[] { new GameObject("Arrow") };
        battle.TriggerStrings = new[] { "A guard!", "Tap him", "Combat: trade blows", "Boost to defend" };

        // One step is enough for the overlap to show the first of the four strings and hold the
        // game.
        Engine.Step(0.1f);
        Assert.Equal("A guard!", tm.PopUp.PopUpText.text);
        Assert.True(tm.TutorialPause);
        tm.PopUp.Button.onClick.Invoke();
        Assert.Equal("Tap him", tm.PopUp.PopUpText.text);
        Assert.False(battle.Arrows[0].activeSelf);

        // Nothing more until combat starts: the prompt goes and the player may act.
        tm.PopUp.Button.onClick.Invoke();
        // After the second string closes, the last two strings wait for combat.
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(tm.TutorialPause);
        // Neither tutorial update reopens the pop-up, so only the combat check can show the
        // remaining prompts.
        tm.UpdateCurrentTutorial(TutorialManager.TutorialType.MOVEMENT);
        tm.UpdateCurrentTutorial(TutorialManager.TutorialType.BATTLE);
        Assert.False(tm.PopUp.gameObject.activeSelf);

        // Combat begins: the game holds for the combat prompts, once.
        state.CheckIfCombatTutorialPlayed();
        // The combat prompts pause the game through PauseMenu.Paused.
        Assert.True(PauseMenu.Paused);
        Assert.Equal("Combat: trade blows", tm.PopUp.PopUpText.text);
        // A second combat check leaves the prompt on its first combat page, so the prompts run
        // once.
        state.CheckIfCombatTutorialPlayed();
        Assert.Equal("Combat: trade blows", tm.PopUp.PopUpText.text);
        tm.PopUp.Button.onClick.Invoke();
        Assert.Equal("Boost to defend", tm.PopUp.PopUpText.text);
        tm.PopUp.Button.onClick.Invoke();
        Engine.Step(0.5f);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
    }

    /// <summary>
    /// Builds one tip page with the given text key and the fixed title ATTACK. Its inactive
    /// animation child is named "Anim" plus the key.
    /// </summary>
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
        // The tagged MainCanvas and TutorialCamera objects are what the tips use; the
        // first-mission test expects the Dock to move under TutorialCamera.
        new GameObject("MainCanvas") { tag = "MainCanvas" }.AddComponent<UIAlphaAtlasFixup>();
        new GameObject("TutorialCamera") { tag = "TutorialCamera" };
        // Stays inactive until the pop-up parts, the dock and every page list are set.
        var go = new GameObject("InGameTutorial");
        go.SetActive(false);
        var tips = go.AddComponent<InGameTutorial>();
        var text = Add<RectTransform>(go.transform, "PopUpText");
        // The pop-up's text box, title, Next button and CanvasGroup all hang under one PopUpText
        // object.
        tips.PopUp.PopUpText = text.gameObject;
        tips.PopUp.TextBox = Add<Text>(text, "TextBox");
        tips.PopUp.Title = Add<Text>(text, "Title");
        tips.PopUp.NextButton = Add<Button>(text, "Next");
        tips.PopUp.Group = text.gameObject.AddComponent<CanvasGroup>();
        tips.Dock = Add<Transform>(go.transform, "Dock").gameObject;
        tips.MiniAnims = Add<Transform>(go.transform, "MiniAnims").gameObject;
        // Two first-play pages and no first-combat pages. Gadget 1 leads to BLIND and gadget 2 to
        // FEAR, while a boss leads to CRITICAL, as the later tests check.
        tips.FirstPlayDetails = new[] { Page(go, TranslationManager.TranslationType.DEFENSE), Page(go, TranslationManager.TranslationType.FIND_INTEL) };
        tips.FirstCombat = new TutorialManager.TutorialDetails[0];
        tips.BossBoost = new[] { Page(go, TranslationManager.TranslationType.CRITICAL) };
        tips.UnlockPowerBelt = Page(go, TranslationManager.TranslationType.BLIND);
        tips.UnlockTechWatch = Page(go, TranslationManager.TranslationType.FEAR);
        go.SetActive(true);
        return tips;
    }

    [Fact]
    public void FirstMissionShowsItsTipOnce()
    {
        // PauseMenu.Paused is static, so it is cleared before this test checks it.
        Engine.Reset();
        PauseMenu.Paused = false;
        // The collect objective needs two items before it completes.
        var objective = new GameObject("Collect").AddComponent<CollectObjective>();
        objective.NumberToCollect = 2;
        var map = MapTests.MissionScene(objective);
        Sound();
        // The HUD's objective announcement, shown as the mission starts.
        var hud = MapTests.Hud();
        // The announcement is built inactive under the HUD, and Fill gives both it and its
        // MissionText their UI children.
        var announceGo = new GameObject("ObjectivePopUp");
        announceGo.SetActive(false);
        announceGo.transform.SetParent(hud.transform);
        var announce = announceGo.AddComponent<ObjectivePopUp>();
        Fill(announce).MissionTextObject = Fill(Add<MissionText>(hud.transform, "MissionText"));
        map.PopUpControl = announce;
        var tips = Tips();
        // The tips object is hidden right after setup and appears only when the map asks for it.
        Assert.False(tips.gameObject.activeSelf);
        // Starting the mission begins the timed first-play tip.
        map.gameObject.SetActive(true);

        // Three seconds after the player appears, the first tip, with the game held.
        Frames(8f);
        Assert.True(tips.gameObject.activeSelf);
        // When shown, the tips move their Dock under the TutorialCamera object.
        Assert.Equal("TutorialCamera", tips.Dock.transform.parent.name);
        string page1 = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.DEFENSE);
        Assert.Equal(page1, tips.PopUp.TextBox.text);
        Assert.True(tips.FirstPlayDetails[0].Animation.activeSelf);
        Assert.True(PauseMenu.Paused);
        Assert.True(TutorialManager.Singleton.TutorialPause);
        // Showing the first-play tip stores InGameTut = 1, and that stored value is what stops it
        // showing again.
        Assert.Equal(1, PlayerPrefs.GetInt("InGameTut"));

        // Next moves to the FIND_INTEL page and hides the first page's animation.
        tips.PopUp.NextButton.onClick.Invoke();
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.FIND_INTEL), tips.PopUp.TextBox.text);
        Assert.False(tips.FirstPlayDetails[0].Animation.activeSelf);
        tips.PopUp.NextButton.onClick.Invoke();
        // 0.6 s lets the closing tip finish before the pause flags are checked.
        Engine.Step(0.6f);
        Assert.False(tips.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
        Assert.False(TutorialManager.Singleton.TutorialPause);

        // The next mission: seen, not shown again.
        map.CheckForTutorialPopUp();
        // With InGameTut stored, the check shows nothing.
        Engine.Step(0.1f);
        Assert.False(tips.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused);
    }

    // The power belt, tech watch and boss boost tips on the tips object whose first-play tip has closed.
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(0)]
    public void ATipAfterTheFirstPlayTipClosedIsShownAndDismissed(int gadget)
    {
        // Each case starts from a cleared scene and an unpaused game.
        Engine.Reset();
        PauseMenu.Paused = false;
        // Gadget 0 gives the mission a boss objective, and gadgets 1 and 2 give it none.
        var map = MapTests.MissionScene(gadget == 0 ? new GameObject("Boss").AddComponent<BossObjective>() : null);
        ObjectiveController.Singleton.GadgetIndex = gadget;
        Sound();
        var tips = Tips();
        Engine.Step(0.1f);
        // The first check shows the two-page first-play tip, and the two Next clicks below close
        // it.
        map.CheckForTutorialPopUp();
        Frames(1f);
        tips.PopUp.NextButton.onClick.Invoke();
        tips.PopUp.NextButton.onClick.Invoke();
        Frames(1f);
        Assert.False(tips.gameObject.activeSelf || PauseMenu.Paused);

        // The same tips object is asked again and now shows the gadget or boss tip.
        map.CheckForTutorialPopUp();
        Frames(1f);
        Assert.True(tips.Dock.activeInHierarchy && tips.PopUp.PopUpText.activeInHierarchy);
        // The pop-up's group must be fully faded in, to two decimal places.
        Assert.Equal(1f, tips.PopUp.Group.alpha, 2);
        Assert.True(PauseMenu.Paused && TutorialManager.Singleton.TutorialPause);
        // Releasing Escape dismisses the tip without the Next button.
        Input.SetKeyUp(KeyCode.Escape);
        Frames(1f);
        // After dismissal, Singleton compares equal to null and both pause flags are clear.
        Assert.True(InGameTutorial.Singleton == null);
        Assert.False(PauseMenu.Paused || TutorialManager.Singleton.TutorialPause);
    }

    // An HQ NPC at x whose trigger is the tile it stands on, with the shared chat window.
    static T Npc<T>(string name, float x, GameObject menu, NPCChatWindow chat) where T : MenuTriggerDetection
    {
        // Kept inactive until ObjectToEnable and ChatWindow are set. The trigger collider at x is
        // the tile the player must reach.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        var npc = go.AddComponent<T>();
        npc.ObjectToEnable = menu;
        npc.ChatWindow = chat;
        go.SetActive(true);
        return npc;
    }

    // Bobert's upgrade screen with no upgrades to offer, kept closed.
    static UpgradeScreen Shop(Transform canvas)
    {
        // Fill gives the screen its UI children while it is inactive and parented under the
        // canvas.
        var go = new GameObject("UpgradeScreen");
        go.SetActive(false);
        go.transform.SetParent(canvas);
        var shop = Fill(go.AddComponent<UpgradeScreen>());
        shop.Pages = new GameObject[0];
        foreach (var name in new[] { "SpyGadgetTab", "PowerTab" })
        {
            // Each tab is filled, given no sub-tabs and a WhiteFlashAnimation on an Image added to
            // its Panel.
            var tab = Fill(Add<UpgradeTab>(go.transform, name));
            tab.UpgradeTabs = new UpgradeTab[0];
            tab.WhiteFlash = tab.Panel.AddComponent<Image>().gameObject.AddComponent<WhiteFlashAnimation>();
            // The tab goes into the UpgradeScreen public field named exactly like the tab. With no
            // such field, GetField returns null and SetValue throws.
            typeof(UpgradeScreen).GetField(name).SetValue(shop, tab);
        }
        // The upgrade parts live on an inactive object and have empty detail and tab lists.
        var parts = new GameObject("Parts");
        parts.SetActive(false);
        shop.spyGadgetUpgrade = parts.AddComponent<SpyGadgetUpgrade>();
        shop.spyGadgetUpgrade.GadgetsDetails = new SpyGadgetUpgrade.GadgetDetails[0];
        shop.powerUpgrade = parts.AddComponent<PowerUpgrades>();
        shop.powerUpgrade.Tabs = new PowerTab[0];
        return shop;
    }

    [Fact]
    public void HqWalkthroughLeadsFromNicoleToBobertAndBackAndIsSaved()
    {
        // Progress is stored with the in-game tutorial done and HqComplete false, so the HQ
        // walkthrough starts.
        Engine.Reset();
        PlayerPrefs.SetString("TutorialProgress", "{\"InGameCompleted\":true,\"HqComplete\":false}");
        var tm = Manager();
        Sound();
        new GameObject("TranslationManager").AddComponent<TranslationManager>();
        var canvas = new GameObject("Canvas").AddComponent<UIAlphaAtlasFixup>().transform;
        var player = Player();
        Add<Animator>(player.transform, "Rig");
        player.AddComponent<CharacterAnimController>();
        // Path following and player state are off; the test moves the player itself in walkTo.
        var follower = player.AddComponent<PathFollower>();
        follower.enabled = false;
        var state = player.AddComponent<PlayerStateController>();
        state.enabled = false;
        state.Follower = follower;

        // Nicole and Bobert share one chat window, which starts hidden.
        var chat = Add<NPCChatWindow>(canvas, "ChatWindow");
        chat.gameObject.SetActive(false);
        var missions = new GameObject("MissionSelect");
        missions.SetActive(false);
        UpgradeScreen shop = Shop(canvas);
        // Nicole at x = 0 overlaps the player at the origin from the first step. Bobert stands at
        // x = -5.
        var nicole = Npc<NicoleMissionNPC>("Nicole_MissionNPC", 0, missions, chat);
        var bobert = Npc<BobartLarryNPC>("Bobert_UpgradeNPC", -5, shop.gameObject, chat);
        var hq = Add<HqTrigger>(canvas, "HqTrigger");
        hq.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        hq.Portrait = Add<Image>(canvas, "Portrait");
        // The portraits carry names so the asserts can tell which speaker is shown.
        hq.Portraits = new[] { new Sprite { name = "Nicole" }, new Sprite { name = "Bobert" }, new Sprite { name = "Larry" } };
        hq.BobertArrow = new GameObject("Arrow");
        // Nine strings, "Step 0" to "Step 8", one for each prompt of the walkthrough.
        hq.TriggerStrings = Enumerable.Range(0, 9).Select(i => "Step " + i).ToArray();
        var popUp = tm.HQPopUp;
        // Each press clicks the HQ pop-up's button and then waits half a second for it to advance
        // or close.
        System.Action press = () => { popUp.Button.onClick.Invoke(); Engine.Step(0.5f); };
        // Marks the NPC as clicked and moves the player onto its tile. Three steps let the trigger
        // and the NPC react.
        System.Action<MenuTriggerDetection> walkTo = npc =>
        {
            npc.ClickedOn = true;
            player.transform.position = npc.transform.position;
            Engine.Step(0.1f);
            Engine.Step(0.1f);
            Engine.Step(0.1f);
        };

        // Standing at Nicole's tile on the first visit: her introduction.
        Engine.Step(0.1f);
        // Nicole's tile starts the walkthrough: first prompt, her portrait and her Talk animation.
        Assert.True(tm.PlayingHQTut);
        Assert.Equal("Step 0", popUp.PopUpText.text);
        Assert.Equal("Nicole", hq.Portrait.sprite.name);
        Assert.True(nicole.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Talk"));
        press();
        // She sends the player to Bobert, the arrow over him, and the prompt lets the player go.
        Assert.Equal("Step 1", popUp.PopUpText.text);
        // Nicole's collider is off while the player heads to Bobert and comes back on at Step 4.
        Assert.False(nicole.GetComponent<BoxCollider2D>().enabled);
        // The arrow is an instance of BobertArrow, found by the "(Clone)" suffix Unity gives
        // instantiated objects.
        var arrow = Object.FindObjectsOfType<Transform>().First(t => t.name == "Arrow(Clone)").gameObject;
        Assert.True(arrow.activeSelf);
        press();
        Assert.False(popUp.gameObject.activeSelf);
        Assert.False(tm.TutorialPause);

        // Reaching Bobert shows Step 2 with his portrait and hides the arrow.
        walkTo(bobert);
        Assert.Equal("Step 2", popUp.PopUpText.text);
        Assert.Equal("Bobert", hq.Portrait.sprite.name);
        Assert.False(arrow.activeSelf);
        // Bobert opens his shop; closing it brings the next prompts.
        press();
        // The press opens Bobert's shop and closes the pop-up.
        Assert.True(shop.gameObject.activeSelf);
        Assert.False(popUp.gameObject.activeSelf);
        Engine.Step(0.5f);
        // Closing the shop and waiting a second brings Step 3.
        shop.CloseWindow();
        Frames(1f);
        Assert.False(shop.gameObject.activeSelf);
        Assert.Equal("Step 3", popUp.PopUpText.text);
        press();
        Assert.Equal("Step 4", popUp.PopUpText.text);
        Assert.True(nicole.GetComponent<BoxCollider2D>().enabled);
        press();
        Assert.False(popUp.gameObject.activeSelf);

        // Back to Nicole: the last prompts, then her missions open and the walkthrough is done.
        walkTo(nicole);
        for (int i = 5; i < 9; i++)
        {
            Assert.Equal("Step " + i, popUp.PopUpText.text);
            press();
        }
        Assert.False(popUp.gameObject.activeSelf);
        // The last press opens her mission select, ends the walkthrough and saves HqComplete.
        Assert.True(missions.activeSelf);
        Assert.False(tm.PlayingHQTut);
        Assert.False(tm.TutorialPause);
        Assert.Contains("\"HqComplete\":true", PlayerPrefs.GetString("TutorialProgress"));
        // Once the walkthrough is saved, SetHQTutorialState(false) returns false.
        Assert.False(tm.SetHQTutorialState(false));
    }

    [Theory]
    [InlineData(1, false, "PowerBeltTut", TranslationManager.TranslationType.BLIND)]
    [InlineData(2, false, "TechWatchTut", TranslationManager.TranslationType.FEAR)]
    [InlineData(2, true, "BossBoostTut", TranslationManager.TranslationType.CRITICAL)]
    public void LaterMissionsShowTheirGadgetOrBossTipOnce(int gadget, bool boss, string key, TranslationManager.TranslationType text)
    {
        // Every case starts with the tutorial manager, audio and translations in place.
        Engine.Reset();
        Manager();
        Sound();
        new GameObject("TranslationManager").AddComponent<TranslationManager>();
        // InGameTut = 1 marks the first-play tip as seen, so the first check goes straight to the
        // gadget or boss tip.
        PlayerPrefs.SetInt("InGameTut", 1);
        // The boss case also marks the tech watch tip as seen, and with gadget 2 it expects the
        // boss boost tip.
        if (boss)
            PlayerPrefs.SetInt("TechWatchTut", 1);
        Objectives(boss ? new GameObject("Boss").AddComponent<BossObjective>() : null, gadget);
        var tips = Tips();
        Engine.Step(0.1f);

        // The check is called on a fresh generator that is never activated.
        Map().CheckForTutorialPopUp();
        Engine.Step(0.1f);
        Assert.True(tips.gameObject.activeSelf);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(text), tips.PopUp.TextBox.text);
        Assert.True(PauseMenu.Paused);
        tips.PopUp.NextButton.onClick.Invoke();
        Frames(1f);
        // Dismissing the tip stores its key as 1, and afterwards the tips object tests false as a
        // Unity object.
        Assert.Equal(1, PlayerPrefs.GetInt(key));
        Assert.False(tips);
        Assert.False(PauseMenu.Paused);
        Assert.False(TutorialManager.Singleton.TutorialPause);
    }

    [Fact]
    public void CollectingTheTutorialItemsShowsTheFinishPrompt()
    {
        // The tutorial objective needs two items and shows "Well done, agent" when it completes.
        Engine.Reset();
        var tm = Manager();
        Sound();
        Loading loading = LoadingOverlay();
        tm.TutorialObjective.NumberToCollect = 2;
        tm.TutorialObjective.TriggerString = "Well done, agent";
        // The tutorial objective is made current on the objective controller.
        Objectives(tm.TutorialObjective);
        var player = Player();
        Add<Animator>(player.transform, "Rig");
        player.AddComponent<CharacterAnimController>();
        // The state controller is added disabled, so it never updates during the test.
        player.AddComponent<PlayerStateController>().enabled = false;
        var loot = new GameObject("LootCollected").AddComponent<LootCollected>();
        // The tutorial map is loaded (MapGenerator).
        Assert.True(tm.LoadTutorialLevel(true));
        // Opens the in-game tutorial window after the tutorial level is marked loaded.
        tm.SetUpInGameWindow();

        // One briefcase of two leaves the pop-up closed.
        loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        // The second briefcase reaches the count of two, so the finish prompt shows, pauses the
        // game and marks the mission completed.
        loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Assert.Equal("Well done, agent", tm.PopUp.PopUpText.text);
        Assert.True(PauseMenu.Paused);
        Assert.True(MissionCompleteUI.MissionCompleted);

        // Its button finishes the tutorial: saved, the game runs on into the comic.
        tm.PopUp.Button.onClick.Invoke();
        // The button requests the comic, unpauses, closes the prompt and saves the tutorial as
        // played.
        Assert.Equal("ComicBook", loading.LevelToLoad);
        Assert.False(PauseMenu.Paused);
        Assert.False(tm.PopUp.gameObject.activeSelf);
        Assert.False(tm.LoadTutorialLevel(false));
    }
}
