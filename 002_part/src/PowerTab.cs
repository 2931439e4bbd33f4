/*
 * Shows one upgradeable stat as a tab with a list of priced stages, and keeps its level and stat
 * value in PlayerPrefs. LoadValues reads both back and seeds the value key if it is missing, and
 * Upgrade only acts once that key exists, so LoadValues has to run first. Upgrade spends the tab's
 * gem type and the shared "TotalGold" balance, raises the value, saves the new state and plays
 * feedback tweens and sounds.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class PowerTab : MonoBehaviour {


    /// <summary>
    /// Cost and effect of one stage: the Gems and Gold to pay, and the amount UpgradeValue adds to
    /// CurrentValue.
    /// </summary>
    [System.Serializable]
    public struct UpgradePower
    {
        public int Gold;
        public int Gems;
        public int UpgradeValue;
    }

    /// <summary>
    /// Stages in purchase order; CurrentLevel indexes the next stage to buy, and equals Length once
    /// the tab is maxed.
    /// </summary>
    public UpgradePower[] UpgradeStages;
    public string PrefName;
    public string GemTypePrefName;
    public string Title;
    public GameObject[] LevelMarkers;

    public int CurrentLevel;
    public int CurrentValue;

    public PowerUpgrades Controller;
    public Text GemText;
    /// <summary>
    /// Loads values from PlayerPrefs
    /// </summary>
    public void LoadValues()
    {
        // The level is stored under the Title key and the stat value under PrefName.
        if (PlayerPrefs.HasKey(Title))
            CurrentLevel = PlayerPrefs.GetInt(Title);

        // When no value is stored yet, the inspector's CurrentValue is saved as the starting
        // value.
        if (PlayerPrefs.HasKey(PrefName))
            CurrentValue = PlayerPrefs.GetInt(PrefName);
        else
            PlayerPrefs.SetInt(PrefName, CurrentValue);
    }

    /// <summary>
    /// Checks whether an upgrade is available or not for this tab
    /// </summary>
    public bool UpgradeAvailable()
    {
        // Reports true whenever any stage is still unbought, whether or not the player can afford
        // it.
        if (UpgradeStages.Length > CurrentLevel)
            return true;

        
        int gems = 0;
        if (PlayerPrefs.HasKey(GemTypePrefName))
        {
            gems = PlayerPrefs.GetInt(GemTypePrefName);
        }
        if (UpgradeStages.Length > CurrentLevel && gems >= UpgradeStages[CurrentLevel-1].Gems )
            return true;

        return false;

    }

    /// <summary>
    /// Upgrades this tab if enough gems and gold are available
    /// </summary>
    public void Upgrade()
    {

        int gems = 0;
        if (PlayerPrefs.HasKey(GemTypePrefName))
        {
            gems = PlayerPrefs.GetInt(GemTypePrefName);
        }

        int gold = PlayerPrefs.GetInt("TotalGold", 0);

        // Nothing happens until LoadValues has created the PrefName key.
        if (PlayerPrefs.HasKey(PrefName) )
        {

            if (UpgradeStages.Length > CurrentLevel)
            {
                // For example, at level 1 with stage 1 costing 3 gems and 100 gold and adding 5,
                // holding 4 gems and 150 gold leaves 1 gem and 50 gold, adds 5 to the value and
                // moves to level 2.
                if (gems >= UpgradeStages[CurrentLevel].Gems && gold >= UpgradeStages[CurrentLevel].Gold)
                {
                    CurrentValue += UpgradeStages[CurrentLevel].UpgradeValue;
                    gems -= UpgradeStages[CurrentLevel].Gems;
                    gold -= UpgradeStages[CurrentLevel].Gold;

                    CurrentLevel++;

                    PlayerPrefs.SetInt(PrefName, CurrentValue);
                    PlayerPrefs.SetInt(Title, CurrentLevel);

                    if (GemText)
                    {
                        // Buying the last stage clears the gem count, sets a "MAX" flag keyed by
                        // the gem type and shows the translated MAX label in place of the count.
                        if (CurrentLevel == UpgradeStages.Length)
                        {
                            gems = 0;
                            PlayerPrefs.SetInt(GemTypePrefName + "MAX", 1);
                            GemText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
                            GemText.color = Color.white;
                        }
                        else
                            GemText.text = gems.ToString();

                        RectTransform MainPanel = GemText.GetComponent<RectTransform>();
                        // Any running tween is killed and the scale reset, so repeated taps don't
                        // stack punches.
                        MainPanel.DOKill();
                        MainPanel.localScale = Vector3.one;
                        MainPanel.DOPunchScale(new Vector3(.4f, .4f, .4f), .5f);
                    }
                    PlayerPrefs.SetInt(GemTypePrefName, gems);
                    PlayerPrefs.SetInt("TotalGold", gold);
                    RectTransform Panel = this.GetComponent<RectTransform>();
                    Panel.DOKill();
                    Panel.localScale = Vector3.one;
                    Panel.DOPunchScale(new Vector3(.4f, .4f, .4f), .5f);
                    //Sound:Upgrade
                    AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.COIN);
                    AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);
                    AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MINOR_UPGRADE);
                }
                else
                {
                    RectTransform Panel = this.GetComponent<RectTransform>();
                    Panel.DOKill();
                    Panel.localScale = Vector3.one;
                    // A negative punch makes the panel shrink briefly when the player can't afford
                    // the stage.
                    Panel.DOPunchScale(new Vector3(-.4f, -.4f, -.4f), .5f);
                }
            }

        }
    }
}
