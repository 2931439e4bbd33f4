/*
 * Drives the chapter select page: when enabled, it resets the selection UI and reads three
 * chapters' State values and the saved gold from PlayerPrefs to choose locked or unlocked
 * backings, cost text and a progress bar. It then starts an endless pulse tween on every button.
 * SetChapterIndex writes the chosen index to the ObjectiveController singleton and shows the
 * selected chapter label, which OnDisable hides again. The progress bar, portrait, unlock title
 * and TalkToLarryButton are shared by all the chapter checks in LoadChapterData, so the last block
 * that reaches them decides what they show.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Handles the button anims of the first (main) page of level select and loads the unlock state of each chapter
/// </summary>
public class ChapterSelectScreen : MissionScreensBasic
{
	public GameObject[] LockedImages;
	
	public Button[] ButtonComp;

	/// <summary>
	/// Update reads index 2 every frame, so this array needs at least three entries.
	/// </summary>
	public float[] StartTimes;

	public Sprite[] LockedBackingImages;

	public Sprite[] UnlockedBackingImages;

	public Text[] ChapterText;

	public Text[] LockedText;

	public TranslationManager.TranslationType[] InstructionText;

	public TranslationManager.TranslationType[] ChapterNames;

	public BossChapter[] BossChapters;

	public Text[] CostValues;

	public Text SelectedChapterIcon;

	public Text SelectChapterText;

	public Text SelectMissionText;

	public GameObject SelectMissionBacking;

	public Image ProgressImage;

	public Slider ProgressBar;

	public Sprite[] PortraitImages;

	public GameObject TalkToLarryButton;

	public Text UnlockTitle;

	private float elapsedTime;

	private bool startAnims = true;

	protected override void OnEnable()
	{
		base.OnEnable();
		startAnims = true;
		elapsedTime = 0f;
		// Clears any label left from an earlier visit; SetChapterIndex shows it again.
		SelectedChapterIcon.transform.parent.gameObject.SetActive(false);
		SelectMissionBacking.SetActive(true);
		LoadChapterData();
		for (int i = 0; i < Buttons.Length; i++)
		{
			RectTransform buttonTransform = Buttons[i].GetComponent<RectTransform>();
			// Killing existing tweens first stops a re-enable from stacking a second endless
			// pulse, and the reset makes every pulse run from scale 1 to 1.05 and back, one second
			// each way.
			buttonTransform.DOKill();
			buttonTransform.localScale = Vector3.one;
			buttonTransform.DOScale(1.05f, 1f).SetLoops(-1, LoopType.Yoyo);
		}
		// Stays white until SetChapterIndex switches it to SelectChapterText's colour.
		SelectMissionText.color = Color.white;
	}

	private void Update()
	{
		if (elapsedTime > StartTimes[2])
		{
			startAnims = false;
		}
	}

	/// <summary>
	/// Sets the ObjectiveController's chapter list to index
	/// </summary>
	public void SetChapterIndex(int index)
	{
		// ChapterNames must have an entry for this index, since the label text is looked up from
		// it next.
		ObjectiveController.Singleton.ChapterIndex = index;
		SelectedChapterIcon.text = TranslationManager.Singleton.GetTranslatedString(ChapterNames[index]);
		// Punches the label's parent by 0.2 for half a second, then sets its scale back to exactly
		// one when the tween completes.
		SelectedChapterIcon.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f)
			.OnComplete(delegate
		{
			SelectedChapterIcon.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		SelectedChapterIcon.transform.parent.gameObject.SetActive(true);
		SelectMissionText.color = SelectChapterText.color;
	}

	public void LoadChapterData()
	{
		UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
		// This is reset on every load because only the final chapter's branch changes the title.
		UnlockTitle.text = "Unlock Next Chapter";
		// A State of 0 or 1 shows a locked backing and this chapter's portrait; gold and the
		// BrownUnlocked flag then choose between cost progress and the talk button.
		if (BossChapters[0].State == 0 || BossChapters[0].State == 1)
		{
			int totalGold = PlayerPrefs.GetInt("TotalGold");
			alphaFixup.SetSprite(ButtonComp[0].gameObject.GetComponent<Image>(), LockedBackingImages[0]);
			alphaFixup.SetSprite(ProgressImage, PortraitImages[0]);
			// With 150 TotalGold, an IntelCost of 300 and no saved unlock, the cost reads 150/300
			// and the bar sits at 0.5. The division is only reached when gold is below the cost,
			// so a cost of 0 with non-negative gold never divides.
			if (totalGold < BossChapters[0].BossInfo.IntelCost && PlayerPrefs.GetInt("BrownUnlocked", 0) == 0)
			{
				CostValues[0].gameObject.SetActive(true);
				string goldShown = string.Empty;
				goldShown = ((totalGold >= BossChapters[0].BossInfo.IntelCost) ? BossChapters[0].BossInfo.IntelCost.ToString() : totalGold.ToString());
				CostValues[0].text = goldShown + "/" + BossChapters[0].BossInfo.IntelCost;
				ProgressBar.gameObject.SetActive(true);
				TalkToLarryButton.SetActive(false);
				ProgressBar.value = (float)totalGold / (float)BossChapters[0].BossInfo.IntelCost;
				ButtonComp[0].interactable = false;
			}
			else if (totalGold >= BossChapters[0].BossInfo.IntelCost || PlayerPrefs.GetInt("BrownUnlocked", 0) == 1)
			{
				// Enough gold or an unlock flag of 1 swaps the progress bar for the talk button.
				ProgressBar.gameObject.SetActive(false);
				TalkToLarryButton.SetActive(true);
			}
		}
		else if (BossChapters[0].State > 1)
		{
			// Above 1, the button gets its unlocked backing and becomes clickable.
			LockedText[0].text = string.Empty;
			alphaFixup.SetSprite(ButtonComp[0].gameObject.GetComponent<Image>(), UnlockedBackingImages[0]);
			ButtonComp[0].interactable = true;
		}
		// The next chapter's State controls the previous slot: at -1, ButtonComp[0] is locked,
		// shows ???? and the first instruction text, and CostValues[1] is hidden.
		if (BossChapters[1].State == -1)
		{
			LockedImages[0].SetActive(true);
			CostValues[1].gameObject.SetActive(false);
			ButtonComp[0].interactable = false;
			alphaFixup.SetSprite(ButtonComp[0].gameObject.GetComponent<Image>(), LockedBackingImages[0]);
			ChapterText[0].text = "????";
			LockedText[0].text = TranslationManager.Singleton.GetTranslatedString(InstructionText[0]);
			ButtonComp[0].interactable = false;
		}
		else if (BossChapters[1].State == 0 || BossChapters[1].State == 1)
		{
			// Runs only once chapter 0's State is above 0, and then overwrites any bar, portrait
			// and talk button state set by chapter 0's block.
			if (BossChapters[0].State > 0)
			{
				int totalGold = PlayerPrefs.GetInt("TotalGold");
				alphaFixup.SetSprite(ButtonComp[1].gameObject.GetComponent<Image>(), LockedBackingImages[1]);
				alphaFixup.SetSprite(ProgressImage, PortraitImages[1]);
				if (totalGold < BossChapters[1].BossInfo.IntelCost && PlayerPrefs.GetInt("MasamiUnlocked", 0) == 0)
				{
					CostValues[1].gameObject.SetActive(true);
					string goldShown = string.Empty;
					goldShown = ((totalGold >= BossChapters[1].BossInfo.IntelCost && PlayerPrefs.GetInt("MasamiUnlocked", 0) == 0) ? BossChapters[1].BossInfo.IntelCost.ToString() : totalGold.ToString());
					CostValues[1].text = goldShown + "/" + BossChapters[1].BossInfo.IntelCost;
					ProgressBar.gameObject.SetActive(true);
					TalkToLarryButton.SetActive(false);
					ProgressBar.value = (float)totalGold / (float)BossChapters[1].BossInfo.IntelCost;
				}
				else if (totalGold >= BossChapters[1].BossInfo.IntelCost || PlayerPrefs.GetInt("MasamiUnlocked", 0) == 1)
				{
					ProgressBar.gameObject.SetActive(false);
					TalkToLarryButton.SetActive(true);
				}
			}
		}
		else if (BossChapters[1].State > 1)
		{
			LockedText[1].text = string.Empty;
			alphaFixup.SetSprite(ButtonComp[1].gameObject.GetComponent<Image>(), UnlockedBackingImages[1]);
			ButtonComp[1].interactable = true;
		}
		// Same pattern one slot later; the instruction text appears only once chapter 1's State is
		// above 0.
		if (BossChapters[2].State == -1)
		{
			LockedImages[1].SetActive(true);
			CostValues[2].gameObject.SetActive(false);
			ButtonComp[1].interactable = false;
			alphaFixup.SetSprite(ButtonComp[1].gameObject.GetComponent<Image>(), LockedBackingImages[1]);
			ChapterText[1].text = "????";
			if (BossChapters[1].State > 0)
			{
				LockedText[1].text = TranslationManager.Singleton.GetTranslatedString(InstructionText[1]);
			}
			else
			{
				LockedText[1].text = string.Empty;
			}
		}
		else if (BossChapters[2].State == 0 || BossChapters[2].State == 1)
		{
			// This branch changes the title and portrait but sets no button backing.
			if (BossChapters[1].State > 0)
			{
				UnlockTitle.text = "Unlock Final Suspect";
				int totalGold = PlayerPrefs.GetInt("TotalGold");
				alphaFixup.SetSprite(ProgressImage, PortraitImages[2]);
				if (totalGold < BossChapters[2].BossInfo.IntelCost && PlayerPrefs.GetInt("GoblinUnlocked", 0) == 0)
				{
					CostValues[2].gameObject.SetActive(true);
					string goldShown = string.Empty;
					goldShown = ((totalGold >= BossChapters[2].BossInfo.IntelCost) ? BossChapters[2].BossInfo.IntelCost.ToString() : totalGold.ToString());
					CostValues[2].text = goldShown + "/" + BossChapters[2].BossInfo.IntelCost;
					ProgressBar.gameObject.SetActive(true);
					TalkToLarryButton.SetActive(false);
					ProgressBar.value = (float)totalGold / (float)BossChapters[2].BossInfo.IntelCost;
				}
				else if (totalGold >= BossChapters[2].BossInfo.IntelCost || PlayerPrefs.GetInt("GoblinUnlocked", 0) == 1)
				{
					ProgressBar.gameObject.SetActive(false);
					TalkToLarryButton.SetActive(true);
				}
			}
		}
		else if (BossChapters[2].State > 1)
		{
			// MoveInObjects[3] is hidden here when the final chapter's State is above 1, and below
			// while LarryTutorialComplete is still 0.
			MoveInObjects[3].gameObject.SetActive(false);
		}
		if (PlayerPrefs.GetInt("LarryTutorialComplete", 0) == 0)
		{
			MoveInObjects[3].gameObject.SetActive(false);
		}
	}

	private void OnDisable()
	{
		// Restores the defaults OnEnable sets, so the next enable starts with no chapter label.
		SelectMissionBacking.SetActive(true);
		SelectedChapterIcon.transform.parent.gameObject.SetActive(false);
	}
}
