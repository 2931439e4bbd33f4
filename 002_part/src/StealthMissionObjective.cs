using UnityEngine;

public class StealthMissionObjective : CollectObjective
{
    public string CurrentMission;

    public GameObject StealthMap;

    public static int MissionNumber;
    // Use this for initialization
    public override void MissionStart()
    {
        numberCollected = 0;

        PauseMenu.Paused = false;

        // Every StealthMissionNode in the scene must be collected. With none in the scene the
        // target is zero, so the objective is met straight away.
        StealthMissionNode[] nodes = GameObject.FindObjectsOfType<StealthMissionNode>();

        NumberToCollect = nodes.Length;

        // Gold is paid only on the first success. The key saved on completion marks this mission
        // as already rewarded, and the reward drops to zero.
        if(PlayerPrefs.HasKey("Stealth_" + CurrentMission))
        {
            GoldReward = 0;
        }
    }

    public override bool CheckObjectiveComplete()
    {
        if (numberCollected == NumberToCollect)
        {
            //Stop all enemies from rotating
            foreach (EnemyStateController enemy in GameTurnController.Singleton.Enemies)
            {
                enemy.EnemyFreeze = true;
            }

            numberCollected = 0;
            if (!PlayerPrefs.HasKey("Stealth_" + CurrentMission))
                PlayerPrefs.SetInt("Stealth_" + CurrentMission, GoldReward);

            return true;
        }
        return false;
    }
}
