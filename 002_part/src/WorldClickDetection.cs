/*
 * Turns a pointer press and release on this object that land close together into a click flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WorldClickDetection : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

	/// <summary>
	/// Static, so all instances share it; this class sets it true but never clears it.
	/// </summary>
	public static bool PointerUp = false;
	public bool PointerDown;
	private Vector2 pos;

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		if (PointerDown)
		{
			// The release must land within 5% of screen width of the press, so under 54 px on a
			// 1080 px wide screen.
			if (Vector2.Distance (this.pos, eventData.position) < 0.05f * Screen.width)
			{
				PointerUp = true;
			}
		}
		PointerDown = false;
	}
	
	public virtual void OnPointerDown(PointerEventData eventData)
	{
		PointerDown = true;
		pos = eventData.position;
	}

}
