using System.Collections.Generic;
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
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (!active) go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    internal static T Add<T>(GameObject parent, string name = null) where T : Component
    {
        return Go(name ?? typeof(T).Name, parent).AddComponent<T>();
    }

    internal static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 30f)
            Engine.Step();
    }

    // Managers, sound, a main canvas with the atlas fixup; exceptions the engine logs go to errors.
    internal static GameObject Scene(List<string> errors)
    {
        Engine.Reset();
        Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception) errors.Add(m + s); };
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
        PlayerPrefs.SetInt("MaxHealth", 100);
        PlayerPrefs.SetInt("MaxTechPoints", 50);
        var canvas = Go("Canvas");
        canvas.tag = "MainCanvas";
        canvas.AddComponent<UIAlphaAtlasFixup>();
        var trophyPopUp = Go("TrophyUnlocked").AddComponent<TrophyPopUp>();
        trophyPopUp.Shine = Add<Image>(trophyPopUp.gameObject).rectTransform;
        trophyPopUp.MainTransform = trophyPopUp.Shine;
        trophyPopUp.MainGroup = trophyPopUp.gameObject.AddComponent<CanvasGroup>();
        trophyPopUp.Icon = Add<Image>(trophyPopUp.gameObject);
        trophyPopUp.Description = Add<Text>(trophyPopUp.gameObject);
        trophyPopUp.TrophyIcons = new Sprite[20];
        trophyPopUp.TranslatedDescs = new TranslationManager.TranslationType[20];
        Resources.Register("TrophyUnlocked", trophyPopUp);
        Engine.Step();
        return canvas;
    }

    internal static HqHUD Hud(GameObject canvas)
    {
        var hud = Add<HqHUD>(canvas);
        hud.HealthText = Add<Text>(hud.gameObject);
        hud.TPText = Add<Text>(hud.gameObject);
        hud.CoinsText = Add<Text>(hud.gameObject);
        hud.BriefcaseText = Add<Text>(hud.gameObject);
        return hud;
    }

    // The facility window: [0] the spy agency (buy 100, upgrade 200, completed), [2] the trophy room
    // (buy 300, completed).
    internal static HqUpgrades HqWindow(GameObject canvas, HqHUD hud)
    {
        var go = Go("HqUpgrades", canvas, false);
        var hq = go.AddComponent<HqUpgrades>();
        hq.HqInfo = new[]
        {
            Facility(go, "SpyAgency", 100, 200, 0),
            Facility(go, "Unused", 0),
            Facility(go, "TrophyRoom", 300, 0),
        };
        hq.UnlockScreens = new HqUpgrades.UnlockScreen[3];
        for (int i = 0; i < 3; i++)
        {
            var w = Go("Screen" + i, go);
            hq.UnlockScreens[i] = new HqUpgrades.UnlockScreen
            {
                Window = w, Title = Add<Text>(w), Decription = Add<Text>(w), Icon = Add<Image>(w), Cost = i < 2 ? Add<Text>(w) : null
            };
        }
        hq.Hud = hud;
        hq.GoldToUpdate = new[] { Add<Text>(go) };
        hq.MainBackground = Go("Background", go);
        hq.BottomPanel = Add<CanvasGroup>(go);
        hq.RedBorder = Add<CanvasGroup>(go);
        hq.RedBorder.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 1200);
        hq.Bars = Add<CanvasGroup>(go);
        hq.UnlockButton = Add<Image>(go);
        hq.UpgradeButton = Add<Image>(go);
        hq.GreenButton = new Sprite();
        hq.GreyButton = new Sprite();
        hq.WhiteFlash = Add<Image>(go).gameObject.AddComponent<WhiteFlashAnimation>();
        hq.TopTitle = Add<Text>(go);
        return hq;
    }

    static HqUpgrades.HqItemInfo Facility(GameObject go, string windowName, params int[] costs)
    {
        var upgrades = new HqUpgrades.UpgradeValues[costs.Length];
        for (int i = 0; i < costs.Length; i++)
            upgrades[i].GoldCost = costs[i];
        return new HqUpgrades.HqItemInfo { WindowName = windowName, Upgrades = upgrades, Shine = Add<Image>(go).rectTransform };
    }

    static TrophyUnlock TrophyDoor(HqUpgrades hq, out GameObject door)
    {
        new GameObject("Tile") { tag = "Walkable" };
        Go("Astar").AddComponent<AstarPath>().Scan();
        var go = Go("TrophyRoomEntrance");
        go.AddComponent<SpriteRenderer>();
        var trophy = go.AddComponent<TrophyUnlock>();
        trophy.HqUpgradeScreen = hq;
        trophy.AnimationController = go.AddComponent<Animator>();
        door = Go("Door");
        trophy.Doors = new[] { door };
        // The popup prefab is kept inactive: its own start-up belongs to the HQ tutorial, not here.
        var popUp = Go("TutorialPopUpHQ", null, false).AddComponent<HQExtrasTutorial>();
        popUp.PopUp.TextBox = Add<Text>(popUp.gameObject);
        popUp.PopUp.Title = Add<Text>(popUp.gameObject);
        popUp.PopUp.NextButton = Add<Button>(popUp.gameObject);
        popUp.UnlockTrophies = new TutorialManager.TutorialDetails[1];
        Resources.Register("TutorialPopUpHQ", popUp);
        Engine.Step();
        return trophy;
    }

    static bool DoorOpen(GameObject door)
    {
        return !door.activeSelf && AstarPath.active.GetNearest(door.transform.position).node.Walkable;
    }

    [Fact]
    public void BuyingTheTrophyRoomPaysGoldAndOpensTheDoorsWhenTheWindowCloses()
    {
        var errors = new List<string>();
        var canvas = Scene(errors);
        var hq = HqWindow(canvas, Hud(canvas));
        var trophy = TrophyDoor(hq, out GameObject door);
        PlayerPrefs.SetInt("TotalGold", 500);
        Assert.False(DoorOpen(door));

        trophy.OnPointerClick(null);
        Run(0.7f);
        Assert.True(hq.gameObject.activeSelf);
        Assert.True(hq.UnlockScreens[0].Window.activeSelf);
        Assert.Equal("300", hq.UnlockScreens[0].Cost.text);

        hq.Upgrade();
        Run(0.7f);
        Assert.Equal(200, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(1, PlayerPrefs.GetInt("TrophyRoom"));
        Assert.True(hq.UnlockScreens[2].Window.activeSelf);
        Assert.Equal("200", hq.Hud.CoinsText.text);

        hq.CloseWindow();
        Run(2.5f);
        Assert.False(hq.gameObject.activeSelf);
        Assert.Equal("Unlocked", PlayerPrefs.GetString("TrophiesUnlocked"));
        Assert.True(DoorOpen(door));
        Assert.Empty(errors);
    }

    [Fact]
    public void FacilityWindowChargesOnlyWhatIsPaidForAndEndsOnTheCompletedScreen()
    {
        var errors = new List<string>();
        var canvas = Scene(errors);
        var hq = HqWindow(canvas, Hud(canvas));
        var trophy = TrophyDoor(hq, out GameObject door);
        var agency = Go("SpyAgency", canvas, false).AddComponent<SpyAgency>();
        agency.HqUpgradeScreen = hq;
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
        agency.OpenUpgradeMenu();
        Run(0.7f);
        Assert.True(hq.UnlockScreens[1].Window.activeSelf);
        hq.CloseWindow();
        Run(2.5f);
        Assert.False(PlayerPrefs.HasKey("TrophiesUnlocked"));
        Assert.False(DoorOpen(door));

        // The last level opens only when asked, on the completed screen.
        PlayerPrefs.SetInt("SpyAgency", 2);
        hq.ActivateWindow(0);
        Assert.False(hq.gameObject.activeSelf);
        agency.OpenUpgradeMenu();
        Run(0.7f);
        Assert.True(hq.UnlockScreens[2].Window.activeSelf);
        Assert.Equal(250, PlayerPrefs.GetInt("TotalGold"));
        Assert.Empty(errors);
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
        var go = Go("UpgradeScreen", canvas, false);
        var shop = p.Shop = go.AddComponent<UpgradeScreen>();
        shop.CoinsText = Add<Text>(go);
        shop.GoldBriefcasesText = Add<Text>(go);
        shop.HPCoinText = Add<Text>(go);
        shop.TPCoinText = Add<Text>(go);
        shop.DefCoinText = Add<Text>(go);
        shop.AttCoinText = Add<Text>(go);
        shop.RedBorder = Add<Image>(go).rectTransform;
        shop.RedBorder.sizeDelta = new Vector2(800, 1200);
        shop.MainBackground = Go("Background", go);
        shop.BottomPanel = Add<CanvasGroup>(go);
        shop.MainBorder = Add<CanvasGroup>(go);
        shop.TopPanel = Add<CanvasGroup>(go);
        shop.Bars = Add<CanvasGroup>(go);
        shop.FalseBackground = Add<Image>(go);
        shop.WhiteFlash = Add<Image>(go).gameObject.AddComponent<WhiteFlashAnimation>();
        shop.Pages = new GameObject[0];

        var powers = p.Powers = shop.powerUpgrade = Go("PowerPanel", go, false).AddComponent<PowerUpgrades>();
        var gadgets = p.Gadgets = shop.spyGadgetUpgrade = Go("GadgetPanel", go, false).AddComponent<SpyGadgetUpgrade>();
        powers.Currenthud = hud;
        powers.PowerUpgradeScreen = shop;
        powers.SpyGadgetUpgrade = gadgets;
        powers.ShakePanel = Add<Image>(powers.gameObject).rectTransform;
        powers.GoldText = Add<Text>(powers.gameObject);
        powers.UpgradeArrowPower = gadgets.UpgradeArrowPower = Add<Image>(go);
        powers.UpgradeArrowSpyGadget = gadgets.UpgradeArrowSpyGadget = Add<Image>(go);
        powers.NonMaxContent = new[] { Go("NonMax", powers.gameObject) };
        powers.MaxContent = new[] { Go("Max", powers.gameObject) };
        powers.CurrentValue = new[] { Add<Text>(powers.gameObject) };
        powers.AdditionOnNextUpgradeValue = new[] { Add<Text>(powers.gameObject) };
        powers.GemCost = new[] { Add<Text>(powers.gameObject) };
        powers.GoldCost = new[] { Add<Text>(powers.gameObject) };
        powers.UpgradeButton = new[] { Add<Image>(powers.gameObject) };
        powers.AdditionImg = new[] { Go("Addition", powers.gameObject) };
        var hp = Add<PowerTab>(powers.gameObject, "HealthTab");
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
        hp.GemText = shop.HPCoinText;
        powers.Tabs = new[] { hp };

        var g = Go("Belt", null, false);
        p.Gadget = g.AddComponent<Gadget>();
        p.Gadget.StatUpgradeValues.CurrentLevel = -1;
        p.Gadget.Abilities = new[] { Ability(TranslationManager.TranslationType.SHOCK), Ability(TranslationManager.TranslationType.SLOW), Ability(TranslationManager.TranslationType.BLIND) };
        p.Gadget.SpecialAbilityPrefab = Ability(TranslationManager.TranslationType.BUCKLE_BLAST);
        g.SetActive(true);
        var objectives = Go("Objectives", null, false).AddComponent<ObjectiveController>();
        objectives.AllObjectives = new Objective[0];
        objectives.AllGadgets = new[] { p.Gadget };
        objectives.gameObject.SetActive(true);

        var gp = gadgets.gameObject;
        var details = new SpyGadgetUpgrade.GadgetDetails
        {
            Tab = Add<Image>(gp), Level = Add<Text>(gp), Lock = Add<Image>(gp), UpgradeArrow = Add<Image>(gp),
            AbilityTranslatedTitle = TranslationManager.TranslationType.BUCKLE_BLAST,
            UpgradeValues = new CharacterStateController.CharacterStats[6],
            CoinUnlockRequirement = new[] { 200, 100, 100, 100, 100, 100 },
            UnlockedAbility = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() },
            LockedAbility = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() },
        };
        for (int i = 0; i < 6; i++)
            details.UpgradeValues[i].MaxHealth = 5;
        gadgets.GadgetsDetails = new[] { details };
        gadgets.CurrentHud = hud;
        gadgets.PowerUpgrade = powers;
        gadgets.HpText = Add<Text>(gp);
        gadgets.TpText = Add<Text>(gp);
        gadgets.DefText = Add<Text>(gp);
        gadgets.AttText = Add<Text>(gp);
        gadgets.GoldBriefcases = Add<Text>(gp);
        gadgets.GoldText = Add<Text>(gp);
        gadgets.GoldBuyValueText = Add<Text>(gp);
        gadgets.UpgradeButton = Add<Image>(gp);
        gadgets.GadgetBoughtScreen = Go("Bought", gp);
        gadgets.GadgetUnlockedScreen = Go("Unlocked", gp);
        gadgets.MaxLevelWindow = Go("MaxLevel", gp);
        gadgets.UpgradeWindow = Go("Upgrade", gp);
        gadgets.Level3 = Go("Level3", gp);
        gadgets.Level6 = Go("Level6", gp);
        gadgets.NextLevelValues = new Text[4];
        gadgets.PlusSigns = new Image[4];
        gadgets.AbilityIcons = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            gadgets.NextLevelValues[i] = Add<Text>(gp);
            gadgets.PlusSigns[i] = Add<Image>(gp);
            gadgets.AbilityIcons[i] = Add<Image>(Add<Button>(gp).gameObject);
        }
        var info = gadgets.AbilityPopUp = Go("AbilityInfo", gp, false).AddComponent<AbilityInfoPopUp>();
        info.Info.Title = Add<Text>(info.gameObject);
        info.Info.Description = Add<Text>(info.gameObject);
        info.Info.Icon = Add<Image>(info.gameObject);
        info.Shine = Go("Shine", info.gameObject).transform;
        info.MainGroup = info.gameObject.AddComponent<CanvasGroup>();

        var buy = p.Buy = gadgets.BuyingScreen = Go("Buy", gp, false).AddComponent<SpyGadgetBuy>();
        buy.UpgradeController = gadgets;
        buy.Name = Add<Text>(buy.gameObject);
        buy.GoldRequirements = Add<Text>(buy.gameObject);
        buy.GadgetImage = Add<Image>(buy.gameObject);
        buy.Power1 = Add<Image>(buy.gameObject);
        buy.Power2 = Add<Image>(buy.gameObject);
        buy.Power3 = Add<Image>(buy.gameObject);
        buy.Power4 = Add<Image>(buy.gameObject);
        buy.Shine = Add<Image>(buy.gameObject).rectTransform;
        buy.BuyButton = Add<Image>(buy.gameObject);
        var unlocked = Go("NewGadget", buy.gameObject, false);
        buy.NewGadgetUnlockedScreenVariables = new SpyGadgetUpgrade.AbilityUnlockedScreenVariables
        {
            Screen = unlocked, AbilityImage = Add<Image>(unlocked), Shine = Add<Image>(unlocked).rectTransform,
            AbilityTitle = Add<Text>(unlocked), AbilityDescription = Add<Text>(unlocked),
            MainGroup = unlocked.AddComponent<CanvasGroup>(), StarLeft = Go("StarLeft", unlocked), StarRight = Go("StarRight", unlocked)
        };

        shop.SpyGadgetTab = Tab(go, gadgets.gameObject);
        shop.PowerTab = Tab(go, powers.gameObject);
        shop.SpyGadgetTab.UpgradeTabs = shop.PowerTab.UpgradeTabs = new[] { shop.SpyGadgetTab, shop.PowerTab };
        return p;
    }

    static Ability Ability(TranslationManager.TranslationType title)
    {
        var ability = Go(title.ToString(), null, false).AddComponent<Ability>();
        ability.AbilityTitle = title;
        return ability;
    }

    static UpgradeTab Tab(GameObject shop, GameObject panel)
    {
        var tab = Add<UpgradeTab>(shop);
        tab.gameObject.AddComponent<Button>();
        tab.Panel = panel;
        tab.Icon = tab.gameObject.AddComponent<Image>();
        tab.WhiteFlash = Add<Image>(tab.gameObject).gameObject.AddComponent<WhiteFlashAnimation>();
        return tab;
    }

    [Fact]
    public void PowerStatIsBoughtWithGemsAndGoldUpToMax()
    {
        var errors = new List<string>();
        var p = Shop(Scene(errors));
        PlayerPrefs.SetInt("Gem_Hp", 6);
        PlayerPrefs.SetInt("TotalGold", 100);

        // Only the power tab has something affordable (no briefcase for a gadget), so the shop opens on it.
        p.Shop.gameObject.SetActive(true);
        Run(1f);
        Assert.True(p.Powers.gameObject.activeSelf);
        Assert.Equal("6", p.Shop.HPCoinText.text);
        Assert.Equal("100", p.Powers.CurrentValue[0].text);
        Assert.Equal("3", p.Powers.GemCost[0].text);

        p.Powers.Upgrade(0);
        Assert.Equal(110, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(3, PlayerPrefs.GetInt("Gem_Hp"));
        Assert.Equal(50, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("3", p.Shop.HPCoinText.text);

        // The last stage: the stat shows MAX and the leftover gem is gone.
        p.Powers.Upgrade(0);
        Assert.Equal(130, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(10, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal(0, PlayerPrefs.GetInt("Gem_Hp"));
        Assert.Equal(1, PlayerPrefs.GetInt("Gem_HpMAX"));
        Assert.Equal("Max", p.Shop.HPCoinText.text);
        Assert.True(p.Powers.MaxContent[0].activeSelf);
        Assert.Equal("130/130", p.Powers.Currenthud.HealthText.text);

        p.Powers.Upgrade(0);
        Assert.Equal(130, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(10, PlayerPrefs.GetInt("TotalGold"));
        Assert.Empty(errors);
    }

    [Theory]
    [InlineData(2, 100)]
    [InlineData(3, 49)]
    public void PowerStatWithoutEnoughGemsOrGoldChangesNothing(int gems, int gold)
    {
        var errors = new List<string>();
        var p = Shop(Scene(errors));
        PlayerPrefs.SetInt("Gem_Hp", gems);
        PlayerPrefs.SetInt("TotalGold", gold);

        // Nothing is affordable anywhere, so the shop opens on the gadget tab; the player switches.
        p.Shop.gameObject.SetActive(true);
        Run(1f);
        Assert.True(p.Gadgets.gameObject.activeSelf);
        p.Shop.PowerTab.EnableUpgradeTab();
        Run(0.5f);
        Assert.True(p.Powers.gameObject.activeSelf);

        p.Powers.Upgrade(0);
        Assert.Equal(100, PlayerPrefs.GetInt("MaxHealth"));
        Assert.Equal(gems, PlayerPrefs.GetInt("Gem_Hp"));
        Assert.Equal(gold, PlayerPrefs.GetInt("TotalGold"));
        Assert.False(PlayerPrefs.HasKey("HealthLevel"));
        Assert.False(p.Powers.UpgradeArrowPower.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void GadgetIsBoughtUpgradedAndKeptForTheNextStart()
    {
        var errors = new List<string>();
        var p = Shop(Scene(errors));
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
        Assert.Equal("Lvl.1", p.Gadgets.GadgetsDetails[0].Level.text);
        Assert.Equal("5", p.Gadgets.HpText.text);
        Assert.Equal("100", p.Gadgets.GoldBuyValueText.text);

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
        Assert.Empty(errors);
    }

    [Fact]
    public void GadgetLastLevelShowsMaxAndNothingIsSpentWithoutABriefcase()
    {
        var errors = new List<string>();
        var canvas = Scene(errors);
        PlayerPrefs.SetInt("Gadget_Belt_CurrentLevel", 4);
        PlayerPrefs.SetInt("Gadget_Belt_MaxHealth", 25);
        PlayerPrefs.SetInt("TotalGold", 1000);
        PlayerPrefs.SetInt("GoldBriefcases", 0);
        var p = Shop(canvas);
        p.Shop.gameObject.SetActive(true);
        Run(1f);

        // No briefcase: nothing is spent.
        p.Gadgets.UpgradeGadget();
        Assert.Equal(4, p.Gadget.StatUpgradeValues.CurrentLevel);
        Assert.Equal(25, p.Gadget.StatUpgradeValues.MaxHealth);
        Assert.Equal(1000, PlayerPrefs.GetInt("TotalGold"));

        PlayerPrefs.SetInt("GoldBriefcases", 1);
        p.Gadgets.UpdateGadgetIndex(0);
        p.Gadgets.UpgradeGadget();
        Assert.Equal(5, p.Gadget.StatUpgradeValues.CurrentLevel);
        Assert.Equal(30, p.Gadget.StatUpgradeValues.MaxHealth);
        Assert.Equal(900, PlayerPrefs.GetInt("TotalGold"));
        Assert.Equal("Max", p.Gadgets.GadgetsDetails[0].Level.text);
        Assert.True(p.Gadgets.MaxLevelWindow.activeSelf);
        Assert.False(p.Gadgets.UpgradeWindow.activeSelf);
        Assert.Same(p.Gadgets.GadgetsDetails[0].UnlockedAbility[3], p.Gadgets.AbilityIcons[3].sprite);
        Assert.Empty(errors);
    }
}
