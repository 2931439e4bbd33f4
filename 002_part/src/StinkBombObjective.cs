/*
 * A collect objective with a time limit. MissionStart picks the limit from the current difficulty
 * and shows the player's timer. UpdateTimer counts it down while the mission runs and the game is
 * not paused, shows it as minutes and seconds, and at zero places the stink effect on the player
 * and fails the mission. ResetObjective stops the effect and takes it back.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StinkBombObjective : CollectObjective
{
    public float SecsToCompleteEasy;

    public float SecsToCompleteMedium;

    public float SecsToCompleteHard;

    public bool MissionStarted = false;

    float timeLeft;

    public Text Timer;

    public ParticleSystem StinkEffect;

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
        
        // The time limit is chosen before the base start runs.
        base.MissionStart();
        Timer = PlayerStateController.Player.MissionTimer;
        Timer.gameObject.SetActive(true);
        MissionStarted = true;
    }

    public override void ResetObjective()
    {
        base.ResetObjective();
        // A retry starts the timer again at MissionStart; the stink effect comes back from the
        // player before that player is unloaded.
        MissionStarted = false;
        StinkEffect.Stop();
        StinkEffect.transform.SetParent(transform);
    }

    public void UpdateTimer()
    {
        if (MissionStarted && !PauseMenu.Paused)
        {
            timeLeft -= Time.deltaTime;

            // MissionFailed is called on each call that finds the time at or below zero while the
            // mission is still running.
            if (timeLeft <= 0)
            {
                StinkEffect.transform.SetParent(PlayerStateController.Player.transform);
                StinkEffect.transform.position = PlayerStateController.Player.transform.position;
                StinkEffect.Play();
                PlayerStateController.Player.MissionFailed();
            }

            // Clamped so the displayed time never goes below zero.
            timeLeft = Mathf.Max(0f, timeLeft);

            if (Timer != null)
            {
                // Example: 125 seconds left shows as 02:05.
                Timer.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.TIMED) + " " + Mathf.FloorToInt(timeLeft / 60).ToString("00") + ":" + Mathf.FloorToInt((timeLeft % 60)).ToString("00");
            }
            else
            {
                // Without a timer text the countdown stops.
                MissionStarted = false;
            }
        }

    }
}
