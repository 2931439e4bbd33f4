/*
 * Runs a modal window for buying and upgrading headquarters items. Each item's level is kept in
 * PlayerPrefs under its WindowName, and gold is kept under "TotalGold". A caller sets the
 * callbacks and calls ActivateWindow, which loads the saved level and picks the buy, upgrade or
 * completed screen. Activating the object runs OnEnable, which fills that screen and starts the
 * GrowWindow tween. Upgrade spends gold, saves the new level and redraws. CloseWindow runs one
 * callback chosen by screen, clears two of them and starts ShrinkAnimation, which deactivates the
 * object; HqController.WindowOpen is raised on enable and lowered on close.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HqUpgrades : MonoBehaviour
{
    /// <summary>
    /// OnUpgrade is run by Upgrade after a purchase when assigned; CloseWindow runs one of the
    /// other two, chosen by the current screen.
    /// </summary>
    public delegate void OnUpgrade();
    public delegate void CloseWithoutUnlocking();
    public delegate void ActivateAnim();

    /// <summary>
    /// One level of an item; Upgrades is indexed by the saved level, so entry 0 is the first
    /// purchase.
    /// </summary>
    [System.Serializable]
    public struct UpgradeValues
    {
        public int GoldCost;
        public int ValueIncrease;
        public int CurrentValueLevel;
        public TranslationManager.TranslationType TitleText;
    }

    [System.Serializable]
    public struct HqItemInfo
    {
        public string WindowName;
        public TranslationManager.TranslationType TopTitle;
        public UpgradeValues[] Upgrades;
        public Sprite MainIcon;
        public RectTransform Shine;
        public Sprite ItemType;
        public TranslationManager.TranslationType ToBuyText;
        public TranslationManager.TranslationType UpgradeText;
        public TranslationManager.TranslationType FullyUpgradedText;
    }

    [System.Serializable]
    public struct UnlockScreen
    {
        public Text Title;
        public Text Decription;
        public Text Cost;
        public Text ValueIncrease;
        public Text CurrentValueLevel;
        public Image Icon;
        public Image ItemIcon;
        public GameObject Window;
    }

    /// <summary>
    /// HqInfo is indexed by the index passed to ActivateWindow; UnlockScreens is indexed by screen
    /// number, 0 buy, 1 upgrade, 2 completed, as in OnEnable's switch.
    /// </summary>
    public HqItemInfo[] HqInfo;
    public UnlockScreen[] UnlockScreens;

    public HqHUD Hud;
    public Text[] GoldToUpdate;

    public OnUpgrade UpgradeCallBack;
    public CloseWithoutUnlocking CloseWithoutUnlockingCallBack;
    public ActivateAnim ActivateAnimCallBack;

    public GameObject MainBackground;
    public CanvasGroup BottomPanel, RedBorder, Bars;
    public Image UnlockButton, UpgradeButton;
    public Sprite GreenButton, GreyButton;
    public WhiteFlashAnimation WhiteFlash;
    public Text TopTitle;

    /// <summary>
    /// Zero until the first OnEnable records the red border's laid-out size; both tweens resize to
    /// and from it.
    /// </summary>
    private Vector2 sizeOriginRedBorder;
    /// <summary>
    /// True after each close, so only the first OnEnable after a close runs the full grow; redraws
    /// while open only flash.
    /// </summary>
    private bool animateIn = true;
    private int currentHqIndex, currentScreenIndex, currentUpgradeIndex;

    public void OnEnable()
    {
        // Stays 0 when the screen has no Cost text, which makes both buttons green below.
        int currentGold = 0;
        // Every screen is hidden first so only the one for the current state shows.
        foreach(UnlockScreen screen in UnlockScreens)
        {
            screen.Window.gameObject.SetActive(false);
        }

        UnlockScreens[currentScreenIndex].Window.gameObject.SetActive(true);
        UnlockScreens[currentScreenIndex].Title.text = TranslationManager.Singleton.GetTranslatedString(HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].TitleText, UnlockScreens[currentScreenIndex].Title);
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        fixup.SetSprite(UnlockScreens[currentScreenIndex].Icon, HqInfo[currentHqIndex].MainIcon);

        // The item icon is never set for item index 2; a null ItemType hides it again just below.
        if (UnlockScreens[currentScreenIndex].ItemIcon && currentHqIndex != 2)
        {
            UnlockScreens[currentScreenIndex].ItemIcon.gameObject.SetActive(true);
            fixup.SetSprite(UnlockScreens[currentScreenIndex].ItemIcon, HqInfo[currentHqIndex].ItemType);
        }

        if (HqInfo[currentHqIndex].ItemType == null && UnlockScreens[currentScreenIndex].ItemIcon != null)
        {
            UnlockScreens[currentScreenIndex].ItemIcon.gameObject.SetActive(false);
        }

        if (UnlockScreens[currentScreenIndex].Cost)
        {
            currentGold = HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].GoldCost;
            UnlockScreens[currentScreenIndex].Cost.text = currentGold.ToString();
        }

        if (UnlockScreens[currentScreenIndex].ValueIncrease)
        {
            UnlockScreens[currentScreenIndex].ValueIncrease.text = HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].ValueIncrease.ToString();
            UnlockScreens[currentScreenIndex].CurrentValueLevel.text = HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].CurrentValueLevel.ToString();
        }

        switch (currentScreenIndex)
        {
            case 0: //BUY
                {
                    UnlockScreens[currentScreenIndex].Decription.text = TranslationManager.Singleton.GetTranslatedString(HqInfo[currentHqIndex].ToBuyText, UnlockScreens[currentScreenIndex].Decription, false);
                    break;
                }
            case 1: //UPGRADE
                {
                    UnlockScreens[currentScreenIndex].Decription.text = TranslationManager.Singleton.GetTranslatedString(HqInfo[currentHqIndex].UpgradeText, UnlockScreens[currentScreenIndex].Decription, false);
                    break;
                }
            case 2: //COMPLETED
                {
                    UnlockScreens[currentScreenIndex].Decription.text = TranslationManager.Singleton.GetTranslatedString(HqInfo[currentHqIndex].FullyUpgradedText, UnlockScreens[currentScreenIndex].Decription, false);
                    break;
                }
        }

        // Captured once, before GrowWindow first forces the height to 400, so the true layout size
        // is kept for later tweens.
        if (sizeOriginRedBorder == Vector2.zero)
            sizeOriginRedBorder = RedBorder.GetComponent<RectTransform>().sizeDelta;

        // Example: a cost of 300 with 250 saved gold greys both buttons, 300 or more makes them
        // green; only the sprites change, Upgrade does its own gold check.
        if (currentGold > PlayerPrefs.GetInt("TotalGold", 0))
        {
            fixup.SetSprite(UnlockButton, GreyButton);
            fixup.SetSprite(UpgradeButton, GreyButton);
        }
        else
        {
            fixup.SetSprite(UnlockButton, GreenButton);
            fixup.SetSprite(UpgradeButton, GreenButton);
        }

        TopTitle.text = TranslationManager.Singleton.GetTranslatedString(HqInfo[currentHqIndex].TopTitle, TopTitle);
        // Started by name; it needs sizeOriginRedBorder, set just above.
        StartCoroutine("GrowWindow");

        HqController.WindowOpen = true;
    }

    void Update()
    {
        // Escape closes the window except while the tutorial is paused, which a TrophyPopUp also
        // sets while shown.
        if (!TutorialManager.Singleton.TutorialPause)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                CloseWindow();
            }
        }

        // Turns the current item's shine 50 degrees per second clockwise, scaled by frame time.
        HqInfo[currentHqIndex].Shine.Rotate(new Vector3(0, 0, 1f), -50f * Time.deltaTime);
    }

    /// <summary>
    /// Only sets state and may activate the object; the screen itself is filled by OnEnable. The
    /// gold labels are refreshed from the saved total first.
    /// </summary>
    public void ActivateWindow(int index, bool forceOpen = false)
    {
        int currentGold = PlayerPrefs.GetInt("TotalGold", 0);

        for (int i = 0; i < GoldToUpdate.Length; i++)
            GoldToUpdate[i].text = currentGold.ToString();

        currentHqIndex = index;

        string indexName = HqInfo[currentHqIndex].WindowName;

        currentUpgradeIndex = 0;

        if (PlayerPrefs.HasKey(indexName))
            currentUpgradeIndex = PlayerPrefs.GetInt(indexName);

        // Example with four upgrades: level 0 gives the buy screen, levels 1 and 2 the upgrade
        // screen, level 3 or more completed.
        if (currentUpgradeIndex == 0)
        {
            currentScreenIndex = 0;
        }
        else if (currentUpgradeIndex < HqInfo[currentHqIndex].Upgrades.Length - 1)
        {
            currentScreenIndex = 1;
        }
        else
        {
            currentScreenIndex = 2;
        }

        // Unless forced, only the buy screen opens by itself. SetActive(true) on an already active
        // object does not rerun OnEnable, so on an open window this only updates the indices.
        if(currentScreenIndex == 0 || forceOpen)
            gameObject.SetActive(true);
    }

    public void Upgrade()
    {
        int gold = 0;
        if (PlayerPrefs.HasKey("TotalGold"))
            gold = PlayerPrefs.GetInt("TotalGold");

        // Example: 500 gold and a cost of 300 saves 200 and moves the level from 0 to 1, so
        // ActivateWindow switches to the upgrade screen.
        if(gold >= HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].GoldCost)
        {
            gold -= HqInfo[currentHqIndex].Upgrades[currentUpgradeIndex].GoldCost;
            PlayerPrefs.SetInt("TotalGold", gold);

            currentUpgradeIndex++;
            PlayerPrefs.SetInt(HqInfo[currentHqIndex].WindowName, currentUpgradeIndex);

            // The level is now at least 1 and forceOpen is false, so this recomputes the screen
            // without toggling the object.
            ActivateWindow(currentHqIndex);
            Hud.UpdateHudValues();

            for (int i = 0; i < GoldToUpdate.Length; i++)
                GoldToUpdate[i].text = gold.ToString();

            // The object is already active, so OnEnable would not fire on its own; it is called
            // directly to redraw with the new level when no callback is set.
            if (UpgradeCallBack != null)
                UpgradeCallBack();
            else
                OnEnable();

            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MAJOR_UPGRADE);
        }
    }

    /// <summary>
    /// On the first run after a close the frame grows from a 400-high strip back to its recorded
    /// size, with the background ending 200 shorter; then a white flash plays and, 0.3 seconds
    /// later, the screen appears and its parts punch-scale.
    /// </summary>
    IEnumerator GrowWindow()
    {
        if(animateIn)
        {
            MainBackground.SetActive(true);
            MainBackground.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeOriginRedBorder.x, 400f);
            UnlockScreens[currentScreenIndex].Window.SetActive(false);
            BottomPanel.DOFade(1f, 0.1f);
            RedBorder.DOFade(1f, 0.1f);
            Bars.DOFade(1f, 0.1f);

            RedBorder.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeOriginRedBorder.x, 400f);
            RedBorder.GetComponent<RectTransform>().DOSizeDelta(sizeOriginRedBorder, 0.3f);
            MainBackground.GetComponent<RectTransform>().DOSizeDelta(new Vector2(sizeOriginRedBorder.x, sizeOriginRedBorder.y - 200f), 0.3f);
            yield return new WaitForSeconds(0.3f);
            // Cleared here so refreshes from Upgrade skip the grow and only flash.
            animateIn = false;
        }

        WhiteFlash.DoAnimation();
        yield return new WaitForSeconds(0.3f);

        UnlockScreens[currentScreenIndex].Window.SetActive(true);
        UnlockScreens[currentScreenIndex].Icon.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
        UnlockScreens[currentScreenIndex].Decription.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
        UnlockScreens[currentScreenIndex].Title.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);

        if (UnlockScreens[currentScreenIndex].ValueIncrease)
        {
            UnlockScreens[currentScreenIndex].ValueIncrease.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
            UnlockScreens[currentScreenIndex].CurrentValueLevel.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
        }

        if (UnlockScreens[currentScreenIndex].Cost)
        {
            UnlockScreens[currentScreenIndex].Cost.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
        }
    }

    /// <summary>
    /// Reverses GrowWindow and sets animateIn so the next open grows again.
    /// </summary>
    IEnumerator ShrinkAnimation()
    {
        animateIn = true;
        UnlockScreens[currentScreenIndex].Window.SetActive(false);

        MainBackground.GetComponent<RectTransform>().DOSizeDelta(new Vector2(RedBorder.GetComponent<RectTransform>().sizeDelta.x, 400f), 0.3f);
        RedBorder.GetComponent<RectTransform>().DOSizeDelta(new Vector2(sizeOriginRedBorder.x, 400f), 0.3f);

        Bars.DOFade(0f, 0.2f);

        // Bars fade first, the panel and border 0.2 seconds later, and the object deactivates at
        // 0.4 seconds.
        yield return new WaitForSeconds(0.2f);
        BottomPanel.DOFade(0f, 0.2f);
        RedBorder.DOFade(0f, 0.2f);

        yield return new WaitForSeconds(0.2f);
        MainBackground.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The callback runs before the shrink starts; the object stays active until ShrinkAnimation
    /// ends, so Update keeps running for those 0.4 seconds.
    /// </summary>
    public void CloseWindow()
    {
        //only on first one
        if (currentScreenIndex == 0 && CloseWithoutUnlockingCallBack != null)
        {
            CloseWithoutUnlockingCallBack();
        }
        else if(currentScreenIndex >= 1 && ActivateAnimCallBack != null) //other two
        {
            ActivateAnimCallBack();
        }

        // CloseWithoutUnlockingCallBack and ActivateAnimCallBack are cleared on each close, so the
        // next owner's close never runs them. UpgradeCallBack stays set until a caller replaces it.
        StartCoroutine("ShrinkAnimation");
        CloseWithoutUnlockingCallBack = null;
        ActivateAnimCallBack = null;
        HqController.WindowOpen = false;
    }
}
