/*
 * The player completes this node by stepping on it. The trigger starts LootAnimation, which counts
 * one briefcase loot and plays Collected. It also detaches a decal that grows, fades and spins for
 * two seconds.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class StealthMissionNode : LootableObjectObjective
{
	public Animator AnimationController;
	public Transform Decal;
	
	private bool planted;
	LootCollected.LootType lootType = LootCollected.LootType.BRIEFCASE;
	
	public override void Start ()
	{
		base.Start ();
		Vector3 pos = transform.position;
		transform.position = pos;
	}

	protected override IEnumerator LootAnimation ()
	{
		if (!planted) {
			// Set first, so the trigger ignores re-entry while the coroutine runs.
			planted = true;
			AnimationController.Play("Collected");
			LootCollected.Singleton.IncrementLootValue (1, lootType);

			// Detached so its spin and scale no longer follow this transform.
			Decal.SetParent (null);
			Decal.DOScale (Vector3.one * 1.5f, 1f);
			Decal.GetComponent<SpriteRenderer> ().DOFade (0f, 1.5f);
			float elapsedTime = 0f;
			float turn = 10f;
			while (elapsedTime < 2f) {
				// Adds 10 degrees per frame, so the spin speed depends on the frame rate.
				Decal.transform.localRotation = Quaternion.Euler(Decal.transform.localRotation.eulerAngles + new Vector3 (0, 0, turn));
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		}
		yield return null;
	}

	protected override void OnTriggerEnter2D(Collider2D collider)
	{
		if (!PlayerCanStopOn ()) {
			return;
		}
		if (!planted && collider.gameObject.layer == LayerMask.NameToLayer("Player") && !collider.isTrigger && collider.GetComponent<PlayerInput>() != null) {
			StartCoroutine(LootAnimation());
		}
	}
}
