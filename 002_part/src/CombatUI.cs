using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades the combat UI (ability cards) in when the player enters combat and out when it ends.
/// Called every frame with the same value, so only a change of state starts a fade.
/// </summary>
public class CombatUI : MonoBehaviour
{
    public CanvasGroup Group;
    public float FadeTime = 0.3f;

    bool active;

    void Awake()
    {
        if (Group == null)
        {
            Group = GetComponent<CanvasGroup>();
        }
        if (Group)
        {
            Group.alpha = 0;
            Group.blocksRaycasts = false;
        }
    }

    public void ActivateUI(bool activate)
    {
        if (activate == active)
            return;

        active = activate;
        if (Group)
        {
            Group.DOKill();
            Group.DOFade(activate ? 1 : 0, FadeTime);
            Group.blocksRaycasts = activate;
        }
    }
}
