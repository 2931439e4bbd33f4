/*
 * Decides at Start whether a spy card pickup appears. It gathers every Spy in the scene and lets
 * the per-spy rule classes pick the first eligible spy. It then tells the spawned pickup which spy
 * it belongs to.
 */
using UnityEngine;

public class SpyCardSpawner : SpecialLootSpawner {
	
	private Spy[] Spys;
	private int index;
	
	protected override void Start()
	{
		if (ObjectiveController.Singleton && ObjectiveController.Singleton.CurrentObjective is BossObjective) {
			Destroy(gameObject);
			return;
		}
		// This must be filled before base.Start, which calls SpawnObject.
		Spys = Object.FindObjectsOfType<Spy>();
		base.Start ();
		if (newObject) {
			// index was set by SpawnObject, because newObject exists only when SpawnObject
			// returned true.
			newObject.GetComponent<SpyCardPickUp>().AssociatedSpy = Spys[index];
		}
	}
	
	protected override bool SpawnObject()
	{
		bool toSpawn = false;
		
		for (int i = 0; i < Spys.Length; ++i) {
			if(Spys[i].SpawnInMission)
			{
				// Only the Carmen, Ocho, SarahG and Tina rules are consulted; the other types
				// leave toSpawn false.
				switch (Spys[i].TypeOfSpy) {
				case Spy.SpyType.RICHARD:
					break;
				case Spy.SpyType.CARMEN:
					Carmen carmen = new Carmen();
					toSpawn = carmen.SpawnCard(Spys[i]);
					carmen = null;
					break;
				case Spy.SpyType.ALAN:
					break;
				case Spy.SpyType.TOBIAS:
					break;
				case Spy.SpyType.OCHO:
					Ocho ocho = new Ocho();
					toSpawn = ocho.SpawnCard(Spys[i]);
					ocho = null;
					break;
				case Spy.SpyType.CARRIE:
					break;
				case Spy.SpyType.TERI:
					break;
				case Spy.SpyType.SHARAHG:
					SarahG sarah = new SarahG();
					toSpawn = sarah.SpawnCard(Spys[i]);
					sarah = null;
					break;
				case Spy.SpyType.HECTOR:
					break;
				case Spy.SpyType.TINA:
					Tina tina = new Tina();
					toSpawn = tina.SpawnCard(Spys[i]);
					break;
				}
				if (toSpawn) {
					index = i;
					break;
				}
			}
		}

		return toSpawn;
	}
}
