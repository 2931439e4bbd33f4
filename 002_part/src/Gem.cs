using UnityEngine;

/// <summary>
/// A dropped gem; LootCollected banks it under "Gem_Att", "Gem_Def", "Gem_Tp" or "Gem_Hp".
/// </summary>
public class Gem : Collectable
{
    public enum GemType
    {
        ATT,
        DEF,
        TP,
        HP
    }

    public GemType Type;

    protected override LootCollected.LootType GetLootType()
    {
        switch (Type)
        {
            case GemType.ATT:
                return LootCollected.LootType.GEM_ATT;
            case GemType.DEF:
                return LootCollected.LootType.GEM_DEF;
            case GemType.TP:
                return LootCollected.LootType.GEM_TP;
            default:
                return LootCollected.LootType.GEM_HP;
        }
    }
}
