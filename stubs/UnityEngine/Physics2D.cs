// Stand-in for Unity's 2D physics (and the 3D BoxCollider as an area): box colliders as plain rectangles (offset, size, world position; no scale, no rotation),
// point/ray/box queries with layer masks, and trigger contacts sent once per Engine.Step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        /// <summary>
        /// Collider2D types other than BoxCollider2D get zero-size bounds at their offset position
        /// in this stub, whereas Unity gives each shape its real extent.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds((Vector3)((Vector2)transform.position + offset), Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds
        {
            get { Vector2 c = (Vector2)transform.position + offset; return new Bounds(new Vector3(c.x, c.y, transform.position.z), size); }
        }
    }

    // 3D box collider: only marks an area (rooms); no 3D queries.
    public class Collider : Component
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.position + center, size); } }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Engine.FindObjects(typeof(Collider2D), false).Cast<Collider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).FirstOrDefault(c =>
            {
                Bounds b = c.bounds;
                return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
            });
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, Vector2.zero, direction, distance, layerMask);
        }
        /// <summary>
        /// angle is ignored and the box always sweeps axis-aligned here, unlike Unity, which
        /// rotates the box by that angle.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return BoxCastAll(origin, size, angle, direction, distance, layerMask).FirstOrDefault();
        }
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, size, direction, distance, layerMask);
        }

        // Sweeps a box (size zero for a ray) along the direction; hits sorted by distance (0 when starting inside).
        static RaycastHit2D[] Cast(Vector2 origin, Vector2 size, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                Vector2 min = (Vector2)b.min - size / 2f, max = (Vector2)b.max + size / 2f;
                float tEnter = 0f, tExit = distance;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; axis++)
                {
                    if (Mathf.Abs(dir[axis]) < 1e-9f)
                    {
                        if (origin[axis] < min[axis] || origin[axis] > max[axis]) miss = true;
                        continue;
                    }
                    float t1 = (min[axis] - origin[axis]) / dir[axis], t2 = (max[axis] - origin[axis]) / dir[axis];
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    tEnter = Mathf.Max(tEnter, t1);
                    tExit = Mathf.Min(tExit, t2);
                    if (tEnter > tExit) miss = true;
                }
                if (miss) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = tEnter, point = origin + dir * tEnter });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // ---- trigger contacts ----
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        static bool Overlap(Bounds a, Bounds b)
        {
            const float e = 1e-4f;
            return a.min.x < b.max.x - e && b.min.x < a.max.x - e && a.min.y < b.max.y - e && b.min.y < a.max.y - e;
        }

        internal static void StepTriggers()
        {
            Collider2D[] all = Engine.FindObjects(typeof(Collider2D), false).Cast<Collider2D>().Where(c => c.enabled).ToArray();
            Rigidbody2D[] bodies = all.Select(c => c.GetComponentInParent<Rigidbody2D>()).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j]) continue;
                    if (Overlap(a.bounds, b.bounds)) now.Add(contacts.Contains((b, a)) ? (b, a) : (a, b));
                }
            var previous = contacts;
            contacts = now;
            foreach (var pair in now)
                Send(pair, previous.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in previous)
                if (!now.Contains(pair)) Send(pair, "OnTriggerExit2D");
        }

        static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (pair.a.gameObject.activeInHierarchy) pair.a.gameObject.Send(message, pair.b);
            if (pair.b.gameObject.activeInHierarchy) pair.b.gameObject.Send(message, pair.a);
        }

        internal static void Reset() { contacts.Clear(); }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names are fixed in this stub, while Unity reads them from the project's layer
        /// settings.
        /// </summary>
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Enemy", "Wall", "Floor", "InteractableObject", "MoveTarget", "PlayerDetection", "DoorTrigger"
        };

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
