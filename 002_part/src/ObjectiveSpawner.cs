/*
 * Places the current mission objective at this spawner's position when a level starts, adopting
 * any Objective found in the scene if none is set yet. A spawned copy is hidden while its dungeon
 * tile is unrevealed, and a non-walkable objective blocks the nearest pathfinding node. The
 * objective icon in the UI is refreshed whether or not anything is spawned.
 */
using UnityEngine;

public class ObjectiveSpawner : MonoBehaviour {

    void Start () {
        
        if (ObjectiveController.Singleton)
        {
            if (ObjectiveController.Singleton.CurrentObjective == null)
            {
                ObjectiveController.Singleton.SetCurrentObjective(FindObjectOfType<Objective>());
            }

            if (ObjectiveController.Singleton.CurrentObjective.SpawnObjectives)
            {
                Objective prefab = ObjectiveController.Singleton.FindPrefabFor(ObjectiveController.Singleton.CurrentObjective);
                if (prefab == null)
                {
                    // Falls back to cloning the current objective itself when it has no prefab
                    // entry.
                    prefab = ObjectiveController.Singleton.CurrentObjective;
                }
                Objective newObjective = Instantiate(prefab, transform.position, Quaternion.identity);
                newObjective.transform.SetParent(gameObject.transform);
                newObjective.gameObject.SetActive(true);

                if (!(ObjectiveController.Singleton.CurrentObjective is TutorialObjective))
                {
                    // Stays true when no tagged dungeon piece is above the spawner, so such
                    // objectives are shown.
                    bool revealed = true;
                    TaggedDungeonPiece taggedPiece = this.GetComponentInParent<TaggedDungeonPiece>();
                    if (taggedPiece != null)
                    {
                        revealed = taggedPiece.revealed;
                        if (taggedPiece.revealed)
                        {
                            Debug.Log("Parent dungeon tile already revealed for objective");
                        }
                    }

                    //make the objective invisible if its parent dungeon piece isnt revealed
                    SpriteRenderer[] renderers = newObjective.GetComponentsInChildren<SpriteRenderer>(true);
                    foreach (SpriteRenderer renderer in renderers)
                    {
                        renderer.color = new Color(1, 1, 1, revealed ? 1 : 0);
                    }
                }

                ObjectiveController.Singleton.SetUpIcon();

                if (!ObjectiveController.Singleton.CurrentObjective.Walkable)
                {
                    AstarPath.active.GetNearest(newObjective.transform.position).node.Walkable = false;
                }

                // Removes only the Objective component from the copy; its GameObject and sprites
                // stay in the level.
                Destroy(newObjective);
            }
            else
            {
                ObjectiveController.Singleton.SetUpIcon();
            }
        }
    }
}
