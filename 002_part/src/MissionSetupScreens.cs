/*
 * Controls the mission setup window. OnEnable records the original sizes once, resets navigation
 * to ChapterScreen, and runs the grow animation. Screens report themselves through
 * SetCurrentSetPrevious. The back button and Escape hide the current screen and show the previous
 * one, or shrink the window when there is no previous screen. HqController.WindowOpen is set on
 * open and cleared on the final back step.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class MissionSetupScreens : MonoBehaviour 
{
    public RectTransform[] NavButtons;
    public RectTransform RedBorder;
    public MissionScreensBasic[] OtherScreens;
    public ChapterSelectScreen ChapterScreen;
    public GameObject MainBackground;
    public CanvasGroup MainScreenGroup;
    public CanvasGroup BottomPanelGroup;
    public CanvasGroup TopPanel;
    public CanvasGroup Bars;

    public GameObject MaskObject;

    public WhiteFlashAnimation WhiteFlash;

    private Vector2 sizeOriginRedBorder;
    private Vector2[] sizeOriginNavButtons;

    private MissionScreensBasic previousScreen;
    private MissionScreensBasic currentScreen;
    private GameObject previousTopButton;

    private void OnEnable()
    {
        // The sizes are cached only while still zero, so later enables reuse the first recorded
        // layout.
        if (sizeOriginRedBorder == Vector2.zero)
        {
            sizeOriginRedBorder = RedBorder.sizeDelta;
            sizeOriginNavButtons = new Vector2[NavButtons.Length];
            for (int i = 0; i < NavButtons.Length; i++)
            {
                sizeOriginNavButtons[i] = NavButtons[i].sizeDelta;
            }
        }

        previousScreen = null;
        currentScreen = ChapterScreen;

        StartCoroutine("GrowWindow");
        HqController.WindowOpen = true;
    }

    void Update()
    {
        // Escape is ignored while the tutorial is paused.
        if (!TutorialManager.Singleton.TutorialPause)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                BackButton();
            }
        }
    }

    IEnumerator GrowWindow()
    {
        if (MaskObject)
        {
            MaskObject.SetActive(true);
        }

        // Hides the chapter buttons instantly, so they can slide in at the end of the sequence.
        ChapterScreen.HideButtons(false, false);

        MainScreenGroup.DOFade(1, 0.1f);
        BottomPanelGroup.DOFade(1, 0.1f);
        TopPanel.DOFade(1, 0.1f);
        // The border starts 400 units tall and grows to its recorded size in 0.3 s.
        RedBorder.sizeDelta = new Vector2(sizeOriginRedBorder.x, 400);
        RedBorder.DOSizeDelta(sizeOriginRedBorder, 0.3f);
        Bars.DOFade(1, 0.1f);
        yield return new WaitForSeconds(0.3f);

        MainBackground.SetActive(true);
        for (int i = 0; i < NavButtons.Length; i++)
        {
            NavButtons[i].DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);
        }
        yield return new WaitForSeconds(0.05f);

        WhiteFlash.DoAnimation();
        yield return new WaitForSeconds(0.25f);

        ChapterScreen.ShowButtons();
    }

    public void ShrinkWindow()
    {
        StartCoroutine("ShrinkAnimation");
    }

    IEnumerator ShrinkAnimation()
    {
        if (MaskObject)
        {
            MaskObject.SetActive(false);
        }

        // Every screen, including ChapterScreen, is turned off before the window shrinks.
        for (int i = 0; i < OtherScreens.Length; i++)
        {
            ChapterScreen.gameObject.SetActive(false);
            OtherScreens[i].gameObject.SetActive(false);
        }
        MainBackground.SetActive(false);
        RedBorder.DOSizeDelta(new Vector2(sizeOriginRedBorder.x, 400), 0.3f);
        Bars.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        MainScreenGroup.DOFade(0, 0.2f);
        BottomPanelGroup.DOFade(0, 0.2f);
        TopPanel.DOFade(0, 0.1f);
        yield return new WaitForSeconds(0.2f);

        // ChapterScreen is left active, with its buttons tweening off, ready for the next open.
        ChapterScreen.gameObject.SetActive(true);
        ChapterScreen.HideButtons(true, false);
        this.gameObject.SetActive(false);
    }

    public void BackButton()
    {
        StartCoroutine("BackButtonWait");
    }

    public void SetCurrentSetPrevious(MissionScreensBasic current, MissionScreensBasic previous, GameObject previousButton)
    {
        currentScreen = current;
        previousScreen = previous;
        SetPreviousTopButton(previousButton);
    }

    public void SetPreviousTopButton(GameObject previous)
    {
        previousTopButton = previous;
    }

    IEnumerator BackButtonWait()
    {
        // The 0.9 s wait for the hide runs only when both a current and a previous screen exist.
        if (currentScreen != null && previousScreen != null)
        {
            currentScreen.HideButtons(true);
            yield return new WaitForSeconds(0.9f);
        }

        if (previousScreen != null)
        {
            previousScreen.ShowButtons();
            // Hides the top button that the screen passed in as it stepped back.
            previousTopButton.SetActive(false);
        }
        else
        {
            ShrinkWindow();
            HqController.WindowOpen = false;
        }
    }
}
