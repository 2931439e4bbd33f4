/*
 * Drives the pause overlay. Pause activates the object and runs AnimateIn, which waits three
 * frames, sets the static Paused flags, hides the HUD, and grows the panel first wide and then
 * tall before revealing the buttons. ClosePause runs AnimateOut, which reverses those steps,
 * restores the HUD and deactivates the object. wasPaused keeps the Paused value from the moment
 * Pause was called, so closing restores it. OpeningMessage keeps the game paused while the message
 * box is shown, until CloseMessageBOx clears it. The exit methods destroy the objective controller
 * and load the MainMenu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class PauseMenu : MonoBehaviour
{
	/// <summary>
	/// Panel sizeDelta: 150x280 when closed, 1080x1280 when open.
	/// </summary>
	const float OPEN_SIZE_Y = 1280, CLOSED_SIZE_Y = 280;
	const float OPEN_SIZE_X = 1080, CLOSED_SIZE_X = 150;
	const float PAUSE_POS = 555;

	const float GROW_TIME = 0.2f;
	const float FADE_TIME = 0.2f;

	const float PUNCH_TIME = 0.3f;

	public bool AttachToOverlay = true;

	public RectTransform Panel;
	public RectTransform[] Buttons;
	public RectTransform PauseDecal;
	public RectTransform MessageBox;
	public GameObject CentrePanel;

	/// <summary>
	/// Static, so it is shared by every scene object; OnDestroy resets it.
	/// </summary>
	public static bool Paused = false;

	public Image PauseDecalGlow;
	public CanvasGroup CanvasGroupOBJ;
	public CanvasGroup HUD;
	public CanvasGroup ButtonCanvas;
	public CanvasGroup ObjectivePopUp;

	public MapGenerator Map;

	bool OpeningMessage;

	public Image KeycardDropDown;

	bool wasPaused;

	/// <summary>
	/// Set on every pause, but nothing in this class clears it.
	/// </summary>
	public static bool PausedDuringDrag;

	private void Awake ()
	{
		// The menu starts hidden. Pause activates the object before starting coroutines, since an
		// inactive object cannot run them.
		gameObject.SetActive (false);
	}

	IEnumerator AnimateIn ()
	{
		// The three end-of-frame waits put off setting Paused by three frames after Pause.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		Debug.Log ("NowPaused!");
		Paused = true;
		PausedDuringDrag = true;

		if ((Map && Map.TutorialLoaded) || (TutorialManager.Singleton && TutorialManager.Singleton.PlayingHQTut))
		{
			TutorialManager.Singleton.FadeWindow (false);
		}

		CentrePanel.SetActive (false);

		PauseDecal.anchoredPosition = Vector2.zero;
		PauseDecal.localScale = Vector2.one;
		PauseDecalGlow.DOFade (1, 0);

		// The opening takes the 0.3s punch, a 0.2s widen and a 0.2s heighten, so the buttons punch
		// in about 0.7s after the frame waits.
		Panel.sizeDelta = new Vector2 (CLOSED_SIZE_X, CLOSED_SIZE_Y);

		CanvasGroupOBJ.DOFade (1, FADE_TIME);
		CanvasGroupOBJ.blocksRaycasts = true;

		HUD.DOFade (0, FADE_TIME);
		ObjectivePopUp.DOFade (0, FADE_TIME);

		KeycardDropDown.DOFade (0, FADE_TIME);

		PauseDecal.DOPunchScale (new Vector2 (0.5f, 0.5f), PUNCH_TIME, 1, 1);

		yield return new WaitForSeconds (PUNCH_TIME);

		PauseDecalGlow.DOFade (0, PUNCH_TIME);

		Panel.DOSizeDelta (new Vector2 (OPEN_SIZE_X, Panel.sizeDelta.y), GROW_TIME);

		yield return new WaitForSeconds (GROW_TIME);

		CentrePanel.SetActive (true);

		PauseDecal.DOAnchorPos (new Vector2 (0, PAUSE_POS), GROW_TIME);
		Panel.DOSizeDelta (new Vector2 (Panel.sizeDelta.x, OPEN_SIZE_Y), GROW_TIME);

		yield return new WaitForSeconds (GROW_TIME);

		ButtonCanvas.alpha = 1;
		ButtonCanvas.blocksRaycasts = true;

		foreach (RectTransform rt in Buttons)
		{
			rt.DOPunchScale (new Vector2 (0.2f, 0.2f), PUNCH_TIME, 1, 1);
		}

		// Cleared once opening finishes, so a later ClosePause restores Paused again.
		OpeningMessage = false;
	}
	/// <summary>
	/// Takes about 0.6s: a 0.2s shrink in height, a 0.2s shrink in width, then a 0.2s wait while
	/// the overlay fades before deactivating.
	/// </summary>
	IEnumerator AnimateOut ()
	{
		if ((Map && Map.TutorialLoaded) || (TutorialManager.Singleton && TutorialManager.Singleton.PlayingHQTut))
		{
			TutorialManager.Singleton.FadeWindow (true);
		}

		ButtonCanvas.alpha = 0;
		ButtonCanvas.blocksRaycasts = false;

		Panel.DOSizeDelta (new Vector2 (Panel.sizeDelta.x, CLOSED_SIZE_Y), GROW_TIME);
		PauseDecal.DOAnchorPos (new Vector2 (0, 0), GROW_TIME);

		yield return new WaitForSeconds (GROW_TIME);

		Panel.DOSizeDelta (new Vector2 (CLOSED_SIZE_X, Panel.sizeDelta.y), GROW_TIME);

		yield return new WaitForSeconds (GROW_TIME);

		PauseDecal.DOScale (new Vector2 (1.5f, 1.5f), PUNCH_TIME);

		CanvasGroupOBJ.blocksRaycasts = false;

		CanvasGroupOBJ.DOFade (0, PUNCH_TIME);

		HUD.DOFade (1, FADE_TIME);
		ObjectivePopUp.DOFade (1, FADE_TIME);

		KeycardDropDown.DOFade (1, FADE_TIME);

		yield return new WaitForSeconds (GROW_TIME);
		// ClosePause has already applied this restore; repeating it here reapplies wasPaused
		// unless a message box opened meanwhile.
		if (!OpeningMessage)
		{
			Paused = wasPaused;
		}
		gameObject.SetActive (false);
	}

	/// <summary>
	/// Update only runs while the menu is active. This restart neither records wasPaused nor
	/// activates the object.
	/// </summary>
	private void Update ()
	{
		if (Input.GetKeyDown (KeyCode.P))
		{
			StopCoroutine ("AnimateIn");
			StartCoroutine ("AnimateIn");
		}
	}

	public void Pause ()
	{
		// Pausing is refused while the message box is active in the hierarchy.
		if (MessageBox == null || MessageBox != null && !MessageBox.gameObject.activeInHierarchy)
		{
			wasPaused = Paused;
			WorldClickDetection.PointerUp = false;
			gameObject.SetActive (true);

			StopCoroutine ("AnimateIn");
			StopCoroutine ("AnimateOut");

			StartCoroutine ("AnimateIn");

			if (AudioControl.Singleton)
			{
				AudioControl.Singleton.PlayOneShot (AudioControl.SoundType.BUTTON);
			}
		}
	}

	public void ClosePause ()
	{
		StopCoroutine ("AnimateIn");
		StartCoroutine ("AnimateOut");

		if (AudioControl.Singleton)
		{
			AudioControl.Singleton.PlayOneShot (AudioControl.SoundType.BUTTON);
		}

		// The message box keeps the game paused; CloseMessageBOx clears it.
		if (!OpeningMessage)
			Paused = wasPaused;
	}

	/// <summary>
	/// The flag is set before ClosePause so that neither it nor AnimateOut restores Paused. Without
	/// a message box, this goes straight to ExitToMenu.
	/// </summary>
	public void OpenMessageBox ()
	{
		OpeningMessage = true;
		ClosePause ();

		if (MessageBox)
		{
			MessageBox.gameObject.SetActive (true);
			MessageBox.DOScale (1, 1);
		}
		else
		{
			ExitToMenu ();
		}
	}

	/// <summary>
	/// Unpauses unconditionally, ignoring wasPaused.
	/// </summary>
	public void CloseMessageBOx ()
	{
		MessageBox.gameObject.SetActive (false);
		Paused = false;
		OpeningMessage = false;
	}

	public void ExitGame ()
	{
		if ((Map && Map.TutorialLoaded) || (TutorialManager.Singleton && TutorialManager.Singleton.PlayingHQTut))
		{
			TutorialManager.Singleton.FadeWindow (true);
		}

		// Only the map-tutorial branch clears tutorial pop-ups; otherwise the player's
		// return-to-HQ sound plays before loading.
		if (Map && Map.TutorialLoaded)
		{
			Destroy (ObjectiveController.Singleton.gameObject);

			Paused = false;

			TutorialManager.Singleton.PopUp.ClearWindows ();

			Loading.Singleton.LoadLevel ("MainMenu", false);
		}
		else
		{
			PlayerStateController.Player.PlayerSoundCont.PlayReturnToHQ ();
			Loading.Singleton.LoadLevel ("MainMenu", false);
		}
		Destroy (ObjectiveController.Singleton.gameObject);
		if (AudioControl.Singleton)
		{
			AudioControl.Singleton.PlayOneShot (AudioControl.SoundType.BUTTON);
		}

		Paused = false;
	}

	public void ExitToMenu ()
	{
		if ((Map && Map.TutorialLoaded) || (TutorialManager.Singleton && TutorialManager.Singleton.PlayingHQTut))
		{
			TutorialManager.Singleton.FadeWindow (true);
		}

		Destroy (ObjectiveController.Singleton.gameObject);

		if (TutorialManager.Singleton && TutorialManager.Singleton.PlayingHQTut)
		{
			TutorialManager.Singleton.HideWindow ();
		}

		Loading.Singleton.LoadLevel ("MainMenu", false);

		if (AudioControl.Singleton)
		{
			AudioControl.Singleton.PlayOneShot (AudioControl.SoundType.BUTTON);
		}

		Paused = false;
	}

	/// <summary>
	/// Resets the static flag so the next scene does not start paused.
	/// </summary>
	private void OnDestroy ()
	{
		Paused = false;
	}
}
