using UnityEngine;

public class Miss : StatusEffect
{
    /// <summary>
    /// Empty overrides skip the icon, so this effect works without a SpriteRenderer.
    /// </summary>
    public override void ShowEffectAdded() { }
    public override void RemoveEffect() { }
    /// <summary>
    /// we don't want to hit the player
    /// </summary>
    public override float ApplyEffect()
    {
        Debug.Log("Miss");
        NumberOfTurnsForEffect--;
        return 0;
    }
}
