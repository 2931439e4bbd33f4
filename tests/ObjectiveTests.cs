/*
 * Tests each objective type inside a generated mission map. Begin builds the scene around an
 * objective: the map from MapTests.MissionScene, the HUD counter, audio, the player, the loot
 * counter and the mission complete screen. An optional callback can add objects to the flow's
 * tiles before the map is activated, and Begin then steps until the mission has begun. The tests
 * collect items, kill enemies or touch nodes, and check the counter text, the static
 * MissionCompleted and Paused flags, and the banner through AssertCompleted. Every test starts
 * with Engine.Reset, so no scene carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using DunGen;
using DunGen.Graph;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ObjectiveTests
{
    /// <summary>
    /// Handles to the parts of one built mission scene that the tests read or drive.
    /// </summary>
    class Mission
    {
        public MapGenerator Map;
        public LootCollected Loot;
        public MissionCompleteUI Complete;
        public Text Counter;
        public PlayerStateController Player;
        /// <summary>
        /// The dungeon the map's generator produced, where the placed items are looked up.
        /// </summary>
        public Dungeon Dungeon { get { return Map.DungeonGenerator.Generator.CurrentDungeon; } }
    }

    /// <summary>
    /// Unlike the other test file's helper, it takes a name, adds no RectTransform and keeps world
    /// position when parenting.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // The mission scene round an objective whose spawners place `prefab`: the map, sound, the player
    // (kept aside, as its Awake does with DisableOnAwake), the HUD counter, the loot counter and the
    // mission complete screen; then frames until the mission has begun.
    static Mission Begin(Objective objective, Objective prefab, int toCollect, System.Action<DungeonFlow> build = null)
    {
        // These static flags outlive a test, so a mission ended in an earlier test would otherwise
        // look ended already.
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        objective.MinCollect = toCollect;
        var m = new Mission();
        m.Map = MapTests.MissionScene(objective, 5, prefab);
        m.Counter = MapTests.Hud();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        var audio = new GameObject("AudioControl");
        audio.SetActive(false);
        SceneParts.Audio(audio);
        audio.SetActive(true);

        var player = new GameObject("Player");
        // The player stays inactive while its fields are set, so it wakes with all of them in
        // place.
        player.SetActive(false);
        player.AddComponent<Animator>();
        player.AddComponent<CharacterAnimController>();
        var sound = player.AddComponent<PlayerSound>();
        sound.MissionComplete = new[] { new AudioClip { name = "Complete" } };
        m.Player = player.AddComponent<PlayerStateController>();
        m.Player.DisableOnAwake = true;
        m.Player.PlayerSoundCont = sound;
        m.Player.PlayerSpotted = true;
        m.Player.DummyFadeImage = Add<SpriteRenderer>(player.transform, "DummyFade");
        m.Player.Shadow = Add<SpriteRenderer>(player.transform, "Shadow");
        m.Player.MissionTimer = Add<Text>(player.transform, "Timer");
        m.Player.CombatUiFade = Add<CombatUI>(player.transform, "CombatUI");
        m.Player.PlayerTurnNotifier = Add<YourTurn>(player.transform, "Notifier");
        m.Player.PlayerTurnNotifier.ObjectTransform = m.Player.PlayerTurnNotifier.gameObject.AddComponent<RectTransform>();
        m.Player.PlayerTurnNotifier.YourTurnText = Add<Text>(m.Player.PlayerTurnNotifier.transform, "Text");
        player.AddComponent<Seeker>();
        player.AddComponent<PathFollower>();
        m.Player.MovementRanges = new GameObject("MovementRanges");
        player.SetActive(true);

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<UIAlphaAtlasFixup>();
        var ui = Add<MissionCompleteUI>(canvas.transform, "MissionComplete");
        ui.gameObject.SetActive(false);
        ui.HUD = Add<CanvasGroup>(canvas.transform, "HUD");
        ui.ObjectivePopUp = Add<CanvasGroup>(canvas.transform, "PopUp");
        ui.KeyCardBacking = Add<CanvasGroup>(canvas.transform, "KeyCards");
        ui.MissionTallyCanvasGroup = Add<CanvasGroup>(ui.transform, "Tally");
        ui.ParticleEffect = new GameObject("Confetti");
        ui.MissionCompleteWinText = Add<YourTurn>(canvas.transform, "Banner");
        ui.MissionCompleteWinText.ObjectTransform = ui.MissionCompleteWinText.gameObject.AddComponent<RectTransform>();
        ui.MissionCompleteWinText.YourTurnText = Add<Text>(ui.MissionCompleteWinText.transform, "Text");
        // Empty gem and bar arrays leave the tally nothing to fill for them.
        ui.GemText = ui.GemIncreaseText = new Text[0];
        ui.Bars = new RectTransform[0];
        // Four sprites for the items the player collected none of.
        ui.ZeroCollectedImages = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        foreach (string name in new[] { "SpyCardTotal", "SpyCardIncrease", "BluePrintTotal", "BluePrintIncrease", "MissionCount", "Gold", "GoldReward", "GoldFound" })
            typeof(MissionCompleteUI).GetField(name).SetValue(ui, Add<Image>(ui.transform, name).gameObject.AddComponent<Text>());
        m.Complete = ui;

        m.Loot = new GameObject("LootCollected").AddComponent<LootCollected>();
        m.Loot.MissionComplete = ui;

        if (build != null)
            build((DungeonFlow)Resources.Load("SchoolFlow"));
        m.Map.gameObject.SetActive(true);
        // Three steps of 0.1 s, 1 s and 0.1 s, about 1.2 s of game time.
        Engine.Step(0.1f);
        Engine.Step(1f);
        Engine.Step(0.1f);
        return m;
    }

    /// <summary>
    /// An inactive template: its CollectObjective is the objective the spawners place, and T is the
    /// item the tests pick up.
    /// </summary>
    static T Prefab<T>(out Objective objective) where T : Component
    {
        var go = new GameObject("ObjectivePrefab");
        go.SetActive(false);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite();
        objective = go.AddComponent<CollectObjective>();
        return go.AddComponent<T>();
    }

    static void AssertCompleted(Mission m)
    {
        Assert.True(MissionCompleteUI.MissionCompleted);
        Assert.True(m.Complete.gameObject.activeSelf);
        // Half a second gives the banner time to grow.
        Engine.Step(0.5f);
        // The "Mission Complete" banner grows into view.
        Assert.True(m.Complete.MissionCompleteWinText.ObjectTransform.localScale.x > 0.1f);
        Assert.Equal("Mission Complete", m.Complete.MissionCompleteWinText.YourTurnText.text);
    }

    // An enemy standing in a room template of the map: body, health, loot drop, its HUD label under
    // the MainCanvas and the objective marker (Target) the inspector gives it.
    static EnemyStateController Enemy(Transform room, Vector3 offset)
    {
        var go = new GameObject("Enemy");
        go.transform.SetParent(room);
        go.transform.position = room.position + offset;
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<Rigidbody2D>();
        go.AddComponent<Seeker>();
        go.AddComponent<PathFollower>();
        Add<Animator>(go.transform, "Model");
        go.AddComponent<CharacterAnimController>();
        Add<HealthPoints>(go.transform, "HP");
        go.AddComponent<EnemyStatusEffects>().AllPossibleEffect = new StatusEffect[0];
        var drop = go.AddComponent<EnemyLootDrop>();
        // No loot value and a certain gem drop.
        drop.LootValue = 0;
        drop.GemDropChance = 1f;
        var e = go.AddComponent<EnemyStateController>();
        // Max health 10, so the 100 damage dealt by Kill is always fatal.
        e.Stats = new[] { new CharacterStateController.CharacterStats { MaxHealth = 10 } };
        e.IncreaseValues = new CharacterStateController.CharacterStats[1];
        e.LevelOffset = new[] { 0 };
        // An inactive template for the enemy's HUD label.
        var ui = new GameObject("EnemyUI");
        ui.SetActive(false);
        ui.AddComponent<RectTransform>();
        Add<Text>(ui.transform, "EnemyDamageText");
        e.EnemyUIPrefab = (RectTransform)ui.transform;
        e.ExclamationMark = Add<Animator>(go.transform, "Exclamation");
        e.ExclamationMark.gameObject.AddComponent<SpriteRenderer>();
        e.Shadow = Add<SpriteRenderer>(go.transform, "Shadow");
        e.Target = Add<SpriteRenderer>(go.transform, "Target").gameObject;
        Add<BoxCollider2D>(e.Target.transform, "Tap");
        // The target marker and its tap collider stay hidden until an objective marks this enemy.
        e.Target.SetActive(false);
        e.DeathParticles = new GameObject("Death").AddComponent<ParticleSystem>();
        // A 0.2 s death effect ends well within the second that Kill steps.
        e.DeathParticles.duration = 0.2f;
        return e;
    }

    // The HUD canvas the enemies' labels go under, and the turn loop.
    static void Combat()
    {
        // Tagged objects that game code finds by tag: the canvas and the EnemyUI parent for enemy
        // labels.
        var canvas = new GameObject("MainCanvas") { tag = "MainCanvas" };
        canvas.AddComponent<Canvas>();
        new GameObject("EnemyUI") { tag = "EnemyUI" }.transform.SetParent(canvas.transform);
        new GameObject("GameTurnController").AddComponent<GameTurnController>();
    }

    static EnemyStateController[] Enemies()
    {
        // Sorted by x, so the enemy placed at x offset -1 always comes first.
        return Object.FindObjectsOfType<EnemyStateController>().OrderBy(e => e.transform.position.x).ToArray();
    }

    static void Kill(Mission m, EnemyStateController enemy)
    {
        // Damage of 100 against max health 10, then two half-second steps for the death to play
        // out.
        enemy.TakeDamage(m.Player, 100);
        Engine.Step(0.5f);
        Engine.Step(0.5f);
    }

    [Fact]
    public void DefeatingEveryEnemyMarkedByAnEyeCompletesTheMission()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<DefeatEnemiesObjective>();
        // Spawners place nothing; the objective puts its eyes on the enemies instead.
        objective.SpawnObjectives = false;
        var eye = Engine.MakePrefab(new GameObject("Eye"));
        eye.AddComponent<SpriteRenderer>();
        objective.Eye = eye.AddComponent<LootableObjectObjective>();
        // The objective is passed as its own prefab; the callback puts two enemies in the start
        // tile.
        var m = Begin(objective, objective, 2, flow =>
        {
            Combat();
            Enemy(flow.Tiles[0].transform, new Vector3(-1, 1, 0));
            Enemy(flow.Tiles[0].transform, new Vector3(0, -1, 0));
        });

        // Placed: an eye on each enemy, following it.
        var enemies = Enemies();
        var eyes = Object.FindObjectsOfType<LootableObjectObjective>();
        Assert.Equal(2, eyes.Length);
        Assert.All(enemies, e => Assert.Equal(e.transform.position, e.Eye.transform.position));
        Assert.Equal("0 / 2", m.Counter.text);
        Kill(m, enemies[0]);
        // The killed enemy's eye is destroyed, so it compares false.
        Assert.False(eyes.Single(e => e.Enemy == enemies[0]));
        Assert.Equal("1 / 2", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);
        Kill(m, enemies[1]);
        Assert.Equal("2 / 2", m.Counter.text);
        AssertCompleted(m);
    }

    [Fact]
    public void DestroyingTheMarkedEnemyCompletesSeekAndDestroy()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<SeekAndDestroyObjective>();
        // As with the eye objective, the target comes from an enemy, not from a spawner.
        objective.SpawnObjectives = false;
        var m = Begin(objective, objective, 1, flow =>
        {
            Combat();
            Enemy(flow.Tiles[0].transform, new Vector3(-1, 1, 0));
            Enemy(flow.Tiles[0].transform, new Vector3(0, -1, 0));
        });

        // One enemy, picked at random, carries the objective and shows its target marker.
        var marked = Enemies().Single(e => e.Target.activeSelf);
        var other = Enemies().Single(e => e != marked);
        // The objective item is parented to the marked enemy but hidden.
        Assert.False(marked.ObjectiveItem.activeSelf);
        Assert.Equal(marked.transform, marked.ObjectiveItem.transform.parent);
        Assert.Equal(marked.transform, marked.Target.transform.parent);
        Assert.Equal(Color.white, marked.Target.GetComponent<SpriteRenderer>().color);
        // Killing the unmarked enemy leaves the count at 0.
        Kill(m, other);
        Assert.Equal("0 / 1", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);
        Kill(m, marked);
        Assert.Equal("1 / 1", m.Counter.text);
        AssertCompleted(m);
    }

    // A stealth map: a corridor of floor from the start tile, two nodes to touch and an enemy
    // whose vision cone covers the floor beside it.
    static StealthMissionObjective Stealth()
    {
        var objective = new GameObject("Objective").AddComponent<StealthMissionObjective>();
        objective.SpawnObjectives = false;
        objective.CurrentMission = "Test";
        var map = Engine.MakePrefab(new GameObject("StealthMap"));
        new GameObject("StartTile").transform.SetParent(map.transform);
        // A 5 × 2 block of tiles tagged Walkable, at x 0..4 and y 0..1.
        for (int x = 0; x <= 4; x++)
            for (int y = 0; y <= 1; y++)
            {
                var floor = Add<SpriteRenderer>(map.transform, "Floor");
                floor.transform.position = new Vector3(x, y, 0);
                floor.tag = "Walkable";
            }
        // Nodes at x = 2 and x = 4 on the bottom row.
        for (int x = 2; x <= 4; x += 2)
        {
            var node = Add<StealthMissionNode>(map.transform, "Node");
            node.transform.position = new Vector3(x, 0, 0);
            node.gameObject.AddComponent<SpriteRenderer>();
            node.AnimationController = node.gameObject.AddComponent<Animator>();
            node.Decal = Add<SpriteRenderer>(node.transform, "Decal").transform;
        }
        // The enemy stands at (4, 1), above the second node.
        var enemy = Enemy(map.transform, new Vector3(4, 1, 0));
        // A patrol of one point, its own position, so the enemy stays put.
        enemy.StealthMissionPatrolSequence = new List<Vector3> { enemy.transform.position };
        enemy.StealthMissionZone = Add<StealthMissionCollisonDetection>(enemy.transform, "Zone");
        enemy.StealthMissionZone.gameObject.AddComponent<SpriteRenderer>();
        enemy.StealthMissionZone.transform.localPosition = Vector3.zero;
        var cone = enemy.StealthMissionZone.gameObject.AddComponent<BoxCollider2D>();
        cone.isTrigger = true;
        // The cone's box sits one unit left of the enemy, over the tile at (3, 1).
        cone.offset = new Vector2(-1, 0);
        objective.StealthMap = map;
        return objective;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StealthMissionCompletesWhenEveryNodeIsTouchedUnseenAndFailsWhenSeen(bool seen)
    {
        Engine.Reset();
        var objective = Stealth();
        var m = Begin(objective, objective, 1, flow => Combat());
        // The player's body on the map carries the detection box.
        var detection = Add<BoxCollider2D>(m.Map.Player, "Detection");
        detection.gameObject.layer = LayerMask.NameToLayer("PlayerDetection");
        detection.isTrigger = true;
        detection.size = new Vector2(0.5f, 0.5f);
        // 1.5 s for the stealth mission to set itself up.
        for (int i = 0; i < 15; i++)
            Engine.Step(0.1f);
        Assert.True(GameTurnController.Singleton.StealthMission);
        // The count comes from the two nodes on the map, not from toCollect.
        Assert.Equal(2, objective.NumberToCollect);
        var enemy = Enemies().Single();
        Assert.True(enemy.StealthMissionZone.gameObject.activeSelf);

        var nodes = Object.FindObjectsOfType<StealthMissionNode>();
        nodes[0].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);
        if (seen)
        {
            // Into the cone beside the enemy: spotted, everyone stops, the mission is lost.
            m.Map.Player.position = new Vector3(3, 1, 0);
            Engine.Step(0.1f);
            Engine.Step(0.1f);
            Assert.True(enemy.EnemyFreeze);
            Assert.True(PauseMenu.Paused);
            Engine.Step(0.5f);
            Engine.Step(0.1f);
            Assert.True(m.Player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("PassOut"));
            // Touching the last node after being seen must not win.
            nodes[1].Collect();
            Engine.Step(0.1f);
            Assert.False(MissionCompleteUI.MissionCompleted);
        }
        else
        {
            nodes[1].Collect();
            Engine.Step(0.1f);
            // The enemy is frozen on a win as well.
            Assert.True(enemy.EnemyFreeze);
            AssertCompleted(m);
        }
    }

    // The first try is lost and the retry begins the mission again: its success pays the gold,
    // and only a later run of the same mission pays none.
    [Fact]
    public void AStealthMissionLostOnceStillPaysItsGoldWhenTheRetrySucceeds()
    {
        Engine.Reset();
        var objective = Stealth();
        var m = Begin(objective, objective, 1, flow => Combat());
        // Resetting and beginning again stands for the retry after a lost first try.
        ObjectiveController.Singleton.ResetObjectives();
        ObjectiveController.Singleton.BeginMission();
        for (int i = 0; i < 15; i++)
            Engine.Step(0.1f);
        foreach (var node in Object.FindObjectsOfType<StealthMissionNode>())
        {
            node.Collect();
            Engine.Step(0.1f);
        }
        AssertCompleted(m);
        // The success still shows the reward of 10.
        Assert.StartsWith("+10 ", m.Complete.GoldReward.text);
        // Starting the same mission once more sets its reward to 0.
        objective.MissionStart();
        Assert.Equal(0, objective.GoldReward);
    }

    [Fact]
    public void ABriefcaseCountsWhenItsIconLandsOnTheCounter()
    {
        Engine.Reset();
        Objective prefab;
        var briefcase = Prefab<BriefCase>(out prefab);
        briefcase.UiImage = Add<UiLoot>(briefcase.transform, "Icon");
        briefcase.UiImage.gameObject.AddComponent<RectTransform>();
        briefcase.UiImage.gameObject.AddComponent<Image>();
        var m = Begin(new GameObject("Objective").AddComponent<CollectObjective>(), prefab, 2);
        // The counter is where the collected icons fly to.
        m.Loot.PulseParent = m.Counter.transform;

        var cases = m.Dungeon.GetComponentsInChildren<BriefCase>();
        // The icon stays hidden until its briefcase is picked up.
        Assert.False(cases[0].UiImage.gameObject.activeSelf);
        foreach (var item in cases)
        {
            var icon = item.UiImage;
            item.Collect();
            Engine.Step(0.1f);
            // Picked up: the icon flies to the HUD counter, which counts it when it lands.
            Assert.False(item);
            Assert.Equal(m.Counter.transform, icon.transform.parent);
            Assert.False(MissionCompleteUI.MissionCompleted);
            // About 0.6 s for the icon to land and be destroyed.
            Engine.Step(0.5f);
            Engine.Step(0.1f);
            Assert.False(icon);
        }
        Assert.Equal("2 / 2", m.Counter.text);
        AssertCompleted(m);
    }

    // A count that lands past the target (an icon worth more than the items left) completes it;
    // a prompt shown again is not cut short by the last one's fade.
    [Fact]
    public void CountsLandingInTurnPromptEachTimeAndAnOvershootCompletes()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<CollectObjective>();
        objective.SpawnObjectives = false;
        var m = Begin(objective, objective, 4);
        var go = new GameObject("ObjectivePopUp");
        go.SetActive(false);
        go.transform.SetParent(m.Counter.transform);
        // TutorialTests.Fill fills the pop-up's UI fields.
        var popUp = TutorialTests.Fill(go.AddComponent<ObjectivePopUp>());
        popUp.MissionTextObject = TutorialTests.Fill(Add<MissionText>(go.transform, "MissionText"));
        // A CanvasGroup on the left prompt makes its fade visible to the test.
        var prompt = popUp.LeftPopUp.gameObject.AddComponent<CanvasGroup>();
        popUp.SetupPopUp();
        m.Loot.PopUp = popUp;

        // Two briefcases 2 s apart, then 0.2 s more: the second prompt must still be fully shown.
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Engine.Step(2f);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Engine.Step(2f);
        Engine.Step(0.2f);
        Assert.Equal("2/4", popUp.LeftText.text);
        Assert.Equal(1f, prompt.alpha);

        // 2 + 3 = 5 passes the target of 4 and still completes.
        m.Loot.IncrementLootValue(3, LootCollected.LootType.BRIEFCASE);
        AssertCompleted(m);
    }

    [Fact]
    public void AKeyCardOpensALockedDoor()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<CollectObjective>();
        objective.SpawnObjectives = false;
        var m = Begin(objective, objective, 2, flow =>
        {
            var start = flow.Tiles[0].transform;
            var door = Add<LockedDoor>(start, "LockedDoor");
            // The door stands one unit left of the start tile, the card one unit above.
            door.transform.localPosition = new Vector3(-1, 0, 0);
            door.gameObject.AddComponent<SpriteRenderer>();
            door.gameObject.AddComponent<BoxCollider2D>();
            door.AnimatorController = door.gameObject.AddComponent<Animator>();
            door.Light1Sound = door.Light2Sound = door.Light3Sound = door.DoorOpenSound = door.DoorFanfareSound = new AudioClip();
            var card = Add<KeyCard>(start, "KeyCard");
            card.transform.localPosition = new Vector3(0, 1, 0);
            card.gameObject.AddComponent<SpriteRenderer>();
            card.Sprites = new[] { new Sprite() };
            card.UiImage = Add<UiLoot>(card.transform, "CardIcon");
            card.UiImage.gameObject.AddComponent<RectTransform>();
            card.UiImage.gameObject.AddComponent<Image>();
            // The icon is typed as a key card, so the loot counter sends it to the key card slot.
            card.UiImage.LootType = LootCollected.LootType.KEY_CARD;
            var hud = new GameObject("KeyCardHUD");
            hud.AddComponent<UIAlphaAtlasFixup>();
            hud.AddComponent<LockedDoorController>().KeyCardBacking = Add<CanvasGroup>(hud.transform, "Backing");
        });
        var keys = LockedDoorController.Singleton;
        // The slot under the backing where a collected card's icon lands.
        m.Loot.KeyCardTarget = Add<RectTransform>(keys.KeyCardBacking.transform, "Slot");
        var locked = Object.FindObjectOfType<LockedDoor>();
        var key = Object.FindObjectOfType<KeyCard>();
        // The door blocks its path node until it opens.
        GraphNode node = AstarPath.active.GetNearest(locked.transform.position).node;
        Assert.False(node.Walkable);

        // Without a card the door stays shut and the player is told to find one.
        locked.Collect();
        Engine.Step(0.1f);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.FIND_KEYCARD), m.Player.PlayerTurnNotifier.YourTurnText.text);
        key.Collect();
        Engine.Step(0.5f);
        Assert.False(key.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(1, keys.CollectedCardCount);
        Assert.Equal(1f, keys.KeyCardBacking.alpha);
        Assert.Equal(keys.KeyCardBacking.transform, key.UiImage.transform.parent);

        // The card is spent on the door, which opens a second later.
        locked.Collect();
        Engine.Step(0.1f);
        // The card is spent at once, but the node only opens after the door's delay of about a
        // second.
        Assert.Equal(0, keys.CollectedCardCount);
        Assert.False(node.Walkable);
        Engine.Step(1f);
        Engine.Step(0.1f);
        Assert.True(node.Walkable);
        Assert.False(locked.GetComponent<BoxCollider2D>().enabled);
        Assert.True(locked.AnimatorController.GetCurrentAnimatorStateInfo(0).IsName("Open"));
        Assert.False(key);
        Assert.Equal(0f, keys.KeyCardBacking.alpha);
        // Four more seconds for the player's movement ranges to come back.
        for (int i = 0; i < 8; i++)
            Engine.Step(0.5f);
        Assert.True(m.Player.MovementRanges.activeSelf);
    }

    [Fact]
    public void TakingTheBossDownShowsItsWinAndTheComicNext()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<BossObjective>();
        objective.NumberToCollect = 1;
        // The win text is MISSION_COMPLETE and the name is SUSPECT, so both come from the
        // translation manager.
        objective.BossWin = TranslationManager.TranslationType.MISSION_COMPLETE;
        objective.BossName = TranslationManager.TranslationType.SUSPECT;
        objective.BossGoldReward = 300;
        objective.ComicName = "Comic2_Boss";
        // A null prefab: this objective places no items.
        var m = Begin(objective, null, 1, flow =>
        {
            // The chapter's boss map; its objective spawners stay off.
            Resources.Register("SchoolFlowBoss", flow);
            var b = Add<Boss>(flow.Tiles[0].transform, "Boss");
            b.transform.localPosition = new Vector3(-1, 0, 0);
            b.gameObject.AddComponent<SpriteRenderer>();
        });
        var chat = Add<NPCChatWindow>(m.Complete.transform.parent, "Chat");
        chat.ChatText = Add<Text>(chat.transform, "ChatText");
        chat.NameText = Add<Text>(chat.transform, "Name");
        chat.Protrait = Add<Image>(chat.transform, "Portrait");
        chat.gameObject.SetActive(false);
        m.Complete.ChatWindow = chat;
        m.Complete.ContinueButton = Add<Button>(m.Complete.transform, "Continue");
        Assert.Empty(m.Dungeon.GetComponentsInChildren<ObjectiveSpawner>());
        var boss = Object.FindObjectOfType<Boss>();
        // The boss's node is blocked, so the boss cannot be walked through.
        Assert.False(AstarPath.active.GetNearest(boss.transform.position).node.Walkable);

        boss.Collect();
        Engine.Step(0.1f);
        Assert.True(MissionCompleteUI.MissionCompleted);
        Assert.True(PauseMenu.Paused);
        Assert.True(chat.gameObject.activeSelf);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(objective.BossWin), chat.ChatText.text);
        // The boss's reward of 300 goes straight into the run-over gold.
        Assert.Equal(300, PlayerPrefs.GetInt("MissionRunOverGold"));
        // The boss's comic is queued to play next.
        Assert.Equal("Comic2_Boss", ComicController.PrefabName);
    }

    [Theory]
    [InlineData("PlantBugs")]
    [InlineData("RescueAgent")]
    [InlineData("StinkBomb")]
    public void CollectingEveryPlacedItemCompletesTheMission(string kind)
    {
        Engine.Reset();
        Objective prefab;
        LootableObjectObjective item;
        // Each kind needs its own Animator field set, or it has nothing to play on pickup.
        if (kind == "PlantBugs")
        {
            var bugs = Prefab<PlantBugs>(out prefab);
            bugs.BugAnimator = bugs.gameObject.AddComponent<Animator>();
            item = bugs;
        }
        else if (kind == "RescueAgent")
        {
            var agent = Prefab<RescueAgent>(out prefab);
            agent.AnimationController = agent.gameObject.AddComponent<Animator>();
            item = agent;
        }
        else
        {
            var bomb = Prefab<StinkBomb>(out prefab);
            bomb.DefusedBombSprite = bomb.gameObject.AddComponent<Animator>();
            item = bomb;
        }
        var objective = new GameObject("Objective").AddComponent<CollectObjective>();
        var m = Begin(objective, prefab, 2);

        // Placed: one item on each objective spawner, hidden in the rooms not yet revealed.
        var items = m.Dungeon.GetComponentsInChildren<LootableObjectObjective>();
        Assert.Equal(2, items.Length);
        Assert.All(items, i => Assert.IsType<ObjectiveSpawner>(i.transform.parent.GetComponent<ObjectiveSpawner>()));
        // Items start fully transparent while their rooms are unrevealed.
        Assert.All(items, i => Assert.Equal(0f, i.GetComponent<SpriteRenderer>().color.a));
        Assert.Equal("0 / 2", m.Counter.text);

        items[0].Collect();
        Engine.Step(0.1f);
        // Collecting the same item twice counts only once.
        items[0].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);

        items[1].Collect();
        Engine.Step(0.1f);
        Assert.Equal("2 / 2", m.Counter.text);
        AssertCompleted(m);
    }

    [Fact]
    public void FindAndDeliverCompletesWhenTheFoundIntelIsDelivered()
    {
        Engine.Reset();
        var go = new GameObject("Objective");
        var objective = go.AddComponent<FindAndDeliverObjective>();
        // The receiver sits under the objective, inactive until the objective places it.
        var reciever = Add<ObjectiveReciever>(go.transform, "Reciever");
        reciever.gameObject.AddComponent<SpriteRenderer>();
        reciever.RecievedData = new Sprite { name = "Received" };
        reciever.SelectTargetIcon = new GameObject("Target");
        reciever.gameObject.SetActive(false);
        objective.CurrentObjectiveReciever = reciever;
        Objective prefab;
        Prefab<FindAndDeliver>(out prefab);
        var m = Begin(objective, prefab, 2);

        // Two intel items on the active spawners, the receiver on the spare one, its node blocked.
        var items = m.Dungeon.GetComponentsInChildren<FindAndDeliver>();
        Assert.Equal(2, items.Length);
        Assert.True(reciever.gameObject.activeSelf);
        // The receiver goes on the one spawner left inactive.
        var spare = m.Dungeon.GetComponentsInChildren<ObjectiveSpawner>(true).Single(sp => !sp.gameObject.activeSelf);
        Assert.Equal(spare.transform.position, reciever.transform.position);
        Assert.False(AstarPath.active.GetNearest(reciever.transform.position).node.Walkable);

        // Delivering with nothing found does not complete it.
        reciever.Collect();
        Engine.Step(0.1f);
        Assert.Equal(TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.FIND_INTEL), m.Player.PlayerTurnNotifier.YourTurnText.text);
        Assert.False(MissionCompleteUI.MissionCompleted);
        foreach (var item in items)
        {
            item.Collect();
            Engine.Step(0.1f);
        }
        Assert.Equal("2 / 2", m.Counter.text);
        // All intel found still does not complete the mission until it is delivered.
        Assert.False(MissionCompleteUI.MissionCompleted);
        reciever.Collect();
        Engine.Step(0.1f);
        Assert.Equal("Received", reciever.GetComponent<SpriteRenderer>().sprite.name);
        AssertCompleted(m);
    }

    [Fact]
    public void AFindAndDeliverMapWithoutSpawnersStopsRetryingAndLowersTheCount()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<FindAndDeliverObjective>();
        objective.NumberToCollect = 2;
        // Built without an item prefab.
        var map = MapTests.MissionScene(objective);
        // Every spawner in tile 1, inactive ones included, is removed.
        foreach (var spawner in ((DungeonFlow)Resources.Load("SchoolFlow")).Tiles[1].GetComponentsInChildren<ObjectiveSpawner>(true))
            Object.DestroyImmediate(spawner.gameObject);

        // Generated on a thread of its own, so that a map that never settles fails the test.
        var generate = new System.Threading.Thread(() => map.gameObject.SetActive(true)) { IsBackground = true };
        generate.Start();
        // A five-second limit; a generator that keeps retrying fails here instead of hanging the
        // run.
        Assert.True(generate.Join(5000));
        // The objective lowers its count to what the map could hold, here nothing.
        Assert.Equal(0, objective.NumberToCollect);
    }

    [Fact]
    public void StinkBombTimerRunningOutFailsTheMission()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<StinkBombObjective>();
        // Two seconds for easy, so the two one-second steps below run the timer out.
        objective.SecsToCompleteEasy = 2f;
        objective.StinkEffect = new GameObject("Stink").AddComponent<ParticleSystem>();
        Objective prefab;
        // The Animator set on the bomb is the one the bomb plays when defused.
        Prefab<StinkBomb>(out prefab).DefusedBombSprite = prefab.gameObject.AddComponent<Animator>();
        var m = Begin(objective, prefab, 2);

        Assert.True(m.Player.MissionTimer.gameObject.activeSelf);
        Assert.EndsWith("00:01", m.Player.MissionTimer.text);
        Assert.False(PauseMenu.Paused);
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.EndsWith("00:00", m.Player.MissionTimer.text);
        Assert.True(PauseMenu.Paused);
        // On timeout the stink effect is moved onto the player and played.
        Assert.Equal(m.Player.transform, objective.StinkEffect.transform.parent);
        Assert.True(objective.StinkEffect.isPlaying);
        Assert.True(m.Player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("PassOut"));
        Assert.False(MissionCompleteUI.MissionCompleted);

        // Retry resets the objectives, then the mission scene with this player is unloaded: the
        // stink effect is kept for the next timeout and the timer waits for the new start.
        ObjectiveController.Singleton.ResetObjectives();
        // Destroying the player stands for unloading the mission scene; the effect must not be
        // destroyed with it.
        Object.DestroyImmediate(m.Player.gameObject);
        PauseMenu.Paused = false;
        Engine.Step(0.1f);
        Assert.True(objective.StinkEffect);
        Assert.False(objective.StinkEffect.isPlaying);
        Assert.False(PauseMenu.Paused);
    }

    [Fact]
    public void RetryAfterAFailedMissionStartsTheCountAgain()
    {
        Engine.Reset();
        Objective prefab;
        Prefab<PlantBugs>(out prefab).BugAnimator = prefab.gameObject.AddComponent<Animator>();
        var objective = new GameObject("Objective").AddComponent<CollectObjective>();
        var m = Begin(objective, prefab, 2);
        // The loading overlay is needed for the level load that Retry asks for.
        var canvas = new GameObject("LoadingCanvas");
        canvas.SetActive(false);
        SceneParts.LoadingOverlay(canvas);
        canvas.SetActive(true);
        var gameOver = new GameObject("GameOver");
        gameOver.SetActive(false);
        // Never activated: Retry is called directly.
        var gameOverUI = gameOver.AddComponent<GameOverUI>();

        var items = m.Dungeon.GetComponentsInChildren<PlantBugs>();
        items[0].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);

        // Failed, and Retry: the mission is loaded again with the same objective.
        gameOverUI.Retry();
        Assert.Equal("MainInGame", Loading.Singleton.LevelToLoad);
        // A fresh loot counter stands for the one in the reloaded scene.
        Object.DestroyImmediate(m.Loot.gameObject);
        var loot = new GameObject("LootCollected").AddComponent<LootCollected>();
        loot.MissionComplete = m.Complete;
        items[1].Collect();
        Engine.Step(0.1f);
        // Collecting the second item shows 1 / 2, not 2 / 2, so the count started again.
        Assert.Equal("1 / 2", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);
    }
}
