/*
 * Each call spends one turn, alternating between returning 0 and 1.
 */
using UnityEngine;

public class Slow : StatusEffect {
    public override float ApplyEffect()
    {
        // A counter of 4 yields 0, 1, 0, 1.
        if (NumberOfTurnsForEffect % 2 == 0)
        {
            NumberOfTurnsForEffect--;
            return 0;
        }
        NumberOfTurnsForEffect--;
        return 1f;
    }
}
