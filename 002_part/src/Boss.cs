/*
 * Marks the A* node nearest the boss as unwalkable, and counts one briefcase loot when looted.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class Boss : LootableObjectObjective {

	public override void Start ()
	{
		base.Start ();
		AstarPath.active.GetNearest (transform.position).node.Walkable = false;
	}

	protected override IEnumerator LootAnimation ()
	{
		LootCollected.Singleton.IncrementLootValue (1, LootCollected.LootType.BRIEFCASE);
		yield return null;
	}
}
