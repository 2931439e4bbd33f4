/*
 * A golden collectible that appears once per listed mission and chapter. Start removes it in boss
 * objectives, loads per-chapter collected flags stored as JSON under GoldItemName + "Spawns", and
 * destroys it unless the current mission is listed and unflagged or ForceSpawn is set. Looting
 * bumps a count and celebrates, then sets and saves the flag.
 */
using System.Collections;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;

public class GoldenItemPickUp : LootableObject
{
    public string GoldItemType;
    public string GoldItemName;
    public TranslationManager.TranslationType GoldItemTranslationType;
    public AudioControl.SoundType Soundtype;
    public int[] SpawnMissionNumbers;
    public bool ForceSpawn;
    protected JSONObject jsonObject;

    private bool collected = false;
    public override void Start()
    {
        // Without an objective controller none of Start runs, base.Start included, and the item
        // stays.
        if (ObjectiveController.Singleton)
        {
            if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
            {
                Destroy(gameObject);
            }
            else
            {
                base.Start();
                LoadJson();
                // ForceSpawn keeps the item even when its mission isn't listed or its flag is
                // already set.
                if (!CheckInGameSpawn() && !ForceSpawn)
                {
                    Destroy(gameObject);
                }
            }
        }
    }
    private void LoadJson()
    {
        // Saved state wins. Defaults are built only when nothing is stored, and they are not
        // written back until CollectItem saves.
        if (PlayerPrefs.HasKey(GoldItemName + "Spawns"))
        {
            jsonObject = JSONObject.Parse(PlayerPrefs.GetString(GoldItemName + "Spawns"));
        }
        else
        {
            jsonObject = new JSONObject();
            // This builds one false flag per chapter and mission: SpawnMissionNumbers {3, 7} gives
            // School3, School7, Rainbow3, Rainbow7, Chanax3 and Chanax7.
            for(int j = 0; j < 3 ; j++)
            {
                for (int i = 0; i < SpawnMissionNumbers.Length; i++)
                {
                    switch (j)
                    {
                        case 0: jsonObject.Add("School" + SpawnMissionNumbers[i].ToString(), false); break;
                        case 1: jsonObject.Add("Rainbow" + SpawnMissionNumbers[i].ToString(), false); break;
                        case 2: jsonObject.Add("Chanax" + SpawnMissionNumbers[i].ToString(), false); break;
                    }
                    
                }
            }
            
        }
    }
    protected override IEnumerator LootAnimation()
    {
        // The counter under GoldItemType starts at 0 when absent, so the first pickup stores 1.
        int value = 0;
        if (PlayerPrefs.HasKey(GoldItemType))
        {
            value = PlayerPrefs.GetInt(GoldItemType);
        }
        value++;
        PlayerPrefs.SetInt(GoldItemType, value);

        PlayerStateController.Player.DamageText.text = TranslationManager.Singleton.GetTranslatedString(GoldItemTranslationType, PlayerStateController.Player.DamageText);
        PlayerStateController.Player.AnimateDamageText(true);
        PlayerStateController.Player.PlayerSoundCont.PlayCelebration();

        LootCollected.Singleton.IncrementLootValue(1, LootCollected.LootType.BLUEPRINT);

        CollectItem();
        Destroy(gameObject);
        yield return null;
    }

    public virtual void CollectItem()
    {
        // Only listed missions are recorded. A ChapterIndex outside 0 to 2 adds no flag, but the
        // JSON is still saved.
        if (SpawnMissionNumbers.Contains(ObjectiveController.Singleton.CurrentMissionLevel))
        {
            if (jsonObject == null)
            {
                LoadJson();
            }
            switch (ObjectiveController.Singleton.ChapterIndex)
            {
                case 0: jsonObject.Add("School" + ObjectiveController.Singleton.CurrentMissionLevel.ToString(), true); break;
                case 1: jsonObject.Add("Rainbow" + ObjectiveController.Singleton.CurrentMissionLevel.ToString(), true); break;
                case 2: jsonObject.Add("Chanax" + ObjectiveController.Singleton.CurrentMissionLevel.ToString(), true); break;
            }
            PlayerPrefs.SetString(GoldItemName + "Spawns", jsonObject.ToString());
        }
        
    }
    public virtual bool CheckInGameSpawn()
    {
        bool ShouldSpawn = false;
        // ShouldSpawn stays false for unlisted missions and for chapter indexes outside 0 to 2, so
        // those items are destroyed unless ForceSpawn is set.
        if (SpawnMissionNumbers.Contains(ObjectiveController.Singleton.CurrentMissionLevel))
        {
           
            if (jsonObject == null)
            {
                LoadJson();
            }

            switch (ObjectiveController.Singleton.ChapterIndex)
            {
                // A true flag means the item was already collected, so it is negated to stop it
                // spawning again.
                case 0: ShouldSpawn = !jsonObject.GetBoolean("School" + ObjectiveController.Singleton.CurrentMissionLevel.ToString()); break;
                case 1: ShouldSpawn = !jsonObject.GetBoolean("Rainbow" + ObjectiveController.Singleton.CurrentMissionLevel.ToString()); break;
                case 2: ShouldSpawn = !jsonObject.GetBoolean("Chanax" + ObjectiveController.Singleton.CurrentMissionLevel.ToString()); break;
            }   
        }
        return ShouldSpawn;
    }
}
