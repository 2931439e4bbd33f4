using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// possible tile on the board, when activated the player or the enemy takes damage unless they are on top of it as it closes (enemies are safe currently)
/// </summary>
public class SpikeTrap : MonoBehaviour {

    public static List<SpikeTrap> SpikeTraps = new List<SpikeTrap>();
    private const int damageDealt = 50;
    public Sprite OpenSprite, ClosedSprite;
    public EnemyStateController CurrentEnemy;
    private bool activated = false;
    private SpriteRenderer spriteRenderer;
    bool enemyOnTop = false, playerOnTop = false;

    void Start() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Any starting sprite other than ClosedSprite counts as open.
        activated = spriteRenderer.sprite == ClosedSprite ? false : true;
        // Static registry of live traps, emptied again in OnDestroy so destroyed traps are not
        // kept.
        SpikeTraps.Add(this);
    }

    /// <summary>
    /// this is called when the player starts their turn so as to deal damage to the enemy if they are on top when the trap is open
    /// </summary>
    public void UpdateSprite()
    {
        // An enemy on top freezes the trap closed; it stays closed until that enemy leaves.
        if (!enemyOnTop)
        {
            activated = !activated;
            spriteRenderer.sprite = activated ? OpenSprite : ClosedSprite;
            // Damage happens only on the turn the trap flips open under a player already on top.
            if (playerOnTop && activated)
            {
                PlayerStateController.Player.TakeDamage(null, damageDealt, false);
            }
        }
    }

    /// <summary>
    /// the colliders are set for this one, we check whether it is open or closed when stepping onto the trap 
    /// </summary>
    void OnTriggerEnter2D(Collider2D col)
    {
        PlayerStateController player = col.gameObject.GetComponent<PlayerStateController>();
        // Stepping onto an open trap hurts at once; playerOnTop is set only when entering a closed
        // trap, so a later opening then hurts.
        if (activated && player)
        {
            PlayerStateController.Player.TakeDamage(null, damageDealt, false);
        }
        else if (player) { playerOnTop = true; }

        EnemyStateController enemy = col.gameObject.GetComponent<EnemyStateController>();

        if (!spriteRenderer)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        //if an enemy steps on top, we don't want anyone to take damage until such a moment when the enemy isn't on top of it anymore
        if (enemy && spriteRenderer)
        {
            // An enemy stepping on forces the trap closed, and the enemy itself never takes
            // damage.
            activated = false;
            enemyOnTop = true;
            spriteRenderer.sprite = ClosedSprite;
            CurrentEnemy = enemy;

        }
    }

    public void OnTriggerExit2D(Collider2D col) {
        EnemyStateController enemy = col.gameObject.GetComponent<EnemyStateController>();
        // Only the enemy recorded as on top releases the trap; other enemies leaving do not.
        if (enemy && enemy == CurrentEnemy) {
            enemyOnTop = false;
            CurrentEnemy = null;
        }
        PlayerStateController player = col.gameObject.GetComponent<PlayerStateController>();
        if (player)
        {
            playerOnTop = false;
        }
    }

    void OnDestroy() {
        SpikeTraps.Remove(this);
    }
}   
