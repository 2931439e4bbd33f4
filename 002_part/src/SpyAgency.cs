/*
 * Opens and closes the spy agency headquarters window with timed DOTween animations, and handles
 * agency upgrades. Enabling it saves how many spies are unlocked, points the HqUpgrades callbacks
 * back at this screen, sets HqController.WindowOpen and starts the opening sequence. Escape or the
 * upgrade screen's close callback runs the reverse sequence, which deactivates the object and
 * clears WindowOpen. Upgrade raises the saved agency level, and the first upgrade loads the comic
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class SpyAgency : ScreenSetup
{
    public HqUpgrades HqUpgradeScreen;
    public SpySelect SpySelectScreen;
    public SpyAgencyHqPopUp spyPopup;
    public Text TotalCoins;
    public ComputerAnim ComputerAnimation;
    public RectTransform RedBorder;
    public GameObject Panel;
    public CanvasGroup BottomPanel;
    public CanvasGroup MainBorder;
    public CanvasGroup TopPanel;
    public CanvasGroup Bars;

    public Image FalseBackground;
    public WhiteFlashAnimation WhiteFlash;
    private Vector2 sizeOrigin;

    protected override void OnEnable()
    {
        // Counts spies that are not LOCKED, read before the window finishes opening.
        PlayerPrefs.SetInt("SpiesAvailableOnLastAgencyOpen", spyPopup.GetAvailableCount());
        base.OnEnable();
        HqUpgradeScreen.ActivateWindow(0, false);
        // The callbacks are set again on each enable so the shared upgrade screen reports to this
        // window.
        HqUpgradeScreen.UpgradeCallBack = new HqUpgrades.OnUpgrade(Upgrade);
        HqUpgradeScreen.CloseWithoutUnlockingCallBack = new HqUpgrades.CloseWithoutUnlocking(CloseWindow);
        HqController.WindowOpen = true;
        StartCoroutine("OpenWindow");
    }

    IEnumerator OpenWindow()
    {
        // Captured only once, because after a close the border is left at height 400 and would
        // otherwise become the target size.
        if (sizeOrigin == Vector2.zero)
            sizeOrigin = RedBorder.sizeDelta;
        MainBorder.DOFade(1, 0.2f);
        FalseBackground.gameObject.SetActive(true);
        FalseBackground.rectTransform.sizeDelta = new Vector2(sizeOrigin.x, 400);
        RedBorder.sizeDelta = new Vector2(sizeOrigin.x, 400);
        RedBorder.DOSizeDelta(sizeOrigin, 0.3f);
        Bars.DOFade(1, 0.1f);
        FalseBackground.rectTransform.DOSizeDelta(new Vector2(sizeOrigin.x, sizeOrigin.y - 200), 0.3f);
        // With the waits below, the panel appears about 0.7 seconds after opening starts.
        yield return new WaitForSeconds(0.2f);
        BottomPanel.DOFade(1, 0.2f);
        TopPanel.DOFade(1, 0.2f);
        yield return new WaitForSeconds(0.05f);
        WhiteFlash.DoAnimation();
        yield return new WaitForSeconds(0.45f);
        Panel.SetActive(true);
        MainGroup.alpha = 1;
    }

    private void Update()
    {
        // Escape is ignored while the chat unlock window is open or the tutorial is paused.
        if (!HqController.ChatWindowUnlockOpen && !TutorialManager.Singleton.TutorialPause && Input.GetKeyUp(KeyCode.Escape)) {
            CloseWindow();
        }
    }

    public void CloseWindow()
    {
        // Leaving from the equip screen clears its cards and their tutorial pause, as its Back does.
        if (SpySelectScreen.EquipScreen.SpyEquipScreenObj.activeSelf)
            SpySelectScreen.EquipScreen.Back();
        StartCoroutine("CloseWindowAnim");
    }

    IEnumerator CloseWindowAnim()
    {
        Panel.SetActive(false);
        MainGroup.alpha = 0;
        BottomPanel.DOFade(0, 0.1f);
        TopPanel.DOFade(0, 0.2f);
        FalseBackground.rectTransform.DOSizeDelta(new Vector2(RedBorder.sizeDelta.x, 400), 0.3f);
        RedBorder.DOSizeDelta(new Vector2(RedBorder.sizeDelta.x, 400), 0.3f);
        Bars.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        FalseBackground.gameObject.SetActive(false);
        MainBorder.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        gameObject.SetActive(false);
        HqController.WindowOpen = false;
    }

    public void Upgrade()
    {
        // The saved level defaults to -1, so the first upgrade stores 0 and plays the comic, while
        // a later one (for example 2 to 3) only stores the new level.
        int newLevel = PlayerPrefs.GetInt("SpyAgencyLevel", -1) + 1;
        PlayerPrefs.SetInt("SpyAgencyLevel", newLevel);
        if(newLevel == 0)
        {
            ComicController.PrefabName = "Comic7_SpyAgency";
            ComicController.SceneOnCompletion = "GumballHQ";
            Loading.Singleton.LoadLevel("ComicBook");
        }
        // Runs even when the comic scene load has just been requested.
        ComputerAnimation.Start();
        SpySelectScreen.SetUp();
    }

    public void OpenUpgradeMenu()
    {
        HqUpgradeScreen.ActivateWindow(0, true);
        HqUpgradeScreen.UpgradeCallBack = new HqUpgrades.OnUpgrade(Upgrade);
    }
}
