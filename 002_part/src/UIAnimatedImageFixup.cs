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
		UnityEngine.UI.RawImage component = base.GetComponent<UnityEngine.UI.RawImage>();
		component.material = (this.material1 = UnityEngine.Object.Instantiate<Material>(component.material));
		this.material2 = UnityEngine.Object.Instantiate<Material>(component.material);
	}

	private void LateUpdate()
	{
		this.animationState += Time.deltaTime * this.framesPerSecond / this.rgb.Length;
		this.animationState = this.animationState % 1f;
		int num = Mathf.Clamp((int)(this.animationState * this.rgb.Length), 0, this.rgb.Length - 1);
		UnityEngine.UI.RawImage component = base.GetComponent<UnityEngine.UI.RawImage>();
		component.texture = this.rgb[num];
		this.material1.SetTexture("_AlphaTex", this.alpha[num]);
		this.material2.SetTexture("_AlphaTex", this.alpha[num]);
		if (component.material == this.material1)
		{
			component.material = this.material2;
		}
		else
		{
			component.material = this.material1;
		}
	}

	[ContextMenu("Sort Frames by Name")]
	private void DoSortFrames()
	{
		Array.Sort<Texture>(this.rgb, (Texture a, Texture b) => a.name.CompareTo(b.name));
		Array.Sort<Texture>(this.alpha, (Texture a, Texture b) => a.name.CompareTo(b.name));
	}
}
