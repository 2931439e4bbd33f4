/*
 * Counts collected items toward the target. IncrementCompletion raises the counter,
 * CheckObjectiveComplete reads it, and both completion and reset set it back to zero. When
 * ClearRoom is set, MissionStart destroys every enemy, including inactive ones, in the tile that
 * holds the first active objective spawner.
 */
using DunGen;
using UnityEngine;

public class CollectObjective : Objective 
{
    public bool ClearRoom;
    public bool PlantBugs;
    protected int numberCollected;

    public override bool CheckObjectiveComplete()
    {
        // The >= test lets overshooting still complete. Zeroing the counter makes later checks
        // return false until it is raised again.
        if (numberCollected >= NumberToCollect)
        {
            numberCollected = 0;
            return true;
        }
        return false;
    }
 
    public override void MissionStart()
    {
        if (ClearRoom)
        {
            RuntimeDungeon ObjectiveScene = GameObject.FindObjectOfType<RuntimeDungeon>();
            ObjectiveSpawner[] objSpawns = ObjectiveScene.Generator.CurrentDungeon.GetComponentsInChildren<ObjectiveSpawner>();

            // If no spawner is active itself, index 0 is used and the first spawner's tile is
            // cleared.
            int spawnerIndex = 0;
            for (int i = 0; i < objSpawns.Length; i++)
            {
                if (objSpawns[i].gameObject.activeSelf)
                {
                    spawnerIndex = i;
                    break;
                }
            }
            Tile ObjectiveTile = objSpawns[spawnerIndex].GetComponentInParent<Tile>();
            EnemyStateController[] enemies = ObjectiveTile.GetComponentsInChildren<EnemyStateController>(true);

            for (int i = 0; i < enemies.Length; i++)
            {
                Destroy(enemies[i].gameObject);
            }
        }
    }

    public override void ResetObjective()
    {
        base.ResetObjective();
        numberCollected = 0;
    }

    public override int IncrementCompletion(int value)
    {
        numberCollected += value;
        return numberCollected;

    }
}
