/*
 * Steps the movement tutorial through TriggerStrings, one pop-up per UpdateTutorial call. It sets
 * TutorialPause while each shows and clears it once the last is dismissed.
 */
using UnityEngine;

public class MovementTrigger : TutorialTrigger {

    protected override void StartTutorial()
    {
        base.StartTutorial();
    }

    public override void UpdateTutorial()
    {
        Debug.Log("Cam Pos: " + Camera.main.transform.position);

        if (currentIndex > TriggerStrings.Length)
            return;

        if (currentIndex == TriggerStrings.Length)
        {
            TutorialManager.Singleton.TutorialPause = false;
            TutorialManager.Singleton.PopUp.FinalDismissPopUp();
            currentIndex++;
            return;
        }

        // Arrows stay visible for the first pop-up and are hidden from the second on.
        if (currentIndex != 0)
        {

            foreach (var arrow in Arrows)
            {
                arrow.SetActive(false);
            }
        }

        TutorialManager.Singleton.TutorialPause = true;
        TutorialManager.Singleton.PopUp.ShowPopUp(TriggerStrings[currentIndex]);
        currentIndex++;
    }
}
