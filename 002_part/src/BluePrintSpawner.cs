/*
 * Returns true from SpawnObject, so SpecialLootSpawner's Start instantiates ObjectToSpawn.
 */
using UnityEngine;

public class BluePrintSpawner : SpecialLootSpawner {

	protected override bool  SpawnObject()
	{
        return true;
	}
}
