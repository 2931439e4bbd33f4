/*
 * Declares a door component that names a room to reveal, plus empty importer classes for stealth
 * and tutorial maps.
 */
using DunGen;
using Pathfinding;
using UnityEngine;

public class ImportedDoor : MonoBehaviour
{
    public TaggedDungeonPiece RoomToReveal;
}

public class MapImporter : MonoBehaviour
{
}

public class StealthMapImporter : MapImporter
{
}  

public class TutorialImporter : MapImporter
{
}
