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
			if (this.Gadgets[i].StatUpgradeValues.CurrentLevel == -1)
			{
				this.Icons[i].Level.text = string.Empty;
				UnityEngine.UI.Image component = this.Icons[i].transform.FindChild("LockImage").GetComponent<UnityEngine.UI.Image>();
				component.gameObject.SetActive(true);
				this.Icons[i].GetComponent<UnityEngine.UI.Button>().enabled = false;
			}
			else
			{
				this.Icons[i].Level.text = SpyGadgetUpgrade.LevelTextForDisplay(this.Gadgets[i].StatUpgradeValues.CurrentLevel);
				TranslationManager.Singleton.SetFont(this.Icons[i].Level, true, -1);
				UnityEngine.UI.Image component2 = this.Icons[i].transform.FindChild("LockImage").GetComponent<UnityEngine.UI.Image>();
				component2.gameObject.SetActive(false);
				this.Icons[i].GetComponent<UnityEngine.UI.Button>().enabled = true;
			}
		}
		this.SetupStats(0);
	}

	public void SetupStats(int i = 0)
	{
		this.currentSelected = i;
		Vector3 punch = new Vector3(0.4f, 0.4f, 0.4f);
		UIAlphaAtlasFixup componentInParent = base.GetComponentInParent<UIAlphaAtlasFixup>();
		for (int j = 0; j < this.Icons.Length; j++)
		{
			componentInParent.SetSprite(this.Icons[j].Icon, this.Icons[j].NonSelectedSprite);
		}
		componentInParent.SetSprite(this.Icons[i].Icon, this.Icons[i].SelectedSprite);
		int num = this.Gadgets[i].StatUpgradeValues.MaxHealth;
		string text = string.Empty;
		if (num > 0)
		{
			text += "+";
		}
		if (num == 0)
		{
			num = Mathf.Abs(num);
		}
		this.Health.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Health.text = text + num;
		this.Health.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Health.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		num = this.Gadgets[i].StatUpgradeValues.MaxTechPoints;
		string text2 = string.Empty;
		if (num > 0)
		{
			text2 += "+";
		}
		if (num == 0)
		{
			num = Mathf.Abs(num);
		}
		this.TP.text = text2 + num;
		this.TP.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.TP.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.TP.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		num = this.Gadgets[i].StatUpgradeValues.Defense;
		text2 = string.Empty;
		if (num > 0)
		{
			text2 += "+";
		}
		if (num == 0)
		{
			num = Mathf.Abs(num);
		}
		this.Defense.text = text2 + num;
		this.Defense.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Defense.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Defense.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		num = this.Gadgets[i].StatUpgradeValues.AttackDamage;
		text2 = string.Empty;
		if (num > 0)
		{
			text2 += "+";
		}
		if (num == 0)
		{
			num = Mathf.Abs(num);
		}
		this.Attack.text = text2 + num;
		this.Attack.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		this.Attack.transform.parent.GetComponent<RectTransform>().DOPunchScale(punch, 0.2f, 1, 1f).OnComplete(delegate
		{
			this.Attack.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
		});
		AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.GADGET_SELECT);
	}

	public void SelectGadget()
	{
		PlayerStateController.Player.PlayerSoundCont.PlaySelectedSpyGadget();
		ObjectiveController.Singleton.GadgetIndex = this.currentSelected;
		Loading.Singleton.LoadLevel("MainInGame", false);
		MissionCompleteUI.MissionCompleted = false;
	}

	public void BossSelectGadget()
	{
		PlayerStateController.Player.PlayerSoundCont.PlaySelectedSpyGadget();
		ObjectiveController.Singleton.GadgetIndex = this.currentSelected;
	}

	private void Update()
	{
		RectTransform[] shines = this.Shines;
		for (int i = 0; i < shines.Length; i++)
		{
			RectTransform rectTransform = shines[i];
			rectTransform.Rotate(new Vector3(0f, 0f, 1f), -50f * Time.deltaTime);
		}
	}
}
