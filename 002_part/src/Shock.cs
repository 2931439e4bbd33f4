/*
 * Every call spends one turn and always returns 0.
 */
using UnityEngine;

public class Shock : StatusEffect {

    public override float ApplyEffect()
    {
        NumberOfTurnsForEffect--;
        return 0;
    }
}
