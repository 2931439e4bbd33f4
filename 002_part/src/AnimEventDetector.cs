/*
 * Relays the OnHit and OnDefend animation events to callbacks that each fire once, then clear
 * themselves until assigned again.
 */
using UnityEngine;

public class AnimEventDetector : MonoBehaviour
{
	public delegate void Callback();
	public Callback hitCallback;
	public Callback defendCallback;

	public void OnHit()
	{
		if (hitCallback != null)
		{
			hitCallback();
			hitCallback = null;
		}
	}

	public void OnDefend()
	{
		if (defendCallback != null)
		{
			defendCallback();
			defendCallback = null;
		}
	}
}
