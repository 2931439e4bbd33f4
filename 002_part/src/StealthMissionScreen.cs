using UnityEngine;

/// <summary>
/// The HQ's stealth mission menu. HqController only holds a reference to it.
/// </summary>
public class StealthMissionScreen : MonoBehaviour
{
}
