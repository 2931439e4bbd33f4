/*
 * The first loot counts one briefcase and stops a particle system on this object or its children;
 * the rescued flag makes later loots do nothing.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins;

public class SeekAndDestroy : LootableObjectObjective
{
	private bool rescued;
	LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;

	protected override IEnumerator LootAnimation ()
	{
		if (!rescued) {
			LootCollected.Singleton.IncrementLootValue (1, lootType);
			ParticleSystem ps = GetComponentInChildren<ParticleSystem> ();
			if(ps)
			{
				ps.Stop();
			}
			rescued = true;
		}
		yield return null;
	}
}
