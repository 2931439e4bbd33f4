/*
 * On Awake, puts this object's Renderer on the named sorting layer and order, so the object must
 * carry a Renderer.
 */
using UnityEngine;

public class SetRendererSortOrder : MonoBehaviour {
	public int sortingOrder = 0;
	public string sortingName = "Default";
	
	void Awake () {
		GetComponent<Renderer>().sortingLayerName = sortingName;
		GetComponent<Renderer>().sortingOrder = sortingOrder;
	}
}
