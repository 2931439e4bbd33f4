using System.Collections;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Base of everything the player can loot: collected by a tap (Collect) or by stepping on it.
/// The plain loot effect plays the loot sound and drops LootValue coins that fly to the HUD.
/// </summary>
public class LootableObject : MonoBehaviour
{
    public SpyCardPickUp SpyCardPrefab;
    public Collectable CoinPrefab;
    public int LootValue = 5;

    // Indexed by EnemyDetector.FoeLocation: Left, Right, Up, Down.
    protected GraphNode[] adjacentNodes = new GraphNode[4];
    protected CharacterStateController[] adjacentCharacters = new CharacterStateController[4];

    private bool looted;
    private bool collecting;

    static readonly Vector3[] sideOffsets = {
        new Vector3(-1, 0, 0),
        new Vector3(1, 0, 0),
        new Vector3(0, 1, 0),
        new Vector3(0, -1, 0)
    };

    public virtual void Start()
    {
        // Objects spawned after the map scan read their neighbours here.
        if (AstarPath.active)
        {
            GetAdjacentGraphNodes();
        }
    }

    /// <summary>
    /// Starts one LootAnimation; calls made while it is still running are ignored.
    /// </summary>
    public void Collect()
    {
        if (collecting)
            return;
        collecting = true;
        StartCoroutine(CollectRoutine());
    }

    IEnumerator CollectRoutine()
    {
        yield return StartCoroutine(LootAnimation());
        collecting = false;
    }

    protected virtual IEnumerator LootAnimation()
    {
        // The plain effect pays out only once.
        if (looted)
            yield break;
        looted = true;

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.LOOT);
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps)
        {
            ps.Play();
        }

        if (CoinPrefab)
        {
            for (int i = 0; i < LootValue; i++)
            {
                Collectable coin = Instantiate(CoinPrefab);
                coin.transform.position = transform.position;
                coin.InIt(1);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        if (!PlayerCanStopOn())
        {
            return;
        }
        // Only the player's own body collider collects, not its detectors or other triggers.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player") && !collider.isTrigger && collider.GetComponent<PlayerInput>() != null)
        {
            Collect();
        }
    }

    public virtual bool PlayerCanStopOn()
    {
        return true;
    }

    /// <summary>
    /// Caches the graph nodes one unit to each side; needs the scanned graph.
    /// </summary>
    public void GetAdjacentGraphNodes()
    {
        if (!AstarPath.active)
            return;

        for (int i = 0; i < sideOffsets.Length; i++)
        {
            Vector3 pos = transform.position + sideOffsets[i];
            pos.z = 0;
            GraphNode node = AstarPath.active.GetNearest(pos).node;
            // GetNearest may return a farther node when there is none beside the object.
            if (node != null && Vector2.Distance((Vector3)node.position, pos) < 0.5f)
            {
                adjacentNodes[i] = node;
            }
            else
            {
                adjacentNodes[i] = null;
            }
        }
    }

    /// <summary>
    /// Records (true) or clears (false) the character standing beside this object on the given side.
    /// </summary>
    public void SetAdjacencyToCharacter(CharacterStateController character, EnemyDetector.FoeLocation side, bool auto_harvest)
    {
        int index = (int)side;
        if (auto_harvest)
        {
            adjacentCharacters[index] = character;
        }
        else if (adjacentCharacters[index] == character)
        {
            adjacentCharacters[index] = null;
        }
    }
}
