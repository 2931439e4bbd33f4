/*
 * Handles one mission option. SelectDetailsPage brings the option and the shared MissionButtons to
 * the front with a scale punch. SelectMission pushes the objective, mission level and difficulty
 * into ObjectiveController, and starts the game scene only when LoadMainGame is set.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MissionSelect : MonoBehaviour
{
    public GameObject MainParent, Clock;

    public int ObjectiveIndex;

    public Text MainText;
    public Text CoinValue;
    public Text NumberToCollect;
    public Text NumberToCollectSecond;
    public Image Icon;
    public Image IconSecond;
    
    public ObjectiveController.Difficulty Difficulty;

    public bool LoadMainGame;

    public Transform MissionButtons;

    public void SelectDetailsPage()
    {
        this.transform.SetAsLastSibling();
        MissionButtons.SetAsLastSibling();

        // Killing running tweens and resetting the scale first keeps repeated taps from stacking
        // punches.
        this.transform.DOKill();
        this.transform.localScale = Vector3.one;
        this.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
    }

    public void SelectMission()
    {
        ObjectiveController.Singleton.SetCurrentObjective(ObjectiveIndex);
        // Launching the game moves to the next mission level; otherwise the level restarts at 1.
        if (LoadMainGame)
            ObjectiveController.Singleton.CurrentMissionLevel++;
        else
            ObjectiveController.Singleton.CurrentMissionLevel = 1;
        ObjectiveController.Singleton.SetUpDifficulty(Difficulty);
        PauseMenu.Paused = false;
        if(LoadMainGame)
            Loading.Singleton.LoadLevel("MainInGame");
	}
}
