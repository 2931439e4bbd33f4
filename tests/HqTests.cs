/*
 * Builds the HQ hub scene in code and runs it frame by frame to check the rewards, NPC chats,
 * camera, pause rules and character swap tiles. BuildHq resets the engine and the hub's statics,
 * hooks an error listener into the log, and queues the managers, canvas, camera, walkable graph,
 * turn controller and player as inactive roots. BuildController and the other builders add to the
 * same queue. ActivateAll switches every queued root on, clears the queue and scans the
 * pathfinding graph, so it must come after all building and before any step. Each test then sets
 * PlayerPrefs, taps or presses keys, advances with Run or StepUntil, and finally asserts that no
 * errors were logged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The HQ hub (issue 10) and the character swap tiles (issue 12), built as the HQ scene holds them.
public class HqTests
{
    /// <summary>
    /// Error and exception messages, with their stack traces, taken from the log. Every test ends
    /// by asserting this list is empty.
    /// </summary>
    readonly List<string> errors = new List<string>();
    /// <summary>
    /// Objects built inactive and waiting for ActivateAll; the list is emptied once they are
    /// switched on.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();
    AudioControl audio;
    PlayerStateController player;

    // ---- the HQ scene ----

    GameObject Root(string name, Vector3 position = default(Vector3))
    {
        // Adds the object to roots, so it only wakes when ActivateAll runs.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        roots.Add(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static Text NewText(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Text>();
    }

    void ActivateAll()
    {
        foreach (GameObject root in roots)
            root.SetActive(true);
        roots.Clear();
        // The scan comes after every root is active, so the graph is built from the tiles that now
        // exist.
        AstarPath.active.Scan();
    }

    void Run(float seconds)
    {
        // One step per 1/30 of the requested time, so Run(1f) makes about 30 steps; float
        // accumulation can add one more.
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    // Managers, loading overlay, camera, a row of floor tiles at y 0 from x 0 to 3 (the baked graph)
    // and the player at x 0 as "Gumball".
    void BuildHq()
    {
        Engine.Reset();
        // These statics hold state across tests, so they are cleared before each new hub is built.
        HqController.WindowOpen = false;
        HqController.ChatWindowUnlockOpen = false;
        ComicController.PrefabName = "Comic1_Intro";
        PauseMenu.Paused = false;
        WorldClickDetection.PointerUp = false;
        SpikeTrap.SpikeTraps.Clear();
        // Only Error and Exception entries are kept, for the Empty check that ends each test.
        Application.logMessageReceived += (message, stack, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error) errors.Add(message + "\n" + stack);
        };

        var managers = Root("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();
        audio = SceneParts.Audio(Root("AudioControl"));
        SceneParts.LoadingOverlay(Root("LoadingCanvas"));

        var mainCanvas = Root("MainCanvas");
        mainCanvas.tag = "MainCanvas";
        mainCanvas.AddComponent<Canvas>();
        mainCanvas.AddComponent<UIAlphaAtlasFixup>();

        Root("Main Camera", new Vector3(0, 0, -10)).AddComponent<Camera>().tag = "MainCamera";

        var graph = Root("A*");
        graph.AddComponent<AstarPath>();
        // Four Walkable-tagged tiles at x 0 to 3 form the graph the scan builds.
        for (int x = 0; x <= 3; x++)
            Child(graph, "Tile" + x).tag = "Walkable";
        for (int x = 0; x <= 3; x++)
            graph.transform.GetChild(x).position = new Vector3(x, 0, 0);
        // The room floor is where a tap may send the player.
        var floor = Child(graph, "Floor");
        floor.layer = LayerMask.NameToLayer("MoveTarget");
        floor.transform.position = new Vector3(2.5f, 0, 0);
        // An 8 by 3 box centred at x 2.5 spans x -1.5 to 6.5, so a tap anywhere along the row
        // lands on the MoveTarget layer.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(8, 3);

        Root("GameTurnController").AddComponent<GameTurnController>();
        Root("EnemyStatInformation").AddComponent<EnemyStatInformation>();

        RegisterCharacter("Gumball");
        RegisterCharacter("Darwin");
        player = BuildPlayer();
        // Gumball is saved as the current character, matching the player built above.
        PlayerPrefs.SetString("CharacterName", "Gumball");
    }

    static void RegisterCharacter(string name)
    {
        var character = new GameObject(name);
        // Each character prefab has Idle and Walk states and start and celebration sounds named
        // after it, for example GumballYay.
        character.AddComponent<Animator>().stateNames.AddRange(new[] { "Idle", "Walk" });
        character.AddComponent<AnimEventDetector>();
        var sound = character.AddComponent<PlayerSound>();
        sound.StartMission = new[] { Clip(name + "Start") };
        sound.Celebration = new[] { Clip(name + "Yay") };
        Child(character, "Shadow").AddComponent<SpriteRenderer>();
        Resources.Register(name, character);
    }

    PlayerStateController BuildPlayer()
    {
        var go = Root("Player");
        go.layer = LayerMask.NameToLayer("Player");
        var body = Child(go, "Body");
        body.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        // The body shares the Player layer with its parent.
        body.layer = go.layer;
        Child(go, "Rig").AddComponent<Animator>();
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        go.AddComponent<Pathfinding.Seeker>();
        go.AddComponent<PathFollower>().pickNextWaypointDistance = 0.1f;
        go.AddComponent<CharacterAnimController>().Player = true;
        var input = go.AddComponent<PlayerInput>();
        input.arrow = Child(go, "Arrow").AddComponent<Animator>();
        input.WaitAnim = Child(go, "WaitAnim").AddComponent<Animator>();
        var state = go.AddComponent<PlayerStateController>();
        // One stats entry with 100 health and 20 tech points, which the HUD test expects to see as
        // 100/100 and 20/20.
        state.Stats = new[] { new CharacterStateController.CharacterStats { MaxHealth = 100, MaxTechPoints = 20 } };
        state.InvokeMission = false;
        state.MovementRanges = Child(go, "MovementRanges");
        state.BoostAnimController = Child(go, "Boost").AddComponent<Animator>();
        state.BoostParticles = Child(go, "BoostParticles").AddComponent<ParticleSystem>();
        return state;
    }

    // An HQ NPC standing at x with its trigger reaching one tile to its left, and the shared chat window.
    T BuildNpc<T>(string name, float x, NPCChatWindow chat) where T : MenuTriggerDetection
    {
        var go = Root(name, new Vector3(x, 0, 0));
        go.layer = LayerMask.NameToLayer("InteractableObject");
        go.AddComponent<SpriteRenderer>();
        var trigger = go.AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        // A 1.6-wide box offset by -0.5 covers x-1.3 to x+0.3. That reaches the TalkTile at x-1,
        // where the player stops.
        trigger.size = new Vector2(1.6f, 0.8f);
        trigger.offset = new Vector2(-0.5f, 0);
        var npc = go.AddComponent<T>();
        npc.ChatWindow = chat;
        npc.ChatText = new[] { TranslationManager.TranslationType.MAX };
        npc.TalkTile = Child(go, "TalkTile");
        // The TalkTile is placed one tile left of the NPC; the tap test shows an NPC at x 4
        // stopping the player at x 3.
        npc.TalkTile.transform.position = new Vector3(x - 1, 0, 0);
        return npc;
    }

    NPCChatWindow BuildChatWindow()
    {
        var canvas = Root("HudCanvas");
        var window = Child(canvas, "ChatWindow");
        var chat = window.AddComponent<NPCChatWindow>();
        chat.ChatText = NewText(window, "ChatText");
        chat.NameText = NewText(window, "NameText");
        chat.Protrait = Child(window, "Portrait").AddComponent<Image>();
        chat.SpeechBubble = Child(canvas, "SpeechBubble").AddComponent<Image>();
        var next = Child(window, "NextButton");
        next.AddComponent<Button>();
        chat.NextButton = next.AddComponent<ChatNextButton>();
        // The window starts inactive. Tests open it by tapping an NPC or by calling AnimateIn.
        window.SetActive(false);
        return chat;
    }

    // The player taps the world at a point: the tap reaches the game through WorldClickDetection.
    static void Tap(Vector3 world)
    {
        // A tap is the screen projection of the world point set as the mouse position, plus the
        // PointerUp flag WorldClickDetection reads.
        Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
        WorldClickDetection.PointerUp = true;
    }

    void StepUntil(System.Func<bool> done, float maxSeconds = 10f)
    {
        // Unlike the front-end helper, this never fails by itself. It stops after maxSeconds of
        // 1/30 s steps and leaves the check to the caller.
        for (float t = 0; t < maxSeconds && !done(); t += 1f / 30f)
            Engine.Step();
    }

    // The hub controller with its NPCs, reward objects and HUD; Larry stands at x 3.
    HqController BuildController()
    {
        var chat = BuildChatWindow();
        var go = Root("HqController");
        var hq = go.AddComponent<HqController>();
        // Nicole at x 2 and the agency agent at x 3 share one chat window.
        hq.MainGameNPC = BuildNpc<MenuTriggerDetection>("Nicole", 2, chat);
        hq.SpyAgencyNPC = BuildNpc<MenuTriggerDetection>("SpyAgent", 3, chat);
        go.AddComponent<UIAlphaAtlasFixup>();
        var boss = hq.BossUI = ShopTests.Make<BossBattleUi>(go, "BossUI", false);
        boss.Chapters = new BossChapter[3];
        // Three boss chapters, Comic2_Boss to Comic4_Boss, each paying 100 gold and one blueprint,
        // with each chapter unlocking the next.
        for (int k = 0; k < 3; k++)
        {
            var c = boss.Chapters[k] = ShopTests.Make<BossChapter>(boss.gameObject, "Chapter" + k);
            c.gameObject.AddComponent<Button>();
            c.ComicName = "Comic" + (k + 2) + "_Boss";
            c.BossInfo.GoldReward = 100;
            c.BossInfo.BluePrintReward = 1;
            if (k > 0) boss.Chapters[k - 1].ChapterToUnlock = c;
        }
        hq.SpyAgency = Child(go, "SpyAgency");
        hq.SpyAgency.SetActive(false);
        var larry = BuildNpc<BobartLarryNPC>("Larry", 3, chat);
        larry.StandingTile = Child(larry.gameObject, "StandingTile");
        hq.Larry = larry.gameObject;
        // Larry is taken out of roots so ActivateAll leaves him off, and his appearance is left to
        // the controller.
        roots.Remove(hq.Larry);
        hq.Player = player.gameObject;
        var hud = Child(go, "Hud");
        hq.CoinObject = Child(hud, "Coin");
        hq.CoinText = NewText(hud, "CoinText");
        hq.HUDCoinText = NewText(hud, "HUDCoinText");
        var gems = Child(hud, "Gems");
        hq.GemObjects = new[] { Child(gems, "Hp"), Child(gems, "Tp"), Child(gems, "Def"), Child(gems, "Att") };
        hq.BlueprintObject = Child(hud, "Blueprint");
        hq.SpycardObject = Child(hud, "Spycard");
        hq.CoinHUDPos = Child(hud, "CoinHUDPos").transform;
        hq.GemEndPos = Child(hud, "GemEndPos").transform;
        hq.SpycardObjectEndPos = Child(hud, "SpycardEndPos").transform;
        hq.CelebrationStars = Child(hud, "Stars").AddComponent<ParticleSystem>();
        return hq;
    }

    // The "TutorialPopUpHQ" prefab with Larry's two pages.
    static HQExtrasTutorial RegisterHqPopUp()
    {
        var go = new GameObject("TutorialPopUpHQ");
        go.AddComponent<UIAlphaAtlasFixup>();
        var popUp = go.AddComponent<HQExtrasTutorial>();
        var window = Child(go, "PopUpText");
        window.AddComponent<RectTransform>();
        popUp.PopUp.PopUpText = window;
        popUp.PopUp.TextBox = NewText(window, "Text");
        popUp.PopUp.Title = NewText(window, "Title");
        popUp.PopUp.NextButton = Child(window, "Next").AddComponent<Button>();
        popUp.PopUp.Portrait = Child(window, "Portrait").AddComponent<Image>();
        popUp.PopUp.Group = window.AddComponent<CanvasGroup>();
        popUp.LarryPortrait = new Sprite { name = "Larry" };
        popUp.NicolePortrait = new Sprite { name = "Nicole" };
        // Two pages whose texts translate to Reward and Gold, checked in that order by the Larry
        // test.
        popUp.LarryTutorial = new[]
        {
            new TutorialManager.TutorialDetails { TranslatedTitle = TranslationManager.TranslationType.SPY_RETURNED, TranslatedPopUpText = TranslationManager.TranslationType.REWARD },
            new TutorialManager.TutorialDetails { TranslatedTitle = TranslationManager.TranslationType.SPY_RETURNED, TranslatedPopUpText = TranslationManager.TranslationType.GOLD },
        };
        // Registered as a resource so the hub can create the pop-up by name.
        Resources.Register("TutorialPopUpHQ", popUp);
        return popUp;
    }

    // ---- issue 10: the HQ hub ----

    [Fact]
    public void LarrysIntroPlaysOnceAndHoldsTheRewardsUntilItCloses()
    {
        BuildHq();
        var hq = BuildController();
        RegisterHqPopUp();
        // Larry's intro has not been seen yet, so it should play, with a run of 40 gold pending
        // out of a saved total of 100.
        PlayerPrefs.SetInt("ShowLarryOnReturn", 1);
        PlayerPrefs.SetInt("TotalGold", 100);
        PlayerPrefs.SetInt("MissionRunOver", 1);
        PlayerPrefs.SetInt("MissionRunOverGold", 40);
        ActivateAll();
        Engine.Step();
        Assert.True(hq.Larry.activeSelf);
        // The graph node under Larry at x 3 is blocked while he stands there.
        Assert.False(AstarPath.active.GetNearest(new Vector3(3, 0, 0)).node.Walkable);
        // The tutorial pause holds until the pop-up appears. From then on the hold passes to
        // PauseMenu.Paused and WindowOpen.
        Assert.True(TutorialManager.Singleton.TutorialPause);

        StepUntil(() => Object.FindObjectOfType<HQExtrasTutorial>() != null);
        Engine.Step();
        var popUp = Object.FindObjectOfType<HQExtrasTutorial>();
        Assert.Equal("Reward", popUp.PopUp.TextBox.text);
        Assert.Equal("Larry", popUp.PopUp.Portrait.sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("LarryTutorialComplete"));
        Assert.False(TutorialManager.Singleton.TutorialPause);
        Assert.True(PauseMenu.Paused && HqController.WindowOpen);
        // A second of play while the pop-up is open must not bank the run rewards.
        Run(1f);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOver"));

        popUp.PopUp.NextButton.onClick.Invoke();
        Assert.Equal("Gold", popUp.PopUp.TextBox.text);
        popUp.PopUp.NextButton.onClick.Invoke();
        Run(0.6f);
        // Unity's equality makes a destroyed object compare equal to null, so this checks that the
        // pop-up is gone.
        Assert.True(popUp == null);
        Assert.False(player.PanningToLarry || PauseMenu.Paused || HqController.WindowOpen);

        // Six seconds after the pop-up closes, the run has been banked and the HUD shows the full
        // saved total.
        Run(6f);
        Assert.Equal(0, PlayerPrefs.GetInt("MissionRunOver"));
        Assert.Equal("100", hq.HUDCoinText.text);

        // The next visit shows Larry without his intro.
        Object.Destroy(hq.gameObject);
        Engine.Step();
        // A rebuilt controller, with the intro already marked complete.
        BuildController();
        ActivateAll();
        Run(8f);
        Assert.Null(Object.FindObjectOfType<HQExtrasTutorial>());
        Assert.False(TutorialManager.Singleton.TutorialPause);
        Assert.Empty(errors);
    }

    [Fact]
    public void ReturnFromAMissionFliesTheRewardsInAndClearsTheRunKeys()
    {
        BuildHq();
        var hq = BuildController();
        PlayerPrefs.SetInt("TotalGold", 500);
        PlayerPrefs.SetInt("MissionRunOver", 1);
        PlayerPrefs.SetInt("MissionRunOverGold", 120);
        PlayerPrefs.SetInt("MissionRunOverGem0", 1);
        PlayerPrefs.SetInt("MissionRunOverGem2", 1);
        PlayerPrefs.SetInt("MissionRunOverBlueprint", 1);
        PlayerPrefs.SetInt("MissionRunOverSpycard", 1);
        PlayerPrefs.SetInt("LarryTutorialComplete", 1);
        ActivateAll();
        // PreviousLevel MainInGame marks a return from a mission. It is set after activation but
        // before the first frame runs.
        Loading.Singleton.PreviousLevel = "MainInGame";
        Engine.Step();

        // On return, the player is placed at x 1.
        Assert.Equal(1f, player.transform.position.x, 2);
        Assert.Equal("120", hq.CoinText.text);
        // The HUD starts at the total minus the run gold, 500 - 120 = 380, and is expected to
        // count up to 500.
        Assert.Equal("380", hq.HUDCoinText.text);
        // MissionRunOver is cleared on the very first frame.
        Assert.Equal(0, PlayerPrefs.GetInt("MissionRunOver"));

        Run(8f);
        Assert.Equal("500", hq.HUDCoinText.text);
        foreach (string key in new[] { "MissionRunOverGold", "MissionRunOverGem0", "MissionRunOverGem2", "MissionRunOverBlueprint", "MissionRunOverSpycard" })
            Assert.Equal(0, PlayerPrefs.GetInt(key, -1));
        // Two gem keys were set, so two gem sounds are expected.
        Assert.Equal(2, audio.OneShotAudioSource.oneShots.FindAll(c => c == audio.GemSound).Count);
        Assert.Contains(player.PlayerSoundCont.Celebration[0], audio.OneShotAudioSource.oneShots);
        Assert.Empty(errors);
    }

    [Fact]
    public void TappingAnNpcWalksThePlayerOverAndOpensItsChat()
    {
        BuildHq();
        var chat = BuildChatWindow();
        var shop = Root("UpgradeShop");
        // Bobert stands at x 4 with its TalkTile at x 3. The shop is enabled once the chat ends.
        var npc = BuildNpc<MenuTriggerDetection>("Bobert", 4, chat);
        npc.ObjectToEnable = shop;
        ActivateAll();
        Engine.Step();
        Assert.False(chat.gameObject.activeSelf);

        Tap(npc.transform.position);
        StepUntil(() => chat.gameObject.activeSelf);

        Assert.True(chat.gameObject.activeSelf);
        // The player stops on the talk tile, one tile left of the NPC.
        Assert.Equal(3f, player.transform.position.x, 2);
        Assert.Same(npc, chat.CurrentMenu);
        Assert.True(HqController.WindowOpen);
        Assert.False(npc.Closed);
        // Walking in over several frames opens it once: one chat sound.
        Assert.Single(audio.OneShotAudioSource.oneShots.FindAll(c => c == audio.NPCChat));

        // One Next on a one-line chat closes the window and enables ObjectToEnable.
        chat.NextButton.Next();
        Run(0.5f);
        Assert.False(chat.gameObject.activeSelf);
        Assert.True(shop.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void PlayingTheLastOfTheFourCharactersUnlocksQuadrupleAgent()
    {
        BuildHq();
        var hq = BuildController();
        var trophy = BuildNpc<TrophyMenuInteraction>("QuadrupleTrophy", 0, null);
        trophy.TypeOfTrophy = TrophyMenuInteraction.TrophyType.QUADRUPLE_AGENT;
        trophy.TrophyIcon = Child(trophy.gameObject, "Icon").AddComponent<SpriteRenderer>();
        trophy.UnlockedIcon = new Sprite { name = "Unlocked" };
        hq.TrophyInteraction = trophy;
        var popUp = new GameObject("TrophyUnlocked").AddComponent<TrophyPopUp>();
        popUp.gameObject.AddComponent<RectTransform>();
        popUp.Shine = Child(popUp.gameObject, "Shine").AddComponent<RectTransform>();
        popUp.MainTransform = popUp.Shine;
        popUp.MainGroup = popUp.gameObject.AddComponent<CanvasGroup>();
        popUp.Icon = Child(popUp.gameObject, "Icon").AddComponent<Image>();
        popUp.Description = NewText(popUp.gameObject, "Description");
        popUp.TrophyIcons = new Sprite[8];
        popUp.TranslatedDescs = new TranslationManager.TranslationType[8];
        Resources.Register("TrophyUnlocked", popUp);
        // Three characters are already played and Anais is the current character but not yet
        // played. Loading her is expected to complete the set.
        var played = new Boomlagoon.JSON.JSONObject();
        played.Add("Gumball", "Played");
        played.Add("Darwin", "Played");
        played.Add("Penny", "Played");
        played.Add("Anais", "NotPlayed");
        PlayerPrefs.SetString("CharactersPlayed", played.ToString());
        PlayerPrefs.SetString("CharacterName", "Anais");
        RegisterCharacter("Anais");
        ActivateAll();
        Engine.Step();

        Assert.Equal("Played", Boomlagoon.JSON.JSONObject.Parse(PlayerPrefs.GetString("CharactersPlayed")).GetString("Anais"));
        // The trophy is saved under a key named after its enum value, set to 1.
        Assert.Equal(1, PlayerPrefs.GetInt("QUADRUPLE_AGENT"));
        Assert.Same(trophy.UnlockedIcon, trophy.TrophyIcon.sprite);
        Assert.NotNull(Object.FindObjectOfType<TrophyPopUp>());
        Assert.Empty(errors);
    }

    // The HQ camera (size 7) on the player, with the persistent ObjectiveController it reads.
    CameraControl BuildCamera()
    {
        // An empty objective list, because the camera reads the ObjectiveController.
        Root("ObjectiveController").AddComponent<ObjectiveController>().AllObjectives = new Objective[0];
        var cam = roots.Find(r => r.name == "Main Camera").AddComponent<CameraControl>();
        cam.GetComponent<Camera>().orthographicSize = CameraControl.DEFAULT_ZOOM_IN;
        cam.target = player.transform;
        cam.TargetPlayerInput = player.GetComponent<PlayerInput>();
        cam.BackgroundColors = new[] { Color.red };
        return cam;
    }

    // One frame with a finger on the screen at x pixels.
    static void Touch(float x)
    {
        // Each call is one frame with a single default touch at the given x and screen y 360.
        Input.SetMousePosition(new Vector3(x, 360, 0));
        Input.SetTouches(new Touch());
        Engine.Step();
    }

    [Fact]
    public void TheCameraFollowsThePlayerPansOnADragAndZooms()
    {
        BuildHq();
        var cam = BuildCamera();
        ActivateAll();
        // After a tap at x 2 and three seconds of walking, the camera should be centred on the
        // player.
        Tap(new Vector3(2, 0, 0));
        Run(3f);
        Assert.Equal(Color.red, Camera.main.backgroundColor);
        Assert.Equal(player.transform.position.x, cam.transform.position.x, 2);

        // A drag to the left moves the view right; 2 s after the release it glides back.
        Input.SetMouseButtonDown(0);
        // The finger moves from 640 to 440 pixels in 40-pixel steps over six frames, a 200-pixel
        // drag to the left. It must carry the view to between x 5.5 and 6.5.
        for (int k = 0; k <= 5; k++)
            Touch(640 - 40 * k);
        Input.SetMouseButtonUp(0);
        Touch(440);
        Assert.InRange(cam.transform.position.x, 5.5f, 6.5f);
        // Still panned 1.5 s after the release, and back on the player by 3 s.
        Run(1.5f);
        Assert.InRange(cam.transform.position.x, 5.5f, 6.5f);
        Run(1.5f);
        Assert.Equal(player.transform.position.x, cam.transform.position.x, 2);

        // Minus zooms out and holds the player; a double tap zooms back in.
        Input.SetKeyDown(KeyCode.Minus);
        Run(1f);
        Assert.Equal(CameraControl.DEFAULT_ZOOM_OUT, Camera.main.orthographicSize);
        Assert.False(cam.TargetPlayerInput.AllowMovement);
        // Two touch frames after a release form the double tap that zooms back in and gives
        // movement back.
        Input.SetMouseButtonUp(0);
        Touch(440);
        Touch(440);
        Run(1f);
        Assert.Equal(CameraControl.DEFAULT_ZOOM_IN, Camera.main.orthographicSize);
        Assert.True(cam.TargetPlayerInput.AllowMovement);
        Assert.Empty(errors);
    }

    void Escape()
    {
        // Escape, then a full second, so window animations finish before anything is checked.
        Input.SetKeyUp(KeyCode.Escape);
        Run(1f);
    }

    [Fact]
    public void TheHudShowsTheBaseStatsAndEscapePausesOnlyWithNoWindowOpen()
    {
        BuildHq();
        var hq = BuildController();
        var hud = ShopTests.Make<HqHUD>(hq.gameObject);
        var pause = hq.PauseMenu = ShopTests.Make<PauseMenu>(hq.gameObject);
        // The pause menu's message box starts hidden.
        pause.MessageBox.gameObject.SetActive(false);
        var chat = hq.MainGameNPC.ChatWindow;
        ActivateAll();
        Engine.Step();
        // Nothing saved yet: the player's own stats, no gold, no briefcases.
        Assert.Equal(new[] { "100/100", "20/20", "0", "0" }, new[] { hud.HealthText.text, hud.TPText.text, hud.CoinsText.text, hud.BriefcaseText.text });

        Escape();
        Assert.True(PauseMenu.Paused && pause.gameObject.activeSelf);
        Escape();
        Assert.False(PauseMenu.Paused || pause.gameObject.activeSelf);

        // With the chat window animated in, Escape must not pause. Once the chat is dismissed,
        // Escape pauses again.
        chat.gameObject.SetActive(true);
        chat.AnimateIn();
        Escape();
        Assert.False(PauseMenu.Paused);
        chat.DismissWindow();
        Escape();
        Assert.True(PauseMenu.Paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void AfterTheAgencyComicTheAgencyOpensUnderItsUnlockPopUp()
    {
        BuildHq();
        var hq = BuildController();
        // Adds a one-page agency unlock text, translated as Gold.
        RegisterHqPopUp().UnlockSpyAgency = new[] { new TutorialManager.TutorialDetails { TranslatedPopUpText = TranslationManager.TranslationType.GOLD } };
        // Arriving from the agency comic unlocks the agency. PrefabName is then reset to
        // Comic1_Intro, as asserted below.
        ComicController.PrefabName = "Comic7_SpyAgency";
        ActivateAll();
        Engine.Step();
        var popUp = Object.FindObjectOfType<HQExtrasTutorial>();
        Assert.True(hq.SpyAgency.activeSelf);
        // The player is moved to x 2, Nicole's spot, and her portrait shows on the pop-up.
        Assert.Equal(2f, player.transform.position.x, 2);
        Assert.Equal("Gold", popUp.PopUp.TextBox.text);
        Assert.Equal("Nicole", popUp.PopUp.Portrait.sprite.name);
        Assert.True(HqController.ChatWindowUnlockOpen && PauseMenu.Paused);
        Assert.Equal("Comic1_Intro", ComicController.PrefabName);

        // Escape presses Next; the press after the last page fades it out and gives Escape back to the agency.
        Escape();
        Assert.True(popUp == null);
        Assert.False(HqController.ChatWindowUnlockOpen || PauseMenu.Paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void LeavingTheAgencyFromItsEquipCardsGivesTheTapsBack()
    {
        BuildHq();
        var agency = SpyAgencyTests.Build(roots.Find(r => r.name == "MainCanvas"));
        agency.Select.HqButton.AddComponent<Button>().onClick.AddListener(agency.Window.CloseWindow);
        // The agency is saved as unlocked before activation.
        PlayerPrefs.SetInt("SpyAgency", 1);
        ActivateAll();
        agency.Window.gameObject.SetActive(true);
        Run(1f);
        // Choosing a slot turns the tutorial pause on, and leaving the agency must turn it off.
        agency.Equip.SelectSlot(false);
        Engine.Step();
        Assert.True(TutorialManager.Singleton.TutorialPause);

        agency.Select.HqButton.GetComponent<Button>().onClick.Invoke();
        Run(1f);
        Assert.False(agency.Window.gameObject.activeSelf || TutorialManager.Singleton.TutorialPause);
        // A tap after closing must still move the player, showing that taps are no longer held.
        Tap(new Vector3(2, 0, 0));
        Run(2f);
        Assert.Equal(2f, player.transform.position.x, 1);
        Assert.Empty(errors);
    }

    [Fact]
    public void AfterABossComicItsRewardsAreBankedAndLarryComments()
    {
        BuildHq();
        var hq = BuildController();
        var boss = hq.BossUI;
        boss.ChatWindow = hq.MainGameNPC.ChatWindow;
        boss.Larry = hq.Larry.GetComponent<BobartLarryNPC>();
        var hud = boss.Hq = ShopTests.Make<HqHUD>(boss.gameObject);
        boss.NotBoughtChatText = new[] { TranslationManager.TranslationType.GOLD };
        // School is at 1 and both later chapters are at -1. The comic's return is expected to move
        // School to 2 and RainbowFactory to 0.
        PlayerPrefs.SetString("BossChapterData", @"{""School"":1,""RainbowFactory"":-1,""ChanaxInc"":-1,""SchoolCinematic"":true,""RainbowFactoryCinematic"":true,""ChanaxIncCinematic"":true}");
        // Returning from Comic2_Boss banks the first chapter's 100 gold and one blueprint, which
        // is saved as GoldBriefcases.
        ComicController.PrefabName = "Comic2_Boss";
        ActivateAll();
        Engine.Step();

        Assert.Equal(100, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal("100", hud.CoinsText.text);
        Assert.Contains(@"""School"":2,""RainbowFactory"":0", PlayerPrefs.GetString("BossChapterData"));
        Assert.Equal("Comic1_Intro", ComicController.PrefabName);
        Assert.False(boss.gameObject.activeSelf);
        var chat = boss.ChatWindow;
        Assert.True(chat.gameObject.activeSelf);
        // Larry's comment comes from NotBoughtChatText, translated as Gold.
        Assert.Equal("Gold", chat.ChatText.text);
        Assert.True(HqController.WindowOpen);

        chat.NextButton.Next();
        Run(1f);
        Assert.False(chat.gameObject.activeSelf || boss.gameObject.activeSelf || HqController.WindowOpen);
        Assert.Empty(errors);
    }

    // ---- issue 12: switching the playable character ----

    // Swap tiles for Gumball (x 0) and Darwin (x 3) with the yes/no pop-up, as the HQ holds them.
    CharacterSwapController BuildSwapTiles()
    {
        var chat = BuildChatWindow();
        var controller = Root("CharacterSwapController").AddComponent<CharacterSwapController>();
        // The pop-up sits beside the chat window on the HUD canvas and starts hidden.
        var popUpObject = Child(chat.transform.parent.gameObject, "SwitchCharacterPopUp");
        controller.SwapPopUp = popUpObject.AddComponent<SwitchCharacterPopUp>();
        controller.SwapPopUp.Portrait = Child(popUpObject, "Portrait").AddComponent<Image>();
        controller.SwapPopUp.Question = NewText(popUpObject, "Question");
        popUpObject.SetActive(false);
        // Gumball's tile is at x 0 and Darwin's at x 3. The current character's tile is expected
        // to be hidden.
        controller.Characters = new[] { SwapTile("Gumball", 0, chat, controller), SwapTile("Darwin", 3, chat, controller) };
        return controller;
    }

    CharacterSwap SwapTile(string name, float x, NPCChatWindow chat, CharacterSwapController controller)
    {
        var tile = BuildNpc<CharacterSwap>(name, x, chat);
        tile.SwapController = controller;
        tile.CharacterName = name;
        // Each tile is its own standing tile.
        tile.StandingTile = tile.gameObject;
        tile.SelectedText = TranslationManager.TranslationType.SELECT_A_MISSION;
        tile.SwitchText = TranslationManager.TranslationType.READY;
        tile.AcceptText = new[] { TranslationManager.TranslationType.FOUND };
        tile.RejectText = new[] { TranslationManager.TranslationType.MISS };
        return tile;
    }

    int NpcLines()
    {
        return audio.OneShotAudioSource.oneShots.FindAll(c => c == audio.NPCChat).Count;
    }

    [Fact]
    public void ConfirmingASwapTileSavesTheCharacterAndShowsTheOtherTiles()
    {
        BuildHq();
        var swap = BuildSwapTiles();
        ActivateAll();
        Engine.Step();
        CharacterSwap gumball = swap.Characters[0], darwin = swap.Characters[1];
        Assert.False(gumball.gameObject.activeSelf);
        Assert.True(darwin.gameObject.activeSelf);

        Tap(darwin.transform.position);
        StepUntil(() => swap.SwapPopUp.gameObject.activeSelf);
        Run(1f);
        // The player stops near x 2, one tile left of Darwin's tile.
        Assert.InRange(player.transform.position.x, 1.9f, 2.1f);
        Assert.Equal("Ready", swap.SwapPopUp.Question.text);

        int lines = NpcLines();
        swap.SwapPopUp.ConfirmSwap();
        // The accept line, then the pop-up's own dismissal (DismissPopup and its closing routine), once.
        Assert.Equal(lines + 3, NpcLines());
        Run(0.5f);
        Assert.False(swap.SwapPopUp.gameObject.activeSelf);
        Assert.Equal("Found", darwin.ChatWindow.ChatText.text);
        // Three seconds of the accept line, then the swap behind the Loading overlay.
        Run(6f);

        Assert.Equal("Darwin", PlayerPrefs.GetString("CharacterName"));
        // The player's character is an instance of the Darwin prefab, so its name carries (Clone).
        Assert.Equal("Darwin(Clone)", player.CurrentCharacter.name);
        // 1 matches Darwin's index in Characters.
        Assert.Equal(1, player.PortraitIndex);
        Assert.Equal("Darwin", swap.CurrentSelectedCharacterName);
        Assert.True(gumball.gameObject.activeSelf);
        Assert.False(darwin.gameObject.activeSelf);
        // The newly shown Gumball tile blocks its node in the graph.
        Assert.False(AstarPath.active.GetNearest(gumball.transform.position).node.Walkable);
        Assert.False(darwin.ChatWindow.gameObject.activeSelf);
        Assert.False(Loading.Singleton.gameObject.activeSelf);
        // No pause, open window or closing routine is left over after the swap.
        Assert.False(PauseMenu.Paused || HqController.WindowOpen || swap.SwapPopUp.ClosingInProgress);
        Assert.Empty(errors);
    }

    [Fact]
    public void AfterNoTheTileAsksAgainOnceThePlayerLeavesAndReturns()
    {
        BuildHq();
        var swap = BuildSwapTiles();
        ActivateAll();
        Engine.Step();
        CharacterSwap darwin = swap.Characters[1];

        Tap(darwin.transform.position);
        StepUntil(() => swap.SwapPopUp.gameObject.activeSelf);
        Run(1f);
        // DismissPopup is the No answer: the reject line shows and the saved character stays
        // Gumball.
        swap.SwapPopUp.DismissPopup();
        Run(1f);
        Assert.False(swap.SwapPopUp.gameObject.activeSelf);
        Assert.Equal("Miss", darwin.ChatWindow.ChatText.text);
        Assert.False(darwin.ChatWindow.gameObject.activeSelf);
        Assert.False(PauseMenu.Paused || HqController.WindowOpen);
        Assert.Equal("Gumball", PlayerPrefs.GetString("CharacterName"));

        // Walking to x 0 and waiting half a second moves the player off Darwin's tile before it is
        // tapped again.
        Tap(new Vector3(0, 0, 0));
        StepUntil(() => player.transform.position.x < 0.01f);
        Run(0.5f);
        Tap(darwin.transform.position);
        StepUntil(() => swap.SwapPopUp.gameObject.activeSelf);
        Assert.True(swap.SwapPopUp.gameObject.activeSelf);
        Assert.True(darwin.ChatWindow.gameObject.activeSelf);
        Assert.Empty(errors);
    }
}
