/*
 * Fills the HQ HUD's health, tech point, coin and briefcase labels from PlayerPrefs when the scene
 * starts; UpdateHudValues is public and can be called again to refresh them.
 */
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class HqHUD : MonoBehaviour
{
    public Text HealthText;
    public Text TPText;
    public Text CoinsText;
    public Text DiscText;
    public Text BriefcaseText;
    public Text Gem_HpText;
    public Text Gem_TpText;
    public Text Gem_DefText;
    public Text Gem_AttText;

    bool open = false;

    void Start()
    {
        UpdateHudValues();
    }

    public void UpdateHudValues()
    {
        string healthText = string.Empty;
        // Without a saved max, the value comes from the player's first stats entry.
        if (PlayerPrefs.HasKey("MaxHealth"))
        {
            healthText = PlayerPrefs.GetInt("MaxHealth").ToString();
        }
        else
        {
            healthText = PlayerStateController.Player.Stats[0].MaxHealth.ToString();
        }

        // Health is shown as full, with the max on both sides, e.g. "120/120".
        HealthText.text = healthText + "/" + healthText;

        string tpText = string.Empty;

        if (PlayerPrefs.HasKey("MaxTechPoints"))
        {
            tpText = PlayerPrefs.GetInt("MaxTechPoints").ToString();
        }
        else
        {
            tpText = PlayerStateController.Player.Stats[0].MaxTechPoints.ToString();
        }

        TPText.text = tpText + "/" + tpText;

        // A missing coin or briefcase key shows 0.
        if (PlayerPrefs.HasKey("TotalGold"))
        {            
            CoinsText.text = PlayerPrefs.GetInt("TotalGold").ToString();
        }

        else
        {
            CoinsText.text = "0";            
        }

        if (PlayerPrefs.HasKey("GoldBriefcases"))
        {
            BriefcaseText.text = PlayerPrefs.GetInt("GoldBriefcases").ToString();
        }

        else
        {
            BriefcaseText.text = "0";
        }
        
    }
}
