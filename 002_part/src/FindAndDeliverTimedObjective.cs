/*
 * Adds a countdown to the find-and-deliver objective. MissionStart picks the time limit for the
 * current difficulty, runs the base placement and shows the player's mission timer. Each
 * UpdateTimer call while unpaused subtracts the frame's delta time, fails the mission at zero and
 * writes the remaining time as minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;


public class FindAndDeliverTimedObjective : FindAndDeliverObjective {
	public float SecsToCompleteEasy;
    public float SecsToCompleteMedium;
    public float SecsToCompleteHard;
	public bool MissionStarted;
	private float timeLeft;
    public Text Timer;

	public override void MissionStart()
	{
        // A difficulty not listed here leaves timeLeft at its previous value.
        switch (ObjectiveController.Singleton.CurrentDifficulty)
        {
            case ObjectiveController.Difficulty.EASY:
                timeLeft = SecsToCompleteEasy;
                break;
            case ObjectiveController.Difficulty.MEDIUM:
                timeLeft = SecsToCompleteMedium;
                break;
            case ObjectiveController.Difficulty.HARD:
                timeLeft = SecsToCompleteHard;
                break;

        }     
  
		base.MissionStart ();
		Timer = PlayerStateController.Player.MissionTimer;
		Timer.gameObject.SetActive(true);
		MissionStarted = true;
	}
	public void UpdateTimer()
	{
		if (MissionStarted && !PauseMenu.Paused)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0)
			{
                PlayerStateController.Player.MissionFailed();
			}

			// Clamping keeps the display from showing negative time.
			timeLeft = Mathf.Max(0, timeLeft);

            if (Timer != null) {
                // For example, 125.7 seconds left shows as 02:05 after the translated label.
                Timer.text = TranslationManager.Singleton.GetTranslatedString(
                    TranslationManager.TranslationType.TIMED) + " " + Mathf.FloorToInt(timeLeft / 60).ToString("00") + ":" + Mathf.FloorToInt(timeLeft % 60).ToString("00");
            } else {
                // Without a timer text, the countdown stops updating.
                MissionStarted = false;
            }

		}
	}
}
