using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A tutorial prompt: TutorialManager.PopUp in missions, HQPopUp in the HQ. Its one button works in
/// the mode last set: Dismiss moves the current trigger on (and closes the prompt if the trigger
/// has nothing more to show yet), FinalDismiss closes it and lets the game run until play moves
/// the trigger on, Finish ends the tutorial mission.
/// </summary>
public class TutorialPopUp : MonoBehaviour
{
    private enum ButtonMode { DISMISS, FINAL_DISMISS, FINISH }

    public Text PopUpText;
    public Button Button;
    public CanvasGroup Group;

    [System.NonSerialized]
    public bool Animating;

    private ButtonMode mode = ButtonMode.DISMISS;
    private int shownCount;
    private const float FADE_TIME = 0.3f;

    void Awake()
    {
        if (Button)
            Button.onClick.AddListener(ButtonPressed);
    }

    public void ShowPopUp(string text)
    {
        shownCount++;
        gameObject.SetActive(true);

        PopUpText.text = text;
        if (TranslationManager.Singleton)
            TranslationManager.Singleton.SetFont(PopUpText, false);

        if (Group)
        {
            // Cancels a dismissal still fading, so a prompt shown right after one stays up.
            Group.DOKill();
            Group.blocksRaycasts = true;
            Animating = true;
            Group.DOFade(1, FADE_TIME).OnComplete(() => Animating = false);
        }
    }

    public void SetButtonToDismiss()
    {
        mode = ButtonMode.DISMISS;
    }

    public void SetButtonToFinalDismiss()
    {
        mode = ButtonMode.FINAL_DISMISS;
    }

    public void SetButtonToFinish()
    {
        mode = ButtonMode.FINISH;
    }

    public void FinalDismissPopUp()
    {
        if (!gameObject.activeSelf)
            return;

        if (!Group)
        {
            gameObject.SetActive(false);
            return;
        }

        Group.DOKill();
        Group.blocksRaycasts = false;
        Animating = true;
        Group.DOFade(0, FADE_TIME).OnComplete(() =>
        {
            Animating = false;
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Hides the prompt at once, without a fade, and puts the button back to Dismiss.
    /// </summary>
    public void ClearWindows()
    {
        mode = ButtonMode.DISMISS;
        Animating = false;
        if (Group)
        {
            Group.DOKill();
            Group.alpha = 0;
            Group.blocksRaycasts = false;
        }
        gameObject.SetActive(false);
    }

    public void ButtonPressed()
    {
        if (AudioControl.Singleton)
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);

        TutorialManager manager = TutorialManager.Singleton;

        switch (mode)
        {
            case ButtonMode.DISMISS:
                int shownBefore = shownCount;
                if (manager.CurrentTrigger)
                    manager.CurrentTrigger.UpdateTutorial();

                // The trigger is waiting for the player (for example for combat to start), so the
                // prompt goes and the game runs again.
                if (shownCount == shownBefore)
                {
                    FinalDismissPopUp();
                    manager.ResumeGame();
                }
                break;

            case ButtonMode.FINAL_DISMISS:
                FinalDismissPopUp();
                manager.ResumeGame();
                break;

            case ButtonMode.FINISH:
                mode = ButtonMode.DISMISS;
                manager.FinishTutorial();
                break;
        }
    }
}
