/*
 * Drives one enemy's turn-based behaviour. It scales the enemy's stats to the chapter and mission
 * level, builds a patrol route on the A* grid, and moves the enemy through patrol, alert, search
 * and attack states when its line-of-sight trigger reports the player. Start calls Setup unless a
 * stealth mission objective is active, and Setup registers the enemy with GameTurnController
 * through AddToEnemyList. Each turn, StartTurn gives PathFollower a target or ends movement.
 * MovementEnded then either queues an attack, which is resolved in an animation hit callback, or
 * ends the turn. In stealth missions RestartTurn chains the enemy's turns on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using Pathfinding;

public class EnemyStateController : CharacterStateController
{
    /// <summary>
    /// Floor for hits shown as critical: in TakeDamage, a critical of 3 is raised to 6 before boost
    /// and defend scaling.
    /// </summary>
    public static int minCriticalDamage = 6;

	[Header("Enemy Specific")]
	public CharacterStats[] IncreaseValues;
	public int[] LevelOffset;
	public ParticleSystem DeathParticles;
	public float DeathParticleXOffset = 1f;
	public int BaseDifficultyIncrease = 10;
	public int LevelOfBaseIncrease = 3;
	public int BaseIncreaseAmount = 5;
	public Animator ExclamationMark;
	public RectTransform EnemyUIPrefab;
	public GameObject ObjectiveItem;

	public bool Tank = false;

	[HideInInspector]
	public List<EnemyStateController> SurroundingEnemies = new List<EnemyStateController>();

	// for defeat enemies object and seek and destroy object, enemies get collected
	public GameObject Target;
	public GameObject SelectTargetIcon;
	/// <summary>
	/// Kept active, and turned along with the enemy, only in stealth missions; Setup destroys it
	/// otherwise.
	/// </summary>
	public StealthMissionCollisonDetection StealthMissionZone;
	public GameObject LOSAnimator;

	/// <summary>
	/// Rounded tile distance on either axis beyond which StartTurn drops an attacking enemy back to
	/// PATROL.
	/// </summary>
	public int detectionRange = 2;
	/// <summary>
	/// Reset to numTurnsToWaitAfterSearch when the enemy is first alerted; StartTurn lowers it once
	/// for each turn the enemy stands on lastKnownPosition.
	/// </summary>
	public int turnsLeftInSearchLocation;
	public int numTurnsToWaitAfterSearch = 2;
	public float StealthSpeed = 1f;

	public Sprite QuestionMark;

	public Vector3 TargetStartSize;

	/// <summary>
	/// When set, MovementEnded does not start RestartTurn in stealth missions.
	/// </summary>
	public bool EnemyFreeze = false;

	// if there is a stealth mission, the following will need to get filtered throught the mission manager
	public List<Vector3> StealthMissionPatrolSequence = null;

	public GameObject Eye;
	public bool TpDrainer = false;
	public bool GemStealer = false;
	public BluePrints BluePrintPrefab;

	// which symbol an enemy has
	public enum PatrolStyle {LINE, TRIANGLE, SQUARE, STEALTH};
	private Vector3 startPosition;
	/// <summary>
	/// Cleared by FindPatrolPoint; while true, PatrolPathDone sends the enemy toward the second
	/// patrol point as soon as a route is kept.
	/// </summary>
	private bool startPathingOncePatrollingReady = false;

	// index for what cell within the patrol
	private int patrolSegment = 0;
	/// <summary>
	/// The node under the enemy when routes were requested. It is made walkable for the requests
	/// and blocked again once every candidate has reported, provided the enemy still stands on it.
	/// </summary>
	private GraphNode patrolStartNode = null;

	// the outline for the enemy's patrol path
    private PatrolPath patrolPath = null;
    public PatrolStyle patrolStyle = PatrolStyle.SQUARE;

    // best pattern path length so far
	public int bestLength = 9999;
    // when needing to test all 4 symbol senarios, decrement this.
	private int patrolPathsPending = -1;

    // number of cells to traverse with a pattern
	public int NumPatrolCells = 3;

    // for the level of an enemy's alertness to the player
	private enum AlertState {PATROL, ALERT, SEARCH, ATTACK};
	/// <summary>
	/// PlayerDetected moves PATROL to ALERT and SEARCH to ATTACK. StartTurn turns ALERT into
	/// SEARCH, turns any state into ATTACK when a detectable player is adjacent, and returns to
	/// PATROL when the player is out of range or the search turns run out.
	/// </summary>
	private AlertState alertState;

    // where an enemy saw the player last
	private Vector3 lastKnownPosition;

    // if an enemy has received an alert, mark the attempt
	private bool playerSeenMoveAttempted = false;
	/// <summary>
	/// Set by MovementEnded when an ALERT enemy switches to SEARCH; Update clears it on the next
	/// frame and paths to lastKnownPosition.
	/// </summary>
	private bool scheduleNewPathSearch = false;

	private EnemyLineOfSightTrigger lineOfSightDetector;
	private EnemyStatusEffects statusEffects;
	private SpriteRenderer exclamationMarkSprite;

	/// <summary>
	/// Outside stealth missions, each EnemyLineOfSightTrigger child, inactive ones included, is
	/// unparented, linked back to this enemy and stored; if there are several, the last one found
	/// is kept. In stealth missions, or with no GameTurnController, the triggers are disabled
	/// instead. Awake and AddToEnemyList both call this, and triggers detached by the first call
	/// are no longer children, so the second call does not find them and the stored trigger stays.
	/// </summary>
	public void SetupLineOfSight() {
		foreach (EnemyLineOfSightTrigger trigger in GetComponentsInChildren<EnemyLineOfSightTrigger>(true)) {
			if (GameTurnController.Singleton && !GameTurnController.Singleton.StealthMission) {
				trigger.transform.parent = null;
				trigger.owner = GetComponent<EnemyStateController>();
				lineOfSightDetector = trigger;
			} else {
				trigger.gameObject.SetActive(false);
			}
		}
	}

	protected override void Awake()
    {
        base.Awake();

		SetupLineOfSight();
	}

	/// <summary>
	/// Being in combat, or being in any alert state other than PATROL, counts as aware.
	/// </summary>
	public bool IsAwareOfPlayer()
	{
		if (isInCombat) {
			return true;
		}
		if (alertState == AlertState.PATROL) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Ignored while the player is not Detectable. From PATROL the enemy becomes ALERT, the search
	/// countdown resets, and a question mark bounces in and then pulses. From SEARCH it plays the
	/// exclamation animation and becomes ATTACK. In ALERT or ATTACK, only lastKnownPosition
	/// changes.
	/// </summary>
	public void PlayerDetected(Vector3 tileLocation)
	{
		if (PlayerStateController.Player.Detectable) {
			lastKnownPosition = tileLocation;
			if (alertState == AlertState.PATROL) {
				alertState = AlertState.ALERT;

				turnsLeftInSearchLocation = numTurnsToWaitAfterSearch;

				ExclamationMark.enabled = false;

				exclamationMarkSprite.sprite = QuestionMark;
				exclamationMarkSprite.transform.localScale = Vector3.zero;
				exclamationMarkSprite.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce);
				exclamationMarkSprite.color = Color.white;

				// Waits out the 0.3-second bounce, then yoyos the scale between full size and 0.8
				// with Int32.MaxValue loops, so in practice it keeps pulsing until the tween is
				// killed.
				Sequence s = DOTween.Sequence();
				s.AppendInterval(0.3f);
				s.Append((exclamationMarkSprite.transform.DOScale(new Vector2(0.8f, 0.8f), 0.5f).SetLoops(System.Int32.MaxValue, LoopType.Yoyo)));

				#region AUDIO
				AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.ENEMY_ALERT);
				#endregion
			} else if (alertState == AlertState.SEARCH) {
				if (ExclamationMark != null) {
					ExclamationMark.enabled = true;
					exclamationMarkSprite.color = Color.white;
					ExclamationMark.Rebind();
					ExclamationMark.Play("Exclamation");

					#region AUDIO
					AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.ENEMY_SPOT);
					#endregion
				}
				alertState = AlertState.ATTACK;
			}
		}
	}

	/// <summary>
	/// Registers the enemy with the turn controller and starts its line of sight.
	/// CheckBackAgainstWall then turns the enemy away from a wall on one side.
	/// </summary>
	public void AddToEnemyList()
	{
		SetupLineOfSight();

		if (lineOfSightDetector) {
			lineOfSightDetector.StartDetecting();
		}
		GameTurnController.Singleton.EnemyActivated(this);
		CheckBackAgainstWall();
	}

	/// <summary>
	/// Requests candidate patrol routes from the current position. The non-stealth styles build
	/// four rotated copies of their shape, one each heading right, down, left or up first. For
	/// SQUARE with NumPatrolCells 3 at (0,0), candidate 0 visits (0,0), (3,0), (3,-3), (0,-3).
	/// STEALTH uses the mission sequence as a single route. Every PatrolPath reports to
	/// PatrolPathDone, which counts patrolPathsPending down to zero.
	/// </summary>
	public void FindPatrolPoint()
	{
		startPosition = transform.position;
		startPathingOncePatrollingReady = false;

		patrolStartNode = AstarPath.active.GetNearest(transform.position).node;
		// Opens the enemy's own tile so that candidate routes can begin on it; PatrolPathDone may
		// block it again.
		patrolStartNode.Walkable = true;

		// Together with the null patrolPath, this lets the first successful candidate always win
		// the comparison.
		bestLength = 9999;

		if (patrolStyle != PatrolStyle.STEALTH) {
			patrolPathsPending = 4;
		} else {
			patrolPathsPending = 1;
		}
		patrolPath = null;

		// One slot per pending request: four for the shapes and one for STEALTH, which fills only
		// points[0].
		Vector3[][] points = new Vector3[patrolPathsPending][];
		switch (patrolStyle) {
			case PatrolStyle.SQUARE:
				points[0] = new Vector3[4];
				points[1] = new Vector3[4];
				points[2] = new Vector3[4];
				points[3] = new Vector3[4];

				points[0][1] = transform.position + Vector3.right * NumPatrolCells;
				points[0][2] = transform.position + Vector3.right * NumPatrolCells + Vector3.down * NumPatrolCells;
				points[0][3] = transform.position                                  + Vector3.down  * NumPatrolCells;

				points[1][1] = transform.position                                 + Vector3.down  * NumPatrolCells;
				points[1][2] = transform.position + Vector3.left *  NumPatrolCells + Vector3.down  * NumPatrolCells;
				points[1][3] = transform.position + Vector3.left *  NumPatrolCells;

				points[2][1] = transform.position + Vector3.left * NumPatrolCells;
				points[2][2] = transform.position + Vector3.left * NumPatrolCells + Vector3.up   * NumPatrolCells;
				points[2][3] = transform.position                                  + Vector3.up   * NumPatrolCells;

				points[3][1] = transform.position                                 + Vector3.up *   NumPatrolCells;
				points[3][2] = transform.position + Vector3.right * NumPatrolCells + Vector3.up   * NumPatrolCells;
				points[3][3] = transform.position + Vector3.right * NumPatrolCells;
				break;
			case PatrolStyle.LINE:
				points[0] = new Vector3[2];
				points[1] = new Vector3[2];
				points[2] = new Vector3[2];
				points[3] = new Vector3[2];

				points[0][1] = transform.position + Vector3.right * NumPatrolCells;
				points[1][1] = transform.position + Vector3.down  * NumPatrolCells;
				points[2][1] = transform.position + Vector3.left  * NumPatrolCells;
				points[3][1] = transform.position + Vector3.up    * NumPatrolCells;
				break;
			case PatrolStyle.TRIANGLE:
				points[0] = new Vector3[3];
				points[1] = new Vector3[3];
				points[2] = new Vector3[3];
				points[3] = new Vector3[3];

				// The halves are float divisions on vectors, so the points need not lie on whole
				// tiles: with NumPatrolCells 3 from (0,0), candidate 0 goes to (1.5,-1.5) and then
				// (0,-3).
				points[0][1] = transform.position + Vector3.right * NumPatrolCells / 2 + Vector3.down * NumPatrolCells / 2;
				points[0][2] = transform.position +                                       Vector3.down * NumPatrolCells;

				points[1][1] = transform.position +                                       Vector3.down *  NumPatrolCells / 2 + Vector3.left * NumPatrolCells/2;
				points[1][2] = transform.position +                                                                            Vector3.left * NumPatrolCells;

				points[2][1] = transform.position +                                                                            Vector3.left * NumPatrolCells/2 + Vector3.up * NumPatrolCells / 2;
				points[2][2] = transform.position +                                       Vector3.up * NumPatrolCells;

				points[3][1] = transform.position + Vector3.up   *            NumPatrolCells / 2 + Vector3.right * NumPatrolCells / 2;
				points[3][2] = transform.position + Vector3.right * NumPatrolCells;
				break;
			case PatrolStyle.STEALTH:
				// With an empty mission sequence, the style falls back to LINE and the method
				// restarts, so the four-candidate line setup runs instead; the return keeps this
				// call from going on with the STEALTH array.
				if (StealthMissionPatrolSequence.Count > 0) {
					points[0] = StealthMissionPatrolSequence.ToArray();
				} else {
					patrolStyle = PatrolStyle.LINE;
					FindPatrolPoint();
					return;
				}
				break;
		}

		if (patrolStyle == PatrolStyle.STEALTH) {
			new PatrolPath(points[0], PatrolPathDone, true);
		} else {
			for (var i = 0; i < patrolPathsPending; i++) {
				// Slot 0 of each candidate is the enemy's current position, so every shape route
				// starts where the enemy stands.
				points[i][0] = transform.position;
				new PatrolPath(points[i], PatrolPathDone, false);
			}
		}
	}

	/// <summary>
	/// Called once per candidate. A successful route is scored by the absolute gap between its
	/// actual and ideal length, and the smallest gap is kept; ties keep the earlier route. For
	/// example, actual 14 against ideal 12 gives 2, which beats an earlier 5. A failed candidate
	/// only lowers the pending count.
	/// </summary>
	private void PatrolPathDone(PatrolPath p, bool success)
	{
		if (success) {
			var lengthError = Mathf.Abs(p.actualLength - p.idealLength);

			if (patrolPath == null || lengthError < bestLength)
			{
				bestLength = lengthError;
				patrolPath = p;
			}
		}
		patrolPathsPending--;

		// After the last candidate, and outside stealth missions, the start tile is blocked again
		// only if the enemy has not moved off it.
		if (patrolPathsPending == 0 && !GameTurnController.Singleton.StealthMission && patrolStartNode != null) {
			if (AstarPath.active.GetNearest(transform.position).node == patrolStartNode) {
				patrolStartNode.Walkable = false;
			}
		}

		if (startPathingOncePatrollingReady && patrolPath != null) {
			// this redirects to pointB
			patrolSegment = 0;
			GetComponent<PathFollower>().StartPathSearch(patrolPath.points[1], false);
		}
	}

	/// <summary>
	/// Pauses animation and pathing for the tutorial, then runs Setup unless the objective is a
	/// stealth mission. base.Start runs only from inside Setup.
	/// </summary>
	protected override void Start()
	{
		CharacterAnimController anim = GetComponent<CharacterAnimController>();
		if (anim != null) {
			anim.SetPauseForTutorial(true);
		}


		PathFollower follower = GetComponent<PathFollower>();
		if (follower != null) {
			follower.PauseForTutorial = true;
		}

		if (ObjectiveController.Singleton && !(ObjectiveController.Singleton.CurrentObjective is StealthMissionObjective)) {
			Setup();
		}
	}

	/// <summary>
	/// Builds the enemy's on-screen UI, scales its stats, caches components and applies the stealth
	/// settings. Only after all that does it call base.Start, and then it registers the enemy, or
	/// hides it if its dungeon piece is unrevealed.
	/// </summary>
	public void Setup()
	{
		targetFoe = PlayerStateController.Player;

		// If several canvases carry the MainCanvas tag, the last one found is used.
		Canvas[] canvases = (Canvas[])FindObjectsOfType(typeof(Canvas));
		Canvas nonEnemyCanvas = null;
		foreach(Canvas canvas in canvases)
		{
			if(canvas.tag == "MainCanvas")
			{
				nonEnemyCanvas = canvas;
			}
		}
		RectTransform EnemyUI = Object.Instantiate(EnemyUIPrefab);
		// The child count is read before the new UI is parented, so the loop checks only the
		// canvas's existing children. The UI ends up under the last child tagged EnemyUI, or on
		// the canvas itself if there is none.
		int nonEnemyChildCount = nonEnemyCanvas.transform.childCount;
		EnemyUI.SetParent(nonEnemyCanvas.transform);
		for(int i = 0; i < nonEnemyChildCount; i++)
		{
			Transform child = nonEnemyCanvas.transform.GetChild(i);
			if(child.tag == "EnemyUI")
			{
				EnemyUI.SetParent(child);
			}
		}
		EnemyUI.localPosition = Vector3.zero;
		EnemyUI.localScale = Vector3.one;

		DamageText = EnemyUI.transform.FindChild("EnemyDamageText").GetComponent<Text> ();
		SetDamageTextSize ();

		CharacterHP = GetComponentInChildren<HealthPoints>();
		int chapter = ObjectiveController.Singleton.ChapterIndex;
		int level = ObjectiveController.Singleton.CurrentMissionLevel;
		// Example: mission level 7, LevelOffset 4 and a MaxHealth increase of 10 add 30 max
		// health. A level below the offset lowers the stat. The stats are changed in place, so
		// running Setup again would add the growth a second time.
		Stats[chapter].MaxHealth += IncreaseValues[chapter].MaxHealth * (level - LevelOffset[chapter]);
		Stats[chapter].AttackDamage += IncreaseValues[chapter].AttackDamage * (level - LevelOffset[chapter]);
		Stats[chapter].Defense += IncreaseValues[chapter].Defense * (level - LevelOffset[chapter]);
		Stats[chapter].MaxTechPoints += IncreaseValues[chapter].MaxTechPoints * (level - LevelOffset[chapter]);

		statusEffects = GetComponent<EnemyStatusEffects>();
		exclamationMarkSprite = ExclamationMark.GetComponent<SpriteRenderer>();

		if (SelectTargetIcon) {
			TargetStartSize = SelectTargetIcon.transform.localScale;
			SelectTargetIcon.SetActive(false);
		}

		// Stealth missions switch the enemy to the mission patrol style, so FindPatrolPoint reads
		// StealthMissionPatrolSequence.
		if (GameTurnController.Singleton.StealthMission && StealthMissionZone) {
			StealthMissionZone.gameObject.SetActive(true);
			GetComponent<PathFollower>().speed = StealthSpeed;
			patrolStyle = EnemyStateController.PatrolStyle.STEALTH;
		} else if (StealthMissionZone) {
			Destroy(StealthMissionZone.gameObject);
		}


		base.Start();

		TaggedDungeonPiece piece = GetComponentInParent<TaggedDungeonPiece>();
		// Enemies inside an unrevealed dungeon piece are made transparent, deactivated and left
		// unregistered. DogSpawner instances are not registered here either.
		if (piece && !piece.revealed) {
			// hide
			var renderers = GetComponentsInChildren<SpriteRenderer>();
			foreach(var s in renderers) {
				s.color = new Color(s.color.r, s.color.g, s.color.b, 0);
			}
			gameObject.SetActive(false);
		} else if (!(this is DogSpawner)) {
			// setup
			AddToEnemyList();
		}

		if(ObjectiveController.Singleton.CurrentObjective is BossObjective){
			GameObject eliteIcon = Object.Instantiate(((BossObjective)ObjectiveController.Singleton.CurrentObjective).EliteIcon);
			eliteIcon.transform.SetParent(transform);
			eliteIcon.transform.localPosition = new Vector3(-0.63f,0f,0f);
		}
	}

	/// <summary>
	/// The stealth zone turns only when the facing really changes, which is checked before
	/// base.FaceLeft flips it. The detached sight trigger restarts detection if its scale still
	/// points right, then gets the new direction through xScale.
	/// </summary>
	public override void FaceLeft()
	{
		bool wasFacingLeft = GetComponent<CharacterAnimController>().IsFacingLeft();

		if (StealthMissionZone && !wasFacingLeft) {
			StealthMissionZone.Turn();
		}

		base.FaceLeft();
		if (lineOfSightDetector != null) {
			if (lineOfSightDetector.transform.localScale.x > 0) {
				lineOfSightDetector.StartDetecting();
			}
			lineOfSightDetector.xScale = -1;
		}
	}

	public override void FaceRight()
	{
		bool wasFacingLeft = GetComponent<CharacterAnimController>().IsFacingLeft();

		if (StealthMissionZone && wasFacingLeft) {
			StealthMissionZone.Turn();
		}

		base.FaceRight();
		if (lineOfSightDetector != null) {
			if (lineOfSightDetector.transform.localScale.x < 0) {
				lineOfSightDetector.StartDetecting();
			}
			lineOfSightDetector.xScale = 1;
		}
	}

	/// <summary>
	/// Probes one unit to the left and right on the Wall layer. A wall on only one side turns the
	/// enemy to face the other way; walls on both sides or neither leave the facing as it is.
	/// </summary>
	private void CheckBackAgainstWall()
	{
		var hasWallRight = Physics2D.OverlapPoint(transform.position + Vector3.right, LayerMask.GetMask("Wall")) != null;
		var hasWallLeft = Physics2D.OverlapPoint(transform.position + Vector3.left, LayerMask.GetMask("Wall")) != null;
		if (hasWallLeft && !hasWallRight) {
			FaceRight();
		} else if (hasWallRight && !hasWallLeft) {
			FaceLeft();
		}
	}

	/// <summary>
	/// Outside stealth missions, priority runs as follows: a detectable, adjacent player who is not
	/// behind the enemy triggers an attack; otherwise SEARCH or ALERT walks to the last known
	/// position; otherwise ATTACK paths to the player; otherwise the enemy patrols. In stealth
	/// missions base.StartTurn is skipped and every turn takes the patrol branch.
	/// </summary>
	public override void StartTurn()
	{
		if (targetFoe == null) {
			targetFoe = PlayerStateController.Player;
		}

		bool stealthMission = GameTurnController.Singleton.StealthMission;

		if (lineOfSightDetector) {
			lineOfSightDetector.StartDetecting();
		}

		if (!stealthMission) {
			base.StartTurn();
		}
		playerSeenMoveAttempted = false;

		// Example with detectionRange 2: a horizontal gap of 2.6 rounds to 3, which is more than
		// 2, so the enemy returns to PATROL.
		if (!stealthMission && alertState == AlertState.ATTACK && targetFoe.Detectable && (Mathf.RoundToInt(Mathf.Abs(targetFoe.transform.position.x - transform.position.x)) > detectionRange || Mathf.RoundToInt(Mathf.Abs(targetFoe.transform.position.y - transform.position.y)) > detectionRange)) {
			alertState = AlertState.PATROL;
		}else{
			PlayerStateController.Player.CheckIfCombatTutorialPlayed();	
		}

		// MovementEnded(false) ends the turn without moving, so the attack is resolved there.
		if (!stealthMission && (adjacentFoes > 0) && targetFoe.Detectable &&  !IsTargetEnemyBehind()) {
			if (alertState != AlertState.ATTACK && exclamationMarkSprite.sprite == QuestionMark) {
				exclamationMarkSprite.DOKill();
				exclamationMarkSprite.DOFade(0, 0.1f);
			}
			PlayerStateController.Player.PlayerSpotted = true;
			alertState = AlertState.ATTACK;
			MovementEnded(false);

		} else if (!stealthMission && (alertState == AlertState.SEARCH || alertState == AlertState.ALERT)) {
			PlayerStateController.Player.PlayerSpotted = true;
			alertState = AlertState.SEARCH;

			// Being within half a unit on both axes counts as standing on the last known spot.
			// With numTurnsToWaitAfterSearch at 2, the second such turn returns the enemy to
			// PATROL.
			if (Mathf.Abs(transform.position.x - lastKnownPosition.x) < 0.5f) {

				if (Mathf.Abs(transform.position.y - lastKnownPosition.y) < 0.5f) {
					turnsLeftInSearchLocation--;

					if (turnsLeftInSearchLocation <= 0) {
						alertState = AlertState.PATROL;
					}
					MovementEnded(false);
				} else {
					GetComponent<PathFollower>().StartPathSearch(lastKnownPosition, true);
				}
			} else {
				GetComponent<PathFollower>().StartPathSearch(lastKnownPosition, true);
			}

		} else if (!stealthMission && alertState == AlertState.ATTACK && targetFoe.Detectable) {
			GetComponent<PathFollower>().StartPathSearch(targetFoe.transform.position, true);
		} else {

			// find our way back to our patrol point
			alertState = AlertState.PATROL;
			// Patrolling happens only when the player is within 5 tiles horizontally and 7
			// vertically, after rounding. Otherwise MovementEnded(true) ends the turn in place.
			if(Mathf.RoundToInt(Mathf.Abs(targetFoe.transform.position.x - transform.position.x)) <= 5 && Mathf.RoundToInt(Mathf.Abs(targetFoe.transform.position.y - transform.position.y)) <= 7){
				CheckBackAgainstWall();
				// A pending count of zero means every candidate has reported. patrolSegment is the
				// last point reached and its successor wraps around. If the enemy is already
				// within about 0.32 units of that successor, both indices advance: with 4 points,
				// segment 3 becomes 0 and the target becomes point 1.
				if (patrolPath != null && patrolPathsPending == 0) {
					var nextPatrolSegment = patrolSegment + 1;
					if (nextPatrolSegment >= patrolPath.points.Length) {
						nextPatrolSegment = 0;
					}

					if ((transform.position - patrolPath.points[nextPatrolSegment]).sqrMagnitude < 0.1f) {
						patrolSegment += 1;
						if (patrolSegment >= patrolPath.points.Length) {
							patrolSegment = 0;
						}
						nextPatrolSegment++;
						if (nextPatrolSegment >= patrolPath.points.Length) {
							nextPatrolSegment = 0;
						}
					}

					// after checking to see if we've arrived, and have updated our destination if we have,
					// then walk to our target.
					GetComponent<PathFollower>().StartPathSearch(patrolPath.points[nextPatrolSegment], false);

				} else {
					// -1 means routes were never requested, so they are requested once here. If
					// every candidate failed, the count is 0 and patrolPath is null, and the enemy
					// stays put each turn.
					if (patrolPathsPending == -1) {
						FindPatrolPoint();
					}

					// if no patrol point, or we're waiting for a path to be returned, remain put
					MovementEnded(false);
				}
			}else{
				MovementEnded(true);
			}
		}
	}

	/// <summary>
	/// Damage is scaled in order. First the critical floor applies, then integer ×5/4 while the
	/// player has boost turns, then halving while defending. Example: critical 4 becomes 6, then 7,
	/// then 3. Damage of zero or less shows MISS.
	/// </summary>
	public override void TakeDamage(CharacterStateController attacker, int damage, bool showCrit = false)
	{
		if (damage < minCriticalDamage && showCrit) {
			damage = minCriticalDamage;
		}

		if (damage > 0) {
			if(PlayerStateController.Player.boostTurns > 0){
				damage = (damage * 5) / 4;
			}
        
			if (this.GetComponent<CharacterAnimController> ().IsInState ("Defend")) {
				damage = damage / 2;
			}

			// Unless TakeShockDamage has just written the shock label, the text is replaced with
			// the current status effect names. The critical label is added only when there are no
			// effect names.
			if (DamageText.text != TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SHOCK, DamageText ,true)) {
				DamageText.text = statusEffects.AllCurrentEffectNames();
			}

			if (DamageText.text == string.Empty && showCrit) {
				DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.CRITICAL) + " ";
			}

			// do this before shock damage
			CameraShake (showCrit);

			TranslationManager.Singleton.SetFont(DamageText);
			DamageText.text += "-" + damage;
			base.TakeDamage(attacker, damage, showCrit);

			// if the enemy didn't die
			if (CharacterHP.GetCurrentHealth() > 0) {
				// turn to face the player
				if (targetFoe != null) {
					// The half-unit dead zone means a player straight above or below does not
					// change the enemy's facing.
					if (targetFoe.transform.position.x - transform.position.x < -0.5f) {
						FaceLeft();
					}
				}
				if (targetFoe != null) {
					if (targetFoe.transform.position.x - transform.position.x > 0.5f) {
						FaceRight();
					}
				}

				CheckCombatStance();
			}

			// sfx
			if(showCrit){
				AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.CRIT);
			}
			AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.HIT);

		} else {

			DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MISS, DamageText, true);
			AnimateDamageText();

			// sfx
			AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MISS);
		}
	}

	public override void CameraShake(bool fullShake)
	{
		if (fullShake) {
			StartCoroutine(CameraShakeAnimation(fullShake));
		}
	}

	private IEnumerator CameraShakeAnimation(bool fullShake)
	{
		PlayerStateController.Player.CameraShakeOn = true;
		// The coroutine is started only with true, so after the inversion the shake always uses
		// strength 1, vibrato 25 and randomness 10. CameraShakeOn stays true for the 0.5 seconds.
		fullShake = !fullShake;
		Camera.main.transform.DOShakePosition(0.5f, fullShake ? 2.5f : 1f, fullShake ? 50 : 25, fullShake ? 25 : 10, false);
		yield return new WaitForSeconds(0.5f);
		PlayerStateController.Player.CameraShakeOn = false;
	}

	/// <summary>
	/// While the player is undetectable, the combat stance is forced off instead of being worked
	/// out by the base class.
	/// </summary>
	public override void CheckCombatStance()
	{
		if (PlayerStateController.Player.Detectable) {
			base.CheckCombatStance();
		} else {
			isInCombat = false;
			GetComponent<CharacterAnimController>().SetCombatStance(isInCombat);
		}
	}

	/// <summary>
	/// Tank enemies land a critical half the time; others use criticalHitChance. Status effects are
	/// applied each time. In combat, with a detectable player and the mission still running, the
	/// attack is queued. Otherwise an ALERT enemy becomes SEARCH with a path search scheduled, and
	/// any other enemy ends its turn.
	/// </summary>
	public override void MovementEnded(bool didMove)
	{
		base.MovementEnded(didMove);

		bool crit = false;
		if (UnityEngine.Random.value < (Tank ? .5f : criticalHitChance)) {
			crit = true;
		}

		statusEffects.ApplyStatusEffects();

		if (isInCombat && targetFoe != null && targetFoe.Detectable &&  !MissionCompleteUI.MissionCompleted) {
			lineOfSightDetector.CommenceDeactivation();

			bool attack = true;

			// Runs when the attack animation's hit event fires, and replaces any earlier callback.
			// Miss shows MISS on the player. AttackSelf makes the enemy hit itself. TpDrainer and
			// GemStealer drain or steal instead of dealing damage. A critical doubles the drain,
			// steals 10 instead of 5, or doubles a random damage roll flagged as critical.
			GetComponent<CharacterAnimController>().eventDetector.hitCallback = delegate {
				if (targetFoe != null && !MissionCompleteUI.MissionCompleted) {
					attack = statusEffects.Attack;

					var level = ObjectiveController.Singleton.ChapterIndex;
					float attackDamage = Stats[level].AttackDamage;

					attackDamage *= statusEffects.Weakness;

					if (statusEffects.Miss) {
						PlayerStateController.Player.DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MISS, PlayerStateController.Player.DamageText, true);
						PlayerStateController.Player.AnimateDamageText();

						// sfx
						AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MISS);
					}

					if (attack && !statusEffects.Miss) {
						if (statusEffects.AttackSelf) {
							TakeDamage(this, Stats[level].GetRandomAttackDamage());
						} else {
							if (!crit) {
								if (TpDrainer) {
									targetFoe.TpDrain(Stats[level].AttackDamage,transform.position - targetFoe.transform.position);
								} else if (GemStealer) {
									targetFoe.GoldSteal(this, 5, Stats[level].AttackDamage, transform.position - targetFoe.transform.position);
								} else {
									targetFoe.TakeDamage(this, Stats[level].GetRandomAttackDamage());
								}

							} else {
								if (TpDrainer) {
									targetFoe.TpDrain(Stats[level].AttackDamage * 2, transform.position - targetFoe.transform.position, true);
								} else if (GemStealer) {
									targetFoe.GoldSteal(this, 10, Stats[level].AttackDamage, transform.position - targetFoe.transform.position);
								} else {
									targetFoe.TakeDamage(this, Stats[level].GetRandomAttackDamage(false) * 2, true);
								}
							}
							// Hitting a shielded player gives the enemy SHOCK and shock damage
							// half a second later.
							if (PlayerStateController.Player.Shielded) {
								AddStatusEffectSingle(EnemyStatusEffects.StatusType.SHOCK);
								Invoke("TakeShockDamage", 0.5f);
								PlayerStateController.Player.ShockBall.Play();

								AudioControl.Singleton.PlayOneShot(PlayerStateController.Player.ShieldOnAttack,1f);
							}
						}
					}

				}
			};
			
			// Each combat turn spent under a shock status deals shock damage after 0.5 seconds.
			if (statusEffects.ShockDamage) {
				Invoke("TakeShockDamage", 0.5f);
			}

			// A normal attack outside CombatIdle is stored in attackOnceCombatIdle to be played
			// later. A normal attack in CombatIdle plays at once. A critical always plays at once
			// with the critical flag.
			if (!crit && !GetComponent<CharacterAnimController>().IsInState("CombatIdle")) {
				attackOnceCombatIdle = offset.normalized;
			} else if (!crit) {
				GetComponent<CharacterAnimController>().Attack(offset.normalized, true);
			} else {
				GetComponent<CharacterAnimController>().Attack(offset.normalized, true, true);
			}
		} else {

			// if enemy just moved and player is alive, 
			// we know where the play is, so continue after the player
			if(alertState == AlertState.ALERT && targetFoe && targetFoe.Detectable){
				alertState = AlertState.SEARCH;
				scheduleNewPathSearch = true;
			} else {
				if (lineOfSightDetector) {
					lineOfSightDetector.CommenceDeactivation();
				}
				GameTurnController.Singleton.EndTurn(false);
			}

			if (alertState != AlertState.SEARCH  && alertState != AlertState.ALERT && exclamationMarkSprite.sprite == QuestionMark) {
				exclamationMarkSprite.DOKill();
				exclamationMarkSprite.DOFade(0, 0.1f);
			}
		}

		if (GameTurnController.Singleton.StealthMission && !EnemyFreeze) {
			StartCoroutine(RestartTurn());
		}
	}
	
	/// <summary>
	/// Waits for the end of the frame and then for PathFollower's pause timer to run out, so
	/// stealth turns chain one after another without the turn controller.
	/// </summary>
	private IEnumerator RestartTurn()
	{
		yield return new WaitForEndOfFrame();
		while (GetComponent<PathFollower> ().pauseTimer > 0) {
			yield return null;
		}
		StartTurn();
	}

	private void TakeShockDamage()
	{
		// The shock label is written before TakeDamage so that TakeDamage keeps it instead of the
		// effect names; the player's ShockDamage is dealt with this enemy as the attacker.
		ResetDamageText();
		DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SHOCK, DamageText ,true);
		float currentHealth = CharacterHP.GetCurrentHealth();
		TakeDamage(this, PlayerStateController.Player.ShockDamage);
	}

	protected override void Update()
	{
		base.Update();

		if (scheduleNewPathSearch) {
			scheduleNewPathSearch = false;

			GetComponent<PathFollower>().StartPathSearch(lastKnownPosition, true);
		}

		// Entering combat hides the question mark.
		if (CurrentState == State.COMBAT && exclamationMarkSprite.sprite == QuestionMark) {
			exclamationMarkSprite.DOKill();
			exclamationMarkSprite.DOFade(0, 0.1f);
		}

		//stays with enemy. need pointer to not move
		if (Target.activeSelf && Target.transform.parent == gameObject.transform.parent && gameObject.activeSelf) {
			// The target marker is reparented onto the enemy once, so it follows the enemy;
			// afterwards the parent check fails and this block is skipped.
			Target.transform.SetParent(transform);
			Target.GetComponentInChildren<BoxCollider2D>().enabled = false;
			Target.GetComponent<SpriteRenderer>().color = Color.white;
		}

		// When victory is achieved, this should deactivate the combat stance.
		if(MissionCompleteUI.MissionCompleted){
			// Repeats every frame once the mission is complete.
			GetComponent<CharacterAnimController>().SetCombatStance(false);
			GetComponent<CharacterAnimController>().Play("Idle");
		}
	}

	/// <summary>
	/// Affects every registered enemy whose adjacentFoes count is positive, not just this one's
	/// neighbours; this enemy is credited as the attacker.
	/// </summary>
	public void AddStatusEffectSurrounding(EnemyStatusEffects.StatusType effect, int damage = 0)
	{
		// funky way to copy the list so we can iterate over it without getting an exception
		// note that we have to test each enemy to see if they still exist, hence the null check
		var enemies = GameTurnController.Singleton.Enemies.ToArray();
		
		foreach (EnemyStateController enemy in enemies) {
			if (enemy != null && enemy.adjacentFoes > 0) {
				enemy.AddStatusEffectSingle(effect);
				enemy.TakeDamage(this, damage);
			}
		}
	}

		
	/// <summary>
	/// Zero-distance box cast centred on the player: a tileRange of 3 covers 1.5 units on each
	/// side. An enemy with several colliders is affected only once, and the player is credited as
	/// the attacker.
	/// </summary>
	public static void AddStatusEffectSurrounding(int tileRange,EnemyStatusEffects.StatusType effect, int damage = 0)
	{
		Vector2 playerPos = PlayerStateController.Player.transform.position;
		RaycastHit2D[] hits = Physics2D.BoxCastAll(playerPos,new Vector2(tileRange,tileRange), 0 , Vector2.up, 0);
		List<EnemyStateController> enemies = new List<EnemyStateController>();

		// per box cast, get all the hits
		foreach(RaycastHit2D hit in hits){
			EnemyStateController enemyInRange = hit.transform.gameObject.GetComponent<EnemyStateController>();
			if(enemyInRange && !enemies.Contains(enemyInRange)){
				enemyInRange.AddStatusEffectSingle(effect);
				enemyInRange.TakeDamage(PlayerStateController.Player, damage);
				enemies.Add (enemyInRange);
			}
		}

	}

	public void AddStatusEffectSingle(EnemyStatusEffects.StatusType effect)
	{
		statusEffects.AddNewEffect(effect);
	}

	/// <summary>
	/// Adds to the current chapter's stats and refreshes the health display.
	/// </summary>
	public void UpdateStats(int healthIncrease, int attackIncrease, int defenceIncrease)
	{
		Stats[ObjectiveController.Singleton.ChapterIndex].MaxHealth += healthIncrease;
		Stats[ObjectiveController.Singleton.ChapterIndex].AttackDamage += attackIncrease;
		Stats[ObjectiveController.Singleton.ChapterIndex].Defense += defenceIncrease;
		CharacterHP.SetUpHealthDisplay();
	}

	/// <summary>
	/// Removes the enemy from the turn controller first, then starts the death coroutine by name.
	/// </summary>
	protected override void InItDeath()
	{
		GameTurnController.Singleton.EnemyDied(this);

		StartCoroutine("DeathAnimation");
	}

	/// <summary>
	/// The particles are placed at the enemy and then detached, so they play on after it is
	/// destroyed. Loot and a blueprint drop at once. After the particle duration, objective
	/// briefcases are counted, the PlayerPrefs kill count rises, and the trophy unlocks at 30. Then
	/// the enemy UI, the particles and the enemy are destroyed.
	/// </summary>
	IEnumerator DeathAnimation()
	{
		ParticleSystem deathParticles = Instantiate(DeathParticles);
		deathParticles.transform.SetParent(gameObject.transform);
		deathParticles.transform.localPosition = Vector2.zero;
		deathParticles.transform.SetParent(null);

		GetComponent<EnemyLootDrop>().DropLoot();
		BlueprintSpawnedFromEnemy newprints = new BlueprintSpawnedFromEnemy(BluePrintPrefab, transform.position);
		newprints = null;


		yield return new WaitForSeconds(deathParticles.duration / 2f);

		yield return new WaitForSeconds(deathParticles.duration / 2f);

		if (ObjectiveController.Singleton) {
			if (ObjectiveController.Singleton.CurrentObjective is DefeatEnemiesObjective) {
				LootCollected.Singleton.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
			}
			// Seek-and-destroy credits a briefcase only for an enemy whose Target marker is
			// active.
			if (ObjectiveController.Singleton.CurrentObjective is SeekAndDestroyObjective && Target.activeSelf) {
				LootCollected.Singleton.IncrementLootValue(1, LootCollected.LootType.BRIEFCASE);
			}
		}

		int count = 1;
		if (PlayerPrefs.HasKey("EnemyKillCount")) {
			count += PlayerPrefs.GetInt("EnemyKillCount");
		}
		PlayerPrefs.SetInt("EnemyKillCount", count);
		if (count >= 30) {
			TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.COMBAT_PRO);
		}


		Destroy(DamageText.transform.parent.gameObject);
		Destroy(deathParticles.gameObject);
		Destroy(gameObject);

	}

	void OnDestroy()
	{
		// Reopens the tile the enemy stood on; any exception from the grid lookup is swallowed.
		if (AstarPath.active != null) {
			try {
				AstarPath.active.GetNearest(transform.position).node.Walkable = true;
			} catch (System.Exception) {
			}
		}

		if (Eye) {
			DestroyImmediate(Eye.gameObject, true);
		}
	}
}
