/*
 * Shows the upgrade window's balances and runs its open and close animations. OnEnable loads gold,
 * gem values and briefcases from PlayerPrefs, marks the HQ window open and starts OpenWindow.
 * OpenWindow picks the first tab to show. Escape or CloseWindow hides the pages, may advance the
 * HQ tutorial, and starts CloseWindowAnim, which deactivates the object and clears
 * HqController.WindowOpen.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UpgradeScreen : MonoBehaviour
{
    public Text CoinsText, GoldBriefcasesText;

    public Text HPCoinText, TPCoinText, DefCoinText, AttCoinText;
    
    public RectTransform RedBorder;
    /// <summary>
    /// Full size of RedBorder, captured on the first open so later opens grow back to it rather
    /// than to a collapsed height.
    /// </summary>
    private Vector2 sizeOrigin;

    public GameObject SpyGadgetPanel;
    public GameObject[] Pages;
    public GameObject MainBackground;
    public CanvasGroup BottomPanel;
    public CanvasGroup MainBorder;
    public CanvasGroup TopPanel;
    public CanvasGroup Bars;

    public Image  FalseBackground;
    public WhiteFlashAnimation WhiteFlash;
    public bool ShowTutWindow = true;


    public UpgradeTab SpyGadgetTab;
    public UpgradeTab PowerTab;

    public SpyGadgetUpgrade spyGadgetUpgrade;
    public PowerUpgrades powerUpgrade;

    void OnEnable()
    {
        if (PlayerPrefs.HasKey("TotalGold"))
            CoinsText.text = PlayerPrefs.GetInt("TotalGold").ToString();
        else
            CoinsText.text = "0";

        // Gem values are read only when "Gem_Hp" exists, else all four show 0; a stored MAX flag
        // of 1 replaces a value with the translated MAX text.
        if (PlayerPrefs.HasKey("Gem_Hp"))
        {
            HPCoinText.text = PlayerPrefs.GetInt("Gem_Hp").ToString();
            if (PlayerPrefs.GetInt("Gem_HpMAX", 0) == 1)
                HPCoinText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);

            TPCoinText.text = PlayerPrefs.GetInt("Gem_Tp").ToString();
            if (PlayerPrefs.GetInt("Gem_TpMAX", 0) == 1)
                TPCoinText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);

            DefCoinText.text = PlayerPrefs.GetInt("Gem_Def").ToString();
            if (PlayerPrefs.GetInt("Gem_DefMAX", 0) == 1)
                DefCoinText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);

            AttCoinText.text = PlayerPrefs.GetInt("Gem_Att").ToString();
            if (PlayerPrefs.GetInt("Gem_AttMAX", 0) == 1)
                AttCoinText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
        }
        else
        {
            HPCoinText.text = "0";
            TPCoinText.text = "0";
            DefCoinText.text = "0";
            AttCoinText.text = "0";
        }

        if (PlayerPrefs.HasKey("GoldBriefcases"))
            GoldBriefcasesText.text = PlayerPrefs.GetInt("GoldBriefcases").ToString();
        else
            GoldBriefcasesText.text = "0";

        HqController.WindowOpen = true;
        StartCoroutine("OpenWindow");
    }

    void Update()
    {
        // Escape is ignored while the tutorial is paused.
        if (!TutorialManager.Singleton.TutorialPause)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
                CloseWindow();
        }
    }

    public void CloseWindow()
    {
        for (int i = 0; i < Pages.Length; i++)
        {
            Pages[i].SetActive(false);
        }

        // The HQ tutorial is advanced only on the first close of this window; ShowTutWindow stops
        // it happening again.
        if (TutorialManager.Singleton.PlayingHQTut && ShowTutWindow)
        {
            TutorialManager.Singleton.CurrentTrigger.UpdateTutorial();
            ShowTutWindow = false;
        }

        StartCoroutine("CloseWindowAnim");
    }

    /// <summary>
    /// Fades the panels and shrinks the border to 400 high, then after about 0.4 seconds in total
    /// deactivates the window and clears WindowOpen.
    /// </summary>
    IEnumerator CloseWindowAnim()
    {
        MainBackground.SetActive(false);
        BottomPanel.DOFade(0, 0.1f);
        TopPanel.DOFade(0, 0.2f);
        FalseBackground.rectTransform.DOSizeDelta(new Vector2(RedBorder.sizeDelta.x, 400f), 0.3f);
        RedBorder.DOSizeDelta(new Vector2(RedBorder.sizeDelta.x, 400f), 0.3f);
        Bars.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        FalseBackground.gameObject.SetActive(false);
        MainBorder.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        gameObject.SetActive(false);
        HqController.WindowOpen = false;
    }

    IEnumerator OpenWindow()
    {
        MainBackground.SetActive(true);
        // A zero size means the origin has not been captured yet.
        if (sizeOrigin == Vector2.zero)
        {
            sizeOrigin = RedBorder.sizeDelta;
        }
        MainBorder.DOFade(1, 0.2f);
        FalseBackground.gameObject.SetActive(true);
        // Both frames start at 400 high and grow, the false background ending 200 below the
        // border's full height.
        FalseBackground.rectTransform.sizeDelta = new Vector2(sizeOrigin.x, 400f);
        RedBorder.sizeDelta = new Vector2(sizeOrigin.x, 400f);
        RedBorder.DOSizeDelta(sizeOrigin, 0.3f);
        Bars.DOFade(1,0.1f);
        FalseBackground.rectTransform.DOSizeDelta(new Vector2(sizeOrigin.x, sizeOrigin.y - 200f), 0.3f);
        yield return new WaitForSeconds(0.2f);
        BottomPanel.DOFade(1, 0.2f);
        TopPanel.DOFade(1, 0.2f);
        yield return new WaitForSeconds(0.05f);
        // The power tab opens first only when power alone has upgrades; in every other case, e.g.
        // both or neither, the spy-gadget tab opens.
        if (spyGadgetUpgrade.AnyUpgradesAvailable() && !powerUpgrade.AnyUpgradesAvailable())
        {
            SpyGadgetTab.EnableUpgradeTab();
        }
        else if(!spyGadgetUpgrade.AnyUpgradesAvailable() && powerUpgrade.AnyUpgradesAvailable())
        {
            PowerTab.EnableUpgradeTab();
        }
        else
        {
            SpyGadgetTab.EnableUpgradeTab();
        }
    }
}
