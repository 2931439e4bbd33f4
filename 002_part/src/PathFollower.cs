/*
 * Moves a character along a path computed by the Seeker on the active pathfinding graph, using
 * each node's Walkable flag to mark where characters stand. StartPathSearch unblocks the target
 * node and the mover's own node and requests a path. OnPathComplete restores the target's flag,
 * trims the path (move cap, blocked target, loot that can't be stood on, enemies or the player at
 * the end point), decides whether to move at all and picks the first waypoint. Update then steps
 * toward each waypoint in turn, pausing on sharp turns in stealth missions. ReachedEndOfPath
 * blocks the stopping node again and notifies the CharacterStateController.
 */
using System.Collections;
using UnityEngine;
using Pathfinding;

/** Very thin wrapper around the Seeker component.
 * \see Seeker
 */
[RequireComponent(typeof(Seeker))]
public class PathFollower : MonoBehaviour
{
    /// <summary>
    /// A waypoint counts as reached once the character is within this distance of it. Update
    /// compares squared values: with 1, a waypoint 0.8 away gives 0.64 &lt; 1 and is passed.
    /// </summary>
    public float pickNextWaypointDistance = 1f;

    /// <summary>
    /// World units per second. Start multiplies it by 1.5 for non-player characters, and a speed
    /// boost doubles it for a while.
    /// </summary>
    [System.NonSerialized]
    public float speed = 6.5f;

    /// <summary>
    /// Number of steps in the trimmed path, set to path.Length - 1 in OnPathComplete.
    /// </summary>
    [System.NonSerialized]
    public int numTilesInMove;

    /// <summary>
    /// Set when a frame's step carries past the current waypoint; the next Update then advances the
    /// index even if the character is not within pickNextWaypointDistance.
    /// </summary>
    bool overshot;
    /// <summary>
    /// When true, OnPathComplete cancels the move unless the trimmed path ends at (or, for a
    /// blocked target, close enough to) the target node.
    /// </summary>
    public bool mustEndOnTarget;

    protected Seeker seeker;

    /** Cached transform component */
    protected Transform tr;

    /// <summary>
    /// Copied from each StartPathSearch call; when true the maxAllowedMoves cap is skipped.
    /// </summary>
    bool allowEndlessMoves;

    //! The index of the waypoint the AI is currently heading towards
    protected int pathIndex;

    /** Current path which is followed */
    protected Vector3[] path;

    /// <summary>
    /// Receives MovementStarted and MovementEnded for each move.
    /// </summary>
    protected CharacterStateController stateController;

    /// <summary>
    /// True from StartPathSearch until OnPathComplete runs.
    /// </summary>
    protected bool pathPending = false;

    /// <summary>
    /// The negative start value means no search has happened; IsPathOrMoveInProgress only warns
    /// when this is above zero.
    /// </summary>
    protected float lastPathSearch = -9999f;
    protected float lastPathSearchMessageTime = -9999f;

    /// <summary>
    /// Graph node nearest the last requested target; the trimming in OnPathComplete compares path
    /// nodes against it.
    /// </summary>
    GraphNode targetNode;

    /// <summary>
    /// Whether the target node was blocked before StartPathSearch unblocked it, so OnPathComplete
    /// can block it again.
    /// </summary>
    bool wasUnwalkable;

    /// <summary>
    /// -1 means no cap. Otherwise, outside stealth missions, the path keeps at most maxAllowedMoves
    /// + 1 points: the start plus that many steps.
    /// </summary>
    public int maxAllowedMoves = -1;

    public ParticleSystem SpeedBoostEffect;

    /// <summary>
    /// Minimum seconds between two speed boosts.
    /// </summary>
    float boostInterval = 5f;

    /// <summary>
    /// Seconds the doubled speed lasts.
    /// </summary>
    float boostActiveTime = 1f;

    float timeSinceAtLastBoost;

    /// <summary>
    /// Unit direction in the XY plane toward the current waypoint; its dot product with
    /// lastDirTravelling detects turns.
    /// </summary>
    Vector3 dirTravelling;
    Vector3 lastDirTravelling;

    /// <summary>
    /// Seconds during which Update does not translate the character; counted down by Time.deltaTime
    /// each frame.
    /// </summary>
    [HideInInspector]
    public float pauseTimer = 0;

    public float directionalPauseTime = 1f;
    public bool markUnwalkableOnStop = true;

    /// <summary>
    /// Set when the initial facing must wait until the first frame in which the character is not
    /// paused.
    /// </summary>
    bool deferredLookAheadTurn;

    [System.NonSerialized]
    public bool PauseForTutorial = false;

    public void Start()
    {
        seeker = GetComponent<Seeker>();

        tr = transform;
        stateController = GetComponent<CharacterStateController>();

        // Without an active pathfinding instance there is no graph to mark, so setup stops here.
        if (AstarPath.active == null)
        {
            return;
        }

        // Every character other than the player blocks the node it starts on and moves 50% faster,
        // e.g. 6.5 becomes 9.75.
        if(stateController != PlayerStateController.Player)
        {
            AstarPath.active.GetNearest(tr.position).node.Walkable = false;
            speed = speed * 1.5f;
        }
    }

    public void Reset()
    {
        path = null;
    }

    /// <summary>
    /// Faces toward the first waypoint after the start that lies more than 0.5 away horizontally.
    /// Points within 0.5 in x, such as purely vertical steps, are skipped; if none qualifies,
    /// facing stays as it is.
    /// </summary>
    void LookAheadTurn()
    {
        bool found = false;
        for (int i = 1; i < path.Length && !found; i++)
        {
            float xDif = path[i].x - tr.position.x;
            if (xDif > 0.5f)
            {
                GetComponent<CharacterStateController>().FaceRight();
                found = true;
            }
            else if (xDif < -0.5f)
            {
                GetComponent<CharacterStateController>().FaceLeft();
                found = true;
            }
        }
    }

    /// <summary>
    /// In a stealth mission, makes the character hold still for directionalPauseTime after a turn.
    /// </summary>
    public void JustTurned()
    {
        if (GameTurnController.Singleton != null && GameTurnController.Singleton.StealthMission)
        {
            pauseTimer = directionalPauseTime;
        }
    }

    //! Called when a requested path has been calculated.
    //! A path is first requested by startPathSearch, it is then calculated, probably in the same or the next frame.
    //! Finally it is returned to the seeker which forwards it to this function.\n
    public void OnPathComplete(Path p)
    {
        pathPending = false;

        // Re-blocks the target node before the trimming loop, so an occupied target still reads as
        // unwalkable there and the path stops one point short of it.
        if (wasUnwalkable)
        {
            targetNode.Walkable = false;
        }

        // A failed search ends the move at once with no movement.
        if (p.error)
        {
            path = null;
            ReachedEndOfPath(false);
            return;
        }

        int numNodesInPath = p.vectorPath.Count;

        // The cap only applies outside stealth missions. Example: maxAllowedMoves 3 on a 10-point
        // path keeps 4 points, the start and three steps.
        if (GameTurnController.Singleton == null || !GameTurnController.Singleton.StealthMission)
        {
            if (maxAllowedMoves != -1 && !allowEndlessMoves)
            {
                numNodesInPath = Mathf.Min(numNodesInPath, maxAllowedMoves + 1);
            }
        }

        // The loop reads both p.path and p.vectorPath at numNodesInPath - 1, so the count must
        // stay valid for both lists.
        numNodesInPath = Mathf.Min(p.path.Count, numNodesInPath);

        bool foundValidEndPoint = false;
        // Walks the end point back one point at a time until it is acceptable or nothing is left.
        // A point is rejected if it is the unwalkable target node, lies within 0.5 of loot the
        // player can't stop on, or lies within 0.5 (in both x and y) of any enemy or the player.
        while (!foundValidEndPoint)
        {
            // If we found something that is too close to us, get rid of it
            if (numNodesInPath == 0)
            {
                foundValidEndPoint = true;
            }
            else
            {
                Collider2D collider = Physics2D.OverlapPoint(p.vectorPath[numNodesInPath - 1], LayerMask.GetMask("InteractableObject"));
                LootableObject loot = null;
                if(collider != null)
                {
                    loot = collider.GetComponentInParent<LootableObject>();
                }

                // The target is occupied, so the move ends on the point before it.
                if (!targetNode.Walkable && p.path[numNodesInPath - 1] == targetNode)
                {
                    numNodesInPath -= 1; //Move back one to the previous position
                }
                else
                {
                    if (loot != null && !loot.PlayerCanStopOn())
                    {
                        //Special case, if they are standing under a disallowed thing, trim so they can stand next to it instead
                        if (Mathf.Abs(loot.transform.position.x - p.vectorPath[numNodesInPath - 1].x) < 0.5f)
                        {
                            if (Mathf.Abs(loot.transform.position.y - p.vectorPath[numNodesInPath - 1].y) < 0.5f)
                            {
                                numNodesInPath -= 1; //Move back one to the previous position
                                // Continue re-checks the new end point from the top of the loop.
                                continue;
                            }
                            
                        }
                    }

                    bool disallow = false;

                    if (GameTurnController.Singleton != null)
                    {
                        Vector3 endPos = p.vectorPath[numNodesInPath - 1];
                        // Any enemy within 0.5 on both axes of the candidate end point rejects it.
                        foreach (EnemyStateController enemy in GameTurnController.Singleton.Enemies)
                        {
                            if (Mathf.Abs(enemy.transform.position.x - endPos.x) < 0.5f)
                            {
                                if (Mathf.Abs(enemy.transform.position.y - endPos.y) < 0.5f)
                                {
                                    Debug.Log("Disallowed landing on enemy");
                                    disallow = true;
                                }
                            }
                        }

                        // The player's square is rejected in the same way.
                        if (Mathf.Abs(PlayerStateController.Player.transform.position.x - endPos.x) < 0.5f)
                        {
                            if (Mathf.Abs(PlayerStateController.Player.transform.position.y - endPos.y) < 0.5f)
                            {
                                Debug.Log("Disallowed landing on player");
                                disallow = true;
                            }
                        }


                    }

                    if (disallow)
                    {
                        numNodesInPath -= 1;
                    }
                    else
                    {
                        foundValidEndPoint = true;
                    }

                }
            }
        }
		


		// Copies only the accepted prefix; when every point was rejected this is an empty array.
		path = p.vectorPath.GetRange(0, numNodesInPath).ToArray();

        // Example: 4 kept points give 3 tiles; an empty path gives -1.
        numTilesInMove = path.Length - 1;
        // In a stealth mission with a pause time, the initial facing waits for the first unpaused
        // frame in Update instead of turning now.
        if (GameTurnController.Singleton != null && GameTurnController.Singleton.StealthMission && directionalPauseTime > 0)
        {
            deferredLookAheadTurn = true;
        }
        else
        {
            deferredLookAheadTurn = false;
            LookAheadTurn();
        }

        // Loot at the target node that the player can't stop on makes the target count as blocked
        // for the mustEndOnTarget test below.
        Collider2D endColl = Physics2D.OverlapPoint((Vector3)targetNode.position, LayerMask.GetMask("InteractableObject"));

        bool endCall = false;
        if (endColl != null)
        {
            LootableObject loot = endColl.GetComponentInParent<LootableObject>();
            if (loot != null)
            {
                endCall = !loot.PlayerCanStopOn();
            }

        }

        // No move with fewer than 2 points. With mustEndOnTarget and a blocked target, the move is
        // also cancelled when numNodesInPath is below p.path.Count - 2 (for 6 path nodes, at least
        // 4 points must remain). With a free target, it is cancelled unless the last kept node is
        // the target. Setting pathIndex to path.Length makes IsMoving false.
        if (numNodesInPath <= 1 || (mustEndOnTarget && (((!targetNode.Walkable || endCall) && p.path.Count - 2 > numNodesInPath) || ((targetNode.Walkable && p.path[numNodesInPath - 1] != targetNode) && !endCall))))
        {
            pathIndex = path.Length;
            ReachedEndOfPath(false);
        }
        else
        {
            stateController.MovementStarted();

            // Chooses the path segment closest to the current position and heads for that
            // segment's end point, so a character already partway along does not walk back to the
            // start.
            float minDist = float.PositiveInfinity;
            int stagnation = 0;

            //Find a sensible starting point
            for (int i = 0; i < path.Length - 1; i++)
            {
                // Distance from the character to the segment between path[i] and path[i + 1].
                float dist = AstarMath.DistancePointSegmentStrict(path[i], path[i + 1], tr.position);
                if (dist < minDist)
                {
                    stagnation = 0;
                    minDist = dist;
                    pathIndex = i + 1;
                }
                else if (stagnation > 6)
                {
                    break;
                }
            }

            dirTravelling = path[pathIndex] - tr.position;
            dirTravelling.z = 0;
            dirTravelling.Normalize();

            // A dot product above 0.5 means the new direction is less than 60 degrees off the last
            // move, so any pending turn pause is cancelled and the character keeps going.
            if(Vector3.Dot(lastDirTravelling, dirTravelling) > 0.5f)
            {
                pauseTimer = 0;
            }

            lastDirTravelling = dirTravelling;
        }
    }

    #region KeepMoving

    //Is this agent either currently computing a path or still moving along a previously calculated path?
    //This can be used to delay e.g attack patterns until it has reached its destination
    public bool IsPathOrMoveInProgress()
    {
        // Logs an error at most every 2 seconds while a search has been pending for more than 5
        // seconds.
        if (pathPending && lastPathSearch > 0f && Time.time - lastPathSearch > 5f && Time.time - lastPathSearchMessageTime > 2f)
        {
            Debug.LogError("Long path search in progress ...");
            lastPathSearchMessageTime = Time.time;
        }
        return pathPending || IsMoving();
    }

    public bool IsMoving()
    {
        // pathIndex past the last waypoint means the move has finished.
        return path != null && pathIndex < path.Length;
    }

    public virtual void StartPathSearch(Vector3 targetPos, bool unlimitedMoves)
    {
        // Stored before the busy check, so it changes even when the call returns without starting
        // a search.
        allowEndlessMoves = unlimitedMoves;
        if (seeker == null || !seeker.IsDone())
        {
            return;
        }

        lastPathSearch = Time.time;
        pathPending = true;

        // The target and the mover's own node are unblocked so the search can start and end on
        // them; the target's earlier state goes into wasUnwalkable for OnPathComplete.
        targetNode = AstarPath.active.GetNearest(targetPos).node;

        wasUnwalkable = !AstarPath.active.GetNearest(targetPos).node.Walkable;
        AstarPath.active.GetNearest(targetPos).node.Walkable = true;

        AstarPath.active.GetNearest(transform.position).node.Walkable = true;

        ABPath path = ABPath.Construct(transform.position, targetPos);

        seeker.StartPath(path, OnPathComplete);
    }

    /// <summary>
    /// Frees the node under a dead character so others can path through it.
    /// </summary>
    public void Died()
    {
        AstarPath.active.GetNearest(transform.position).node.Walkable = true;
    }

    //! Called when the end of path has been reached.
    public virtual void ReachedEndOfPath(bool didMove)
    {
        // Blocks the node where the character stopped, so later searches by others trim their
        // paths to stop short of it.
        if (markUnwalkableOnStop)
        {
            AstarPath.active.GetNearest(tr.position).node.Walkable = false;
        }
        stateController.MovementEnded(didMove);
    }

    public void Update()
    {
        if (PauseForTutorial)
        {

            // While the tutorial is paused the whole frame is skipped, including the pauseTimer
            // countdown.
            if (TutorialManager.Singleton.TutorialPause || (InGameTutorial.Singleton != null && InGameTutorial.Singleton.Paused))
            {
                return;
            }
        }
        bool pauseMove;
        // The pause counts down before the path checks, so it runs out even while the character
        // has no path.
        if (pauseTimer > 0)
        {
            pauseMove = true;
            pauseTimer -= Time.deltaTime;
        }
        else
        {
            pauseMove = false;
        }

        if (path == null)
        {
            return;
        }

        if (pathIndex >= path.Length || pathIndex < 0)
        {
            return;
        }

        Vector3 pos = path[pathIndex];
        pos.z = tr.position.z;

        // Advances past every waypoint already within range, or the one overshot last frame; going
        // past the last waypoint ends the move.
        while (overshot || (pos - tr.position).sqrMagnitude < pickNextWaypointDistance * pickNextWaypointDistance)
        {
            overshot = false;
            pathIndex++;
            if (pathIndex >= path.Length)
            {
                // In a stealth mission the character pauses on arrival, and the arrival direction
                // becomes the reference for the next move's turn check.
                if (GameTurnController.Singleton != null && GameTurnController.Singleton.StealthMission)
                {
                    pauseTimer = directionalPauseTime;

                    lastDirTravelling = dirTravelling;
                }

                ReachedEndOfPath(true);
                return;
            }
            
            pos = path[pathIndex];
            pos.z = tr.position.z;

            // In a stealth mission a turn of 60 degrees or more between legs starts a pause; a
            // right angle gives a dot product of 0, which is below 0.5.
            if (GameTurnController.Singleton != null && GameTurnController.Singleton.StealthMission)
            {
                lastDirTravelling = dirTravelling;

                dirTravelling = pos - tr.position;
                dirTravelling.z = 0;
                dirTravelling.Normalize();

                if (Vector3.Dot(lastDirTravelling, dirTravelling) < 0.5f)
                {
                    pauseTimer = directionalPauseTime;
                    if (pauseTimer > 0)
                    {
                        pauseMove = true;
                    }
                }
            }
        }

        if (!pauseMove)
        {
            if (deferredLookAheadTurn)
            {
                LookAheadTurn();
                deferredLookAheadTurn = false;
            }

            Vector3 dir = pos - tr.position;
            dir.Normalize();

            #region Facing

            // Facing follows horizontal offsets of more than 0.5, so vertical legs keep the
            // current facing.
            float xDif = pos.x - tr.position.x;
            if (xDif > 0.5f)
            {
                GetComponent<CharacterStateController>().FaceRight();
            }
            else if (xDif < -0.5f)
            {
                GetComponent<CharacterStateController>().FaceLeft();
            }




            #endregion

            #region Pause
            // Facing has already been applied this frame; only the translation waits.
            if (pauseTimer > 0)
            {
                return; //Still turning, don't move yet
            }
            #endregion

            // Moves a fixed distance toward the waypoint, e.g. speed 6.5 over a 0.02 s frame moves
            // 0.13 units.
            transform.Translate(dir * speed * Time.deltaTime, Space.World);

            Vector3 dirNormalised = (pos - transform.position).normalized;

            // A negative dot product means the step carried the character past the waypoint.
            float dot = Vector3.Dot(dir, dirNormalised);
            if (dot < 0)
            {
                overshot = true;

                //If this is the final position we are moving towards
                if (pathIndex == path.Length - 1)
                {
                    tr.position = pos;
                }
                else if(Vector3.Dot((path[pathIndex + 1] - pos).normalized, dir) < 0.707f)
                {
                    tr.position = pos;                    
                }

            }
        }
    }

    public void ActivateSpeedBoost()
    {
        // timeSinceAtLastBoost holds the time of the last boost; a new boost starts only after
        // more than boostInterval seconds.
        if (Time.time - timeSinceAtLastBoost > boostInterval)
        {
            StartCoroutine("SpeedBoost");
            timeSinceAtLastBoost = Time.time;
        }
    }

    /// <summary>
    /// Halving after the wait undoes the doubling, bringing speed back to its value before the
    /// boost.
    /// </summary>
    IEnumerator SpeedBoost()
    {
        SpeedBoostEffect.gameObject.SetActive(true);

        speed = speed * 2;

        yield return new WaitForSeconds(boostActiveTime);

        speed = speed / 2;

        SpeedBoostEffect.gameObject.SetActive(false);
    }

    #endregion
}
