// Stand-in for the A* Pathfinding Project's nodes (Pathfinding): Int3, GraphNode, PointNode, NNInfo of a small point graph.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    // Integer position in thousandths of a world unit.
    public struct Int3
    {
        public int x, y, z;

        public Int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static explicit operator Vector3(Int3 i) { return new Vector3(i.x * 0.001f, i.y * 0.001f, i.z * 0.001f); }

        public static explicit operator Int3(Vector3 v)
        {
            return new Int3(Mathf.RoundToInt(v.x * 1000), Mathf.RoundToInt(v.y * 1000), Mathf.RoundToInt(v.z * 1000));
        }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public abstract class GraphNode
    {
        public Int3 position;
        // Read by every search when it runs, so callers can open and close nodes at any time.
        public bool Walkable = true;
        internal readonly List<GraphNode> connections = new List<GraphNode>();
    }

    // A node made from one floor tile.
    public class PointNode : GraphNode
    {
        public GameObject gameObject;

        public PointNode(GameObject go)
        {
            gameObject = go;
            position = (Int3)go.transform.position;
        }
    }
}

// In the global namespace: the game names it without using Pathfinding (PlayerInput).
public struct NNInfo
{
    public Pathfinding.GraphNode node;
    public Vector3 clampedPosition;

    public NNInfo(Pathfinding.GraphNode node, Vector3 clampedPosition)
    {
        this.node = node;
        this.clampedPosition = clampedPosition;
    }
}
