/*
 * Shows one spy gadget for purchase and handles buying it. UpdateScreen stores the gadget and
 * index that BuyGadget later uses, sets the price from the gadget's first coin requirement, and
 * greys the buy button unless the player has that much gold and at least one gold briefcase. A
 * purchase spends both, applies the gadget's first stat stage, checks whether every gadget is now
 * unlocked for a trophy, and fades in the unlock screen. Looping tweens and per-frame rotations
 * animate the images and shines.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpyGadgetBuy : MonoBehaviour
{
    public Text Name;
    public Text GoldRequirements;
    public Image GadgetImage;
    public Image Power1;
    public Image Power2;
    public Image Power3;
    public Image Power4;
    public RectTransform Shine;
    public Image BuyButton;
    public Sprite GreyButton;
    public Sprite GreenButton;
    /// <summary>
    /// Set by UpdateScreen and read when building the unlock screen.
    /// </summary>
    SpyGadgetUpgrade.GadgetDetails currentGadget;
    int gadgetIndex;
    public SpyGadgetUpgrade UpgradeController;

    /// <summary>
    /// Price in gold, taken from the first entry of the gadget's CoinUnlockRequirement.
    /// </summary>
    int buyValue;

    public SpyGadgetUpgrade.AbilityUnlockedScreenVariables NewGadgetUnlockedScreenVariables;

    Vector3 spyGadgetUpgradeScreenOriginalPos;

    private void OnEnable()
    {
        // Position captured on each enable for the shake to return to.
        spyGadgetUpgradeScreenOriginalPos = GetComponent<RectTransform>().position;
    }

    private void Start()
    {
        Vector2 gadgetImagePos = GadgetImage.GetComponent<RectTransform>().anchoredPosition;
        // Yoyo loops move the image 20 units up and back every 1.2 seconds for as long as the
        // object lives.
        GadgetImage.GetComponent<RectTransform>().DOAnchorPos(gadgetImagePos + new Vector2(0, 20), 1.2f).SetLoops(int.MaxValue, LoopType.Yoyo);

        Vector2 abilityImagePos = NewGadgetUnlockedScreenVariables.AbilityImage.GetComponent<RectTransform>().anchoredPosition;
        NewGadgetUnlockedScreenVariables.AbilityImage.GetComponent<RectTransform>().DOAnchorPos(abilityImagePos + new Vector2(0, 20), 1.2f).SetLoops(int.MaxValue, LoopType.Yoyo);

        // During the HQ tutorial, the first gadget purchase is made automatically, and a saved
        // flag keeps it to once; it uses whatever gadget index and price are set at that point.
        if (TutorialManager.Singleton.PlayingHQTut && PlayerPrefs.GetInt("UnlockedSpyGadget", 0) == 0)
        {
            BuyGadget();
            PlayerPrefs.SetInt("UnlockedSpyGadget", 1);
        }
    }

    /// <summary>
    /// Needs at least four UnlockedAbility sprites on the gadget for the four power images.
    /// </summary>
    public void UpdateScreen(SpyGadgetUpgrade.GadgetDetails gadget, int index)
    {
        currentGadget = gadget;
        gadgetIndex = index;
        UpgradeScreenShake.ScreenShake(GetComponent<RectTransform>(), spyGadgetUpgradeScreenOriginalPos);
        Name.text = TranslationManager.Singleton.GetTranslatedString(currentGadget.AbilityTranslatedTitle);
        GoldRequirements.text = currentGadget.CoinUnlockRequirement[0].ToString();

        UIAlphaAtlasFixup uiatlas = GetComponentInParent<UIAlphaAtlasFixup>();
        uiatlas.SetSprite(GadgetImage, currentGadget.GadgetImage);

        buyValue = UpgradeController.GadgetsDetails[gadgetIndex].CoinUnlockRequirement[0];

        uiatlas.SetSprite(Power1, gadget.UnlockedAbility[0]);
        uiatlas.SetSprite(Power2, gadget.UnlockedAbility[1]);
        uiatlas.SetSprite(Power3, gadget.UnlockedAbility[2]);
        uiatlas.SetSprite(Power4, gadget.UnlockedAbility[3]);

        int briefcases = 0;
        if (PlayerPrefs.HasKey("GoldBriefcases"))
            briefcases = PlayerPrefs.GetInt("GoldBriefcases");

        // A missing "TotalGold" key reads as 0, so the button stays grey.
        if (PlayerPrefs.GetInt("TotalGold") < buyValue || briefcases < 1)
            uiatlas.SetSprite(BuyButton, GreyButton);
        else
            uiatlas.SetSprite(BuyButton, GreenButton);
    }

    public void BuyGadget()
    {
        int currentGold = 0;
        if (PlayerPrefs.HasKey("TotalGold"))
            currentGold = PlayerPrefs.GetInt("TotalGold");

        int briefcases = 0;
        if (PlayerPrefs.HasKey("GoldBriefcases"))
            briefcases = PlayerPrefs.GetInt("GoldBriefcases");

        // Needs the gold price and at least one briefcase; if either is short, nothing changes and
        // no feedback is given.
        if (currentGold >= buyValue && briefcases >= 1)
        {
            currentGold = currentGold - buyValue;

            PlayerPrefs.SetInt("TotalGold", currentGold);

            briefcases--;
            PlayerPrefs.SetInt("GoldBriefcases", briefcases);
            

            // Applies the gadget's first upgrade stage values through the matching entry of the
            // objective controller's gadget list.
            Ability ability = ObjectiveController.Singleton.AllGadgets[gadgetIndex].IncreaseStats(
                UpgradeController.GadgetsDetails[gadgetIndex].UpgradeValues[0].MaxHealth,
                UpgradeController.GadgetsDetails[gadgetIndex].UpgradeValues[0].MaxTechPoints,
                UpgradeController.GadgetsDetails[gadgetIndex].UpgradeValues[0].Defense,
                UpgradeController.GadgetsDetails[gadgetIndex].UpgradeValues[0].AttackDamage,
                1);

            UpgradeController.CurrentHud.UpdateHudValues();
            UpgradeController.GoldText.text = currentGold.ToString();
            UpgradeController.GoldBriefcases.text = briefcases.ToString();

            bool allUnlocked = true;
            // A gadget whose CurrentLevel is -1 counts as not unlocked, so the trophy is granted
            // only when no gadget has that level.
            for (int i = 0; i < ObjectiveController.Singleton.AllGadgets.Length; i++)
            {
                if (ObjectiveController.Singleton.AllGadgets[i].StatUpgradeValues.CurrentLevel == -1)
                {
                    allUnlocked = false;
                    break;
                }
            }
            if (allUnlocked)
                TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.SPY_GADGET_MASTER);
            //Sound:UpgradePurchased
            //Sound:UnlockAbility
            NewGadgetUnlockedScreenVariables.MainGroup.alpha = 0;
            NewGadgetUnlockedScreenVariables.Screen.SetActive(true);
            NewGadgetUnlockedScreenVariables.AbilityTitle.text = TranslationManager.Singleton.GetTranslatedString(currentGadget.AbilityTranslatedTitle,NewGadgetUnlockedScreenVariables.AbilityTitle);
            GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(NewGadgetUnlockedScreenVariables.AbilityImage, currentGadget.GadgetImage);
            NewGadgetUnlockedScreenVariables.AbilityDescription.text = TranslationManager.Singleton.GetTranslatedString(currentGadget.AbilityTranslatedDescription, NewGadgetUnlockedScreenVariables.AbilityDescription,false);
            NewGadgetUnlockedScreenVariables.MainGroup.DOFade(1, 0.5f);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MAJOR_UPGRADE);
        }
    }

    public void CloseNewGadgetWindow()
    {
        // The screen is hidden only when the fade-out ends, while the upgrade screen refreshes
        // right away.
        NewGadgetUnlockedScreenVariables.MainGroup.DOFade(0, 0.5f).OnComplete(() => { NewGadgetUnlockedScreenVariables.Screen.SetActive(false); });
        UpgradeController.UpdateScreen();
    }

    private void Update()
    {
        // Shines turn at 50 degrees per second; the left star's flipped axis turns it opposite to
        // the right star.
        Shine.Rotate(new Vector3(0, 0, 1), -50 * Time.deltaTime);
        NewGadgetUnlockedScreenVariables.Shine.Rotate(new Vector3(0, 0, 1), -50 * Time.deltaTime);
        NewGadgetUnlockedScreenVariables.StarLeft.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, -1), -50 * Time.deltaTime);
        NewGadgetUnlockedScreenVariables.StarRight.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, 1), -50 * Time.deltaTime);
    }
}
