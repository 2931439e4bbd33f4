/*
 * Once looted, plays a celebration, counts a spy card and pops up a fading-in card for the
 * associated spy on the canvas tagged MainCanvas, then destroys itself. Start caches that canvas,
 * and LootAnimation looks it up again if it was missing.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class SpyCardPickUp : LootableObject {

	public AudioControl.SoundType Soundtype;
	public Spy AssociatedSpy;

	Canvas mainCanvas;
	Vector2 pos = new Vector2(-400, 390);

	public override void Start ()
	{
		base.Start ();
		GameObject canvas = GameObject.FindGameObjectWithTag ("MainCanvas");
		if (canvas) {
			mainCanvas = canvas.GetComponent<Canvas> ();
		}
	}

	protected override IEnumerator LootAnimation ()
	{
		// Retried here because the canvas may not have existed when Start ran.
		if (mainCanvas == null) {
			GameObject canvas = GameObject.FindGameObjectWithTag ("MainCanvas");
			if (canvas) {
				mainCanvas = canvas.GetComponent<Canvas> ();
			}
		}

		// Without a canvas nothing is shown or counted, but the pickup is still destroyed.
		if (mainCanvas) {
			PlayerStateController.Player.PlayerSoundCont.PlayCelebration ();
			LootCollected.Singleton.IncrementLootValue (1, LootCollected.LootType.SPYCARD);
			Spy currentSpy = AssociatedSpy;
			SpyCard newSpyCard = Object.Instantiate<SpyCard> (Resources.Load<SpyCard>("CharacterCard"));
			CanvasGroup cardGroup = newSpyCard.SpyCardObject.GetComponent<CanvasGroup>();
			// Alpha starts at 0 so that DOFade below fades the card in over 0.3 seconds.
			cardGroup.alpha = 0;
			newSpyCard.SpyCardObject.SetActive(true);
			newSpyCard.Popup = true;
			newSpyCard.CloseButton.SetActive (true);
			newSpyCard.transform.SetParent (mainCanvas.transform);
			mainCanvas.GetComponent<UIAlphaAtlasFixup>().UpdateRecursively(newSpyCard.gameObject);
			newSpyCard.transform.localScale = Vector3.one;
			newSpyCard.GetComponent<RectTransform>().anchoredPosition = pos;
			newSpyCard.transform.SetAsLastSibling ();
			AssociatedSpy.SetUpSpyCard(newSpyCard, true);
			cardGroup.DOFade (1f, .3f);
			currentSpy.SetState(Spy.EquippedState.NOT_EQUIPPED);
		}
		// Destruction waits one frame after the popup is set up.
		yield return null;
		Destroy(this.gameObject);
	}

}
