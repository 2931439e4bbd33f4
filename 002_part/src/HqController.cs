/*
 * Runs the HQ scene's arrival logic and shows the rewards from the last mission. Start places the
 * player, readies the boss menu and intro unlocks, shows Larry and may start his tutorial
 * coroutine, records which character was played, and may unlock a trophy. Rewards are read from
 * PlayerPrefs flags and shown as timed DOTween animations of UI objects that start above the
 * player and fly to HUD targets; each flag is cleared once it is used, so the show runs once.
 * While Larry's tutorial is pending, Start skips the rewards and LateUpdate plays them once the
 * tutorial flag reads complete and the camera is not panning to Larry.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;
using System.Collections.Generic;
using DG.Tweening;
using Pathfinding;

public class HqController : MonoBehaviour
{
    /// <summary>
    /// Set in Start when the spy agency unlock pop-up is shown; this class never clears it.
    /// </summary>
    public static bool ChatWindowUnlockOpen;
    /// <summary>
    /// Static, so it outlives scene loads; Start resets it, and while it is true Update ignores
    /// Escape.
    /// </summary>
    public static bool WindowOpen = false;
    public StealthMissionScreen StealthMenu;
    public MenuTriggerDetection StealthMenuNPC;
    public MenuTriggerDetection MainGameNPC;
    public MenuTriggerDetection BossBattleNPC;
    public MenuTriggerDetection SpyAgencyNPC;
    public BossBattleUi BossUI;
    public GameObject SpyAgency;
    public GameObject Larry;
    public GameObject Player;

    //animated objects
    public GameObject CoinObject;
    /// <summary>
    /// Each gem's sibling index selects its PlayerPrefs flag "MissionRunOverGem" plus index, and
    /// array order sets how the gems spread above the player.
    /// </summary>
    public GameObject[] GemObjects;
    public GameObject BlueprintObject;
    public GameObject SpycardObject;

    //animated ui text
    public Text CoinText;

    //end transform points
    public Transform CoinHUDPos;
    public Transform GemEndPos;
    public Transform SpycardObjectEndPos;

    public Text HUDCoinText;

    public ParticleSystem CelebrationStars;

    public PauseMenu PauseMenu;

    public TrophyMenuInteraction TrophyInteraction;

    /// <summary>
    /// Mirrors the "LarryTutorialComplete" pref and is re-read every LateUpdate; the previous value
    /// holds last frame's reading, so LateUpdate needs two consecutive frames of 1 before it plays
    /// rewards.
    /// </summary>
    int larryTutorialComplete, previousLarryTutorialComplete;

    /// <summary>
    /// Scale gems pop up to before they fly off.
    /// </summary>
    float gemScale = 1f;

    void Start()
    {
        HqController.WindowOpen = false;

        // On return from the main game, or when the HQ tutorial state call returns true, the path
        // node under the player is marked walkable and the player is moved onto the main-game
        // NPC's talk tile. The || short-circuits, so SetHQTutorialState(false) is only called when
        // the previous level isn't MainInGame.
        if(Loading.Singleton.PreviousLevel == "MainInGame" || TutorialManager.Singleton.SetHQTutorialState(false))
        {
            AstarPath.active.GetNearest(PlayerStateController.Player.transform.position).node.Walkable = true;
            PlayerStateController.Player.transform.position = MainGameNPC.TalkTile.transform.position;
        }

        // The mission window's chapter screen shows these same BossChapters: load their saved states on every visit.
        BossUI.LoadChapterData();

        if (ComicController.PrefabName == "Comic7_SpyAgency")//triggered intro, set back to give menu some time to expand
        {
            // Resetting the comic name keeps this unlock branch from running again on the next HQ
            // load.
            ComicController.PrefabName = "Comic1_Intro";
            SpyAgency.SetActive(true);
            PlayerStateController.Player.transform.position = SpyAgencyNPC.TalkTile.transform.position;
            HQExtrasTutorial unlockTut = Instantiate(Resources.Load<HQExtrasTutorial>("TutorialPopUpHQ"));
            unlockTut.ShowSpyAgencyUnlock();
            ChatWindowUnlockOpen = true;
        }
        else if (ComicController.PrefabName == "Comic6_CompletedGame")//activate boss menu 
        {
            // Activating and then deactivating lets the boss menu's Unity enable and disable
            // callbacks run once while it stays hidden.
            BossUI.gameObject.SetActive(true);
            BossUI.gameObject.SetActive(false);
        }
        else
        {
            // The same one-frame toggle runs when the last comic belongs to any boss chapter;
            // repeated comic names would toggle it more than once, with the same end state.
            for (int i = 0; i < BossUI.Chapters.Length; i++)
            {
                if(ComicController.PrefabName == BossUI.Chapters[i].ComicName)//activate boss menu 
                {
                    BossUI.gameObject.SetActive(true);
                    BossUI.gameObject.SetActive(false);
                }
            }
        }
        
        larryTutorialComplete = PlayerPrefs.GetInt("LarryTutorialComplete", 0);
        

        if (PlayerPrefs.GetInt("ShowLarryOnReturn", 0) == 1)
        {

            Larry.SetActive(true);
            // Larry stands on this tile, so its path node is made unwalkable and the player routes
            // around him.
            AstarPath.active.GetNearest(Larry.GetComponent<BobartLarryNPC>().StandingTile.transform.position).node.Walkable = false;

            if (larryTutorialComplete == 0)
            {
                // The tutorial runs only while it is incomplete, and then the rewards below wait
                // for LateUpdate.
                StartCoroutine("LarryTutorial");
            }
        }

        // With the tutorial already done, the rewards play at once with full delays; otherwise
        // LateUpdate plays them later with a 1 s head start.
        if (PlayerPrefs.GetInt("MissionRunOver", 0) == 1 && larryTutorialComplete == 1)
        {
            DoRewardsAnimation();
        }

        ////////////    SET CHARACTERS PLAYED    /////////////

        JSONObject charactersPlayed = new JSONObject();

        if (PlayerPrefs.HasKey("CharactersPlayed"))
        {
            // On later visits the stored object is parsed and the current character is marked
            // Played.
            charactersPlayed = JSONObject.Parse(PlayerPrefs.GetString("CharactersPlayed"));
            charactersPlayed.Add(PlayerPrefs.GetString("CharacterName"), "Played");
            PlayerPrefs.SetString("CharactersPlayed", charactersPlayed.ToString());
        }
        else
        {
            // First visit: all four start as NotPlayed and the current character isn't recorded
            // yet, so the trophy can't unlock on this visit.
            charactersPlayed.Add("Gumball", "NotPlayed");
            charactersPlayed.Add("Darwin", "NotPlayed");
            charactersPlayed.Add("Penny", "NotPlayed");
            charactersPlayed.Add("Anais", "NotPlayed");

            PlayerPrefs.SetString("CharactersPlayed", charactersPlayed.ToString());
        }

        //QUADRUPLE AGENT
        bool trophyComplete = true;

        // The trophy needs every one of the four names to read something other than NotPlayed.
        if(charactersPlayed.GetString("Gumball") == "NotPlayed") { trophyComplete = false; }
        if(charactersPlayed.GetString("Darwin") == "NotPlayed") { trophyComplete = false; }
        if(charactersPlayed.GetString("Penny") == "NotPlayed") { trophyComplete = false; }
        if(charactersPlayed.GetString("Anais") == "NotPlayed") { trophyComplete = false; }

        if (trophyComplete)
        {
            TrophyMenuInteraction.UnlockTrophy(TrophyMenuInteraction.TrophyType.QUADRUPLE_AGENT);
            TrophyInteraction.UpdateTrophy();
        }
    }

    void Update()
    {
        //Pause menu
        if (TutorialManager.Singleton.CanSafelyPause && !TutorialManager.Singleton.TutorialPause && Input.GetKeyUp(KeyCode.Escape) && !WindowOpen)
        {
            // Escape toggles the pause menu only when the tutorial allows pausing, no tutorial
            // pause is active and no HQ window is open.
            if (!PauseMenu.Paused)
                PauseMenu.Pause();
            else
                PauseMenu.ClosePause();
        }
    }

    void LateUpdate()
    {
        larryTutorialComplete = PlayerPrefs.GetInt("LarryTutorialComplete", 0);

        // This requires the tutorial flag to read 1 for two frames running; DoRewardsAnimation
        // clears MissionRunOver, so the show plays once. Example: the flag turns 1 in frame N, but
        // frame N still sees previous as 0, so the rewards start in frame N+1, and only if the
        // camera isn't panning to Larry.
        if (PlayerPrefs.GetInt("MissionRunOver", 0) == 1 && previousLarryTutorialComplete == 1 && larryTutorialComplete == 1)
        {
            if (PlayerStateController.Player.PanningToLarry == false)
            {
                ResetPositions();
                // The 1 s offset shortens each stage's delay: coin at 1 s, gems at 2.5, blueprint
                // at 4, spycard at 5.
                DoRewardsAnimation(1f);
            }
        }
        previousLarryTutorialComplete = larryTutorialComplete;
    }

    public void DoRewardsAnimation(float timeOffset = 0f)
    {
        // Cleared first so neither Start nor LateUpdate starts the show again.
        PlayerPrefs.SetInt("MissionRunOver", 0);
        ResetPositions();
        int gold = PlayerPrefs.GetInt("MissionRunOverGold");

        /*****   COIN TEXT ANIM    *****/
        CoinText.text = "" + gold;
        // The HUD first shows the gold held before this mission, and AnimateCoinObject later sets
        // the full total. Example: TotalGold 500 with 120 earned shows 380, then 500.
        HUDCoinText.text = "" + (PlayerPrefs.GetInt("TotalGold") - gold);

        /******       COIN ANIM       *******/
        Sequence coinSeq = DOTween.Sequence();
        // The stages are independent timers, not one chain: with no offset they start at 2, 3.5, 5
        // and 6 s.
        coinSeq.AppendInterval(2f - timeOffset)
        .OnComplete(() =>
        {
            AnimateCoinObject();
        });

        /******       GEM ANIM       *******/    
        Sequence gemSeq = DOTween.Sequence();
        gemSeq.AppendInterval(3.5f - timeOffset)
        .OnComplete(() =>
        {
            AnimateGemObject();
        });

        /******   BLUEPRINT ANIM   *******/
        Sequence bprintSeq = DOTween.Sequence();
        bprintSeq.AppendInterval(5f - timeOffset)
        .OnComplete(() =>
        {
            AnimateBlueprintObject();
        });

        /******       SPYCARD ANIM       *******/
        Sequence spycardSeq = DOTween.Sequence();
        spycardSeq.AppendInterval(6f - timeOffset)
        .OnComplete(() =>
        {
            AnimateSpycardObject();
        });
    }

    /// <summary>
    /// The spycard isn't reset here; AnimateSpycardObject places it when its stage starts.
    /// </summary>
    public void ResetPositions()
    {
        ResetCoinPosition();
        ResetGemPositions();
        ResetBlueprintPosition();
    }

    public void ResetCoinPosition()
    {
        // The reward objects are placed in screen space, so the world point above the player is
        // converted. That point sits 2 collider widths right and 2.5 collider heights up, measured
        // by the BoxCollider2D on the player's first child.
        CoinObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(Player.transform.position.x + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.x * 2, Player.transform.position.y + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.y * 2.5f, Player.transform.position.z));
    }

    public void ResetGemPositions()
    {
        // Gems fan out from one collider width left of the player, half a width apart: four gems
        // would sit at -1, -0.5, 0 and +0.5 widths.
        float gemPosAdd = -1f;
        foreach (GameObject gem in GemObjects)
        {
            gem.transform.position = Camera.main.WorldToScreenPoint(new Vector3(Player.transform.position.x + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.x * gemPosAdd, Player.transform.position.y + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.y * 2.5f, Player.transform.position.z));
            gemPosAdd += .5f;
        }
    }

    public void ResetBlueprintPosition()
    {
        // Centred over the player, at the same height as the coin and gems.
        BlueprintObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(Player.transform.position.x, Player.transform.position.y + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.y * 2.5f, Player.transform.position.z));
    }

    public void ResetSpycardPosition()
    {
        SpycardObject.transform.position = Camera.main.WorldToScreenPoint(new Vector3(Player.transform.position.x, Player.transform.position.y + Player.transform.GetChild(0).GetComponent<BoxCollider2D>().size.y * 2.5f, Player.transform.position.z));
    }

    public void AnimateCoinObject()
    {
        ResetCoinPosition();
        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.COIN);
        Sequence seq = DOTween.Sequence();
        // The coin pops in over 0.3 s and holds 0.4 s. It then flies to the HUD coin in 0.3 s
        // while shrinking to zero over 0.6 s.
        seq.Append(CoinObject.transform.DOScale(1f, .3F));
        seq.AppendInterval(.4f)
        .OnComplete(() => 
        {
            CoinObject.transform.DOMove(CoinHUDPos.position, .3F);
            CoinObject.transform.DOScale(0f, .6f);
        });

        // Captured before the 0.8 s step turns the text white, so the 1.1 s step can restore it.
        Color origColor = HUDCoinText.color;

        Sequence hudTextSeq = DOTween.Sequence();
        hudTextSeq.AppendInterval(.8f)
        .OnComplete(() =>
        {
            // At 0.8 s, as the coin reaches the HUD, the text jumps to the stored total and grows
            // to 1.3 scale; 0.3 s later it shrinks back.
            HUDCoinText.text = PlayerPrefs.GetInt("TotalGold").ToString();
            HUDCoinText.transform.DOScale(new Vector3(1.3f,1.3f,1.3f), .2f);
            HUDCoinText.color = Color.white;
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.COIN);
        });
        
        Sequence hudTextColorSeq = DOTween.Sequence();
        hudTextColorSeq.AppendInterval(1.1f)
        .OnComplete(() =>
        {
            HUDCoinText.color = origColor;
            HUDCoinText.transform.DOScale(new Vector3(1f,1f,1f), .2f);
        });

        // Cleared right away, because the delayed steps read TotalGold, not this key.
        PlayerPrefs.SetInt("MissionRunOverGold", 0);
    }

    public void AnimateGemObject()
    {
        ResetGemPositions();

        // Together with the end point, this screen position bounds the random midpoint of each
        // gem's path.
        Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(Player.transform.position);
        
        // Each shown gem starts 0.05 s after the one before it, at 0.05, 0.10, 0.15 s and so on;
        // unflagged gems don't advance the stagger.
        float delay = .05f;
        foreach (GameObject gem in GemObjects)
        {
            if (PlayerPrefs.GetInt("MissionRunOverGem" + gem.transform.GetSiblingIndex(), 0) == 1)
            {
                //move objects
                Sequence seq = DOTween.Sequence();
                seq.AppendInterval(delay);
                delay += .05f;
                seq.Append(gem.transform.DOScale(gemScale, .35f));
                seq.AppendInterval(.2f);

                /* MOVE OBJECTS ALONG PATHS */
                Vector3[] waypoints = {
                    new Vector3(Random.Range(playerScreenPos.x, Camera.main.WorldToScreenPoint(GemEndPos.position).x),Random.Range(playerScreenPos.y, Camera.main.WorldToScreenPoint(GemEndPos.position).y),playerScreenPos.z),
                    Camera.main.WorldToScreenPoint(GemEndPos.position)
                };
                // The path has two points, a random point inside the rectangle between player and
                // gem target and then the target itself, covered linearly in 0.5 s.
                seq.Append(gem.transform.DOPath(waypoints,.5f,DG.Tweening.PathType.Linear));
                //scale objects back down
                seq.Append(gem.transform.DOScale(0f,.5f));
                // The sound plays when the sequence is built, once per shown gem, not when the gem
                // arrives.
                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.GEM);
            }
            // Every gem's flag is cleared, whether it was shown or not.
            PlayerPrefs.SetInt("MissionRunOverGem" + gem.transform.GetSiblingIndex(), 0);
        }
    }

    public void AnimateBlueprintObject()
    {
        ResetBlueprintPosition();

        // Unlike the gem flags, this flag is cleared only inside the branch, after a showing.
        if (PlayerPrefs.GetInt("MissionRunOverBlueprint", 0) == 1)
        {
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.SPECIAL_LOOT);
            //move objects
            Sequence moveSeq = DOTween.Sequence();
            moveSeq.Append(BlueprintObject.transform.DOScale(1f, .4f));
            moveSeq.AppendInterval(.3f)
            .OnComplete(() =>
            {
                // Flies to the gem target, not a separate blueprint target.
                BlueprintObject.transform.DOMove(Camera.main.WorldToScreenPoint(GemEndPos.position), .7f);
                BlueprintObject.transform.DOScale(0, 1.1f);

                PlayerStateController.Player.PlayerSoundCont.PlayCelebration();
            });

            //play confetti
            Sequence confettiSeq = DOTween.Sequence();
            // OnStepComplete on a one-loop sequence fires once, at 0.5 s.
            confettiSeq.AppendInterval(.5f)
            .OnStepComplete(() =>
            {
                CelebrationStars.transform.position = GemEndPos.position;
                CelebrationStars.Play();
            });

            //stop confetti
            Sequence celebrationSeq = DOTween.Sequence();
            // Stars stop at 1.2 s. Blueprint and spycard share one particle system: with no offset
            // the blueprint's stars run from 5.5 to 6.2 s and the spycard's from 6.5 to 7.2 s, so
            // they don't overlap.
            celebrationSeq.AppendInterval(1.2f)
            .OnComplete(() =>
            {
                CelebrationStars.Stop();
            });

            PlayerPrefs.SetInt("MissionRunOverBlueprint", 0);
        }
    }

    public void AnimateSpycardObject()
    {
        ResetSpycardPosition();

        if (PlayerPrefs.GetInt("MissionRunOverSpycard", 0) == 1)
        {
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.SPECIAL_LOOT);
            //move objects
            Sequence moveSeq = DOTween.Sequence();
            moveSeq.Append(SpycardObject.transform.DOScale(1f, .4f));
            moveSeq.AppendInterval(.3f)
            .OnComplete(() =>
            {
                // Same timing as the blueprint, but toward the spycard's own end point.
                SpycardObject.transform.DOMove(Camera.main.WorldToScreenPoint(SpycardObjectEndPos.position), .7f);
                SpycardObject.transform.DOScale(0, 1.1f);

                PlayerStateController.Player.PlayerSoundCont.PlayCelebration();
            });

            //play confetti
            Sequence confettiSeq = DOTween.Sequence();
            confettiSeq.AppendInterval(.5f)
            .OnStepComplete(() =>
            {
                CelebrationStars.transform.position = SpycardObjectEndPos.position;
                CelebrationStars.Play();
            });

            //stop confetti
            Sequence celebrationSeq = DOTween.Sequence();
            celebrationSeq.AppendInterval(1.2f)
            .OnComplete(() =>
            {
                CelebrationStars.Stop();
            });

            PlayerPrefs.SetInt("MissionRunOverSpycard", 0);
        }
    }

    IEnumerator LarryTutorial()
    {
        // Set first so Escape can't pause during the wait and the pan; it is cleared when the
        // camera pan finishes.
        TutorialManager.Singleton.TutorialPause = true;

        // Counted in frames, so how long the 120-frame wait lasts depends on the frame rate.
        for (int i = 0; i < 120; ++i)
            yield return new WaitForEndOfFrame();

        // LateUpdate holds back the rewards while this is true; it isn't cleared here.
        PlayerStateController.Player.PanningToLarry = true;

        // Moves the camera to Larry's x and y but keeps its own z, so the view depth doesn't
        // change.
        Camera.main.transform.DOLocalMove(new Vector3(Larry.transform.position.x, Larry.transform.position.y, Camera.main.transform.position.z), 0.9f)
             .OnComplete(() => TutorialManager.Singleton.TutorialPause = false);

        for (int i = 0; i < 60; ++i)
            yield return new WaitForEndOfFrame();

        HQExtrasTutorial tuts = Instantiate(Resources.Load<HQExtrasTutorial>("TutorialPopUpHQ"));

        // One frame end passes between creating the pop-up and asking it to show.
        yield return new WaitForEndOfFrame();

        tuts.ShowLarryTutorial();
    }

}
