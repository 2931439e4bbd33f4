using UnityEngine;

public class AnimStateCallback : StateMachineBehaviour
{
	// Which Animator state is given to the character states to listen for
	public string ID;

	// Name of function to call on the target once the state reaches EventMethodTime
	public string EventMethodName;

	// Right before this time in the animation cycle is about when the event method should be called
	public float EventMethodTime;

	public string AnimNameLookup;

	/// <summary>
	/// Normalized time from the last update; reset to zero on entry so each entry can fire again.
	/// </summary>
	private float previousTime;

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Check if the the state finished
		if (!string.IsNullOrEmpty(EventMethodName) &&
		    stateInfo.normalizedTime >= EventMethodTime && previousTime < EventMethodTime)
		{
			// Covers an event time crossed on the exit frame itself, so the message is not lost.
			animator.SendMessage(EventMethodName);
		}

		// Special cases:

		// After the player is done with their attack, they return to their previous controller and need to blend back
		CharacterStateController cont = animator.GetComponentInParent<CharacterStateController>();
		if (cont != null && ID == "Attack")
		{
			cont.AttackAnimDone();
		}
	}
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// When a character enters the combat idle, they update facing and combat tell
		CharacterStateController cont = animator.GetComponentInParent<CharacterStateController>();
		if (cont != null && ID == "CombatIdle")
		{
			cont.CombatIdleEntered();
		}

		previousTime = 0.0f;
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		// Check if the event time was just passed
		if (!string.IsNullOrEmpty(EventMethodName))
		{
			// Fires once per entry: with EventMethodTime 0.5, previous 0.45 and current 0.52 it
			// sends; later frames see previous above 0.5.
			if (animatorStateInfo.normalizedTime >= EventMethodTime && previousTime < EventMethodTime)
			{
				animator.SendMessage(EventMethodName);
			}

			previousTime = animatorStateInfo.normalizedTime;
		}
	}
}
