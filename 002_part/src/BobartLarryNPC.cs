using System.Collections;
using UnityEngine;

/// <summary>
/// HQ NPC standing on a fixed tile (the upgrade NPC, and the boss-chapter NPC who appears after
/// missions). During the HQ walkthrough, reaching the upgrade NPC while no prompt is up moves the
/// walkthrough on instead of opening the chat.
/// </summary>
public class BobartLarryNPC : MenuTriggerDetection
{
    public GameObject StandingTile;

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
