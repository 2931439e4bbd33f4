/*
 * Marks the A* node nearest the agent as unwalkable at Start. The first loot plays Found and
 * counts one briefcase loot, and the rescued flag ignores any repeats.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class RescueAgent : LootableObjectObjective
{
	public Animator AnimationController;

	private bool rescued;
	LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;

	public override void Start ()
	{
		base.Start ();
		AstarPath.active.GetNearest (transform.position).node.Walkable = false;
	}

	protected override IEnumerator LootAnimation ()
	{
		if (!rescued) {
			AnimationController.Play("Found");
			LootCollected.Singleton.IncrementLootValue (1, lootType);
			rescued = true;
		}
		yield return null;
	}
}
