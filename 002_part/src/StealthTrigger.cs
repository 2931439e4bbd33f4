/*
 * Steps the stealth tutorial through TriggerStrings, one pop-up per UpdateTutorial call. It sets
 * TutorialPause at the first step and clears it when the final pop-up is dismissed.
 */
using UnityEngine;

public class StealthTrigger : TutorialTrigger {

    public override void UpdateTutorial()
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

        if (currentIndex == 0)
        {
            TutorialManager.Singleton.TutorialPause = true;
        }

        if (currentIndex != 0)
        {

            foreach (var arrow in Arrows)
            {
                // From the second step on, each arrow is hidden and UiArrow is moved under this
                // trigger's parent, once per arrow.
                UiArrow.transform.SetParent(transform.parent);
                arrow.SetActive(false);
            }
        }

        TutorialManager.Singleton.PopUp.ShowPopUp(TriggerStrings[currentIndex]);
        currentIndex++;
    }
}
