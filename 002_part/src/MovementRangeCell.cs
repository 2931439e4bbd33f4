using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Pathfinding;

/// <summary>
/// the cells representating tiles to move on that appear on player's turn
/// </summary>
public class MovementRangeCell : MonoBehaviour
{
    /// <summary>
    /// whether this cell is part of the stress spring being displayed on a level or part of the players move range
    /// </summary>
    public bool Spring;
    /// <summary>
    /// whether the cell is the player's movement range or not
    /// </summary>
    public bool removeIfOutOfPlayerRange;
    private bool animateOut;

    /// <summary>
    /// this cell's sprite
    /// </summary>
    SpriteRenderer spriteRenderer;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sortingLayerName = "Floor";
        spriteRenderer.sortingOrder = 10;
    }

    /// <summary>
    /// when this object is enabled, it can be because the player is on the end of their move or simply at the start of their turn,
    /// nonetheless, this information is needed to determine if this cell should be enabled or disabled
    /// </summary>
    void OnEnable()
    {
        // The path graph stores integer positions scaled by 1000 from world units, so the cell
        // position is scaled the same way before comparing; 800 means 0.8 world units.
        GraphNode Node = AstarPath.active.GetNearest(transform.position).node;
        SpriteRenderer sprite = null;
        if(Node != null)
        {
            // Assumes the graph is a point graph whose nodes carry a GameObject with a
            // SpriteRenderer; any other node type throws here.
            sprite = ((PointNode)Node).gameObject.GetComponent<SpriteRenderer>();
        }

        if (Node != null)
        {
            //cell is viewable and its nearest node is close enough to it (less than or equal to 800f in node units)
            if (sprite.color.a >= .01f)
            {
                Vector2 n = new Vector2(Node.position.x, Node.position.y);
                Vector2 tr = new Vector2(transform.position.x * 1000, transform.position.y * 1000);
                if (Vector2.Distance(n, tr) <= 800f)
                {
                    //if the sprites not set, set
                    if (spriteRenderer == null)
                    {
                        spriteRenderer = GetComponent<SpriteRenderer>();
                    }
                    spriteRenderer.enabled = Node.Walkable;
                    // Kills earlier fades, including a pending fade-out from DisableObject, so
                    // tweens do not fight over the alpha.
                    spriteRenderer.DOKill();

                    //spring cells give a short punch animation each time they become active
                    if (Spring)
                    {
                        transform.DOKill();
                        transform.localScale = Vector3.one;
                        spriteRenderer.color = Color.white;
                        transform.DOPunchScale(new Vector3(.5f, .5f, .5f), 0.3f);
                    }
                    //these are the movement tiles, we want these looping and for them to disappear if the player's move range shrinks
                    else
                    {
                        // Snaps alpha to full before starting the yoyo so every non-spring cell
                        // pulses from 1 down to 0.3 and back, forever until killed.
                        spriteRenderer.DOFade(1, 0);
                        spriteRenderer.DOFade(.3f, 1).SetAs(new TweenParams().SetLoops(-1, LoopType.Yoyo));
                    }

                    //we ask whether we want -this- object to disappear but also if this object is still enabled.
                    //a path from the player is requested to check whether this cell is still within the allowed moves.
                    if (spriteRenderer.enabled && removeIfOutOfPlayerRange)
                    {
                        // The path starts from the node under the player, not the player's raw
                        // position, so the path count is measured node to node.
                        var position = (Vector3)AstarPath.active.GetNearest(PlayerStateController.Player.transform.position).node.position;
                        AstarPath.StartPath(ABPath.Construct(position, transform.position, PathReady));
                    }
                }
                else
                {
                    //distance is too far away, make invisible
                    if (spriteRenderer == null)
                    {
                        spriteRenderer = GetComponent<SpriteRenderer>();
                    }
                    spriteRenderer.enabled = false;
                }
            }
            else {
                //not viewable, make invisible
                if (spriteRenderer == null)
                {
                    spriteRenderer = GetComponent<SpriteRenderer>();
                }
                spriteRenderer.enabled = false;
            }
        } else {
            //something weird happened? make invisible
            if (spriteRenderer == null) {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }
            spriteRenderer.enabled = false;
        }
    }

    public void PathReady(Path p)
    {
        int moves = PlayerStateController.Player.GetComponent<PathFollower>().maxAllowedMoves;
        // The path result arrives later; a cell disabled meanwhile must not start a second
        // fade-out coroutine.
        if (gameObject.activeInHierarchy == true)
        {

            // vectorPath includes the start node, so Count - 1 is the number of steps; with 3
            // allowed moves a 5-point path is 4 steps and the cell is removed.
            if (p.error || moves == 0 || p.vectorPath.Count - 1 > moves)
            {
                Disable();
            }
        }
    }

    public void EnableObject() {
        // Stopping a running fade-out means the cell stays active, so animateOut is cleared here
        // or Disable would be ignored afterwards.
        StopCoroutine("DisableObject");
        animateOut = false;
        // SetActive(true) on an already active object does not fire OnEnable, so the checks are
        // run by hand in that case.
        if (gameObject.activeSelf) {
            OnEnable();
        }
        gameObject.SetActive(true);
    }

    public void Disable() {
        // Guards against starting a second fade-out while one is running.
        if(!animateOut)
            StartCoroutine("DisableObject");
    }

    //when we want to disable this object, we animate it out first, then get rid of it
    IEnumerator DisableObject() {
        animateOut = true;
        transform.DOKill();
        transform.localScale = Vector3.one;
        spriteRenderer.DOFade(0, .4f);

        // Waits the same 0.4 seconds as the fade so the cell deactivates only once invisible.
        yield return new WaitForSeconds(.4f);
        gameObject.SetActive(false);
        animateOut = false;
    }
}
