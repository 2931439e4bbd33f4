/*
 * Base Unity component for a turn-based combat character. It tracks a NORMAL or COMBAT state and
 * keeps four per-side lists of adjacent foes, filled by EnemyDetector calls. CheckCombatStance
 * turns those lists into isInCombat and the animation stance, and MovementEnded then picks
 * CurrentState from it. TakeDamage lowers health and either runs the death teardown or plays hit
 * effects, then always shows floating damage text. AnimateDamageText places, tints and schedules
 * the fade of that text, and sets flags that Update reads to move it in a bouncing arc.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;
using GAF.Core;

public class CharacterStateController : MonoBehaviour
{
	/// <summary>
	/// Seconds of the full-height bounce phase; Update moves the text at half height from here
	/// until 1.5 seconds.
	/// </summary>
	private const float BOUNCE_TIME = .75f;

	public enum State
	{
		NORMAL,
		COMBAT
	}
	
	[Serializable]
	public struct CharacterStats
	{
		public const int MissChancePercent = 10;
		public const float DamageVariation = 0.3f;

		public int CurrentLevel;
		//moves with current level
		public int MaxHealth;
		public int MaxTechPoints;
		public int AttackDamage;
		public int Defense;
		
		/// <summary>
		/// Range(0,100) yields 0..99, so with allowMiss the ten values 0..9 return a miss of 0. For
		/// AttackDamage 10, variation is ceil(3.0)=3 and the exclusive int upper bound 14 gives
		/// 7..13; Max clamps any negative result to 0.
		/// </summary>
		public int GetRandomAttackDamage(bool allowMiss = true)
		{
			if (allowMiss && UnityEngine.Random.Range(0, 100) < MissChancePercent)
				return 0;
			int variation = (int)Mathf.Ceil(AttackDamage * DamageVariation);
			return Mathf.Max(0, UnityEngine.Random.Range(AttackDamage - variation, AttackDamage + variation + 1));
		}
	}

	public State CurrentState;

	public CharacterStats[] Stats;
	
	public Text DamageText;
    public Text SecondDamageText;
    public SpriteRenderer Shadow;
    public HealthPoints CharacterHP;
    public Sprite losHighlightGraphic;
    public CharacterStateController targetFoe;

	public bool Detectable = true;
	public bool attackEnemiesFacingAway = true;

	/// <summary>
	/// Equals the total entries across adjacentFoesByLocation, since Increment and Decrement change
	/// both together.
	/// </summary>
	[NonSerialized]
	public int adjacentFoes;
	/// <summary>
	/// One list per EnemyDetector.FoeLocation, indexed by its int value and created in Awake.
	/// </summary>
	protected List<CharacterStateController>[] adjacentFoesByLocation;
	protected List<EnemyDetector> trackedDetectors = new List<EnemyDetector>();
	/// <summary>
	/// When set, CombatIdleEntered attacks toward this position once and then clears it.
	/// </summary>
	protected Vector3? attackOnceCombatIdle;
	protected Vector3 offset;
	public bool isInCombat;
	protected ParticleSystem hitEffect;

    /// <summary>
    /// Set by AnimateDamageText and read by Update; each timer advances by the frame delta.
    /// </summary>
    private bool bounceText;
    private bool bounceSecondText;
    private float bounceTime;
    private float bounceSecondTime;
    /// <summary>
    /// Vertical speed scale of the bouncing text in canvas units per second; sideways drift uses a
    /// tenth of it.
    /// </summary>
    private float fMagnitude = 1000.0f;
    /// <summary>
    /// Always -1 or +1 once AnimateDamageText has run; the second text moves by its negation.
    /// </summary>
    private int textDirection = 1;
    private SpriteRenderer Sprite;
	
	public float criticalHitChance = 0.05f;
	
	/// <summary>
	/// Facing is read before and after the turn, and PathFollower.JustTurned runs only when it
	/// actually changed, so asking to face the current side does nothing more.
	/// </summary>
	public virtual void FaceLeft()
	{
		bool wasFacingLeft = GetComponent<CharacterStateController>().IsFacingLeft();
		GetComponent<CharacterAnimController>().FaceLeft();
		if(IsFacingLeft() != wasFacingLeft)
		{
			GetComponent<PathFollower>().JustTurned();
		}
	}
	public virtual void FaceRight()
	{
		bool wasFacingLeft = GetComponent<CharacterStateController>().IsFacingLeft();
		GetComponent<CharacterAnimController>().FaceRight();
		if(IsFacingLeft() != wasFacingLeft)
		{
			GetComponent<PathFollower>().JustTurned();
		}
	}

	/// <summary>
	/// The four lists must exist before any detector reports a foe, so they are built here rather
	/// than in Start.
	/// </summary>
	protected virtual void Awake()
	{
		adjacentFoesByLocation = new List<CharacterStateController>[4];
		adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.FRONT_LEFT] = new List<CharacterStateController>();
		adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.FRONT_RIGHT] = new List<CharacterStateController>();
		adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_LEFT] = new List<CharacterStateController>();
		adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_RIGHT] = new List<CharacterStateController>();

		Sprite = GetComponent<SpriteRenderer>();

		SetDamageTextSize();
	}

    public void SetDamageTextSize()
    {
    }
	
	/// <summary>
	/// hitEffect is looked up only when CharacterHP is assigned; the surviving-hit branch of
	/// TakeDamage uses both.
	/// </summary>
	protected virtual void Start()
	{
		CurrentState = State.NORMAL;

		if (CharacterHP)
        {
			CharacterHP.SetUpHealthDisplay();
			hitEffect = GetComponentInChildren<ParticleSystem>();
        }
	}

    public void IncrementHP(int value)
    {
        CharacterHP.IncrementHealth(value);
    }

	public virtual void AddTrackedDetector(EnemyDetector d)
	{
		trackedDetectors.Add(d);
	}
	public virtual void RemoveTrackedDetector(EnemyDetector d)
	{
		trackedDetectors.Remove(d);
	}

	protected virtual void InItDeath()
	{
		
	}

	public virtual void TpDrain(int drainValue, Vector3 distance, bool showCrit = false)
	{
	}

	public virtual void GoldSteal(CharacterStateController attacker, int goldSteal, int damage, Vector3 distance)
	{
		
	}

	/// <summary>
	/// A return of 0 from DecrementHealth is treated as death.
	/// </summary>
	public virtual void TakeDamage(CharacterStateController attacker, int damage, bool showCrit = false)
	{
		if(CharacterHP.DecrementHealth(damage) == 0)
		{
			GetComponent<CharacterAnimController>().Play("PassOut");
			InItDeath();
			GetComponent<PathFollower>().Died();

            // Loops over a copy so the iteration holds if an exit callback changes
            // trackedDetectors, as RemoveTrackedDetector does.
            EnemyDetector[] trackedDetectorsCopy = new EnemyDetector[trackedDetectors.Count];
            trackedDetectors.CopyTo(trackedDetectorsCopy);
            foreach (EnemyDetector ed in trackedDetectorsCopy)
            {
                ed.OnTriggerExit2D(GetComponent<Collider2D>()); // Removes any enemy detectors of dead character
            }

            SpikeTrap[] spikeTraps = SpikeTrap.SpikeTraps.ToArray();
            foreach (SpikeTrap s in spikeTraps)
            {
                s.OnTriggerExit2D(GetComponent<Collider2D>());
            }

            // Cleared afterwards in case any detector did not remove itself.
            trackedDetectors.Clear();
            foreach(EnemyDetector d in GetComponentsInChildren<EnemyDetector>())
            {
                d.OwnerDied();
            }
			
			
			// Destroyed only after the exit calls above, which still pass this collider.
			Destroy(GetComponent<Collider2D>());
			Destroy(GetComponent<Rigidbody2D>());
		}
		else
		{
			// A damage of 0 is a miss: no hurt animation or particles, but the camera still gets a
			// partial shake.
			if (damage > 0)
			{
				
				GetComponent<CharacterAnimController>().Play("TakeDamage");
				hitEffect.Play();

                if (showCrit)
                {
                    PlayerStateController.Player.HitCriticalParticle.transform.position = hitEffect.transform.position;
                    PlayerStateController.Player.HitCriticalParticle.Play();
                }
                else
                {
                    PlayerStateController.Player.HitParticle.transform.position = hitEffect.transform.position;
                    PlayerStateController.Player.HitParticle.Play();
                }
			}

			CameraShake(showCrit && damage > 0);
		}
		AnimateDamageText();
		
		// A critical hit plays both the CRIT and the HIT sound; a hit of 0 plays only MISS.
		if(damage > 0)
		{
			if(showCrit)
				AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.CRIT);
			AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.HIT);
		}
		else
			AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MISS);
	}

    /// <summary>
    /// A null textToAnimate falls back to DamageText; if that is null too, nothing happens.
    /// </summary>
    public void AnimateDamageText(bool green = false, Text textToAnimate = null)
    {
        if (textToAnimate == null)
        {
            textToAnimate = DamageText;
        }

        if(textToAnimate != null)
        {
			textToAnimate.gameObject.SetActive(true);
			RectTransform canvasRect = textToAnimate.canvas.GetComponent<RectTransform>();
			
			Vector3 WorldObject_ScreenPosition = Camera.main.WorldToViewportPoint(transform.position);
			// Viewport 0..1 becomes an offset from the canvas centre: x 0.5 on an 800-wide canvas
			// gives 0.5*800 - 400 = 0.
			textToAnimate.rectTransform.anchoredPosition = new Vector2(WorldObject_ScreenPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f, 
							                                           WorldObject_ScreenPosition.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

            Color newColor = Color.white;
            if (green == false)
            {
				newColor = textToAnimate.color;
            }
            else
            {
                newColor = Color.green;
            }
			// Alpha is forced back to 1 because the previous fade left it at 0.
			newColor.a = 1;
			textToAnimate.color = newColor;

            // Range(-1,2) yields -1, 0 or 1; the loop rerolls 0 so the drift is never straight up.
            textDirection = UnityEngine.Random.Range(-1, 2);
            while (textDirection == 0)
                textDirection = UnityEngine.Random.Range(-1, 2);

            if (textToAnimate == SecondDamageText)
            {
                bounceSecondText = true;
                bounceSecondTime = 0.0f;
                // textDirection is shared, so this makes the second text drift +1 in Update and
                // also turns any first text still bouncing to -1.
                textDirection = -1;
            }
            else
            {
                bounceText = true;
                bounceTime = 0.0f;
            }

			// Killing old tweens restarts the timing on every hit: a 1.5 s hold, then a 0.2 s
			// fade.
			textToAnimate.DOKill();
			Sequence mySequence = DOTween.Sequence();
			mySequence.AppendInterval(1.5f);
			mySequence.Append(textToAnimate.DOFade(0, 0.2f));
            if (green == true)
            {
			    // A zero-duration tween leaves green text red and transparent, so the next
			    // non-green call starts from red with alpha restored.
			    mySequence.Append(textToAnimate.DOColor(Color.red - new Color(0, 0, 0, 1), 0));
            }
        }
    }

	protected void ResetDamageText()
	{
		if (DamageText != null)
		{
			DamageText.DOKill();
			DamageText.gameObject.SetActive(false);
		}
	}

	public virtual void CameraShake(bool fullShake)
	{
	}
	
	//start over on the new turn
	public virtual void StartTurn()
	{
		GetComponent<CharacterAnimController>().ResetToIdleIfInState("Defend");
	}
	
	public virtual void TurnEnded()
	{
	}
	
	public virtual void MovementStarted()
	{
		GetComponent<CharacterAnimController>().MovementStarted();
	}

	/// <summary>
	/// Uses a 0.5-unit margin: facing right at x=3, a target at 2.4 counts as behind and one at 2.6
	/// does not. A null or undetectable target gives false.
	/// </summary>
	public virtual bool IsTargetEnemyBehind()
	{
        if(targetFoe != null && targetFoe.Detectable)
        {
		    if (!GetComponent<CharacterAnimController>().IsFacingLeft())
		    {
			    if (targetFoe.transform.position.x < transform.position.x - .5f)
				    return true;
		    }
		    if (GetComponent<CharacterAnimController>().IsFacingLeft())
		    {
			    if (targetFoe.transform.position.x > transform.position.x + .5f)
				    return true;
		    }
        }
		return false;
	}
	
	public virtual void MovementEnded(bool didMove)
	{
		GetComponent<CharacterAnimController>().SetMoving(false);
        if(GameTurnController.Singleton)
        {
            // Runs before the state choice below, which reads isInCombat.
            GameTurnController.Singleton.CheckAllCombatStances();
        }
		if(isInCombat && targetFoe != null && targetFoe.Detectable)
		{
			CurrentState = State.COMBAT;
		}
		else
		{
			CurrentState = State.NORMAL;
		}
	}
	
	public virtual void CombatIdleEntered()
	{
		CurrentState = State.COMBAT;
		if(attackOnceCombatIdle.HasValue)
		{
			GetComponent<CharacterAnimController>().Attack(attackOnceCombatIdle.Value, true);
			attackOnceCombatIdle = null;
		}
	}

	/// <summary>
	/// The Contains guard makes a repeated report a no-op, keeping adjacentFoes in step with the
	/// lists. A foe reported at two locations counts twice.
	/// </summary>
	public virtual void IncrementAdjacentFoes(EnemyDetector.FoeLocation location, CharacterStateController foe)
	{
		if(!adjacentFoesByLocation[(int)location].Contains(foe))
		{
			++adjacentFoes;
			adjacentFoesByLocation[(int)location].Add(foe);
		}
	}
	public virtual void DecrementAdjacentFoes(EnemyDetector.FoeLocation location, CharacterStateController foe)
	{
		if(adjacentFoesByLocation[(int)location].Contains(foe))
		{
			--adjacentFoes;
			adjacentFoesByLocation[(int)location].Remove(foe);
		}
	}
	/// <summary>
	/// Each list is copied so the action may add or remove foes; entries equal to null, which
	/// includes destroyed Unity objects, are skipped.
	/// </summary>
	public void ApplyToAdjacentFoes(Action<CharacterStateController> action)
	{
		foreach(List<CharacterStateController> list in adjacentFoesByLocation)
		{
			//copy the array since it's possible for it to change
			CharacterStateController[] listCopy = list.ToArray();
			foreach(CharacterStateController c in listCopy)
			{
				if(c != null)
					action.Invoke(c);
			}
		}
	}

	public virtual void AttackAnimDone()
	{
		GameTurnController.Singleton.EndTurn(true);
	}

	public virtual bool IsFacingLeft()
	{
		return GetComponent<CharacterAnimController>().IsFacingLeft();
	}

	/// <summary>
	/// No adjacent foes or a stealth mission always clears combat, and any foe at a front location
	/// always sets it.
	/// </summary>
	public virtual void CheckCombatStance()
	{
		if(adjacentFoes > 0 && !GameTurnController.Singleton.StealthMission)
		{
			if(adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.FRONT_LEFT].Count > 0 || adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.FRONT_RIGHT].Count > 0)
			{
				isInCombat = true;
			}
			else
			{
				// A foe at a back location only counts when this character faces that side. Only
				// the first foe in that list is checked for the direction it faces. Combat already
				// under way goes on only with a targeted foe still at a back location.
				isInCombat = isInCombat && targetFoe != null && (adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_LEFT].Contains(targetFoe) || adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_RIGHT].Contains(targetFoe));
				// Example: facing left, with attackEnemiesFacingAway false and the first BACK_LEFT
				// foe facing right, combat starts; if that foe faces left, only the targetFoe rule
				// above can keep it.
				if(adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_LEFT].Count > 0 &&IsFacingLeft())
				{
					if(attackEnemiesFacingAway || !adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_LEFT][0].IsFacingLeft())
						isInCombat = true;
				}
				if(adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_RIGHT].Count > 0 && !IsFacingLeft())
				{
					if(attackEnemiesFacingAway || adjacentFoesByLocation[(int)EnemyDetector.FoeLocation.BACK_RIGHT][0].IsFacingLeft())
						isInCombat = true;
				}
			}
		}
		else
			isInCombat = false;

		// The stance is pushed to the animator on every call, even when isInCombat did not change.
		GetComponent<CharacterAnimController>().SetCombatStance(isInCombat);
	}
	
	/// <summary>
	/// sin(t*5) is positive until about t=0.63 s, so the text rises and then falls before
	/// BOUNCE_TIME. After that it moves at half height until 1.5 s and then stops.
	/// </summary>
	protected virtual void Update()
    {
        if (bounceText == true && bounceTime < BOUNCE_TIME)
        {
            DamageText.rectTransform.anchoredPosition += Vector2.up * (Mathf.Sin(bounceTime * 5.0f) * fMagnitude) * Time.deltaTime;
            DamageText.rectTransform.anchoredPosition += new Vector2(1 * (float)textDirection, 0) * fMagnitude * 0.1f * Time.deltaTime;

            bounceTime += Time.deltaTime;
        }
        else if (bounceText == true && bounceTime > BOUNCE_TIME && bounceTime < 1.5)
        {
            DamageText.rectTransform.anchoredPosition += Vector2.up * (Mathf.Sin(bounceTime * 5.0f) * (fMagnitude / 2)) * Time.deltaTime;
            DamageText.rectTransform.anchoredPosition += new Vector2(1 * (float)textDirection, 0) * fMagnitude * 0.1f * Time.deltaTime;
            bounceTime += Time.deltaTime;
        }

        if (SecondDamageText != null)
        {
            int damageTextDirection = -textDirection;
            if (bounceSecondText == true && bounceSecondTime < BOUNCE_TIME)
            {
                SecondDamageText.rectTransform.anchoredPosition += Vector2.up * (Mathf.Sin(bounceSecondTime * 5.0f) * fMagnitude) * Time.deltaTime;
                SecondDamageText.rectTransform.anchoredPosition += new Vector2(1 * (float)damageTextDirection, 0) * fMagnitude * 0.1f * Time.deltaTime;

                bounceSecondTime += Time.deltaTime;
            }
            else if (bounceSecondText == true && bounceSecondTime > BOUNCE_TIME && bounceSecondTime < 1.5)
            {
                SecondDamageText.rectTransform.anchoredPosition += Vector2.up * (Mathf.Sin(bounceSecondTime * 5.0f) * (fMagnitude / 2)) * Time.deltaTime;
                SecondDamageText.rectTransform.anchoredPosition += new Vector2(1 * (float)damageTextDirection, 0) * fMagnitude * 0.1f * Time.deltaTime;
                bounceSecondTime += Time.deltaTime;
            }
        }
    }
	
	public void LateUpdate()
	{
        if (Sprite != null)
        {
			// Lower y draws in front: y=2 gives sortingOrder -102.
			Sprite.sortingOrder = Mathf.RoundToInt(-(gameObject.transform.position.y + 100));
        }

		// The shadow scales by 100 rather than offsetting, so y=2 gives -200; Shadow must be
		// assigned.
		Shadow.sortingOrder = Mathf.RoundToInt(-(gameObject.transform.position.y) * 100);
	}
}
