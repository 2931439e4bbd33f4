using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Attatched to every floortile prefab, this keeps track of the line of sight for that prefab
/// </summary>
public class TileLOSTracker : MonoBehaviour {
    private SpriteRenderer lineOfSightSprite;



    public bool playerPresent;
    List<CharacterStateController> enemies = new List<CharacterStateController>();

    public int enemyCount;
	
	public void Awake () {
        // Forced to a trigger so the player's detector passes through and raises the enter and
        // exit events.
        GetComponent<Collider2D>().isTrigger = true;
	}

    public SpriteRenderer ReturnSprite() {
        return lineOfSightSprite;
    }
	
    //this is based on the detector sphere collider built into the player model, updates on whether the player can be "seen" by this object
    public void OnTriggerEnter2D(Collider2D collider)
    {
        // Only the player's detector counts; any other collider, including enemies, is ignored by
        // name.
        if (collider.name != "DetectorForEnemyLOS")
            return;
        playerPresent = true;
        // The list holds EnemyStateController entries only, since EnemyInRange is the sole place
        // that adds to it.
        foreach (EnemyStateController enemy in enemies)
        {
            enemy.PlayerDetected(this.transform.position);
        }
    }
    //cont.
    public void OnTriggerExit2D(Collider2D collider) {
        if (collider.name != "DetectorForEnemyLOS")
            return;
        playerPresent = false;
    }



    //essentially the same as the player but tracking when an enemy enters the objects awareness and doing the appropriate thing
    public void EnemyInRange(EnemyStateController character) {
        // Duplicates are skipped so one enemy is never notified twice for a single tile.
        if (!enemies.Contains(character))
            enemies.Add(character);
        // One shared sight sprite per tile, created by the first enemy and kept until the last one
        // leaves.
        if (lineOfSightSprite == null) {
            lineOfSightSprite = Instantiate(character.LOSAnimator).GetComponent<SpriteRenderer>();
            lineOfSightSprite.DOKill();
            lineOfSightSprite.color = new Color(1, 1, 1, .2f);
            lineOfSightSprite.transform.SetParent(transform);
            lineOfSightSprite.transform.localPosition = Vector3.zero;
        }
        enemyCount = enemies.Count;
        // An enemy arriving while the player already stands here detects the player at once,
        // without waiting for a new trigger event.
        if(playerPresent) {
            character.PlayerDetected(this.transform.position);
        }
    }

    public void EnemyOutOfRange(EnemyStateController character) {
        enemies.Remove(character);
        // The sprite is destroyed only when no enemy still sees this tile.
        if (enemies.Count == 0) {
            if (lineOfSightSprite != null) {
                Destroy(lineOfSightSprite.gameObject);
            }
            lineOfSightSprite = null;
        }
        enemyCount = enemies.Count;
    }
}
