using Boomlagoon.JSON;
using UnityEngine;

public class SpyMission : MonoBehaviour
{
    public int MissionIndex;

    public int Difficulty;

    public int SecondsToComplete;

    public int GoldReward;

    public int XPReward;

    public float OddsOfSuccess;

    public string MissionTitle;

    public string MissionDescription;

    /// <summary>
    /// Saved under a key per MissionIndex, so missions sharing an index overwrite each other.
    /// </summary>
    public void SaveMissionDetails()
    {
        JSONObject jSONObject = new JSONObject();
        jSONObject.Add("Difficulty", Difficulty);
        jSONObject.Add("SecondsToComplete", SecondsToComplete);
        jSONObject.Add("GoldReward", GoldReward);
        jSONObject.Add("XPReward", XPReward);
        jSONObject.Add("OddsOfSuccess", OddsOfSuccess);
        jSONObject.Add("MissionTitle", MissionTitle);
        jSONObject.Add("MissionDescription", MissionDescription);
        PlayerPrefs.SetString("SpyMission" + MissionIndex, jSONObject.ToString());
    }

    /// <summary>
    /// Only the title is restored; other fields keep their scene values. Missing saved data parses
    /// an empty string.
    /// </summary>
    public void LoadMission()
    {
        JSONObject jSONObject = JSONObject.Parse(PlayerPrefs.GetString("SpyMission" + MissionIndex));
        MissionTitle = jSONObject.GetString("MissionTitle");
    }
}
