/*
 * Stationary enemy that spawns dogs instead of taking turns. Start blocks its pathfinding node and
 * spawns at once, and Update spawns again every SPAWN_RATE seconds while fewer than MAX_SPAWNED
 * live dogs are tracked. TakeDamage maps the remaining health to one of four states that pick the
 * spawn and hit animations, and on death it frees the node. Its turn, facing, movement and combat
 * overrides are empty, so the house never moves or fights.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DogSpawner : EnemyStateController
{
    const float SPAWN_RATE = 30.0f;
    const int MAX_SPAWNED = 3;

    enum HealthState
    {
        FIRST,
        SECOND,
        THIRD,
        FOURTH,
    }

    public Animator AnimatorController;
    public DogSpawnerAnimation SpawnAnimation;
    /// <summary>
    /// Defaults to FIRST, so full-health animations play until the first damage.
    /// </summary>
    DogSpawner.HealthState StateOfHealth;
    float TimeSinceLastSpawn;
    public List<EnemyStateController> CurrentSpawnedEnemies = new List<EnemyStateController>();

    protected override void Awake()
    {
        // Do nothing, dog house needs to be always there
    }

    protected override void Start()
    {
        // Without an ObjectiveController nothing runs, including base.Start, so no node is blocked
        // and no dog spawns.
        if(ObjectiveController.Singleton)
        {
            base.Start();
            // Units path around the house while it stands; the node is made walkable again at
            // death.
            AstarPath.active.GetNearest(transform.position).node.Walkable = false;
            StartSpawnDogAnimation();
        }
    }

    void StartSpawnDogAnimation()
    {
        // Destroyed dogs compare equal to null and are dropped here; --i rechecks the index after
        // the list shifts.
        for (int i = 0; i < CurrentSpawnedEnemies.Count; ++i)
        {
            if(CurrentSpawnedEnemies[i] == null)
            {
                CurrentSpawnedEnemies.RemoveAt(i);
                --i;
            }
        }

        // At the cap the timer is not reset, so Update calls this on every frame until a dog dies
        // and a slot opens.
        if (CurrentSpawnedEnemies.Count < MAX_SPAWNED)
        {
            switch (StateOfHealth)
            {
                case HealthState.FIRST:
                    AnimatorController.Play("Spawn_100");
                    break;
                case HealthState.SECOND:
                    AnimatorController.Play("Spawn_75");
                    break;
                case HealthState.THIRD:
                    AnimatorController.Play("Spawn_50");
                    break;
                case HealthState.FOURTH:
                    AnimatorController.Play("Spawn_25");
                    break;
            }

            SpawnAnimation.SpawnDog();
            // The timer resets even when SpawnDog starts nothing or the target node turns out to
            // be blocked.
            TimeSinceLastSpawn = 0.0f;
        }
    }

    public override void TakeDamage(CharacterStateController attacker, int damage, bool showCrit = false)
    {
        if (damage > 0)
        {
            DamageText.text = "-" + damage.ToString();

            AnimateDamageText(false);

            // A return of 0 counts as death.
            bool isDead = CharacterHP.DecrementHealth(damage) == 0;

            if (isDead)
            {
				// A copy is iterated, so the tracked list can change while each detector is told
				// this collider has left.
				foreach (EnemyDetector detector in trackedDetectors.ToArray()) {
					detector.OnTriggerExit2D (GetComponent<Collider2D> ());
				}

                // Disable detector colliders as they are not destroyed yet
                foreach (EnemyDetector detector in GetComponentsInChildren<EnemyDetector>())
                {
                    detector.OwnerDied();
                }

                Destroy(GetComponent<Collider2D>());
                Destroy(GetComponent<Rigidbody2D>());

                InItDeath();
                AstarPath.active.GetNearest(transform.position).node.Walkable = true;
            }
            else
            {
                // For example, 60 of 100 HP gives 0.6, which is SECOND; exactly 0.75 is also
                // SECOND, because each test is strictly greater.
                float healthRatio = (float)CharacterHP.GetCurrentHealth() / (float)Stats[ObjectiveController.Singleton.ChapterIndex].MaxHealth;
                if (healthRatio > 0.75f)
                {
                    StateOfHealth = HealthState.FIRST;
                }
                else if (healthRatio > 0.5f)
                {
                    StateOfHealth = HealthState.SECOND;
                }
                else if (healthRatio > 0.25f)
                {
                    StateOfHealth = HealthState.THIRD;
                }
                else
                {
                    StateOfHealth = HealthState.FOURTH;
                }

                // A hit animation plays only after two seconds since the last spawn, so a spawn
                // animation started within that time is not replaced.
                if (TimeSinceLastSpawn > 2.0f)
                {
                    switch (StateOfHealth)
                    {
                        case HealthState.FIRST:
                            AnimatorController.Play("Hit_100");
                            break;
                        case HealthState.SECOND:
                            AnimatorController.Play("Hit_75");
                            break;
                        case HealthState.THIRD:
                            AnimatorController.Play("Hit_50");
                            break;
                        case HealthState.FOURTH:
                            AnimatorController.Play("Hit_25");
                            break;
                    }
                }
            }
        }
        // The hit sound plays on every call, including zero damage and death.
        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.HIT);
	}

    protected override void Update()
    {
        // base.Update is not called; this timer is all the per-frame work the house does.
        TimeSinceLastSpawn += Time.deltaTime;
        if(TimeSinceLastSpawn >= SPAWN_RATE)
        {
            StartSpawnDogAnimation();
        }
    }

    public override void CameraShake(bool fullShake)
    {
    }

    public override void CheckCombatStance()
    {
        // Required from base, do nothing
    }

    public override void FaceLeft()
    {
    }

    public override void FaceRight()
    {
    }

    public override void CombatIdleEntered()
    {
    }

    public override void MovementEnded(bool didMove)
    {
    }

    public override void MovementStarted()
    {
    }

    public override void StartTurn()
    {
    }

    public override void TurnEnded()
    {
    }

    public override void IncrementAdjacentFoes(EnemyDetector.FoeLocation location, CharacterStateController foe)
    {
    }

    public override void DecrementAdjacentFoes(EnemyDetector.FoeLocation location, CharacterStateController foe)
    {
    }

    public override void AttackAnimDone()
    {
    }

    public override bool IsFacingLeft()
    {
        return false;
    }

    public override bool IsTargetEnemyBehind()
    {
        return false;
    }
}
