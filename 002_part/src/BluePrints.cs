/*
 * Spawns a blueprint at a given position, forced and collected at once, only when the saved kill
 * count exactly matches one of the listed thresholds.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class BlueprintSpawnedFromEnemy
{
	int[] enemyCounts = { 20, 50, 80, 110, 140 };

	public BlueprintSpawnedFromEnemy(BluePrints bluePrint, Vector3 pos)
	{
		int count = 0;
		if(PlayerPrefs.HasKey("EnemyKillCount"))
		{
			count = PlayerPrefs.GetInt ("EnemyKillCount");
		}
		// A count of 21 matches nothing, so no blueprint spawns.
		if (enemyCounts.Contains (count)) {
			BluePrints newBlueprint = Object.Instantiate(bluePrint, pos, Quaternion.identity);
			newBlueprint.ForceSpawn = true;
			newBlueprint.Collect ();
		}
	}
}

public class BluePrints : GoldenItemPickUp
{
	public override void Start ()
	{
		base.Start ();
	}
}
