using UnityEngine;

/// <summary>
/// A tutorial step area. When the player enters it, it becomes TutorialManager's CurrentTrigger and
/// shows its first prompt; each UpdateTutorial shows the next of TriggerStrings. This base plays the
/// strings in order (a mission prompt); the Battle, Movement, Stealth and Hq triggers pace them
/// their own way.
/// </summary>
public class TutorialTrigger : MonoBehaviour
{
    public string[] TriggerStrings;
    public GameObject[] Arrows;
    public GameObject UiArrow;

    protected int currentIndex;
    private bool started;

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (!started && collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            started = true;
            StartTutorial();
        }
    }

    protected virtual void StartTutorial()
    {
        // The HQ walkthrough plays until it has been completed once.
        if (this is HqTrigger && !TutorialManager.Singleton.SetHQTutorialState(false))
            return;

        TutorialManager.Singleton.CurrentTrigger = this;

        // The arrows stay up through the first prompt; the triggers hide them from the second on.
        if (Arrows != null)
        {
            foreach (var arrow in Arrows)
            {
                if (arrow)
                    arrow.SetActive(true);
            }
        }

        if (UiArrow)
            UiArrow.SetActive(true);

        UpdateTutorial();
    }

    /// <summary>
    /// Shows the next string with the game held; the extra call after the last one closes the
    /// prompt and lets the game run.
    /// </summary>
    public virtual void UpdateTutorial()
    {
        if (currentIndex > TriggerStrings.Length)
            return;

        if (currentIndex == TriggerStrings.Length)
        {
            TutorialManager.Singleton.TutorialPause = false;
            TutorialManager.Singleton.PopUp.FinalDismissPopUp();
            currentIndex++;
            return;
        }

        TutorialManager.Singleton.TutorialPause = true;
        TutorialManager.Singleton.PopUp.ShowPopUp(TriggerStrings[currentIndex]);
        currentIndex++;
    }
}
