/*
 * Works in two stages: IncrementCompletion adds to a pending count, and
 * IncrementDeliveryCompletion moves that count into the delivered total, which alone decides
 * completion. MissionStart puts the receiver at a random inactive objective spawner, parents it to
 * that spawner's parent and blocks the nearest pathfinding node. ResetObjective moves the receiver
 * back under this object, hides it and zeroes both counts.
 */
using DunGen;
using UnityEngine;

public class FindAndDeliverObjective : Objective 
{
    public ObjectiveReciever CurrentObjectiveReciever;
    private int numberCollected;
    private int numberDelivered;

	public override bool CheckObjectiveComplete()
	{
		// Delivered items decide completion, not collected ones: with a target of 3, collecting 3
		// and delivering 2 stays incomplete.
		if (numberDelivered == NumberToCollect)
		{
			numberCollected = 0;
			numberDelivered = 0;
			return true;
		}
		return false;
	}

    public override void ResetObjective()
    {
        base.ResetObjective();
        numberCollected = 0;
        numberDelivered = 0;

        CurrentObjectiveReciever.transform.parent = transform;
        CurrentObjectiveReciever.gameObject.SetActive(false);
        CurrentObjectiveReciever.transform.localPosition = Vector2.zero;
    }

    public override int IncrementCompletion(int value)
    {
        numberCollected += value;
        return numberCollected;
    }

    public void IncrementDeliveryCompletion()
    {
        // All pending items move at once, so 2 pending and 1 delivered gives 3 delivered and 0
        // pending.
        numberDelivered += numberCollected;
        numberCollected = 0;
    }

    public override void MissionStart()
    {
        base.MissionStart();
        RuntimeDungeon ObjectiveScene = GameObject.FindObjectOfType<RuntimeDungeon>();
        ObjectiveSpawner[] objSpawns = ObjectiveScene.Generator.CurrentDungeon.GetComponentsInChildren<ObjectiveSpawner>(true);

        bool foundPlaceToStick = false;
        int attempts = 0;
        while (!foundPlaceToStick && attempts < 10000)
        {
            // The integer Random.Range excludes its upper bound, so the index stays in range. Only
            // spawners that are inactive themselves are accepted.
            int spawnerIndex = Random.Range(0, objSpawns.Length);

            if (!objSpawns[spawnerIndex].gameObject.activeSelf)
            {
                CurrentObjectiveReciever.transform.position = objSpawns[spawnerIndex].transform.position;
				CurrentObjectiveReciever.gameObject.SetActive(true);
				// The receiver starts fully transparent, and its alpha is raised only if the
				// containing dungeon piece is already revealed.
				CurrentObjectiveReciever.GetComponent<SpriteRenderer>().color = new Color(1,1,1,0);
				CurrentObjectiveReciever.transform.parent = objSpawns[spawnerIndex].transform.parent;

				// no animation fades via timeline so despawn until player enters room
				BakedAnimChooser animChooser = CurrentObjectiveReciever.GetComponent<BakedAnimChooser>();
				if (animChooser != null)
				{
					var tpc = CurrentObjectiveReciever.GetComponentInParent<TaggedDungeonPiece>();
					if (tpc && tpc.revealed)
					{
						animChooser.SetAlpha(1);
					}
				}

                AstarPath.active.GetNearest(CurrentObjectiveReciever.transform.position).node.Walkable = false;

                foundPlaceToStick = true;
            }
            attempts++;
        }

        if (attempts >= 10000)
            Debug.Log("Broke out before finding a place");
    }
}
