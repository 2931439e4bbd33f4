// Stand-in for the A* Pathfinding Project's AstarPath: a point graph over "Walkable"-tagged tiles, fewest-steps paths answered on a later frame.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    readonly List<PointNode> nodes = new List<PointNode>();
    readonly List<Path> queue = new List<Path>();

    static AstarPath()
    {
        Engine.ResetHooks += () => active = null;
    }

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this)
            active = null;
    }

    // One node per active "Walkable" object, linked to the nodes one unit away along x or y.
    public void Scan()
    {
        nodes.Clear();
        foreach (GameObject go in GameObject.FindGameObjectsWithTag("Walkable"))
        {
            if (go.activeInHierarchy)
                nodes.Add(new PointNode(go));
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            for (int j = i + 1; j < nodes.Count; j++)
            {
                int dx = Math.Abs(nodes[i].position.x - nodes[j].position.x);
                int dy = Math.Abs(nodes[i].position.y - nodes[j].position.y);
                if ((Math.Abs(dx - 1000) < 50 && dy < 50) || (dx < 50 && Math.Abs(dy - 1000) < 50))
                {
                    nodes[i].connections.Add(nodes[j]);
                    nodes[j].connections.Add(nodes[i]);
                }
            }
        }
    }

    // The nearest node, walkable or not.
    public NNInfo GetNearest(Vector3 position)
    {
        GraphNode node = Nearest(position, false);
        return new NNInfo(node, node != null ? (Vector3)node.position : position);
    }

    GraphNode Nearest(Vector3 position, bool walkableOnly)
    {
        GraphNode best = null;
        float bestDist = float.PositiveInfinity;
        foreach (PointNode n in nodes)
        {
            if (walkableOnly && !n.Walkable)
                continue;
            Vector3 p = (Vector3)n.position;
            float d = (p.x - position.x) * (p.x - position.x) + (p.y - position.y) * (p.y - position.y);
            if (d < bestDist)
            {
                bestDist = d;
                best = n;
            }
        }
        return best;
    }

    // Queues the path; it is computed and its callback called in an Update of a later frame.
    public static void StartPath(Path p)
    {
        if (active == null)
            throw new InvalidOperationException("AstarPath.StartPath: no active AstarPath");
        p.startFrame = Time.frameCount;
        active.queue.Add(p);
    }

    void Update()
    {
        // Paths queued this frame, also from the callbacks below, wait for the next frame.
        List<Path> ready = queue.FindAll(p => p.startFrame < Time.frameCount);
        queue.RemoveAll(p => p.startFrame < Time.frameCount);
        foreach (Path p in ready)
        {
            Compute((ABPath)p);
            if (p.callback != null)
                p.callback(p);
        }
    }

    // Breadth-first search over walkable nodes: the fewest steps.
    void Compute(ABPath p)
    {
        GraphNode start = Nearest(p.startPoint, true);
        GraphNode end = Nearest(p.endPoint, true);
        if (start == null || end == null)
        {
            p.Fail("No walkable node near the start or end");
            return;
        }
        Dictionary<GraphNode, GraphNode> cameFrom = new Dictionary<GraphNode, GraphNode>();
        cameFrom[start] = null;
        Queue<GraphNode> open = new Queue<GraphNode>();
        open.Enqueue(start);
        while (open.Count > 0 && !cameFrom.ContainsKey(end))
        {
            GraphNode n = open.Dequeue();
            foreach (GraphNode c in n.connections)
            {
                if (c.Walkable && !cameFrom.ContainsKey(c))
                {
                    cameFrom[c] = n;
                    open.Enqueue(c);
                }
            }
        }
        if (!cameFrom.ContainsKey(end))
        {
            p.Fail("No path from " + start.position + " to " + end.position);
            return;
        }
        p.path.Clear();
        p.vectorPath.Clear();
        for (GraphNode n = end; n != null; n = cameFrom[n])
            p.path.Insert(0, n);
        foreach (GraphNode n in p.path)
            p.vectorPath.Add((Vector3)n.position);
    }
}
