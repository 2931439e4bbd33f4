/*
 * Hides the objective item on a random enemy of the generated dungeon when the mission starts and
 * reveals that enemy's target marker.
 */
using UnityEngine;
using DunGen;

public class SeekAndDestroyObjective : CollectObjective {

    public override void MissionStart()
    {
        base.MissionStart();

        SeekAndDestroyObjective clone = Instantiate(this);
        RuntimeDungeon dungeon = FindObjectOfType<RuntimeDungeon>();
        EnemyStateController[] enemyStateControllers = dungeon.Generator.CurrentDungeon.GetComponentsInChildren<EnemyStateController>(true);

        // Needs at least one enemy; inactive ones count too, since the search includes them.
        int index = Random.Range(0, enemyStateControllers.Length);
        enemyStateControllers[index].ObjectiveItem = clone.gameObject;
        clone.transform.SetParent(enemyStateControllers[index].transform);
        clone.transform.localPosition = Vector2.zero;
        clone.gameObject.SetActive(false);
        enemyStateControllers[index].Target.SetActive(true);
        // Reparenting keeps the marker's world position, so it no longer moves with the enemy.
        enemyStateControllers[index].Target.transform.SetParent(enemyStateControllers[index].transform.parent);
        enemyStateControllers[index].Target.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        Destroy(clone);
    }
}
