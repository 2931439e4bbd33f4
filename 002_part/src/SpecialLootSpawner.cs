/*
 * A one-shot placeholder that destroys itself at Start. Before that, it instantiates ObjectToSpawn
 * invisibly at its own spot under its parent when SpawnObject returns true. During a boss
 * objective it skips the spawn entirely.
 */
using UnityEngine;

public class SpecialLootSpawner : MonoBehaviour {

	public GameObject ObjectToSpawn;

	protected GameObject newObject;

	virtual protected void Start()
	{
		if (ObjectiveController.Singleton && ObjectiveController.Singleton.CurrentObjective is BossObjective) {
			Destroy(gameObject);
			return;
		}
		if (SpawnObject ()) {
			newObject = Instantiate<GameObject>(ObjectToSpawn);
			newObject.transform.SetParent(transform.parent);
			newObject.transform.position = transform.position;
			newObject.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0f);
		}
		Destroy (this.gameObject);
	}

	virtual protected bool SpawnObject()
	{
		return false;
	}
}
