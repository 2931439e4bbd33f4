/*
 * On its first loot, this objective item counts one briefcase, hides its sprite and stops child
 * particles without destroying the object.
 */
using System.Collections;
using UnityEngine;

public class FindAndDeliver : LootableObjectObjective
{
    private bool pickedUp;

    private LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;

    protected override IEnumerator LootAnimation()
    {
        // This guard makes repeat loots add nothing, so the item is counted only once.
        if (!pickedUp)
        {
            LootCollected.Singleton.IncrementLootValue(1, lootType);
            GetComponent<SpriteRenderer>().enabled = false;
            ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
            if (ps)
            {
                ps.Stop();
            }
            pickedUp = true;
        }
        yield return null;
    }
}
