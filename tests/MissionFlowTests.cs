using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionFlowTests
{
    // ---------- issue 14: choose a mission ----------

    [Fact]
    public void MissionChosenFromTheHqWindowIsLaunched()
    {
        Boot();
        var oc = Controller();
        var w = Window(oc);
        w.Root.SetActive(true);
        Run(1.5f);
        Assert.True(HqController.WindowOpen);
        Assert.Equal(1f, w.Chapter.Buttons[0].GetComponent<CanvasGroup>().alpha);

        w.Chapter.SetChapterIndex(0);
        w.Chapter.PressButton();
        Run(1.5f);
        Assert.True(w.Missions.gameObject.activeSelf);
        Assert.Equal(new[] { "100", "200", "300" }, w.Missions.MissionSelectButtons.Select(c => c.CoinValue.text));
        Assert.Equal(3, w.Missions.MissionSelectButtons.Select(c => c.ObjectiveIndex).Distinct().Count());

        MissionSelect hard = w.Missions.MissionSelectButtons[2];
        hard.SelectDetailsPage();
        w.Missions.UpdateIcon(2);
        hard.SelectMission();
        Assert.Same(oc.AllObjectives[hard.ObjectiveIndex], oc.CurrentObjective);
        Assert.Equal(1, oc.CurrentMissionLevel);
        Assert.Equal(ObjectiveController.Difficulty.HARD, oc.CurrentDifficulty);
        Assert.Equal(300, oc.CurrentObjective.GoldReward);

        w.Missions.PressButton();
        Run(1.5f);
        Assert.True(w.Power.gameObject.activeSelf);
        Assert.True(w.Power.Icons[1].transform.Find("LockImage").gameObject.activeSelf);
        Assert.False(w.Power.Icons[1].GetComponent<Button>().enabled);
        Assert.Equal("+10", w.Power.Health.text);

        w.Power.SelectGadget();
        for (int i = 0; i < 300 && Loading.Singleton.gameObject.activeSelf; i++)
            Engine.Step();
        Assert.Equal("MainInGame", Application.loadedLevelName);
        Assert.Equal(0, ObjectiveController.Singleton.GadgetIndex);
        Assert.Same(oc, ObjectiveController.Singleton);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Fact]
    public void BossIntelBoughtThenTheDefeatPaysAndUnlocksTheNextChapter()
    {
        Boot();
        var oc = Controller();
        PlayerPrefs.SetInt("TotalGold", 1000);
        var boss = BossWindow(BossChapters(null));
        boss.gameObject.SetActive(true);
        Run(1f);
        Assert.True(boss.Windows[0].activeSelf);
        Assert.Equal("400", boss.CanBuyIntelCost.text);
        Assert.Equal("Green", boss.CanBuyIntelButton.sprite.name);

        boss.BuyIntel();
        Assert.Equal(600, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("BrownUnlocked"));
        Assert.Contains("\"School\":1", PlayerPrefs.GetString("BossChapterData"));
        Assert.True(boss.Windows[1].activeSelf);
        Assert.Equal("600", boss.Hq.CoinsText.text);
        Assert.Equal(300, oc.BossObjectives[0].BossGoldReward);

        boss.PlayBossLevel();
        Assert.Same(oc.BossObjectives[0], oc.CurrentObjective);
        Assert.Equal("Comic2_Boss", oc.BossObjectives[0].ComicName);
        for (int i = 0; i < 300 && Loading.Singleton.gameObject.activeSelf; i++)
            Engine.Step();
        Assert.Equal("MainInGame", Application.loadedLevelName);

        // The boss is beaten and its comic played; the HQ loads again and the window opens.
        ComicController.PrefabName = "Comic2_Boss";
        Application.LoadLevel("GumballHQ");
        Engine.Step();
        Player().gameObject.SetActive(true);
        var chapters = BossChapters(null);
        boss = BossWindow(chapters);
        boss.gameObject.SetActive(true);
        Run(1f);
        Assert.Equal(900, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal(new[] { 2, 0, -1 }, chapters.Select(c => c.State));
        Assert.Contains("\"RainbowFactory\":0", PlayerPrefs.GetString("BossChapterData"));
        Assert.Equal("Comic1_Intro", ComicController.PrefabName);
    }

    [Fact]
    public void BackStepsToTheChapterScreenThenClosesTheWindow()
    {
        Boot();
        var w = Window(Controller());
        w.Root.SetActive(true);
        Run(1.5f);
        w.Chapter.PressButton();
        Run(1.5f);

        w.Setup.BackButton();
        Run(1.5f);
        Assert.False(w.Missions.gameObject.activeSelf);
        Assert.Equal(1f, w.Chapter.Buttons[2].GetComponent<CanvasGroup>().alpha);
        Assert.True(HqController.WindowOpen);

        w.Setup.BackButton();
        Run(1f);
        Assert.False(w.Setup.gameObject.activeSelf);
        Assert.False(HqController.WindowOpen);
    }

    [Fact]
    public void ANextChapterStaysLockedUntilItsBossIsBeaten()
    {
        Boot();
        var w = Window(Controller());
        PlayerPrefs.SetInt("TotalGold", 150);
        w.Root.SetActive(true);
        Run(1f);
        Assert.False(w.Chapter.ButtonComp[0].interactable);
        Assert.Equal("????", w.Chapter.ChapterText[0].text);
        Assert.True(w.Chapter.LockedImages[0].activeSelf);
        Assert.Equal("150/400", w.Chapter.CostValues[0].text);
        Assert.Equal(0.375f, w.Chapter.ProgressBar.value);
        Assert.False(w.Chapter.TalkToLarryButton.activeSelf);

        // Boss 0 beaten: its chapter opens, the next one still waits for its intel.
        w.Bosses[0].SetState(2);
        w.Bosses[1].SetState(0);
        w.Chapter.LoadChapterData();
        Assert.True(w.Chapter.ButtonComp[0].interactable);
        Assert.Equal("", w.Chapter.LockedText[0].text);
        Assert.False(w.Chapter.ButtonComp[1].interactable);
        Assert.Equal("????", w.Chapter.ChapterText[1].text);
        Assert.Equal("150/800", w.Chapter.CostValues[1].text);
    }

    [Fact]
    public void IntelIsNotSoldWithoutEnoughGold()
    {
        Boot();
        Controller();
        var boss = BossWindow(BossChapters(null));
        boss.gameObject.SetActive(true);
        Run(1f);
        boss.BuyIntel();
        Assert.False(PlayerPrefs.HasKey("TotalGold"));

        PlayerPrefs.SetInt("TotalGold", 399);
        boss.UpdateWindow();
        Assert.Equal("Grey", boss.CanBuyIntelButton.sprite.name);
        boss.BuyIntel();
        Assert.Equal(399, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, boss.Chapters[0].State);
        Assert.False(PlayerPrefs.HasKey("BossChapterData"));
        Assert.False(PlayerPrefs.HasKey("BrownUnlocked"));
        Assert.True(boss.Windows[0].activeSelf);
    }

    // ---------- issue 20: end a mission ----------

    [Fact]
    public void CompletedMissionIsTalliedAndItsGoldBankedOnReturnToHq()
    {
        Boot();
        var oc = Controller();
        var m = MissionScene(oc, 3);
        PlayerPrefs.SetInt("TotalGold", 1000);
        m.Loot.IncrementLootValue(30, LootCollected.LootType.COIN);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.GEM_HP);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.SPYCARD);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BLUEPRINT);

        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Assert.True(m.Complete.gameObject.activeSelf);
        Assert.True(MissionCompleteUI.MissionCompleted);
        Assert.Equal("330", m.Complete.Gold.text);
        Assert.Equal("+1", m.Complete.GemIncreaseText[3].text);
        Run(5f);
        Assert.Equal(1f, m.Complete.MissionTallyCanvasGroup.alpha);

        m.Complete.ShowMissionBonusScreen();
        Run(3f);
        Assert.Equal(380, PlayerPrefs.GetInt("MissionGold"));
        Assert.Equal("380", m.Complete.CoinTotalText.text);

        m.Complete.ExitGame();
        for (int i = 0; i < 300 && Loading.Singleton.gameObject.activeSelf; i++)
            Engine.Step();
        Assert.Equal("GumballHQ", Application.loadedLevelName);
        Assert.Equal(1380, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(380, PlayerPrefs.GetInt("MissionRunOverGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOver"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverGem3"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverSpycard"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverBlueprint"));
        Assert.False(ObjectiveController.Singleton);
        Assert.False(PauseMenu.Paused);
        Assert.False(MissionCompleteUI.MissionCompleted);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Fact]
    public void FailedMissionKeepsHalfTheCoinsAndRetryReloadsTheMission()
    {
        Boot();
        var oc = Controller();
        var m = MissionScene(oc, 2);
        PlayerPrefs.SetInt("TotalGold", 1000);
        m.Loot.IncrementLootValue(31, LootCollected.LootType.COIN);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.SPYCARD);
        var oneShots = AudioControl.Singleton.OneShotAudioSource.oneShots;
        oneShots.Clear();

        m.GameOver.gameObject.SetActive(true);
        Assert.True(PauseMenu.Paused);
        Assert.Equal("-115", m.GameOver.HalfCoins.text);
        Assert.Equal(1115, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(115, PlayerPrefs.GetInt("MissionRunOverGold"));
        Assert.Equal("+1", m.GameOver.SpyCardIncrease.text);
        Run(2f);
        // Bars 7 (spy cards) and 8 (blueprints) play the special tally sound.
        Assert.Equal(2, oneShots.Count(c => c.name == "TallySpecial"));

        m.GameOver.Retry();
        Assert.False(PauseMenu.Paused);
        for (int i = 0; i < 300 && Loading.Singleton.gameObject.activeSelf; i++)
            Engine.Step();
        Assert.Equal("MainInGame", Application.loadedLevelName);
        Assert.Same(oc, ObjectiveController.Singleton);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    // ---------- scene building ----------

    static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(Transform parent, string name = null) where T : Component
    {
        var go = Child(parent, name ?? typeof(T).Name);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    // A Text under its own panel, as the window's labels are (their parents get punched).
    static Text Label(Transform parent, string name)
    {
        return Add<Text>(Add<RectTransform>(parent, name + "Panel"), name);
    }

    static RectTransform FadingButton(Transform parent, string name)
    {
        var rt = Add<RectTransform>(parent, name);
        rt.gameObject.AddComponent<CanvasGroup>();
        return rt;
    }

    static AudioClip Clip(string name) { return new AudioClip { name = name }; }

    // Managers, sound, the Loading overlay and the player, as the HQ scene holds them.
    static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

    static void Boot()
    {
        Engine.Reset();
        errors.Clear();
        Application.logMessageReceived += (m, st, type) => { if (type == LogType.Exception) errors.Add(m + "\n" + st); };
        HqController.WindowOpen = false;
        PauseMenu.Paused = false;
        MissionCompleteUI.MissionCompleted = false;
        ComicController.PrefabName = "Comic1_Intro";
        TrophyMenuInteraction.TrophyRewardShowing = false;

        var managers = Root("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();
        managers.AddComponent<UiSounds>();

        var audio = Root("AudioControl").AddComponent<AudioControl>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.SecondarySource = audio.gameObject.AddComponent<AudioSource>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        audio.Button = new[] { Clip("Button") };
        audio.GadgetSelect = new[] { Clip("GadgetSelect") };
        audio.Purchase = Clip("Purchase");
        audio.TallyGold = Clip("TallyGold");
        audio.TallyGem = Clip("TallyGem");
        audio.TallySpecial = Clip("TallySpecial");

        var loadingCanvas = Root("LoadingCanvas");
        var canvas = loadingCanvas.AddComponent<Canvas>();
        loadingCanvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        var loadingObject = Child(loadingCanvas.transform, "Loading");
        var loading = loadingObject.AddComponent<Loading>();
        loading.MainCanvas = canvas;
        loading.Group = loadingObject.AddComponent<CanvasGroup>();
        loading.MainScreen = Add<Image>(loadingObject.transform, "MainScreen").rectTransform;
        loading.CenterDisc = Add<Image>(loadingObject.transform, "CenterDisc").rectTransform;
        loading.LoadingText = Add<Text>(loadingObject.transform, "LoadingText");
        loading.LoadingText.gameObject.AddComponent<LabelTranslator>();

        var player = Player();

        foreach (var go in new[] { managers, audio.gameObject, loadingCanvas, player.gameObject })
            go.SetActive(true);
        Engine.Step();
    }

    // The player, inactive, as a scene holds it; the character comes from Resources by name.
    static PlayerStateController Player()
    {
        var gumball = new GameObject("Gumball");
        gumball.AddComponent<Animator>();
        var sound = gumball.AddComponent<PlayerSound>();
        sound.MissionComplete = new[] { Clip("Complete") };
        sound.MissionFailed = new[] { Clip("Failed") };
        sound.ReturnToHQ = new[] { Clip("ReturnToHQ") };
        sound.SelectSpyGadget = Clip("SelectSpyGadget");
        Child(gumball.transform, "Shadow").AddComponent<SpriteRenderer>();
        Resources.Register("Gumball", gumball);

        var player = Root("Player");
        player.AddComponent<Animator>();
        player.AddComponent<CharacterAnimController>();
        var psc = player.AddComponent<PlayerStateController>();
        psc.Stats = new CharacterStateController.CharacterStats[1];
        psc.InvokeMission = false;
        psc.DummyFadeImage = Child(player.transform, "DummyFade").AddComponent<SpriteRenderer>();
        psc.CharacterHP = Child(player.transform, "HP").AddComponent<HealthPoints>();

        return psc;
    }

    // The run's controller with three mission objectives and two gadgets (the first owned).
    static ObjectiveController Controller()
    {
        var go = Root("ObjectiveController");
        var oc = go.AddComponent<ObjectiveController>();
        oc.AllObjectives = new Objective[3];
        for (int i = 0; i < 3; i++)
        {
            var o = Child(go.transform, "Objective" + i).AddComponent<CollectObjective>();
            o.NumberToCollect = 5;
            o.MinCollect = 2;
            oc.AllObjectives[i] = o;
        }
        oc.Prefabs = oc.AllObjectives;
        oc.BossObjectives = new BossObjective[3];
        for (int i = 0; i < 3; i++)
            oc.BossObjectives[i] = Child(go.transform, "Boss" + i).AddComponent<BossObjective>();
        oc.AllGadgets = new Gadget[2];
        for (int i = 0; i < 2; i++)
        {
            var g = Child(go.transform, "Gadget" + i).AddComponent<Gadget>();
            g.StatUpgradeValues.CurrentLevel = i == 0 ? 0 : -1;
            g.StatUpgradeValues.MaxHealth = 10;
            oc.AllGadgets[i] = g;
        }
        go.SetActive(true);
        return oc;
    }

    class HqWindow
    {
        public GameObject Root;
        public MissionSetupScreens Setup;
        public ChapterSelectScreen Chapter;
        public MissionSelectSetUp Missions;
        public PowerSelectScreen Power;
        public BossChapter[] Bosses;
    }

    static BossChapter[] BossChapters(Transform parent)
    {
        var bosses = new BossChapter[3];
        for (int i = 0; i < 3; i++)
        {
            bosses[i] = Add<BossChapter>(parent, "Boss" + i);
            bosses[i].gameObject.AddComponent<Button>();
            bosses[i].Icon = Add<Image>(bosses[i].transform, "Icon");
            bosses[i].Active = new Sprite { name = "Active" + i };
            bosses[i].InActive = new Sprite { name = "InActive" + i };
            bosses[i].LockedIcon = new Sprite { name = "Locked" + i };
            bosses[i].BossInfo.IntelCost = 400 * (i + 1);
            bosses[i].BossInfo.GoldReward = 300;
            bosses[i].BossInfo.BluePrintReward = 2;
            bosses[i].BossInfo.Difficulty = i;
            bosses[i].ObjectiveIndex = i;
            bosses[i].ComicName = "Comic" + (i + 2) + "_Boss";
            bosses[i].State = i == 0 ? 0 : -1;
        }
        bosses[0].ChapterToUnlock = bosses[1];
        bosses[1].ChapterToUnlock = bosses[2];
        return bosses;
    }

    class Mission
    {
        public LootCollected Loot;
        public MissionCompleteUI Complete;
        public GameOverUI GameOver;
    }

    static Text[] Texts(Transform parent, string name, int n, bool backed = false)
    {
        return Enumerable.Range(0, n).Select(i => backed ? Add<Text>(Add<Image>(parent, name + "Back" + i).transform, name + i) : Add<Text>(parent, name + i)).ToArray();
    }

    // The mission scene at the given level: the objective (one item) picked at easy, the player,
    // turns, loot counters and the two end screens.
    static Mission MissionScene(ObjectiveController oc, int level)
    {
        oc.AllObjectives[0].MinCollect = 1;
        oc.AllObjectives[0].InIt();
        oc.SetCurrentObjective(0);
        oc.SetUpDifficulty(ObjectiveController.Difficulty.EASY);
        oc.CurrentMissionLevel = level;
        PlayerPrefs.SetInt("MissionGold", 200);
        Application.LoadLevel("MainInGame");
        Engine.Step();

        var m = new Mission();
        var camera = Root("Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var turns = Root("Turns");
        turns.AddComponent<GameTurnController>();
        var player = Player();

        var canvas = Root("MainCanvas");
        canvas.AddComponent<RectTransform>();
        canvas.AddComponent<UIAlphaAtlasFixup>();
        var t = canvas.transform;
        var c = m.Complete = Add<MissionCompleteUI>(t, "MissionComplete");
        c.gameObject.SetActive(false);
        var ct = c.transform;
        c.Panel = Add<RectTransform>(ct, "Panel");
        c.HUD = Add<CanvasGroup>(t, "HUD");
        c.ObjectivePopUp = Add<CanvasGroup>(t, "ObjectivePopUp");
        c.KeyCardBacking = Add<CanvasGroup>(t, "KeyCards");
        c.MissionSelectContentCanvas = Add<CanvasGroup>(ct, "SelectContent");
        c.MissionSelectHeaderCanvas = Add<CanvasGroup>(ct, "SelectHeader");
        c.CoinsBonus = Add<Text>(ct, "CoinsBonus");
        c.CoinTotalText = Add<Text>(ct, "CoinTotal");
        c.NumberCompletedLevels = Add<Text>(ct, "Completed");
        c.NumberOfNextMissionBonus = Add<Text>(ct, "NextBonus");
        c.GemValues = Texts(ct, "GemValue", 4);
        c.MissionCompleteWinText = Add<YourTurn>(ct, "Banner");
        c.MissionCompleteWinText.ObjectTransform = Add<RectTransform>(ct, "BannerBack");
        c.MissionCompleteWinText.YourTurnText = Add<Text>(ct, "BannerText");
        c.WinMusic = Clip("Win");
        c.ParticleEffect = Child(ct, "Particles");
        c.ParticleEffect.AddComponent<ParticleSystem>();
        c.MissionBonusCanvasGroup = Add<CanvasGroup>(ct, "Bonus");
        c.MissionBonusContentCanvas = Add<CanvasGroup>(ct, "BonusContent");
        c.RewardPositions = Enumerable.Range(0, 4).Select(i => (Transform)Add<RectTransform>(ct, "Slot" + i)).ToArray();
        c.RewardCoin = Add<Image>(ct, "RewardCoin").gameObject;
        c.TrackerImage = Add<Image>(ct, "Tracker");
        c.TrackerPortraits = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        c.MissionTallyCanvasGroup = Add<CanvasGroup>(ct, "Tally");
        c.MissionCount = Add<Text>(ct, "MissionCount");
        c.Gold = Add<Text>(ct, "Gold");
        c.GoldReward = Add<Text>(ct, "GoldReward");
        c.GoldFound = Add<Text>(ct, "GoldFound");
        c.GemText = Texts(ct, "Gem", 4, true);
        c.GemIncreaseText = Texts(ct, "GemIncrease", 4);
        c.SpyCardTotal = Texts(ct, "SpyCards", 1, true)[0];
        c.BluePrintTotal = Texts(ct, "BluePrints", 1, true)[0];
        c.SpyCardIncrease = Add<Text>(ct, "SpyCardIncrease");
        c.BluePrintIncrease = Add<Text>(ct, "BluePrintIncrease");
        c.ZeroCollectedImages = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        c.ContinueButton = Add<Button>(ct, "Continue");
        c.Bars = new RectTransform[9];
        for (int i = 0; i < 9; i++)
        {
            c.Bars[i] = Add<RectTransform>(ct, "Bar" + i);
            Add<Image>(c.Bars[i], "Icon");
            Add<Text>(c.Bars[i], "Value");
        }

        var g = m.GameOver = Add<GameOverUI>(t, "GameOver");
        g.gameObject.SetActive(false);
        var gt = g.transform;
        g.LevelToLoad = "GumballHQ";
        g.HalfCoins = Add<Text>(gt, "HalfCoins");
        g.FinalTotal = Add<Text>(gt, "FinalTotal");
        g.GemText = Texts(gt, "Gem", 4, true);
        g.GemIncreaseText = Texts(gt, "GemIncrease", 4);
        g.SpyCardTotal = Texts(gt, "SpyCards", 1, true)[0];
        g.BluePrintTotal = Texts(gt, "BluePrints", 1, true)[0];
        g.SpyCardIncrease = Add<Text>(gt, "SpyCardIncrease");
        g.BluePrintIncrease = Add<Text>(gt, "BluePrintIncrease");
        g.PulseObjects = Enumerable.Range(0, 9).Select(i => Add<RectTransform>(gt, "Pulse" + i)).ToArray();
        g.ZeroCollectedImages = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
        g.GameOverScreen = Add<CanvasGroup>(gt, "Screen");
        g.HUD = c.HUD;
        g.ObjectivePopUp = c.ObjectivePopUp;
        g.KeyCardBacking = c.KeyCardBacking;
        g.FailMusic = Clip("Fail");

        m.Loot = Child(t, "Loot").AddComponent<LootCollected>();
        m.Loot.MissionComplete = c;

        foreach (var go in new[] { camera, turns, player.gameObject, canvas })
            go.SetActive(true);
        Engine.Step();
        player.PlayerSpotted = true;
        return m;
    }

    // Larry's boss window over the given chapters, with the HQ's HUD and chat window.
    static BossBattleUi BossWindow(BossChapter[] chapters)
    {
        var root = Root("BossWindow");
        root.AddComponent<RectTransform>();
        root.AddComponent<UIAlphaAtlasFixup>();
        var t = root.transform;
        foreach (var c in chapters) c.transform.SetParent(t, false);
        var ui = Child(t, "BossUI").AddComponent<BossBattleUi>();
        var u = ui.transform;
        ui.Chapters = chapters;
        ui.PowerUpSelect = Add<PowerSelectScreen>(t, "PowerUpSelect");
        ui.PowerUpSelect.gameObject.SetActive(false);
        ui.BasicInfo.Backing = Add<RectTransform>(u, "Basic");
        ui.BasicInfo.Suspect = Add<Text>(u, "Suspect");
        ui.BasicInfo.Name = Add<Text>(u, "Name");
        ui.BasicInfo.Location = Add<Text>(u, "Location");
        ui.BasicInfo.Anims = new[] { Child(u, "Anim0"), Child(u, "Anim1"), Child(u, "Anim2") };
        ui.CanBuyIntelCost = Add<Text>(u, "IntelCost");
        ui.CanBuyIntelButton = Add<Image>(u, "BuyIntel");
        ui.GreenButton = new Sprite { name = "Green" };
        ui.GreyButton = new Sprite { name = "Grey" };
        ui.CanBuyIntelBacking = Add<RectTransform>(u, "IntelBacking");
        ui.PayMission.Backing = Add<RectTransform>(u, "PayBacking");
        ui.PayMission.Reward = Add<Text>(u, "Reward");
        ui.PayMission.SpyCard = Add<Text>(u, "SpyCard");
        ui.PayMission.BluePrint = Add<Text>(u, "BluePrint");
        ui.PayMission.DifficultyIcons = new[] { Add<Image>(u, "Difficulty0"), Add<Image>(u, "Difficulty1") };
        ui.MissionCompleteBacking = Add<RectTransform>(u, "CompleteBacking");
        ui.GlobalGold = Add<Text>(u, "GlobalGold");
        ui.Windows = new[] { Child(u, "BuyIntelWindow"), Child(u, "PlayWindow"), Child(u, "BeatenWindow") };
        ui.NavButtons = new[] { Add<RectTransform>(u, "Nav") };
        ui.RedBorder = Add<RectTransform>(u, "RedBorder");
        ui.RedBorder.sizeDelta = new Vector2(800, 1200);
        ui.MainBackground = Child(u, "MainBackground");
        ui.MainScreenGroup = Add<CanvasGroup>(u, "Main");
        ui.BottomPanelGroup = Add<CanvasGroup>(u, "Bottom");
        ui.ButtonsPanelGroup = Add<CanvasGroup>(u, "ButtonsPanel");
        ui.Bars = Add<CanvasGroup>(u, "Bars");
        ui.WhiteFlash = Add<Image>(u, "Flash").gameObject.AddComponent<WhiteFlashAnimation>();
        ui.Hq = Child(t, "HUD").AddComponent<HqHUD>();
        ui.Hq.HealthText = Add<Text>(ui.Hq.transform, "Health");
        ui.Hq.TPText = Add<Text>(ui.Hq.transform, "TP");
        ui.Hq.CoinsText = Add<Text>(ui.Hq.transform, "Coins");
        ui.Hq.BriefcaseText = Add<Text>(ui.Hq.transform, "Briefcases");
        ui.ChatWindow = Add<NPCChatWindow>(t, "Chat");
        ui.ChatWindow.gameObject.SetActive(false);
        ui.ChatWindow.ChatText = Add<Text>(ui.ChatWindow.transform, "Text");
        ui.ChatWindow.NameText = Add<Text>(ui.ChatWindow.transform, "Name");
        ui.ChatWindow.Protrait = Add<Image>(ui.ChatWindow.transform, "Portrait");
        ui.ChatWindow.NextButton = Add<ChatNextButton>(ui.ChatWindow.transform, "Next");
        var larry = Root("Larry");
        ui.Larry = larry.AddComponent<MenuTriggerDetection>();
        ui.BoughtChatText = new[] { TranslationManager.TranslationType.READY };
        ui.NotBoughtChatText = new[] { TranslationManager.TranslationType.SUSPECT };
        ui.gameObject.SetActive(false);
        root.SetActive(true);
        return ui;
    }

    // The HQ mission window: chapter screen, mission cards, gadget screen.
    static HqWindow Window(ObjectiveController oc)
    {
        var w = new HqWindow();
        w.Root = Root("MissionWindow");
        w.Root.AddComponent<RectTransform>();
        var t = w.Root.transform;
        w.Root.AddComponent<UIAlphaAtlasFixup>();
        w.Bosses = BossChapters(t);

        var setup = w.Setup = Child(t, "Setup").AddComponent<MissionSetupScreens>();
        setup.NavButtons = new[] { Add<RectTransform>(setup.transform, "Nav") };
        setup.RedBorder = Add<RectTransform>(setup.transform, "RedBorder");
        setup.RedBorder.sizeDelta = new Vector2(800, 1200);
        setup.MainBackground = Child(setup.transform, "MainBackground");
        setup.MainScreenGroup = Add<CanvasGroup>(setup.transform, "Main");
        setup.BottomPanelGroup = Add<CanvasGroup>(setup.transform, "Bottom");
        setup.TopPanel = Add<CanvasGroup>(setup.transform, "Top");
        setup.Bars = Add<CanvasGroup>(setup.transform, "Bars");
        setup.WhiteFlash = Add<Image>(setup.transform, "Flash").gameObject.AddComponent<WhiteFlashAnimation>();

        // Chapter screen: button k stands for chapter k+1, locked until boss k is beaten.
        var ch = w.Chapter = Child(setup.transform, "Chapters").AddComponent<ChapterSelectScreen>();
        var ct = ch.transform;
        ch.ScreenSetup = setup;
        ch.Buttons = new[] { FadingButton(ct, "School"), FadingButton(ct, "Factory"), FadingButton(ct, "Chanax") };
        ch.MoveInObjects = Enumerable.Range(0, 4).Select(i => FadingButton(ct, "MoveIn" + i)).ToArray();
        ch.ButtonComp = new[] { Add<Button>(ch.Buttons[1]), Add<Button>(ch.Buttons[2]), Add<Button>(ch.Buttons[0]) };
        foreach (var b in ch.ButtonComp) b.gameObject.AddComponent<Image>();
        ch.LockedImages = new[] { Child(ct, "Lock0"), Child(ct, "Lock1") };
        foreach (var l in ch.LockedImages) l.SetActive(false);
        ch.ChapterText = new[] { Add<Text>(ct, "Chapter1"), Add<Text>(ct, "Chapter2") };
        ch.LockedText = new[] { Add<Text>(ct, "Locked1"), Add<Text>(ct, "Locked2") };
        ch.InstructionText = new[] { TranslationManager.TranslationType.FIND_INTEL, TranslationManager.TranslationType.FIND_INTEL };
        ch.ChapterNames = new[] { TranslationManager.TranslationType.LEVEL, TranslationManager.TranslationType.LEVEL, TranslationManager.TranslationType.LEVEL };
        ch.StartTimes = new[] { 0f, 0.1f, 0.2f };
        ch.LockedBackingImages = new[] { new Sprite(), new Sprite(), new Sprite() };
        ch.UnlockedBackingImages = new[] { new Sprite(), new Sprite(), new Sprite() };
        ch.PortraitImages = new[] { new Sprite(), new Sprite(), new Sprite() };
        ch.BossChapters = w.Bosses;
        ch.CostValues = new[] { Add<Text>(ct, "Cost0"), Add<Text>(ct, "Cost1"), Add<Text>(ct, "Cost2") };
        ch.SelectedChapterIcon = Label(ct, "SelectedChapter");
        ch.SelectChapterText = Add<Text>(ct, "SelectChapter");
        ch.SelectMissionText = Add<Text>(ct, "SelectMission");
        ch.SelectMissionBacking = Child(ct, "SelectMissionBacking");
        ch.ProgressImage = Add<Image>(ct, "Progress");
        ch.ProgressBar = Add<Slider>(ct, "ProgressBar");
        ch.TalkToLarryButton = Child(ct, "TalkToLarry");
        ch.UnlockTitle = Add<Text>(ct, "UnlockTitle");
        setup.ChapterScreen = ch;

        // Mission cards: card i is difficulty i.
        var ms = w.Missions = Child(setup.transform, "Missions").AddComponent<MissionSelectSetUp>();
        ms.gameObject.SetActive(false);
        ms.ScreenSetup = setup;
        ms.PreviousScreen = ch;
        ms.MoveInObjects = new RectTransform[0];
        ms.TopButton = Child(ms.transform, "Top");
        var missionButtons = Add<RectTransform>(ms.transform, "MissionButtons");
        ms.MissionSelectButtons = new MissionSelect[3];
        for (int i = 0; i < 3; i++)
        {
            var card = Add<MissionSelect>(ms.transform, "Card" + i);
            card.gameObject.AddComponent<CanvasGroup>();
            card.MainText = Add<Text>(card.transform, "Main");
            card.CoinValue = Add<Text>(card.transform, "Coins");
            card.NumberToCollect = Add<Text>(card.transform, "Count");
            card.Icon = Add<Image>(card.transform, "Icon");
            card.Clock = Child(card.transform, "Clock");
            card.Difficulty = (ObjectiveController.Difficulty)i;
            card.MissionButtons = missionButtons;
            ms.MissionSelectButtons[i] = card;
        }
        ms.Buttons = ms.MissionSelectButtons.Select(c => (RectTransform)c.transform).ToArray();
        ms.NumberToCollect = Label(ms.transform, "BannerCount");
        ms.ObjectiveIcon = Add<Image>(Add<RectTransform>(ms.transform, "BannerIcon"), "Icon");
        ch.NextScreen = ms;

        // Gadget screen.
        var ps = w.Power = Child(setup.transform, "Power").AddComponent<PowerSelectScreen>();
        ps.gameObject.SetActive(false);
        ps.ScreenSetup = setup;
        ps.PreviousScreen = ms;
        ps.MoveInObjects = new RectTransform[0];
        ps.Shines = new RectTransform[0];
        ps.Buttons = new[] { FadingButton(ps.transform, "Go") };
        ps.Gadgets = oc.AllGadgets;
        ps.Icons = new GadgetUIIcon[2];
        for (int i = 0; i < 2; i++)
        {
            var icon = Add<GadgetUIIcon>(ps.transform, "GadgetIcon" + i);
            icon.gameObject.AddComponent<Button>();
            icon.Level = Add<Text>(icon.transform, "Level");
            icon.Icon = Add<Image>(icon.transform, "Icon");
            Add<Image>(icon.transform, "LockImage").gameObject.SetActive(false);
            ps.Icons[i] = icon;
        }
        ps.Health = Label(ps.transform, "Health");
        ps.TP = Label(ps.transform, "TP");
        ps.Defense = Label(ps.transform, "Defense");
        ps.Attack = Label(ps.transform, "Attack");
        ms.NextScreen = ps;
        ms.TopButton = Child(ms.transform, "TopButton");
        ps.TopButton = Child(ps.transform, "TopButton");
        ch.TopButton = Child(ch.transform, "TopButton");
        setup.OtherScreens = new MissionScreensBasic[] { ms, ps };
        return w;
    }
}
