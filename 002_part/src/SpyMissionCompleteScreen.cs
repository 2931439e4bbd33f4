/*
 * Shows the result of a spy's finished mission and applies the reward when the screen is
 * dismissed. It queues further spies while the screen is visible. EnableScreen reloads the mission
 * title, rolls success against the combined odds, sets gold and XP to the reward or zero, previews
 * levels gained, then clears the spy's CurrentMission and shows the screen. DismissScreen banks
 * the gold, passes the XP to the remembered spy, hides the screen and opens the next spy in the
 * queue. goldValue and xpValue carry the roll's result from one call to the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpyMissionCompleteScreen : MonoBehaviour
{
    public Image Portrait;

    public Text GoldAmountText;

    public Text XpAmountText;

    public Text TotalGold;

    public Text SuccessText;

    public Text MissionTitle;

    public Text MissionTime;

    public Text Percentage;

    public HqHUD HUD;

    public Text CurrentLevel;

    public Text CurrentXP;

    public Text LevelUp;

    private int goldValue;

    private int xpValue;

    private Spy currentSpy;

    /// <summary>
    /// Spies waiting while a result is on screen; each of them has InQueue set.
    /// </summary>
    private List<Spy> missionCompleteQue = new List<Spy>();

    public void EnableScreen(Spy spy)
    {
        Debug.Log("Entered Enable Screen");
        // While a result is showing, later spies wait in the queue instead of overwriting it.
        if (base.gameObject.activeSelf)
        {
            missionCompleteQue.Add(spy);
            spy.InQueue = true;
            Debug.Log("Added from Enable Screen - Amount: " + missionCompleteQue.Count);
            return;
        }
        spy.InQueue = true;
        // Drops the first queue entry, which is the spy DismissScreen passes in; any other call
        // that arrives with a non-empty queue drops that first entry too.
        if (missionCompleteQue.Count > 0)
        {
            missionCompleteQue.RemoveAt(0);
        }
        if (spy.CurrentMission)
        {
            Debug.Log("Enable Screen - Calling Load Mission");
            spy.CurrentMission.LoadMission();
        }
        else
        {
            Debug.Log("There is no current mission");
            spy.InQueue = false;
            return;
        }
        Debug.Log("Enable Screen - getting odds of success");
        GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(Portrait, spy.SpyImage);
        // Same level bonus as mission select, plus the mission's own odds, capped at 1. For
        // example, mission odds of 0.6, a bonus of 0.15 and a base of 0.05 give 0.8, shown as
        // "80%".
        float levelOddsBonus = 0f;
        for (int i = 0; i < spy.SpyStats.CurrentLevel - 1; i++)
        {
            levelOddsBonus += spy.OddsMultiplier[i];
        }
        float odds = spy.CurrentMission.OddsOfSuccess + levelOddsBonus + spy.BaseOddsIncrease;
        if (odds > 1f)
        {
            odds = 1f;
        }
        Percentage.text = Mathf.RoundToInt(odds * 100f) + "%";
        Debug.Log("Enable Screen - Getting Gold");
        // The roll uses the odds shown, spy bonuses included; a total of 100% always succeeds.
        if (UnityEngine.Random.value <= odds || odds == 1f)
        {
            goldValue = spy.CurrentMission.GoldReward;
            xpValue = spy.CurrentMission.XPReward;
            SuccessText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MISSION_COMPLETE);
            SuccessText.color = Color.green;
        }
        else
        {
            goldValue = 0;
            xpValue = 0;
            SuccessText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MISSION_FAILED);
            SuccessText.color = Color.red;
        }
        if (goldValue > 0)
        {
            GoldAmountText.text = "+ " + goldValue;
        }
        else
        {
            GoldAmountText.text = goldValue.ToString();
        }
        if (xpValue > 0)
        {
            XpAmountText.gameObject.SetActive(true);
            XpAmountText.text = "+ " + xpValue;
        }
        else
        {
            XpAmountText.gameObject.SetActive(false);
        }
        Debug.Log("Enable Screen - Gettign XP");
        // Example: at level 2 with 30 XP, a 120 reward and thresholds of 50 and 80 at indices 1
        // and 2, the loop leaves 100 and then 20, giving two levels; it stops when the next
        // threshold goes negative.
        int xpLeft = spy.CurrentXp + xpValue;
        int levelsGained = 0;
        if (spy.SpyStats.CurrentLevel < Spy.MAXLEVEL)
        {
            CurrentLevel.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.LVL) + " " + spy.SpyStats.CurrentLevel;
            // Shows the XP held before this mission against the current level's threshold.
            CurrentXP.text = spy.CurrentXp + "/" + spy.XpTillNextUpgrade[spy.SpyStats.CurrentLevel - 1];
            // Counts levels gained, capped at level 10 (index 8 is the last step). XP landing
            // exactly on a threshold counts, as in Spy.IncreaseXp: with 50 needed, 50 XP gives one.
            for (int j = spy.SpyStats.CurrentLevel - 1; j < 9; j++)
            {
                if (xpLeft <= 0)
                {
                    break;
                }
                xpLeft -= spy.XpTillNextUpgrade[j];
                if (xpLeft >= 0)
                {
                    levelsGained++;
                    continue;
                }
                break;
            }
        }
        else
        {
            CurrentLevel.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX_LEVEL);
            CurrentXP.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
        }
        Debug.Log("Enable Screen - Getting Level Up Info");
        // The level-up badge appears only below max level and only when at least one level was
        // gained.
        if (spy.SpyStats.CurrentLevel < Spy.MAXLEVEL && levelsGained > 0)
        {
            LevelUp.gameObject.SetActive(true);
            LevelUp.text = "+ " + levelsGained;
        }
        else
        {
            LevelUp.gameObject.SetActive(false);
        }
        Debug.Log("Enable Screen - Finding Mission Title");
        if (!string.IsNullOrEmpty(spy.CurrentMission.MissionTitle))
        {
            MissionTitle.text = TranslationManager.Singleton.GetTranslatedString((TranslationManager.TranslationType)Enum.Parse(typeof(TranslationManager.TranslationType), spy.CurrentMission.MissionTitle, true));
        }
        else
        {
            // A mission with an empty title falls back to a fixed translated title.
            MissionTitle.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.INVESTIGATE_ENEMY_ACTIVITY);
        }
        Debug.Log("Enable Screen - Getting Mission Time");
        TimeSpan timeSpan = new TimeSpan(0, 0, spy.CurrentMission.SecondsToComplete);
        MissionTime.text = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
        Debug.Log("Enable Screen - Setting Current Mission to Null");
        // Clearing CurrentMission means a repeat call for this spy stops at the no-mission check.
        spy.CurrentMission = null;
        spy.InQueue = false;
        base.gameObject.SetActive(true);
        // This is the spy that DismissScreen credits with XP.
        currentSpy = spy;
        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.SUB_OBJECTIVE);
    }

    public void DismissScreen()
    {
        // Only a successful roll changes the stored TotalGold, by reading, adding and writing it
        // back.
        if (goldValue > 0)
        {
            int totalGold = PlayerPrefs.GetInt("TotalGold") + goldValue;
            PlayerPrefs.SetInt("TotalGold", totalGold);
            TotalGold.text = totalGold.ToString();
            HUD.UpdateHudValues();
        }
        // XP is applied only on dismissal, so the level-up shown earlier was a preview; a failed
        // mission adds 0.
        currentSpy.IncreaseXp(xpValue);
        base.gameObject.SetActive(false);
        // The screen is hidden first, so EnableScreen's activeSelf check passes and the next spy
        // is shown rather than queued again.
        if (missionCompleteQue.Count > 0)
        {
            EnableScreen(missionCompleteQue[0]);
        }
    }
}
