/*
 * Planting counts one briefcase loot, plays the collected animation and stops a particle system on
 * this object or its children; the planted flag makes later loots do nothing.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins;

public class PlantBugs : LootableObjectObjective
{
	public Animator BugAnimator;

	private bool planted;
	LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;

	protected override IEnumerator LootAnimation ()
	{
		if (!planted) {
			LootCollected.Singleton.IncrementLootValue (1, lootType);
			BugAnimator.Play ("PlantBug_Collected");
			ParticleSystem ps = GetComponentInChildren<ParticleSystem> ();
			if(ps)
			{
				ps.Stop();
			}
			planted = true;
		}
		yield return null;
	}
}
