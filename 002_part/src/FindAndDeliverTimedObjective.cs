using UnityEngine;
using UnityEngine.UI;


public class FindAndDeliverTimedObjective : FindAndDeliverObjective {
	public float SecsToCompleteEasy;
    public float SecsToCompleteMedium;
    public float SecsToCompleteHard;
	public bool MissionStarted;
	private float originalTime;
    public Text Timer;

	public override void MissionStart()
	{
        // A difficulty not listed here leaves originalTime at its previous value.
        switch (ObjectiveController.Singleton.CurrentDifficulty)
        {
            case ObjectiveController.Difficulty.EASY:
                originalTime = SecsToCompleteEasy;
                break;
            case ObjectiveController.Difficulty.MEDIUM:
                originalTime = SecsToCompleteMedium;
                break;
            case ObjectiveController.Difficulty.HARD:
                originalTime = SecsToCompleteHard;
                break;

        }     
  
		// The time is set first, then the receiver is placed, then the countdown starts.
		base.MissionStart ();
		Timer = PlayerStateController.Player.MissionTimer;
		Timer.gameObject.SetActive(true);
		MissionStarted = true;
	}
	/// <summary>
	/// Must be called every frame; it counts down by Time.deltaTime and stops while the game is
	/// paused.
	/// </summary>
	public void UpdateTimer()
	{
		if (MissionStarted && !PauseMenu.Paused)
		{
			originalTime -= Time.deltaTime;
			if (originalTime <= 0)
			{
                PlayerStateController.Player.MissionFailed();
			}

			originalTime = Mathf.Max(0, originalTime);

            if (Timer != null) {
                // Minutes and seconds, two digits each: 125.7 seconds shows as 02:05.
                Timer.text = TranslationManager.Singleton.GetTranslatedString(
                    TranslationManager.TranslationType.TIMED) + " " + Mathf.FloorToInt(originalTime / 60).ToString("00") + ":" + Mathf.FloorToInt(originalTime % 60).ToString("00");
            } else {
                // Without a timer label, the countdown stops.
                MissionStarted = false;
            }

		}
	}
}
