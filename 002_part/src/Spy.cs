using UnityEngine;
using UnityEngine.UI;
using System;
using Boomlagoon.JSON;
using Area730.Notifications;

/// <summary>
/// Per-spy progress is persisted in PlayerPrefs under keys prefixed with SpyName ("State", "Stats",
/// "SlotIndex", "Mission"), so each SpyName value must be unique across spies.
/// </summary>
public class Spy : MonoBehaviour {

    public const int MAXLEVEL = 10;
    public SpyType TypeOfSpy;//Enum to know who the spy is
    public SpyAgencyMissionSelect MissionSelect;//pointer to mission select screen
    public SpyMissionCompleteScreen SpyMissionComplete;//pointer to missioncomplete screen
    public SpySelect SpySelectScreen;//pointer to spyselect screen
    public CharacterStateController.CharacterStats SpyStats;//stats
    public float BaseOddsIncrease;//base info when spy is locked
    public TranslationManager.TranslationType SpyName;//Name
    public TranslationManager.TranslationType SpyDescription;//Their Description
    public Sprite SpyImage;//Sprite that represents them

    [NonSerialized]
    public float[] OddsMultiplier = new float[] { 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0.05f, 0.1f, 0.15f, 0.2f };
    [NonSerialized]
    public int[] XpTillNextUpgrade = new int[] { 100, 300, 500, 750, 1000, 1500, 2000, 2500, 3000 };
    public EquippedState CurrentEquippedState = EquippedState.LOCKED;//state the spy is in. Spies can be Locked, EQUIPPED, and not equiepped
    public SpyMission CurrentMission;//mission the spy is currently on
    public int CurrentXp;//amount of xp they have
    public int CurrentHealth;//Amount of health they have
    public DateTime TimeStartMission;//System time when they left to a spy mission
    public bool SpawnInMission;//use for cheat for quick spy testing
    public bool Spawned;//have they been spawned in already. only to stop one spawn into scene
    public int SlotIndex;//index of the player controlled agency character will parent to when placed into scene
    public bool InQueue;//Are they in queue. Only used for spyselect cheat test to get more than 3 spies out at a time

    private int currentMissionIndex;//ex the 0th mission is currently what is going on.

    private void Awake() {
        if (SlotIndex == 0) // this is in case NPC being quickly added into scene
            SetSlotIndex(SlotIndex);
    }

    private void OnEnable()
    {
        // Loading order matters: LoadMissionDetails reads SpyName-based keys and needs
        // MissionSelect assigned to resolve the saved index.
        LoadState();
        LoadStats();
        LoadSlotIndex();
        LoadMissionDetails();
    }
    public void LoadState()
    {
        if (PlayerPrefs.HasKey(SpyName + "State"))
        {
            CurrentEquippedState = (Spy.EquippedState)PlayerPrefs.GetInt(SpyName + "State");
        }
    }

    public void LoadStats()
    {
        if (PlayerPrefs.HasKey(SpyName + "Stats"))
        {
            JSONObject savedStats = JSONObject.Parse(PlayerPrefs.GetString(SpyName + "Stats"));
            SpyStats.CurrentLevel = (int)savedStats.GetNumber("Level");
            CurrentXp = (int)savedStats.GetNumber("Xp");
        }
    }

    public void LoadSlotIndex()
    {
        // -1 means no slot has ever been saved for this spy.
        SlotIndex = PlayerPrefs.GetInt(SpyName + "SlotIndex", -1);
    }

    public void IncreaseXp(int value)
    {
        // At MAXLEVEL XP is ignored entirely and nothing is saved or refreshed.
        if (SpyStats.CurrentLevel != MAXLEVEL)//chech if at max level
        {
            CurrentXp += value;
            if (SpyStats.CurrentLevel - 1 <= XpTillNextUpgrade.Length) {
                // Loops so one large award can cross several levels, e.g. level 1 with 0 XP
                // gaining 450 spends 100 and 300, ending at level 3 with 50 XP.
                while (CurrentXp >= XpTillNextUpgrade[SpyStats.CurrentLevel - 1]) {
                    CurrentXp -= XpTillNextUpgrade[SpyStats.CurrentLevel - 1];
                    //you leveled up
                    SpyStats.CurrentLevel++;
                    // Clamping and breaking here keeps the index below the array length on the
                    // next check, since level 10 would read index 9.
                    if (SpyStats.CurrentLevel >= MAXLEVEL) {
                        SpyStats.CurrentLevel = MAXLEVEL;
                        break;
                    }
                }
                if (CurrentXp < 0)
                    CurrentXp = 0;
            }
            // Saves after every award, even when no level was gained.
            SaveStats();
            SpySelectScreen.UpdateSpyLevel(this);//update textscreen
        }
    }

    public void SaveStats() {
        JSONObject savedStats = new JSONObject();
        savedStats.Add("Level", SpyStats.CurrentLevel);
        savedStats.Add("Xp", CurrentXp);
        PlayerPrefs.SetString(SpyName + "Stats", savedStats.ToString());
    }

    public void SetState(Spy.EquippedState state) {
        if (CurrentEquippedState == EquippedState.LOCKED && state == EquippedState.NOT_EQUIPPED) {
            // The unlock counter rises only on the LOCKED to NOT_EQUIPPED transition, so equipping
            // or unequipping never counts twice.
            int count = PlayerPrefs.GetInt("SpysUnlockedCount") + 1;
            // MAXLEVEL doubles as the spy count here; it equals the ten SpyType values.
            if (count == MAXLEVEL) // IF ALL SPIES ARE UNLOCKED SET TROPHY
                TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.SPY_AGENCY_CORP);
            PlayerPrefs.SetInt("SpysUnlockedCount", count);
        }
        CurrentEquippedState = state;
        PlayerPrefs.SetInt(SpyName + "State", (int)CurrentEquippedState);
    }

    public void SetSlotIndex(int index)  //Change what slot spy is they will spawn into (4 - 6) are what are in scene
    {
        SlotIndex = index;
        PlayerPrefs.SetInt(SpyName + "SlotIndex", index);
    }

    public void LoadMissionDetails()
    {
        if (PlayerPrefs.HasKey(SpyName + "Mission") && MissionSelect)//play player gets spy to go on a mission
        {
            JSONObject savedMission = JSONObject.Parse(PlayerPrefs.GetString(SpyName + "Mission"));
            currentMissionIndex = (int)savedMission.GetNumber("currentMissionIndex");
            // Stored as a FILETIME number through JSON, so the start time round-trips only as
            // precisely as that number parses back.
            TimeStartMission = DateTime.FromFileTimeUtc((long)savedMission.GetNumber("TimeStartMission"));
            // Restores the mission by its index in MissionSelect.PotentialMissions, so reordering
            // that array changes which mission a saved spy is on.
            CurrentMission = MissionSelect.PotentialMissions[currentMissionIndex];
        }
    }

    public void StartMission(SpyMission newMission)
    {
        CurrentMission = newMission;
        CurrentMission.SaveMissionDetails();//saves what number mission in the array it is
        currentMissionIndex = CurrentMission.MissionIndex;
        TimeStartMission = DateTime.UtcNow;
        //DEFINE Notifications
        NotificationBuilder builder = new NotificationBuilder((int)TypeOfSpy, TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SPY_RETURNED), TranslationManager.Singleton.GetTranslatedString(SpyName));
        // The delay is in milliseconds, e.g. a 3600-second mission schedules 3,600,000.
        builder.setDelay((long)(1000 * CurrentMission.SecondsToComplete));
        builder.setRepeating(false);
        builder.setAlertOnlyOnce(true);
        builder.setSmallIcon("gumball_notification");
        builder.setAutoCancel(true);
        AndroidNotifications.scheduleNotification(builder.build());
        SaveSpy();
    }

    public void SaveSpy()
    {
        JSONObject savedMission = new JSONObject();
        savedMission.Add("currentMissionIndex", currentMissionIndex);
        savedMission.Add("TimeStartMission", TimeStartMission.ToFileTimeUtc());
        PlayerPrefs.SetString(SpyName + "Mission", savedMission.ToString());
    }

    public string TimeToCompletion()
    {
        // Returns empty when there is no mission or the spy is queued, so no completion check
        // runs.
        if (!CurrentMission || InQueue)
            return string.Empty;
        string ret = string.Empty;
        //Get time that missison is completed
        long diff = DateTime.UtcNow.Ticks - TimeStartMission.Ticks;
        TimeSpan diffTime = new TimeSpan(diff);
        double totalSeconds = CurrentMission.SecondsToComplete - diffTime.TotalSeconds;
        if (totalSeconds <= 0) // past the time so show mission complete
        {
            // Reading the timer also completes the mission once time is up, so calling this every
            // frame drives completion.
            MissionComplete();
            return string.Empty;
        }
        // Only hours, minutes and seconds are shown; a remaining time of a day or more loses the
        // days part, e.g. 90000 seconds shows 01:00:00.
        TimeSpan remaining = new TimeSpan(0, 0, (int)totalSeconds);
        ret = remaining.Hours.ToString("00") + ":" + remaining.Minutes.ToString("00") + ":" + remaining.Seconds.ToString("00");
        return ret;
    }

    /// <summary>
    /// is the mission complete
    /// </summary>
    public bool MissionComplete()
    {
        //Get time that missison is completed
        long diff = DateTime.UtcNow.Ticks - TimeStartMission.Ticks;
        TimeSpan diffTime = new TimeSpan(diff);
        if (diffTime.TotalSeconds >= CurrentMission.SecondsToComplete)
        {
            AndroidNotifications.cancelNotification((int)this.TypeOfSpy);
            AndroidNotifications.clear((int)this.TypeOfSpy);
            // Removing the saved mission key stops LoadMissionDetails from restoring it on the
            // next enable.
            PlayerPrefs.DeleteKey(SpyName + "Mission");
            SpyMissionComplete.EnableScreen(this);
            return true;
        }
        return false;
    }

    public void SetUpSpyCard(SpyCard card, bool showUnlock = false)
    {
        card.Name.text = TranslationManager.Singleton.GetTranslatedString(SpyName, card.Name);
        card.Portrait.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(card.Portrait, SpyImage);
        card.Description.text = TranslationManager.Singleton.GetTranslatedString(SpyDescription, card.Description);
        card.Level.text = SpyStats.CurrentLevel.ToString();
        if (SpyStats.CurrentLevel - 1 < XpTillNextUpgrade.Length)
            card.XP.text = "XP " + CurrentXp.ToString() + "/" + XpTillNextUpgrade[SpyStats.CurrentLevel - 1].ToString(); // we substract 1 because the current player level is 1 than the number of elements 
        else
            card.XP.text = "XP MAX";
        // With ten entries this shows MAX only from level 10; below that it shows the bonus the
        // next level adds.
        if (SpyStats.CurrentLevel > OddsMultiplier.Length - 1)
        {
            card.NextLevelIncrease.text = "MAX";
        }
        else
        {
            card.NextLevelIncrease.text = "+" + OddsMultiplier[SpyStats.CurrentLevel - 1].ToString("P0");
        }

        float total = BaseOddsIncrease;
        for (int i = 0; i < SpyStats.CurrentLevel - 1; ++i)
        {
            total += OddsMultiplier[i];
        }
        card.CurrentSuccessRate.text = "+" + total.ToString("0%");
        if (!showUnlock)
            card.UnlockedInformation.SetActive(false);
        else
            card.UnlockedInformation.SetActive(true);
    }

    public enum EquippedState
    {
        EQUIPPED,
        NOT_EQUIPPED,
        LOCKED
    }

    public enum SpyType
    {
        RICHARD,
        CARMEN,
        ALAN,
        TOBIAS,
        OCHO,
        CARRIE,
        TERI,
        SHARAHG,
        HECTOR,
        TINA
    }
}
