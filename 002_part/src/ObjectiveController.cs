/*
 * Keeps one persistent controller that holds the mission's objective list and the objective
 * currently in play, and passes setup calls through to it. Awake registers the first instance,
 * zeroes the MissionGold preference and initialises every objective, while later instances destroy
 * their own GameObject. Callers choose the current objective first, because difficulty, icons and
 * mission start all act on CurrentObjective. OnDestroy of the registered instance clears the
 * mission preferences and resets each objective, and Update ticks the timer of timed objective
 * types each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveController : MonoBehaviour {

    public static ObjectiveController Singleton;
    public Objective[] AllObjectives;
    /// <summary>
    /// Parallel to AllObjectives: the prefab for AllObjectives[i] sits at Prefabs[i], so this array
    /// must be at least as long.
    /// </summary>
    public Objective[] Prefabs;

	public BossObjective[] BossObjectives;

    public Objective CurrentObjective;

    public enum Difficulty {
        EASY = 0,
        MEDIUM = 1,
        HARD = 2
    }

    public Difficulty CurrentDifficulty;
    public int CurrentMissionLevel;

    public Gadget[] AllGadgets;
    public int GadgetIndex = 0;

    public int ChapterIndex = 0;

    public int BaseRewardBonus = 50;

    void Awake() {
        //Check if instance already exists
        if (Singleton == null) {
            Singleton = this;
            PlayerPrefs.SetInt("MissionGold", 0);
            for (int i = 0; i < AllObjectives.Length; i++) {
				AllObjectives[i].InIt ();
            }

        }
        //If instance already exists and it's not this:
        else if (Singleton != this) {
            //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of an ObjectiveController.
            Destroy(gameObject);
        }
        //Sets this to not be destroyed when reloading scene
		DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Matches by reference against AllObjectives and returns the prefab at the same index, or null
    /// when the objective is not in the list, such as a spawned copy.
    /// </summary>
    public Objective FindPrefabFor(Objective o) {
        for (int i = 0; i < AllObjectives.Length; i++) {
            if (o == AllObjectives[i])
                return Prefabs[i];
        }
        return null;
    }

    /// <summary>
    /// The previous objective's GameObject is destroyed, and the new one is parented under this
    /// persistent object so it survives scene loads with it.
    /// </summary>
    public void SetCurrentObjective(Objective objective) {
        if (CurrentObjective != null)
        {
            Destroy(CurrentObjective.gameObject);
        }

        CurrentObjective = objective;
        CurrentObjective.transform.SetParent(transform);

        ResetObjectives ();
    }

    /// <summary>
    /// Unlike the overload above, this neither destroys the old objective nor reparents the new
    /// one.
    /// </summary>
    public void SetCurrentObjective(int objectiveIndex) {
        CurrentObjective = AllObjectives[objectiveIndex];

        ResetObjectives();
    }

	public void SetUpCollectionValues () {
		for (int i = 0; i < AllObjectives.Length; i++) {
			AllObjectives [i].SetCollectionValue ();
		}
	}

    public void SetUpDifficulty(Difficulty difficulty) {
        CurrentDifficulty = difficulty;
        CurrentObjective.GoldReward = CurrentObjective.GetGold(CurrentDifficulty);
    }

    public void SetUpIcon () {
        GameObject Icon = GameObject.FindGameObjectWithTag("ObjectiveSymbol");
        Icon.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(Icon.GetComponent<Image>(), CurrentObjective.ObjectiveIcon);

        Icon.GetComponentInParent<Text>().text = "0 / " + CurrentObjective.NumberToCollect;
    }

    public void SetUpSecondIcon () {
        // Uses the same tag as SetUpIcon, so it replaces the sprite on that same Image.
        GameObject SecondarySymbol = GameObject.FindGameObjectWithTag("ObjectiveSymbol");
        SecondarySymbol.GetComponentInParent<UIAlphaAtlasFixup>().SetSprite(SecondarySymbol.GetComponent<Image>(), CurrentObjective.SecondObjectiveIcon);
    }

    /// <summary>
    /// Rounds the mission level up to the next multiple of three and pays BaseRewardBonus per group
    /// of three; for level 4 the loop reaches 6, so nextLevelToBonus is 6 and the result is 50 * 2
    /// = 100 with giveReward false, while level 3 returns 50 with giveReward true.
    /// </summary>
    public int GetMissionBonus(out int nextLevelToBonus, out bool giveReward) {
        giveReward = false;
        int tempMissionLevel = CurrentMissionLevel;
        if (CurrentMissionLevel % 3 == 0) {
            giveReward = true;
        }
        for (; tempMissionLevel % 3 != 0; tempMissionLevel++)
        { }
        nextLevelToBonus = tempMissionLevel;
        return BaseRewardBonus * (tempMissionLevel/3);
    }

    public void BeginMission () {
        CurrentObjective.MissionStart();
    }

    public void ResetObjectives() {
        for (int i = 0; i < AllObjectives.Length; i++) {
            AllObjectives[i].transform.localPosition = Vector3.zero;
            AllObjectives[i].ResetObjective();
        }
    }
	
    public void UpdateObjectiveTranslations () {
        for (int i = 0; i < AllObjectives.Length; i++) {
            AllObjectives[i].SetObjectiveText();
        }
    }

    /// <summary>
    /// Only the registered instance clears state, so a duplicate removed in Awake leaves the
    /// mission data untouched.
    /// </summary>
    void OnDestroy() {
        if (Singleton == this)
        {
            PlayerPrefs.SetInt("MissionGold", 0);
            PlayerPrefs.DeleteKey("PlayerHealth");
            PlayerPrefs.DeleteKey("SpyCardMissionRunTotal");
            PlayerPrefs.DeleteKey("BluePrintMissionRunTotal");
            PlayerPrefs.DeleteKey("DiscMissionRunTotal");
            for (int i = 0; i < AllObjectives.Length; i++)
            {
                AllObjectives[i].Reset();
            }
            Singleton = null;
        }
    }

    void Update() {
        if (CurrentObjective) {
            if (CurrentObjective is FindAndDeliverTimedObjective) {
                ((FindAndDeliverTimedObjective)CurrentObjective).UpdateTimer();
            } else if (CurrentObjective is StinkBombObjective) {
                ((StinkBombObjective)CurrentObjective).UpdateTimer();
            }
        }
    }
}
