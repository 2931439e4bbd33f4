using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A spy gadget: its upgrade level and stat bonuses, its abilities and its move range.
/// CurrentLevel -1 means not owned, 5 is the highest level. Abilities 0 and 1 are unlocked from
/// level 0, ability 2 from level 2 and the special ability at level 5. The level and bonuses are
/// saved to PlayerPrefs under the gadget's name and loaded back when the gadget wakes.
/// </summary>
public class Gadget : MonoBehaviour
{
    public const int MaxLevel = 5;
    public const int ThirdAbilityLevel = 2;

    public CharacterStateController.CharacterStats StatUpgradeValues;

    public Ability[] Abilities;
    public Ability SpecialAbilityPrefab;

    public Sprite GadgetIcon;

    public int maxAllowedMoves = 2;

    [System.NonSerialized]
    public Ability ActivatedAbility;

    [System.NonSerialized]
    public List<Ability> ActiveAbilities = new List<Ability>();

    void Awake()
    {
        LoadStats();
    }

    string PrefKey(string stat)
    {
        return "Gadget_" + name + "_" + stat;
    }

    void LoadStats()
    {
        if (!PlayerPrefs.HasKey(PrefKey("CurrentLevel")))
            return;

        StatUpgradeValues.CurrentLevel = PlayerPrefs.GetInt(PrefKey("CurrentLevel"));
        StatUpgradeValues.MaxHealth = PlayerPrefs.GetInt(PrefKey("MaxHealth"));
        StatUpgradeValues.MaxTechPoints = PlayerPrefs.GetInt(PrefKey("MaxTechPoints"));
        StatUpgradeValues.Defense = PlayerPrefs.GetInt(PrefKey("Defense"));
        StatUpgradeValues.AttackDamage = PlayerPrefs.GetInt(PrefKey("AttackDamage"));
    }

    void SaveStats()
    {
        PlayerPrefs.SetInt(PrefKey("CurrentLevel"), StatUpgradeValues.CurrentLevel);
        PlayerPrefs.SetInt(PrefKey("MaxHealth"), StatUpgradeValues.MaxHealth);
        PlayerPrefs.SetInt(PrefKey("MaxTechPoints"), StatUpgradeValues.MaxTechPoints);
        PlayerPrefs.SetInt(PrefKey("Defense"), StatUpgradeValues.Defense);
        PlayerPrefs.SetInt(PrefKey("AttackDamage"), StatUpgradeValues.AttackDamage);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Adds the bonuses and levels, saves them, and returns the ability the new level unlocks
    /// (null when it unlocks none).
    /// </summary>
    public Ability IncreaseStats(int hp, int tp, int def, int att, int levels)
    {
        int previousLevel = StatUpgradeValues.CurrentLevel;

        StatUpgradeValues.MaxHealth += hp;
        StatUpgradeValues.MaxTechPoints += tp;
        StatUpgradeValues.Defense += def;
        StatUpgradeValues.AttackDamage += att;
        StatUpgradeValues.CurrentLevel = Mathf.Min(StatUpgradeValues.CurrentLevel + levels, MaxLevel);

        SaveStats();

        // The highest unlock passed on the way up is returned.
        int level = StatUpgradeValues.CurrentLevel;
        if (previousLevel < MaxLevel && level >= MaxLevel)
            return SpecialAbilityPrefab;
        if (previousLevel < ThirdAbilityLevel && level >= ThirdAbilityLevel && Abilities.Length > 2)
            return Abilities[2];
        if (previousLevel < 0 && level >= 0 && Abilities.Length > 0)
            return Abilities[0];
        return null;
    }

    static int UnlockLevel(int abilityIndex)
    {
        return abilityIndex < 2 ? 0 : ThirdAbilityLevel;
    }

    /// <summary>
    /// Creates the unlocked abilities for the mission and joins each to its card in the combat UI:
    /// the normal cards in order, then the special card.
    /// </summary>
    public void SetUpAbilities()
    {
        foreach (Ability a in ActiveAbilities)
        {
            if (a != null)
                Destroy(a.gameObject);
        }
        ActiveAbilities.Clear();
        ActivatedAbility = null;

        List<AbilityUI> cards = new List<AbilityUI>();
        AbilityUI specialCard = null;
        AbilityHint hint = FindObjectOfType<AbilityHint>();
        if (hint != null && hint.AbilityCards != null)
        {
            foreach (AbilityUI card in hint.AbilityCards)
            {
                if (card is SpecialAbilityUI)
                {
                    if (specialCard == null)
                        specialCard = card;
                }
                else if (card != null)
                {
                    cards.Add(card);
                }
            }
        }

        int level = StatUpgradeValues.CurrentLevel;
        for (int i = 0; i < Abilities.Length; i++)
        {
            AbilityUI card = i < cards.Count ? cards[i] : null;
            bool unlocked = Abilities[i] != null && level >= UnlockLevel(i);
            if (card)
            {
                card.gameObject.SetActive(unlocked);
            }
            if (unlocked)
            {
                AddAbility(Abilities[i], card);
            }
        }

        bool specialUnlocked = SpecialAbilityPrefab != null && level >= MaxLevel;
        if (specialCard && !specialUnlocked)
        {
            specialCard.gameObject.SetActive(false);
        }
        if (specialUnlocked)
        {
            AddAbility(SpecialAbilityPrefab, specialCard);
        }
    }

    void AddAbility(Ability prefab, AbilityUI card)
    {
        Ability ability = Instantiate(prefab);
        ability.CurrentGadget = this;
        ability.UIControls = card;
        ActiveAbilities.Add(ability);

        if (card)
        {
            card.CurrentAbility = ability;
            card.SetUpUI();
        }
    }
}
