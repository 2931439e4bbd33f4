/*
 * Per-spy rules that decide whether a spy's card may appear in the current mission, reading the
 * spy's equip state and ObjectiveController.Singleton. The rules that grant a card under chapter
 * or level conditions also set spy.Spawned, so a second call for the same spy returns false.
 */
using UnityEngine;

public class SpySpawnDeterminer {

	/// <summary>
	/// Default rule: allows the card for any spy.
	/// </summary>
	public virtual bool SpawnCard(Spy spy)
	{
		return true;
	}

}

public class Richard : SpySpawnDeterminer
{
	/// <summary>
	/// Never allows the card.
	/// </summary>
	public override bool SpawnCard (Spy spy)
	{
		return false;
	}
}

public class Carmen : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        // True only when the spy is locked, the chapter index is 0, the mission level is 5 or
        // higher, and the card has not spawned yet; chapter 0 at level 4 returns false.
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED && ObjectiveController.Singleton.ChapterIndex == 0
            && ObjectiveController.Singleton.CurrentMissionLevel >= 5 && !spy.Spawned)
        {
            spy.Spawned = true;
            return true;
        }
        return false;
    }
}

public class Tobias : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        // True whenever the spy is locked, with no chapter, level or Spawned check, so repeated
        // calls keep returning true.
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED)
        {
            return true;
        }
        return false;
    }
}

public class Ocho : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        // Same as Carmen, but for chapter index 1.
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED && ObjectiveController.Singleton.ChapterIndex == 1
            && ObjectiveController.Singleton.CurrentMissionLevel >= 5 && !spy.Spawned)
        {
            spy.Spawned = true;
            return true;
        }
        return false;
    }
}

public class Teri : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED)
        {
            return true;
        }
        return false;
    }
}

public class SarahG : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        // Same as Carmen, but for chapter index 2.
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED && ObjectiveController.Singleton.ChapterIndex == 2 
            && ObjectiveController.Singleton.CurrentMissionLevel >= 5 && !spy.Spawned)
        {
            spy.Spawned = true;
            return true;
        }
        return false;
    }
}

public class Hector : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED)
        {
            return true;
        }
        return false;
    }
}

public class Tina : SpySpawnDeterminer
{
    public override bool SpawnCard(Spy spy)
    {
        // Any chapter qualifies, but the mission level must be at least 10.
        if (spy.CurrentEquippedState == Spy.EquippedState.LOCKED && ObjectiveController.Singleton.CurrentMissionLevel >= 10 && !spy.Spawned)
        {
            spy.Spawned = true;
            return true;
        }
        return false;
    }
}
