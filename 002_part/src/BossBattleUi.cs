/*
 * Drives the boss chapter window: it loads each chapter's progress from a JSON string in
 * PlayerPrefs, selects a chapter, and fills one of three state panels with its intel cost, rewards
 * or completion. Chapter state is an int shared with BossChapter: -1 locked, 0 intel for sale, 1
 * intel bought and mission playable, 2 defeated; Windows is indexed by that value. Enabling
 * reloads state, applies any pending boss defeat signalled by ComicController.PrefabName, picks
 * the first open chapter and plays an opening tween coroutine. Dismissing plays a closing tween
 * whose deactivation triggers OnDisable, which hands over to the NPC chat window. Buying intel and
 * defeating a boss both change gold in PlayerPrefs and save chapter data.
 */
using DG.Tweening;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class BossBattleUi : MonoBehaviour
{
    /// <summary>
    /// Parts shared by all states; Anims holds one object per objective index, and UpdateWindow
    /// shows only the one for the current chapter.
    /// </summary>
    [Serializable]
    public struct BasicPageInfo
    {
        public RectTransform Backing;
        public Text Suspect;
        public Text Name;
        public Text Location;
        public GameObject[] Anims;
    }
    /// <summary>
    /// Fields for the state 1 panel; DifficultyIcons turn blue up to the boss difficulty and grey
    /// after it.
    /// </summary>
    [Serializable]
    public struct PlayMissionInfo
    {
        public RectTransform Backing;
        public Text Reward;
        public Text SpyCard;
        public Text BluePrint;
        public Image[] DifficultyIcons;
        public Sprite BlueDifficultyIcon;
        public Sprite GreyDifficultyIcon;
    }

    public PowerSelectScreen PowerUpSelect;
    public BasicPageInfo BasicInfo;
    public Text CanBuyIntelCost;
    public Image CanBuyIntelButton;
    public Sprite GreenButton;
    public Sprite GreyButton;
    public RectTransform CanBuyIntelBacking;
    public PlayMissionInfo PayMission;
    public RectTransform MissionCompleteBacking;
    public Text GlobalGold;
    /// <summary>
    /// One panel per chapter state, indexed 0 to 2 by BossChapter.State; a state of -1 hides them
    /// all.
    /// </summary>
    public GameObject[] Windows;
    /// <summary>
    /// Read by fixed index 0, 1 and 2 in LoadChapterData, SaveChapterData and OnEnable, so it needs
    /// at least three chapters in this order.
    /// </summary>
    public BossChapter[] Chapters;
    public RectTransform[] NavButtons;

    public RectTransform RedBorder;
    public GameObject MainBackground;
    public GameObject BossDefeatedWindow;
    public CanvasGroup MainScreenGroup;
    public CanvasGroup BottomPanelGroup;
    public CanvasGroup ButtonsPanelGroup;
    public CanvasGroup Bars;
    public HqHUD Hq;
    public NPCChatWindow ChatWindow;
    public MenuTriggerDetection Larry;
    /// <summary>
    /// Chat lines picked at random in OnDisable, depending on whether intel was bought during this
    /// opening of the window.
    /// </summary>
    public TranslationManager.TranslationType[] BoughtChatText;
    public TranslationManager.TranslationType[] NotBoughtChatText;
    public Spy[] AllSpys;
    public LarryPopUpIcon LarryPopUp;
    public WhiteFlashAnimation WhiteFlash;

    /// <summary>
    /// Y position given to Chapters[2] in OnEnable once its icon shows an unlocked sprite.
    /// </summary>
    private float GoblinUnlockedYPos = 577.0f;
    /// <summary>
    /// Zero means the layout sizes have not been captured yet; OnEnable records them once so the
    /// open and close tweens return to them.
    /// </summary>
    private Vector2 sizeOriginRedBorder = Vector2.zero;
    private Vector2[] sizeOriginNavButtons;

    /// <summary>
    /// Chapter shown in the panels; set by SetCurrentChapter, OnEnable and SelectTab, and read by
    /// the purchase, reward and level methods.
    /// </summary>
    private BossChapter currentChapter;
    /// <summary>
    /// Cleared on every OnEnable and set by BuyIntel, so it covers only the current opening of the
    /// window.
    /// </summary>
    private bool bought = false;

    /// <summary>
    /// Reloads saved state and matches ComicController.PrefabName to a chapter: the completed-game
    /// comic maps to the last chapter, any other name to the chapter whose ComicName equals it.
    /// With showBossDefeat, PrefabName is reset to the intro comic before OnBossDefeated runs, so a
    /// later enable does not grant the reward again. If no name matches, currentChapter keeps its
    /// previous value.
    /// </summary>
    private void SetCurrentChapter(bool showBossDefeat = false)
    {
        LoadChapterData();
        bool foundActive = false;

        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        if (ComicController.PrefabName == "Comic6_CompletedGame")
        {
            currentChapter = Chapters[Chapters.Length - 1];
            AtlasFixup.SetSprite(Chapters[Chapters.Length - 1].Icon, Chapters[Chapters.Length - 1].Active);
            if (showBossDefeat == true)
            {
                ComicController.PrefabName = "Comic1_Intro";
                OnBossDefeated();
            }
            foundActive = true;
        }
        else
        {
            for (int i = 0; i < Chapters.Length; i++)
            {
                if (ComicController.PrefabName == Chapters[i].ComicName)
                {
                    currentChapter = Chapters[i];
                    AtlasFixup.SetSprite(Chapters[i].Icon, Chapters[i].Active);
                    if (showBossDefeat == true)
                    {
                        ComicController.PrefabName = "Comic1_Intro";
                        OnBossDefeated();
                    }

                    foundActive = true;
                }
            }
        }
    }

    /// <summary>
    /// Reloads chapter data, then reports whether any chapter is in state 0, that is, has intel for
    /// sale.
    /// </summary>
    public bool CurrentBossAvailableToBuy()
    {
        SetCurrentChapter();
        for (int i = 0; i < Chapters.Length; i++)
        {
            if(Chapters[i].State == 0)
            {
                return true;
            }
        }
        return false; 
    }

    /// <summary>
    /// Returns the intel cost of the first chapter in state 0, in array order; with none for sale
    /// it falls back to the cost of currentChapter as left by SetCurrentChapter or an earlier
    /// selection.
    /// </summary>
    public int CoinsForBossIntel()
    {
        SetCurrentChapter();
        for (int i = 0; i < Chapters.Length; i++)
        {
            if (Chapters[i].State == 0)
            {
                return Chapters[i].BossInfo.IntelCost;
            }
        }
        return currentChapter.BossInfo.IntelCost;
    }

    private void OnEnable()
    {
        // Capturing only once matters: ShrinkAnimation leaves the border at height 400, so
        // capturing on a later enable would store the collapsed size.
        if (sizeOriginRedBorder == Vector2.zero)
        {
            sizeOriginRedBorder = RedBorder.sizeDelta;

            sizeOriginNavButtons = new Vector2[NavButtons.Length];
            for (int i = 0; i < NavButtons.Length; i++)
            {
                sizeOriginNavButtons[i] = NavButtons[i].sizeDelta;
            }
        }

        LoadChapterData();
        // Cleared before SetCurrentChapter(true), which may apply a pending boss defeat and save
        // it.
        bought = false;
        SetCurrentChapter(true);

        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        // The first of the first three chapters in state 0 or 1 becomes the selection, e.g. states
        // 2, 1, -1 select Chapters[1]; if none qualifies, the chapter chosen by SetCurrentChapter
        // stays.
        if (Chapters[0].State == 0 || Chapters[0].State == 1)
        {
            currentChapter = Chapters[0];
            AtlasFixup.SetSprite(Chapters[0].Icon, Chapters[0].Active);
        }
        else if (Chapters[1].State == 0 || Chapters[1].State == 1)
        {
            currentChapter = Chapters[1];
            AtlasFixup.SetSprite(Chapters[1].Icon, Chapters[1].Active);
        }
        else if (Chapters[2].State == 0 || Chapters[2].State == 1)
        {
            currentChapter = Chapters[2];
            AtlasFixup.SetSprite(Chapters[2].Icon, Chapters[2].Active);
        }

        UpdateWindow();
        // Started by name, so the string must match the coroutine method name.
        StartCoroutine("GrowWindow");
        HqController.WindowOpen = true;

        // Chapters[2] is first placed at Chapters[1]'s y; only when its icon holds the Active or
        // InActive sprite rather than the locked one is its height set to 330 and its y to
        // GoblinUnlockedYPos.
        Chapters[2].transform.localPosition = new Vector3(Chapters[2].transform.localPosition.x, Chapters[1].transform.localPosition.y, Chapters[2].transform.localPosition.z);
        if (Chapters[2].Icon.sprite == Chapters[2].Active || Chapters[2].Icon.sprite == Chapters[2].InActive)
        {
            Chapters[2].GetComponent<RectTransform>().sizeDelta = new Vector2(Chapters[2].GetComponent<RectTransform>().sizeDelta.x, 330.0f);
            Chapters[2].transform.localPosition = new Vector3(Chapters[2].transform.localPosition.x, GoblinUnlockedYPos, Chapters[2].transform.localPosition.z);
        }
    }

    private void Update()
    {
        // Escape starts the same closing sequence as DismissWindow.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            DismissWindow();
        }
    }

    /// <summary>
    /// Runs once ShrinkAnimation deactivates the object and opens the NPC chat window with a random
    /// line; integer Random.Range excludes its upper bound, so the index stays within the array.
    /// </summary>
    private void OnDisable()
    {
        ChatWindow.NextButton.ObjectToEnable = null;
        if (bought)
        {
            ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(BoughtChatText[UnityEngine.Random.Range(0, BoughtChatText.Length)], ChatWindow.ChatText, false);
        }
        else
        {
            ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(NotBoughtChatText[UnityEngine.Random.Range(0, NotBoughtChatText.Length)], ChatWindow.ChatText, false);
                
        }
        ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(Larry.NameText);
        ChatWindow.SetPortraitSprite(Larry.Portrait);
        ChatWindow.gameObject.SetActive(true);
        ChatWindow.AnimateIn(true, false);
    }

    /// <summary>
    /// Every chapter with State 0 or more gets its InActive sprite first, so locked ones keep the
    /// lock icon; then the chosen one gets Active. An index at or past Chapters.Length keeps
    /// currentChapter and just re-highlights it.
    /// </summary>
    public void SelectTab(int index)
    {
        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();
        foreach (BossChapter chapter in Chapters)
        {
            if(chapter.State >= 0)
            {
                AtlasFixup.SetSprite(chapter.Icon , chapter.InActive);
            }
        }
        if (index < Chapters.Length)
        {
            currentChapter = Chapters[index];
        }
        AtlasFixup.SetSprite(currentChapter.Icon, currentChapter.Active);
        
        UpdateWindow();
    }

    /// <summary>
    /// Refreshes all panels for currentChapter; it must run after any state change, since it picks
    /// which Windows entry is active.
    /// </summary>
    public void UpdateWindow()
    {
        BasicInfo.Suspect.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.SUSPECT);
        BasicInfo.Name.text = TranslationManager.Singleton.GetTranslatedString(currentChapter.BossInfo.Name);
        BasicInfo.Location.text = TranslationManager.Singleton.GetTranslatedString(currentChapter.BossInfo.Location);

        // Killing the running tween and resetting scale keeps repeated punches from stacking into
        // a larger scale.
        BasicInfo.Backing.DOKill();
        BasicInfo.Backing.localScale = Vector3.one;
        BasicInfo.Backing.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 1, 1.0f);

        // Gold is read from PlayerPrefs on every refresh, so the label and button colour use the
        // latest saved total.
        int totalGold = PlayerPrefs.GetInt("TotalGold", 0);
        GlobalGold.text = totalGold.ToString();

        for(int i = 0; i < BasicInfo.Anims.Length ; i++)
        {
            BasicInfo.Anims[i].SetActive(false);
        }

        // Only the animation at the chapter's ObjectiveIndex stays on; that index must lie within
        // Anims.
        BasicInfo.Anims[currentChapter.ObjectiveIndex].SetActive(true);

        for (int i = 0; i < Windows.Length ; i++)
        {
            if (i == currentChapter.State)
            {
                Windows[i].SetActive(true);
            }
            else
            {
                Windows[i].SetActive(false);
            }
        }


        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>() ;

        switch (currentChapter.State)
        {
            case 0:
                CanBuyIntelCost.text = currentChapter.BossInfo.IntelCost.ToString();

                CanBuyIntelBacking.DOKill();
                CanBuyIntelBacking.localScale = Vector3.one;
                CanBuyIntelBacking.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 1, 1.0f);

                // Green only when affordable: cost 500 with 600 gold is green, with 400 grey;
                // BuyIntel checks the amount again anyway.
                if (currentChapter.BossInfo.IntelCost <= totalGold)
                {
                    AtlasFixup.SetSprite(CanBuyIntelButton, GreenButton);
                }
                else
                {
                    AtlasFixup.SetSprite(CanBuyIntelButton, GreyButton);
                }

                
                break;
            case 1:
                PayMission.Reward.text = currentChapter.BossInfo.GoldReward.ToString();
                // Copies the reward into the matching BossObjective so that objective holds the
                // same value shown here.
                ObjectiveController.Singleton.BossObjectives[currentChapter.ObjectiveIndex].BossGoldReward = currentChapter.BossInfo.GoldReward;

                // An assigned Spy counts as a reward of one card; an empty field shows zero.
                if(currentChapter.BossInfo.SpyCardReward == true)
                {
                    PayMission.SpyCard.text = "1";
                }
                else
                {
                    PayMission.SpyCard.text = "0";
                }
                PayMission.BluePrint.text = currentChapter.BossInfo.BluePrintReward.ToString();

                // The first Difficulty icons turn blue and the rest grey: Difficulty 2 with three
                // icons gives blue, blue, grey.
                for(int i = 0; i < PayMission.DifficultyIcons.Length; i++)
                {
                    if (i < currentChapter.BossInfo.Difficulty)
                    {
                        AtlasFixup.SetSprite(PayMission.DifficultyIcons[i], PayMission.BlueDifficultyIcon);
                    }
                    else
                    {
                        AtlasFixup.SetSprite( PayMission.DifficultyIcons[i], PayMission.GreyDifficultyIcon);
                    }
                }

                PayMission.Backing.DOKill();
                PayMission.Backing.localScale = Vector3.one;
                PayMission.Backing.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 1, 1.0f);
                break;
            case 2:
                MissionCompleteBacking.DOKill();
                MissionCompleteBacking.localScale = Vector3.one;
                MissionCompleteBacking.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 1, 1.0f);
                break;
        }
    }

    /// <summary>
    /// Reads the three chapters' states from one JSON string, casting its numbers to int. With no
    /// save, only the first chapter is for sale and the other two are locked, and ShowCinematic
    /// keeps its inspector value.
    /// </summary>
    public void LoadChapterData()
    {
        if (PlayerPrefs.HasKey("BossChapterData"))
        {
            JSONObject chapterData = JSONObject.Parse(PlayerPrefs.GetString("BossChapterData"));
            Chapters[0].SetState((int)chapterData.GetNumber("School"));
            Chapters[1].SetState((int)chapterData.GetNumber("RainbowFactory"));
            Chapters[2].SetState((int)chapterData.GetNumber("ChanaxInc"));

            Chapters[0].ShowCinematic = chapterData.GetBoolean("SchoolCinematic");
            Chapters[1].ShowCinematic = chapterData.GetBoolean("RainbowFactoryCinematic");
            Chapters[2].ShowCinematic = chapterData.GetBoolean("ChanaxIncCinematic");

        }
        else
        {
            Chapters[0].SetState(0);
            Chapters[1].SetState(-1);
            Chapters[2].SetState(-1);
        }
    }

    /// <summary>
    /// Writes the same keys LoadChapterData reads; renaming a key on one side alone would lose
    /// progress on the next load.
    /// </summary>
    public void SaveChapterData()
    {
        JSONObject chapterData = new JSONObject();
        chapterData.Add("School", Chapters[0].State);
        chapterData.Add("RainbowFactory", Chapters[1].State);
        chapterData.Add("ChanaxInc", Chapters[2].State);

        chapterData.Add("SchoolCinematic", Chapters[0].ShowCinematic);
        chapterData.Add("RainbowFactoryCinematic", Chapters[1].ShowCinematic);
        chapterData.Add("ChanaxIncCinematic", Chapters[2].ShowCinematic);

        PlayerPrefs.SetString("BossChapterData", chapterData.ToString());
    }

    /// <summary>
    /// Opening sequence of about 0.6 seconds; the nav buttons start at zero size and grow back to
    /// the sizes cached in OnEnable, so that capture must have run first.
    /// </summary>
    private IEnumerator GrowWindow()
    {
        MainScreenGroup.alpha = 0;
        BottomPanelGroup.alpha = 0;
        ButtonsPanelGroup.alpha = 0;

        for (int i = 0; i < NavButtons.Length; i++)
        {
            NavButtons[i].sizeDelta = Vector2.zero;
        }
        MainScreenGroup.DOFade(1, 0.3f);
        BottomPanelGroup.DOFade(1, 0.3f);

        // The border starts at height 400 and tweens to its cached size; ShrinkAnimation tweens it
        // back to 400.
        RedBorder.sizeDelta = new Vector2(sizeOriginRedBorder.x, 400);
        RedBorder.DOSizeDelta(sizeOriginRedBorder, 0.3f);
        Bars.DOFade(1, 0.1f);

        // Background and nav buttons appear only after the 0.3 second fade has finished.
        yield return new WaitForSeconds(0.3f);
        MainBackground.SetActive(true);

        for (int i = 0; i < NavButtons.Length; i++)
        {
            NavButtons[i].DOSizeDelta(sizeOriginNavButtons[i], 0.3f);
        }
        yield return new WaitForSeconds(0.05f);
        WhiteFlash.DoAnimation();
        yield return new WaitForSeconds(0.25f);

        ButtonsPanelGroup.DOFade(1, 0.3f);

    }

    /// <summary>
    /// Closing sequence; deactivating the object about 0.4 seconds in triggers OnDisable and with
    /// it the chat window.
    /// </summary>
    private IEnumerator ShrinkAnimation()
    {
        MainBackground.SetActive(false);
        ButtonsPanelGroup.DOFade(0, 0.3f);
        RedBorder.DOSizeDelta(new Vector2(sizeOriginRedBorder.x, 400), 0.3f);
        Bars.DOFade(0, 0.2f);

        yield return new WaitForSeconds(0.2f);

        MainScreenGroup.DOFade(0, 0.2f);
        BottomPanelGroup.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);

        gameObject.SetActive(false);
    }
    
    public void DismissWindow()
    {
        StartCoroutine("ShrinkAnimation");
        PowerUpSelect.gameObject.SetActive(false);
        HqController.WindowOpen = false;
    }

    public void ShowPowerUpSelect()
    {
        for (int i = 0; i < Windows.Length; i++)
        {
            Windows[i].SetActive(false);
        }
        PowerUpSelect.gameObject.SetActive(true);

        PowerUpSelect.ShowButtons();

        PowerUpSelect.RefreshData();
    }

    /// <summary>
    /// Prepares the global objective for the chosen boss and loads the in-game scene. The objective
    /// gets the chapter's ComicName, the name SetCurrentChapter compares against
    /// ComicController.PrefabName.
    /// </summary>
    public void PlayBossLevel()
    {
        BossObjective CurrentObjective = ObjectiveController.Singleton.BossObjectives[currentChapter.ObjectiveIndex];
        ObjectiveController.Singleton.ChapterIndex = currentChapter.ObjectiveIndex;
        ObjectiveController.Singleton.CurrentMissionLevel = 4;

        CurrentObjective.ComicName = currentChapter.ComicName;
        ObjectiveController.Singleton.CurrentObjective = CurrentObjective;

        Loading.Singleton.LoadLevel("MainInGame", false);
    }

    public void OnBossDefeated()
    {
        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        // A chapter with a follow-up opens it for sale; only a chapter without one grants the
        // trophy.
        if (currentChapter.ChapterToUnlock)
        {
            currentChapter.ChapterToUnlock.SetState(0);
            AtlasFixup.SetSprite(currentChapter.ChapterToUnlock.Icon, currentChapter.ChapterToUnlock.InActive);
        }

        if(currentChapter.ChapterToUnlock == null)
        {
            TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.INTEL_MASTER);
        }

        currentChapter.SetState(2);
        AtlasFixup.SetSprite(currentChapter.Icon, currentChapter.Active);
        currentChapter.ShowCinematic = false;

        // Missing keys start at zero, e.g. no saved gold and a reward of 300 stores 300.
        int totalGold = 0;
        if (PlayerPrefs.HasKey("TotalGold"))
        {
            totalGold = PlayerPrefs.GetInt("TotalGold");
        }
        totalGold += currentChapter.BossInfo.GoldReward;
        PlayerPrefs.SetInt("TotalGold", totalGold);

        int totalBp = 0;
        if (PlayerPrefs.HasKey("GoldBriefcases"))
        {
            totalBp = PlayerPrefs.GetInt("GoldBriefcases");
        }
        totalBp += currentChapter.BossInfo.BluePrintReward;
        PlayerPrefs.SetInt("GoldBriefcases", totalBp);

        // An assigned spy card reward is granted in the unequipped state.
        if (currentChapter.BossInfo.SpyCardReward) 
        {
            currentChapter.BossInfo.SpyCardReward.SetState(Spy.EquippedState.NOT_EQUIPPED);
        }

        Hq.UpdateHudValues();
        // Saving after the state changes above lets the next LoadChapterData see both the defeat
        // and the unlocked chapter.
        SaveChapterData();        
        // The tab index comes from BossInfo.Difficulty: Difficulty 1 selects Chapters[1], and a
        // value at or past Chapters.Length keeps the defeated chapter selected.
        SelectTab(currentChapter.BossInfo.Difficulty);
    }

    /// <summary>
    /// Spends IntelCost only when TotalGold exists and covers it: 600 gold and cost 500 leaves 100
    /// and moves the chapter to state 1; 400 gold gives -100 and nothing changes.
    /// </summary>
    public void BuyIntel()
    {
        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();
        if (PlayerPrefs.HasKey("TotalGold"))
        {
            int totalGold = PlayerPrefs.GetInt("TotalGold");

            totalGold -= currentChapter.BossInfo.IntelCost;

            if(totalGold >= 0)
            {
                bought = true;
                currentChapter.SetState(1);
                // Chapter state is saved before gold; UpdateWindow then switches to the state 1
                // panel.
                SaveChapterData();
                AtlasFixup.SetSprite(currentChapter.Icon, currentChapter.Active);
                PlayerPrefs.SetInt("TotalGold", totalGold);

                UpdateWindow();
                Hq.UpdateHudValues();
                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);

                // Each objective index from 0 to 2 also sets its own unlock flag in PlayerPrefs;
                // other indices set none.
                switch (currentChapter.ObjectiveIndex)
                {
                    case 0:
                        PlayerPrefs.SetInt("BrownUnlocked", 1);
                        break;
                    case 1:
                        PlayerPrefs.SetInt("MasamiUnlocked", 1);
                        break;
                    case 2:
                        PlayerPrefs.SetInt("GoblinUnlocked", 1);
                        break;
                }
            }
        }
    }
}
