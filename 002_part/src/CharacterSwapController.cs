/*
 * Keeps the swap tiles in step with the selected character: on Start it reads the saved name or a
 * default, then hides the tile matching it and shows the others.
 */
using Pathfinding;
using UnityEngine;

/// <summary>
/// Manages the different tiles and popups when using the character swap tiles
/// </summary>
public class CharacterSwapController : MonoBehaviour
{
	public CharacterSwap[] Characters;

	public string CurrentSelectedCharacterName;

	public SwitchCharacterPopUp SwapPopUp;

	private void Start()
	{
		if (PlayerPrefs.HasKey("CharacterName"))
		{
			CurrentSelectedCharacterName = PlayerPrefs.GetString("CharacterName");
		}
		else
		{
			CurrentSelectedCharacterName = "Gumball";
		}
		UpdateCharacters(CurrentSelectedCharacterName);
	}

	public void UpdateCharacters(string name)
	{
		CurrentSelectedCharacterName = name;
		for (int i = 0; i < Characters.Length; i++)
		{
			// Compares the GameObject name, not CharacterName, so each tile object must be named
			// after its character. Shown tiles block their standing node for pathfinding, and the
			// hidden tile frees its node.
			if (Characters[i].name != CurrentSelectedCharacterName)
			{
				Characters[i].gameObject.SetActive(true);
				AstarPath.active.GetNearest(Characters[i].StandingTile.transform.position).node.Walkable = false;
			}
			else
			{
				Characters[i].gameObject.SetActive(false);
				AstarPath.active.GetNearest(Characters[i].StandingTile.transform.position).node.Walkable = true;
			}
		}
	}
}
