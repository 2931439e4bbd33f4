/*
 * Scatters random lootable objects over the walkable tiles of a generated dungeon's non-corridor
 * rooms when the scene starts. Each tile tagged Walkable gets roughly a 20% chance. A tile is
 * rejected when it sits orthogonally next to an earlier spawn or on a doorway. SetParent then
 * attaches each spawn to the first room whose bounds contain it.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootableObjectSpawner : MonoBehaviour {

	public LootableObject[] LootableObjects;
	public GameObject[] SpikeTrapPrefab;
	public DunGen.RuntimeDungeon DungeonGenerator;

	BoxCollider[] roomColliders;

	List<LootableObject> spawnedObject = new List<LootableObject> ();

	Vector3[] offsets = new Vector3[]
	{
		new Vector3 (1, 0, 0),
		new Vector3 (-1, 0, 0),
		new Vector3 (0, 1, 0),
		new Vector3 (0, -1, 0)
	};

	void Start () {
		Debug.Log ("LootableObjectSpawner");
		roomColliders = DungeonGenerator.Generator.CurrentDungeon.GetComponentsInChildren<BoxCollider> ();
		BoxCollider2D[] doorways = DungeonGenerator.Generator.CurrentDungeon.GetComponentsInChildren<BoxCollider2D> ();
		for (int i = 0; i < roomColliders.Length; ++i) {
			// Rooms whose name contains "cor", in any letter case, are skipped.
			if (roomColliders[i].gameObject.name.ToLower().Contains("cor")) {
				continue;
			}
			SpriteRenderer[] sprites = roomColliders[i].GetComponentsInChildren<SpriteRenderer> ();
			for (int j = 0; j < sprites.Length; ++j) {
				float random = Random.value;
				if (sprites[j].tag == "Walkable" && random > 0.8f) {
					bool placeObject = true;
					Vector3 pos = sprites[j].gameObject.transform.position;
					// Only the four orthogonal neighbours are checked, so a diagonal neighbour
					// does not block placement.
					for (int k = 0; k < offsets.Length; ++k) {
						LootableObject alreadySpawned = spawnedObject.Find (delegate(LootableObject item) {
							return item.transform.position == (pos + offsets[k]);
						});
						if (alreadySpawned) {
							placeObject = false;
							break;
						}
					}
					// Only BoxCollider2Ds that carry a DunGen.Doorway count, and only on an exact
					// position match.
					for (int d = 0; d < doorways.Length; ++d) {
						if (doorways [d].GetComponent<DunGen.Doorway> () && doorways [d].transform.position == pos) {
							placeObject = false;
							break;
						}
					}
					if (placeObject) {
						LootableObject newObj = Instantiate (LootableObjects[Random.Range(0, LootableObjects.Length)], pos, Quaternion.identity);
						SpriteRenderer newObjSprite = newObj.GetComponent<SpriteRenderer> ();
						SetParent(newObj.transform);
						// Z is flattened to 0 after SetParent, which tested containment at the
						// tile's original z.
						newObj.transform.position = new Vector3 (newObj.transform.position.x, newObj.transform.position.y, 0);
						spawnedObject.Add (newObj);
					}
				}
			}
		}
	}

	void SetParent(Transform obj)
	{
		for (int i = 0; i < roomColliders.Length; ++i) {

			Bounds bounds = roomColliders [i].bounds;
			Vector3 max = bounds.max;
			Vector3 min = bounds.min;

			Vector3 pos = obj.position;

			if(pos.x <= max.x && pos.y <= max.y && pos.z <= max.z && pos.x >= min.x && pos.y >= min.y && pos.z >= min.z)
			{
				obj.SetParent (roomColliders [i].transform);
				// Objects in collider index 0 stay visible, objects in any other room are set to
				// alpha 0, and objects in no room keep their parent and colour.
				if (i != 0) {
					SpriteRenderer[] sprites = obj.GetComponentsInChildren<SpriteRenderer> ();
					foreach (SpriteRenderer sprite in sprites) {
						sprite.color = new Color (1f, 1f, 1f, 0f);
					}
				}
				break;
			}

		}
	}
}
