/*
 * Turns each completed pointer release into one player action per turn: waiting or defending in
 * place, collecting a lootable, targeting a foe, or walking a path. The tap is taken to world
 * space and hit-tested on the Player, Enemy and InteractableObject layers, which may snap the
 * destination onto a lootable or sprite-bearing object. Outside stealth missions, a tap on the
 * player's own tile ends the turn, either with a defensive boost when foes are adjacent or with a
 * plain wait. Otherwise the point is clamped to the nearest pathfinding node if needed, checked
 * for a foe or MoveTarget, and handed to the PathFollower and camera. Every frame, even while
 * paused, the movement range cells are hidden whenever input cannot move the player.
 */
using UnityEngine;

public class PlayerInput : MonoBehaviour
{

    /// <summary>
    /// Fetched in Start from the same GameObject; Update dereferences it on every frame, so a
    /// PathFollower must be attached.
    /// </summary>
    PathFollower follower;
    /// <summary>
    /// Cleared on each accepted click and set only when the tap lands on a collider whose parent
    /// has a LootableObject.
    /// </summary>
    public LootableObject tappedOnLootable;
    public Animator WaitAnim;
    public Animator arrow;
    CombatUI combatUI;
    /// <summary>
    /// Lootable under the tap, collected if the player waits on it; cleared when the tap becomes a
    /// defend.
    /// </summary>
    private LootableObject clickedOnObject;

    public AudioClip BoostOn;

    /// <summary>
    /// Set false here when a self-tap ends the turn; while false, clicks are ignored and the range
    /// cells are hidden.
    /// </summary>
    public bool IsTurnActive = true;
    public bool AllowMovement = true;

    public Ability abilitySelectedThisTurn;
    public Ability abilityActivatedThisTurn;
    // Use this for initialization
    void Start()
    {
        follower = GetComponent<PathFollower>();
        // PlayerStateController.Player must already exist when Start runs.
        combatUI = PlayerStateController.Player.CombatUiFade;
    }

    // Update is called once per frame
    void Update()
    {
        if (!PauseMenu.Paused)
        {
            // PointerUp is reset only inside this block, so a release made while a path is still
            // running stays pending and is handled once the move finishes.
            if (WorldClickDetection.PointerUp && !follower.IsPathOrMoveInProgress() && IsTurnActive && AllowMovement && !TutorialManager.Singleton.TutorialPause)
            {
                clickedOnObject = null;

                WorldClickDetection.PointerUp = false;
                EnemyStatInformation.Singleton.ClosePanel();
                EnemyClickDetection.CurrentEnemy = null;
                Vector3 destinationPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
                // Flattened onto the 2D plane so the overlap tests and the distance check below
                // compare only x and y.
                destinationPos.z = 0;
                bool clickedOnDoor = false;
                tappedOnLootable = null;
                Collider2D tappedOnCollider = Physics2D.OverlapPoint(destinationPos, LayerMask.GetMask("Player", "Enemy", "InteractableObject"));
                if (tappedOnCollider != null && tappedOnCollider.GetComponentInParent<LootableObject>() != null)
                {
                    tappedOnLootable = tappedOnCollider.GetComponentInParent<LootableObject>();
                    // The destination snaps to the lootable's own transform rather than the raw
                    // tap point.
                    destinationPos = tappedOnCollider.transform.position;
                    clickedOnObject = tappedOnCollider.GetComponentInParent<LootableObject>();
                    if (clickedOnObject is LootableObjectObjective)
                    {
                        clickedOnDoor = true;
                    }
                    // Nulled so the destination is later clamped to the nearest pathfinding node
                    // like an empty tap.
                    tappedOnCollider = null;
                }
                else if (tappedOnCollider != null && tappedOnCollider.gameObject.GetComponent<SpriteRenderer>() != null)
                {
                    // A sprite-bearing collider keeps its exact position, because a non-null
                    // tappedOnCollider skips the node clamp below.
                    destinationPos = tappedOnCollider.gameObject.transform.position;
                    // A tapped HQ NPC or swap tile acts once the player stands in its trigger.
                    if (tappedOnCollider.GetComponent<MenuTriggerDetection>()) tappedOnCollider.GetComponent<MenuTriggerDetection>().ClickedOn = true;
                }
                else
                {
                    // Any other hit is dropped so the tap is treated as empty ground.
                    tappedOnCollider = null;
                }
                if (!GameTurnController.Singleton.StealthMission)
                {
                    // For example, with the player at (3, 2) and a tap at (3.3, 1.6), dx is 0.3
                    // and dy is 0.4, both under 0.5, so the tap counts as the player's own tile.
                    if (Mathf.Abs(destinationPos.x - transform.position.x) < .5f)
                    {
                        if (Mathf.Abs(destinationPos.y - transform.position.y) < .5f)
                        {
                            // The turn is closed before either branch so no second click can be
                            // accepted meanwhile.
                            IsTurnActive = false;
                            if (PlayerStateController.Player.adjacentFoes > 0)
                            {
                                // The defend-and-boost branch runs only while moves remain or the
                                // player is detectable; otherwise it falls through to a plain
                                // wait.
                                if (follower.maxAllowedMoves != 0 || PlayerStateController.Player.Detectable)
                                {
                                    // The turn ends only when the animation event detector fires
                                    // this callback during the Defend animation, not immediately.
                                    GetComponent<CharacterAnimController>().eventDetector.defendCallback = delegate
                                    {
                                        GameTurnController.Singleton.EndTurn(true);
                                    };

                                    // Three boost turns, matching the "StartTo3" state started on
                                    // the next lines.
                                    PlayerStateController.Player.boostTurns = 3;
                                    PlayerStateController.Player.BoostAnimController.gameObject.SetActive(true);
                                    PlayerStateController.Player.BoostAnimController.Play("StartTo3");
                                    PlayerStateController.Player.boostGrantedThisTurn = true;
                                    PlayerStateController.Player.BoostParticles.Play();

                                    AudioControl.Singleton.PlayOneShot(BoostOn);

                                    PlayerStateController.Player.DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.DEFENSE, PlayerStateController.Player.DamageText) + "+";
                                    PlayerStateController.Player.AnimateDamageText(true);
                                    PlayerStateController.Player.SecondDamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.ATTACK, PlayerStateController.Player.SecondDamageText) + "+";
                                    PlayerStateController.Player.AnimateDamageText(true, PlayerStateController.Player.SecondDamageText);

                                    GetComponent<CharacterAnimController>().Play("Defend");
                                    clickedOnObject = null;
                                    if (TutorialManager.Singleton && TutorialManager.Singleton.CurrentTrigger && TutorialManager.Singleton.CurrentTrigger is BattleTrigger)
                                    {
                                        ((BattleTrigger)TutorialManager.Singleton.CurrentTrigger).Paused = true;
                                    }
                                    // Returning here skips both the wait branch and the movement
                                    // code.
                                    return;
                                }
                            }
                            if (!GameTurnController.Singleton.StealthMission)
                            {
                                WaitAnim.Rebind();
                                WaitAnim.Play("WaitAnim");
                                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.WAIT);
                                // Every spike trap refreshes its sprite when the player waits.
                                foreach (SpikeTrap trap in SpikeTrap.SpikeTraps)
                                {
                                    trap.UpdateSprite();
                                }
                                // Waiting on a lootable's tile collects it before the turn ends.
                                if (clickedOnObject)
                                    clickedOnObject.Collect();
                                GameTurnController.Singleton.EndTurn();
                            }
                            return;
                        }
                    }
                }
                // The pre-clamp position is kept because the MoveTarget lookup below must hit the
                // tapped object itself, not the nearest node.
                Vector3 clickedOnObjectPos = destinationPos;
                if (tappedOnCollider == null)
                {
                    NNInfo nnInfo = AstarPath.active.GetNearest(destinationPos);
                    destinationPos = nnInfo.clampedPosition;
                }
                PlayerStateController.Player.targetFoe = null;
                bool isDoor = true;
                // The mask targets the opposite side: if this object is on the Enemy layer it
                // looks for the Player, otherwise for enemies.
                Collider2D foeCollider = Physics2D.OverlapPoint(destinationPos, gameObject.layer == LayerMask.NameToLayer("Enemy") ? LayerMask.GetMask("Player") : LayerMask.GetMask("Enemy"));
                if (foeCollider != null)
                {
                    PlayerStateController.Player.targetFoe = foeCollider.GetComponentInParent<CharacterStateController>();
                    TutorialManager.Singleton.UpdateCurrentTutorial(TutorialManager.TutorialType.BATTLE);
                }
                else
                {
                    Collider2D hitDoor = Physics2D.OverlapPoint(clickedOnObjectPos, LayerMask.GetMask("MoveTarget"));
                    if (hitDoor == null)
                    {
                        isDoor = false;
                    }
                    else if (clickedOnObject == null && !clickedOnDoor)
                    {
                        SpriteRenderer hitDoorSprite = hitDoor.GetComponent<SpriteRenderer>();
                        if (hitDoorSprite != null)
                        {
                            if (!hitDoorSprite.enabled)
                            {
                                isDoor = false;
                            }
                        }
                    }
                }
                // Combat starts only for solid foe colliders outside stealth missions; a trigger
                // collider sets a target without combat.
                if (PlayerStateController.Player.targetFoe != null && !foeCollider.isTrigger && !GameTurnController.Singleton.StealthMission)
                {
                    PlayerStateController.Player.isInCombat = true;
                }
                // Stealth missions path to the point even when no MoveTarget was found.
                if (isDoor || GameTurnController.Singleton.StealthMission)
                {
                    // Set the path source and destination
                    if (!TutorialManager.Singleton.TutorialPause || TutorialManager.Singleton == null)
                    {
                        // The arrow is shown only when moves remain, the tap was not on an
                        // objective, and adjacent foes do not block it.
                        if ((PlayerStateController.Player.adjacentFoes == 0 || GetComponent<CharacterAnimController>().IsInState("Idle") || Physics2D.OverlapPoint(destinationPos, LayerMask.GetMask("Enemy")) == null) && follower.maxAllowedMoves != 0 && !clickedOnDoor)
                        {
                            arrow.transform.position = destinationPos;
                            arrow.Rebind();
                            arrow.Play("ArrowAnimation");
                            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.ARROW);
                        }
                        // The path search starts even when the arrow is skipped.
                        follower.StartPathSearch(destinationPos, false);
                        CameraControl.SetDestinationPos(destinationPos);
                        if (TutorialManager.Singleton)
                            TutorialManager.Singleton.UpdateCurrentTutorial(TutorialManager.TutorialType.MOVEMENT);
                    }
                }
            }
        }
        // This check sits outside the pause guard, so range cells are hidden on paused frames as
        // well.
        if (!IsTurnActive || !AllowMovement || (follower.IsMoving() && !GameTurnController.Singleton.StealthMission))
        {
            MovementRangeCell[] cells = PlayerStateController.Player.MovementRanges.GetComponentsInChildren<MovementRangeCell>();
            foreach (MovementRangeCell cell in cells)
            {
                cell.Disable();
            }
        }
    }
}
