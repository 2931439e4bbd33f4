using UnityEngine;

/// <summary>
/// Class for controlling a character animator with code.
/// </summary>
public class CharacterAnimController : MonoBehaviour
{
	// Hashes of animator parameters
	private int combatParam;
	private int movingParam;

	// Used for cycling through the attack animations
	private int currentAttackIndex = 1;

	//the character animator
	private Animator animator = null;

	// Health bar backing, flipped along with the character
	public GameObject HpBarBacking = null;

	// This is not very robust, but it works
	public AnimEventDetector eventDetector = null;

	// used in orks - the move arrow overlaps the exclamation point and we want to move it
	public bool MoveMarker = false;

	public bool Player = false;

	// Added this to counteract enemies being flipped improperly, but that means we
	//  need to have uninterrupted animator transform scale changes (e.g. no multiple AnimatorFollowers)
	private float startXScale = 1f;

	private float blinkTime = 0;

	private float startHpXScale = 1f;

	// Skelly, tutorial ork, and necrotank have just one "Attack" but the rest have several attacks to cycle through
	[System.NonSerialized]
	public bool hasSecondAttackAnim = false;

	/// <summary>
	/// Called when object awakes
	/// </summary>
	void Awake()
	{
		//get the animation controller
		animator = GetComponentInChildren<Animator>();
		// This replaces any detector assigned in the inspector with the one on the animator's
		// object.
		eventDetector = animator.GetComponent<AnimEventDetector>();

		combatParam = Animator.StringToHash("Combat");
		movingParam = Animator.StringToHash("Moving");

		Play("Idle");

		if (HpBarBacking)
		{
			startHpXScale = HpBarBacking.transform.localScale.x;
		}

		startXScale = 1f;

		hasSecondAttackAnim = animator.HasState(0, Animator.StringToHash("Attack2"));
	}

	public void SetPauseForTutorial(bool on)
	{
		BakedAnimChooser chooser = animator.GetComponent<BakedAnimChooser>();
		if (chooser != null)
		{
			chooser.PauseForTutorial = on;
		}
	}

	public void OnCharacterChanged(GameObject charObject)
	{
		// Read the facing from the old animator before swapping, so the new character object can
		// be turned to the same side.
		bool wasFacingLeft = IsFacingLeft();

		animator = charObject.GetComponent<Animator>();
		eventDetector = animator.GetComponent<AnimEventDetector>();

		if (wasFacingLeft)
		{
			FaceLeft();
		}
		else
		{
			FaceRight();
		}

	}

	private void Update()
	{
		// The timer only advances while the player is idle and not moving. It is reset only after
		// a blink.
		if (Player && IsInState("Idle") && !animator.GetBool(movingParam))
		{
			blinkTime += Time.deltaTime;
			if (blinkTime > 5)
			{
				Play("Blink");
				blinkTime = 0;
			}
		}
	}

	public virtual void SetMoving(bool moving)
	{
		animator.SetBool(movingParam, moving);
	}

	public void ResetToIdleIfInState(string state)
	{
		// Only the current state is checked here, so a transition that is still heading into the
		// state does not trigger the reset.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName(state))
		{
			animator.Play("IdleDecider");
		}
	}

	/// <summary>
	/// Perform a state check on the animator
	/// </summary>
	/// <param name="state">State to check</param>
	/// <returns></returns>
	public bool IsInState(string state)
	{
		// The next state also counts, so this is true while a transition into the state is still
		// blending.
		return animator.GetCurrentAnimatorStateInfo(0).IsName(state) ||
			animator.GetNextAnimatorStateInfo(0).IsName(state);
	}

	/// <summary>
	/// Play an animation given a name
	/// </summary>
	/// <param name="state">Name of animation to play</param>
	public void Play(string state)
	{
		animator.Play(state);
	}

	/// <summary>
	/// Cross fade to a new animation given a name
	/// </summary>
	/// <param name="state">Name of animation to play</param>
	/// <param name="transitionTime">Time to transition</param>
	public void CrossFade(string state, float transitionTime)
	{
		animator.CrossFade(state, transitionTime);
	}

	public bool IsFacingLeft()
	{
		// Facing left is shown by a negative X scale on the animator's transform.
		return animator.transform.localScale.x < 0;
	}

	public void FaceLeft()
	{
		Vector3 newScale = animator.transform.localScale;
		// The X scale is set from startXScale, not by negating the current value, so calling
		// FaceLeft twice still faces left.
		newScale.x = -startXScale;

		if (HpBarBacking)
		{
			HpBarBacking.transform.localScale = new Vector3(-startHpXScale, HpBarBacking.transform.localScale.y, HpBarBacking.transform.localScale.z);
		}

		animator.transform.localScale = newScale;

		EnemyStateController fixer = GetComponent<EnemyStateController>();
		if (fixer)
		{

			Animator exclamationMark = fixer.ExclamationMark;

			// Move the marker since the move arrow overlaps it

			if (exclamationMark)
			{
				if (MoveMarker)
				{
					exclamationMark.transform.localPosition = new Vector3(.17f,
						exclamationMark.transform.localPosition.y, 0);
				}
			}
		}
	}

	public void FaceRight()
	{
		Vector3 newScale = animator.transform.localScale;
		newScale.x = startXScale;

		if (HpBarBacking)
		{
			HpBarBacking.transform.localScale = new Vector3(startHpXScale, HpBarBacking.transform.localScale.y, HpBarBacking.transform.localScale.z);
		}

		animator.transform.localScale = newScale;

		EnemyStateController fixer = GetComponent<EnemyStateController>();
		if (fixer)
		{
			Animator exclamationMark = fixer.ExclamationMark;

			if (exclamationMark)
			{
				if (MoveMarker)
				{
					exclamationMark.transform.localPosition = new Vector3(-.09f,
						exclamationMark.transform.localPosition.y, 0);
				}
			}
		}
	}

	public void SetCombatStance(bool inCombat)
	{
		animator.SetFloat(combatParam, inCombat ? 1 : 0);
	}

	public bool GetCombatStance()
	{
		// Any value above 0.5 counts as combat, so a blended Combat value counts once it is past
		// halfway.
		return animator.GetFloat(combatParam) > 0.5f;
	}

	/// <summary>
	/// Event: A movement is about to take place.
	/// </summary>
	public void MovementStarted()
	{
		SetMoving(true);
		Play("Walk");
	}

	public void Ability(bool normal = true)
	{
		if (normal)
			Play("Ability_Normal");
		else
			Play("Ability_RazzleDazzle");
	}

	/// <summary>
	/// Play an attack animation.
	/// </summary>
	/// <param name="direction">Direction of the attack.</param>
	/// <param name="fixedAttackIndex">Whether to use a specific attack animation.</param>
	public void Attack(Vector3 direction, bool fixedAttackIndex, bool CriticalAttack = false)
	{
		if (fixedAttackIndex == false)
		{
			Play("Attack" + currentAttackIndex.ToString());

			++currentAttackIndex;

			// Attacks cycle Attack1, Attack2, Attack3 and then wrap, so four calls play 1, 2, 3,
			// 1.
			if (currentAttackIndex == 4)
			{
				currentAttackIndex = 1;
			}

		}
		else
		{
			if (!CriticalAttack)
			{
				Play("Attack");
			}
			else
			{
				// A critical attack falls back to "Attack" when the animator has no Attack2 state
				// on layer 0.
				if (hasSecondAttackAnim)
					Play("Attack2");
				else
					Play("Attack");
			}
		}
	}
}
