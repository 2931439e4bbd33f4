// Stand-in for the A* Pathfinding Project's paths (Pathfinding): Path, ABPath, OnPathDelegate, Seeker, AstarMath.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        public bool error;
        public string errorLog = "";
        // Node positions, start node first; vectorPath[i] is path[i]'s position.
        public List<Vector3> vectorPath = new List<Vector3>();
        public List<GraphNode> path = new List<GraphNode>();
        public OnPathDelegate callback;
        internal int startFrame;

        internal void Fail(string message)
        {
            error = true;
            errorLog += message;
            vectorPath.Clear();
            path.Clear();
        }
    }

    // A path from one point to another; both ends snap to the nearest walkable node.
    public class ABPath : Path
    {
        internal Vector3 startPoint;
        internal Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            ABPath p = new ABPath();
            p.startPoint = start;
            p.endPoint = end;
            p.callback = callback;
            return p;
        }
    }

    // Hands one path at a time to AstarPath; IsDone() stays false until its callback has returned.
    public class Seeker : MonoBehaviour
    {
        Path current;

        public bool IsDone()
        {
            return current == null;
        }

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            current = p;
            OnPathDelegate pathCallback = p.callback;
            p.callback = done =>
            {
                // A path replaced by a newer one, or whose seeker is gone, is dropped.
                if (current != done || this == null)
                    return;
                if (pathCallback != null) pathCallback(done);
                if (callback != null) callback(done);
                if (current == done)
                    current = null;
            };
            AstarPath.StartPath(p);
            return p;
        }
    }

    public static class AstarMath
    {
        // Distance from p to the segment a-b.
        public static float DistancePointSegmentStrict(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 == 0f)
                return (p - a).magnitude;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return (a + ab * t - p).magnitude;
        }
    }
}
