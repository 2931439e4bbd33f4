/*
 * On start, picks one enemy type allowed at the current chapter and mission level and spawns a
 * random prefab of that type as a child of this point.
 */
using UnityEngine;

public class EnemySpawnPoint : MonoBehaviour
{
    [System.Serializable]
    public struct EnemySpawnDetails
    {
        public EnemyType Type;

        public EnemyStateController[] Enemies;

        /// <summary>
        /// Both arrays are indexed by chapter, and a LastSpawn of -1 means there is no upper bound
        /// on mission level.
        /// </summary>
        public int[] FirstSpawn;
        
        public int[] LastSpawn;
    }

    public enum EnemyType
    {
        DOG,
        GUARD,
        TANK,
        CUPCAKE,
        HOUSE,
        SAPPER,
        THIEF,
        HH
    }

    public EnemySpawnDetails[] Enemies;

    // Start is called before the first frame update
    private void Start()
    {
        if (ObjectiveController.Singleton)
        {
            int chapterIndex = ObjectiveController.Singleton.ChapterIndex;
            int currentMissionLevel = ObjectiveController.Singleton.CurrentMissionLevel;
            int typeIndex = Random.Range(0, Enemies.Length);
            int triesLeft = 1000;
            // Rerolls the type until FirstSpawn is at most the level and any LastSpawn bound
            // allows it. For example, FirstSpawn 3 is rejected at level 2 and accepted at level 5.
            // After 1000 rerolls it gives up.
            for (; triesLeft > 0 && ((Enemies[typeIndex].FirstSpawn[chapterIndex] > currentMissionLevel) 
                || ((Enemies[typeIndex].LastSpawn[chapterIndex] != -1) && (Enemies[typeIndex].LastSpawn[chapterIndex] < currentMissionLevel))); 
                typeIndex = Random.Range(0, Enemies.Length), triesLeft--)
            {
            }
            if (triesLeft == 0)
            {
                Debug.LogWarning("Left while without spawning an enemy");
            }
            else
            {
                // Placed half a unit along z from this point and parented to it.
                EnemyStateController enemyStateController = Object.Instantiate(Enemies[typeIndex].Enemies[Random.Range(0, Enemies[typeIndex].Enemies.Length)],
                    base.transform.position + new Vector3(0f, 0f, 0.5f), Quaternion.identity);
                enemyStateController.transform.SetParent(base.transform);
            }
        }
    }
}
