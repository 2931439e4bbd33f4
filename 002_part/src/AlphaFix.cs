using UnityEngine;

public class AlphaFix : MonoBehaviour
{
	public Material builtInMaterial;
	public Material replacementMaterial;

	public bool doReplace;

	void Awake()
	{
		doReplace = true;
	}

	void OnLevelWasLoaded(int level)
	{
		// Reset on each level load so the next Update swaps renderers in the new scene.
		doReplace = true;
	}

	void Update()
	{
		// After the first Update after level load, do replacement
		if (doReplace)
		{
			doReplace = false;
			ReplaceMaterials();
		}
	}

	void ReplaceMaterials()
	{
		// Find every SpriteRenderer instance
		SpriteRenderer[] all = Resources.FindObjectsOfTypeAll<SpriteRenderer>();
		foreach (SpriteRenderer r in all)
		{
			// Inactive renderers are found too.
			if (r != null && r.sharedMaterial == builtInMaterial)
			{
				r.sharedMaterial = replacementMaterial;
			}
		}
	}
}
