/*
 * Acts as the delivery point of a find-and-deliver mission: looting it adds one delivery to the
 * current objective, and once the objective reports completion it shows its received look and ends
 * the mission. Until then the player is told to retrieve data or find intel, depending on whether
 * the objective is the timed kind.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DunGen;

public class ObjectiveReciever : LootableObjectObjective
{
    public Sprite RecievedData;
    public Animator AnimationController;
    public string AnimName;
    public GameObject SelectTargetIcon;

    /// <summary>
    /// Flips the marker's active state, so on completion it is hidden only if it was showing.
    /// </summary>
    public void ToggleTarget() {
        if (SelectTargetIcon.activeSelf) {
            SelectTargetIcon.SetActive(false);
        } else {
            SelectTargetIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Does nothing for other objective types, and the coroutine finishes after one frame either
    /// way.
    /// </summary>
    protected override IEnumerator LootAnimation()
    {
        if (ObjectiveController.Singleton.CurrentObjective is FindAndDeliverObjective)
        {
            FindAndDeliverObjective objective = (FindAndDeliverObjective)ObjectiveController.Singleton.CurrentObjective;
            objective.IncrementDeliveryCompletion();
            if (objective.CheckObjectiveComplete())
            {
                ToggleTarget();
                if (AnimationController) {
                    AnimationController.Play(AnimName);
                }
                else {
                    // Without an animator, the received look is a plain sprite swap.
                    GetComponent<SpriteRenderer>().sprite = RecievedData;
                }
                
                LootCollected.Singleton.MissionComplete.MissionComplete();
            }
            else if (ObjectiveController.Singleton.CurrentObjective is FindAndDeliverTimedObjective)
            {
                PlayerStateController.Player.PlayerTurnNotifier.ShowPathBlocked(TranslationManager.TranslationType.RETRIEVE_DATA, 2);
            }
            else
            {
                PlayerStateController.Player.PlayerTurnNotifier.ShowPathBlocked(TranslationManager.TranslationType.FIND_INTEL, 2);
            }
        }

        yield return null;
    }
}
