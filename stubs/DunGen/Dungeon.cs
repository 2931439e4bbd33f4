// Stand-in for DunGen's scene components (DunGen): RuntimeDungeon, Dungeon, Tile, Doorway, GlobalProp, IntRange.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DunGen
{
    public class RuntimeDungeon : MonoBehaviour
    {
        public DungeonGenerator Generator = new DungeonGenerator();
    }

    // The root object of a generated dungeon.
    public class Dungeon : MonoBehaviour
    {
        public List<Tile> AllTiles = new List<Tile>();
        // Start tile first.
        public List<Tile> MainPathTiles = new List<Tile>();

        // Destroys the tiles at once.
        public void Clear()
        {
            foreach (Tile tile in AllTiles)
            {
                if (tile != null)
                    UnityEngine.Object.DestroyImmediate(tile.gameObject);
            }
            AllTiles.Clear();
            MainPathTiles.Clear();
        }
    }

    public class Tile : MonoBehaviour
    {
    }

    // Its forward points out of the tile.
    public class Doorway : MonoBehaviour
    {
        public Doorway ConnectedDoorway;
        public Tile Tile;
    }

    // Stand-in only: marks an object as one of a prop group; Generate keeps a random count of each group
    // (DungeonFlow.GlobalPropRanges[GroupID]) active and deactivates the rest.
    public class GlobalProp : MonoBehaviour
    {
        public int GroupID;
    }

    [Serializable]
    public class IntRange
    {
        public int Min;
        public int Max;

        public IntRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
