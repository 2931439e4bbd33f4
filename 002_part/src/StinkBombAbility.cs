/*
 * Drops a bomb at the player on one activation and detonates it on the next, blasting floor tiles
 * in rings that spread out from the bomb. The placing call parents the bomb to the nearest
 * pathfinding node's parent and swaps the ability card to the bomb-clicker image. The detonating
 * call gathers floor tiles, enemies and lootable objects from a TileRange-sized box cast. It maps
 * the tiles into the tilePositions grid and starts the Explosions coroutine, which damages enemies
 * and opens desks and crates on each exploded tile. Both grids are sized once in Start, so
 * TileRange must be set before then.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StinkBombAbility : Ability
{
    public GameObject Bomb;
    public int TileRange;
    public int Damage;
    public GameObject ExplosionEffect;
    public Sprite BombClickerImage;
    public AudioClip ExplosionSound;

    /// <summary>
    /// When false, the next ActivateAbility places a bomb; when true, it detonates the placed one.
    /// </summary>
    bool detonate = false;
    GameObject bomb;
    /// <summary>
    /// Grid of tile centres around the bomb, with the bomb's tile at index [TileRange / 2,
    /// TileRange / 2]. A null cell means there was no floor tile there, or the cell has already
    /// been handled.
    /// </summary>
    Vector2?[,] tilePositions;
    bool[,] sameParent;
    Vector2 bombPos;
    List<EnemyStateController> enemiesFound = new List<EnemyStateController>();
    List<LootableObject> lootFound = new List<LootableObject>();

    private void Start()
    {
        tilePositions = new Vector2?[TileRange, TileRange];
        sameParent = new bool[TileRange, TileRange];
    }

    public override void ActivateAbility()
    {
        // The base call runs on both the placing call and the detonating call.
        base.ActivateAbility();

        if (!detonate)
        {
            bomb = Instantiate(Bomb);
            bomb.transform.position = PlayerStateController.Player.transform.position;
			var nearestNode = AstarPath.active.GetNearest(bomb.transform.position).node;
			// The bomb's parent is used later to tell tiles of the bomb's own floor group from
			// other floor tiles.
			bomb.transform.SetParent(((PointNode)nearestNode).gameObject.transform.parent);
			detonate = true;

            UIControls.Used = false;
            // The card shows the bomb-clicker sprite on a plain holder with its text hidden.
            Image img = UIControls.AbilityCard.GetComponent<Image>();
            img.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(img, BombClickerImage);
            img.DOKill();
            img.color = Color.white;
            img.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(UIControls.CardHolder, UIControls.CardHolderPlain);
            UIControls.CardHolder.GetComponentInChildren<Text>().enabled = false;
		}
		else
		{
			PlayerStateController.Player.CameraShake(true);
			Vector2 endPoint = bomb.transform.position;

			//detonate
			var hits = Physics2D.BoxCastAll(endPoint, new Vector2(TileRange, TileRange), 0, Vector2.up);


			List<Vector3> childPos = new List<Vector3>();
			List<Vector3> parentPos = new List<Vector3>();
			for (int i = 0; i < hits.Length; i++)
			{
				// A floor hit whose transform is the bomb's parent goes to childPos, and any other
				// floor hit goes to parentPos. sameParent records this split for each cell.
				if (hits[i].transform.gameObject.layer == LayerMask.NameToLayer("Floor"))
				{
					if (hits[i].transform == bomb.transform.parent)
                    {
						childPos.Add(hits[i].transform.position);
					}
					else
					{
						parentPos.Add(hits[i].transform.position);
					}
				}
			}

            Vector2 bombPos = bomb.transform.position; 
            int offsetX = TileRange / 2;
            int offsetY = TileRange / 2;


            // Offsets run from -offset to offset-1. With TileRange 5, offset is 2, so x runs from
            // -2 to 1 and fills indices 0 to 3. A cell is filled when a floor tile lies within 0.1
            // units of the bomb position plus that whole-number offset, ignoring z. The bomb's own
            // group is checked first, and unmatched cells keep their earlier value.
            for (int x = -offsetX; x < offsetX; x++)
            {
                for (int y = -offsetY; y < offsetY; y++)
                {
                    float posX = bombPos.x + x;
                    float posY = bombPos.y + y;
					if (childPos.Exists(i => Vector3.Distance(new Vector3(posX, posY, i.z), i) < 0.1f))
					{
						tilePositions[offsetX + x, offsetY + y] = (Vector2)childPos.Find(i =>Vector3.Distance(new Vector3(posX, posY, i.z), i) < 0.1f);
                        sameParent[offsetX + x, offsetY + y] = true;
					}
					else if (parentPos.Exists(i => Vector3.Distance(new Vector3(posX, posY, i.z), i) < 0.1f))
					{
						tilePositions[offsetX + x, offsetY + y] = (Vector2)parentPos.Find(i => Vector3.Distance(new Vector3(posX, posY, i.z), i) < 0.1f);
						sameParent[offsetX + x, offsetY + y] = false;
                    }
				}
			}

            foreach (RaycastHit2D hit in hits)
            {
                EnemyStateController esc = hit.transform.gameObject.GetComponent<EnemyStateController>();
                // A hit with no enemy component, or whose enemy is already listed, is checked for
                // loot instead. Both lists skip duplicates.
                if (esc && !enemiesFound.Contains(esc))
                {
                    enemiesFound.Add(esc);
                }
                else
                {
                    LootableObject loot = hit.transform.gameObject.GetComponent<LootableObject>();
                    if (loot && !lootFound.Contains(loot))
                    {
                        lootFound.Add(loot);
                    }
                }
            }

            StartCoroutine(Explosions());

			bombPos = bomb.transform.position;
			// Explosions reads only the grids and lists, not the bomb, so the bomb can be removed
			// at once.
			Destroy(bomb);
			bomb = null;
				
        }
    }

    IEnumerator Explosions()
    {
        PlayerStateController.Player.PlayerSoundCont.PlaySpyGadgetAbility(PlayerSound.SpyGadgetSound.BOMB);

        // Snapshot taken before cells are nulled below, so the gap checks still see tiles that
        // have already exploded.
        Vector2?[,] original = new Vector2?[TileRange, TileRange];
        for (int a = 0; a < TileRange; a++)
        {
            for (int b = 0; b < TileRange; b++)
            {
                original[a, b] = tilePositions[a, b];
            }
        }

		int startX = TileRange / 2;
		int startY = TileRange / 2;
		int currentRingNumber = 0;
		// Ring r covers columns and rows from centre - r to centre + r. With TileRange 5 the
		// centre is 2 and rings 0 and 1 run, with ring 1 spanning indices 1 to 3.
		while (currentRingNumber < TileRange / 2)
		{
			for (int i = -currentRingNumber; i <= currentRingNumber; i++)
			{
				bool spawn = true;
                
				int posx = startX + i;
                int xStart = posx;
                int x = posx;
                // The > 0 bound leaves out column index 0.
                if (posx < TileRange && posx > 0)
                {
                    // Walks from this column back toward the centre along the ring's row startY +
                    // ring in the snapshot, and any missing tile blocks the whole column. Each
                    // step waits a frame, which staggers the blasts.
                    while (x != startX)
                    {
                        if (!original[x, startY + currentRingNumber].HasValue)
                        {
                            spawn = false;
                            break;
                        }
                        if (xStart < startX)
                        {
                            x++;
                        }
                        if (xStart > startX)
                        {
                            x--;
                        }
						yield return null;
					}

					if (spawn)
					{
						for (int k = -currentRingNumber; k <= currentRingNumber; k++)
						{
							int posy = startY + k;
                            if (spawn && posy > 0 && posy < TileRange)
                            {
                                // Cells handled by an inner ring were nulled, so within one run
                                // each tile is processed at most once.
                                if (tilePositions[posx, posy].HasValue)
                                {
                                    int yStart = posy;
                                    int y = posy;
									// Does the same gap walk vertically, from this row back to the
									// centre row within the column.
									while (y != startY)
									{
                                        if (!original[posx, y].HasValue)
                                        {
                                            spawn = false;
                                            break;
                                        }
                                        if (yStart < startY)
										{
											y++;
										}
										if (yStart > startY)
										{
											y--;
										}
									    yield return null;
									}
                                    if (spawn)
                                    {
                                        Vector3 spawnPos = new Vector3(tilePositions[posx, posy].Value.x, tilePositions[posx, posy].Value.y);
                                        Instantiate(ExplosionEffect, spawnPos, Quaternion.identity);

                                        // Enemies and loot are matched to the blast by position
                                        // within 0.1 units, ignoring z.
                                        EnemyStateController esc = enemiesFound.Find(item => item != null && Vector3.Distance(new Vector3(spawnPos.x, spawnPos.y, item.transform.position.z), item.transform.position) < 0.1f);
                                        if (esc)
                                        {
                                            esc.TakeDamage(PlayerStateController.Player, Damage);
                                        }

                                        LootableObject loot = lootFound.Find(item => item != null && Vector3.Distance(new Vector3(spawnPos.x, spawnPos.y, item.transform.position.z), item.transform.position) < 0.1f);
                                        if (loot)
                                        {
											if (loot is StudentDesk || loot is Crate)
											{
                                                // A crate's MetalCrate flag is cleared before
                                                // Collect is called.
                                                if (loot is Crate)
                                                {
                                                    ((Crate)loot).MetalCrate = false;
                                                }
												loot.Collect();
                                            }
                                        }
                                    }
                                    // The cell is cleared whether it exploded or was blocked, so
                                    // later rings skip it.
                                    tilePositions[posx, posy] = null;
								}
							}
							// Resets the flag so that a blocked row does not block the next row of
							// this column.
							spawn = true;
						}
					}
				}
            }
            currentRingNumber++;
		}

    }

    /// <summary>
    /// Left empty, so this ability's cooldown is not advanced through this override.
    /// </summary>
    public override void UpdateCoolDown()
    {
    }

}
