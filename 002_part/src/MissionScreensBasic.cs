/*
 * Implements one screen in a chain of mission setup screens linked by PreviousScreen and
 * NextScreen. OnEnable caches each button's CanvasGroup and resting position once. ShowButtons
 * slides the buttons up from far below while fading them in, and reports itself to
 * MissionSetupScreens so that back navigation works. PressButton hides the buttons without
 * deactivating the screen, then shows NextScreen 0.9 s later.
 */
using UnityEngine;
using DG.Tweening;

public class MissionScreensBasic : MonoBehaviour 
{
    public MissionSetupScreens ScreenSetup;
    public RectTransform[] Buttons;
    public RectTransform[] MoveInObjects;
    public MissionScreensBasic PreviousScreen;
    public MissionScreensBasic NextScreen;
    public AudioClip ButtonPress;

    private CanvasGroup[] canvases;
    private Vector2[] originPos;

    public GameObject TopButton;

    protected virtual void OnEnable()
    {
        // Caches only on the first enable, so the stored positions are the layout positions before
        // any tween has moved the buttons.
        if (canvases == null || canvases.Length == 0)
        {
            canvases = new CanvasGroup[Buttons.Length];
            originPos = new Vector2[Buttons.Length];
            for (int i = 0; i < Buttons.Length; i++)
            {
                canvases[i] = Buttons[i].GetComponent<CanvasGroup>();
                originPos[i] = Buttons[i].anchoredPosition;
                canvases[i].alpha = 0;
            }
        }

        // The fourth move-in object is faded only when exactly four are assigned.
        if (MoveInObjects.Length == 4)
        {
            MoveInObjects[3].GetComponent<CanvasGroup>().alpha = 0;
        }
    }

    public void ShowButtons()
    {
        gameObject.SetActive(true);

        if (ScreenSetup)
        {
            ScreenSetup.SetCurrentSetPrevious(this, PreviousScreen, TopButton);
        }

        // Relies on the arrays from OnEnable; the SetActive call above fires OnEnable if the
        // screen was inactive.
        for (int i = 0; i < Buttons.Length; i++)
        {
            canvases[i].alpha = 0;
            Buttons[i].anchoredPosition = new Vector2(0, -10000);
        }

        Sequence moveUp = DOTween.Sequence();
        Sequence moveFadeIn = DOTween.Sequence();

        // Both sequences step one button at a time. Each move takes 0.2 s plus a 0.1 s gap, so
        // with three buttons the moves end at 0.2, 0.5 and 0.8 s.
        for (int i = 0; i < Buttons.Length; i++)
        {
            moveUp.Append(Buttons[i].DOAnchorPos(originPos[i], 0.2f));
            moveFadeIn.Append(canvases[i].DOFade(1, 0.1f));
            moveUp.AppendInterval(0.1f);
            moveFadeIn.AppendInterval(0.1f);
        }

        if(MoveInObjects.Length == 4)
        {
            MoveInObjects[3].GetComponent<CanvasGroup>().DOFade(1, 0.1f);
        }
    }

    public void HideButtons(bool animate, bool deactivateObject = true)
    {
        if (canvases != null)
        {
            if (animate)
            {
                Sequence moveDown = DOTween.Sequence();
                Sequence moveFadeOut = DOTween.Sequence();

                // Runs from the last button to the first, sending each button to y -10000. The
                // fade sequence takes 0.3 s per button.
                for (int i = Buttons.Length - 1; i >= 0; i--)
                {
                    moveDown.Append(Buttons[i].DOAnchorPos(new Vector2(0, -10000), 0.2f));
                    moveFadeOut.Append(canvases[i].DOFade(0, 0.3f));
                }

                if (deactivateObject)
                {
                    // Deactivation is appended to the fade sequence, so it happens after every
                    // button has faded.
                    moveFadeOut.AppendCallback(Deactivate);
                }
            }
            else
            {
                for (int i = Buttons.Length - 1; i >= 0; i--)
                {
                    Buttons[i].anchoredPosition = new Vector2(0, -10000);
                    canvases[i].alpha = 0;
                }
            }
        }
    }

    void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void PressButton()
    {
        HideButtons(true, false);
        // With three buttons, the 0.9 s delay equals the length of the fade-out sequence.
        Invoke("NextScreenShowButtons", 0.9f);
        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
    }

    void NextScreenShowButtons()
    {
        if (NextScreen)
        {
            NextScreen.gameObject.SetActive(true);
            NextScreen.ShowButtons();
            // A PowerSelectScreen also reloads its data when shown.
            if (NextScreen is PowerSelectScreen)
            {
                ((PowerSelectScreen)NextScreen).RefreshData();
            }
        }
    }
}
