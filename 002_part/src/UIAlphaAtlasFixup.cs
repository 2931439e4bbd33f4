/*
 * Gives UI Images whose sprites use a separate alpha-split texture a copy of material, with that
 * texture set as _AlphaTex. Copies are cached per alpha texture, so all images that share one
 * alpha texture share one material. Awake processes every Image under this object, inactive ones
 * included, while UpdateRecursively and SetSprite cover images added or changed later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAlphaAtlasFixup : MonoBehaviour 
{
    public Material material; 

    Dictionary<Texture, Material> materialsCache = new Dictionary<Texture, Material>();
    
    private void Awake()
    {
        // Initial update
        UpdateAllRecursively();
    }

    private void OnDestroy()
    {
        // Cleanup
        materialsCache.Clear();
    }
    
    public void UpdateImage(Image image)
    {
		if (image != null) {
						if (image.sprite != null) {
								// Images whose sprite has no alpha-split texture keep whatever
								// material they already had.
								if (image.sprite.associatedAlphaSplitTexture != null) {
										if (materialsCache.ContainsKey (image.sprite.associatedAlphaSplitTexture)) {
												image.material = materialsCache [image.sprite.associatedAlphaSplitTexture];
										} else {
												// Makes one fresh copy per alpha texture; material
												// must be assigned before any such image is
												// processed.
												image.material = Material.Instantiate (material);
												image.material.SetTexture ("_AlphaTex", image.sprite.associatedAlphaSplitTexture);
							materialsCache [image.sprite.associatedAlphaSplitTexture] = image.material;
										}
								}
						}
				}
    }
    
    public void UpdateAllRecursively()
    {
        var allImages = GetComponentsInChildren<Image>(true);
        foreach (Image image in allImages)
        {
            UpdateImage(image);
        }
    }

    public void UpdateRecursively(GameObject root)
    {
        var allImages = root.GetComponentsInChildren<Image>(true);
        foreach (Image image in allImages)
        {
            UpdateImage(image);
        }
    }
    
    public void SetSprite(Image i, Sprite s)
    {
        i.sprite = s;
        UpdateImage(i);
    }

	public void EmptyCache()
	{
			// Images already updated keep their materials, and only later updates create new
			// copies.
			materialsCache.Clear ();
	}
}
