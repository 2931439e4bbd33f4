using UnityEngine;

public class Arrow : MonoBehaviour 
{
	private SpriteRenderer sprite;

	private void Start()
	{
		sprite = GetComponent<SpriteRenderer>();
	}

	private void Update()
	{
		// Check for player
		if (PlayerStateController.Player)
		{
			// If player is close, arrow goes behind player
			if (Vector2.Distance(PlayerStateController.Player.transform.position, transform.position) < 0.5f)
			{
				sprite.sortingLayerName = "Default";
				// Higher on screen means lower order: y 2.4 gives -2, drawn behind things further
				// down.
				sprite.sortingOrder = Mathf.RoundToInt(-transform.position.y);
			}
			// Otherwise it goes in front of everything
			else
			{
				sprite.sortingLayerName = "Arrow";
			}
		}
	}
}
