/*
 * Each call spends one turn and returns 0 or 1 at random.
 */
using UnityEngine;

public class Confusion : StatusEffect {
    public override float ApplyEffect()
    {
        float confusionChance = Random.Range(.5f, .7f);
        // A threshold of .5 gives 0 with a 50% chance.
        if (Random.value > confusionChance)
        {
            NumberOfTurnsForEffect--;
            Debug.Log("Confusion");
            return 0;
        }
        NumberOfTurnsForEffect--;
        return 1f;
    }
}
