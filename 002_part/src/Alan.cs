/*
 * Decides whether the ALAN spy's card may spawn, finding that spy among scene objects once at
 * construction.
 */
using UnityEngine;

public class Alan : SpySpawnDeterminer
{
    Spy[] spys;
    Spy spyToUse;
    int numberOfCrates = 100;

    public Alan()
    {
        spys = Object.FindObjectsOfType<Spy>();
        for(int i=0; i < spys.Length; i++)
        {
            if(spys[i].TypeOfSpy == Spy.SpyType.ALAN)
            {
                spyToUse = spys[i];
            }
        }

    }

    public bool SpawnCard(out Spy spy)
    {
        spy = spyToUse;
        return spyToUse != null && SpawnCard(spyToUse);
    }

    public override bool SpawnCard(Spy spy)
    {
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED)
        {
            // Strictly greater than 100: a stored 100 fails and 101 passes; a missing key reads as
            // 0.
            if (PlayerPrefs.GetInt("LootedAmount") > numberOfCrates)
            {
                return true;
            }
        }
        return false;
    }
}
