/*
 * Sits as a child of a character on one of its four sides and reports what touches that side.
 * Solid colliders of the opposing faction are counted as adjacent foes on the owner's
 * CharacterStateController, and enemy owners also collect neighbouring enemies. A lootable's
 * TapDetector collider is told which side the character is on. Awake fixes the side once, the exit
 * callback undoes what entry did, and OwnerDied releases all lootables still held.
 */
using UnityEngine;

public class EnemyDetector : MonoBehaviour
{
	public enum FoeLocation
	{
		Left,
		Right,
		Up,
		Down,
		// The names CharacterStateController gives the same four sides: the back sides are the
		// horizontal ones a character faces, the front sides the vertical ones.
		BACK_LEFT = Left,
		BACK_RIGHT = Right,
		FRONT_LEFT = Up,
		FRONT_RIGHT = Down
	}

	public CharacterStateController stateController;

	private int playerLayer;

	private int enemyLayer;

	private FoeLocation location;

	private System.Collections.Generic.List<LootableObject> adjacentLootables = new System.Collections.Generic.List<LootableObject>();

	/// <summary>
	/// Returns the side opposite this detector, which is what lootables receive; e.g. Left gives
	/// Right and Up gives Down.
	/// </summary>
	private FoeLocation OppositeLocation()
	{
		switch (location)
		{
		case FoeLocation.Left:
			return FoeLocation.Right;
		case FoeLocation.Right:
			return FoeLocation.Left;
		case FoeLocation.Up:
			return FoeLocation.Down;
		case FoeLocation.Down:
			return FoeLocation.Up;
		default:
			return FoeLocation.Up;
		}
	}

	private void Awake()
	{
		if (stateController == null)
		{
			stateController = base.transform.parent.GetComponent<CharacterStateController>();
		}
		playerLayer = LayerMask.NameToLayer("Player");
		enemyLayer = LayerMask.NameToLayer("Enemy");
		// The side comes from the local offset with a 0.1 dead zone, and x is tested before y, so
		// an offset of (-0.5, 0.5) yields Left. An offset inside the dead zone on both axes leaves
		// location at its default value, Left.
		if (base.transform.localPosition.x < -0.1f)
		{
			location = FoeLocation.Left;
		}
		else if (base.transform.localPosition.x > 0.1f)
		{
			location = FoeLocation.Right;
		}
		else if (base.transform.localPosition.y < -0.1f)
		{
			location = FoeLocation.Down;
		}
		else if (base.transform.localPosition.y > 0.1f)
		{
			location = FoeLocation.Up;
		}
		base.transform.position += Vector3.forward * 1f;
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		LootableObject lootable = collider.GetComponentInParent<LootableObject>();
		// Only a lootable's collider named TapDetector counts, and the lootable is remembered so
		// OwnerDied can release it.
		if (lootable != null && collider.name == "TapDetector")
		{
			lootable.SetAdjacencyToCharacter(stateController, OppositeLocation(), auto_harvest: true);
			adjacentLootables.Add(lootable);
		}
		else if (!collider.isTrigger && collider.GetComponent<SpriteRenderer>() == null && collider.GetComponent<BakedAnimChooser>() == null)
		{
			// Adjacency is counted only across the player/enemy divide, and the foe receives this
			// detector through AddTrackedDetector; the collider is expected to carry a
			// CharacterStateController.
			if ((collider.gameObject.layer == enemyLayer && stateController.gameObject.layer == playerLayer) || (collider.gameObject.layer == playerLayer && stateController.gameObject.layer == enemyLayer))
			{
				collider.GetComponent<CharacterStateController>().AddTrackedDetector(this);
				stateController.IncrementAdjacentFoes(location, collider.GetComponent<CharacterStateController>());
			}
			// Enemy owners also collect every neighbouring EnemyStateController, whatever its
			// layer.
			if (stateController is EnemyStateController)
			{
				EnemyStateController enemy = collider.gameObject.GetComponent<EnemyStateController>();
				if (enemy)
				{
					((EnemyStateController)stateController).SurroundingEnemies.Add(enemy);
				}
			}
		}
	}

	public void OnTriggerExit2D(Collider2D collider)
	{
		LootableObject lootable = collider.GetComponentInParent<LootableObject>();
		if (lootable != null && collider.name == "TapDetector")
		{
			lootable.SetAdjacencyToCharacter(stateController, OppositeLocation(), auto_harvest: false);
			adjacentLootables.Remove(lootable);
		}
		else if (!collider.isTrigger && collider.GetComponent<SpriteRenderer>() == null && collider.GetComponent<BakedAnimChooser>() == null)
		{
			// Unlike on entry, the owner is tested before use here; otherwise each step undoes its
			// counterpart in OnTriggerEnter2D.
			if (stateController && ((collider.gameObject.layer == enemyLayer && stateController.gameObject.layer == playerLayer) || (collider.gameObject.layer == playerLayer && stateController.gameObject.layer == enemyLayer)))
			{
				collider.GetComponent<CharacterStateController>().RemoveTrackedDetector(this);
				stateController.DecrementAdjacentFoes(location, collider.GetComponent<CharacterStateController>());
			}
			if (stateController is EnemyStateController)
			{
				EnemyStateController enemy = collider.gameObject.GetComponent<EnemyStateController>();
				if (enemy)
				{
					((EnemyStateController)stateController).SurroundingEnemies.Remove(enemy);
				}
			}
		}
	}

	public void OwnerDied()
	{
		// Releases every lootable still adjacent with auto_harvest off, then empties the list.
		foreach (LootableObject adjacentLootable in adjacentLootables)
		{
			adjacentLootable.SetAdjacencyToCharacter(stateController, OppositeLocation(), auto_harvest: false);
		}
		adjacentLootables.Clear();
	}
}
