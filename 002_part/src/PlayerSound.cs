/*
 * Plays voice and effect clips for a player character through one shared audio channel. Each
 * category is an inspector-filled clip array, and each Play method picks one clip at random from
 * its array. The gadget clips are chosen by enum value instead. Every method ends in PlaySound, so
 * all playback goes through AudioControl.Singleton.
 */
using UnityEngine;
using System;

public class PlayerSound : MonoBehaviour 
{
    /// <summary>
    /// The numeric value of each member is used as an index into SpyGadget, so the clip order there
    /// must follow this declaration order.
    /// </summary>
    public enum SpyGadgetSound
    {
        BOMB,
        CONFUSION_CLOUD,
        POWER_SHIELD,
        SUPER_STEALTH,
        TECH_HACKER,
        TIME_BOMB,
        VANISH
    }

    public AudioClip[] TitleStartUp;
    public AudioClip[] Idle;
    public AudioClip[] StartMission;
    public AudioClip[] MissionComplete;
    public AudioClip[] MissionFailed;
    public AudioClip[] CombatAbility;
    public AudioClip[] SpyGadget;
    public AudioClip[] Celebration;
    public AudioClip[] Attack;
    public AudioClip[] GetHit;
    public AudioClip[] ReturnToHQ;
    public AudioClip SelectSpyGadget;

    public void PlayTitleStartUp()
    {
        // An empty array plays nothing, so categories can be left unfilled.
        if (TitleStartUp.Length > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so with three clips the
            // index is 0, 1 or 2.
            PlaySound(TitleStartUp[UnityEngine.Random.Range(0, TitleStartUp.Length)]);
        }
    }

    public void PlayStartMission()
    {
        if (StartMission.Length > 0)
        {
            PlaySound(StartMission[UnityEngine.Random.Range(0, StartMission.Length)]);
        }
    }

    public void PlayMissionComplete()
    {
        if (MissionComplete.Length > 0)
        {
            PlaySound(MissionComplete[UnityEngine.Random.Range(0, MissionComplete.Length)]);
        }
    }

    public void PlayMissionFailed()
    {
        if (MissionFailed.Length > 0)
        {
            PlaySound(MissionFailed[UnityEngine.Random.Range(0, MissionFailed.Length)]);
        }
    }

    public void PlayCombatAbility()
    {
        if (CombatAbility.Length > 0)
        {
            PlaySound(CombatAbility[UnityEngine.Random.Range(0, CombatAbility.Length)]);
        }
    }

    public void PlaySpyGadgetAbility(SpyGadgetSound soundType)
    {
        if (SpyGadget.Length > 0)
        {
            // The index is the enum's ordinal, not a random pick. For example, TIME_BOMB is 5, so
            // SpyGadget needs at least six entries for that sound.
            PlaySound(SpyGadget[(int) soundType]);
        }
    }

    public void PlayCelebration()
    {
        if (Celebration.Length > 0)
        {
            PlaySound(Celebration[UnityEngine.Random.Range(0, Celebration.Length)]);
        }
    }

    public void PlayAttack()
    {
        if (Attack.Length > 0)
        {
            PlaySound(Attack[UnityEngine.Random.Range(0, Attack.Length)]);
        }
    }

    public void PlayGetHit()
    {
        if (GetHit.Length > 0)
        {
            PlaySound(GetHit[UnityEngine.Random.Range(0, GetHit.Length)]);
        }
    }

    public void PlayIdle()
    {
        if (Idle.Length > 0)
        {
            PlaySound(Idle[UnityEngine.Random.Range(0, Idle.Length)]);
        }
    }

    public void PlayReturnToHQ()
    {
        if (ReturnToHQ.Length > 0)
        {
            PlaySound(ReturnToHQ[UnityEngine.Random.Range(0, ReturnToHQ.Length)]);
        }
    }

    public void PlaySelectedSpyGadget()
    {
        // This is a single clip with no emptiness check, so it is passed on exactly as assigned.
        PlaySound(SelectSpyGadget);
    }

    public void PlaySound (AudioClip clip)
    {
		// Every clip gets the same 2f argument.
		AudioControl.Singleton.PlayOneShot(clip, 2f);
	}
}
