/*
 * An objective object that rescales itself and shows or hides itself as the main camera zooms, and
 * follows an assigned enemy. Start caches the renderer, an optional BakedAnimChooser and the
 * camera. It turns on visibility changes only on easy or medium difficulty. Each frame, Update
 * acts only when the rounded x scale differs from the target for the current zoom band, so it
 * stops issuing tweens once the scale has settled.
 */
using UnityEngine;
using DG.Tweening;

public class LootableObjectObjective : LootableObject {


	public EnemyStateController Enemy;
	/// <summary>
	/// Set in Start; while false, Update only rescales and leaves alpha untouched.
	/// </summary>
	protected bool ShowByDefault = false;
	protected SpriteRenderer sRenderer;
	private Camera cam;
	BakedAnimChooser animChooser;
	public bool Resize = true; 

	// Use this for initialization
	public override void Start () {
		base.Start ();
		sRenderer = GetComponent<SpriteRenderer> ();
		animChooser = GetComponent<BakedAnimChooser>();
		cam = Camera.main;
		if (ObjectiveController.Singleton) {
			if (ObjectiveController.Singleton.CurrentDifficulty == ObjectiveController.Difficulty.EASY || ObjectiveController.Singleton.CurrentDifficulty == ObjectiveController.Difficulty.MEDIUM) {
				ShowByDefault = true;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (cam) {
			// A size of exactly 7.2 falls in neither band, so nothing changes.
			if (cam.orthographicSize > 7.2f) {
				if (Mathf.RoundToInt (transform.localScale.x) != 2) {
					if (Resize) {
						transform.DOScale (Vector2.one * 2f, .2f);
					}
					if (ShowByDefault) {
						if (animChooser) {
							animChooser.SetAlpha(1f);
						}
						else
						{
							sRenderer.color = Color.white;
						}
					}
				}
			} else if (cam.orthographicSize < 7.2f) {
				if (Mathf.RoundToInt (transform.localScale.x) != 1) {
					if (Resize) {
						transform.DOScale (Vector2.one, .2f);
					}
					if (ShowByDefault) {
						TaggedDungeonPiece taggedDungeon = transform.GetComponentInParent<TaggedDungeonPiece> ();
						// Zoomed in: hidden while following an enemy, shown when there is no
						// parent TaggedDungeonPiece or that piece is revealed, and hidden
						// otherwise.
						if (Enemy) {
							if (animChooser) {
								animChooser.SetAlpha(0f);
							}
							else
							{
								sRenderer.color = new Color (1f, 1f, 1f, 0f);
							}
						} else if(taggedDungeon && taggedDungeon.revealed || taggedDungeon == null) {
							if (animChooser) {
								animChooser.SetAlpha(1f);
							}
							else
							{
								sRenderer.color = Color.white;
							}
						} else {
							if (animChooser) {
								animChooser.SetAlpha(0f);
							}
							else
							{
								sRenderer.color = new Color (1f, 1f, 1f, 0f);
							}
						}
					}
				}
			}
		}
		if (Enemy) {
			transform.position = Enemy.transform.position;
		}
	}
}
