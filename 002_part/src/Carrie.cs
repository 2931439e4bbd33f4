/*
 * Decides whether the CARRIE spy's card may spawn. The constructor keeps the last matching scene
 * spy, and the card spawns whenever that spy is still locked, with no loot threshold.
 */
using UnityEngine;

public class Carrie : SpySpawnDeterminer
{
    Spy[] spys;
    Spy spyToUse;

    public Carrie()
    {
        spys = Object.FindObjectsOfType<Spy>();
        for (int i = 0; i < spys.Length; i++)
        {
            if (spys[i].TypeOfSpy == Spy.SpyType.CARRIE)
            {
                spyToUse = spys[i];
            }
        }
    }
    public override bool SpawnCard(Spy spy)
    {
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED)
        {
            return true;
        }
        return false;
    }

    public bool SpawnCard(out Spy spy)
    {
        spy = spyToUse;
        return spyToUse != null && SpawnCard(spyToUse);
    }
}
