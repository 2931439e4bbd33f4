using System.Collections;
using UnityEngine;

/// <summary>
/// The HQ mission NPC: her menu (ObjectToEnable) is the mission select. During the HQ walkthrough,
/// reaching her while no prompt is up (her collider is off until the walkthrough sends the player
/// back to her) moves the walkthrough on instead of opening the chat.
/// </summary>
public class NicoleMissionNPC : MenuTriggerDetection
{
    private bool tutorialStepDone;

    protected override IEnumerator OpenChatWindow()
    {
        TutorialManager manager = TutorialManager.Singleton;
        if (!tutorialStepDone && manager && manager.PlayingHQTut && manager.CurrentTrigger is HqTrigger
            && !(manager.HQPopUp && manager.HQPopUp.gameObject.activeSelf))
        {
            tutorialStepDone = true;
            return TutorialStep();
        }

        SetTalking();
        return base.OpenChatWindow();
    }

    private IEnumerator TutorialStep()
    {
        while (PlayerStateController.Player.Follower.IsPathOrMoveInProgress())
        {
            yield return null;
        }

        if (FaceLeft)
            PlayerStateController.Player.FaceLeft();
        else
            PlayerStateController.Player.FaceRight();

        Closed = false;
        SetTalking();
        TutorialManager.Singleton.CurrentTrigger.UpdateTutorial();
    }

    public void SetTalking()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
            animator.Play("Talk");
    }

    public override void ResetAnimationToIdle()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
            animator.Play("Idle");
    }
}
