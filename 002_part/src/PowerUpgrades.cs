/*
 * Drives the power upgrade screen: each PowerTab is paired by index with its entries in the Text,
 * Image and GameObject arrays, so all these arrays need at least as many entries as Tabs. On
 * enable it loads every tab and redraws; a purchase goes through Upgrade(index), which calls the
 * tab and redraws without the shake. The redraw shows values, next-stage costs, affordability
 * colours, level markers and the upgrade arrows for this screen and the spy gadget screen, then
 * refreshes the HUD.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class PowerUpgrades : MonoBehaviour
{

    public HqHUD Currenthud;
    public PowerTab[] Tabs;
    public GameObject[] NonMaxContent;
    public GameObject[] MaxContent;
    public Text[] CurrentValue;
    public Text[] AdditionOnNextUpgradeValue;
    public Text[] GemCost;
    public Text[] GoldCost;
    public Image[] UpgradeButton;
    public RectTransform ShakePanel;
    public Sprite PlusActive, PlusInactive;
    public Text GoldText;
    public GameObject[] AdditionImg;

    public Image UpgradeArrowPower;
    public Image UpgradeArrowSpyGadget;

    public SpyGadgetUpgrade SpyGadgetUpgrade;

    public UpgradeScreen PowerUpgradeScreen;

    /// <summary>
    /// Shake start position, taken on each enable so the shake can return the panel there.
    /// </summary>
    Vector3 shakePanelOriginalPos;

    private void OnEnable()
    {
        shakePanelOriginalPos = ShakePanel.position;

        for (int i = 0; i < Tabs.Length; i++)
        {
            Tabs[i].LoadValues();
        }
        UpdateScreen(true);
    }

    /// <summary>
    /// Tab indices 0 to 3 map to the HP, TP, defence and attack coin texts in the switches below;
    /// other indices change no coin text.
    /// </summary>
    private void UpdateScreen(bool shake = true)
    {
        
        bool tabHasUpgradeAvailable = false;

        for (int i = 0; i < Tabs.Length; i++)
        {
            CurrentValue[i].text = Tabs[i].CurrentValue.ToString();
            // Tabs below their last stage show the next stage's costs; a maxed tab goes to the
            // else branch, which clears them.
            if (Tabs[i].CurrentLevel != Tabs[i].UpgradeStages.Length)
            {
                PowerTab.UpgradePower upNext = Tabs[i].UpgradeStages[Tabs[i].CurrentLevel];
                AdditionOnNextUpgradeValue[i].text = upNext.UpgradeValue.ToString();
                GemCost[i].text = upNext.Gems.ToString();
                GoldCost[i].text = upNext.Gold.ToString();

                int gem = PlayerPrefs.GetInt(Tabs[i].GemTypePrefName, 0);
                int goldAmount = PlayerPrefs.GetInt("TotalGold",0);
                GoldText.text = goldAmount.ToString();
                UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();

                // Either cost out of reach greys the button, and each cost turns grey on its own
                // when it is short.
                if ( gem< upNext.Gems || goldAmount <upNext.Gold )
                {
                    fixup.SetSprite(UpgradeButton[i], PlusInactive);
                    if ( gem < upNext.Gems)
                        GemCost[i].color = Color.grey;
                    else
                        GemCost[i].color = Color.white;

                    if (goldAmount < upNext.Gold)
                        GoldCost[i].color = Color.grey;
                    else
                        GoldCost[i].color = Color.white;
                    switch (i)
                    {
                        case 0:
                            PowerUpgradeScreen.HPCoinText.color = Color.white;
                            break;
                        case 1:
                            PowerUpgradeScreen.TPCoinText.color = Color.white;
                            break;
                        case 2:
                            PowerUpgradeScreen.DefCoinText.color = Color.white;
                            break;
                        case 3:
                            PowerUpgradeScreen.AttCoinText.color = Color.white;
                            break;
                    }
                }
                else
                {
                    fixup.SetSprite(UpgradeButton[i], PlusActive);
                    // Set by any tab the player can afford, which lights the power upgrade arrow
                    // after the loop.
                    tabHasUpgradeAvailable = true;
                    switch (i)
                    {
                        case 0:
                            PowerUpgradeScreen.HPCoinText.color = Color.green;
                            break;
                        case 1:
                            PowerUpgradeScreen.TPCoinText.color = Color.green;
                            break;
                        case 2:
                            PowerUpgradeScreen.DefCoinText.color = Color.green;
                            break;
                        case 3:
                            PowerUpgradeScreen.AttCoinText.color = Color.green;
                            break;
                    }
                }
            }
            else
            {
                AdditionOnNextUpgradeValue[i].text = string.Empty;
                GemCost[i].text = string.Empty;
                GoldCost[i].text = string.Empty;
                AdditionImg[i].SetActive(false);
                for (int m = 0; m < Tabs[i].LevelMarkers.Length; m++)
                {
                    // Hides every level marker of a maxed tab.
                    Tabs[i].LevelMarkers[m].gameObject.SetActive(false);
                    switch (i)
                    {
                        case 0:
                            PowerUpgradeScreen.HPCoinText.color = Color.white;
                            break;
                        case 1:
                            PowerUpgradeScreen.TPCoinText.color = Color.white;
                            break;
                        case 2:
                            PowerUpgradeScreen.DefCoinText.color = Color.white;
                            break;
                        case 3:
                            PowerUpgradeScreen.AttCoinText.color = Color.white;
                            break;
                    }
                }
            }

            NonMaxContent[i].SetActive(Tabs[i].UpgradeAvailable());
            MaxContent[i].SetActive(!Tabs[i].UpgradeAvailable());

            // Markers are cleared, then the first CurrentLevel are filled, so LevelMarkers needs
            // at least as many entries as the level can reach.
            for (int m = 0; m < Tabs[i].LevelMarkers.Length; m++)
                Tabs[i].LevelMarkers[m].transform.GetChild(0).gameObject.SetActive(false);

            for (int m = 0; m < Tabs[i].CurrentLevel; m++)
                Tabs[i].LevelMarkers[m].transform.GetChild(0).gameObject.SetActive(true);

            // Called inside the loop, so the shake starts once per tab.
            if (shake)
                UpgradeScreenShake.ScreenShake(ShakePanel, shakePanelOriginalPos);
        }

        if (tabHasUpgradeAvailable)
            UpgradeArrowPower.gameObject.SetActive(true);
        else
            UpgradeArrowPower.gameObject.SetActive(false);

        if (SpyGadgetUpgrade.AnyUpgradesAvailable())
            UpgradeArrowSpyGadget.gameObject.SetActive(true);
        else
            UpgradeArrowSpyGadget.gameObject.SetActive(false);
        // The HUD is refreshed last, after all tabs are drawn.
        Currenthud.UpdateHudValues();
    }

    public void Upgrade(int index)
    {
        Tabs[index].Upgrade();
        UpdateScreen(false);
    }
    /// <summary>
    /// Stops at the first tab the player can afford both costs for; along the way it also rewrites
    /// each visited tab's value text.
    /// </summary>
    public bool AnyUpgradesAvailable()
    {
        for (int i = 0; i < Tabs.Length; i++)
        {
            CurrentValue[i].text = Tabs[i].CurrentValue.ToString();
            if (Tabs[i].CurrentLevel != Tabs[i].UpgradeStages.Length)
            {
                PowerTab.UpgradePower upNext = Tabs[i].UpgradeStages[Tabs[i].CurrentLevel];
                int gem = PlayerPrefs.GetInt(Tabs[i].GemTypePrefName, 0);
                int goldAmount = PlayerPrefs.GetInt("TotalGold", 0);
                if (gem >= upNext.Gems && goldAmount >= upNext.Gold)
                    return true;
            }
        }
        return false;
    }
}
