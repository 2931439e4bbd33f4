/*
 * Builds a dungeon from the SchoolFlow resource at start, then loads DungeonTestLoader ten seconds
 * after the level loaded.
 */
using DunGen;
using UnityEngine;

public class DungeonTest : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		GetComponent<RuntimeDungeon>().Generator.DungeonFlow = (DunGen.Graph.DungeonFlow)Resources.Load("SchoolFlow");
		GetComponent<RuntimeDungeon>().Generator.Generate();
	}
	void Update()
	{
		if (Time.timeSinceLevelLoad > 10)
		{
			Application.LoadLevel("DungeonTestLoader");
		}
	}
}
