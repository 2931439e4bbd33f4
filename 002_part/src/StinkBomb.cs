/*
 * Defusing counts one briefcase loot, plays Bomb_Collected and stops a particle system on this
 * object or its children; the defused flag makes repeats do nothing.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins;

public class StinkBomb : LootableObjectObjective
{
	public Animator DefusedBombSprite;

	private bool defused;
	LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;

	protected override IEnumerator LootAnimation ()
	{
		if (!defused) {
			LootCollected.Singleton.IncrementLootValue (1, lootType);
			DefusedBombSprite.Play("Bomb_Collected");
			ParticleSystem ps = GetComponentInChildren<ParticleSystem> ();
			if(ps)
			{
				ps.Stop();
			}
			defused = true;
		}
		yield return null;
	}
}
