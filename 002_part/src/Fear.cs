using UnityEngine;

public class Fear : StatusEffect
{
    /// <summary>
    /// we don't want to hit the player
    /// </summary>
    public override float ApplyEffect() {
        // Always returns 0 while the effect lasts.
        NumberOfTurnsForEffect--;
        return 0;
    }
}
