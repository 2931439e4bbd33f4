/*
 * Spawns a DogHouse as a child of this point once the current mission level reaches 4 in chapters
 * 1 and 2, or 8 in any other chapter; without an ObjectiveController it does nothing.
 */
using UnityEngine;

public class DogHouseSpawnPoint : MonoBehaviour
{
    public GameObject DogHouse;

    private void Start()
    {
        if (ObjectiveController.Singleton)
        {
            int chapter = ObjectiveController.Singleton.ChapterIndex;
            int missionThreshold = 8;
            if (chapter == 1 || chapter == 2)
            {
                missionThreshold = 4;
            }
            if (ObjectiveController.Singleton.CurrentMissionLevel >= missionThreshold)
            {
                GameObject dogHouse = Instantiate(DogHouse,transform.position,Quaternion.identity);
                dogHouse.transform.SetParent(transform);
            }
        }
    }
}
