/*
 * Drives the player character in a turn-based grid game on Unity. Start loads saved stats from
 * PlayerPrefs, equips the selected gadget and adds its stat bonuses, spawns the chosen character
 * model, and schedules the mission start. Each turn, StartTurn makes the player's pathfinding node
 * walkable, shows the movement range and re-enables input. MovementEnded then resolves looting,
 * melee attacks or gadget abilities through animation hit callbacks, and either ends the turn or
 * keeps input open. Incoming damage, gold theft and TP drain are reduced by Defense, with extra
 * reduction while boostTurns is positive, and TurnEnded counts the boost down.
 */
using System.Collections;
using System.Collections.Generic;
using InputNameSpace;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PlayerStateController : CharacterStateController
{
    public GameObject MovementRanges;
    public ParticleSystem TpDrainEffect;
    public ParticleSystem TpDrainEffect_Left;
    public ParticleSystem TpDrainEffect_Right;
    public ParticleSystem TpDrainEffect_Vert;
    public ParticleSystem GoldDrainEffect;
    public CanvasGroup GameOverScreen;

    public CombatUI CombatUiFade;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; this class itself reads DummyFadeImage through it.
    /// </summary>
    public static PlayerStateController Player;

    public PathFollower Follower;
    public Text TechPoints;
    public SpriteRenderer DummyFadeImage;
    public Gadget EquippedGadgetPrefab;
    public Image GadgetImage;
    public bool Shielded;
    public Text MissionTimer;
    public YourTurn PlayerTurnNotifier;

    public ParticleSystem HPParticles;
    public ParticleSystem TPParticles;
    public ParticleSystem BoostParticles;
    public ParticleSystem StealthFinishedParticles;

    public ParticleSystem HitParticle;
    public ParticleSystem HitCriticalParticle;

    public ParticleSystem ShockBall;

    public Animator DoorAnim;

    public bool CameraShakeOn;

    /// <summary>
    /// Kept within 0..Stats[0].MaxTechPoints by UpdateTechpoints, which also refreshes the
    /// TechPoints label.
    /// </summary>
    public int CurrentTechPoints;
    protected PlayerInput playerInput;
    /// <summary>
    /// While positive, Defense counts as 5/4 against damage and TP drain, and stolen gold drops to
    /// 4/5. TurnEnded counts it down and clears it when no foes are adjacent.
    /// </summary>
    [System.NonSerialized]
    public int boostTurns = 0;
    /// <summary>
    /// Makes TurnEnded skip one countdown step on the turn a boost is granted; TurnEnded resets it
    /// afterwards.
    /// </summary>
    [System.NonSerialized]
    public bool boostGrantedThisTurn = false;


    public bool DisableOnAwake;
    /// <summary>
    /// Copied back into Detectable after a non-combat move. While it is false, DummyFadeImage is
    /// faded to 0.4 alpha.
    /// </summary>
    public bool wasDetectable = true;

    public int ShockDamage = 10;

    public GameObject CurrentCharacter;

    public MapGenerator Map;

    public PlayerSound PlayerSoundCont;

    public AudioClip TPDrainSound;

    public bool PlayerSpotted;

    /// <summary>
    /// Assigned in Start only when GadgetImage is set and the objective is not a stealth one.
    /// GetGadgetLevel, GetCurrentAbility and ResetAbility dereference it without a check, so they
    /// need it assigned.
    /// </summary>
    Gadget equippedGadget;

    public bool InvokeMission = true;

    public Animator BoostAnimController;

    /// <summary>
    /// Holds the activated ability so the hit callback can still fire it if ActivatedAbility has
    /// been cleared before the animation hit arrives.
    /// </summary>
    private Ability previousAbility;

    public bool PanningToLarry;

    public AudioClip BoostOff, ShieldOnAttack;

    public int PortraitIndex;


    protected override void Awake()
    {
        playerInput = GetComponent<PlayerInput>();
        // Assigned before base.Awake so the static is already available during the base setup.
        Player = this;
        base.Awake();

        // Adds a 0.5 x 0.5 box collider on the Default layer as a child centred on the player, so
        // it follows every move.
        BoxCollider2D playerScan = new GameObject("DetectorForEnemyLOS").AddComponent<BoxCollider2D>();
        playerScan.transform.parent = transform;
        playerScan.transform.localPosition = Vector3.zero;
        playerScan.transform.localScale = Vector3.one;
        playerScan.size = new Vector2(0.5f, 0.5f);
        playerScan.gameObject.layer = LayerMask.NameToLayer("Default");
        attackEnemiesFacingAway = false;

        // Deactivating here, after setup, defers Start until the object is activated again.
        if (DisableOnAwake)
            gameObject.SetActive(false);
    }

    public int GetGadgetLevel()
    {
        return equippedGadget.StatUpgradeValues.CurrentLevel;
    }

    protected override void Start()
    {
        // Saved base stats load first so that the gadget bonuses below add on top of them. For
        // example, a saved MaxHealth of 100 with a +20 gadget gives 120.
        LoadPlayerStats();
        PlayerSpotted = false;

        //Gameobject found and need to check objective type
        if (GadgetImage && !(ObjectiveController.Singleton.CurrentObjective is StealthMissionObjective))
        {
            equippedGadget = ObjectiveController.Singleton.AllGadgets[ObjectiveController.Singleton.GadgetIndex];
            equippedGadget.SetUpAbilities();

            if (!GameTurnController.Singleton.StealthMission)
            {
                ShowMovementRange();
            }

            // Bonuses are skipped when Map is unset or the tutorial map is loaded.
            if(Map != null && !Map.TutorialLoaded)
            {
                Stats[0].MaxHealth += equippedGadget.StatUpgradeValues.MaxHealth;
                Stats[0].AttackDamage += equippedGadget.StatUpgradeValues.AttackDamage;
                Stats[0].Defense += equippedGadget.StatUpgradeValues.Defense;
                Stats[0].MaxTechPoints += equippedGadget.StatUpgradeValues.MaxTechPoints;
            }

            CurrentTechPoints = Stats[0].MaxTechPoints;

            // From mission level 2 on, HP and TP carry over from the saved values instead of
            // starting full.
            if (PlayerPrefs.HasKey("PlayerHealth") && ObjectiveController.Singleton.CurrentMissionLevel > 1)
            {
                CharacterHP.SetUpHealthDisplay(PlayerPrefs.GetInt("PlayerHealth")); 
                CurrentTechPoints = PlayerPrefs.GetInt("PlayerTP");
            }
            else
            {
                CharacterHP.SetUpHealthDisplay();
            }

            GadgetImage.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(GadgetImage, equippedGadget.GadgetIcon);

            // A cost of 0 only clamps and redraws. A carried-over TP of 50 with a maximum of 40
            // shows "40/40".
            UpdateTechpoints(0);
        }

        Follower = GetComponent<PathFollower>();
        // && binds tighter than ||, so this is true either when a turn controller exists and the
        // mission is not stealth, or when no controller exists at all.
        if (GameTurnController.Singleton && !GameTurnController.Singleton.StealthMission || !GameTurnController.Singleton)
        {
            if (PlayerPrefs.HasKey("CharacterName"))
            {
                SetCharacter(PlayerPrefs.GetString("CharacterName"));
            }
            else
            {
                SetCharacter("Gumball");
                PlayerPrefs.SetString("CharacterName", "Gumball");
            }
        }
        else
        {
            SetCharacter("GumballHacker");
        }

        CurrentState = State.NORMAL;
        // Takes the first ParticleSystem found on this object or its children, so reordering child
        // effects changes which one is used.
        hitEffect = GetComponentInChildren<ParticleSystem>();
        if (InvokeMission)
        {
            // Invoke looks the method up by its string name, so renaming StartMission breaks the
            // call without a compile error.
            Invoke("StartMission", 1.0f);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MISSION_START);
        }
    }

    public override void FaceLeft()
    {
        base.FaceLeft();
        if (GoldDrainEffect)
        {
            // Flipping both x and z mirrors the effect to match the facing direction.
            GoldDrainEffect.transform.localScale = new Vector3(-1, 1, -1);
        }
    }

    public override void FaceRight()
    {
        base.FaceRight();
        if (GoldDrainEffect)
        {
            GoldDrainEffect.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Runs one second after Start and switches the range cells on, but only in non-stealth
    /// missions.
    /// </summary>
    private void StartMission()
    {
        if(GameTurnController.Singleton && !GameTurnController.Singleton.StealthMission)
        {
            var range = MovementRanges.GetComponentsInChildren<MovementRangeCell>(true);
            foreach (MovementRangeCell cell in range)
            {
                cell.EnableObject();
            }
        }

        PlayerSoundCont.PlayStartMission();
    }

    /// <summary>
    /// Each stat is overridden only when its key exists; otherwise the inspector value stays.
    /// </summary>
    private void LoadPlayerStats()
    {
        if (PlayerPrefs.HasKey("AttackDamage"))
        {
            Stats[0].AttackDamage = PlayerPrefs.GetInt("AttackDamage");
        }
        if (PlayerPrefs.HasKey("Defense"))
        {
            Stats[0].Defense = PlayerPrefs.GetInt("Defense");
        }
        if (PlayerPrefs.HasKey("MaxTechPoints"))
        {
            Stats[0].MaxTechPoints = PlayerPrefs.GetInt("MaxTechPoints");
        }
        if (PlayerPrefs.HasKey("MaxHealth"))
        {
            Stats[0].MaxHealth = PlayerPrefs.GetInt("MaxHealth");
        }
    }

    /// <summary>
    /// Subtracts value, so positive values spend or drain TP and negative values restore it. At
    /// 10/30, a value of 15 gives -5, clamped to 0; a value of -25 gives 35, clamped to 30.
    /// </summary>
    public void UpdateTechpoints(int value)
    {
        CurrentTechPoints -= value;
        CurrentTechPoints = Mathf.Clamp(CurrentTechPoints, 0, Stats[0].MaxTechPoints);

        TechPoints.text = CurrentTechPoints + "/" + Stats[0].MaxTechPoints.ToString();
    }

    public bool CheckTechPoints(int value)
    {
       // True when the cost can be paid exactly or with TP to spare, for example 5 TP against a
       // cost of 5.
       return CurrentTechPoints - value >= 0;
    }

    public override void StartTurn()
    {
        // The previous turn's selections are cleared before base.StartTurn runs.
        playerInput.abilitySelectedThisTurn = null;
        playerInput.abilityActivatedThisTurn = null;
        WorldClickDetection.PointerUp = false;

        base.StartTurn();
        playerInput.IsTurnActive = true;
        // The node under the player is walkable only during its own turn; TurnEnded sets it
        // unwalkable again.
        AstarPath.active.GetNearest(transform.position).node.Walkable = true;

        if (!GameTurnController.Singleton.StealthMission)
        {
            ShowMovementRange();
        }

        CheckCombatStance();

        // Out of combat while undetectable, the stealth fade is restored if something made the
        // sprite more opaque. DOKill stops any running fade first.
        if (!isInCombat && !wasDetectable)
        {
            if (DummyFadeImage.color.a > 0.4f)
            {
                Player.DummyFadeImage.DOKill(false);
                DummyFadeImage.DOFade(0.4f, 0.3f);
            }
        }
    }

    public void ShowMovementRange()
    {
        // The move allowance comes from the gadget, or is 2 without one.
        if (equippedGadget != null)
        {
            GetComponent<PathFollower>().maxAllowedMoves = equippedGadget.maxAllowedMoves;
        }
        else
        {
            GetComponent<PathFollower>().maxAllowedMoves = 2;
        }

        MovementRanges.transform.position = transform.position;
        // Shows the children MovementRange1 to MovementRange4 up to the allowance. With 3 moves, 1
        // to 3 are active and 4 is hidden; allowances above 4 show all four.
        for (int i = 1; i <= 4; i++)
        {
            var indicator = MovementRanges.transform.FindChild("MovementRange" + i);
            if (indicator != null)
            {
                indicator.gameObject.SetActive(i <= GetComponent<PathFollower>().maxAllowedMoves);
            }
        }
        MovementRanges.SetActive(true);

        var range = MovementRanges.GetComponentsInChildren<MovementRangeCell>(true);
        foreach(MovementRangeCell cell in range)
        {
            cell.EnableObject();
        }
    }

    /// <summary>
    /// Input is blocked for the whole move. MovementEnded re-enables it only for an in-combat move
    /// outside stealth missions, and StartTurn re-enables it on the next turn.
    /// </summary>
    public override void MovementStarted()
    {
        if(playerInput)
        {
            playerInput.IsTurnActive = false;
        }

        if(DoorAnim != null)
        {
            StartCoroutine("CloseDoor");
        }

        base.MovementStarted();
    }

    private IEnumerator CloseDoor()
    {
        // DoorAnim is cleared first so later moves cannot start this coroutine again for the same
        // door.
        Animator door = DoorAnim;
        DoorAnim = null;

        // The close sound plays 0.2 s after the animation starts, and the door object is destroyed
        // 3 s later.
        door.Play("Disappear");

        yield return new WaitForSeconds(0.2f);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.DOOR_CLOSE);

        yield return new WaitForSeconds(3.0f);

        Destroy(door.gameObject);
        door = null;
    }

    public Ability GetCurrentAbility()
    {
        return equippedGadget.ActivatedAbility;
    }

    public void ResetAbility()
    {
        equippedGadget.ActivatedAbility = null;
    }
    
    /// <summary>
    /// Order matters: loot collection is checked first, then the blocked-path notice, then the base
    /// handler, then combat actions or ending the turn.
    /// </summary>
    public override void MovementEnded(bool didMove)
    {
        foreach (SpikeTrap trap in SpikeTrap.SpikeTraps)
        {
            trap.UpdateSprite();
        }

        bool didCollect = false;
        if (playerInput != null)
        {
            if (playerInput.tappedOnLootable != null)
            {
                // The lootable must lie within 1.1 units on each axis, so an offset of (1, 1)
                // qualifies and (2, 0) does not.
                if (Mathf.Abs(playerInput.tappedOnLootable.transform.position.x - transform.position.x) < 1.1f)
                {
                    if (Mathf.Abs(playerInput.tappedOnLootable.transform.position.y - transform.position.y) < 1.1f)
                    {
                        playerInput.tappedOnLootable.Collect();
                        playerInput.tappedOnLootable = null;
                        didCollect = true;
                    }
                }
            }
        }

        // The "can't reach" notice appears only when the player did not move, is not attacking a
        // foe, has a gadget with no ability activated, and collected nothing.
        if(!didMove && PlayerTurnNotifier != null)
        {
            if(!(isInCombat && targetFoe != null))
            {
                if(equippedGadget != null && equippedGadget.ActivatedAbility == null && !didCollect)
                {
                    PlayerTurnNotifier.ShowPathBlocked(TranslationManager.TranslationType.CANT_REACH_HERE);
                }
            }
        }

        base.MovementEnded(didMove);

        if(isInCombat)
        {
            CheckIfCombatTutorialPlayed();

            if (targetFoe != null && targetFoe.Detectable)
            {

                // Melee hit: an enemy that is unaware of the player, or a hit that passes the
                // criticalHitChance roll, takes double damage shown as a critical. A rolled 7
                // becomes 14. targetFoe is cast to EnemyStateController here.
                GetComponent<CharacterAnimController>().eventDetector.hitCallback = delegate ()
                {
                    if (targetFoe != null)
                    {
                        if (!((EnemyStateController)targetFoe).IsAwareOfPlayer() || UnityEngine.Random.value < criticalHitChance)
                        {
                            targetFoe.TakeDamage(this, Stats[0].GetRandomAttackDamage(false) * 2, true);
                        }
                        else
                        {
                            targetFoe.TakeDamage(this, Stats[0].GetRandomAttackDamage(true));
                        }
                    }
                };
            }
            

            if(equippedGadget != null)
            {
                if(equippedGadget.ActivatedAbility != null)
                {
                    previousAbility = equippedGadget.ActivatedAbility;
                    // Target-selectable abilities need a foe, and others always apply. Being
                    // assigned later, this callback replaces the melee callback set above.
                    if ((targetFoe && equippedGadget.ActivatedAbility.TargetSelectable) || !equippedGadget.ActivatedAbility.TargetSelectable)
                    {
                        GetComponent<CharacterAnimController>().eventDetector.hitCallback = delegate ()
                        {
                            CameraShake(true);
                            if (equippedGadget.ActivatedAbility)
                            {
                                equippedGadget.ActivatedAbility.ActivateAbility();
                            }
                            else
                            {
                                previousAbility.ActivateAbility();
                                previousAbility = null;
                            } 
                            
                        };
                    }
                }
            }

            // After a move in combat, input stays open but maxAllowedMoves is set to 0, so the
            // player can still act but not move again this turn.
            if (didMove && !GameTurnController.Singleton.StealthMission)
            {
                playerInput.IsTurnActive = true;
                GetComponent<PathFollower>().maxAllowedMoves = 0;
            }
            else if (targetFoe != null || (equippedGadget != null && equippedGadget.ActivatedAbility != null) && !equippedGadget.ActivatedAbility.TargetSelectable)
            {
                if (targetFoe != null)
                {
                    // Facing changes only when the foe is more than 0.5 units to either side; a
                    // foe directly above or below keeps the current facing.
                    if (targetFoe.transform.position.x < transform.position.x - 0.5f)
                    {
                        FaceLeft();
                    }
                    else if (targetFoe.transform.position.x > transform.position.x + 0.5f)
                    {
                        FaceRight();
                    }
                }

                

                playerInput.IsTurnActive = false;

                if (equippedGadget != null && equippedGadget.ActivatedAbility != null)
                {
                    // The flag passed to the ability animation is false only for RazzleDazzle.
                    GetComponent<CharacterAnimController>().Ability(!(equippedGadget.ActivatedAbility is RazzleDazzle));
                }
                else
                {
                    PlayerSoundCont.PlayAttack();
                    GetComponent<CharacterAnimController>().Attack(offset.normalized, false);
                }

                // A plain attack reveals the player: it becomes detectable and fades back to full
                // opacity.
                if (equippedGadget == null || equippedGadget.ActivatedAbility == null)
                {
                    Detectable = true;

                    Player.DummyFadeImage.DOKill(false);
                    DummyFadeImage.DOFade(1, 0.3f);
                }
            }
        }
        else
        {
            // Outside combat, only a move or a pickup ends the turn; a tap that does neither keeps
            // the turn.
            if (didMove || didCollect)
            {
                if(GameTurnController.Singleton)
                {
                    GameTurnController.Singleton.EndTurn(false);
                }
            }

            // Stealth state is restored only when combat UI exists and the move allowance is not
            // 0, which is the case after an in-combat move.
            if(CombatUiFade && GetComponent<PathFollower>().maxAllowedMoves != 0)
            {
                Detectable = wasDetectable;

                if (!Detectable)
                {
                    Player.DummyFadeImage.DOKill(false);
                    DummyFadeImage.DOFade(0.4f, 0.3f);
                }
            }
        }

        // In stealth missions a new turn starts right after every move, so the player keeps acting
        // continuously.
        if (GameTurnController.Singleton && GameTurnController.Singleton.StealthMission)
        {
            StartTurn();
        }
    }

    public void CheckIfCombatTutorialPlayed()
    {
        // Fires once per BattleTrigger: it pauses the game, marks combat as started so it won't
        // repeat, and shows the battle tutorial.
        if (TutorialManager.Singleton && TutorialManager.Singleton.CurrentTrigger && TutorialManager.Singleton.CurrentTrigger as BattleTrigger && !((BattleTrigger)TutorialManager.Singleton.CurrentTrigger).CombatStarted)
        {
            PauseMenu.Paused = true;
            ((BattleTrigger)TutorialManager.Singleton.CurrentTrigger).CombatStarted = true;
            TutorialManager.Singleton.UpdateCurrentTutorial(TutorialManager.TutorialType.BATTLE);
        }
    }

    /// <summary>
    /// Forwards to every active ability of the gadget; does nothing without one.
    /// </summary>
    public void UpdateAbilities()
    {
        if (equippedGadget)
        {
            foreach (var ability in equippedGadget.ActiveAbilities)
            {
                ability.UpdateCoolDown();
            }
        }
    }

    public void UpdateTurnBasedAbilities()
    {
        if (equippedGadget)
        {
            foreach (var ability in equippedGadget.ActiveAbilities)
            {
                ability.UpdateTurnBasedAbilities();
            }
        }
    }

    /// <summary>
    /// Boost lowers stolen gold to 4/5 with integer division, so 12 becomes 48/5 = 9.
    /// </summary>
    public override void GoldSteal(CharacterStateController attacker, int goldSteal, int damage, Vector3 distance)
    {
        if (boostTurns > 0)
        {
            goldSteal = (goldSteal * 4) / 5;
        }
        bool hasGold = LootCollected.Singleton.RemoveGold(goldSteal);
        // The gold text and effect appear only when RemoveGold reports success; damage is applied
        // either way.
        if (hasGold)
        {
            DamageText.text = "-" + goldSteal.ToString() + " " + TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.GOLD, DamageText);
            GoldDrainEffect.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            GoldDrainEffect.transform.localScale = new Vector3(1, 1, 1);
            // The sign of x mirrors the effect. A y offset beyond ±0.5 rotates it to point down
            // (270) or up (90).
            if (distance.x < 0)
            {

                GoldDrainEffect.transform.localScale = new Vector3(-1, 1, -1);
            }
            else if (distance.x > 0)
            {
                GoldDrainEffect.transform.localScale = new Vector3(1, 1, 1);
            }
            
            if (distance.y < -0.5)// below
            {
                GoldDrainEffect.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 270));
            }
            else if (distance.y > 0.5)// above
            {
                GoldDrainEffect.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
            }
            else
            {
                GoldDrainEffect.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }

            GoldDrainEffect.Play();
        }

        // With Defense 8 and a boost, the reduction is 40/4 = 10, so 15 damage becomes 5.
        // Unboosted, it becomes 7.
        if (boostTurns > 0)
        {
            damage -= (Stats[0].Defense * 5) / 4;
        }
        else
        {
            damage -= Stats[0].Defense;
        }
        if (damage < 0)
        {
            damage = 0;
        }

        PlayerSoundCont.PlayGetHit();
        // Calls the base TakeDamage directly, not this class's override, so Defense is not
        // subtracted a second time and that override's facing and damage text are skipped.
        base.TakeDamage(attacker, damage, true);
    }

    public override void TpDrain(int drainValue, Vector3 distance, bool showCrit = false)
    {
        PlayerSoundCont.PlayGetHit();
        // The base handler receives the unreduced drain. Defense reduces TP drain only while
        // boosted. With Defense 4 and a boost, 12 drain becomes 12 - 5 = 7.
        base.TpDrain(drainValue, distance, showCrit);
        if (boostTurns > 0)
        {
            drainValue -= (Stats[0].Defense * 5) / 4;
        }
        if (drainValue < 0)
        {
            drainValue = 0;
        }

        // The text is rebuilt after the base call; a drain reduced to 0 leaves it empty.
        DamageText.text = string.Empty;

        if (drainValue > 0)
        {
            if (showCrit)
            {
                DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.CRITICAL, null) + " ";
            }

            DamageText.text += "-" + drainValue.ToString() + " " + TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.TP, DamageText);
        }

        // Horizontal effects play only for offsets beyond ±0.5 units, so a purely vertical
        // attacker triggers just the vertical effect.
        if (distance.x < -0.5)
        {
            TpDrainEffect_Left.Play();
        }
        else if (distance.x > 0.5)
        {
            TpDrainEffect_Right.Play();
        }

        if (distance.y < -0.5)// below
        {
            // The vertical effect is snapped onto the player and then tweened by distance.y over
            // 1.5 s.
            TpDrainEffect_Vert.transform.position = Player.transform.position;
            TpDrainEffect_Vert.Play();
            TpDrainEffect_Vert.transform.DOMoveY(TpDrainEffect_Vert.transform.position.y + distance.y, 1.5f);
        }
        else if (distance.y > 0.5)// above
        {
            TpDrainEffect_Vert.transform.position = Player.transform.position;
            TpDrainEffect_Vert.Play();
            TpDrainEffect_Vert.transform.DOMoveY(TpDrainEffect_Vert.transform.position.y + distance.y, 1.5f);
        }

        AudioControl.Singleton.PlayOneShot(TPDrainSound);

        UpdateTechpoints(drainValue);
        AnimateDamageText();
    }

    public override void TakeDamage(CharacterStateController attacker, int damage, bool showCrit = false)
    {
        if(attacker != null)
        {
            // The player turns toward the attacker unless a foe is already adjacent on that side,
            // so it keeps facing an enemy it is engaged with.
            if (attacker.transform.position.x < transform.position.x - 0.5f && adjacentFoesByLocation[(int)HorizontalLocation.LEFT].Count == 0)
            {
                FaceLeft();
            }
            else if (attacker.transform.position.x > transform.position.x + 0.5f && adjacentFoesByLocation[(int)HorizontalLocation.RIGHT].Count == 0)
            {
                FaceRight();
            }
        }

        
        if(boostTurns > 0)
        {
            damage -= (Stats[0].Defense * 5) / 4;
        }
        else
        {
            damage -= Stats[0].Defense;
        }

        DamageText.text = string.Empty;

        // With damage 10 and Defense 12, the result -2 clamps to 0. That shows MISS and suppresses
        // the critical label.
        if(damage < 0)
        {
            damage = 0;
        }

        if (damage <= 0)
        {
            showCrit = false;
        }

        // The critical label is written first, and the damage number is then appended to it.
        if (showCrit)
        {
            DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.CRITICAL, null);
        }

        if (damage <= 0)
        {
            DamageText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MISS, DamageText);
        }
        else
        {
            TranslationManager.Singleton.SetFont(DamageText);
            DamageText.text += "-" + damage.ToString();
            PlayerSoundCont.PlayGetHit();
        }

        base.TakeDamage(attacker, damage, showCrit);
    }

    public override void CombatIdleEntered()
    {
        // Shows combat UI. The first-combat tutorial plays while the PlayerPrefs flag is 0 outside
        // the tutorial map; otherwise combat music starts.
        base.CombatIdleEntered();
        
        CombatUiFade.ActivateUI(true);

        if (InGameTutorial.Singleton && !Map.TutorialLoaded && PlayerPrefs.GetInt("FirstCombatUITut", 0) == 0)
        {
            InGameTutorial.Singleton.ShowFirstCombat();
        }
        else
        {
            AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.COMBAT_SCHOOL, 0.5f);
        }
    }

    public override void CameraShake(bool fullShake)
    {
        // Only full shakes do anything; a call with false is ignored.
        if (fullShake)
        {
            StartCoroutine(CameraShakeAnimation(fullShake));
        }
    }

    IEnumerator CameraShakeAnimation(bool fullShake)
    {
        CameraShakeOn = true;
        // The flag is inverted, so a full shake reaches the tween as false and uses strength 1,
        // vibrato 25 and randomness 10.
        fullShake = !fullShake;
        Camera.main.transform.DOShakePosition(0.5f, fullShake ? 2.5f : 1, fullShake ? 50 : 25, fullShake ? 25 : 10);

        // CameraShakeOn stays true for the same 0.5 s the shake tween runs.
        yield return new WaitForSeconds(0.5f);
        CameraShakeOn = false;
    }

    public void MissionFailed()
    {
        GetComponent<CharacterAnimController>().Play("PassOut");

        InItDeath();
    }

    /// <summary>
    /// Hides the combat UI and pauses, then shows the game over screen 1.2 s later through the
    /// name-based Invoke.
    /// </summary>
    protected override void InItDeath()
    {
        CombatUiFade.ActivateUI(false);
        PauseMenu.Paused = true;
        Invoke("EndGame", 1.2f);
    }

    protected override void Update()
    {
        base.Update();

        if (ObjectiveController.Singleton && CombatUiFade)
        {
            // Runs every frame while no foes are adjacent: it picks the stealth track for chapters
            // 0 to 2 and leaves others unchanged, hides the combat UI and returns to NORMAL state.
            if (adjacentFoes == 0)
            {
                switch (ObjectiveController.Singleton.ChapterIndex)
                {
                    case 0:
                        AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_SCHOOL);
                        break;
                    case 1:
                        AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_FACTORY);
                        break;
                    case 2:
                        AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_CHANAX);
                        break;
                }
                
                CombatUiFade.ActivateUI(false);
                CurrentState = State.NORMAL;
            }
        }
    }

    private void EndGame()
    {
        AudioControl.Singleton.ToggleBackingMusic(false);

        switch (ObjectiveController.Singleton.ChapterIndex)
        {
            case 0:
                AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_SCHOOL);
                break;
            case 1:
                AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_FACTORY);
                break;
            case 2:
                AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.STEALTH_CHANAX);
                break;
        }

        GameOverScreen.gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        Map = null;
        // Clears the static so nothing keeps using a destroyed player.
        Player = null;
    }

    public override void TurnEnded()
    {
        // Pairs with StartTurn: the player's node becomes unwalkable outside its turn.
        AstarPath.active.GetNearest(transform.position).node.Walkable = false;

        if (boostTurns > 0 && !boostGrantedThisTurn)
        {
            boostTurns--;

            // Counting down from 3 plays "3To2" and then "2To1". Any other remaining count,
            // including 0, plays "1To0" and stops the boost particles.
            if (boostTurns == 2)
            {
                BoostAnimController.Play("3To2");
            }
            else if (boostTurns == 1)
            {
                BoostAnimController.Play("2To1");
            }
            else
            {
                BoostAnimController.Play("1To0");
                BoostParticles.Stop();
            }

            AudioControl.Singleton.PlayOneShot(BoostOff);
        }

        boostGrantedThisTurn = false;

        // With no adjacent foes the boost ends entirely, whatever turns remain.
        if (adjacentFoes == 0)
        {
            boostTurns = 0;
            BoostAnimController.gameObject.SetActive(false);
            BoostParticles.Stop();
        }

        base.TurnEnded();
    }

    public void SetCharacter(string charName)
    {
        if(CurrentCharacter)
        {
            // Destroy is deferred to the end of the frame, so the old model is also deactivated
            // below to hide it at once.
            Destroy(CurrentCharacter);
        }

        // The model is loaded from Resources by the given name and placed at the player's origin.
        Transform newCharacter = Instantiate(Resources.Load<Transform>(charName));
        newCharacter.SetParent(this.transform);
        newCharacter.localPosition = Vector3.zero;

        if(newCharacter != null)
        {
            if(CurrentCharacter != null)
            {
                CurrentCharacter.SetActive(false);
            }

            CurrentCharacter = newCharacter.gameObject;
            // The prefab needs a child named "Shadow" with a SpriteRenderer.
            Shadow = CurrentCharacter.transform.FindChild("Shadow").GetComponent<SpriteRenderer>();
            CurrentCharacter.SetActive(true);

            PlayerSoundCont = CurrentCharacter.GetComponent<PlayerSound>();

            GetComponent<CharacterAnimController>().OnCharacterChanged(CurrentCharacter);
        }

        // Names outside these four, such as the stealth-mission model, leave PortraitIndex at its
        // previous value.
        if(charName == "Gumball")
        {
            PortraitIndex = 0;
        }
        else if (charName == "Darwin")
        {
            PortraitIndex = 1;
        }
        else if (charName == "Anais")
        {         
            PortraitIndex = 2;
        }
        else if (charName == "Penny")
        {        
            PortraitIndex = 3;
        }
    }
}
