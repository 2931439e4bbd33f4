/*
 * Keeps an enemy's sight area snapped to the tile grid under its owner and tells each floor tile's
 * TileLOSTracker when the owner starts or stops seeing it. A tile entering the trigger is reported
 * only if a ray from the area's centre reaches it past the walls. Every reported tile is kept in
 * trackerCells so that a change of xScale can retract them all at once. StartDetecting and
 * CommenceDeactivation switch the object on and off, the latter through a short frame countdown
 * run in LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyLineOfSightTrigger : MonoBehaviour
{
    private List<TileLOSTracker> trackerCells = new List<TileLOSTracker>();

    private int floorLayer;

    private int playerLayer;

    private int wallMask;

    public EnemyStateController owner;

    /// <summary>
    /// Shared by every instance; LateUpdate snaps to whole numbers shifted by this offset.
    /// </summary>
    public static Vector2 tileOffset = Vector2.zero;

    private int disableColliderCount;

    /// <summary>
    /// Frames left before the object deactivates itself; 0 means no countdown is running.
    /// </summary>
    private int deactivateFrames;

    public float xScale = 1f;

    public void StartDetecting()
    {
        deactivateFrames = 0;
        base.gameObject.SetActive(true);
    }

    public void CommenceDeactivation()
    {
        // LateUpdate counts this down, so the object stays active for three more LateUpdate calls
        // before it switches off.
        deactivateFrames = 3;
    }

    private void Awake()
    {
        floorLayer = LayerMask.NameToLayer("Floor");
        playerLayer = LayerMask.NameToLayer("Player");
        wallMask = LayerMask.GetMask("Wall");
        if (base.GetComponent<Rigidbody2D>() == null)
        {
            // Unity reports 2D trigger contacts only when a Rigidbody2D is involved; a kinematic
            // one lets this object receive them without physics moving it.
            base.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
        }
        if (base.GetComponent<WorldClickDetection>() == null)
        {
            base.gameObject.AddComponent<WorldClickDetection>();
        }
    }

    private void LateUpdate()
    {
        if (owner != null)
        {
            // Snaps to the nearest grid point shifted by tileOffset. For example, owner x 3.4 with
            // offset 0.5 gives Round(2.9) + 0.5 = 3.5, and z follows the owner unchanged.
            Vector3 snappedPosition = new Vector3(Mathf.Round(owner.transform.position.x - tileOffset.x) + tileOffset.x, Mathf.Round(owner.transform.position.y - tileOffset.y) + tileOffset.y, owner.transform.position.z);
            // Moves only when the snap point is more than about 0.32 units away (0.1 squared
            // distance), so small jitter does not reposition the trigger.
            if ((snappedPosition - base.transform.position).sqrMagnitude > 0.1f)
            {
                base.transform.position = snappedPosition;
            }
            // A change of facing makes what was seen out of date, so every tracked tile is told
            // the owner is out of range and the list is cleared.
            if (xScale != base.transform.localScale.x)
            {
                base.transform.localScale = new Vector3(xScale, base.transform.localScale.y, base.transform.localScale.z);
                foreach (TileLOSTracker trackerCell in trackerCells)
                {
                    trackerCell.EnemyOutOfRange(owner);
                }
                trackerCells.Clear();
            }
        }
        if (deactivateFrames > 0)
        {
            deactivateFrames--;
            if (deactivateFrames == 0)
            {
                base.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Casts along the segment to the cell and collects every wall hit, then decides for each hit
    /// whether the ray truly crosses the wall's box or only touches its edge.
    /// </summary>
    private bool hasLineOfSightTo(Vector2 cellPosition)
    {
        Vector2 origin = new Vector2(base.transform.position.x, base.transform.position.y);
        Vector2 toCell = cellPosition - origin;
        Vector2 direction = toCell.normalized;
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, direction, toCell.magnitude, wallMask))
        {
            Vector2 perpendicular = new Vector2(-direction.y, direction.x);
            Vector2 bottomLeft = new Vector2(hit.collider.bounds.min.x, hit.collider.bounds.min.y);
            Vector2 topLeft = new Vector2(hit.collider.bounds.min.x, hit.collider.bounds.max.y);
            Vector2 bottomRight = new Vector2(hit.collider.bounds.max.x, hit.collider.bounds.min.y);
            Vector2 topRight = new Vector2(hit.collider.bounds.max.x, hit.collider.bounds.max.y);
            // Each value is the signed distance of one box corner from the ray's line, measured
            // along the perpendicular of the direction.
            float sideBottomLeft = Vector2.Dot(perpendicular, bottomLeft - origin);
            float sideTopLeft = Vector2.Dot(perpendicular, topLeft - origin);
            float sideBottomRight = Vector2.Dot(perpendicular, bottomRight - origin);
            float sideTopRight = Vector2.Dot(perpendicular, topRight - origin);
            // If all four corners lie on one side of the line, within 0.01, the ray only grazes
            // the box. For example, a ray along +x at y=0 against a wall spanning y 0 to 1 gives
            // 0, 1, 0, 1 and is ignored, while a wall spanning y -0.5 to 0.5 gives mixed signs and
            // blocks sight.
            if ((sideBottomLeft < 0.01f && sideTopLeft < 0.01f && sideBottomRight < 0.01f && sideTopRight < 0.01f) || (sideBottomLeft > -0.01f && sideTopLeft > -0.01f && sideBottomRight > -0.01f && sideTopRight > -0.01f))
            {
                continue;
            }
            return false;
        }
        return true;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Sight is tested only on entry, so a floor tile that enters while hidden is not reported
        // even if it later becomes visible while still overlapping.
        if (collider.gameObject.layer != floorLayer || !hasLineOfSightTo(collider.transform.position))
        {
            return;
        }
        TileLOSTracker tracker = collider.GetComponent<TileLOSTracker>();
        if (!trackerCells.Contains(tracker))
        {
            trackerCells.Add(tracker);
        }
        // Called even when the tile was already listed, while the list itself holds each tracker
        // only once.
        tracker.EnemyInRange(owner);
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        // Exit reports every floor tile, seen or not, and removes it from the list if it is there.
        if (collider.gameObject.layer == floorLayer)
        {
            TileLOSTracker tracker = collider.GetComponent<TileLOSTracker>();
            tracker.EnemyOutOfRange(owner);
            trackerCells.Remove(tracker);
        }
    }
}
