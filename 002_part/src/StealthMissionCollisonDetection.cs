/*
 * Detects the player for an enemy in a stealth mission. While a collider on the PlayerDetection
 * layer stays inside this trigger, a raycast limited to that layer and walls checks line of sight.
 * When the player is seen, the enemy shows its exclamation mark and combat stance, every enemy and
 * the player stop by re-pathing to their own nearest node, the game is paused, and after 0.5
 * seconds the mission fails and objectives reset. Turn switches detection off while the sprite
 * fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Pathfinding;

public class StealthMissionCollisonDetection : MonoBehaviour
{

    SpriteRenderer sprite;
    /// <summary>
    /// Set on the first sighting so the failure sequence runs only once.
    /// </summary>
    bool dead = false;
    /// <summary>
    /// False while the fade started by Turn is running.
    /// </summary>
    bool active = true;

    void Start ()
    {
        sprite = GetComponent<SpriteRenderer>();
        sprite.sortingLayerName = "Default";
	}

    void OnTriggerStay2D(Collider2D collider)
    {
        int detectionLayer = LayerMask.NameToLayer("PlayerDetection");
        //Get layer of thing colliding
        if (active && collider.gameObject.layer == detectionLayer && !dead)
        {
            //Raycast to see if we can view
            EnemyStateController ourState = GetComponentInParent<EnemyStateController>();
            Vector3 ourPos = ourState.transform.position;
            Vector3 playerPos = collider.transform.position;
            Vector3 dir = playerPos - ourPos;

            // The ray only sees the detection layer and walls, so other objects never block it; if
            // a wall is hit first, the player is out of sight.
            int mask = (1 << detectionLayer) | (1 << LayerMask.NameToLayer("Wall"));

            RaycastHit2D hit = Physics2D.Raycast(ourPos, dir, Mathf.Infinity, mask);

            if(hit.collider.gameObject.layer == detectionLayer)
            {
                //Found the player, play the animation and do other stuff

                //Enable the exclamation mark
                ourState.ExclamationMark.enabled = true;
                ourState.ExclamationMark.GetComponent<SpriteRenderer>().color = Color.white;
                ourState.ExclamationMark.Rebind();
                ourState.ExclamationMark.Play("Exclamation");

                //Change our sprite
                CharacterAnimController ourAnim = ourState.GetComponent<CharacterAnimController>();
                ourAnim.SetCombatStance(true);
                ourAnim.Play("StartCombat");

                //Freeze all enemies
                foreach (EnemyStateController enemy in GameTurnController.Singleton.Enemies)
                {
                    // Each enemy is frozen, its path cleared, and a new unlimited search is sent
                    // to its own nearest node, so it stops where it stands.
                    PathFollower path = enemy.GetComponent<PathFollower>();
                    enemy.EnemyFreeze = true;
                    path.Reset();

                    PointNode point = AstarPath.active.GetNearest(enemy.transform.position).node as PointNode;
                    path.StartPathSearch(point.gameObject.transform.position, true);
                }

                //Freeze the player
                PauseMenu.Paused = true;
                PathFollower playerPath = PlayerStateController.Player.GetComponent<PathFollower>();
                playerPath.Reset();

                // The player stops the same way.
                PointNode playerPoint = AstarPath.active.GetNearest(PlayerStateController.Player.transform.position).node as PointNode;
                playerPath.StartPathSearch(playerPoint.gameObject.transform.position, true);

                dead = true;
                StartCoroutine(Dead());
            }


        }
    }

    public void Turn()
    {
        if(sprite)
        {
            active = false;
            // Subtracting alpha 1 from white gives fully transparent white; the fade back to alpha
            // 1 over 0.5 seconds re-enables detection when it completes.
            sprite.color = Color.white - new Color(0, 0, 0, 1);
            sprite.DOFade(1.0f, 0.5f).OnComplete(() => { active = true; });
        }
    }

    /// <summary>
    /// The delay gives the exclamation mark time to play before the mission fails.
    /// </summary>
    IEnumerator Dead()
    {
        yield return new WaitForSeconds(0.5f);

        //End the mission
        PlayerStateController.Player.MissionFailed();

        //Reset the objectives
        ObjectiveController.Singleton.ResetObjectives();
    }
}
