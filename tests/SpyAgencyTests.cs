/*
 * Drives the spy agency through its player-facing flows and checks the text, saved values and spy
 * state each one leaves behind. Build assembles one agency from the scene helpers brought in by
 * the static ShopTests import. It wires every screen to the others and to both spies, so each test
 * starts from the same roster. Tests call Open to activate the window and Send to run the select,
 * mission-pick and start steps in that order. They then move a spy's TimeStartMission into the
 * past so the next engine step finds the mission finished. Progress is read back through
 * PlayerPrefs keys such as TotalGold, FEARMission and the slot keys.
 */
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
    /// <summary>
    /// Bundles every object Build creates, so a test can reach any screen, the mission or either
    /// spy without searching the scene; only Build fills these fields.
    /// </summary>
    internal class Agency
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

    // The agency with two slots (slot 1 locked, 100 gold), one mission (an hour, 150 gold, 150 XP,
    // always succeeds), the agent "FEAR" equipped in slot 0 and the recruit "SHOCK" free; on the
    // given canvas, or on a scene of its own.
    internal static Agency Build(GameObject canvas = null)
    {
        var a = new Agency();
        canvas = canvas ?? Scene();
        var hud = Hud(canvas);
        a.Hq = HqWindow(canvas, hud);
        var w = a.Window = Make<SpyAgency>(canvas, null, false);
        // The agency window reaches the HQ purchase window through HqUpgradeScreen; the comic test
        // buys the agency through it.
        w.HqUpgradeScreen = a.Hq;
        w.ComputerAnimation = Make<ComputerAnim>(w.gameObject);
        // The comic test reads back this same key, SpyAgencyLevel, after the purchase and expects
        // 0.
        w.ComputerAnimation.prefName = "SpyAgencyLevel";
        w.spyPopup = Add<SpyAgencyHqPopUp>(w.gameObject);
        w.spyPopup.UiWindows = new GameObject[0];

        var s = a.Select = w.SpySelectScreen = Make<SpySelect>(w.gameObject, "Panel", false);
        w.Panel = s.gameObject;
        s.SlotUnlocks = new int[1];
        s.SpyMissionTimer = Add<Text>(Go("TimerHolder", s.gameObject));
        s.SwapButton.AddComponent<Image>();
        s.SwapButton.AddComponent<Button>();
        // Slot 0 starts open and slot 1 locked; the purchase test unlocks slot 1 and expects its
        // new state saved under Slot1.
        s.CharacterSelectButtons = new[] { Slot(s, 0, Spy.EquippedState.NOT_EQUIPPED), Slot(s, 1, Spy.EquippedState.LOCKED) };
        s.EquippedCharacters = new[] { Go("Place0", Go("Slot0", s.gameObject)).GetComponent<RectTransform>(), Go("Place1", Go("Slot1", s.gameObject)).GetComponent<RectTransform>() };

        var m = a.Missions = s.MissionSelectScreen = Make<SpyAgencyMissionSelect>(s.gameObject);
        m.SpyDetailsScreen = s;
        a.Mission = Add<SpyMission>(m.gameObject);
        a.Mission.Difficulty = 1;
        // 3600 seconds shows as 01:00:00 on the quest details and becomes a notification delay of
        // 3600000 milliseconds; OddsOfSuccess of 1 makes the roll succeed unless a test lowers it.
        a.Mission.SecondsToComplete = 3600;
        // One 150 feeds both rewards: from level 1 at 0/100, 150 XP gives one level with 50 left
        // over, shown as 50/300.
        a.Mission.GoldReward = a.Mission.XPReward = 150;
        a.Mission.OddsOfSuccess = 1;
        m.PotentialMissions = new[] { a.Mission };
        // MissionNames and MissionPlaceNames hold one entry each, matching the single mission in
        // PotentialMissions.
        m.MissionNames = new[] { TranslationManager.TranslationType.FIND_INTEL };
        m.MissionPlaceNames = new[] { TranslationManager.TranslationType.FOUND };
        m.HQButton = s.HqButton;

        // The result screen sits on the canvas rather than inside the agency window and starts
        // inactive; tests expect it to turn active when a mission ends.
        a.Result = Make<SpyMissionCompleteScreen>(canvas, null, false);
        a.Result.HUD = hud;
        var e = a.Equip = s.EquipScreen = Make<SpyEquipScreen>(s.gameObject);
        e.SpyCardPrefab = Make<SpyCard>(null, "CharacterCard");
        // The card becomes a prefab so the equip screen can fill its scroll view with copies,
        // which is where the purchase test looks for a SpyCard.
        Engine.MakePrefab(e.SpyCardPrefab.gameObject);
        e.HQButton = s.HqButton;

        // FEAR starts equipped in slot 0 and SHOCK unequipped with slot index 5; the purchase test
        // moves SHOCK to slot 1 and expects SHOCKSlotIndex to read 1.
        a.Agent = NewSpy(a, TranslationManager.TranslationType.FEAR, 0, Spy.EquippedState.EQUIPPED);
        a.Recruit = NewSpy(a, TranslationManager.TranslationType.SHOCK, 5, Spy.EquippedState.NOT_EQUIPPED);
        // One array is shared by the select screen, the pop-up and the equip screen, so all three
        // see the same two spies in the same order.
        s.PotentailSpys = w.spyPopup.PotentailSpys = e.AllSpys = new[] { a.Agent, a.Recruit };
        return a;
    }

    /// <summary>
    /// Every slot costs 100 gold; the purchase test shows that exactly 100 does not buy it while
    /// 150 does, leaving 50.
    /// </summary>
    static SpySlot Slot(SpySelect s, int index, Spy.EquippedState state)
    {
        var slot = Make<SpySlot>(s.gameObject, "Slot" + index);
        slot.SlotIndex = index;
        slot.Cost = 100;
        slot.EquippedState = state;
        slot.SpySelectPage = s;
        return slot;
    }

    /// <summary>
    /// The spy's object is switched on only at the end, after its name, slot, state, level and
    /// screen links are set.
    /// </summary>
    static Spy NewSpy(Agency a, TranslationManager.TranslationType name, int slot, Spy.EquippedState state)
    {
        // The object is named after the translation key, e.g. FEAR, the same text that begins
        // saved keys such as FEARMission and FEARStats.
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
        // A second of frames passes after activation, so the opening has played out before tests
        // read the slot and detail texts.
        Run(1f);
    }

    // Sends the selected spy on the mission shown on the first mission button.
    static void Send(Agency a)
    {
        // The order matters: SendOnMission leads to mission selection, the first button's click
        // picks the mission and fills the quest details, and StartMission starts it for the
        // selected spy.
        a.Select.SendOnMission();
        a.Missions.MissionButtons[0].onClick.Invoke();
        a.Select.StartMission();
    }

    [Fact]
    public void SpySentOnAMissionReturnsWithGoldAndXp()
    {
        var a = Build();
        // The SpyAgency key marks the agency as owned; the comic test leaves it unset so the HQ
        // purchase window opens instead.
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetInt("TotalGold", 1000);
        Open(a);
        Assert.Equal("Lvl 1", a.Select.SpyDetailsScreen.CurrentLevel.text);
        Assert.Equal("0/100", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Equal("Ready", a.Select.CharacterSelectButtons[0].TimeTillCompleteText.text);

        a.Select.SendOnMission();
        a.Missions.MissionButtons[0].onClick.Invoke();
        Assert.Equal("150", a.Missions.QuestDetailsScreen.CoinValueText.text);
        Assert.Equal("01:00:00", a.Missions.QuestDetailsScreen.DurationText.text);
        a.Select.StartMission();
        // One step after the start the timer already counts down, reading 00:59:.., and a
        // notification is scheduled for the hour in milliseconds.
        Engine.Step();
        Assert.StartsWith("00:59:", a.Select.SpyMissionTimer.text);
        Assert.Equal(3600000, AndroidNotifications.Scheduled[0].delay);

        // An hour later the spy is back.
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        // With the start an hour back, this step finds the full SecondsToComplete elapsed and
        // opens the result screen.
        Engine.Step();
        Assert.True(a.Result.gameObject.activeSelf);
        Assert.Equal("Mission complete", a.Result.SuccessText.text);
        Assert.Equal("+ 150", a.Result.GoldAmountText.text);
        Assert.Equal("+ 150", a.Result.XpAmountText.text);
        Assert.Equal("+ 1", a.Result.LevelUp.text);
        // Completion removes the saved mission stored under FEARMission.
        Assert.False(PlayerPrefs.HasKey("FEARMission"));

        a.Result.DismissScreen();
        // Rewards land on dismissal: 1000 + 150 gold gives 1150, and 0 + 150 XP passes the 100
        // needed for level 2, leaving 50 of the next 300.
        Assert.Equal(1150, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2, a.Agent.SpyStats.CurrentLevel);
        Assert.Equal(50, a.Agent.CurrentXp);
        Assert.Equal("50/300", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void FailedMissionPaysNothingAndAnExactThresholdLevelsUpToMax()
    {
        var a = Build();
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetString("FEARStats", "{\"Level\":9,\"Xp\":2850}");
        // LoadStats reads FEARStats into the spy: level 9 with 2850 XP, so 150 more reaches
        // exactly 3000.
        a.Agent.LoadStats();
        // Ten zero multipliers remove any bonus the spy's level would add, so the mission odds of
        // 0 set below make the roll fail.
        a.Agent.OddsMultiplier = new float[10];
        Open(a);

        // No odds from the mission nor from the spy's levels.
        a.Mission.OddsOfSuccess = 0;
        Send(a);
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.Equal("Mission failed", a.Result.SuccessText.text);
        Assert.Equal("0", a.Result.GoldAmountText.text);
        // On failure the gold reads 0 and the XP line is hidden; dismissing then leaves gold and
        // XP unchanged.
        Assert.False(a.Result.XpAmountText.gameObject.activeSelf);
        a.Result.DismissScreen();
        Assert.Equal(0, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(2850, a.Agent.CurrentXp);

        // 150 XP lands exactly on the 3000 needed: level 10, the highest, shown as MAX.
        a.Mission.OddsOfSuccess = 1;
        // Slot 0 is selected again before sending, so Send acts on FEAR.
        a.Select.SelectSpy(0);
        Send(a);
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.True(a.Result.XpAmountText.gameObject.activeSelf && a.Result.LevelUp.gameObject.activeSelf);
        Assert.Equal("+ 1", a.Result.LevelUp.text);
        a.Result.DismissScreen();
        // Reaching the threshold exactly counts as a level up, to MAXLEVEL; at the top the details
        // show Level 10 and Max in place of an XP fraction.
        Assert.Equal(Spy.MAXLEVEL, a.Agent.SpyStats.CurrentLevel);
        Assert.Equal("Level 10", a.Select.SpyDetailsScreen.CurrentLevel.text);
        Assert.Equal("Max", a.Select.SpyDetailsScreen.CurrentXp.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheRollCountsTheSpysBonusShownInThePercentage()
    {
        var a = Build();
        PlayerPrefs.SetInt("SpyAgency", 1);
        Open(a);
        a.Mission.OddsOfSuccess = 0;
        // With the mission's own odds at 0, only the spy's 0.99 bonus remains, shown as 99%; the
        // success shows the roll uses the same bonus the percentage displays.
        a.Agent.BaseOddsIncrease = 0.99f;
        Send(a);
        a.Agent.TimeStartMission = DateTime.UtcNow.AddHours(-1);
        Engine.Step();
        Assert.Equal("99%", a.Result.Percentage.text);
        Assert.Equal("Mission complete", a.Result.SuccessText.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void MissionUnderWayIsRestoredAfterARestart()
    {
        var a = Build();
        PlayerPrefs.SetInt("SpyAgency", 1);
        Open(a);
        Send(a);
        var saved = Boomlagoon.JSON.JSONObject.Parse(PlayerPrefs.GetString("FEARMission"));
        // The saved mission is JSON holding TimeStartMission as a file time; moving it 30 minutes
        // earlier leaves half of the hour to run after the restart.
        var start = DateTime.FromFileTimeUtc((long)saved.GetNumber("TimeStartMission"));
        saved.Add("TimeStartMission", start.AddMinutes(-30).ToFileTimeUtc());

        // The game starts again half an hour later: new objects read the saved mission back.
        a = Build();
        PlayerPrefs.SetInt("SpyAgency", 1);
        // The edited JSON is written back under FEARMission before the rebuilt spy reads it.
        PlayerPrefs.SetString("FEARMission", saved.ToString());
        // Switching the spy's object off and on again reruns its activation, so it picks up the
        // rewritten mission.
        a.Agent.gameObject.SetActive(false);
        a.Agent.gameObject.SetActive(true);
        Open(a);
        Assert.Same(a.Mission, a.Agent.CurrentMission);
        Assert.StartsWith("00:29:", a.Select.CharacterSelectButtons[0].TimeTillCompleteText.text);
        // The restored mission is the same object as in PotentialMissions, about 29 minutes
        // remain, and the send button stops taking clicks while the spy is away.
        Assert.False(a.Select.SendOnMissionButton.raycastTarget);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SlotIsBoughtAndARecruitEquippedIntoIt()
    {
        var a = Build();
        PlayerPrefs.SetInt("SpyAgency", 1);
        PlayerPrefs.SetInt("TotalGold", 100);
        Open(a);
        var slot = a.Select.CharacterSelectButtons[1];

        // Gold equal to the price is not enough.
        slot.UnlockSlot();
        // The refused purchase leaves both the gold and the slot's LOCKED state untouched.
        Assert.Equal(100, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(Spy.EquippedState.LOCKED, slot.EquippedState);

        PlayerPrefs.SetInt("TotalGold", 150);
        slot.UnlockSlot();
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        // The unlocked slot's state is saved as an int under Slot1.
        Assert.Equal((int)Spy.EquippedState.NOT_EQUIPPED, PlayerPrefs.GetInt("Slot1"));

        a.Equip.SetSlotIndex(1);
        // Points the equip screen at slot 1 and opens it; a step later its scroll view holds the
        // recruit's card.
        a.Equip.SelectSlot(false);
        Engine.Step();
        // Escape closes pop-up cards only: the equip screen keeps its cards.
        Input.SetKeyUp(KeyCode.Escape);
        Run(0.1f);
        var card = a.Equip.ScrollViewContent.GetComponentInChildren<SpyCard>();
        Assert.Equal("1", card.Level.text);
        // The tutorial stays paused while the equip cards are up; equipping clears the cards and
        // lifts the pause.
        Assert.True(TutorialManager.Singleton.TutorialPause);
        card.EquipSpy();
        Engine.Step();
        Assert.Equal(Spy.EquippedState.EQUIPPED, a.Recruit.CurrentEquippedState);
        Assert.Equal(1, PlayerPrefs.GetInt("SHOCKSlotIndex"));
        Assert.Null(a.Equip.ScrollViewContent.GetComponentInChildren<SpyCard>());
        Assert.False(TutorialManager.Singleton.TutorialPause);

        // SetUp refreshes the select screen, after which slot 1 reports SHOCK as its spy and the
        // card count reads 2/10.
        a.Select.SetUp();
        Assert.Same(a.Recruit, slot.GetCurrentSpy());
        Assert.Equal("2/10", a.Select.SpyCardAmount.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void FirstPurchaseOfTheAgencyPlaysItsComic()
    {
        var a = Build();
        var loadingCanvas = Go("LoadingCanvas", null, false);
        // The loading overlay is needed because the comic is reached through the loading screen,
        // whose LevelToLoad is checked below.
        SceneParts.LoadingOverlay(loadingCanvas);
        loadingCanvas.SetActive(true);
        PlayerPrefs.SetInt("TotalGold", 150);
        // Starting from the intro comic shows that the purchase itself replaces the prefab name.
        ComicController.PrefabName = "Comic1_Intro";

        Open(a);
        // With no SpyAgency key saved, opening the agency shows the HQ purchase window.
        Assert.True(a.Hq.gameObject.activeSelf);
        a.Hq.Upgrade();
        // The purchase takes 100 of the 150 gold, SpyAgencyLevel stays 0, and the agency comic is
        // queued for the ComicBook scene.
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, PlayerPrefs.GetInt("SpyAgencyLevel"));
        Assert.Equal("Comic7_SpyAgency", ComicController.PrefabName);
        Assert.Equal("ComicBook", Loading.Singleton.LevelToLoad);
        Assert.Empty(Errors);
    }
}
