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
        m.Player.PlayerTurnNotifier = Add<YourTurn>(player.transform, "Notifier");
        m.Player.PlayerTurnNotifier.ObjectTransform = m.Player.PlayerTurnNotifier.gameObject.AddComponent<RectTransform>();
        m.Player.PlayerTurnNotifier.YourTurnText = Add<Text>(m.Player.PlayerTurnNotifier.transform, "Text");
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

    [Fact]
    public void FindAndDeliverCompletesWhenTheFoundIntelIsDelivered()
    {
        Engine.Reset();
        var go = new GameObject("Objective");
        var objective = go.AddComponent<FindAndDeliverObjective>();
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
        Assert.False(MissionCompleteUI.MissionCompleted);
        reciever.Collect();
        Engine.Step(0.1f);
        Assert.Equal("Received", reciever.GetComponent<SpriteRenderer>().sprite.name);
        AssertCompleted(m);
    }

    [Fact]
    public void StinkBombTimerRunningOutFailsTheMission()
    {
        Engine.Reset();
        var objective = new GameObject("Objective").AddComponent<StinkBombObjective>();
        objective.SecsToCompleteEasy = 2f;
        objective.StinkEffect = new GameObject("Stink").AddComponent<ParticleSystem>();
        Objective prefab;
        Prefab<StinkBomb>(out prefab).DefusedBombSprite = prefab.gameObject.AddComponent<Animator>();
        var m = Begin(objective, prefab, 2);

        Assert.True(m.Player.MissionTimer.gameObject.activeSelf);
        Assert.EndsWith("00:01", m.Player.MissionTimer.text);
        Assert.False(PauseMenu.Paused);
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.EndsWith("00:00", m.Player.MissionTimer.text);
        Assert.True(PauseMenu.Paused);
        Assert.Equal(m.Player.transform, objective.StinkEffect.transform.parent);
        Assert.True(objective.StinkEffect.isPlaying);
        Assert.True(m.Player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("PassOut"));
        Assert.False(MissionCompleteUI.MissionCompleted);
    }

    [Fact]
    public void RetryAfterAFailedMissionStartsTheCountAgain()
    {
        Engine.Reset();
        Objective prefab;
        Prefab<PlantBugs>(out prefab).BugAnimator = prefab.gameObject.AddComponent<Animator>();
        var objective = new GameObject("Objective").AddComponent<CollectObjective>();
        var m = Begin(objective, prefab, 2);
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
        var gameOver = new GameObject("GameOver");
        gameOver.SetActive(false);
        var gameOverUI = gameOver.AddComponent<GameOverUI>();

        var items = m.Dungeon.GetComponentsInChildren<PlantBugs>();
        items[0].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);

        // Failed, and Retry: the mission is loaded again with the same objective.
        gameOverUI.Retry();
        Assert.Equal("MainInGame", Loading.Singleton.LevelToLoad);
        Object.DestroyImmediate(m.Loot.gameObject);
        var loot = new GameObject("LootCollected").AddComponent<LootCollected>();
        loot.MissionComplete = m.Complete;
        items[1].Collect();
        Engine.Step(0.1f);
        Assert.Equal("1 / 2", m.Counter.text);
        Assert.False(MissionCompleteUI.MissionCompleted);
    }
}
