/*
 * Drives the spy selection screen. SetUp reloads every spy's saved state, sorts the spies into
 * equipped and not-equipped lists, fills each slot button with its spy or an available or locked
 * overlay, and then selects slot 0. SelectSpy fills the detail panel with name, level, XP and
 * success bonus, and enlarges the chosen portrait. Update keeps the mission timer and send button
 * in step with the selected spy each frame. SendOnMission and StartMission pass the selected spy
 * to the mission select screen and back.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class SpySelect : MonoBehaviour
{
    /// <summary>
    /// Groups the detail panel's UI references so they can be assigned as one inspector field.
    /// </summary>
    [System.Serializable]
    public struct SpyDetails 
    {
        public GameObject Screen;
        public Text DescriptionText;
        public Text CurrentLevel;
        public Text CurrentXp;
        public Text NameText;
        public Text SuccessRatingText;
        public Text NextLevelIncreaseText;
        public Image Portrait;
        public Slider XPSlider;
    }

    public SpySlot [] CharacterSelectButtons;
    public RectTransform [] EquippedCharacters;
    public Spy[] PotentailSpys;
    public Color SelectedColor;
    public Color OriginalColor;
    public SpyDetails SpyDetailsScreen;
    public SpyAgencyMissionSelect MissionSelectScreen;
    public SpyEquipScreen EquipScreen;
    public Text GoldText;
    public Image SendOnMissionButton;
    public Sprite GreenButton;
    public Sprite GreyButton;
    public Sprite PurpleButton;
    public int [] SlotUnlocks;
    public Text SpyMissionTimer;
    public Text SpyCardAmount;
    public GameObject HqButton;
    public GameObject SwapButton;

    private Spy currentSelectedSpy;
    private bool hold;
    private float time;
    private List<Spy> equippedSpys = new List<Spy>();
    private List<Spy> notEquippedSpys = new List<Spy>();

    /// <summary>
    /// Saved agency level, clamped in SetUp to the last index of SlotUnlocks.
    /// </summary>
    private int currentLevel;

    public static int UnlockedSpysCount = 0;

	// Use this for initialization
    public void OnEnable()
    {
        // Rebuilds on every enable, so the screen reflects gold and equip changes made while it
        // was hidden.
        SetUp();

	}

    public void SetUp()
    {
        GoldText.text = PlayerPrefs.GetInt("TotalGold").ToString();

        // SetUp runs again from OnEnable and from SpySlot.UnlockSlot, so the lists are emptied
        // first. Without this, spies would be listed twice.
        equippedSpys.Clear();
        notEquippedSpys.Clear();

        for(int i = 0; i < PotentailSpys.Length; ++i)
        {
            // LoadState comes before CurrentEquippedState is read. Spies in any other state go
            // into neither list.
            PotentailSpys[i].LoadState();
            if(PotentailSpys[i].CurrentEquippedState == Spy.EquippedState.EQUIPPED)
            {
                equippedSpys.Add(PotentailSpys[i]);
            }
            else if(PotentailSpys[i].CurrentEquippedState == Spy.EquippedState.NOT_EQUIPPED)
            {
                notEquippedSpys.Add(PotentailSpys[i]);
            }
        }

        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
        for(int i = 0; i < CharacterSelectButtons.Length; ++i)
        {
            // Refreshes the slot's own stored equip state before it is compared below.
            CharacterSelectButtons[i].UpdateState();

            bool slotFull = false;
            // Slots and spies are matched by SlotIndex. If two equipped spies share an index, the
            // later one ends up as the slot's spy.
            for(int j = 0; j < equippedSpys.Count; ++j)
            {
                if(CharacterSelectButtons[i].SlotIndex == equippedSpys[j].SlotIndex)
                {
                    // Moving an overlay to last sibling draws it over the others. This is how one
                    // of the full, available or locked overlays is shown.
                    CharacterSelectButtons[i].SlotFull.SetAsLastSibling();
                    alphaFixup.SetSprite(CharacterSelectButtons[i].Portrait, equippedSpys[j].SpyImage);
                    equippedSpys[j].LoadMissionDetails();
                    CharacterSelectButtons[i].SetCurrentSpy(equippedSpys[j]);
                    slotFull = true;
                }
            }

            // An empty slot whose stored state is NOT_EQUIPPED is unlocked but free. Any other
            // empty slot shows as locked.
            if (!slotFull && CharacterSelectButtons[i].EquippedState == Spy.EquippedState.NOT_EQUIPPED)
            {
                CharacterSelectButtons[i].SlotAvailable.SetAsLastSibling();
            }
            else if(!slotFull)
            {
                CharacterSelectButtons[i].SlotLocked.SetAsLastSibling();
            }
            
        }

        // The swap button is usable only when at least one unequipped spy exists to swap in.
        if(notEquippedSpys.Count > 0 )
        {
            alphaFixup.SetSprite(SwapButton.GetComponent<Image>(), PurpleButton);
            SwapButton.GetComponent<Button>().interactable = true;
        }
        else
        {
            alphaFixup.SetSprite(SwapButton.GetComponent<Image>(), GreyButton);
            SwapButton.GetComponent<Button>().interactable = false;
        }

        // Owned spies are shown against a fixed total of 10.
        SpyCardAmount.text = (equippedSpys.Count + notEquippedSpys.Count).ToString() + "/10";

        currentLevel = PlayerPrefs.GetInt("SpyAgencyLevel", 0);
        // For example, a saved level of 7 with 5 unlock entries becomes 4.
        if(currentLevel > SlotUnlocks.Length - 1)
        {
            currentLevel = SlotUnlocks.Length - 1;
        }
        // SelectSpy returns at once when nothing is equipped.
        SelectSpy(0);
    }

    /// <summary>
    /// spyIndex indexes CharacterSelectButtons, not the equipped list.
    /// </summary>
    public void SelectSpy(int spyIndex)
    {
        hold = false;

        if(equippedSpys.Count <= 0)
        {
            return;
        }

        SwapButton.SetActive(false);
        SendOnMissionButton.gameObject.SetActive(false);

        currentSelectedSpy = CharacterSelectButtons[spyIndex].GetCurrentSpy();
        // An empty completion time means the spy is not on a mission, so swapping and sending are
        // offered.
        if (string.IsNullOrEmpty(currentSelectedSpy.TimeToCompletion()))
        {
            SwapButton.SetActive(true);
            SendOnMissionButton.gameObject.SetActive(true);
        }
        // Tells the equip screen which spy a swap would replace.
        EquipScreen.SpyToReplace = currentSelectedSpy;

        SpyDetailsScreen.NameText.text = TranslationManager.Singleton.GetTranslatedString(currentSelectedSpy.SpyName,
            SpyDetailsScreen.NameText);
        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
        alphaFixup.SetSprite(SpyDetailsScreen.Portrait, currentSelectedSpy.SpyImage);
        SpyDetailsScreen.CurrentLevel.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.LVL, 
            SpyDetailsScreen.CurrentLevel) + " " + currentSelectedSpy.SpyStats.CurrentLevel.ToString();
        // Below level 10, XP is shown against XpTillNextUpgrade[level - 1]. For example, level 3
        // with 40 XP and an entry of 100 shows "40/100" and a slider at 0.4.
        if (currentSelectedSpy.SpyStats.CurrentLevel < 10)
        {
            SpyDetailsScreen.CurrentXp.text = currentSelectedSpy.CurrentXp.ToString() + "/" + currentSelectedSpy.XpTillNextUpgrade[currentSelectedSpy.SpyStats.CurrentLevel - 1].ToString();
            SpyDetailsScreen.XPSlider.value = (float)currentSelectedSpy.CurrentXp / (float)currentSelectedSpy.XpTillNextUpgrade[currentSelectedSpy.SpyStats.CurrentLevel - 1];
        }
        else
        {
            SpyDetailsScreen.CurrentXp.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
            SpyDetailsScreen.XPSlider.value = 1.0f;
        }

        // Shows the next level's bonus as a percentage, so a multiplier of 0.05 shows "+5%". Past
        // the last index, MAX is shown.
        if (currentSelectedSpy.SpyStats.CurrentLevel > currentSelectedSpy.OddsMultiplier.Length - 1)
        {
            SpyDetailsScreen.NextLevelIncreaseText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
        }
        else
        {
            SpyDetailsScreen.NextLevelIncreaseText.text = "+" + (currentSelectedSpy.OddsMultiplier[currentSelectedSpy.SpyStats.CurrentLevel - 1] * 100.0f).ToString() + "%";
        }       

        // Adds the multiplier of each level already passed to the base. For example, level 3 with
        // base 0.1 and multipliers 0.05 and 0.05 gives 0.2, shown as "+20%". The int cast
        // truncates.
        float successRate = currentSelectedSpy.BaseOddsIncrease;
        for(int i = 0; i < currentSelectedSpy.SpyStats.CurrentLevel - 1; ++i)
        {
            successRate += currentSelectedSpy.OddsMultiplier[i];
        }

        SpyDetailsScreen.SuccessRatingText.text = "+" + ((int)(successRate * 100.0f)).ToString() + "%";

        // While a mission runs, the send button is grey and ignores clicks. Update reapplies this
        // every frame.
        if (currentSelectedSpy.CurrentMission)
        {
            alphaFixup.SetSprite(SendOnMissionButton, GreyButton);
            SendOnMissionButton.raycastTarget = false;
        }
        else
        {
            alphaFixup.SetSprite(SendOnMissionButton, GreenButton);
            SendOnMissionButton.raycastTarget = true;
        }


        // Shrinks any enlarged portrait back to scale 1 over 0.25 s before the chosen one grows.
        for (int i = 0; i < EquippedCharacters.Length; ++i)
        {
            if(EquippedCharacters[i].localScale.x > 1.0f)
            {
                EquippedCharacters[i].DOScale(1.0f, 0.25f);
            }

        }

        // Portraits are indexed by the spy's SlotIndex. The parent moves to last sibling so the
        // enlarged portrait draws over its neighbours.
        EquippedCharacters[currentSelectedSpy.SlotIndex].parent.SetAsLastSibling();
        EquippedCharacters[currentSelectedSpy.SlotIndex].DOScale(1.08f, 0.25f);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
    }

    /// <summary>
    /// Refreshes level and XP text only for the spy currently shown. It uses the LEVEL translation,
    /// while SelectSpy uses LVL.
    /// </summary>
    public void UpdateSpyLevel(Spy spy)
    {
        if (spy == currentSelectedSpy)
        {
            SpyDetailsScreen.CurrentLevel.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.LEVEL, SpyDetailsScreen.CurrentLevel) + " " + currentSelectedSpy.SpyStats.CurrentLevel.ToString();
            if (currentSelectedSpy.SpyStats.CurrentLevel < 10)
                SpyDetailsScreen.CurrentXp.text = currentSelectedSpy.CurrentXp.ToString() + "/" + currentSelectedSpy.XpTillNextUpgrade[currentSelectedSpy.SpyStats.CurrentLevel - 1].ToString();
            else
                SpyDetailsScreen.CurrentXp.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.MAX);
        }
    }

    public void HoldBegan(int spyIndex)
    {
    }

    /// <summary>
    /// Does nothing with no spy selected. Otherwise it hides the detail panel and opens mission
    /// select with the spy and its level.
    /// </summary>
    public void SendOnMission()
    {
        if (currentSelectedSpy)
        {
            SpyDetailsScreen.Screen.SetActive(false);
            MissionSelectScreen.SetupScreen(currentSelectedSpy, currentSelectedSpy.SpyStats.CurrentLevel);
        }

    }

    /// <summary>
    /// Starts the mission chosen on MissionSelectScreen, closes that screen, and shows the HQ
    /// button anchored at bottom centre, keeping its y position.
    /// </summary>
    public void StartMission()
    {
        currentSelectedSpy.StartMission(MissionSelectScreen.CurrentSelectedMission);
        MissionSelectScreen.gameObject.SetActive(false);
        MissionSelectScreen.BackButton.SetActive(false);
        HqButton.SetActive(true);
        HqButton.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0);
        HqButton.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0);
        HqButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, HqButton.GetComponent<RectTransform>().anchoredPosition.y);
        SpyDetailsScreen.Screen.SetActive(true);
    }

    /// <summary>
    /// Each frame, the timer panel is shown only while the selected spy has a mission, and the send
    /// button sprite and clickability follow it.
    /// </summary>
    void Update()
    {
        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();



        if (currentSelectedSpy && currentSelectedSpy.CurrentMission)
        {
            SpyMissionTimer.text = currentSelectedSpy.TimeToCompletion();
            SpyMissionTimer.transform.parent.gameObject.SetActive(true);
            alphaFixup.SetSprite(SendOnMissionButton, GreyButton);
            SendOnMissionButton.raycastTarget = false;
        }
        else
        {
            SpyMissionTimer.transform.parent.gameObject.SetActive(false);
            alphaFixup.SetSprite(SendOnMissionButton, GreenButton);
            SendOnMissionButton.raycastTarget = true;
        }
    }
}
