/*
 * Drives the flow from the HQ mission window through a mission and back, against a stepped engine.
 * Each test first calls Boot to reset the engine, the static flags and the shared managers. It
 * then builds a scene with Controller, Window, BossWindow or MissionScene, advances frames with
 * Run or Loaded, and checks PlayerPrefs and UI state. The builders wire components by hand and let
 * Fill give every still-unset public UI field a child object, so the game code finds the
 * references an inspector would give it. Run and Loaded also fail the test as soon as an exception
 * has been logged into the shared errors list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MissionFlowTests
{
    // ---------- issue 14: choose a mission ----------

    [Fact]
    public void MissionChosenFromTheHqWindowIsLaunched()
    {
        // Boot must come first: it resets the engine and the static flags, which would otherwise
        // carry state over from the previous test.
        Boot();
        var oc = Controller();
        var w = Window(oc);
        w.Root.SetActive(true);
        // At 30 steps a second, 1.5 s is about 45 frames, enough for the chapter screen to fade
        // its first button fully in.
        Run(1.5f);
        Assert.True(HqController.WindowOpen);
        Assert.Equal(1f, w.Chapter.Buttons[0].GetComponent<CanvasGroup>().alpha);

        // Button 0 stands for the first chapter, as laid out in Window.
        w.Chapter.SetChapterIndex(0);
        w.Chapter.PressButton();
        Run(1.5f);
        Assert.True(w.Missions.gameObject.activeSelf);
        // Card i was given difficulty i in Window, so the coin values read easy, medium, hard.
        Assert.Equal(new[] { "100", "200", "300" }, w.Missions.MissionSelectButtons.Select(c => c.CoinValue.text));
        Assert.Equal(3, w.Missions.MissionSelectButtons.Select(c => c.ObjectiveIndex).Distinct().Count());

        // Card 2 carries Difficulty.HARD, from the cast (Difficulty)2 in Window.
        MissionSelect hard = w.Missions.MissionSelectButtons[2];
        hard.SelectDetailsPage();
        w.Missions.UpdateIcon(2);
        // Pick.NextScreen is card 2's MissionButtons, so pressing it shows that card's buttons and
        // hides the "Difficulties" parent holding the picker.
        w.Pick.OnPointerDown(null);
        Assert.True(hard.MissionButtons.gameObject.activeSelf);
        Assert.False(w.Pick.transform.parent.gameObject.activeSelf);
        Assert.Equal(w.Missions.MissionSelectButtons[2].NumberToCollect.text, w.Missions.NumberToCollect.text);
        // Selecting the card makes its objective current at mission level 1; the reward of 300
        // matches the card's coin text.
        hard.SelectMission();
        Assert.Same(oc.AllObjectives[hard.ObjectiveIndex], oc.CurrentObjective);
        Assert.Equal(1, oc.CurrentMissionLevel);
        Assert.Equal(ObjectiveController.Difficulty.HARD, oc.CurrentDifficulty);
        Assert.Equal(300, oc.CurrentObjective.GoldReward);

        // PressButton moves on to the screen's NextScreen, which Window set to the gadget screen.
        w.Missions.PressButton();
        Run(1.5f);
        Assert.True(w.Power.gameObject.activeSelf);
        // Gadget 1 was given CurrentLevel -1 in Controller, so its icon shows the lock and its
        // button is disabled.
        Assert.True(w.Power.Icons[1].transform.Find("LockImage").gameObject.activeSelf);
        Assert.False(w.Power.Icons[1].GetComponent<Button>().enabled);
        // "+10" is the MaxHealth of 10 that Controller gives each gadget.
        Assert.Equal("+10", w.Power.Health.text);

        w.Power.SelectGadget();
        Loaded("MainInGame");
        Assert.Equal(0, ObjectiveController.Singleton.GadgetIndex);
        // The same controller is still the singleton after the scene load, so the chosen mission
        // survives into MainInGame.
        Assert.Same(oc, ObjectiveController.Singleton);
    }

    [Fact]
    public void BossIntelBoughtThenTheDefeatPaysAndUnlocksTheNextChapter()
    {
        Boot();
        var oc = Controller();
        // 1000 gold covers boss 0's intel cost of 400 (400 × (0 + 1)), so the buy button is the
        // green one.
        PlayerPrefs.SetInt("TotalGold", 1000);
        var boss = BossWindow(BossChapters());
        boss.gameObject.SetActive(true);
        Run(1f);
        Assert.True(boss.Windows[0].activeSelf);
        Assert.Equal("400", boss.CanBuyIntelCost.text);
        Assert.Equal("GreenButton", boss.CanBuyIntelButton.sprite.name);

        boss.BuyIntel();
        // 1000 − 400 leaves 600.
        Assert.Equal(600, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("BrownUnlocked"));
        // Boss 0's state moves from 0 to 1 and is saved in the chapter JSON.
        Assert.Contains("\"School\":1", PlayerPrefs.GetString("BossChapterData"));
        Assert.True(boss.Windows[1].activeSelf);
        Assert.Equal("600", boss.Hq.CoinsText.text);
        // Matches the GoldReward of 300 that BossChapters gives every boss.
        Assert.Equal(300, oc.BossObjectives[0].BossGoldReward);

        boss.PlayBossLevel();
        Assert.Same(oc.BossObjectives[0], oc.CurrentObjective);
        Assert.Equal("Comic2_Boss", oc.BossObjectives[0].ComicName);
        Loaded("MainInGame");

        // The boss is beaten and its comic played; the HQ loads again and the window opens.
        ComicController.PrefabName = "Comic2_Boss";
        // The HQ is loaded again with a fresh player and a fresh set of chapters, so the result
        // must come from what was saved.
        Application.LoadLevel("GumballHQ");
        Engine.Step();
        Player().gameObject.SetActive(true);
        var chapters = BossChapters();
        boss = BossWindow(chapters);
        boss.gameObject.SetActive(true);
        Run(1f);
        // 600 left after the intel plus the boss reward of 300 gives 900; the two briefcases match
        // BluePrintReward 2.
        Assert.Equal(900, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2, PlayerPrefs.GetInt("GoldBriefcases"));
        // Boss 0 is beaten (2), boss 1 now waits for its intel (0) and boss 2 stays locked (-1).
        Assert.Equal(new[] { 2, 0, -1 }, chapters.Select(c => c.State));
        Assert.Contains("\"RainbowFactory\":0", PlayerPrefs.GetString("BossChapterData"));
        // Once the boss comic has been handled, the comic name is back at the intro one that Boot
        // set.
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

        // The first Back leaves the mission cards for the chapter screen, and the window stays
        // open.
        w.Setup.BackButton();
        Run(1.5f);
        Assert.False(w.Missions.gameObject.activeSelf);
        Assert.Equal(1f, w.Chapter.Buttons[2].GetComponent<CanvasGroup>().alpha);
        Assert.True(HqController.WindowOpen);

        // A second Back, now on the chapter screen, closes the whole window.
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
        // 150 gold against the 400 intel cost: the text reads "150/400" and the bar is 150 / 400 =
        // 0.375.
        PlayerPrefs.SetInt("TotalGold", 150);
        w.Root.SetActive(true);
        Run(1f);
        Assert.False(w.Chapter.ButtonComp[0].interactable);
        Assert.Equal("????", w.Chapter.ChapterText[0].text);
        Assert.Equal("150/400", w.Chapter.CostValues[0].text);
        Assert.Equal(0.375f, w.Chapter.ProgressBar.value);
        Assert.False(w.Chapter.TalkToLarryButton.activeSelf);

        // Boss 0 beaten: its chapter opens, the next one still waits for its intel.
        w.Bosses[0].SetState(2);
        w.Bosses[1].SetState(0);
        // States set directly are only shown after LoadChapterData reads them again.
        w.Chapter.LoadChapterData();
        Assert.True(w.Chapter.ButtonComp[0].interactable);
        Assert.Equal("", w.Chapter.LockedText[0].text);
        Assert.False(w.Chapter.ButtonComp[1].interactable);
        Assert.Equal("????", w.Chapter.ChapterText[1].text);
        // Boss 1's intel costs 400 × 2 = 800.
        Assert.Equal("150/800", w.Chapter.CostValues[1].text);
    }

    [Fact]
    public void AChapterItsSavedBossUnlockedIsOpenOnAPlainHqVisit()
    {
        Boot();
        TutorialManager.Singleton.SetHQTutorialState(true, false);
        // Saved chapter data with state 2 for the first chapter, the state a beaten boss leaves.
        PlayerPrefs.SetString("BossChapterData", @"{""School"":2,""RainbowFactory"":0,""ChanaxInc"":-1,""SchoolCinematic"":false,""RainbowFactoryCinematic"":true,""ChanaxIncCinematic"":true}");
        var w = Window(Controller());
        // The HQ holds one set of chapters: Larry's boss window (hidden, no comic played) and the mission window share it.
        var hq = Root("HqController").AddComponent<HqController>();
        // BossWindow moves w.Bosses under the boss window's root, so both windows hold the same
        // BossChapter objects.
        hq.BossUI = BossWindow(w.Bosses);
        hq.gameObject.SetActive(true);
        // The HQ runs its startup first, so it reads the saved chapter data before the mission
        // window opens.
        Run(0.5f);

        w.Root.SetActive(true);
        Run(1f);
        Assert.True(w.Chapter.ButtonComp[0].interactable);
        Assert.Equal("", w.Chapter.LockedText[0].text);
    }

    [Fact]
    public void IntelIsNotSoldWithoutEnoughGold()
    {
        Boot();
        Controller();
        var boss = BossWindow(BossChapters());
        boss.gameObject.SetActive(true);
        Run(1f);
        // With no TotalGold key at all, buying must not write one.
        boss.BuyIntel();
        Assert.False(PlayerPrefs.HasKey("TotalGold"));

        // 399 is one short of the 400 cost.
        PlayerPrefs.SetInt("TotalGold", 399);
        boss.UpdateWindow();
        Assert.Equal("GreyButton", boss.CanBuyIntelButton.sprite.name);
        boss.BuyIntel();
        Assert.Equal(399, PlayerPrefs.GetInt("TotalGold"));
        // The refused buy leaves the chapter at state 0 and saves nothing.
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
        // Level 3 is a bonus level, and the objective is completed by a single item (MissionScene
        // defaults items to 1).
        var m = MissionScene(oc, 3);
        PlayerPrefs.SetInt("TotalGold", 1000);
        m.Loot.IncrementLootValue(30, LootCollected.LootType.COIN);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.GEM_HP);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.SPYCARD);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BLUEPRINT);

        // One briefcase reaches MinCollect 1, which ends the mission at once.
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Assert.True(m.Complete.gameObject.activeSelf);
        Assert.True(MissionCompleteUI.MissionCompleted);
        // 200 gold carried by MissionScene, plus 30 coins, plus the easy reward of 100, gives 330.
        Assert.Equal("330", m.Complete.Gold.text);
        Assert.Equal("+1", m.Complete.GemIncreaseText[3].text);
        // The tally takes about 150 frames to fade in.
        Run(5f);
        Assert.Equal(1f, m.Complete.MissionTallyCanvasGroup.alpha);

        m.Complete.ShowMissionBonusScreen();
        Run(3f);
        // The level-3 bonus of 50 on top of 330 gives 380.
        Assert.Equal(380, PlayerPrefs.GetInt("MissionGold"));
        Assert.Equal("380", m.Complete.CoinTotalText.text);

        m.Complete.ExitGame();
        Loaded("GumballHQ");
        // 1000 + 380 banked into the total on return.
        Assert.Equal(1380, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(380, PlayerPrefs.GetInt("MissionRunOverGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOver"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverGem3"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverSpycard"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionRunOverBlueprint"));
        // The destroyed controller compares false through UnityEngine.Object's bool operator.
        Assert.False(ObjectiveController.Singleton);
        Assert.False(PauseMenu.Paused);
        Assert.False(MissionCompleteUI.MissionCompleted);
    }

    [Theory]
    [InlineData(1, 300, "3")]
    [InlineData(3, 350, "6")]
    [InlineData(4, 300, "6")]
    [InlineData(6, 400, "9")]
    public void EveryThirdLevelPaysTheGrowingMissionBonus(int level, int missionGold, string nextBonusLevel)
    {
        Boot();
        var m = MissionScene(Controller(), level);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Run(5f);
        m.Complete.ShowMissionBonusScreen();
        Run(3f);
        Assert.Equal(missionGold, PlayerPrefs.GetInt("MissionGold"));
        Assert.Equal(nextBonusLevel, m.Complete.NumberOfNextMissionBonus.text);
    }

    [Fact]
    public void NextMissionCarriesTheRunOn()
    {
        Boot();
        var oc = Controller();
        var m = MissionScene(oc, 3);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.SPYCARD);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        Run(5f);
        m.Complete.ShowMissionBonusScreen();
        Run(3f);
        m.Complete.ShowMissionSelectScreen();
        Run(1f);
        Assert.Equal(1f, m.Complete.MissionSelectContentCanvas.alpha);
        Assert.True(PlayerPrefs.HasKey("PlayerHealth"));

        // A card made here stands for the next-mission card; LoadMainGame makes SelectMission load
        // MainInGame.
        var card = Add<MissionSelect>(m.Complete.transform);
        card.ObjectiveIndex = 1;
        card.Difficulty = ObjectiveController.Difficulty.MEDIUM;
        card.LoadMainGame = true;
        card.SelectMission();
        Loaded("MainInGame");
        // The run goes on: level 3 becomes 4 rather than starting again at 1.
        Assert.Equal(4, oc.CurrentMissionLevel);
        Assert.Same(oc.AllObjectives[1], oc.CurrentObjective);
        Assert.Equal(200, oc.CurrentObjective.GoldReward);
        // 300 carried plus the level-3 bonus of 50; the medium reward is counted separately.
        Assert.Equal(350, PlayerPrefs.GetInt("MissionGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("SpyCardMissionRunTotal"));
        Assert.False(PauseMenu.Paused);
    }

    [Fact]
    public void FailedMissionKeepsHalfTheCoinsAndRetryReloadsTheMission()
    {
        Boot();
        var oc = Controller();
        // MinCollect 2, so the single briefcase below does not finish the mission.
        var m = MissionScene(oc, 2, 2);
        PlayerPrefs.SetInt("TotalGold", 1000);
        m.Loot.IncrementLootValue(31, LootCollected.LootType.COIN);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
        m.Loot.IncrementLootValue(1, LootCollected.LootType.SPYCARD);
        var oneShots = AudioControl.Singleton.OneShotAudioSource.oneShots;
        // Only the sounds played from here on are counted.
        oneShots.Clear();

        m.GameOver.gameObject.SetActive(true);
        Assert.True(PauseMenu.Paused);
        // 200 carried + 31 coins = 231, and half of that, rounded down, is 115.
        Assert.Equal("-115", m.GameOver.HalfCoins.text);
        Assert.Equal(1115, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(115, PlayerPrefs.GetInt("MissionRunOverGold"));
        Assert.Equal("+1", m.GameOver.SpyCardIncrease.text);
        Run(2f);
        // Bars 7 (spy cards) and 8 (blueprints) play the special tally sound.
        Assert.Equal(2, oneShots.Count(c => c.name == "TallySpecial"));

        // Retry unpauses at once, then reloads the mission.
        m.GameOver.Retry();
        Assert.False(PauseMenu.Paused);
        Loaded("MainInGame");
        Assert.Same(oc, ObjectiveController.Singleton);
        // The retried mission starts its objective from nothing: its first item counts as one.
        Assert.Equal(1, oc.CurrentObjective.IncrementCompletion(1));
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    // ---------- scene building ----------

    static void Run(float seconds)
    {
        // Steps of 1/30 s: 1.5 s is about 45 frames.
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    static void Loaded(string level)
    {
        // The step count is capped at 300, so a load that never ends fails the level assert
        // instead of hanging the test.
        for (int i = 0; i < 300 && Loading.Singleton.gameObject.activeSelf; i++)
            Engine.Step();
        Assert.Equal(level, Application.loadedLevelName);
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        // The root starts inactive, so its components wake only after the builder has set their
        // fields and activated it.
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
        // Without a name, the child is named after the component type.
        var go = Child(parent, name ?? typeof(T).Name);
        go.AddComponent<RectTransform>();
        return go.AddComponent<T>();
    }

    static AudioClip Clip(string name) { return new AudioClip { name = name }; }

    // Sets the public UI fields still unset as the inspector would: a child object for each (texts,
    // images and buttons on their own backing image), four to an array, sprites named after the
    // field. Game-class fields are set by the caller first.
    static T Fill<T>(T target, Transform parent)
    {
        // Reflection over public instance fields; fields the caller has already set are kept as
        // they are.
        foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object v = f.GetValue(target);
            Type t = f.FieldType;
            // A null array becomes four elements named field name plus index.
            if (t.IsArray && v == null)
            {
                var a = Array.CreateInstance(t.GetElementType(), 4);
                for (int i = 0; i < 4; i++)
                    a.SetValue(Make(t.GetElementType(), parent, f.Name + i), i);
                f.SetValue(target, a);
            }
            else if (t.IsValueType && t.DeclaringType != null && !t.IsEnum)
                f.SetValue(target, Fill(v, parent));
            else if (v == null)
                f.SetValue(target, Make(t, parent, f.Name));
        }
        return target;
    }

    static object Make(Type t, Transform parent, string name)
    {
        if (t == typeof(Sprite)) return new Sprite { name = name };
        if (t == typeof(AudioClip)) return Clip(name);
        if (t == typeof(GameObject)) return Add<RectTransform>(parent, name).gameObject;
        // Transform fields get a CanvasGroup child, so screens can fade them.
        if (t == typeof(Transform) || t == typeof(RectTransform)) return Add<CanvasGroup>(parent, name).transform;
        if (t == typeof(CanvasGroup) || t == typeof(Slider)) return Add<RectTransform>(parent, name).gameObject.AddComponent(t);
        // Other types get no object: value types get their default and references stay null.
        if (t != typeof(Text) && t != typeof(Image) && t != typeof(Button)) return t.IsValueType ? Activator.CreateInstance(t) : null;
        // Text, Image and Button sit on a backing Image named with "Back"; a Button also gets its
        // own Image to draw.
        var go = Child(Add<Image>(parent, name + "Back").transform, name);
        go.AddComponent<RectTransform>();
        if (t == typeof(Button)) go.AddComponent<Image>();
        return go.AddComponent(t);
    }

    /// <summary>
    /// Exceptions logged during the test, checked by Run and Loaded.
    /// </summary>
    static readonly List<string> errors = new List<string>();

    // Managers, sound, the Loading overlay and the player, as the HQ scene holds them.
    static void Boot()
    {
        Engine.Reset();
        errors.Clear();
        // Only exceptions are recorded; warnings and errors logged otherwise do not fail a test.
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
        // Six music paths, one for each track the audio control can play.
        audio.MusicSoundNames = new[] { "Music/Menu", "Music/School", "Music/Factory", "Music/Chanax", "Music/Combat", "Music/Comics" };
        Fill(audio, audio.transform);

        var loadingCanvas = Root("LoadingCanvas");
        SceneParts.LoadingOverlay(loadingCanvas);

        // Everything is activated together, then one step runs its startup.
        foreach (var go in new[] { managers, audio.gameObject, loadingCanvas, Player().gameObject })
            go.SetActive(true);
        Engine.Step();
    }

    // The player, inactive, as a scene holds it; the character comes from Resources by name.
    static PlayerStateController Player()
    {
        var gumball = new GameObject("Gumball");
        gumball.AddComponent<Animator>();
        Fill(gumball.AddComponent<PlayerSound>(), gumball.transform);
        Child(gumball.transform, "Shadow").AddComponent<SpriteRenderer>();
        // The character object is registered under "Gumball" so the scene can load it from
        // Resources by name.
        Resources.Register("Gumball", gumball);

        var player = Root("Player");
        player.AddComponent<Animator>();
        player.AddComponent<CharacterAnimController>();
        var psc = player.AddComponent<PlayerStateController>();
        psc.Stats = new CharacterStateController.CharacterStats[1];
        // InvokeMission stays off, so the player does not start a mission on its own.
        psc.InvokeMission = false;
        psc.DummyFadeImage = Child(player.transform, "DummyFade").AddComponent<SpriteRenderer>();
        psc.CharacterHP = Child(player.transform, "HP").AddComponent<HealthPoints>();
        return psc;
    }

    // The run's controller: three mission objectives, three boss objectives, two gadgets (the
    // first owned).
    static ObjectiveController Controller()
    {
        var go = Root("ObjectiveController");
        var oc = go.AddComponent<ObjectiveController>();
        oc.AllObjectives = new Objective[3];
        oc.BossObjectives = new BossObjective[3];
        oc.AllGadgets = new Gadget[2];
        for (int i = 0; i < 3; i++)
        {
            oc.AllObjectives[i] = Child(go.transform, "Objective" + i).AddComponent<CollectObjective>();
            // Every objective asks for 5 and has MinCollect 2; MissionScene overrides objective
            // 0's MinCollect.
            oc.AllObjectives[i].NumberToCollect = 5;
            oc.AllObjectives[i].MinCollect = 2;
            oc.BossObjectives[i] = Child(go.transform, "Boss" + i).AddComponent<BossObjective>();
        }
        // Prefabs share the objectives array.
        oc.Prefabs = oc.AllObjectives;
        for (int i = 0; i < 2; i++)
        {
            var g = oc.AllGadgets[i] = Child(go.transform, "Gadget" + i).AddComponent<Gadget>();
            // Gadget 0 starts at level 0 (owned), gadget 1 at -1 (locked).
            g.StatUpgradeValues.CurrentLevel = -i;
            g.StatUpgradeValues.MaxHealth = 10;
        }
        go.SetActive(true);
        return oc;
    }

    class Mission
    {
        public LootCollected Loot;
        public MissionCompleteUI Complete;
        public GameOverUI GameOver;
    }

    // The mission scene at the given level: the objective (items to collect) picked at easy,
    // 200 gold carried from the run, the player, turns, loot counters and the two end screens.
    static Mission MissionScene(ObjectiveController oc, int level, int items = 1)
    {
        // MinCollect is set before InIt, and InIt runs before the objective is made current.
        oc.AllObjectives[0].MinCollect = items;
        oc.AllObjectives[0].InIt();
        oc.SetCurrentObjective(0);
        oc.SetUpDifficulty(ObjectiveController.Difficulty.EASY);
        oc.CurrentMissionLevel = level;
        // Gold carried from the run, the starting point of every gold figure in the mission tests.
        PlayerPrefs.SetInt("MissionGold", 200);
        Application.LoadLevel("MainInGame");
        // One step starts the load before the scene objects are built.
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
        var c = m.Complete = Add<MissionCompleteUI>(canvas.transform);
        c.gameObject.SetActive(false);
        c.MissionCompleteWinText = Fill(Add<YourTurn>(c.transform), c.transform);
        // Bars 3-6 (gems) show their count on child 1.
        c.Bars = Enumerable.Range(0, 9).Select(i => Add<RectTransform>(c.transform)).ToArray();
        foreach (var bar in c.Bars) { Child(bar, "Icon"); Add<Text>(bar); }
        Fill(c, c.transform);

        var g = m.GameOver = Add<GameOverUI>(canvas.transform);
        g.gameObject.SetActive(false);
        g.LevelToLoad = "GumballHQ";
        // Nine pulse objects, one for each tally bar.
        g.PulseObjects = Enumerable.Range(0, 9).Select(i => Add<RectTransform>(g.transform)).ToArray();
        Fill(g, g.transform);

        m.Loot = Add<LootCollected>(canvas.transform);
        m.Loot.MissionComplete = c;

        foreach (var go in new[] { camera, turns, player.gameObject, canvas })
            go.SetActive(true);
        Engine.Step();
        // Set after the first step, once the player's startup has run.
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
        // Chapters passed in are reparented, so the same chapters can be shared with another
        // window.
        foreach (var c in chapters) c.transform.SetParent(t, false);
        var ui = Add<BossBattleUi>(t);
        ui.Chapters = chapters;
        ui.PowerUpSelect = Add<PowerSelectScreen>(t);
        ui.PowerUpSelect.gameObject.SetActive(false);
        ui.WhiteFlash = Add<Image>(t).gameObject.AddComponent<WhiteFlashAnimation>();
        ui.Hq = Fill(Add<HqHUD>(t), t);
        ui.ChatWindow = Fill(Add<NPCChatWindow>(t), t);
        ui.ChatWindow.gameObject.SetActive(false);
        ui.ChatWindow.NextButton = Add<ChatNextButton>(ui.ChatWindow.transform);
        ui.Larry = Root("Larry").AddComponent<MenuTriggerDetection>();
        // The window's own object is filled and hidden until it is opened.
        Fill(ui, ui.transform).gameObject.SetActive(false);
        root.SetActive(true);
        return ui;
    }

    // Chapter k+1 is bought with boss k's intel.
    static BossChapter[] BossChapters()
    {
        var bosses = new BossChapter[3];
        for (int i = 0; i < 3; i++)
        {
            var b = bosses[i] = Add<BossChapter>(null, "Boss" + i);
            b.gameObject.AddComponent<Button>();
            Fill(b, b.transform);
            // Intel costs 400, 800 and 1200.
            b.BossInfo.IntelCost = 400 * (i + 1);
            b.BossInfo.GoldReward = 300;
            b.BossInfo.BluePrintReward = 2;
            b.BossInfo.Difficulty = i;
            b.ObjectiveIndex = i;
            b.ComicName = "Comic" + (i + 2) + "_Boss";
            // Only the first chapter starts waiting for intel (0); the rest start locked (-1).
            b.State = i == 0 ? 0 : -1;
        }
        // Chapters form a chain: buying and beating boss 0 opens boss 1, and boss 1 opens boss 2.
        bosses[0].ChapterToUnlock = bosses[1];
        bosses[1].ChapterToUnlock = bosses[2];
        return bosses;
    }

    class HqWindow
    {
        public GameObject Root;
        public MissionSetupScreens Setup;
        public ChapterSelectScreen Chapter;
        public MissionSelectSetUp Missions;
        public PowerSelectScreen Power;
        public BossChapter[] Bosses;
        public DifficultySelect Pick;
    }

    // The HQ mission window: chapter screen (button k stands for chapter k+1), mission cards (card
    // i is difficulty i), gadget screen.
    static HqWindow Window(ObjectiveController oc)
    {
        var w = new HqWindow();
        w.Root = Root("MissionWindow");
        w.Root.AddComponent<RectTransform>();
        w.Root.AddComponent<UIAlphaAtlasFixup>();
        // The window gets its own set of chapters; a test that needs them shared passes w.Bosses
        // to BossWindow.
        w.Bosses = BossChapters();
        foreach (var b in w.Bosses) b.transform.SetParent(w.Root.transform, false);
        var setup = w.Setup = Add<MissionSetupScreens>(w.Root.transform);
        var st = setup.transform;
        setup.WhiteFlash = Add<Image>(st).gameObject.AddComponent<WhiteFlashAnimation>();
        var ch = w.Chapter = setup.ChapterScreen = Add<ChapterSelectScreen>(st);
        var ms = w.Missions = Add<MissionSelectSetUp>(st);
        var ps = w.Power = Add<PowerSelectScreen>(st);
        setup.OtherScreens = new MissionScreensBasic[] { ms, ps };
        ch.BossChapters = w.Bosses;
        ch.NextScreen = ms;
        ms.PreviousScreen = ch;
        ms.NextScreen = ps;
        ps.PreviousScreen = ms;
        ms.MissionSelectButtons = new MissionSelect[3];
        for (int i = 0; i < 3; i++)
        {
            var card = ms.MissionSelectButtons[i] = Add<MissionSelect>(ms.transform);
            card.Difficulty = (ObjectiveController.Difficulty)i;
            Fill(card, card.transform);
        }
        w.Pick = Add<DifficultySelect>(Child(ms.transform, "Difficulties").transform);
        // The picker's next screen is the hard card's buttons, hidden until it is pressed.
        w.Pick.NextScreen = ms.MissionSelectButtons[2].MissionButtons.gameObject;
        w.Pick.NextScreen.SetActive(false);
        ps.Gadgets = oc.AllGadgets;
        ps.Icons = new GadgetUIIcon[2];
        for (int i = 0; i < 2; i++)
        {
            ps.Icons[i] = Fill(Add<GadgetUIIcon>(ps.transform), ps.transform);
            ps.Icons[i].gameObject.AddComponent<Button>();
            // Each icon holds a hidden LockImage that the gadget screen shows for a locked gadget.
            Add<Image>(ps.Icons[i].transform, "LockImage").gameObject.SetActive(false);
        }
        foreach (var screen in new MissionScreensBasic[] { ch, ms, ps })
        {
            // ScreenSetup is set before Fill, so Fill does not replace it with a new object.
            screen.ScreenSetup = setup;
            Fill(screen, screen.transform);
        }
        Fill(setup, st);
        // The cards and the gadget screen start hidden, so opening the window shows the chapter
        // screen first.
        ms.gameObject.SetActive(false);
        ps.gameObject.SetActive(false);
        return w;
    }
}
