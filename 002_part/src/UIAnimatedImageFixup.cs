/*
 * Plays a flipbook on a RawImage: each LateUpdate it sets the colour frame from rgb and puts the
 * matching frame from alpha into _AlphaTex.
 */
using System;
using UnityEngine;

public class UIAnimatedImageFixup : MonoBehaviour 
{
	public Texture[] rgb;
	public Texture[] alpha;
	public float framesPerSecond = 30.0f;
	private float animationState;
	private Material material1;
	private Material material2;

	private void Start()
	{
		UnityEngine.UI.RawImage image = base.GetComponent<UnityEngine.UI.RawImage>();
		image.material = (this.material1 = UnityEngine.Object.Instantiate<Material>(image.material));
		this.material2 = UnityEngine.Object.Instantiate<Material>(image.material);
	}

	private void LateUpdate()
	{
		// animationState is the position in the loop, from 0 to 1. At 30 fps with 60 frames it
		// advances 0.5 per second, and a state of 0.5 picks frame 30. rgb must be non-empty, and
		// alpha must be at least as long as rgb.
		this.animationState += Time.deltaTime * this.framesPerSecond / this.rgb.Length;
		this.animationState = this.animationState % 1f;
		int frame = Mathf.Clamp((int)(this.animationState * this.rgb.Length), 0, this.rgb.Length - 1);
		UnityEngine.UI.RawImage image = base.GetComponent<UnityEngine.UI.RawImage>();
		image.texture = this.rgb[frame];
		this.material1.SetTexture("_AlphaTex", this.alpha[frame]);
		this.material2.SetTexture("_AlphaTex", this.alpha[frame]);
		// The two material copies are swapped every frame, so the image's material reference
		// always changes; both copies carry the same alpha frame.
		if (image.material == this.material1)
		{
			image.material = this.material2;
		}
		else
		{
			image.material = this.material1;
		}
	}

	[ContextMenu("Sort Frames by Name")]
	private void DoSortFrames()
	{
		// Each array is sorted on its own by name, so index pairing holds only if the two sets of
		// names sort the same way.
		Array.Sort<Texture>(this.rgb, (Texture a, Texture b) => a.name.CompareTo(b.name));
		Array.Sort<Texture>(this.alpha, (Texture a, Texture b) => a.name.CompareTo(b.name));
	}
}
