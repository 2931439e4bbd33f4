/*
 * Drives the mission-picking screen for one spy. SetupScreen(Spy, int) gives each map button a
 * distinct random mission and a distinct random title. It wires each button to SetupScreen(int)
 * and resets the details panel to its "select a mission" prompt. It also stores the spy's odds
 * bonus for its level. Opening a mission fills the panel with that mission's rewards, duration,
 * star and odds and makes it CurrentSelectedMission, while SetNameTag moves a shared name tag onto
 * a chosen button. SetupScreen(Spy, int) must run first, because it fills missionDifficulties and
 * spyOddsIncrease, which the other methods read.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpyAgencyMissionSelect : MonoBehaviour
{
    [Serializable]
    public struct QuestDetails
    {
        public GameObject Screen;

        public Text CoinValueText;

        public Text XpText;

        public Text DurationText;

        public Text OddsOfSuccessCharacterText;

        public Text OddsOfSuccessMissionText;

        public Text TitleText;

        public Text SelectMapText;

        public Button SendOnMissionButton;

        public Image Portrait;

        public GameObject[] Stars;
    }

    public SpySelect SpyDetailsScreen;

    public QuestDetails QuestDetailsScreen;

    public SpyMission[] PotentialMissions;

    public SpyMission CurrentSelectedMission;

    public GameObject HQButton;

    public GameObject BackButton;

    public Button[] MissionButtons;

    public TranslationManager.TranslationType[] MissionPlaceNames;

    public TranslationManager.TranslationType[] MissionNames;

    public Text NamePlace;

    /// <summary>
    /// Index of the button that now holds the name tag; SetNameTag restores this button's
    /// difficulty icon before moving the tag away.
    /// </summary>
    public int currentPlace;

    public int currentDifficulty;

    /// <summary>
    /// Odds bonus worked out in SetupScreen(Spy, int), shown as "+N%" whenever a mission is opened.
    /// </summary>
    private float spyOddsIncrease;

    /// <summary>
    /// Zero-based difficulty for each button slot (Difficulty 1 is stored as 0), used by SetNameTag
    /// to pick which child icon to show.
    /// </summary>
    private int[] missionDifficulties;

    public void SetupScreen(Spy spy, int level)
    {
        List<int> usedMissions = new List<int>();
        List<int> usedNames = new List<int>();
        missionDifficulties = new int[MissionButtons.Length];
        for (int i = 0; i < MissionButtons.Length; i++)
        {
            // Rejection sampling keeps missions distinct across buttons, so PotentialMissions
            // needs at least as many entries as MissionButtons for this loop to find a free index.
            int missionIndex = UnityEngine.Random.Range(0, PotentialMissions.Length);
            while (usedMissions.Contains(missionIndex))
            {
                missionIndex = UnityEngine.Random.Range(0, PotentialMissions.Length);
            }
            usedMissions.Add(missionIndex);
            // The lambda captures this iteration's missionIndex, so each button opens its own mission;
            // the last setup's handler is removed first.
            MissionButtons[i].onClick.RemoveAllListeners();
            MissionButtons[i].onClick.AddListener(delegate
            {
                SetupScreen(missionIndex);
            });
            // Difficulty is one-based, so Difficulty 3 selects child 2 here and star 2 in
            // SetupScreen(int).
            missionDifficulties[i] = PotentialMissions[missionIndex].Difficulty - 1;
            for (int j = 0; j < MissionButtons[i].transform.childCount; j++)
            {
                if (j == PotentialMissions[missionIndex].Difficulty - 1)
                {
                    MissionButtons[i].transform.GetChild(j).gameObject.SetActive(true);
                    // Only the matching difficulty icon stays visible, drawn at quarter opacity
                    // (alpha 0.25); every other child is hidden.
                    MissionButtons[i].transform.GetChild(j).gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.25f);
                }
                else
                {
                    MissionButtons[i].transform.GetChild(j).gameObject.SetActive(false);
                }
            }
            // Titles are drawn the same way, so MissionNames also needs at least as many entries
            // as there are buttons.
            int nameIndex = UnityEngine.Random.Range(0, MissionNames.Length);
            while (usedNames.Contains(nameIndex))
            {
                nameIndex = UnityEngine.Random.Range(0, MissionNames.Length);
            }
            // The title is kept as the enum name string on the shared mission component, and
            // SetupScreen(int) parses it back with a case-insensitive Enum.Parse.
            PotentialMissions[missionIndex].MissionTitle = MissionNames[nameIndex].ToString();
            usedNames.Add(nameIndex);
        }
        BackButton.SetActive(true);
        // Anchors the HQ button to the bottom-right corner and moves it 330 units across while
        // keeping its height; Back restores the bottom-centre anchor.
        HQButton.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
        HQButton.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
        HQButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(330f, HQButton.GetComponent<RectTransform>().anchoredPosition.y);
        foreach (GameObject star in QuestDetailsScreen.Stars)
        {
            star.SetActive(false);
        }
        QuestDetailsScreen.SelectMapText.gameObject.SetActive(true);
        QuestDetailsScreen.SendOnMissionButton.gameObject.SetActive(false);
        // The bonus is the base plus the first level-1 entries of OddsMultiplier; at level 3 with
        // base 0.05 and multipliers 0.02 and 0.03, it is 0.10.
        float oddsIncrease = spy.BaseOddsIncrease;
        for (int k = 0; k < level - 1; k++)
        {
            oddsIncrease += spy.OddsMultiplier[k];
        }
        spyOddsIncrease = oddsIncrease;
        QuestDetailsScreen.CoinValueText.text = string.Empty;
        QuestDetailsScreen.XpText.text = string.Empty;
        QuestDetailsScreen.DurationText.text = string.Empty;
        QuestDetailsScreen.TitleText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SELECT_A_MISSION);
        QuestDetailsScreen.OddsOfSuccessCharacterText.text = string.Empty;
        QuestDetailsScreen.OddsOfSuccessMissionText.text = string.Empty;
        GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(QuestDetailsScreen.Portrait, spy.SpyImage);
        // Until a mission is opened, CurrentSelectedMission points at PotentialMissions[0].
        CurrentSelectedMission = PotentialMissions[0];
        QuestDetailsScreen.Screen.SetActive(true);
    }

    public void SetNameTag(int index)
    {
        // Gives the previous place's button back its own difficulty icon, at whatever colour that
        // icon already has.
        for (int i = 0; i < MissionButtons[currentPlace].transform.childCount; i++)
        {
            if (i == missionDifficulties[currentPlace])
            {
                MissionButtons[currentPlace].transform.GetChild(i).gameObject.SetActive(true);
                continue;
            }
            MissionButtons[currentPlace].transform.GetChild(i).gameObject.SetActive(false);
        }
        currentPlace = index;
        // Hides the new button's icons, because the name tag's own icons show the difficulty in
        // their place.
        for (int j = 0; j < MissionButtons[currentPlace].transform.childCount; j++)
        {
            MissionButtons[currentPlace].transform.GetChild(j).gameObject.SetActive(false);
        }
        NamePlace.text = TranslationManager.Singleton.GetTranslatedString(MissionPlaceNames[index]);
        // Reparents the tag's container under the chosen button, then moves both to the end of
        // their sibling lists so they draw above neighbouring buttons.
        NamePlace.transform.parent.SetParent(MissionButtons[index].transform);
        MissionButtons[index].transform.SetAsLastSibling();
        NamePlace.transform.parent.SetAsLastSibling();
        NamePlace.transform.parent.localPosition = new Vector3(0f, 300f);
        NamePlace.transform.parent.localScale = new Vector3(1f, 1f, 1f);
        // The loop stops one short of the container's last child, which it leaves alone; of the
        // children it visits, only the one at the difficulty index is shown.
        for (int k = 0; k < NamePlace.transform.parent.childCount - 1; k++)
        {
            if (k == missionDifficulties[currentPlace])
            {
                NamePlace.transform.parent.GetChild(k).gameObject.SetActive(true);
                continue;
            }
            NamePlace.transform.parent.GetChild(k).gameObject.SetActive(false);
        }
        NamePlace.transform.parent.gameObject.SetActive(true);
        // Pulses the button to 1.08 scale over 0.2 s, and the sequence's OnComplete scales it back
        // to 1 over another 0.2 s.
        Sequence s = DOTween.Sequence();
        s.Append(MissionButtons[index].transform.DOScale(new Vector2(1.08f, 1.08f), 0.2f)).OnComplete(delegate
        {
            MissionButtons[index].transform.DOScale(new Vector2(1f, 1f), 0.2f);
        });
    }

    public void SetupScreen(int index)
    {
        QuestDetailsScreen.SelectMapText.gameObject.SetActive(false);
        QuestDetailsScreen.SendOnMissionButton.gameObject.SetActive(true);
        foreach (GameObject star in QuestDetailsScreen.Stars)
        {
            star.SetActive(false);
        }
        // Stars needs at least Difficulty entries, because index Difficulty-1 is switched on.
        QuestDetailsScreen.Stars[PotentialMissions[index].Difficulty - 1].SetActive(true);
        QuestDetailsScreen.CoinValueText.text = PotentialMissions[index].GoldReward.ToString();
        QuestDetailsScreen.XpText.text = PotentialMissions[index].XPReward.ToString();
        // The duration is read as plain seconds; for example, 3725 seconds shows as "01:02:05".
        TimeSpan timeSpan = new TimeSpan(0, 0, PotentialMissions[index].SecondsToComplete);
        QuestDetailsScreen.DurationText.text = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
        // Parses the title string saved by SetupScreen(Spy, int) back into a TranslationType, so
        // the stored name must match an enum member.
        QuestDetailsScreen.TitleText.text = TranslationManager.Singleton.GetTranslatedString((TranslationManager.TranslationType)Enum.Parse(typeof(TranslationManager.TranslationType), PotentialMissions[index].MissionTitle, true));
        // The bonus is truncated to a whole percent, so 0.129 shows as "+12%".
        QuestDetailsScreen.OddsOfSuccessCharacterText.text = "+" + (int)(spyOddsIncrease * 100f) + "%";
        QuestDetailsScreen.OddsOfSuccessMissionText.text = (PotentialMissions[index].OddsOfSuccess * 100f) + "%";
        CurrentSelectedMission = PotentialMissions[index];
        QuestDetailsScreen.SelectMapText.gameObject.SetActive(false);
    }

    public void Back()
    {
        // Shows the spy details screen again, restores the HQ button's centred layout and then
        // hides this object.
        SpyDetailsScreen.SpyDetailsScreen.Screen.SetActive(true);
        BackButton.SetActive(false);
        HQButton.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0f);
        HQButton.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0f);
        HQButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, HQButton.GetComponent<RectTransform>().anchoredPosition.y);
        base.gameObject.SetActive(false);
    }

    public void SelectMission(int index)
    {
    }
}
