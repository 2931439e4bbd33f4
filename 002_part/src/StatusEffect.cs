using UnityEngine;

/// <summary>
/// parent for all status effects
/// </summary>
public class StatusEffect : MonoBehaviour {
    public int NumberOfTurnsForEffect;
    private int startTurnsValue;
    public EnemyStatusEffects.StatusType StatusType;
    SpriteRenderer effectIcon;


    void Start()
    {
        // Captured in Start, so ResetTurnCounter restores the inspector value, not one set later
        // from code.
        startTurnsValue = NumberOfTurnsForEffect;
        effectIcon = GetComponent<SpriteRenderer>();
        if (effectIcon) {
            // The icon starts hidden; ShowEffectAdded and RemoveEffect assume the SpriteRenderer
            // exists and would fail without one.
            effectIcon.color = new Color(1, 1, 1, 0);
        }
    }
    public virtual void ShowEffectAdded()
    {
        effectIcon.color = new Color(1, 1, 1, 1);
    }

    public virtual void RemoveEffect()
    {
        effectIcon.color = new Color(1, 1, 1, 0);
    }
    /// <summary>
    /// sub effects determine how the effect hinders the affected
    /// example 1: fear: you can no longer attack your foe, "do nothing" is the endgame for you
    /// example 2: weakness: you are weaker, you can't do as much damage as previously
    /// </summary>
    public virtual float ApplyEffect()
    {
        NumberOfTurnsForEffect--;
        return 1f;
    }

    /// <summary>
    /// some things can move around the board, but status effects remain the same (bleeding) or remain then change variables (blindness)
    /// we want to be able to reset a status effect back to its inital value.
    /// </summary>
    public void ResetTurnCounter()
    {
        NumberOfTurnsForEffect = startTurnsValue;
    }
    
}
