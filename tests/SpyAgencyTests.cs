using System;
using System.Collections.Generic;
using Area730.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ShopTests;

// The spy agency: the window, the roster and slots, equipping, timed missions and their results.
public class SpyAgencyTests
{
    class Agency
    {
        public SpyAgency Window;
        public HqUpgrades Hq;
        public SpySelect Select;
        public SpyAgencyMissionSelect Missions;
        public SpyMission Mission;
        public SpyMissionCompleteScreen Result;
        public SpyEquipScreen Equip;
        public Spy Agent, Recruit;
    }

    static Text T(GameObject go) { return Add<Text>(go); }
    static Image I(GameObject go) { return Add<Image>(go); }

    // The agency with two slots (slot 1 locked, 100 gold), one mission (an hour, 150 gold, 150 XP,
    // always succeeds), the agent "FEAR" equipped in slot 0 and the recruit "SHOCK" free.
    static Agency Build(List<string> errors)
    {
        var a = new Agency();
        var canvas = Scene(errors);
        var hud = Hud(canvas);
        a.Hq = HqWindow(canvas, hud);
        var go = Go("SpyAgency", canvas, false);
        var w = a.Window = go.AddComponent<SpyAgency>();
        w.HqUpgradeScreen = a.Hq;
        w.MainGroup = go.AddComponent<CanvasGroup>();
        w.RedBorder = I(go).rectTransform;
        w.RedBorder.sizeDelta = new Vector2(800, 1200);
        w.BottomPanel = Add<CanvasGroup>(go);
        w.MainBorder = Add<CanvasGroup>(go);
        w.TopPanel = Add<CanvasGroup>(go);
        w.Bars = Add<CanvasGroup>(go);
        w.FalseBackground = I(go);
        w.WhiteFlash = I(go).gameObject.AddComponent<WhiteFlashAnimation>();
        w.ComputerAnimation = Add<ComputerAnim>(go);
        w.ComputerAnimation.AnimationController = w.ComputerAnimation.gameObject.AddComponent<Animator>();
        w.ComputerAnimation.prefName = "SpyAgencyLevel";
        w.spyPopup = Add<SpyAgencyHqPopUp>(go);
        w.spyPopup.UiWindows = new GameObject[0];

        var panel = w.Panel = Go("Panel", go, false);
        var s = a.Select = w.SpySelectScreen = panel.AddComponent<SpySelect>();
        var details = Go("Details", panel);
        s.SpyDetailsScreen = new SpySelect.SpyDetails
        {
            Screen = details, DescriptionText = T(details), CurrentLevel = T(details), CurrentXp = T(details), NameText = T(details),
            SuccessRatingText = T(details), NextLevelIncreaseText = T(details), Portrait = I(details), XPSlider = Add<Slider>(details)
        };
        s.GoldText = T(panel);
        s.SendOnMissionButton = I(panel);
        s.GreenButton = new Sprite();
        s.GreyButton = new Sprite();
        s.PurpleButton = new Sprite();
        s.SlotUnlocks = new int[1];
        s.SpyMissionTimer = T(Go("Timer", panel));
        s.SpyCardAmount = T(panel);
        s.HqButton = Go("HqButton", canvas);
        s.SwapButton = I(panel).gameObject;
        s.SwapButton.AddComponent<Button>();
        s.CharacterSelectButtons = new[] { Slot(s, 0, Spy.EquippedState.NOT_EQUIPPED), Slot(s, 1, Spy.EquippedState.LOCKED) };
        s.EquippedCharacters = new[] { I(Go("Place0", panel)).rectTransform, I(Go("Place1", panel)).rectTransform };

        var m = a.Missions = s.MissionSelectScreen = Go("MissionSelect", panel).AddComponent<SpyAgencyMissionSelect>();
        m.SpyDetailsScreen = s;
        var quest = Go("Quest", m.gameObject, false);
        m.QuestDetailsScreen = new SpyAgencyMissionSelect.QuestDetails
        {
            Screen = quest, CoinValueText = T(quest), XpText = T(quest), DurationText = T(quest), OddsOfSuccessCharacterText = T(quest),
            OddsOfSuccessMissionText = T(quest), TitleText = T(quest), SelectMapText = T(quest), SendOnMissionButton = Add<Button>(quest),
            Portrait = I(quest), Stars = new[] { Go("Star1", quest), Go("Star2", quest), Go("Star3", quest) }
        };
        a.Mission = Go("Mission0", m.gameObject).AddComponent<SpyMission>();
        a.Mission.Difficulty = 1;
        a.Mission.SecondsToComplete = 3600;
        a.Mission.GoldReward = a.Mission.XPReward = 150;
        a.Mission.OddsOfSuccess = 1;
        m.PotentialMissions = new[] { a.Mission };
        var button = Add<Button>(m.gameObject);
        I(button.gameObject);
        m.MissionButtons = new[] { button };
        m.MissionNames = new[] { TranslationManager.TranslationType.FIND_INTEL };
        m.MissionPlaceNames = new[] { TranslationManager.TranslationType.FOUND };
        m.HQButton = s.HqButton;
        m.BackButton = Go("Back", m.gameObject);

        var r = a.Result = Go("MissionComplete", canvas, false).AddComponent<SpyMissionCompleteScreen>();
        r.Portrait = I(r.gameObject);
        r.GoldAmountText = T(r.gameObject);
        r.XpAmountText = T(r.gameObject);
        r.TotalGold = T(r.gameObject);
        r.SuccessText = T(r.gameObject);
        r.MissionTitle = T(r.gameObject);
        r.MissionTime = T(r.gameObject);
        r.Percentage = T(r.gameObject);
        r.HUD = hud;
        r.CurrentLevel = T(r.gameObject);
        r.CurrentXP = T(r.gameObject);
        r.LevelUp = T(r.gameObject);

        var e = a.Equip = s.EquipScreen = Go("Equip", panel).AddComponent<SpyEquipScreen>();
        var card = Go("CharacterCard").AddComponent<SpyCard>();
        card.SpyCardObject = Go("Card", card.gameObject);
        card.CloseButton = Go("Close", card.gameObject);
        card.Portrait = I(card.gameObject);
        card.Name = T(card.gameObject);
        card.Level = T(card.gameObject);
        card.CurrentSuccessRate = T(card.gameObject);
        card.NextLevelIncrease = T(card.gameObject);
        card.XP = T(card.gameObject);
        card.Description = T(card.gameObject);
        card.UnlockedInformation = Go("Unlocked", card.gameObject);
        e.SpyCardPrefab = card;
        Engine.MakePrefab(card.gameObject);
        e.ScrollViewContent = Go("Content", e.gameObject).GetComponent<RectTransform>();
        e.SpyEquipScreenObj = e.gameObject;
        e.CharacterSelectScreen = details;
        e.HQButton = s.HqButton;
        e.BackButton = Go("Back", e.gameObject);
        e.NoAgentsMessageTitle = T(e.gameObject);
        e.NoAgentsMessage = T(e.gameObject);

        a.Agent = NewSpy(a, TranslationManager.TranslationType.FEAR, 0, Spy.EquippedState.EQUIPPED);
        a.Recruit = NewSpy(a, TranslationManager.TranslationType.SHOCK, 5, Spy.EquippedState.NOT_EQUIPPED);
        s.PotentailSpys = w.spyPopup.PotentailSpys = e.AllSpys = new[] { a.Agent, a.Recruit };
        return a;
    }

    static SpySlot Slot(SpySelect s, int index, Spy.EquippedState state)
    {
        var slot = Add<SpySlot>(s.gameObject, "Slot" + index);
        slot.SlotIndex = index;
        slot.Cost = 100;
        slot.EquippedState = state;
        slot.SlotAvailable = Go("Available", slot.gameObject).GetComponent<RectTransform>();
        slot.SlotLocked = Go("Locked", slot.gameObject).GetComponent<RectTransform>();
        slot.SlotFull = Go("Full", slot.gameObject).GetComponent<RectTransform>();
        slot.ActiveBacking = I(slot.gameObject);
        slot.Portrait = I(slot.gameObject);
        slot.TimeTillCompleteText = T(slot.gameObject);
        slot.CostText = T(slot.gameObject);
        slot.SpySelectPage = s;
        return slot;
    }

    // A spy is a scene object of the HQ, made active once the screens it points at exist.
    static Spy NewSpy(Agency a, TranslationManager.TranslationType name, int slot, Spy.EquippedState state)
    {
        var spy = Go(name.ToString(), null, false).AddComponent<Spy>();
        spy.SpyName = name;
        spy.SlotIndex = slot;
        spy.CurrentEquippedState = state;
        spy.SpyStats.CurrentLevel = 1;
        spy.MissionSelect = a.Missions;
        spy.SpyMissionComplete = a.Result;
        spy.SpySelectScreen = a.Select;
        spy.gameObject.SetActive(true);
        return spy;
    }

    static void Open(Agency a)
    {
        a.Window.gameObject.SetActive(true);
        Run(1f);
    }

    // Sends the selected spy on the mission shown on the first mission button.
    static void Send(Agency a)
    {
        a.Select.SendOnMission();
        a.Missions.MissionButtons[0].onClick.Invoke();
        a.Select.StartMission();
    }

    [Fact]
    public void SpySentOnAMissionReturnsWithGoldAndXp()
    {
        var errors = new List<string>();
        var a = Build(errors);
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetInt("TotalGold", 1000);
        Open(a);
        Assert.False(a.Hq.gameObject.activeSelf);
        Assert.True(a.Select.gameObject.activeSelf);
        Assert.Equal("Lvl 1", a.Select.SpyDetailsScreen.CurrentLevel.text);
        Assert.Equal("0/100", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Equal("Ready", a.Select.CharacterSelectButtons[0].TimeTillCompleteText.text);

        a.Select.SendOnMission();
        a.Missions.MissionButtons[0].onClick.Invoke();
        Assert.Equal("150", a.Missions.QuestDetailsScreen.CoinValueText.text);
        Assert.Equal("01:00:00", a.Missions.QuestDetailsScreen.DurationText.text);
        a.Select.StartMission();
        Engine.Step();
        Assert.StartsWith("00:59:", a.Select.SpyMissionTimer.text);
        Assert.Equal(3600000, AndroidNotifications.Scheduled[0].delay);
        Assert.True(PlayerPrefs.HasKey("FEARMission"));

        // An hour later the spy is back.
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.True(a.Result.gameObject.activeSelf);
        Assert.Equal("Mission complete", a.Result.SuccessText.text);
        Assert.Equal("+ 150", a.Result.GoldAmountText.text);
        Assert.Equal("+ 150", a.Result.XpAmountText.text);
        Assert.Equal("+ 1", a.Result.LevelUp.text);
        Assert.False(PlayerPrefs.HasKey("FEARMission"));

        a.Result.DismissScreen();
        Assert.Equal(1150, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2, a.Agent.SpyStats.CurrentLevel);
        Assert.Equal(50, a.Agent.CurrentXp);
        Assert.Equal("50/300", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Equal("1150", a.Result.HUD.CoinsText.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void FailedMissionPaysNothingAndAnExactThresholdLevelsUpToMax()
    {
        var errors = new List<string>();
        var a = Build(errors);
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetString("FEARStats", "{\"Level\":9,\"Xp\":2850}");
        a.Agent.LoadStats();
        Open(a);

        a.Mission.OddsOfSuccess = 0;
        Send(a);
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.Equal("Mission failed", a.Result.SuccessText.text);
        Assert.Equal("0", a.Result.GoldAmountText.text);
        Assert.False(a.Result.XpAmountText.gameObject.activeSelf);
        a.Result.DismissScreen();
        Assert.Equal(0, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2850, a.Agent.CurrentXp);

        // 150 XP lands exactly on the 3000 needed: level 10, the highest, shown as MAX.
        a.Mission.OddsOfSuccess = 1;
        a.Select.SelectSpy(0);
        Send(a);
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.True(a.Result.XpAmountText.gameObject.activeSelf);
        Assert.Equal("+ 150", a.Result.XpAmountText.text);
        Assert.True(a.Result.LevelUp.gameObject.activeSelf);
        Assert.Equal("+ 1", a.Result.LevelUp.text);
        a.Result.DismissScreen();
        Assert.Equal(Spy.MAXLEVEL, a.Agent.SpyStats.CurrentLevel);
        Assert.Equal("Level 10", a.Select.SpyDetailsScreen.CurrentLevel.text);
        Assert.Equal("Max", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Equal(150, PlayerPrefs.GetInt("TotalGold"));
        Assert.Empty(errors);
    }

    [Fact]
    public void MissionUnderWayIsRestoredAfterARestart()
    {
        var errors = new List<string>();
        var a = Build(errors);
        PlayerPrefs.SetInt("SpyAgency", 1);
        Open(a);
        Send(a);
        var saved = Boomlagoon.JSON.JSONObject.Parse(PlayerPrefs.GetString("FEARMission"));
        var start = DateTime.FromFileTimeUtc((long)saved.GetNumber("TimeStartMission"));
        saved.Add("TimeStartMission", start.AddMinutes(-30).ToFileTimeUtc());

        // The game starts again half an hour later: new objects read the saved mission back.
        a = Build(errors);
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetInt("FEARState", (int)Spy.EquippedState.EQUIPPED);
        PlayerPrefs.SetString("FEARMission", saved.ToString());
        a.Mission.SaveMissionDetails();
        a.Agent.gameObject.SetActive(false);
        a.Agent.gameObject.SetActive(true);
        Open(a);
        Assert.Same(a.Mission, a.Agent.CurrentMission);
        Assert.StartsWith("00:29:", a.Select.CharacterSelectButtons[0].TimeTillCompleteText.text);
        Assert.False(a.Select.SendOnMissionButton.raycastTarget);
        Assert.False(a.Result.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void SlotIsBoughtAndARecruitEquippedIntoIt()
    {
        var errors = new List<string>();
        var a = Build(errors);
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetInt("TotalGold", 100);
        Open(a);
        var slot = a.Select.CharacterSelectButtons[1];

        // Gold equal to the price is not enough.
        slot.UnlockSlot();
        Assert.Equal(100, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(Spy.EquippedState.LOCKED, slot.EquippedState);

        PlayerPrefs.SetInt("TotalGold", 150);
        slot.UnlockSlot();
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal((int)Spy.EquippedState.NOT_EQUIPPED, PlayerPrefs.GetInt("Slot1"));

        a.Equip.SetSlotIndex(1);
        a.Equip.SelectSlot(false);
        Engine.Step();
        var card = a.Equip.ScrollViewContent.GetComponentInChildren<SpyCard>();
        Assert.Equal("1", card.Level.text);
        Assert.True(TutorialManager.Singleton.TutorialPause);
        card.EquipSpy();
        Engine.Step();
        Assert.Equal(Spy.EquippedState.EQUIPPED, a.Recruit.CurrentEquippedState);
        Assert.Equal(1, PlayerPrefs.GetInt("SHOCKSlotIndex"));
        Assert.Null(a.Equip.ScrollViewContent.GetComponentInChildren<SpyCard>());
        Assert.False(TutorialManager.Singleton.TutorialPause);

        a.Select.SetUp();
        Assert.Same(a.Recruit, slot.GetCurrentSpy());
        Assert.Equal("2/10", a.Select.SpyCardAmount.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void FirstPurchaseOfTheAgencyPlaysItsComic()
    {
        var errors = new List<string>();
        var a = Build(errors);
        var loadingCanvas = Go("LoadingCanvas", null, false);
        loadingCanvas.AddComponent<Canvas>();
        loadingCanvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
        var loading = Go("Loading", loadingCanvas).AddComponent<Loading>();
        loading.MainCanvas = loadingCanvas.GetComponent<Canvas>();
        loading.Group = loading.gameObject.AddComponent<CanvasGroup>();
        loading.MainScreen = I(loading.gameObject).rectTransform;
        loading.CenterDisc = I(loading.gameObject).rectTransform;
        T(loading.gameObject).gameObject.AddComponent<LabelTranslator>();
        loadingCanvas.SetActive(true);
        PlayerPrefs.SetInt("TotalGold", 150);
        ComicController.PrefabName = "Comic1_Intro";

        Open(a);
        Assert.True(a.Hq.gameObject.activeSelf);
        a.Hq.Upgrade();
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, PlayerPrefs.GetInt("SpyAgencyLevel"));
        Assert.Equal("Comic7_SpyAgency", ComicController.PrefabName);
        Assert.Equal("ComicBook", Loading.Singleton.LevelToLoad);
        Assert.True(Loading.Singleton.gameObject.activeSelf);
        Assert.Empty(errors);
    }
}
