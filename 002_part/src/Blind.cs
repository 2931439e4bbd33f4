/*
 * Each call spends one turn and returns 0 or 1 at random.
 */
using UnityEngine;

public class Blind : StatusEffect {

    public override float ApplyEffect()
    {
        float blindnessChance = Random.Range(.4f, .7f);
        // A threshold of .6 gives 0 with a 40% chance.
        if (Random.value > blindnessChance)
        {
            NumberOfTurnsForEffect--;
            Debug.Log("blind");
            return 0;
        }
        NumberOfTurnsForEffect--;
        return 1f;
    }
}
