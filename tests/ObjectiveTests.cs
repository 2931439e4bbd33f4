using System.Linq;
using DunGen;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ObjectiveTests
{
    class Mission
    {
        public MapGenerator Map;
        public LootCollected Loot;
        public MissionCompleteUI Complete;
        public Text Counter;
        public PlayerStateController Player;
        public Dungeon Dungeon { get { return Map.DungeonGenerator.Generator.CurrentDungeon; } }
    }

    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    // The mission scene round an objective whose spawners place `prefab`: the map, sound, the player
    // (kept aside, as its Awake does with DisableOnAwake), the HUD counter, the loot counter and the
    // mission complete screen; then frames until the mission has begun.
    static Mission Begin(Objective objective, Objective prefab, int toCollect)
    {
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        objective.MinCollect = toCollect;
        var m = new Mission();
        m.Map = MapTests.MissionScene(objective, 5, prefab);
        m.Counter = MapTests.Hud();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        var audio = new GameObject("AudioControl");
        audio.SetActive(false);
        var ac = audio.AddComponent<AudioControl>();
        ac.AudioSourceOBJ = audio.AddComponent<AudioSource>();
        ac.SecondarySource = audio.AddComponent<AudioSource>();
        ac.OneShotAudioSource = audio.AddComponent<AudioSource>();
        ac.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        audio.SetActive(true);

        var player = new GameObject("Player");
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
        ui.GemText = ui.GemIncreaseText = new Text[0];
        ui.Bars = new RectTransform[0];
        ui.ZeroCollectedImages = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        foreach (string name in new[] { "SpyCardTotal", "SpyCardIncrease", "BluePrintTotal", "BluePrintIncrease", "MissionCount", "Gold", "GoldReward", "GoldFound" })
            typeof(MissionCompleteUI).GetField(name).SetValue(ui, Add<Image>(ui.transform, name).gameObject.AddComponent<Text>());
        m.Complete = ui;

        m.Loot = new GameObject("LootCollected").AddComponent<LootCollected>();
        m.Loot.MissionComplete = ui;

        m.Map.gameObject.SetActive(true);
        Engine.Step(0.1f);
        Engine.Step(1f);
        Engine.Step(0.1f);
        return m;
    }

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
        Engine.Step(0.5f);
        // The "Mission Complete" banner grows into view.
        Assert.True(m.Complete.MissionCompleteWinText.ObjectTransform.localScale.x > 0.1f);
        Assert.Equal("Mission Complete", m.Complete.MissionCompleteWinText.YourTurnText.text);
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
        Assert.All(items, i => Assert.Equal(0f, i.GetComponent<SpriteRenderer>().color.a));
        Assert.Equal("0 / 2", m.Counter.text);

        items[0].Collect();
        Engine.Step(0.1f);
        items[0].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);

        items[1].Collect();
        Engine.Step(0.1f);
        Assert.Equal("2 / 2", m.Counter.text);
        AssertCompleted(m);
    }
}
