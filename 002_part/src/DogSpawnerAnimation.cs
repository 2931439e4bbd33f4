/*
 * Plays the spawn effect and, 0.4 seconds after SpawnDog is called, places a random dog from Dogs
 * one unit below this object if that pathfinding node is walkable, adding it to the parent
 * DogSpawner's list.
 */
using UnityEngine;
using System.Collections;

public class DogSpawnerAnimation : MonoBehaviour {

    public EnemyStateController[] Dogs;
    public ParticleSystem Effect;
    DogSpawner parentSpawner;

    void Start()
    {
        parentSpawner = GetComponentInParent<DogSpawner>();
    }

    public void SpawnDog()
    {
        // The coroutine starts only while a player exists and this object is active.
        if (PlayerStateController.Player && gameObject.activeSelf)
        {
            StartCoroutine("SpawnDogAnimation");
        }
	}

    IEnumerator SpawnDogAnimation()
    {
        yield return new WaitForSeconds(0.2f);
        Effect.Play();
        yield return new WaitForSeconds(0.2f);
        Vector3 pos = transform.position;
        pos.y--;

        if (AstarPath.active.GetNearest(pos).node.Walkable)
        {
            parentSpawner.CurrentSpawnedEnemies.Add(Instantiate(Dogs[UnityEngine.Random.Range(0, Dogs.Length)], pos, Quaternion.identity));
        }
    }
}
