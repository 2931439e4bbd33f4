/*
 * Holds the status effects on one enemy and turns them each turn into plain flags (Attack,
 * AttackSelf, Miss, ShockDamage, Weakness) for other code to read. Start swaps each prefab in
 * AllPossibleEffect for an instance shown as a half-size card under this object. AddNewEffect
 * activates or refreshes those instances, and ApplyStatusEffects evaluates and retires them.
 * AllCurrentEffectNames builds the translated list of visible effects.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class EnemyStatusEffects : MonoBehaviour
{
    public enum StatusType
    {
        BLIND,
        CONFUSION,
        FEAR,
        SLOW,
        WEAKNESS,
        SHOCK,
        MISS
    }

    public StatusEffect[] AllPossibleEffect;

    private List<StatusEffect> currentEffects = new List<StatusEffect>();

    public bool Attack = true;

    public bool AttackSelf;

    public bool Miss;

    public bool ShockDamage;

    public float Weakness = 1f;

    public Vector2 CardPosition;

    /// <summary>
    /// Indexed by the StatusType value, so its order must match the enum's seven members.
    /// </summary>
    private TranslationManager.TranslationType[] statusTypeNames = new TranslationManager.TranslationType[7]
    {
        TranslationManager.TranslationType.BLIND,
        TranslationManager.TranslationType.CONFUSION_CLOUD,
        TranslationManager.TranslationType.FEAR,
        TranslationManager.TranslationType.SLOW,
        TranslationManager.TranslationType.BUCKLE_BLAST,
        TranslationManager.TranslationType.SHOCK,
        TranslationManager.TranslationType.MISS
    };

    // Start is called before the first frame update
    private void Start()
    {
        for (int i = 0; i < AllPossibleEffect.Length; i++)
        {
            // Replaces each prefab reference with its instance, so later lookups in
            // AllPossibleEffect return this enemy's own copy.
            AllPossibleEffect[i] = Object.Instantiate(AllPossibleEffect[i]);
            AllPossibleEffect[i].transform.SetParent(base.transform);
            AllPossibleEffect[i].transform.localPosition = CardPosition;
            AllPossibleEffect[i].transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
    }

    public void ApplyStatusEffects()
    {
        // Every flag is reset first, so an effect that has expired or been removed stops affecting
        // the next turn.
        Attack = true;
        AttackSelf = false;
        Miss = false;
        Weakness = 1f;
        ShockDamage = false;
        List<StatusEffect> expiredEffects = new List<StatusEffect>();
        foreach (StatusEffect currentEffect in currentEffects)
        {
            // Effects at zero turns are removed after the loop, because changing currentEffects
            // during the foreach would throw.
            if (currentEffect.NumberOfTurnsForEffect == 0)
            {
                expiredEffects.Add(currentEffect);
                currentEffect.RemoveEffect();
                continue;
            }
            switch (currentEffect.StatusType)
            {
                case StatusType.FEAR:
                case StatusType.BLIND:
                case StatusType.SLOW:
                    // Once one of these effects returns anything but 1, Attack becomes false and
                    // later ones in the list are no longer applied. Miss mirrors Attack, and a
                    // later MISS effect can overwrite it.
                    if (Attack)
                    {
                        Attack = currentEffect.ApplyEffect() == 1f;
                    }
                    Miss = !Attack;
                    break;
                case StatusType.CONFUSION:
                    AttackSelf = currentEffect.ApplyEffect() == 1f;
                    break;
                case StatusType.WEAKNESS:
                    Weakness = currentEffect.ApplyEffect();
                    break;
                case StatusType.SHOCK:
                    ShockDamage = currentEffect.ApplyEffect() == 1f;
                    break;
                case StatusType.MISS:
                    Miss = currentEffect.ApplyEffect() != 1f;
                    break;
            }
        }
        foreach (StatusEffect expiredEffect in expiredEffects)
        {
            currentEffects.Remove(expiredEffect);
        }
    }

    public void AddNewEffect(StatusType statusType)
    {
        // An already active effect only has its turn counter reset; ShowEffectAdded runs only for
        // a newly added one.
        StatusEffect activeEffect = currentEffects.Find((StatusEffect item) => item.StatusType == statusType);
        if (activeEffect)
        {
            activeEffect.ResetTurnCounter();
            return;
        }
        // First throws if no prepared effect has this type.
        StatusEffect newEffect = AllPossibleEffect.First((StatusEffect item) => item.StatusType == statusType);
        newEffect.ResetTurnCounter();
        newEffect.ShowEffectAdded();
        currentEffects.Add(newEffect);
    }

    public string AllCurrentEffectNames()
    {
        string names = string.Empty;
        for (int i = 0; i < currentEffects.Count; i++)
        {
            // Miss and Shock effects are left out. For three shown effects A, B and C the result
            // is "A, B, C " with a trailing space.
            if (!(currentEffects[i] is global::Miss) && !(currentEffects[i] is Shock))
            {
                names += TranslationManager.Singleton.GetTranslatedString(statusTypeNames[(int)currentEffects[i].StatusType]);
                if (currentEffects.Count > 1 && i != currentEffects.Count - 1)
                {
                    names += ",";
                }
                names += " ";
            }
        }
        return names;
    }
}
