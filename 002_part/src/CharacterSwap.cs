/*
 * Runs a character swap from a trigger tile. When the player stands on the tile after clicking it,
 * a popup opens and the game pauses until the player's movement ends. On confirmation, a timed
 * sequence shows an acceptance chat line, raises the loading overlay, switches the player's
 * character, saves the name and has the controller refresh every swap tile. Closed stays false
 * while a swap is pending and is set again only at the end, which blocks repeat popups.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Triggers the switch character popup when walking onto the tile
/// </summary>
public class CharacterSwap : MenuTriggerDetection
{
	public CharacterSwapController SwapController;

	public string CharacterName;

	public TranslationManager.TranslationType SelectedText;

	public TranslationManager.TranslationType[] AcceptText;

	public TranslationManager.TranslationType[] RejectText;

	public TranslationManager.TranslationType SwitchText;

	public GameObject StandingTile;

	protected override void OnTriggerStay2D(Collider2D collider)
	{
		// The tile needs the Player layer, a closed state and a prior click; clearing Closed makes
		// the popup open once instead of on every physics step.
		if (collider.gameObject.layer == LayerMask.NameToLayer("Player") && base.Closed && ClickedOn)
		{
			base.Closed = false;
			SwapController.SwapPopUp.ShowPopup(this);
			StartCoroutine("WaitToSwapCharacters");
		}
	}

	protected override void OnTriggerExit2D(Collider2D collider)
	{
		base.OnTriggerExit2D(collider);
	}

	public void SwapCharacterConfirmed()
	{
		StartCoroutine("SwapCharacters");
		base.Closed = false;
	}

	private IEnumerator WaitToSwapCharacters()
	{
		// This pauses but never unpauses; SwapCharacters clears the pause at its end.
		PauseMenu.Paused = true;
		while (PlayerStateController.Player.Follower.IsPathOrMoveInProgress())
		{
			yield return null;
		}
	}

	private IEnumerator SwapCharacters()
	{
		PauseMenu.Paused = true;
		while (PlayerStateController.Player.Follower.IsPathOrMoveInProgress())
		{
			yield return null;
		}
		if (FaceLeft)
		{
			PlayerStateController.Player.FaceLeft();
		}
		else
		{
			PlayerStateController.Player.FaceRight();
		}
		AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);
		// Integer Random.Range excludes the upper bound, so any AcceptText index can be picked;
		// the array must not be empty.
		ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(AcceptText[Random.Range(0, AcceptText.Length)], ChatWindow.ChatText, false);
		ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(NameText);
		ChatWindow.SetPortraitSprite(Portrait);
		ChatWindow.gameObject.SetActive(true);
		ChatWindow.AnimateIn(false, true);
		ChatWindow.SpeechBubble.gameObject.SetActive(false);
		base.Closed = false;
		// The line stays up for 3 seconds, then the overlay shows for 1.1 seconds before the swap,
		// about 4.1 seconds after movement stops.
		yield return new WaitForSeconds(3f);
		Loading.Singleton.DontLoad = true;
		Loading.Singleton.gameObject.SetActive(true);
		yield return new WaitForSeconds(1.1f);
		ChatWindow.DismissWindow();
		PlayerStateController.Player.SetCharacter(CharacterName);
		PlayerStateController.Player.PlayerSoundCont.PlayStartMission();
		// Saving the name lets CharacterSwapController restore it in Start.
		PlayerPrefs.SetString("CharacterName", CharacterName);
		SwapController.UpdateCharacters(CharacterName);
		base.Closed = true;
		PauseMenu.Paused = false;
	}
}
