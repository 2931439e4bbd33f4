/*
 * Lets a UI event store the configured int under key in PlayerPrefs.
 */
using UnityEngine;

public class SetPlayerPrefInt : MonoBehaviour {
	public string key;
	public int value;

	public void Set ()
	{
		PlayerPrefs.SetInt (key, value);
	}
}
