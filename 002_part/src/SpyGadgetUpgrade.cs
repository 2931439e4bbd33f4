/*
 * Drives the spy-gadget upgrade panel, which shows one selected gadget, lets the player spend gold
 * and a gold briefcase to raise its level, and marks which gadgets can currently be upgraded.
 * Per-gadget configuration in GadgetsDetails is read in parallel with
 * ObjectiveController.Singleton.AllGadgets by index, while the live level and stats come from the
 * gadget objects. UpdateScreen redraws everything for GadgetIndex and caches the selected level
 * and briefcase count in fields. UpgradeGadget relies on those cached values, so it must follow an
 * UpdateScreen for the same gadget. After an upgrade it calls UpdateScreen again. The gold and
 * briefcase balances live in PlayerPrefs under "TotalGold" and "GoldBriefcases".
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpyGadgetUpgrade : MonoBehaviour
{
    /// <summary>
    /// Scene references for an ability-unlocked popup, grouped in one struct; the Serializable
    /// attribute lets Unity show it and assign it in the Inspector.
    /// </summary>
    [Serializable]
    public struct AbilityUnlockedScreenVariables
	{
        public GameObject Screen;
        public Image AbilityImage;
        public RectTransform Shine;
        public Text AbilityTitle;
        public Text AbilityDescription;
        public CanvasGroup MainGroup;
        public GameObject StarLeft;
        public GameObject StarRight;
    }

    /// <summary>
    /// Configuration for one gadget; entry i of GadgetsDetails is always paired with
    /// ObjectiveController.Singleton.AllGadgets[i], so both arrays must list gadgets in the same
    /// order.
    /// </summary>
    [Serializable]
    public struct GadgetDetails
	{
        public Sprite GadgetImage;

        public Sprite TabEnabled;
        public Sprite TabDisabled;

        public Sprite HealthImage;
        public Sprite DefImage;

        public Image Tab;

        public Text Level;

        public TranslationManager.TranslationType AbilityTranslatedTitle;
        public TranslationManager.TranslationType AbilityTranslatedDescription;

        /// <summary>
        /// Entry [level] holds the gains of reaching that level: [0] on purchase, and entry
        /// [CurrentLevel + 1] is shown as the next-level gain and applied on upgrade.
        /// </summary>
        public CharacterStateController.CharacterStats[] UpgradeValues;

        /// <summary>
        /// Gold cost to reach each level, indexed by target level; the next cost is read at
        /// CurrentLevel + 1, so an unbought gadget (level -1) reads index 0, and once CurrentLevel
        /// + 1 reaches the length no cost is shown and no upgrade arrow appears.
        /// </summary>
        public int[] CoinUnlockRequirement;

        public bool[] StatTypes;

        /// <summary>
        /// Read in step with AbilityIcons: LockedAbility needs an entry for every icon, and
        /// UnlockedAbility is read at indexes 0 to 3.
        /// </summary>
        public Sprite[] UnlockedAbility;
        public Sprite[] LockedAbility;

        public Sprite LockUnselected;
        public Sprite LockSelected;
        public Image Lock;

        public Image UpgradeArrow;
    }
    

    public AbilityInfoPopUp AbilityPopUp;
    public HqHUD CurrentHud;
   
    public int GadgetIndex;

    public Text HpText, TpText, DefText, AttText;
    public Text GoldBriefcases;
    public Text GoldText;
    public Text GoldBuyValueText;

    public Image UpgradeButton;
    public Sprite GreenButton;
    public Sprite GreyButton;

    public GadgetDetails[] GadgetsDetails;
    public SpyGadgetBuy BuyingScreen;

    public GameObject GadgetBoughtScreen;
    public GameObject GadgetUnlockedScreen;

    public GameObject MaxLevelWindow;
    public GameObject UpgradeWindow;

    public GameObject Level3;
    public GameObject Level6;

    public bool ShowSecondAbility = false;

    /// <summary>
    /// Slots 0 to 3 hold the next-level gains for health, tech points, defense and attack; the
    /// plus-sign loops index NextLevelValues by the same j, so it needs at least PlusSigns.Length
    /// entries.
    /// </summary>
    public Text[] NextLevelValues;
    public Image[] PlusSigns;
    public Image[] AbilityIcons;
    
    /// <summary>
    /// Briefcase count cached by UpdateScreen from PlayerPrefs; UpgradeGadget decrements it and
    /// writes it back.
    /// </summary>
    private int numberOfGoldBriefcases = 0;
    
    private Gadget associatedGadget;

    /// <summary>
    /// Level of the selected gadget, set only when UpdateScreen finds that gadget bought;
    /// UpgradeGadget uses it to pick the cost and the stat gains.
    /// </summary>
    private int currentUpgradeLevel;

    public Image UpgradeArrowSpyGadget;
    public Image UpgradeArrowPower;
    
    public PowerUpgrades PowerUpgrade;
    
    /// <summary>
    /// Resting position of the bought-gadget panel, captured in OnEnable so every shake can start
    /// again from the same spot instead of wherever an earlier shake stopped.
    /// </summary>
    private Vector3 gadgetBoughtScreenOriginalPos;

    /// <summary>
    /// Fills each gadget tab's level label from that gadget's current level.
    /// </summary>
    private void Start()
    {
        int i = 0;
        foreach (GadgetDetails details in GadgetsDetails)
        {
            int currentUpgradeLevel = ObjectiveController.Singleton.AllGadgets[i].StatUpgradeValues.CurrentLevel;
            details.Level.text = LevelTextForDisplay(currentUpgradeLevel);
            i++;
        }
    }

    /// <summary>
    /// Each time the panel opens, it selects the first gadget and redraws without the ability-icon
    /// pulse.
    /// </summary>
    void OnEnable()
    {
        GadgetIndex = 0;
        gadgetBoughtScreenOriginalPos = GadgetBoughtScreen.GetComponent<RectTransform>().position;
        UpdateScreen(false);
    }

    /// <summary>
    /// Turns an internal level into a label: -1 (not bought) gives an empty string, levels at or
    /// above Gadget.MaxLevel give the translated MAX text, and other levels are shown one-based,
    /// e.g. 0 becomes the translated LVL text followed by ".1".
    /// </summary>
    public static string LevelTextForDisplay(int internalLevel)
    {
        if (internalLevel == -1)
            return string.Empty;

        if (internalLevel >= Gadget.MaxLevel)
            return TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);

        return TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.LVL) + "." + (internalLevel + 1);
    }
    
    /// <summary>
    /// First refreshes the labels, locks and arrows on every tab, then fills either the upgrade
    /// view or the buying screen for the selected gadget; pulseAbility lets an ability icon punch
    /// when the level has just reached its unlock level.
    /// </summary>
    public void UpdateScreen(bool pulseAbility = true)
    {
        int i = 0;
        int coinAmount = 0;
        bool upgradesAvailable = false;
        foreach (GadgetDetails details in GadgetsDetails)
        {
            int currentUpgradeLevel = ObjectiveController.Singleton.AllGadgets[i].StatUpgradeValues.CurrentLevel;
            details.Level.text = LevelTextForDisplay(currentUpgradeLevel);

            // The lock shows exactly when the label is empty, which LevelTextForDisplay returns
            // for an unbought gadget.
            if (details.Level.text == string.Empty)
                details.Lock.gameObject.SetActive(true);
            else
                details.Lock.gameObject.SetActive(false);

            var nextUpgradeCost = 0;
            // An arrow needs a next cost plus at least one briefcase and enough gold; e.g. at
            // level 2 with five costs, index 3 is checked against TotalGold, while at level 4
            // index 5 is out of range and the arrow is hidden.
            if (currentUpgradeLevel + 1 < details.CoinUnlockRequirement.Length)
            {
                nextUpgradeCost = details.CoinUnlockRequirement[currentUpgradeLevel + 1];

                int numGoldBriefCases = 0;
                if (PlayerPrefs.HasKey("GoldBriefcases"))
                {
                    numGoldBriefCases = PlayerPrefs.GetInt("GoldBriefcases");
                }

                if (numGoldBriefCases >= 1 && nextUpgradeCost <= PlayerPrefs.GetInt("TotalGold", 0))
                {
                    details.UpgradeArrow.gameObject.SetActive(true);
                    upgradesAvailable = true;
                }
                else
                    details.UpgradeArrow.gameObject.SetActive(false);
            }
            else
                details.UpgradeArrow.gameObject.SetActive(false);

            i++;
        }
        
        // The top-level spy-gadget arrow is lit if any single tab showed an arrow.
        if (upgradesAvailable)
            UpgradeArrowSpyGadget.gameObject.SetActive(true);
        else
            UpgradeArrowSpyGadget.gameObject.SetActive(false);
        
        // Kills any running shake and returns the panel to its saved position before shaking
        // again, so repeated redraws cannot push it away.
        UpgradeScreenShake.ScreenShake(GadgetBoughtScreen.GetComponent<RectTransform>(), gadgetBoughtScreenOriginalPos);
        
        associatedGadget = ObjectiveController.Singleton.AllGadgets[GadgetIndex];

        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();

        AbilityPopUp.SetCurrentGadget(associatedGadget);

        // Every tab and lock is first set to its unselected sprite, then the selected one is
        // switched on, so exactly one tab looks selected.
        for (int j = 0; j < GadgetsDetails.Length; j += 1)
            fixup.SetSprite(GadgetsDetails[j].Tab, GadgetsDetails[j].TabDisabled);

        fixup.SetSprite(GadgetsDetails[GadgetIndex].Tab, GadgetsDetails[GadgetIndex].TabEnabled);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.GADGET_SELECT);
        
        for (int j = 0; j < GadgetsDetails.Length; j += 1)
            fixup.SetSprite(GadgetsDetails[j].Lock, GadgetsDetails[j].LockUnselected);

        fixup.SetSprite(GadgetsDetails[GadgetIndex].Lock, GadgetsDetails[GadgetIndex].LockSelected);

        // A level of 0 or more means the gadget is owned, so it gets the upgrade view, otherwise
        // it gets the buying screen.
        if (associatedGadget.StatUpgradeValues.CurrentLevel >= 0)
        {
            BuyingScreen.gameObject.SetActive(false);
            GadgetBoughtScreen.SetActive(true);
            currentUpgradeLevel = associatedGadget.StatUpgradeValues.CurrentLevel;
            HpText.text = associatedGadget.StatUpgradeValues.MaxHealth.ToString();
            TpText.text = associatedGadget.StatUpgradeValues.MaxTechPoints.ToString();
            DefText.text = associatedGadget.StatUpgradeValues.Defense.ToString();
            AttText.text = associatedGadget.StatUpgradeValues.AttackDamage.ToString();
            
            // coinAmount stays 0 when there is no next level; the later button check then only
            // depends on the briefcase count.
            if (currentUpgradeLevel + 1 < GadgetsDetails[GadgetIndex].CoinUnlockRequirement.Length)
            {
                coinAmount = GadgetsDetails[GadgetIndex].CoinUnlockRequirement[currentUpgradeLevel + 1];
                GoldBuyValueText.text = coinAmount.ToString();
            }
            else
                GoldBuyValueText.text = string.Empty;
            

            // Reset here and reloaded from PlayerPrefs below, so a missing key counts as zero
            // briefcases.
            numberOfGoldBriefcases = 0;
            // All icons start locked, and the level checks below unlock them step by step: icons 0
            // and 1 for any owned level, icon 2 from Gadget.ThirdAbilityLevel, and icon 3 at
            // Gadget.MaxLevel.
            for (int j = 0; j < AbilityIcons.Length; j += 1)
            {
                //Show locked ability
                fixup.SetSprite(AbilityIcons[j], GadgetsDetails[GadgetIndex].LockedAbility[j]);
                AbilityIcons[j].GetComponentInParent<Button>().enabled = true;
                Level3.SetActive(true);
                Level6.SetActive(true);
            }

            if (currentUpgradeLevel >= 0)
            {
                fixup.SetSprite(AbilityIcons[0], GadgetsDetails[GadgetIndex].UnlockedAbility[0]);
                fixup.SetSprite(AbilityIcons[1], GadgetsDetails[GadgetIndex].UnlockedAbility[1]);
                AbilityIcons[0].GetComponentInParent<Button>().enabled = true;
                AbilityIcons[1].GetComponentInParent<Button>().enabled = true;
                // A pulse plays only when the level equals the unlock level exactly. DOKill and
                // the scale reset stop an earlier punch from leaving the icon at the wrong size.
                if (currentUpgradeLevel == 0 && pulseAbility)
                {
                    AbilityIcons[0].rectTransform.DOKill();
                    AbilityIcons[0].rectTransform.localScale = Vector3.one;
                    AbilityIcons[1].rectTransform.DOKill();
                    AbilityIcons[1].rectTransform.localScale = Vector3.one;
                    AbilityIcons[0].rectTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 1f, 1);
                    AbilityIcons[1].rectTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 1f, 1);
                }

                if (currentUpgradeLevel >= Gadget.ThirdAbilityLevel)
                {
                    Level3.SetActive(false);
                    fixup.SetSprite(AbilityIcons[2], GadgetsDetails[GadgetIndex].UnlockedAbility[2]);
                    AbilityIcons[2].GetComponentInParent<Button>().enabled = true;
                    if (currentUpgradeLevel == Gadget.ThirdAbilityLevel && pulseAbility)
                    {
                        AbilityIcons[2].rectTransform.DOKill();
                        AbilityIcons[2].rectTransform.localScale = Vector3.one;
                        AbilityIcons[2].rectTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 1f, 1);
                    }

                    if (currentUpgradeLevel >= Gadget.MaxLevel)
                    {
                        Level6.SetActive(false);
                        fixup.SetSprite(AbilityIcons[3], GadgetsDetails[GadgetIndex].UnlockedAbility[3]);
                        AbilityIcons[3].GetComponentInParent<Button>().enabled = true;

                        if (currentUpgradeLevel == Gadget.MaxLevel && pulseAbility)
                        {
                            AbilityIcons[3].rectTransform.DOKill();
                            AbilityIcons[3].rectTransform.localScale = Vector3.one;
                            AbilityIcons[3].rectTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 1f, 1);
                        }
                    }
                }
            }

            // Shows the gains of UpgradeValues[level + 1]; e.g. with four entries, level 2 shows
            // entry 3, and level 3 has nothing further, so every field and plus sign is cleared.
            if (currentUpgradeLevel < GadgetsDetails[GadgetIndex].UpgradeValues.Length - 1)
            {
                NextLevelValues[0].text = GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel + 1].MaxHealth.ToString();
                NextLevelValues[1].text = GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel + 1].MaxTechPoints.ToString();
                NextLevelValues[2].text = GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel + 1].Defense.ToString();
                NextLevelValues[3].text = GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel + 1].AttackDamage.ToString();

                for (int j = 0; j < PlusSigns.Length; j++)
                {
                    // A gain of zero is shown as blank with no plus sign rather than "+0".
                    if (NextLevelValues[j].text == "0")
                    {
                        NextLevelValues[j].text = string.Empty;
                        PlusSigns[j].gameObject.SetActive(false);
                    }
                    else
                    {
                        PlusSigns[j].gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                for (int j = 0; j < PlusSigns.Length; j++)
                {
                    NextLevelValues[j].text = string.Empty;
                    PlusSigns[j].gameObject.SetActive(false);
                }
            }



            if (PlayerPrefs.HasKey("GoldBriefcases"))
                numberOfGoldBriefcases = PlayerPrefs.GetInt("GoldBriefcases");

            // Only a level exactly equal to Gadget.MaxLevel swaps in the max-level window and
            // hides this gadget's arrow.
            if (currentUpgradeLevel == Gadget.MaxLevel)
            {
                MaxLevelWindow.SetActive(true);
                UpgradeWindow.SetActive(false);
                GadgetsDetails[GadgetIndex].UpgradeArrow.gameObject.SetActive(false);
            }
            else
            {
                MaxLevelWindow.SetActive(false);
                UpgradeWindow.SetActive(true);

                // Green button and arrow when a briefcase is held and TotalGold covers the cost
                // shown; otherwise grey.
                if (numberOfGoldBriefcases >= 1 && coinAmount <= PlayerPrefs.GetInt("TotalGold", 0))
                {
                    fixup.SetSprite(UpgradeButton, GreenButton);
                    GadgetsDetails[GadgetIndex].UpgradeArrow.gameObject.SetActive(true);
                }
                else
                {
                    fixup.SetSprite(UpgradeButton, GreyButton);
                    GadgetsDetails[GadgetIndex].UpgradeArrow.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // The buying screen receives this gadget's configuration and index to draw the
            // purchase offer.
            BuyingScreen.gameObject.SetActive(true);
            BuyingScreen.UpdateScreen(GadgetsDetails[GadgetIndex], GadgetIndex);
            GadgetBoughtScreen.SetActive(false);
        }

        // The power-upgrade arrow is refreshed here too, so both top-level arrows stay current
        // after any change.
        if (PowerUpgrade.AnyUpgradesAvailable())
            UpgradeArrowPower.gameObject.SetActive(true);
        else
            UpgradeArrowPower.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reports whether any gadget can be raised one level right now, which needs at least one
    /// briefcase, gold at least the next cost, and a next entry in both CoinUnlockRequirement and
    /// UpgradeValues. Reads PlayerPrefs directly, so it works without a prior UpdateScreen.
    /// </summary>
    public bool AnyUpgradesAvailable()
    {
        int numberOfGoldBriefcases = PlayerPrefs.GetInt("GoldBriefcases", 0);
        int totalGold = PlayerPrefs.GetInt("TotalGold", 0);

        for (int i = 0; i < GadgetsDetails.Length; i++)
        {
            if (ObjectiveController.Singleton != null && ObjectiveController.Singleton.AllGadgets != null)
            {
                int currentUpgradeLevel = ObjectiveController.Singleton.AllGadgets[i].StatUpgradeValues.CurrentLevel;

                // Both bounds are checked, e.g. level 3 passes only if CoinUnlockRequirement and
                // UpgradeValues each have at least five entries.
                if (currentUpgradeLevel < GadgetsDetails[i].CoinUnlockRequirement.Length - 1 && currentUpgradeLevel < GadgetsDetails[i].UpgradeValues.Length - 1)
                {
                    int coinAmount = GadgetsDetails[i].CoinUnlockRequirement[currentUpgradeLevel + 1];

                    if (totalGold >= coinAmount && numberOfGoldBriefcases > 0)
                        return true;
                }
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// Buys one level for the selected gadget using the level and briefcase count cached by the
    /// last UpdateScreen. Gold is saved only if the briefcase, next-level and balance checks all
    /// pass; otherwise nothing is written.
    /// </summary>
    public void UpgradeGadget()
    { 
        int totalGold = 0;
        if (PlayerPrefs.HasKey("TotalGold"))
            totalGold = PlayerPrefs.GetInt("TotalGold");

        // The subtraction is tentative: e.g. 500 gold and a cost of 300 leave 200, which is saved
        // below, while a cost of 600 leaves -100 and the upgrade is refused.
        totalGold -= GadgetsDetails[GadgetIndex].CoinUnlockRequirement[currentUpgradeLevel + 1];

        if (numberOfGoldBriefcases > 0 && GadgetsDetails[GadgetIndex].UpgradeValues.Length - 1 > currentUpgradeLevel)
        {
            if (totalGold >= 0)
            {
                PlayerPrefs.SetInt("TotalGold", totalGold);

                // Incremented first, so the gains applied are those stored at the new level's
                // index.
                currentUpgradeLevel++;
                Ability unlockedAbility =
                    associatedGadget.IncreaseStats(
                        GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel].MaxHealth,
                        GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel].MaxTechPoints,
                        GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel].Defense,
                        GadgetsDetails[GadgetIndex].UpgradeValues[currentUpgradeLevel].AttackDamage, 1);

                // Spends one briefcase and saves the new count at once, next to the gold saved
                // above.
                numberOfGoldBriefcases--;
                PlayerPrefs.SetInt("GoldBriefcases", numberOfGoldBriefcases);
                DoPunch(GadgetsDetails[GadgetIndex].Level.GetComponent<RectTransform>());

                HpText.text = associatedGadget.StatUpgradeValues.MaxHealth.ToString();
                TpText.text = associatedGadget.StatUpgradeValues.MaxTechPoints.ToString();
                DefText.text = associatedGadget.StatUpgradeValues.Defense.ToString();
                AttText.text = associatedGadget.StatUpgradeValues.AttackDamage.ToString();
                GoldBriefcases.text = numberOfGoldBriefcases.ToString();
                GoldText.text = totalGold.ToString();

                // The HUD is told to re-read its values so it shows the new gold and briefcase
                // totals.
                CurrentHud.UpdateHudValues();

                DoPunch(HpText.transform.parent.GetComponent<RectTransform>());
                DoPunch(TpText.transform.parent.GetComponent<RectTransform>());
                DoPunch(DefText.transform.parent.GetComponent<RectTransform>());
                DoPunch(AttText.transform.parent.GetComponent<RectTransform>());

                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);
                // Reaching Gadget.ThirdAbilityLevel or Gadget.MaxLevel unlocks an ability, so
                // those steps get the major-upgrade sound.
                if (currentUpgradeLevel == Gadget.ThirdAbilityLevel || currentUpgradeLevel == Gadget.MaxLevel)
                {
                    AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MAJOR_UPGRADE);
                }
                else
                {
                    AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MINOR_UPGRADE);
                }
                
                // Greys the button immediately when no further upgrade can follow from this state.
                if (currentUpgradeLevel == Gadget.MaxLevel || numberOfGoldBriefcases < 1)
                {
                    GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(UpgradeButton, GreyButton);
                    GadgetsDetails[GadgetIndex].UpgradeArrow.gameObject.SetActive(false);
                }

                // Redraws with pulses on, so an ability unlocked by this upgrade punches.
                UpdateScreen(true);
            }
        }
    }

    /// <summary>
    /// Kills running tweens and resets the scale before the punch, so fast repeated calls never
    /// leave the element grown; the punch scales up by 0.2 over 0.5 seconds with a single
    /// vibration.
    /// </summary>
    public void DoPunch(RectTransform rt)
    {
        rt.DOKill();
        rt.localScale = Vector3.one;
        rt.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 1);
    }

    /// <summary>
    /// Called when a gadget tab is chosen; redraws for that gadget without the ability pulse.
    /// </summary>
    public void UpdateGadgetIndex(int index)
    {
        GadgetIndex = index;
        UpdateScreen(false);
    }

    /// <summary>
    /// Hides the unlocked screen so it is not still showing when the panel next opens.
    /// </summary>
    void OnDisable()
    {
        GadgetUnlockedScreen.SetActive(false);
        ShowSecondAbility = false;
    }
}
