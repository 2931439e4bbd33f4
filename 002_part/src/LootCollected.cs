using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts what the player loots in a mission and moves the objective on. Coins start from the
/// run's carried "MissionGold"; spy cards, blueprints and discs keep their run totals in PlayerPrefs
/// (cleared by ObjectiveController at the end of a run).
/// </summary>
public class LootCollected : MonoBehaviour
{
    public static LootCollected Singleton;

    public enum LootType
    {
        BRIEFCASE,
        COIN,
        GEM_ATT,
        GEM_DEF,
        GEM_TP,
        GEM_HP,
        KEY_CARD,
        BLUEPRINT,
        SPYCARD,
        DISC
    }

    // Gem order of the arrays and of the tally screens; matches Gem.GemType.
    static readonly string[] gemPrefNames = { "Gem_Att", "Gem_Def", "Gem_Tp", "Gem_Hp" };

    public MissionCompleteUI MissionComplete;
    public ObjectivePopUp PopUp;
    public Text CoinText;

    [Header("Loot icon targets")]
    public Transform ObjectiveTarget;
    public Transform CoinTarget;
    public Transform[] GemTargets;
    public Transform KeyCardTarget;
    public Transform SpyCardTarget;
    public Transform BluePrintTarget;
    public Transform DiscTarget;
    public Transform PulseParent;

    public int currentCoinCount;
    public int missionCoinCount;

    public int SpyCardCount;
    public int SpyCardMissionRunTotal;
    public int BluePrintCount;
    public int BluePrintMissionRunTotal;
    public int DiscCount;
    public int DiscMissionRunTotal;

    int[] gemsCurrentMission = new int[4];
    bool gemsAddedToRun;
    int objectiveCount;
    bool objectiveComplete;

    // Gems found in the earlier missions of this run. The run lasts as long as its
    // ObjectiveController, so a new controller starts a new total.
    static int[] gemRunTotal = new int[4];
    static ObjectiveController gemRunOwner;

    void Awake()
    {
        Singleton = this;

        currentCoinCount = PlayerPrefs.GetInt("MissionGold", 0);
        missionCoinCount = 0;

        SpyCardMissionRunTotal = PlayerPrefs.GetInt("SpyCardMissionRunTotal", 0);
        BluePrintMissionRunTotal = PlayerPrefs.GetInt("BluePrintMissionRunTotal", 0);
        DiscMissionRunTotal = PlayerPrefs.GetInt("DiscMissionRunTotal", 0);

        UpdateCoinText();
    }

    void OnDestroy()
    {
        // Leaving for the next mission (or a retry) adds this mission's finds to the run totals; at
        // the end of the run the controller is gone and the totals are deleted.
        if (ObjectiveController.Singleton)
        {
            PlayerPrefs.SetInt("SpyCardMissionRunTotal", SpyCardMissionRunTotal + SpyCardCount);
            PlayerPrefs.SetInt("BluePrintMissionRunTotal", BluePrintMissionRunTotal + BluePrintCount);
            PlayerPrefs.SetInt("DiscMissionRunTotal", DiscMissionRunTotal + DiscCount);
        }
        if (Singleton == this)
        {
            Singleton = null;
        }
    }

    public void IncrementLootValue(int value, LootType type)
    {
        switch (type)
        {
            case LootType.BRIEFCASE:
                IncrementObjective(value);
                break;
            case LootType.COIN:
                currentCoinCount += value;
                missionCoinCount += value;
                UpdateCoinText();
                break;
            case LootType.GEM_ATT:
            case LootType.GEM_DEF:
            case LootType.GEM_TP:
            case LootType.GEM_HP:
                int gem = type - LootType.GEM_ATT;
                gemsCurrentMission[gem] += value;
                BankGem(gem, value);
                break;
            case LootType.SPYCARD:
                SpyCardCount += value;
                // Read by HqController to show the new card on return.
                PlayerPrefs.SetInt("MissionRunOverSpycard", 1);
                break;
            case LootType.BLUEPRINT:
                BluePrintCount += value;
                break;
            case LootType.DISC:
                DiscCount += value;
                break;
        }
    }

    void IncrementObjective(int value)
    {
        if (objectiveComplete || !ObjectiveController.Singleton)
            return;

        Objective objective = ObjectiveController.Singleton.CurrentObjective;
        objective.IncrementCompletion(value);
        objectiveCount += value;

        GameObject icon = GameObject.FindGameObjectWithTag("ObjectiveSymbol");
        if (icon)
        {
            Text counter = icon.GetComponentInParent<Text>();
            if (counter)
                counter.text = objectiveCount + " / " + objective.NumberToCollect;
        }

        int numLeft = objective.NumberToCollect - objectiveCount;
        if (objective is FindAndDeliverObjective)
        {
            // Completion is checked by the receiver on delivery; here the player is told to deliver
            // once everything is carried.
            if (numLeft <= 0)
            {
                ObjectiveController.Singleton.SetUpSecondIcon();
                if (PopUp)
                    PopUp.ShowDeliverIntelPopUp();
            }
            else if (PopUp)
            {
                PopUp.ShowNumberLeftPopUp(numLeft, objective.NumberToCollect);
            }
        }
        else if (objective.CheckObjectiveComplete())
        {
            objectiveComplete = true;
            // The tutorial objective shows its own finish pop-up.
            if (!(objective is TutorialObjective))
                MissionComplete.MissionComplete();
        }
        else if (PopUp)
        {
            PopUp.ShowNumberLeftPopUp(numLeft, objective.NumberToCollect);
        }
    }

    /// <summary>
    /// The HUD counter the loot icon flies to, and the parent it flies under.
    /// </summary>
    public void SetTarget(LootType type, out Transform tweenEnd, out Transform pulseParent)
    {
        Transform target = null;
        switch (type)
        {
            case LootType.BRIEFCASE:
                target = ObjectiveTarget;
                if (!target)
                {
                    GameObject icon = GameObject.FindGameObjectWithTag("ObjectiveSymbol");
                    if (icon)
                        target = icon.transform;
                }
                break;
            case LootType.COIN:
                target = CoinTarget;
                break;
            case LootType.GEM_ATT:
            case LootType.GEM_DEF:
            case LootType.GEM_TP:
            case LootType.GEM_HP:
                int gem = type - LootType.GEM_ATT;
                if (GemTargets != null && gem < GemTargets.Length)
                    target = GemTargets[gem];
                break;
            case LootType.KEY_CARD:
                target = KeyCardTarget;
                break;
            case LootType.SPYCARD:
                target = SpyCardTarget;
                break;
            case LootType.BLUEPRINT:
                target = BluePrintTarget;
                break;
            case LootType.DISC:
                target = DiscTarget;
                break;
        }

        tweenEnd = target ? target : transform;
        pulseParent = PulseParent ? PulseParent : transform;
        // Collected key cards stay on screen, stacked on the key card backing.
        if (type == LootType.KEY_CARD && KeyCardTarget && KeyCardTarget.parent)
            pulseParent = KeyCardTarget.parent;
    }

    /// <summary>
    /// Takes stolen gold; false when there is none to take.
    /// </summary>
    public bool RemoveGold(int amount)
    {
        if (currentCoinCount <= 0)
            return false;

        currentCoinCount = Mathf.Max(0, currentCoinCount - amount);
        UpdateCoinText();
        return true;
    }

    /// <summary>
    /// Gems found in this run. With true, this mission's gems are added to the run first (once);
    /// the tally screens do that, the bonus screen after them reads the same total.
    /// </summary>
    public int[] GetGemTotalRun(bool addCurrentMission = false)
    {
        if (gemRunOwner != ObjectiveController.Singleton)
        {
            gemRunOwner = ObjectiveController.Singleton;
            gemRunTotal = new int[4];
        }
        if (addCurrentMission && !gemsAddedToRun)
        {
            gemsAddedToRun = true;
            for (int i = 0; i < gemRunTotal.Length; i++)
                gemRunTotal[i] += gemsCurrentMission[i];
        }
        return (int[])gemRunTotal.Clone();
    }

    public int[] GetGemValuesCurrentMission()
    {
        return (int[])gemsCurrentMission.Clone();
    }

    void BankGem(int gem, int value)
    {
        // The upgrade screen reads all four keys once Gem_Hp exists, so they are saved together.
        for (int i = 0; i < gemPrefNames.Length; i++)
        {
            int banked = PlayerPrefs.GetInt(gemPrefNames[i], 0);
            if (i == gem)
                banked += value;
            PlayerPrefs.SetInt(gemPrefNames[i], banked);
        }
    }

    void UpdateCoinText()
    {
        if (CoinText)
            CoinText.text = currentCoinCount.ToString();
    }
}
