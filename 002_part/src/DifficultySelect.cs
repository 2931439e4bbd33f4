/*
 * Pressing this element, if NextScreen is set, shows that screen, hides this element's parent and
 * plays a click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DifficultySelect : MonoBehaviour, IEventSystemHandler, IPointerDownHandler
{
	public GameObject NextScreen;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (NextScreen)
		{
			NextScreen.SetActive(true);
			base.transform.parent.gameObject.SetActive(false);
			UiSounds.Singleton.PlayButtonClick();
		}
	}
}
