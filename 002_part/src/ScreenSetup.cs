using UnityEngine;

/// <summary>
/// Base of the HQ's full-screen menus. Each opening starts with MainGroup hidden and the alpha
/// atlas materials fixed up; the subclass's open animation shows MainGroup when it is done.
/// </summary>
public class ScreenSetup : MonoBehaviour
{
    public CanvasGroup MainGroup;

    protected virtual void OnEnable()
    {
        if (MainGroup)
            MainGroup.alpha = 0;

        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        if (fixup)
            fixup.UpdateRecursively(gameObject);
    }
}
