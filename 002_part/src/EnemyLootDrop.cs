/*
 * Spawns an enemy's loot at its position: LootValue coins worth 1 each, then sometimes one random
 * gem.
 */
using UnityEngine;

public class EnemyLootDrop : MonoBehaviour
{
    public Collectable CoinPrefab;

    public int LootValue = 10;

    public Gem[] Gems;

    public float GemDropChance = 0.8f;

    public HpTpPickUp[] hpTpPrefab;

    public bool boss;

    private const int MAXDROPS = 5;
    private const int MINDROPS = 2;

    public void DropLoot()
    {
        // Each coin plays the loot sound, so a LootValue of 10 plays it ten times.
        for (int i = 0; i < LootValue; i++)
        {
            Collectable coin = Object.Instantiate(CoinPrefab);
            coin.transform.position = base.transform.position + new Vector3(0f, 0.5f, 0f);
            coin.InIt(1);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.LOOT);
        }
        // The gem drops only when Random.value exceeds GemDropChance, which is about 20% of the
        // time at the default 0.8.
        if (Random.value > GemDropChance)
        {
            Gem gemPrefab = Gems[Random.Range(0, Gems.Length)];
            string key = string.Empty;
            switch (gemPrefab.Type)
            {
                case Gem.GemType.ATT:
                    key = "Gem_AttMAX";
                    break;
                case Gem.GemType.DEF:
                    key = "Gem_DefMAX";
                    break;
                case Gem.GemType.TP:
                    key = "Gem_TpMAX";
                    break;
                case Gem.GemType.HP:
                    key = "Gem_HpMAX";
                    break;
            }
            // A gem whose type's PlayerPrefs key holds 1 is not spawned, so that roll yields no
            // drop.
            if (PlayerPrefs.GetInt(key, 0) != 1)
            {
                Collectable gem = Object.Instantiate(gemPrefab).GetComponent<Collectable>();
                gem.transform.position = base.transform.position + new Vector3(0f, 0.5f, 0f);
                gem.InIt(1);
            }
        }
    }
}
