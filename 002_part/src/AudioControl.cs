/*
 * Keeps one persistent audio player across scenes that plays sound effects and cross-fades
 * background music between two sources. The first instance to run Start becomes Singleton, loads
 * the saved volumes, and survives scene loads; any later instance destroys itself. Music is
 * cross-faded between two sources. SwitchMusicTrack loads and starts the new clip on whichever
 * source is silent, then FadeTracks swaps the volumes and flips secondaryActive. Fades wait until
 * switchTime, which PlayOneShot(AudioClip) pushes out to the end of the longest clip it has
 * played. The volume settings are written back to PlayerPrefs when the singleton is destroyed.
 */
using UnityEngine;
using System.Collections;

public class AudioControl : MonoBehaviour {

	/// <summary>
	/// Each value selects a clip field (or a random entry of a clip array) in
	/// PlayOneShot(SoundType).
	/// </summary>
	public enum SoundType
	{
		LOOT,
		HIT,
		FOOD,
		WAIT,
		COIN,
        BRIEFCASE,
        ARROW,
        BUTTON,
        YAY,
        SPECIAL_LOOT,
        NPC,
        ENEMY_SCAN,
        ENEMY_ALERT,
        ENEMY_SPOT,
        GEM,
        GADGET_SELECT,
        MISSION_START,
        SUB_OBJECTIVE,
        PURCHASE,
        PICKUP,
        MISS,
        DOOR_OPEN,
        DOOR_CLOSE,
        CRIT,
        MAJOR_UPGRADE,
        MINOR_UPGRADE,
        TALLY_GOLD,
        TALLY_GEM,
        TALLY_SPECIAL
	};

    public enum MusicType
    {
        NONE,
        MENU,
        STEALTH_SCHOOL,
        STEALTH_FACTORY,
        STEALTH_CHANAX,
        COMBAT_SCHOOL,
        COMICS
    };
    
    /// <summary>
    /// AudioSourceOBJ and SecondarySource are the two music sources; at any time one is audible and
    /// the other is silent or fading out, as tracked by secondaryActive.
    /// </summary>
    public AudioSource AudioSourceOBJ;
    public AudioSource SecondarySource;
    public AudioSource OneShotAudioSource;
    /// <summary>
    /// Resource paths passed to Resources.Load, indexed by MusicType order minus one: MENU uses
    /// index 0 and COMICS uses index 5, so at least six entries are needed.
    /// </summary>
    public string[] MusicSoundNames;
    public AudioClip[] LootSounds;
    public AudioClip[] HitSounds;
    public AudioClip FoodSound;
    public AudioClip WaitSound;
    public AudioClip[] CoinSounds;
    public AudioClip[] BriefCaseSound;
    public AudioClip[] ArrowSounds;
    public AudioClip[] Button;
    public AudioClip YAY;
    public AudioClip SpecialLoot;
    public AudioClip NPCChat; 
    public AudioClip EnemyScan;
    public AudioClip EnemySpot;
    public AudioClip EnemyAlert;
    public AudioClip GemSound;
    public AudioClip[] GadgetSelect;
    public AudioClip MissionStart;
    public AudioClip SubObjective;
    public AudioClip Purchase;
    public AudioClip PickUp;
    public AudioClip MissSound;
    public AudioClip DoorOpen;
    public AudioClip DoorClose;
    public AudioClip CritSound;
    public AudioClip UnlockGadget;
    public AudioClip UpgradeStat;
    public AudioClip TallyGold;
    public AudioClip TallyGem;
    public AudioClip TallySpecial;
    /// <summary>
    /// When true, the next SwitchMusicTrack restarts the track even if the type and clip are
    /// unchanged. The flag is then cleared.
    /// </summary>
    public bool NewMission;

    public static AudioControl Singleton;

    /// <summary>
    /// False means AudioSourceOBJ is the audible music source; true means SecondarySource is. Only
    /// FadeTracks flips it, and only when the fade finishes.
    /// </summary>
    private bool secondaryActive = false;
    /// <summary>
    /// Starts at MENU, so a first request for MENU returns early unless NewMission is set.
    /// </summary>
    private MusicType currentMusicType = MusicType.MENU;
    float maxMusicVolume = 1;
    float maxSFXVolume = 1;
    /// <summary>
    /// Game time before which music fades must not begin, so that clip one-shots finish first.
    /// </summary>
    private float switchTime = 0;
    /// <summary>
    /// The running FadeTracks coroutine, kept so that a new switch can stop it.
    /// </summary>
    private Coroutine fade;

    /// <summary>
    /// Lazily loaded music clips. SwitchMusicTrack sets some of them to null when switching so that
    /// unused tracks are not held.
    /// </summary>
    private AudioClip menu;
    private AudioClip school;
    private AudioClip factory;
    private AudioClip chanax;
    private AudioClip combat;
    private AudioClip comics;

	void Start () {

        // Duplicate instances, for example from reloading a scene that contains this object, find
        // Singleton already set and destroy themselves. Only the first instance keeps state.
        if (Singleton == null)
        {
            Singleton = this;
            // If no value has been saved yet, GetFloat returns the default of 1, which is full
            // volume.
            maxMusicVolume = PlayerPrefs.GetFloat("MaxMusicVolume", 1);
            AudioSourceOBJ.volume = maxMusicVolume;
            maxSFXVolume = PlayerPrefs.GetFloat("MaxSFXVolume", 1);
            OneShotAudioSource.volume = maxSFXVolume;

            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this.gameObject);
           
        }
	}

    public void SetSFXVolume(float volume)
    {
        maxSFXVolume = volume;
        OneShotAudioSource.volume = maxSFXVolume;
    }

    /// <summary>
    /// Applies the volume only to the currently audible music source. A fade in progress will still
    /// move the volumes toward the value it captured when it started.
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        maxMusicVolume = volume;
        if (!secondaryActive)
        {
            AudioSourceOBJ.volume = maxMusicVolume;
        }
        else
        {
            SecondarySource.volume = maxMusicVolume;
        }
    }

    public float GetSFXVolume()
    {
        return maxSFXVolume;
    }

    public float GetMusicVolume()
    {
        return maxMusicVolume;
    }

    /// <summary>
    /// Array-backed types pick a random clip; Random.Range with integer bounds excludes the upper
    /// bound, so the index is 0 to Length-1. Those arrays must be non-empty. Unlike the AudioClip
    /// overload, this overload does not extend switchTime.
    /// </summary>
    public void PlayOneShot(SoundType type)
    {
        
        switch(type){
            case SoundType.LOOT:
                OneShotAudioSource.PlayOneShot(LootSounds[Random.Range(0, LootSounds.Length)], 1);
            break;
            case SoundType.HIT:
                OneShotAudioSource.PlayOneShot(HitSounds[Random.Range(0, HitSounds.Length)], 1);
            break;
            case SoundType.FOOD:
                OneShotAudioSource.PlayOneShot(FoodSound, 1);
            break;
            case SoundType.WAIT:
                OneShotAudioSource.PlayOneShot(WaitSound, 1);
            break;
            case SoundType.COIN:
                OneShotAudioSource.PlayOneShot(CoinSounds[Random.Range(0, CoinSounds.Length)], 1);
            break;
            case SoundType.BRIEFCASE:
                OneShotAudioSource.PlayOneShot(BriefCaseSound[Random.Range(0, BriefCaseSound.Length)], 1);
            break;
            case SoundType.ARROW:
                OneShotAudioSource.PlayOneShot(ArrowSounds[Random.Range(0, ArrowSounds.Length)], 1);
            break;
            case SoundType.BUTTON:
                OneShotAudioSource.PlayOneShot(Button[Random.Range(0, Button.Length)], 1);
            break;
            case SoundType.YAY:
                OneShotAudioSource.PlayOneShot(YAY, 1);
            break;
            case SoundType.SPECIAL_LOOT:
                OneShotAudioSource.PlayOneShot(SpecialLoot, 1);
            break;
            case SoundType.NPC:
                OneShotAudioSource.PlayOneShot(NPCChat, 1);
            break;
            case SoundType.ENEMY_SCAN:
                OneShotAudioSource.PlayOneShot(EnemyScan, 1);
            break;
            case SoundType.ENEMY_ALERT:
                OneShotAudioSource.PlayOneShot(EnemyAlert, 1);
            break;

            case SoundType.ENEMY_SPOT:
                OneShotAudioSource.PlayOneShot(EnemySpot, 1);
            break;

            case SoundType.GEM:
                OneShotAudioSource.PlayOneShot(GemSound, 1);
            break;
            case SoundType.GADGET_SELECT:
                OneShotAudioSource.PlayOneShot(GadgetSelect[Random.Range(0, GadgetSelect.Length)], 1);
            break;
            case SoundType.MISSION_START:
                OneShotAudioSource.PlayOneShot(MissionStart, 1);
            break;
            case SoundType.SUB_OBJECTIVE:
                OneShotAudioSource.PlayOneShot(SubObjective, 1);
            break;
            case SoundType.PURCHASE:
                OneShotAudioSource.PlayOneShot(Purchase, 1);
            break;
            case SoundType.PICKUP:
                OneShotAudioSource.PlayOneShot(PickUp, 1);
            break;
            case SoundType.MISS:
                OneShotAudioSource.PlayOneShot(MissSound, 1);
            break;
            case SoundType.DOOR_OPEN:
                OneShotAudioSource.PlayOneShot(DoorOpen, 1);
                break;
            case SoundType.DOOR_CLOSE:
                OneShotAudioSource.PlayOneShot(DoorClose, 1);
                break;
            case SoundType.CRIT:
                OneShotAudioSource.PlayOneShot(CritSound, 1);
                break;
            case SoundType.MAJOR_UPGRADE:
                OneShotAudioSource.PlayOneShot(UnlockGadget, 1);
                break;
            case SoundType.MINOR_UPGRADE:
                OneShotAudioSource.PlayOneShot(UpgradeStat, 1);
                break;
            case SoundType.TALLY_GOLD:
                OneShotAudioSource.PlayOneShot(TallyGold, 1);
                break;
            case SoundType.TALLY_GEM:
                OneShotAudioSource.PlayOneShot(TallyGem, 1);
                break;
            case SoundType.TALLY_SPECIAL:
                OneShotAudioSource.PlayOneShot(TallySpecial, 1);
                break;
        }

    }

    /// <summary>
    /// A null clip is ignored. Otherwise switchTime grows to the latest end time of any clip played
    /// here. For example, a 3 s clip at Time.time 10 sets switchTime to 13, unless switchTime is
    /// already later.
    /// </summary>
    public void PlayOneShot(AudioClip audio, float volume = 1)
    {
        if (audio != null)
        {
            OneShotAudioSource.PlayOneShot(audio, volume);
            float time = Time.time;
            float length = audio.length;
            if (time + length > switchTime)
                switchTime = time + length;
        }
    }

    /// <summary>
    /// A fadeTime of 0 skips the fade loop, and FadeTracks snaps the volumes immediately. A vol of
    /// -1 means to fade in to maxMusicVolume.
    /// </summary>
    public void SwitchMusicTrack(MusicType type, float fadeTime = 2, float vol = -1)
    {
        // Requesting the same type again does nothing, so music is not restarted, unless
        // NewMission forces a restart.
        if (type == currentMusicType && !NewMission)
            return;

        AudioClip toPlay = null;
        bool forceRestart = false;
        // Each clip is loaded only when its cache is null. Loading one group clears clips from
        // other groups: MENU clears the stealth and combat clips, the stealth tracks clear menu,
        // and COMICS clears the stealth and combat clips.
        switch (type)
        {
            case MusicType.MENU:
                if (menu == null)
                {
                    menu = Resources.Load(MusicSoundNames[0]) as AudioClip;
                    school = null;
                    factory = null;
                    chanax = null;
                    combat = null;
                }
                toPlay = menu;

                break;
            case MusicType.STEALTH_SCHOOL:
                if (school == null)
                {
                    school = Resources.Load(MusicSoundNames[1]) as AudioClip;
                    menu = null;
                }
                toPlay = school;
                break;
            case MusicType.STEALTH_FACTORY:
                if (factory == null)
                {
                    factory = Resources.Load(MusicSoundNames[2]) as AudioClip;
                    menu = null;
                }
                toPlay = factory;
                break;
            case MusicType.STEALTH_CHANAX:
                if (chanax == null)
                {
                    chanax = Resources.Load(MusicSoundNames[3]) as AudioClip;
                    menu = null;
                }
                toPlay = chanax;
                break;
            // Combat keeps all cached clips and sets forceRestart, so the combat track restarts from the
            // beginning even if it is already on the incoming source.
            case MusicType.COMBAT_SCHOOL:
                if (combat == null)
                {
                    combat = Resources.Load(MusicSoundNames[4]) as AudioClip;
                }
                toPlay = combat;
                forceRestart = true;
                break;
            
            case MusicType.COMICS:
                if (comics == null)
                {
                    comics = Resources.Load(MusicSoundNames[5]) as AudioClip;
                    school = null;
                    factory = null;
                    chanax = null;
                    combat = null;
                }
                toPlay = comics;
                break;
        }
        // Recorded before playback, so a repeat request arriving during the fade is already
        // treated as the current track.
        currentMusicType = type;
        // The new clip always goes on the silent source. FadeTracks then swaps which source is
        // audible; a fade still running is stopped first, so the swap happens once.
        if (!secondaryActive)
        {
            // If the silent source already holds the same clip, it is not restarted. The
            // cross-fade then only brings up a clip that is already playing.
            if (SecondarySource.clip != toPlay || forceRestart || NewMission)
            {
                SecondarySource.clip = toPlay;
                SecondarySource.Play();
            }
        }
        else
        {
            if (AudioSourceOBJ.clip != toPlay || forceRestart || NewMission)
            {
                AudioSourceOBJ.clip = toPlay;
                AudioSourceOBJ.Play();
            }
        }
        // NewMission has effect for one switch only.
        NewMission = false;

        if (fade != null)
            StopCoroutine(fade);
        fade = StartCoroutine(FadeTracks(fadeTime, vol));
    }

    /// <summary>
    /// Cross-fades the two music sources from their current volumes: the audible one goes to 0 and
    /// the silent one goes to volToUse. Then secondaryActive is flipped. Example: with fadeTime 2,
    /// at elapsed 1 each volume is halfway between its start and target.
    /// </summary>
    IEnumerator FadeTracks(float fadeTime, float vol)
    {
        // Delays the fade until one-shots registered through switchTime have finished playing.
        if (Time.time < switchTime)
            yield return new WaitForSeconds(switchTime - Time.time);
        float elapsedTime = 0;
        float volToUse = 0;
        if (vol == -1)
            volToUse = maxMusicVolume;
        else
            volToUse = vol;
        // Start volumes are captured after the wait, so the lerp begins from whatever volumes the
        // sources have when the fade actually starts.
        float source1Vol = AudioSourceOBJ.volume;
        float source2Vol = SecondarySource.volume;
        while (fadeTime > elapsedTime)
        {
            AudioSourceOBJ.volume = Mathf.Lerp(source1Vol, (secondaryActive ? volToUse : 0), elapsedTime / fadeTime);
            SecondarySource.volume = Mathf.Lerp(source2Vol, (secondaryActive ? 0 : volToUse), elapsedTime / fadeTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // Sets the exact target volumes, because the loop exits before elapsedTime / fadeTime
        // reaches 1.
        AudioSourceOBJ.volume = (secondaryActive ? volToUse : 0);
        SecondarySource.volume = (secondaryActive ? 0 : volToUse);

        // The flip happens only here. A fade stopped by StopCoroutine therefore never flips the
        // flag.
        secondaryActive = !secondaryActive;
    }

    public void ToggleBackingMusic(bool on)
    {
        StartCoroutine(FadeCurrentTrack(1, on));
    }

    /// <summary>
    /// Over fadeTime seconds, lowers the audible music source to 0.2 (on false) or raises it back
    /// to maxMusicVolume (on true). It waits for switchTime first, like FadeTracks.
    /// </summary>
    IEnumerator FadeCurrentTrack(float fadeTime, bool on)
    {
        if (Time.time < switchTime)
            yield return new WaitForSeconds(switchTime - Time.time);
        float elapsedTime = 0;
        
        float source1Vol = AudioSourceOBJ.volume;
        float source2Vol = SecondarySource.volume;
        // When the music volume is 0.2 or lower, nothing is faded, so lowering never raises the
        // volume to 0.2.
        if (maxMusicVolume > 0.2f)
        {
            while (fadeTime > elapsedTime)
            {
                if (!secondaryActive)
                {
                    // There is no final assignment after the loop, so the last volume stays
                    // slightly short of the target.
                    AudioSourceOBJ.volume = Mathf.Lerp(source1Vol, (on ? maxMusicVolume : 0.2f), elapsedTime / fadeTime);
                }
                else
                {
                    SecondarySource.volume = Mathf.Lerp(source2Vol, (on ? maxMusicVolume : 0.2f), elapsedTime / fadeTime);
                }
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }
    }

    void OnDestroy()
    {
        // Only the surviving singleton clears the static reference and saves the volumes.
        // Duplicates destroyed in Start leave both alone.
        if (Singleton == this)
        {
            Singleton = null;
            PlayerPrefs.SetFloat("MaxMusicVolume", maxMusicVolume);
            PlayerPrefs.SetFloat("MaxSFXVolume", maxSFXVolume);
        }
    }

}
