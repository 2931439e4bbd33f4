/*
 * Drives the end-of-mission screens. MissionComplete takes one of two paths by objective type: a
 * boss chat window whose continue button loads a comic, or a tally of gems, spy cards, blueprints
 * and gold, shown after any stealth trophy display closes. ShowMissionTally fills the tally texts
 * from LootCollected and ObjectiveController, sums the gold into coinsValue and starts DoSequence
 * to punch each bar in turn. ShowMissionBonus and ShowMissionSelect fade the previous canvas out
 * and grow the shared Panel open, and ExitGame writes run results to PlayerPrefs and loads the
 * next scene. MissionCompleted and PauseMenu.Paused are set while these screens are up and cleared
 * on exit, and Update maps Escape onto the same steps.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using Boomlagoon.JSON;


/// This is the temporary mission complete UI
/// It is just a way that the user can go back to the main menu, it will have to change a little bit
/// when we have the game more fleshed out.
public class MissionCompleteUI : MonoBehaviour
{
	/// <summary>
	/// Panel heights for the grow animation: each screen first snaps Panel to CLOSED_SIZE_Y, then
	/// tweens it to OPEN_SIZE_Y over GROW_TIME, so every screen opens from 280 to 1280.
	/// </summary>
	private const float OPEN_SIZE_Y = 1280;
	private const float CLOSED_SIZE_Y = 280;
	private const float OPEN_SIZE_X = 1080;
	private const float CLOSED_SIZE_X = 150;
	private const float ICON_POS = 535;
	private const float GROW_TIME = 0.2f;
	private const float FADE_TIME = 0.2f;
	private const float PUNCH_TIME = 0.3f;
    /// <summary>
    /// Shared panel that both ShowMissionBonus and ShowMissionSelect resize, so only one of those
    /// screens should be growing it at a time.
    /// </summary>
    public RectTransform Panel;
	public RectTransform Glow;


	public static bool MissionCompleted = false; //Tracks whether the mission is complete, mainly for NPC AI

	public CanvasGroup HUD;
	public CanvasGroup ObjectivePopUp;
	public CanvasGroup MissionSelectContentCanvas;
	public CanvasGroup MissionSelectHeaderCanvas;
	public UnityEngine.UI.Image MissionImage;

	public CanvasGroup KeyCardBacking;

	public Text CoinsBonus;
	public Text CoinTotalText;
	public Text HUDCoinsText;
	public Text NumberCompletedLevels;
	public Text NumberOfNextMissionBonus;


	/// <summary>
	/// Indexed in step with the array from LootCollected.GetGemTotalRun, which must have at least
	/// GemValues.Length entries.
	/// </summary>
	public Text[] GemValues;

	public YourTurn MissionCompleteWinText;
	public MissionScreensBasic MissionSelect;

	public AudioClip WinMusic;
	public NPCChatWindow ChatWindow;

	public GameObject ParticleEffect;

	[Header("Mission Bonus")]
	public CanvasGroup MissionBonusCanvasGroup;
	public CanvasGroup MissionBonusContentCanvas;

	/// <summary>
	/// Slots the tracker image and reward coin move between. ShowMissionBonus indexes them by how
	/// many levels remain to the next reward, and its reset callback uses slots 0 and 3, so the
	/// array needs at least four entries.
	/// </summary>
	public Transform[] RewardPositions;
	public GameObject RewardCoin;
	public Image TrackerImage;
	public Sprite[] TrackerPortraits;


	[Header("Mission Tally")]
	public CanvasGroup MissionTallyCanvasGroup;
	public Text MissionCount;
	public Text Gold;
	public Text GoldReward;
	public Text GoldFound;
	public Text[] GemText;
	public Text[] GemIncreaseText;
	public Text SpyCardTotal;
	public Text BluePrintTotal;
	public Text SpyCardIncrease;
	public Text BluePrintIncrease;
	/// <summary>
	/// Tally rows punched by DoSequence in index order: 0 to 2 are coin rows, 3 to 6 gem rows, 7
	/// the spy card row and 8 the blueprint row.
	/// </summary>
	public RectTransform[] Bars;

	/// <summary>
	/// Backing sprites swapped in for empty tally rows: index 0 for gems, 1 for spy cards and 3 for
	/// blueprints.
	/// </summary>
	public Sprite[] ZeroCollectedImages;

	public Button ContinueButton;

	private bool ShowCinematic;

	/// <summary>
	/// Gold total shown on the tally and bonus screens. ShowMissionTally sets it, ShowMissionBonus
	/// may add the mission bonus and saves it as MissionGold, and ExitGame adds it to TotalGold.
	/// </summary>
	private int coinsValue;

	/// <summary>
	/// Opens the bonus screen. It shows this run's gem totals and the mission count, then moves the
	/// tracker toward the next reward slot. If GetMissionBonus reports a reward, the bonus is added
	/// to coinsValue right away and an animation carries the coin to the total.
	/// </summary>
	IEnumerator ShowMissionBonus()
	{
        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
		// PortraitIndex must be a valid index into TrackerPortraits.
		alphaFixup.SetSprite(TrackerImage, TrackerPortraits[PlayerStateController.Player.PortraitIndex]);

        MissionTallyCanvasGroup.DOFade(0, FADE_TIME).OnComplete(() => MissionTallyCanvasGroup.gameObject.SetActive(false));
        
		MissionBonusCanvasGroup.alpha = 1;
		MissionBonusCanvasGroup.blocksRaycasts = true;

		//Show Gum Gems
		int[] gemValue = LootCollected.Singleton.GetGemTotalRun();
		for (int i = 0; i < GemValues.Length; i++)
		{
			GemValues[i].text = gemValue[i].ToString();
		}
		//Show Amount of Completed Missions
		NumberCompletedLevels.text = ObjectiveController.Singleton.CurrentMissionLevel.ToString();

		int nextRewardLevel = 0;
		bool giveReward = false;
		// GetMissionBonus returns the bonus amount and, through its out parameters, the level of
		// the next reward and whether a reward is paid now.
		int missionReward = ObjectiveController.Singleton.GetMissionBonus(out nextRewardLevel, out giveReward);
		CoinsBonus.text = "+ " + missionReward.ToString();

		CoinTotalText.text = coinsValue.ToString();

		//Show Number to Next Mission Bonus
        NumberOfNextMissionBonus.text = nextRewardLevel.ToString(); 
		// The slot index is the number of levels left before the next reward. For example, a next
		// reward at level 6 while on level 5 places the tracker at slot 2 and then tweens it to
		// slot 1. On level 1 the tracker keeps its scene position.
		if (ObjectiveController.Singleton.CurrentMissionLevel > 1) {
            TrackerImage.transform.position = RewardPositions [nextRewardLevel - ObjectiveController.Singleton.CurrentMissionLevel + 1].position;
        }

		PauseMenu.Paused = true;
		// Snapping to the closed height first makes the grow tween start from the same size every
		// time.
		Panel.sizeDelta = new Vector2(Panel.sizeDelta.x, CLOSED_SIZE_Y);
		MissionBonusContentCanvas.alpha = 1;
		MissionBonusContentCanvas.blocksRaycasts = true;

		Panel.DOSizeDelta(new Vector2(Panel.sizeDelta.x, OPEN_SIZE_Y), GROW_TIME);
		TrackerImage.transform.DOMove(RewardPositions[nextRewardLevel - ObjectiveController.Singleton.CurrentMissionLevel].position, 0.8f);

		AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.GEM);

		// The short wait lets the panel finish growing before the reward animation starts.
		yield return new WaitForSeconds(0.2f);

		if (giveReward)
		{
			// coinsValue is updated before the animation plays, so the MissionGold save below
			// already holds the bonus. The next-reward number and bonus text are bumped by 3
			// levels and 50 gold for display only. For example, a 100 bonus due at level 3 shows
			// +150 and a next bonus at level 6.
			coinsValue += missionReward;
			nextRewardLevel += 3;
			missionReward += 50;
			Vector3 scaler = new Vector3(1.3f, 1.3f, 1.3f);
			Vector3 posOrigin = CoinsBonus.rectTransform.position;


            Sequence seq = DOTween.Sequence()
                .Append(CoinsBonus.rectTransform.DOScale(scaler * 2f, 0.4f))
                .Append(CoinsBonus.DOColor(Color.green, 0.4f))
                .AppendInterval(0.4f);
            // Moving the text to the last sibling draws the enlarged bonus on top of the other
            // panel children.
            CoinsBonus.rectTransform.SetAsLastSibling();
			// The tracker shrinks away, then the reward coin flies to the gold total; the total
			// and texts update only when the flight ends.
			seq.Append(TrackerImage.rectTransform.DOScale(0, 0.4f))
				.Append(RewardCoin.transform.DOMove(CoinTotalText.rectTransform.position, 0.5f))

				.OnComplete(() =>
				{
					AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_GOLD);

					CoinTotalText.text = coinsValue.ToString();
					CoinTotalText.rectTransform.DOPunchScale(scaler, 1);
					CoinTotalText.DOColor(Color.green, 0.5f).OnComplete(() =>
					{
						CoinTotalText.color = Color.white;
					});
					RewardCoin.transform.DOScale(0, 0.5f);
					CoinsBonus.color = Color.white;
					CoinsBonus.text = "+" + missionReward.ToString();
					NumberOfNextMissionBonus.text = nextRewardLevel.ToString();
					NumberOfNextMissionBonus.rectTransform.DOPunchScale(scaler, 1);

					//Grow Back to normal
					RewardCoin.transform.DOScale(1, 0).OnComplete(() =>
					{
						CoinsBonus.transform.localScale = Vector3.one;
						TrackerImage.transform.position = RewardPositions[3].position;
						TrackerImage.transform.localScale = Vector3.one;
						RewardCoin.transform.position = RewardPositions[0].position;
						RewardCoin.GetComponent<RectTransform>().DOPunchScale(scaler, 1);
						TrackerImage.GetComponent<RectTransform>().DOPunchScale(scaler, 1);
					});
				});
		}

        //Update PlayerPrefs
        PlayerPrefs.SetInt("MissionGold", coinsValue);

	}

	/// <summary>
	/// Hides the bonus canvas, saves the player's current health and tech points to PlayerPrefs,
	/// then snaps Panel closed and grows it open with the select content visible.
	/// </summary>
	IEnumerator ShowMissionSelect()
	{
		MissionBonusCanvasGroup.DOFade(0, FADE_TIME).OnComplete(() => MissionBonusCanvasGroup.gameObject.SetActive(false));
        MissionSelectHeaderCanvas.alpha = 1;
		MissionSelectHeaderCanvas.blocksRaycasts = true;
		PlayerPrefs.SetInt ("PlayerHealth", PlayerStateController.Player.CharacterHP.GetCurrentHealth ());
		PlayerPrefs.SetInt ("PlayerTP", PlayerStateController.Player.CurrentTechPoints);

		PauseMenu.Paused = true;
		Panel.sizeDelta = new Vector2(Panel.sizeDelta.x, CLOSED_SIZE_Y);
		MissionSelectContentCanvas.alpha = 1;
		MissionSelectContentCanvas.blocksRaycasts = true;

		Panel.DOSizeDelta(new Vector2(Panel.sizeDelta.x, OPEN_SIZE_Y), GROW_TIME);
		yield return new WaitForSeconds (GROW_TIME);
	}

	public void SetUpForStealth()
	{
	}

	/// <summary>
	/// Entry point when the objective is done. It switches to the chapter's music, where chapter
	/// indexes other than 0 to 2 keep the current track. It then records the character played and
	/// takes one of three paths: stealth trophy then tally, boss win, or tally at once.
	/// </summary>
	public void MissionComplete()
	{
		AudioControl.Singleton.ToggleBackingMusic(false);				
		switch (ObjectiveController.Singleton.ChapterIndex)
		{
			case 0:
				AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_SCHOOL, 0.5f);
				break;
			case 1:
				AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_FACTORY, 0.5f);
				break;
			case 2:
				AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_CHANAX, 0.5f);
				break;
		}
			
		UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
		this.gameObject.SetActive(true);

		//For Level Version
		JSONObject charactersPlayed = new JSONObject();
		// CharactersPlayed is a JSON object kept in PlayerPrefs. The first time, it is seeded with
		// four fixed names marked NotPlayed before the current CharacterName is marked Played;
		// later, only the current name is added.
		if (PlayerPrefs.HasKey("CharactersPlayed"))
		{
			charactersPlayed = JSONObject.Parse(PlayerPrefs.GetString("CharactersPlayed"));
			charactersPlayed.Add(PlayerPrefs.GetString("CharacterName"), "Played");
			PlayerPrefs.SetString("CharactersPlayed", charactersPlayed.ToString());
		}
		else
		{
			charactersPlayed.Add("Gumball", "NotPlayed");
			charactersPlayed.Add("Darwin", "NotPlayed");
			charactersPlayed.Add("Penny", "NotPlayed");
			charactersPlayed.Add("Anais", "NotPlayed");
			charactersPlayed.Add(PlayerPrefs.GetString("CharacterName"), "Played");
			PlayerPrefs.SetString("CharactersPlayed", charactersPlayed.ToString());
		}

		//Check for Player Spotted trophy
		if (!PlayerStateController.Player.PlayerSpotted && !(ObjectiveController.Singleton.CurrentObjective is BossObjective))
		{
			TrophyMenuInteraction.UnlockTrophy (TrophyMenuInteraction.TrophyType.SUPER_STEALTH);
			// The tally waits for the trophy reward display to close, via WaitForTrophy. The
			// coroutine is started by name, so renaming that method breaks this call without a
			// compile error.
			StartCoroutine ("WaitForTrophy");
		}
		else if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
		{
			PlayerStateController.Player.DummyFadeImage.DOKill();
			PlayerStateController.Player.DummyFadeImage.DOFade(1, PUNCH_TIME);

			MissionCompleted = true;
			BossObjective boss = (BossObjective)ObjectiveController.Singleton.CurrentObjective;
			ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString (boss.BossWin);
			alphaFixup.SetSprite(ChatWindow.Protrait, boss.Portrait);
		    ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString (boss.BossName);
			ChatWindow.gameObject.SetActive(true);
			ChatWindow.AnimateIn(false);
			// A boss win stores the boss gold as the run's gold here. ExitGame leaves that value
			// in place for boss objectives.
			PlayerPrefs.SetInt("MissionRunOverGold", boss.BossGoldReward);

			ComicController.PrefabName = boss.ComicName;
			ComicController.SceneOnCompletion = "GumballHQ";
			// Clearing listeners first means the continue button only loads the boss comic on this
			// path.
			ContinueButton.onClick.RemoveAllListeners();
			ContinueButton.onClick.AddListener(() => { LoadBossComic(); });
			PauseMenu.Paused = true;
		}
		else
		{
			MissionCompleteSetUP ();
		}

	}

	/// <summary>
	/// Common start of the tally path. It fades the player's dummy image in, marks the mission
	/// complete, pauses, replays the chapter music switch, and then shows the tally.
	/// </summary>
	void MissionCompleteSetUP ()
	{
		PlayerStateController.Player.DummyFadeImage.DOKill();
		PlayerStateController.Player.DummyFadeImage.DOFade(1, PUNCH_TIME);
		MissionCompleted = true;
		PauseMenu.Paused = true;
		// The null check guards the music switch, but ShowMissionTally below still reads
		// ObjectiveController.Singleton.
		if(ObjectiveController.Singleton)
		{
			switch (ObjectiveController.Singleton.ChapterIndex)
			{
				case 0:
					AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_SCHOOL, 0.5f);
					break;
				case 1:
					AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_FACTORY, 0.5f);
					break;
				case 2:
					AudioControl.Singleton.SwitchMusicTrack (AudioControl.MusicType.STEALTH_CHANAX, 0.5f);
					break;
			}
		}

		PlayerStateController.Player.PlayerSoundCont.PlayMissionComplete ();
		ShowMissionTally();
	}

	/// <summary>
	/// Polls once per frame until the trophy reward display closes, then runs the normal tally
	/// setup.
	/// </summary>
	IEnumerator WaitForTrophy () 
	{
		while (TrophyMenuInteraction.TrophyRewardShowing)
		{
			yield return null;
		}
		MissionCompleteSetUP ();
	}

	/// <summary>
	/// Hides the chat window and HUD, zooms the camera in and plays the win text and music. It then
	/// fills each tally row and computes the gold total before starting DoSequence.
	/// </summary>
	public void ShowMissionTally()
	{
		if (ChatWindow)
		{
			ChatWindow.gameObject.SetActive(false);
		}

		PlayerStateController.Player.GetComponent<CharacterAnimController>().Play("MissionComplete");
		ParticleEffect.SetActive(true);
		ParticleEffect.transform.position = PlayerStateController.Player.transform.position;
		

		MissionCompleteWinText.ShowYourTurn("Mission Complete", 2f);
		AudioControl.Singleton.PlayOneShot(WinMusic, 1f);

		HUD.DOFade(0, FADE_TIME);
		ObjectivePopUp.DOFade(0, FADE_TIME);
		KeyCardBacking.DOFade(0, FADE_TIME);
		Camera.main.DOOrthoSize(4, 0.8f);
	
		//Show Tally for Loot collected.
		int[] gemValue = LootCollected.Singleton.GetGemTotalRun(true);
		int[] gemTotalCurrent = LootCollected.Singleton.GetGemValuesCurrentMission();

		MissionCount.text = ObjectiveController.Singleton.CurrentMissionLevel.ToString();

		UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();

		// A gem row with zero in both this mission and the run total is blanked and gets its empty
		// sprite. Otherwise it shows the run total, plus a +count only when this mission found
		// some, which also sets MissionRunOverGem{i}.
		for (int i = 0; i < GemText.Length; i++)
		{
			if (gemValue[i] == 0 && gemTotalCurrent[i] == 0)
			{
				GemIncreaseText[i].text = string.Empty;
				GemText[i].text = string.Empty;
				alphaFixup.SetSprite(GemText[i].GetComponentInParent<Image>(), ZeroCollectedImages[0]);
			}
			else 
			{
				if (gemTotalCurrent[i] > 0)
				{
					GemIncreaseText[i].text = "+" + gemTotalCurrent[i].ToString();
					PlayerPrefs.SetInt("MissionRunOverGem" + i, 1);
				}
				else
				{
					GemIncreaseText[i].text = string.Empty;
				}
				GemText[i].text = gemValue[i].ToString();
			}
			
		}

		int SpyCardsCollected = LootCollected.Singleton.SpyCardCount;
		int spyCardsTotal = LootCollected.Singleton.SpyCardMissionRunTotal;
		// A boss objective adds one spy card and, below, one blueprint to this mission's count.
		if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
		{
			SpyCardsCollected += 1;
		}
	
		if (SpyCardsCollected == 0 && spyCardsTotal == 0)
		{
			SpyCardTotal.text = string.Empty;
			SpyCardIncrease.text = string.Empty;
			alphaFixup.SetSprite(SpyCardTotal.GetComponentInParent<Image>(), ZeroCollectedImages[1]);
		}
		else
		{
			if (SpyCardsCollected > 0)
			{
				SpyCardIncrease.text = "+" + SpyCardsCollected.ToString();
				PlayerPrefs.SetInt("MissionRunOverSpycard", 1);
				
			}
			else
			{
				SpyCardIncrease.text = string.Empty;
			}

			// The total shown is the run total plus this mission's count. For example, 5 earlier
			// cards plus 2 found now shows +2 and 7.
			SpyCardTotal.text = (spyCardsTotal + SpyCardsCollected).ToString();

		}
			
		int DiscCount = LootCollected.Singleton.DiscCount;

		int Blueprints = LootCollected.Singleton.DiscMissionRunTotal;
		int printPrevious = LootCollected.Singleton.BluePrintCount;
		int printTotalPrevious = LootCollected.Singleton.BluePrintMissionRunTotal;
		if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
		{
			printPrevious += 1;
		}
		
		if(printPrevious == 0 && printTotalPrevious == 0)
		{
			BluePrintTotal.text = string.Empty;
			BluePrintIncrease.text = string.Empty;
			alphaFixup.SetSprite(BluePrintTotal.GetComponentInParent<Image>(), ZeroCollectedImages[3]);
		}
		else
		{
			if(printPrevious > 0)
			{
				BluePrintIncrease.text = "+" + printPrevious.ToString();
				PlayerPrefs.SetInt("MissionRunOverBlueprint", 1);
			}
			else
			{
				BluePrintIncrease.text = string.Empty;
			}

			BluePrintTotal.text = (printTotalPrevious + printPrevious).ToString();

		}

		int gold = ObjectiveController.Singleton.CurrentObjective.GoldReward;
		GoldReward.text = "+" + gold.ToString()+ " " + TranslationManager.Singleton.GetTranslatedString (TranslationManager.TranslationType.REWARD);
			// For a boss the reward text is replaced by the boss gold reward.
			if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
			{
				GoldReward.text = "+" + ((BossObjective)ObjectiveController.Singleton.CurrentObjective).BossGoldReward.ToString()+ " " + TranslationManager.Singleton.GetTranslatedString (TranslationManager.TranslationType.REWARD);
			}
		coinsValue = LootCollected.Singleton.currentCoinCount;
		int goldCollected = LootCollected.Singleton.missionCoinCount;
		GoldFound.text = "+" + goldCollected.ToString()+ " " + TranslationManager.Singleton.GetTranslatedString (TranslationManager.TranslationType.FOUND);
		
		 // The total starts from the current coin count and adds the objective gold, plus the boss
		 // gold for a boss. For example, 120 coins, 50 objective gold and 200 boss gold give 370.
		 coinsValue+=gold;
		 if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
		 {
		 	coinsValue+=((BossObjective)ObjectiveController.Singleton.CurrentObjective).BossGoldReward;
		 }

		Gold.text = coinsValue.ToString();

		int[] missionTallying = new int[]
		{
			SpyCardsCollected, printPrevious
		};

		// Passes the spy card and blueprint counts so DoSequence can skip punching rows that
		// gained nothing.
		StartCoroutine("DoSequence", missionTallying);
	}


	/// <summary>
	/// Waits 4 seconds for the win text and camera zoom, stops the particles, fades the tally in,
	/// and then punches each bar with a sound. Gem rows are punched only if their second child's
	/// text is non-empty, which ShowMissionTally leaves blank for rows with nothing collected.
	/// </summary>
	private IEnumerator DoSequence(int[] counts)
	{
		int spycardCount = counts[0];
		int printCount = counts[1];

		yield return new WaitForSeconds(4);
		Vector3 scaler = new Vector3(0.4f, 0.4f, 0.4f);
		ParticleSystem[] particles = ParticleEffect.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in particles)
		{
			ps.Stop();
		}
		MissionTallyCanvasGroup.DOFade(1, PUNCH_TIME);
		for (int i = 0; i < Bars.Length; i++)
		{
			if (i < 3)//coins
			{
				Bars[i].DOPunchScale(scaler, 0.1f, 1, 1);
				yield return new WaitForSeconds(0.05f);
				AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_GOLD);
			}
			else if (i >= 3 && i < 7)//gems
			{
				if (Bars[i].transform.GetChild(1).GetComponent<Text>().text != string.Empty)
				{
					Bars[i].DOPunchScale(scaler, 0.1f, 1, 1);
					yield return new WaitForSeconds(0.05f);
					AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_GEM);
				}
			}
			else if (i == 7)//spycards
			{
				if (spycardCount > 0)
				{
					Bars[i].DOPunchScale(scaler, 0.1f, 1, 1);
					yield return new WaitForSeconds(0.05f);
					AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_SPECIAL);
				}
			}
			else if (i == 8)
			{
				if (printCount > 0)
				{
					Bars[i].DOPunchScale(scaler, 0.1f, 1, 1);
					yield return new WaitForSeconds(0.05f);
					AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_SPECIAL);
				}
			}

			yield return new WaitForSeconds(0.1f);
		}

		yield return null;
	}

	/// <summary>
	/// A stealth mission goes straight to ExitGame. A boss objective does nothing here, because its
	/// exit runs through LoadBossComic.
	/// </summary>
	public void ShowMissionSelectScreen()
	{
		if (GameTurnController.Singleton.StealthMission)
		{
			SetUpForStealth();
			ExitGame();
		}
		else if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective))
		{
			StartCoroutine("ShowMissionSelect");
		}
	}

	/// <summary>
	/// Started by name as a coroutine; boss objectives have no bonus screen.
	/// </summary>
	public void ShowMissionBonusScreen()
	{
		if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective))
		{
			StartCoroutine("ShowMissionBonus");
		}
	}


	
	/// <summary>
	/// ExitGame saves and starts loading its scene first; the ComicBook load is then requested
	/// right after.
	/// </summary>
	public void LoadBossComic()
	{
		ExitGame();
		Loading.Singleton.LoadLevel("ComicBook");
	}

	public void NextMission()
	{
	 
	}

	/// <summary>
	/// Adds MissionGold to TotalGold only when TotalGold already exists. Non-boss runs copy
	/// MissionGold into MissionRunOverGold. It then flags the run as over, destroys the objective
	/// controller, loads the next scene and clears the pause and completion flags.
	/// </summary>
	public void ExitGame()
	{
		//save game
		if (PlayerPrefs.HasKey("TotalGold"))
		{
			int total = PlayerPrefs.GetInt("TotalGold");
			total = total + PlayerPrefs.GetInt("MissionGold");
			PlayerPrefs.SetInt("TotalGold", total);
		}

		if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective))
		{
			PlayerPrefs.SetInt("MissionRunOverGold", PlayerPrefs.GetInt("MissionGold"));
		}

		PlayerPrefs.SetInt("MissionRunOver", 1);
        // The objective controller is destroyed before the level loads, so nothing after this line
        // reads ObjectiveController.Singleton.
        Destroy(ObjectiveController.Singleton.gameObject);
		if (ShowCinematic)
        {
            ComicController.PrefabName = "Comic9_CompletedHackatron";
            ComicController.SceneOnCompletion = "GumballHQ";
			Loading.Singleton.LoadLevel("ComicBook");
        }
        else
        {
            Loading.Singleton.LoadLevel("GumballHQ");
        }
		PlayerStateController.Player.PlayerSoundCont.PlayReturnToHQ();
		AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
		PauseMenu.Paused = false;
		MissionCompleted = false;

	}

	/// <summary>
	/// Checks the canvases' alpha for exactly 1, so a screen that is still fading in ignores Escape
	/// until its fade finishes.
	/// </summary>
	void Update()
	{
		if (Input.GetKeyUp (KeyCode.Escape))
		{
			if (!(ObjectiveController.Singleton.CurrentObjective is BossObjective))
			{
				// Escape steps through the screens by visibility: tally to bonus, then bonus or
				// select to exit. Boss wins show no tally: they go from their chat straight to the comic.
				if (MissionTallyCanvasGroup.alpha == 1)
				{
					ShowMissionBonusScreen();
				}
				else if (MissionBonusCanvasGroup.alpha == 1|| MissionSelectContentCanvas.alpha == 1)
				{
					ExitGame();
				}
			}
			else if (ObjectiveController.Singleton.CurrentObjective is BossObjective)
			{
				// For a boss, Escape does nothing until MissionComplete has set MissionCompleted.
				if (MissionCompleted)
				{
					LoadBossComic();
					PauseMenu.Paused = true;
				}
			}
		}
	}
}
