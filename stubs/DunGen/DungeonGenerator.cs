// Stand-in for DunGen's generator and flow (DunGen, DunGen.Graph): Generate lays the flow's tiles along one main path at once.
using System;
using System.Collections.Generic;
using DunGen.Graph;
using UnityEngine;

namespace DunGen.Graph
{
    public class DungeonFlow : ScriptableObject
    {
        // Main path length in tiles; null means one of each tile in Tiles.
        public IntRange Length;
        // Index = GlobalProp.GroupID.
        public List<IntRange> GlobalPropRanges = new List<IntRange>();
        // Stand-in only: the tile prefabs, start tile first, filled by the host. The others are picked at random.
        public List<GameObject> Tiles = new List<GameObject>();
    }
}

namespace DunGen
{
    public class DungeonGenerator
    {
        public DungeonFlow DungeonFlow;
        public int Seed;
        public Dungeon CurrentDungeon { get; private set; }

        // Builds a new dungeon root: the start tile, then tiles joined doorway to doorway without overlapping,
        // then the global props. False if the main path came out shorter than asked.
        public bool Generate()
        {
            if (CurrentDungeon != null)
            {
                CurrentDungeon.Clear();
                UnityEngine.Object.DestroyImmediate(CurrentDungeon.gameObject);
            }
            // Generation draws from Unity's random state, seeded here, so the state moves on with each map.
            UnityEngine.Random.InitState(Seed);
            List<GameObject> prefabs = DungeonFlow.Tiles;
            int length = prefabs.Count;
            if (DungeonFlow.Length != null)
                length = UnityEngine.Random.Range(DungeonFlow.Length.Min, Math.Max(DungeonFlow.Length.Min, DungeonFlow.Length.Max) + 1);

            GameObject root = new GameObject("Dungeon");
            Dungeon dungeon = root.AddComponent<Dungeon>();
            CurrentDungeon = dungeon;
            List<Vector4> boxes = new List<Vector4>();

            for (int i = 0; i < length && prefabs.Count > 0; i++)
            {
                Tile tile = i == 0 ? Place(prefabs[0], prefabs[0].transform.position, root, boxes) : PlaceNext(dungeon.MainPathTiles[i - 1], prefabs, root, boxes);
                if (tile == null)
                    break;
                dungeon.AllTiles.Add(tile);
                dungeon.MainPathTiles.Add(tile);
            }

            PlaceProps(root);
            return dungeon.MainPathTiles.Count == length;
        }

        // Leaves the current dungeon in the scene and forgets it.
        public void DetachDungeon()
        {
            CurrentDungeon = null;
        }

        Tile PlaceNext(Tile previous, List<GameObject> prefabs, GameObject root, List<Vector4> boxes)
        {
            List<GameObject> candidates = prefabs.Count > 1 ? prefabs.GetRange(1, prefabs.Count - 1) : new List<GameObject>(prefabs);
            Shuffle(candidates);
            List<Doorway> exits = new List<Doorway>(previous.GetComponentsInChildren<Doorway>(true)).FindAll(d => d.ConnectedDoorway == null);
            Shuffle(exits);
            foreach (GameObject prefab in candidates)
            {
                Doorway[] entries = prefab.GetComponentsInChildren<Doorway>(true);
                foreach (Doorway exit in exits)
                {
                    for (int k = 0; k < entries.Length; k++)
                    {
                        if (Vector3.Dot(exit.transform.forward, entries[k].transform.forward) > -0.9f)
                            continue;
                        Vector3 rootPos = exit.transform.position - (entries[k].transform.position - prefab.transform.position);
                        if (Overlaps(Box(prefab, rootPos - prefab.transform.position), boxes))
                            continue;
                        Tile tile = Place(prefab, rootPos, root, boxes);
                        Doorway entry = tile.GetComponentsInChildren<Doorway>(true)[k];
                        exit.ConnectedDoorway = entry;
                        entry.ConnectedDoorway = exit;
                        return tile;
                    }
                }
            }
            return null;
        }

        Tile Place(GameObject prefab, Vector3 position, GameObject root, List<Vector4> boxes)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
            go.transform.parent = root.transform;
            go.transform.position = position;
            // The host may keep its tile prefabs inactive.
            go.SetActive(true);
            Tile tile = go.GetComponent<Tile>();
            if (tile == null)
                tile = go.AddComponent<Tile>();
            foreach (Doorway d in go.GetComponentsInChildren<Doorway>(true))
                d.Tile = tile;
            boxes.Add(Box(go, Vector3.zero));
            return tile;
        }

        // (minX, minY, maxX, maxY) of the tile's child objects, moved by offset.
        static Vector4 Box(GameObject tile, Vector3 offset)
        {
            Vector4 box = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            foreach (Transform t in tile.GetComponentsInChildren<Transform>(true))
            {
                if (t == tile.transform)
                    continue;
                Vector3 p = t.position + offset;
                box = new Vector4(Math.Min(box.x, p.x), Math.Min(box.y, p.y), Math.Max(box.z, p.x), Math.Max(box.w, p.y));
            }
            return box;
        }

        // Boxes that only touch at an edge do not overlap.
        static bool Overlaps(Vector4 box, List<Vector4> boxes)
        {
            foreach (Vector4 b in boxes)
            {
                if (Math.Min(box.z, b.z) - Math.Max(box.x, b.x) > 0.01f && Math.Min(box.w, b.w) - Math.Max(box.y, b.y) > 0.01f)
                    return true;
            }
            return false;
        }

        void PlaceProps(GameObject root)
        {
            Dictionary<int, List<GlobalProp>> groups = new Dictionary<int, List<GlobalProp>>();
            foreach (GlobalProp prop in root.GetComponentsInChildren<GlobalProp>(true))
            {
                if (!groups.ContainsKey(prop.GroupID))
                    groups[prop.GroupID] = new List<GlobalProp>();
                groups[prop.GroupID].Add(prop);
            }
            foreach (KeyValuePair<int, List<GlobalProp>> group in groups)
            {
                if (group.Key < 0 || group.Key >= DungeonFlow.GlobalPropRanges.Count || DungeonFlow.GlobalPropRanges[group.Key] == null)
                    continue;
                IntRange range = DungeonFlow.GlobalPropRanges[group.Key];
                int count = UnityEngine.Random.Range(range.Min, Math.Max(range.Min, range.Max) + 1);
                List<GlobalProp> props = group.Value;
                Shuffle(props);
                for (int i = 0; i < props.Count; i++)
                    props[i].gameObject.SetActive(i < count);
            }
        }

        static void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }
    }
}
