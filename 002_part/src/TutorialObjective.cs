/*
 * A collect objective for the tutorial. When every item is collected, it resets the count, shows
 * the finishing pop-up, plays the completion animation, pauses the game and marks the mission
 * complete; otherwise it updates the mission tutorial step.
 */
using UnityEngine;

public class TutorialObjective : CollectObjective
{
    public string TriggerString;

    public override bool CheckObjectiveComplete()
    {
        if (numberCollected == NumberToCollect)
        {
            

            numberCollected = 0;

            TutorialManager.Singleton.PopUp.SetButtonToFinish();
            TutorialManager.Singleton.PopUp.ShowPopUp(TriggerString);

            PlayerStateController.Player.GetComponent<CharacterAnimController>().Play("MissionComplete");
            PauseMenu.Paused = true;
            MissionCompleteUI.MissionCompleted = true;
            
            return true;
        }
        else {
            TutorialManager.Singleton.UpdateCurrentTutorial(TutorialManager.TutorialType.MISSION);
        }
        return false;
    }
}
