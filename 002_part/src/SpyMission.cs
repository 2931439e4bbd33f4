/*
 * Holds one mission's numbers and text and saves them to PlayerPrefs as JSON under "SpyMission"
 * followed by MissionIndex. SaveMissionDetails writes every field, but LoadMission reads back only
 * MissionTitle, so every other field keeps its value on the component.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class SpyMission : MonoBehaviour
{
    /// <summary>
    /// Forms the PlayerPrefs key, so two missions with the same index overwrite each other's saved
    /// data.
    /// </summary>
    public int MissionIndex;

    public int Difficulty;

    public int SecondsToComplete;

    public int GoldReward;

    public int XPReward;

    public float OddsOfSuccess;

    public string MissionTitle;

    public string MissionDescription;

    public void SaveMissionDetails()
    {
        JSONObject json = new JSONObject();
        json.Add("Difficulty", Difficulty);
        json.Add("SecondsToComplete", SecondsToComplete);
        json.Add("GoldReward", GoldReward);
        json.Add("XPReward", XPReward);
        json.Add("OddsOfSuccess", OddsOfSuccess);
        json.Add("MissionTitle", MissionTitle);
        json.Add("MissionDescription", MissionDescription);
        PlayerPrefs.SetString("SpyMission" + MissionIndex, json.ToString());
    }

    public void LoadMission()
    {
        JSONObject json = JSONObject.Parse(PlayerPrefs.GetString("SpyMission" + MissionIndex));
        MissionTitle = json.GetString("MissionTitle");
    }
}
