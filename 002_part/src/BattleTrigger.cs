/*
 * Steps a battle tutorial through TriggerStrings, one pop-up per UpdateTutorial call. From the
 * third step on it waits for CombatStarted, and it dismisses the pop-up after the last string.
 */
using UnityEngine;

public class BattleTrigger : TutorialTrigger {

    public bool CombatStarted;
    public bool Paused;

    public override void UpdateTutorial()
    {
        if (currentIndex > TriggerStrings.Length)
            return;

        // After the last string, dismiss and push currentIndex past Length so later calls return
        // at the guard above.
        if (currentIndex == TriggerStrings.Length)
        {
            TutorialManager.Singleton.PopUp.FinalDismissPopUp();
            currentIndex++;
            return;
        }

        if (currentIndex == 1)
        {
            TutorialManager.Singleton.PopUp.FinalDismissPopUp();
            foreach (var arrow in Arrows)
            {
                arrow.SetActive(false);
            }

        }

        if (currentIndex == 0)
        {
            TutorialManager.Singleton.TutorialPause = true;
            
        }

        // At step 3, a set Paused flag returns before the index advances, so the step is retried
        // on the next call.
        if (CombatStarted && currentIndex == 3)
        {
            if (Paused)
                return;

            TutorialManager.Singleton.PopUp.FinalDismissPopUp();
        }

        // Steps 0 and 1 always show. From step 2 nothing shows or advances until CombatStarted is
        // true.
        if ((currentIndex >=2 && CombatStarted) || (currentIndex <=1))
        {
            TutorialManager.Singleton.PopUp.ShowPopUp(TriggerStrings[currentIndex]);
            currentIndex++;
        }
            
    }
}
