/*
 * Tests for the HQ facility window and Bobert's shop. Each test builds its own scene from code and
 * then drives the game's public methods. Frames are advanced with Run, and the test then asserts
 * on PlayerPrefs and UI state. Go, Fill, Part and Make stand in for the inspector by creating
 * child objects and components for empty public fields. Scene resets the engine, static window
 * flags and the shared Errors list, so it must be called first in every test. The helpers are
 * internal so that SpyAgencyTests can build the same scene.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// HQ upgrades: the facility window (HqUpgrades, through TrophyUnlock and SpyAgency), Bobert's power
// stats (UpgradeScreen, UpgradeTab, PowerUpgrades, PowerTab) and the gadgets (SpyGadgetBuy,
// SpyGadgetUpgrade, AbilityInfoPopUp, Gadget).
public class ShopTests
{
    // ---- the scene parts, shared with SpyAgencyTests ----

    internal static GameObject Go(string name, GameObject parent = null, bool active = true)
    {
        // RectTransform is added straight away, so every helper object, including those later used
        // as plain GameObjects or Transforms, has a UI transform.
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (!active) go.SetActive(false);
        // worldPositionStays is false, so the child keeps its local values under the parent
        // instead of being moved to keep its world position.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    internal static T Add<T>(GameObject parent, string name = null) where T : Component
    {
        return Go(name ?? typeof(T).Name, parent).AddComponent<T>();
    }

    // Sets the inspector fields of c left empty, as a scene would hold them: a child object for each
    // UI part, blank sprites, one entry for an array of them, and the same inside serialized structs.
    internal static T Fill<T>(T c, GameObject go)
    {
        // T may be a struct. Working on one boxed copy lets FieldInfo.SetValue change it, and the
        // unboxed copy returned at the end carries every change. Setting fields on c directly
        // would only change throwaway copies.
        object box = c;
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            object v = f.GetValue(box);
            // Only nested non-enum structs from the game's own assembly are filled recursively,
            // through the generic Fill built by reflection. Their value is always replaced with
            // the filled copy, even when not null.
            if (t.IsValueType && t.IsNested && !t.IsEnum && t.Assembly == typeof(Spy).Assembly)
                v = typeof(ShopTests).GetMethod("Fill", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(t).Invoke(null, new[] { v, go });
            else if (v == null && t.IsArray && Part(t.GetElementType(), go, f.Name) is object part)
            {
                // A null array field becomes a one-element array only when Part can make its
                // element type. Otherwise it stays null.
                var array = Array.CreateInstance(t.GetElementType(), 1);
                array.SetValue(part, 0);
                v = array;
            }
            else if (v == null)
                v = Part(t, go, f.Name);
            // Fields already set, and types Part does not handle (strings, numbers, game
            // components), are left as they were.
            if (v != null)
                f.SetValue(box, v);
        }
        return (T)box;
    }

    static object Part(Type t, GameObject go, string name)
    {
        // Each part is named after the field it fills, so a UI part can be found under the owner
        // by its field name.
        if (t == typeof(Sprite)) return new Sprite();
        if (t == typeof(GameObject)) return Go(name, go);
        if (t == typeof(RectTransform) || t == typeof(Transform)) return Go(name, go).transform;
        // WhiteFlashAnimation goes on an object that already carries an Image.
        if (t == typeof(WhiteFlashAnimation)) return Add<Image>(go, name).gameObject.AddComponent(t);
        // Only uGUI components, CanvasGroup and Animator are made. Any other component field gets
        // null and has to be wired by the test.
        if (typeof(Component).IsAssignableFrom(t) && (t.Namespace == "UnityEngine.UI" || t == typeof(CanvasGroup) || t == typeof(Animator)))
            return Go(name, go).AddComponent(t);
        return null;
    }

    internal static T Make<T>(GameObject parent, string name = null, bool active = true) where T : Component
    {
        // With active false, the component is added to an inactive object. Unity holds back its
        // Awake and OnEnable until activation, so the fields from Fill are in place when they run.
        var go = Go(name ?? typeof(T).Name, parent, active);
        return Fill(go.AddComponent<T>(), go);
    }

    internal static void Run(float seconds)
    {
        // About 30 engine steps per simulated second; for example, Run(0.7f) takes about 21 steps.
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    /// <summary>
    /// Filled by the log handler in Scene. Each test ends with Assert.Empty(Errors), so any
    /// exception logged during the test fails it.
    /// </summary>
    internal static readonly List<string> Errors = new List<string>();

    // Managers, sound, a main canvas with the atlas fixup; exceptions the engine logs go to Errors.
    internal static GameObject Scene()
    {
        Engine.Reset();
        Errors.Clear();
        Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) Errors.Add(m + s); };
        // These static flags outlive a single test, so they are cleared here to keep a window left
        // open elsewhere from blocking this one.
        HqController.WindowOpen = false;
        HqController.ChatWindowUnlockOpen = false;
        TrophyMenuInteraction.TrophyRewardShowing = false;
        var managers = Go("Managers");
        managers.AddComponent<TranslationManager>();
        managers.AddComponent<TutorialManager>();
        var audio = Go("Audio").AddComponent<AudioControl>();
        audio.AudioSourceOBJ = audio.gameObject.AddComponent<AudioSource>();
        audio.OneShotAudioSource = audio.gameObject.AddComponent<AudioSource>();
        audio.Button = audio.CoinSounds = audio.GadgetSelect = new[] { new AudioClip() };
        // The starting MaxHealth of 100 is what the power test adds to (110, then 130).
        PlayerPrefs.SetInt("MaxHealth", 100);
        PlayerPrefs.SetInt("MaxTechPoints", 50);
        var canvas = Go("Canvas");
        canvas.tag = "MainCanvas";
        canvas.AddComponent<UIAlphaAtlasFixup>();
        // The trophy popup gets 20 icon and description slots before it is registered under
        // "TrophyUnlocked", ready for the game to fetch when a trophy is awarded.
        var trophyPopUp = Make<TrophyPopUp>(null, "TrophyUnlocked");
        trophyPopUp.TrophyIcons = new Sprite[20];
        trophyPopUp.TranslatedDescs = new TranslationManager.TranslationType[20];
        Resources.Register("TrophyUnlocked", trophyPopUp);
        // One step lets the start-up code of the objects made above run before the test adds its
        // own parts.
        Engine.Step();
        return canvas;
    }

    internal static HqHUD Hud(GameObject canvas)
    {
        return Make<HqHUD>(canvas);
    }

    // The facility window: [0] the spy agency (buy 100, upgrade 200, completed), [2] the trophy room
    // (buy 300, completed).
    internal static HqUpgrades HqWindow(GameObject canvas, HqHUD hud)
    {
        // Made inactive so its start-up waits until a facility opens the window.
        var hq = Make<HqUpgrades>(canvas, null, false);
        var go = hq.gameObject;
        // HqInfo indexes line up with facilities, not with UnlockScreens. UnlockScreens[0] is the
        // buy screen showing the cost, [1] the upgrade screen and [2] the completed screen, as the
        // tests check.
        hq.HqInfo = new[] { Facility(go, "SpyAgency", 100, 200, 0), Facility(go, "Unused", 0), Facility(go, "TrophyRoom", 300, 0) };
        hq.UnlockScreens = new HqUpgrades.UnlockScreen[3];
        for (int i = 0; i < 3; i++)
            hq.UnlockScreens[i] = Fill(new HqUpgrades.UnlockScreen(), Go("Screen" + i, go));
        hq.Hud = hud;
        return hq;
    }

    static HqUpgrades.HqItemInfo Facility(GameObject go, string windowName, params int[] costs)
    {
        var info = Fill(new HqUpgrades.HqItemInfo { WindowName = windowName }, go);
        // UpgradeValues is a struct array, so GoldCost is written to each element in place. For
        // example, SpyAgency gets levels costing 100, 200 and 0.
        info.Upgrades = new HqUpgrades.UpgradeValues[costs.Length];
        for (int i = 0; i < costs.Length; i++)
            info.Upgrades[i].GoldCost = costs[i];
        return info;
    }

    static TrophyUnlock TrophyDoor(HqUpgrades hq, out GameObject door)
    {
        // A walkable tile and a scan give AstarPath a graph, so DoorOpen can ask for the node at
        // the door's position.
        new GameObject("Tile") { tag = "Walkable" };
        Go("Astar").AddComponent<AstarPath>().Scan();
        var trophy = Make<TrophyUnlock>(null, "TrophyRoomEntrance");
        trophy.gameObject.AddComponent<SpriteRenderer>();
        trophy.HqUpgradeScreen = hq;
        // The out parameter hands the door back to the test, which checks it with DoorOpen.
        trophy.Doors = new[] { door = Go("Door") };
        // The popup prefab is kept inactive: its own start-up belongs to the HQ tutorial, not here.
        var popUp = Make<HQExtrasTutorial>(null, "TutorialPopUpHQ", false);
        popUp.UnlockTrophies = new TutorialManager.TutorialDetails[1];
        Resources.Register("TutorialPopUpHQ", popUp);
        Engine.Step();
        return trophy;
    }

    static bool DoorOpen(GameObject door)
    {
        // A door counts as open only when it has been deactivated and the graph node at its spot
        // is walkable. Both must change when the trophy room is bought.
        return !door.activeSelf && AstarPath.active.GetNearest(door.transform.position).node.Walkable;
    }

    [Fact]
    public void BuyingTheTrophyRoomPaysGoldAndOpensTheDoorsWhenTheWindowCloses()
    {
        var canvas = Scene();
        var hq = HqWindow(canvas, Hud(canvas));
        var trophy = TrophyDoor(hq, out GameObject door);
        // 500 gold against the trophy room's 300 cost leaves the 200 asserted after Upgrade.
        PlayerPrefs.SetInt("TotalGold", 500);
        Assert.False(DoorOpen(door));

        trophy.OnPointerClick(null);
        Run(0.7f);
        Assert.True(hq.UnlockScreens[0].Window.activeSelf);
        Assert.Equal("300", hq.UnlockScreens[0].Cost.text);

        hq.Upgrade();
        Run(0.7f);
        Assert.Equal(200, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("TrophyRoom"));
        Assert.True(hq.UnlockScreens[2].Window.activeSelf);

        hq.CloseWindow();
        // The doors only open after the window has been closed and given time to finish, not at
        // purchase.
        Run(2.5f);
        Assert.False(hq.gameObject.activeSelf);
        Assert.Equal("Unlocked", PlayerPrefs.GetString("TrophiesUnlocked"));
        Assert.True(DoorOpen(door));
        Assert.Empty(Errors);
    }

    [Fact]
    public void FacilityWindowChargesOnlyWhatIsPaidForAndEndsOnTheCompletedScreen()
    {
        var canvas = Scene();
        var hq = HqWindow(canvas, Hud(canvas));
        var trophy = TrophyDoor(hq, out GameObject door);
        // The agency object is inactive, so only its OpenUpgradeMenu method is used, not its own
        // start-up.
        var agency = Go("SpyAgency", canvas, false).AddComponent<SpyAgency>();
        agency.HqUpgradeScreen = hq;
        // 250 gold is below the trophy room's 300 but covers the agency's 200 upgrade.
        PlayerPrefs.SetInt("TotalGold", 250);

        // Too little gold for the trophy room: nothing is spent and the window stays on the buy screen.
        trophy.OnPointerClick(null);
        Run(0.7f);
        hq.Upgrade();
        Assert.Equal(250, PlayerPrefs.GetInt("TotalGold"));
        Assert.False(PlayerPrefs.HasKey("TrophyRoom"));
        hq.CloseWindow();
        Run(0.5f);

        // The agency's upgrade screen closing afterwards must not open the unpaid trophy room.
        PlayerPrefs.SetInt("SpyAgency", 1);
        // With SpyAgency at 1, the window shows the upgrade screen ([1]) for the 200-gold level.
        // It is closed without buying, so the gold stays at 250.
        agency.OpenUpgradeMenu();
        Run(0.7f);
        Assert.True(hq.UnlockScreens[1].Window.activeSelf);
        hq.CloseWindow();
        Run(2.5f);
        Assert.False(PlayerPrefs.HasKey("TrophiesUnlocked"));
        Assert.False(DoorOpen(door));

        // The last level opens only when asked, on the completed screen.
        PlayerPrefs.SetInt("SpyAgency", 2);
        // ActivateWindow alone leaves the window inactive. The completed screen appears only
        // through OpenUpgradeMenu, and no gold is charged.
        hq.ActivateWindow(0);
        Assert.False(hq.gameObject.activeSelf);
        agency.OpenUpgradeMenu();
        Run(0.7f);
        Assert.True(hq.UnlockScreens[2].Window.activeSelf);
        Assert.Equal(250, PlayerPrefs.GetInt("TotalGold"));
        Assert.Empty(Errors);
    }

    // ---- Bobert's shop: power stats and gadgets ----

    class ShopParts
    {
        public UpgradeScreen Shop;
        public PowerUpgrades Powers;
        public SpyGadgetUpgrade Gadgets;
        public SpyGadgetBuy Buy;
        public Gadget Gadget;
    }

    // The shop with its two tabs. The power tab has one stat, MaxHealth, bought with "Gem_Hp" gems:
    // +10 for 3 gems and 50 gold, then +20 for 2 gems and 40 gold. The gadget tab has one gadget,
    // "Belt", bought for 200 gold, each level after for 100, each step +5 health; both take a briefcase.
    static ShopParts Shop(GameObject canvas)
    {
        var p = new ShopParts();
        var hud = Hud(canvas);
        var shop = p.Shop = Make<UpgradeScreen>(canvas, null, false);
        var go = shop.gameObject;

        // Both tabs are made inactive; UpgradeTab and the affordability check decide which one
        // becomes visible.
        var powers = p.Powers = shop.powerUpgrade = Make<PowerUpgrades>(go, null, false);
        var gadgets = p.Gadgets = shop.spyGadgetUpgrade = Make<SpyGadgetUpgrade>(go, null, false);
        powers.Currenthud = gadgets.CurrentHud = hud;
        powers.PowerUpgradeScreen = shop;
        powers.SpyGadgetUpgrade = gadgets;
        gadgets.PowerUpgrade = powers;
        // The gadget tab shares the power tab's arrow objects, so both panels drive the same
        // arrows.
        gadgets.UpgradeArrowPower = powers.UpgradeArrowPower;
        gadgets.UpgradeArrowSpyGadget = powers.UpgradeArrowSpyGadget;
        var pg = powers.gameObject;
        var hp = Add<PowerTab>(pg, "HealthTab");
        hp.UpgradeStages = new[]
        {
            new PowerTab.UpgradePower { Gold = 50, Gems = 3, UpgradeValue = 10 },
            new PowerTab.UpgradePower { Gold = 40, Gems = 2, UpgradeValue = 20 },
        };
        hp.PrefName = "MaxHealth";
        hp.GemTypePrefName = "Gem_Hp";
        hp.Title = "HealthLevel";
        hp.LevelMarkers = new[] { Go("Marker0", hp.gameObject), Go("Marker1", hp.gameObject) };
        foreach (var marker in hp.LevelMarkers)
            Go("Filled", marker);
        hp.Controller = powers;
        // The gem count is shown in the shop's HPCoinText, which the power test reads.
        hp.GemText = shop.HPCoinText;
        powers.Tabs = new[] { hp };

        // The gadget is created inactive so that CurrentLevel is set to -1 (not bought) before its
        // start-up reads saved values under the name Belt.
        p.Gadget = Go("Belt", null, false).AddComponent<Gadget>();
        p.Gadget.StatUpgradeValues.CurrentLevel = -1;
        p.Gadget.Abilities = new[] { Ability(TranslationManager.TranslationType.SHOCK), Ability(TranslationManager.TranslationType.SLOW), Ability(TranslationManager.TranslationType.BLIND) };
        p.Gadget.SpecialAbilityPrefab = Ability(TranslationManager.TranslationType.BUCKLE_BLAST);
        p.Gadget.gameObject.SetActive(true);
        // The objective controller likewise stays inactive until it holds the gadget list, with no
        // objectives.
        var objectives = Go("Objectives", null, false).AddComponent<ObjectiveController>();
        objectives.AllObjectives = new Objective[0];
        objectives.AllGadgets = new[] { p.Gadget };
        objectives.gameObject.SetActive(true);

        var gp = gadgets.gameObject;
        var details = Fill(new SpyGadgetUpgrade.GadgetDetails(), gp);
        // Six levels, each adding 5 health. CoinUnlockRequirement gives 200 for the purchase, then
        // 100 per level.
        details.UpgradeValues = new CharacterStateController.CharacterStats[6];
        for (int i = 0; i < 6; i++)
            details.UpgradeValues[i].MaxHealth = 5;
        details.CoinUnlockRequirement = new[] { 200, 100, 100, 100, 100, 100 };
        gadgets.NextLevelValues = new Text[4];
        gadgets.PlusSigns = new Image[4];
        gadgets.AbilityIcons = new Image[4];
        details.UnlockedAbility = new Sprite[4];
        details.LockedAbility = new Sprite[4];
        // Four ability slots, each with a locked and an unlocked sprite, a next-value label, a
        // plus sign and an icon on a button.
        for (int i = 0; i < 4; i++)
        {
            details.UnlockedAbility[i] = new Sprite();
            details.LockedAbility[i] = new Sprite();
            gadgets.NextLevelValues[i] = Add<Text>(gp);
            gadgets.PlusSigns[i] = Add<Image>(gp);
            gadgets.AbilityIcons[i] = Add<Image>(Add<Button>(gp).gameObject);
        }
        gadgets.GadgetsDetails = new[] { details };
        gadgets.AbilityPopUp = Make<AbilityInfoPopUp>(gp, null, false);
        p.Buy = gadgets.BuyingScreen = Make<SpyGadgetBuy>(gp, null, false);
        p.Buy.UpgradeController = gadgets;

        shop.SpyGadgetTab = Tab(go, gp);
        shop.PowerTab = Tab(go, pg);
        // Each tab gets the same list of both tabs, so enabling one tab can switch off the other.
        shop.SpyGadgetTab.UpgradeTabs = shop.PowerTab.UpgradeTabs = new[] { shop.SpyGadgetTab, shop.PowerTab };
        return p;
    }

    static Ability Ability(TranslationManager.TranslationType title)
    {
        // Inactive ability objects whose titles come from the translation keys, used as the
        // gadget's abilities and special ability.
        var ability = Go(title.ToString(), null, false).AddComponent<Ability>();
        ability.AbilityTitle = title;
        return ability;
    }

    static UpgradeTab Tab(GameObject shop, GameObject panel)
    {
        var tab = Make<UpgradeTab>(shop);
        tab.gameObject.AddComponent<Button>();
        tab.Panel = panel;
        // The tab's Image doubles as its Icon, whose sprite the test compares with Enabled.
        tab.Icon = tab.gameObject.AddComponent<Image>();
        return tab;
    }

    [Fact]
    public void TheEnableFirstTabShowsItsPanelAsTheShopOpens()
    {
        var p = Shop(Scene());
        // EnableFirst is set before activation so the power tab takes effect as the shop opens,
        // overriding the affordability choice.
        p.Shop.PowerTab.EnableFirst = true;
        p.Shop.gameObject.SetActive(true);
        Assert.Same(p.Shop.PowerTab.Enabled, p.Shop.PowerTab.Icon.sprite);
        Assert.True(p.Powers.gameObject.activeSelf);
        Assert.False(p.Gadgets.gameObject.activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void PowerStatIsBoughtWithGemsAndGoldUpToMax()
    {
        var p = Shop(Scene());
        // 2 gems is below the first stage's 3, and 100 gold covers both stages' gold.
        PlayerPrefs.SetInt("Gem_Hp", 2);
        PlayerPrefs.SetInt("TotalGold", 100);

        // Nothing is affordable, so the shop opens on the gadget tab; the player switches.
        p.Shop.gameObject.SetActive(true);
        Run(1f);
        Assert.True(p.Gadgets.gameObject.activeSelf);
        p.Shop.PowerTab.EnableUpgradeTab();
        Run(0.5f);
        Assert.Equal("2", p.Shop.HPCoinText.text);
        Assert.Equal("3", p.Powers.GemCost[0].text);

        // Too few gems, then too little gold: nothing changes.
        p.Powers.Upgrade(0);
        Assert.Equal(100, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(100, PlayerPrefs.GetInt("TotalGold"));
        PlayerPrefs.SetInt("Gem_Hp", 6);
        p.Powers.Upgrade(0);
        // Stage one: 6−3 leaves 3 gems, 100−50 leaves 50 gold, and health goes from 100 to 110.
        Assert.Equal(110, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(3, PlayerPrefs.GetInt("Gem_Hp"));
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("3", p.Shop.HPCoinText.text);
        // 39 gold is just below stage two's 40, so nothing is spent even though the gems suffice.
        PlayerPrefs.SetInt("TotalGold", 39);
        p.Powers.Upgrade(0);
        Assert.Equal(110, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(3, PlayerPrefs.GetInt("Gem_Hp"));

        // The last stage: the stat shows MAX and the leftover gem is gone.
        PlayerPrefs.SetInt("TotalGold", 49);
        // Stage two: 49−40 leaves 9 gold and health goes from 110 to 130. Of the 3 gems, 2 are
        // spent, and the remaining 1 is cleared because no stage is left.
        p.Powers.Upgrade(0);
        Assert.Equal(130, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(9, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, PlayerPrefs.GetInt("Gem_Hp"));
        Assert.Equal("Max", p.Shop.HPCoinText.text);
        Assert.True(p.Powers.MaxContent[0].activeSelf);
        Assert.Equal("130/130", p.Powers.Currenthud.HealthText.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void GadgetIsBoughtUpgradedAndKeptForTheNextStart()
    {
        var p = Shop(Scene());
        // 500 gold and two briefcases cover the purchase (200) and one upgrade (100), one
        // briefcase each.
        PlayerPrefs.SetInt("TotalGold", 500);
        PlayerPrefs.SetInt("GoldBriefcases", 2);

        p.Shop.gameObject.SetActive(true);
        Run(1f);
        Assert.True(p.Buy.gameObject.activeSelf);
        Assert.Equal("200", p.Buy.GoldRequirements.text);

        // The only gadget bought: gold and a briefcase spent, level 1, the gadget-master trophy.
        p.Buy.BuyGadget();
        Assert.Equal(300, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal(1, PlayerPrefs.GetInt("SPY_GADGET_MASTER"));
        Assert.True(p.Buy.NewGadgetUnlockedScreenVariables.Screen.activeSelf);
        p.Buy.CloseNewGadgetWindow();
        Run(0.6f);
        Assert.False(p.Buy.NewGadgetUnlockedScreenVariables.Screen.activeSelf);
        Assert.True(p.Gadgets.GadgetBoughtScreen.activeSelf);
        // The level shown is one above CurrentLevel. The purchase sets it to 0 and shows Lvl.1
        // with 5 health.
        Assert.Equal("Lvl.1", p.Gadgets.GadgetsDetails[0].Level.text);
        Assert.Equal("5", p.Gadgets.HpText.text);

        // The upgrade takes 100 gold and the last briefcase, raising health to 5+5=10.
        p.Gadgets.UpgradeGadget();
        Assert.Equal(200, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, PlayerPrefs.GetInt("GoldBriefcases"));
        Assert.Equal("Lvl.2", p.Gadgets.GadgetsDetails[0].Level.text);
        Assert.Equal("10", p.Gadgets.HpText.text);

        // Its first ability is unlocked and explained.
        Assert.Same(p.Gadgets.GadgetsDetails[0].UnlockedAbility[0], p.Gadgets.AbilityIcons[0].sprite);
        p.Gadgets.AbilityPopUp.OpenWindow(0);
        Assert.Equal("SHOCK", p.Gadgets.AbilityPopUp.Info.Title.text.ToUpperInvariant());

        // The next start: a new gadget object reads its level and stats back.
        var again = Go("Belt", null, false).AddComponent<Gadget>();
        again.StatUpgradeValues.CurrentLevel = -1;
        again.gameObject.SetActive(true);
        Assert.Equal(1, again.StatUpgradeValues.CurrentLevel);
        Assert.Equal(10, again.StatUpgradeValues.MaxHealth);
        Assert.Empty(Errors);
    }

    [Fact]
    public void GadgetLastLevelShowsMaxAndNothingIsSpentWithoutABriefcase()
    {
        var canvas = Scene();
        // The saved values are set before Shop so the Belt gadget loads level 4 with 25 health
        // when it activates.
        PlayerPrefs.SetInt("Gadget_Belt_CurrentLevel", 4);
        PlayerPrefs.SetInt("Gadget_Belt_MaxHealth", 25);
        PlayerPrefs.SetInt("TotalGold", 1000);
        PlayerPrefs.SetInt("GoldBriefcases", 0);
        var p = Shop(canvas);
        // The next level is index 5, so changing its gain to 7 lets the test tell the shown value
        // apart from the default 5.
        p.Gadgets.GadgetsDetails[0].UpgradeValues[5].MaxHealth = 7;
        p.Shop.gameObject.SetActive(true);
        Run(1f);
        // The gain shown for the next level is the one the upgrade applies.
        Assert.Equal("7", p.Gadgets.NextLevelValues[0].text);

        // No briefcase: nothing is spent.
        p.Gadgets.UpgradeGadget();
        Assert.Equal(4, p.Gadget.StatUpgradeValues.CurrentLevel);
        Assert.Equal(25, p.Gadget.StatUpgradeValues.MaxHealth);
        Assert.Equal(1000, PlayerPrefs.GetInt("TotalGold"));

        PlayerPrefs.SetInt("GoldBriefcases", 1);
        // UpdateGadgetIndex refreshes the selected gadget after the briefcase count changes,
        // before the upgrade is tried again.
        p.Gadgets.UpdateGadgetIndex(0);
        p.Gadgets.UpgradeGadget();
        // The final level: 25+7=32 health and 1000−100=900 gold. The panel swaps to the max-level
        // window, and the fourth ability icon shows as unlocked.
        Assert.Equal(5, p.Gadget.StatUpgradeValues.CurrentLevel);
        Assert.Equal(32, p.Gadget.StatUpgradeValues.MaxHealth);
        Assert.Equal(900, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("Max", p.Gadgets.GadgetsDetails[0].Level.text);
        Assert.True(p.Gadgets.MaxLevelWindow.activeSelf);
        Assert.False(p.Gadgets.UpgradeWindow.activeSelf);
        Assert.Same(p.Gadgets.GadgetsDetails[0].UnlockedAbility[3], p.Gadgets.AbilityIcons[3].sprite);
        Assert.Empty(Errors);
    }
}
