/*
 * Holds a level text, icon image, and selected and unselected sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class GadgetUIIcon : MonoBehaviour
{
	public Text Level;

	public Sprite SelectedSprite;

	public Sprite NonSelectedSprite;

	public Image Icon;
}
