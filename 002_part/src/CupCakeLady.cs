/*
 * Enemy that, outside stealth missions, telegraphs an area attack over two turns. On one turn, if
 * it is off cooldown and the player is detectable inside a box around it, it places warning tiles
 * over reachable floor and ends its turn, but only when a tile covers the player. On its next turn
 * it plays its second attack, and at the hit frame it turns the tiles into effects and damages the
 * player if they are still in the box. showWarning carries state between the two turns, and
 * coolDownCounter counts down in MovementEnded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[RequireComponent(typeof(CharacterAnimController))]
public class CupCakeLady : EnemyStateController
{
    [Header("CupCake Specific")]
    public int CoolDown = 3;
    public int TileRange;
    public GameObject WarningTile;
    public ParticleSystem AttackEffect;
    public int DamageMultiplier = 3;
    private int coolDownCounter;
    private List<GameObject> SpawnedWarningTiles = new List<GameObject>();
    private List<ParticleSystem> SpawnedEffects = new List<ParticleSystem>();
    private bool showWarning;

    protected override void Start()
    {
        base.Start();
        // Difficulty is cast to int, so each step removes one from the cooldown and adds one tile
        // of range.
        CoolDown -= (int)ObjectiveController.Singleton.CurrentDifficulty;
        TileRange += (int)ObjectiveController.Singleton.CurrentDifficulty;
        GetComponent<CharacterAnimController>().hasSecondAttackAnim = false;
    }

    public override void StartTurn()
    {
        if (GameTurnController.Singleton.StealthMission == false)
        {
            if (!showWarning && coolDownCounter <= 0)
            {
                // The box side is TileRange / 2 units, so TileRange 6 gives a 3 by 3 box, swept
                // one unit upward against the PlayerDetection layer only.
                if (PlayerStateController.Player.Detectable && Physics2D.BoxCast(transform.position, new Vector2(TileRange / 2.0f, TileRange / 2.0f), 0, Vector2.up, 1, 1 << LayerMask.NameToLayer("PlayerDetection")))
                {
                    // If no warning tile lands on the player, nothing is committed and the turn
                    // falls through to base.StartTurn as a normal move.
                    if (SpawnWarningTiles())
                    {
                        isInCombat = true;
                        GetComponent<CharacterAnimController>().SetCombatStance(isInCombat);
                        showWarning = true;
                        // EndTurn runs straight away, so the turn spent placing warnings includes
                        // no movement.
                        GameTurnController.Singleton.EndTurn(false);
                        return;
                    }
                }
            }
            else if (showWarning)
            {
                ActivateAbility();
                return;
            }
        }
        base.StartTurn();
    }

    public override void MovementEnded(bool didMove)
    {
        // While warnings are showing, base movement handling is skipped and the cooldown does not
        // tick.
        if (!showWarning)
        {
            base.MovementEnded(didMove);
            // The counter can go below zero; any value of zero or less counts as ready in
            // StartTurn.
            --coolDownCounter;
        }
    }

    private void ActivateAbility()
    {
        // All the work runs in the animation hit callback, so tiles, damage and EndTurn happen at
        // the hit frame of Attack2 rather than when it starts.
        GetComponent<CharacterAnimController>().eventDetector.hitCallback = () =>
            {
                for (int i = 0; i < SpawnedWarningTiles.Count; ++i)
                {
                    SpawnedEffects.Add(Instantiate(AttackEffect, SpawnedWarningTiles[i].transform.position, Quaternion.identity));
                    Destroy(SpawnedWarningTiles[i]);
                }
                SpawnedWarningTiles.Clear();

                showWarning = false;
                coolDownCounter = CoolDown;

                // Damage depends only on the player still being in the same box at hit time, not
                // on which tile they stand on; with chapter AttackDamage 10 and DamageMultiplier 3
                // the hit deals 30.
                if (Physics2D.BoxCast(transform.position, new Vector2(TileRange / 2.0f, TileRange / 2.0f), 0, Vector2.up, 1, 1 << LayerMask.NameToLayer("PlayerDetection")))
                {
                    PlayerStateController.Player.TakeDamage(this,Stats[ObjectiveController.Singleton.ChapterIndex].AttackDamage * DamageMultiplier,true);
                }

                StartCoroutine(EffectsDestroyer());

                GameTurnController.Singleton.EndTurn(false);
            };
        GetComponent<CharacterAnimController>().Play("Attack2");
    }

    /// <summary>
    /// Effects are removed three seconds after the hit, and the list is cleared so the next attack
    /// starts empty.
    /// </summary>
    IEnumerator EffectsDestroyer()
    {
        yield return new WaitForSeconds(3);
        for (int i = 0; i < SpawnedEffects.Count; ++i)
        {
            Destroy(SpawnedEffects[i].gameObject);
        }
        SpawnedEffects.Clear();
    }

    private bool SpawnWarningTiles()
    {
        // tilesGrid holds floor positions by offset: cell [halfRange + i, halfRange + j] is the
        // tile at (x + i, y + j). With TileRange 6, halfRange is 3 and i and j run from -3 to 2,
        // filling indices 0 to 5.
        Vector2?[,] tilesGrid = new Vector2?[TileRange, TileRange];
        RaycastHit2D[] floorTiles = Physics2D.BoxCastAll(transform.position, new Vector2(TileRange / 2.0f, TileRange / 2.0f),
                                                               0, Vector2.up, 1, 1 << LayerMask.NameToLayer("Floor"));
        List<Vector3> floorPositions = new List<Vector3>();
        for (int i = 0; i < floorTiles.Length; ++i)
        {
            floorPositions.Add(floorTiles[i].transform.position);
        }

        bool PlayerHasBeenHit = false;
        Vector2 castPos = transform.position;
        const int centerOffset = 0;

        int halfRange = TileRange / 2;
        for (int i = -halfRange; i < halfRange; ++i)
        {
            for (int j = -halfRange; j < halfRange; ++j)
            {
                float posX = castPos.x + i;
                float posY = castPos.y + j;
                // A floor tile matches only when its centre lies within 0.1 units of the integer
                // offset; z is taken from the candidate, so only x and y count.
                if (floorPositions.Exists(v => Vector3.Distance(new Vector3(posX, posY, v.z), v) < 0.1f))
                {
                    tilesGrid[halfRange + i, halfRange + j] = floorPositions.Find(v => Vector3.Distance(new Vector3(posX, posY, v.z), v) < 0.1f);
                }
            }
        }

        // untouchedGrid keeps the full floor layout for path checks, because tilesGrid cells are
        // set to null as they are handled.
        Vector2?[,] untouchedGrid = new Vector2?[TileRange,TileRange];
        for(int y =0; y < TileRange ; ++y)
        {
            for(int x=0; x < TileRange ; ++x)
            {
                untouchedGrid[y,x] = tilesGrid[y,x];
            }
        }

        // i is a ring radius, from 0 to halfRange - 1; columns j and rows k each run from -i to i,
        // so tiles are handled in growing squares around the centre.
        for (int i = 0; i < (TileRange / 2) + centerOffset; ++i)
        {
            for (int j = -i; j <= i; ++j)
            {
                bool isValidRow = true;
                int xPos = halfRange + j;
                int saveXPos = xPos;
                int newPos = xPos;

                // Column 0 is never used, and row 0 is likewise skipped by the yPos > 0 test
                // below.
                if (saveXPos < TileRange && saveXPos > 0)
                {
                    // The column is accepted only if every floor cell on row halfRange + i, from
                    // xPos toward the centre column and not including it, exists.
                    while (newPos != halfRange)
                    {
                        if (!untouchedGrid[newPos, halfRange + i].HasValue)
                        {
                            isValidRow = false;
                            break;
                        }

                        if (saveXPos < halfRange)
                            ++newPos;
                        if (saveXPos > halfRange)
                            --newPos;
                    }

                    if (isValidRow)
                    {
                        for (int k = -i; k <= i; ++k)
                        {
                            int yPos = halfRange + k;
                            if (isValidRow && yPos > 0 && yPos < TileRange && tilesGrid[xPos, yPos].HasValue)
                            {
                                int saveYPos = yPos;
                                int currentPos = yPos;
                                // The tile is accepted only if its own column has floor on every
                                // cell from yPos toward the centre row, not including the centre
                                // row itself.
                                while (currentPos != halfRange)
                                {
                                    if (!untouchedGrid[xPos, currentPos].HasValue)
                                    {
                                        isValidRow = false;
                                        break;
                                    }

                                    if (saveYPos < halfRange)
                                        ++currentPos;
                                    if (saveYPos > halfRange)
                                        --currentPos;
                                }


                                if (isValidRow)
                                {
                                    Vector3 pos = new Vector3(tilesGrid[xPos, yPos].Value.x, tilesGrid[xPos, yPos].Value.y);
                                    GameObject warningTile = Instantiate(WarningTile, pos, Quaternion.identity);
                                    SpawnedWarningTiles.Add(warningTile);  
                                    // Warnings are parented to the enemy, so they move with it and
                                    // are destroyed with it.
                                    warningTile.transform.SetParent(transform);
                                    warningTile.transform.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.3f);
                                    // The player's z is copied in so the 0.3 distance test
                                    // compares only x and y.
                                    pos.z = PlayerStateController.Player.transform.position.z;
                                    if(Vector3.Distance(pos,PlayerStateController.Player.transform.position) < 0.3f)
                                    {
                                        PlayerHasBeenHit = true;
                                    }
                                }
                                // The cell is cleared whether it was accepted or not, so no tile
                                // is spawned or retried at a larger radius.
                                tilesGrid[xPos, yPos] = null;
                            }

                            // Reset so a failed column walk for one row does not block the rows
                            // after it.
                            isValidRow = true;
                        }
                    }
                }
            }
        }

        // If no warning covers the player, all of them are removed and false is returned, so no
        // warning stays on screen.
        if (PlayerHasBeenHit == false)
        {
            for (int i = 0; i < SpawnedWarningTiles.Count; ++i)
            {
                Destroy(SpawnedWarningTiles[i]);
            }
            SpawnedWarningTiles.Clear();
        }
        return PlayerHasBeenHit;
    }
}
