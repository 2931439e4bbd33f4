/*
 * Drives a gadget-picking screen in which Gadgets and Icons are parallel arrays matched by index.
 * Each enable runs RefreshData, which locks or unlocks every icon from its gadget's upgrade level
 * and then calls SetupStats(0), so the first gadget is always shown as selected after a refresh.
 * SetupStats can also be called with another index, for example from the icon buttons. It swaps
 * icon sprites, writes the four stat bonuses with punch animations and stores the index in
 * currentSelected, which SelectGadget and BossSelectGadget later hand to ObjectiveController.
 */
using DG.Tweening;
using UnityEngine;

public class PowerSelectScreen : MissionScreensBasic
{
	public Gadget[] Gadgets;

	public GadgetUIIcon[] Icons;

	public RectTransform[] Shines;

	public UnityEngine.UI.Text Health;

	public UnityEngine.UI.Text TP;

	public UnityEngine.UI.Text Defense;

	public UnityEngine.UI.Text Attack;

	/// <summary>
	/// Index into Gadgets and Icons that was last passed to SetupStats; only the two select methods
	/// read it.
	/// </summary>
	private int currentSelected;

	protected override void OnEnable()
	{
		base.OnEnable();
		this.RefreshData();
	}

	public void RefreshData()
	{
		for (int i = 0; i < this.Gadgets.Length; i++)
		{
			// A CurrentLevel of -1 marks a locked gadget: it gets no level text, its lock overlay
			// is shown and its button is disabled so it can't be picked. Every icon needs a child
			// named LockImage, or the FindChild lookup finds nothing and the next call fails.
			if (this.Gadgets[i].StatUpgradeValues.CurrentLevel == -1)
			{
				this.Icons[i].Level.text = string.Empty;
				UnityEngine.UI.Image lockImage = this.Icons[i].transform.FindChild("LockImage").GetComponent<UnityEngine.UI.Image>();
				lockImage.gameObject.SetActive(true);
				this.Icons[i].GetComponent<UnityEngine.UI.Button>().enabled = false;
			}
			else
			{
				this.Icons[i].Level.text = SpyGadgetUpgrade.LevelTextForDisplay(this.Gadgets[i].StatUpgradeValues.CurrentLevel);
				TranslationManager.Singleton.SetFont(this.Icons[i].Level, true, -1);
				UnityEngine.UI.Image lockImage = this.Icons[i].transform.FindChild("LockImage").GetComponent<UnityEngine.UI.Image>();
				lockImage.gameObject.SetActive(false);
				this.Icons[i].GetComponent<UnityEngine.UI.Button>().enabled = true;
			}
		}
		this.SetupStats(0);
	}

	public void SetupStats(int i = 0)
	{
		this.currentSelected = i;
		Vector3 punch = new Vector3(0.4f, 0.4f, 0.4f);
		// Sprites are set through the UIAlphaAtlasFixup on a parent so each new sprite also gets
		// its alpha-split material, which means one must exist above this screen.
		UIAlphaAtlasFixup alphaFixup = base.GetComponentInParent<UIAlphaAtlasFixup>();
		for (int j = 0; j < this.Icons.Length; j++)
		{
			alphaFixup.SetSprite(this.Icons[j].Icon, this.Icons[j].NonSelectedSprite);
		}
		alphaFixup.SetSprite(this.Icons[i].Icon, this.Icons[i].SelectedSprite);
		// Positive values get a plus sign, and negatives keep the minus from the int-to-string
		// conversion: 5 shows "+5", -3 shows "-3" and 0 shows "0". The same pattern repeats for
		// TP, Defense and Attack.
		int statValue = this.Gadgets[i].StatUpgradeValues.MaxHealth;
		string healthSign = string.Empty;
		if (statValue > 0)
		{
			healthSign += "+";
		}
		if (statValue == 0)
		{
			statValue = Mathf.Abs(statValue);
		}
		// Scale is forced back to one before each punch so quick repeated selections don't stack
		// on a half-finished punch, and the completion callback restores it again.
		this.Health.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Health.text = healthSign + statValue;
		this.Health.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Health.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		statValue = this.Gadgets[i].StatUpgradeValues.MaxTechPoints;
		string sign = string.Empty;
		if (statValue > 0)
		{
			sign += "+";
		}
		if (statValue == 0)
		{
			statValue = Mathf.Abs(statValue);
		}
		this.TP.text = sign + statValue;
		this.TP.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.TP.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.TP.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		statValue = this.Gadgets[i].StatUpgradeValues.Defense;
		sign = string.Empty;
		if (statValue > 0)
		{
			sign += "+";
		}
		if (statValue == 0)
		{
			statValue = Mathf.Abs(statValue);
		}
		this.Defense.text = sign + statValue;
		this.Defense.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Defense.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Defense.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		statValue = this.Gadgets[i].StatUpgradeValues.AttackDamage;
		sign = string.Empty;
		if (statValue > 0)
		{
			sign += "+";
		}
		if (statValue == 0)
		{
			statValue = Mathf.Abs(statValue);
		}
		this.Attack.text = sign + statValue;
		this.Attack.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Attack.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Attack.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		// Plays on every call, including the automatic SetupStats(0) on each enable.
		AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.GADGET_SELECT);
	}

	public void SelectGadget()
	{
		PlayerStateController.Player.PlayerSoundCont.PlaySelectedSpyGadget();
		ObjectiveController.Singleton.GadgetIndex = this.currentSelected;
		// GadgetIndex is written before the level load is requested, and MissionCompleted is
		// cleared after that call.
		Loading.Singleton.LoadLevel("MainInGame", false);
		MissionCompleteUI.MissionCompleted = false;
	}

	public void BossSelectGadget()
	{
		PlayerStateController.Player.PlayerSoundCont.PlaySelectedSpyGadget();
		// Records the choice as SelectGadget does, but loads no scene and leaves MissionCompleted
		// unchanged.
		ObjectiveController.Singleton.GadgetIndex = this.currentSelected;
	}

	private void Update()
	{
		RectTransform[] shines = this.Shines;
		for (int i = 0; i < shines.Length; i++)
		{
			// Turns each shine about Z at 50 degrees per second in the negative direction; scaling
			// by deltaTime keeps the speed the same at any frame rate.
			shines[i].Rotate(new Vector3(0f, 0f, 1f), -50f * Time.deltaTime);
		}
	}
}
