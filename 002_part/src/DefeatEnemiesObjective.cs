/*
 * Tracks enemy defeats against the target. At mission start, every enemy in the generated dungeon,
 * active or not, gets its own copy of the Eye prefab, and the copy and the enemy are linked both
 * ways.
 */
using DunGen;
using UnityEngine;

public class DefeatEnemiesObjective : Objective
{
    private int numberCollected;

    public LootableObjectObjective Eye;

    public override bool CheckObjectiveComplete()
    {
        // The count must equal the target exactly, so a count that skips past it never completes.
        if (numberCollected == NumberToCollect)
        {
            numberCollected = 0;
            return true;
        }
        return false;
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

    public override void MissionStart()
    {
        base.MissionStart();

        RuntimeDungeon runtimeDungeon = GameObject.FindObjectOfType<RuntimeDungeon>();
        EnemyStateController[] enemies = runtimeDungeon.Generator.CurrentDungeon.GetComponentsInChildren<EnemyStateController>(true);

        foreach (EnemyStateController enemy in enemies)
        {
            // Each enemy gets one instance, and the Enemy and Eye fields let each side reach the
            // other.
            LootableObjectObjective objectiveEye = Instantiate(Eye);
            objectiveEye.Enemy = enemy;
            enemy.Eye = objectiveEye.gameObject;
        }
    }
}
