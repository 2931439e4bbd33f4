using UnityEngine;

/// <summary>
/// Health / tech point pickup; EnemyLootDrop only holds its prefabs.
/// </summary>
public class HpTpPickUp : MonoBehaviour
{
}
