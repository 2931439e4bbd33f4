/*
 * Each call spends one turn and returns a random value between .3 and .6.
 */
using UnityEngine;

public class Weakness : StatusEffect
{
    public override float ApplyEffect()
    {
        NumberOfTurnsForEffect--;
        return Random.Range(.3f, .6f);
    }
}
