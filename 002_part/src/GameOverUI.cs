/*
 * Shows the mission-failed screen. When the object is enabled, it pauses play, plays the fail
 * audio and fades out the HUD and objective popup. It then fills the result panel with half the
 * run's coins and per-item loot counts read from LootCollected. It adds that half to the saved
 * gold total, fades the screen in and starts a coroutine that punches each pulse object with a
 * tally sound. The player then leaves through LoadLevel (a button, or Escape polled in Update) or
 * restarts through Retry, and both clear the pause flag set on enable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class GameOverUI : MonoBehaviour
{
    

    public string LevelToLoad;

    public Text HalfCoins;
    public Text FinalTotal;
    /// <summary>
    /// GemText, GemIncreaseText and the two gem arrays from LootCollected share the same index, so
    /// the others must be at least as long as GemText.
    /// </summary>
    public Text[] GemText;
    public Text[] GemIncreaseText;
    public Text SpyCardTotal, BluePrintTotal, SpyCardIncrease, BluePrintIncrease;
    public RectTransform[] PulseObjects;
    /// <summary>
    /// Index 0 is used for gems, 1 for spy cards and 3 for blueprints.
    /// </summary>
    public Sprite[] ZeroCollectedImages;

    public CanvasGroup GameOverScreen, HUD, ObjectivePopUp;
    public AudioClip FailMusic;
    public CanvasGroup KeyCardBacking;




    public void LoadLevel()
    {
        
        
        PlayerStateController.Player.PlayerSoundCont.PlayReturnToHQ();

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);
        Loading.Singleton.LoadLevel(LevelToLoad, false);
        // LoadLevel sets this saved flag and destroys the objective controller's object, whereas
        // Retry keeps that object and only resets it.
        PlayerPrefs.SetInt("MissionRunOver", 1);
        Destroy(ObjectiveController.Singleton.gameObject);
        PauseMenu.Paused = false;
    }

    void Update()
    {
        // Update runs only while this screen is active, so releasing Escape acts as the return
        // button only on this screen.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            LoadLevel();
        }
    }

    public void Retry()
    {
        PauseMenu.Paused = false;
        ObjectiveController.Singleton.ResetObjectives();
        // Reloads with true, unlike LoadLevel's false, then hides this screen.
        Loading.Singleton.LoadLevel("MainInGame", true);
        this.gameObject.SetActive(false);
    }


    public void OnEnable()
    {

        PauseMenu.Paused = true;
        AudioControl.Singleton.PlayOneShot(FailMusic, 1f);
        PlayerStateController.Player.PlayerSoundCont.PlayMissionFailed();

        HUD.DOFade(0, 0.2f);

        HUD.blocksRaycasts = false;

        ObjectivePopUp.DOFade(0f, 0.2f);

        // Example: 15 coins give 7, which is shown as the final total and as "-7".
        int halfCoins = Mathf.FloorToInt(LootCollected.Singleton.currentCoinCount / 2);
        FinalTotal.text = halfCoins.ToString();
        HalfCoins.text = "-" + halfCoins.ToString();

        int[] gemTotal = LootCollected.Singleton.GetGemTotalRun(true);
        int[] increaseGemTotal = LootCollected.Singleton.GetGemValuesCurrentMission();
        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        for (int i = 0; i < GemText.Length; i++)
        {
            // A gem with no run total and no mission gain shows blank text and the zero-collected
            // image; otherwise "+n" appears only for a positive gain.
            if (gemTotal[i] == 0 && increaseGemTotal[i] == 0)
            {
                GemIncreaseText[i].text = string.Empty;
                GemText[i].text = string.Empty;
                alphaFixup.SetSprite(GemText[i].GetComponentInParent<Image>(), ZeroCollectedImages[0]);

            }
            else
            {
                if (increaseGemTotal[i] > 0)
                {
                    GemIncreaseText[i].text = "+" + increaseGemTotal[i].ToString();
                }


                else
                {
                    GemIncreaseText[i].text = string.Empty;
                }

                // Gems show the run total as returned, while spy cards and blueprints below show
                // run total plus current count (run 4, count 2 gives "+2" and 6).
                GemText[i].text = gemTotal[i].ToString();
            }
        }

        int spyCardCount = LootCollected.Singleton.SpyCardCount;
        int spyCardTotal = LootCollected.Singleton.SpyCardMissionRunTotal;

        if (spyCardCount == 0 && spyCardTotal == 0)
        {
            SpyCardTotal.text = string.Empty;
            SpyCardIncrease.text = string.Empty;
            alphaFixup.SetSprite(SpyCardTotal.GetComponentInParent<Image>(), ZeroCollectedImages[1]);
        }
        else
        {
            if (spyCardCount > 0)
            {
                SpyCardIncrease.text = "+" + spyCardCount.ToString();
            }
            else
            {
                SpyCardIncrease.text = string.Empty;
            }

            SpyCardTotal.text = (spyCardTotal + spyCardCount).ToString();
        }


        int discCount = LootCollected.Singleton.DiscCount;
        int discTotal = LootCollected.Singleton.DiscMissionRunTotal;

        int blueprintCount = LootCollected.Singleton.BluePrintCount;
        int blueprintTotal = LootCollected.Singleton.BluePrintMissionRunTotal;

        if (blueprintCount == 0 && blueprintTotal == 0)
        {
            BluePrintTotal.text = string.Empty;
            BluePrintIncrease.text = string.Empty;
            alphaFixup.SetSprite(BluePrintTotal.GetComponentInParent<Image>(), ZeroCollectedImages[3]);
        }
        else
        {
            if (blueprintCount > 0)
            {
                BluePrintIncrease.text = "+" + blueprintCount.ToString();
            }
            else
            {
                BluePrintIncrease.text = string.Empty;
            }

            BluePrintTotal.text = (blueprintTotal + blueprintCount).ToString();
        }







        // Gold is banked only when the key already exists: a bank of 100 plus 7 becomes 107.
        // MissionRunOverGold is written in either case.
        if (PlayerPrefs.HasKey("TotalGold"))
        {

            int bankGold = PlayerPrefs.GetInt("TotalGold");
            bankGold += halfCoins;
            PlayerPrefs.SetInt("TotalGold", bankGold);
        }

        PlayerPrefs.SetInt("MissionRunOverGold", halfCoins);

        Sequence seq = DOTween.Sequence();

        seq.Append(GameOverScreen.DOFade(1f, 0.5f));
        // The screen takes raycasts at once, before its 0.5 s fade finishes.
        GameOverScreen.blocksRaycasts = true;
        KeyCardBacking.DOFade(0, 0.2f);

        // The pulses start alongside the fade rather than after it.
        StartCoroutine("DoSequence");

    }

    IEnumerator DoSequence()
    {
        Vector3 scaler = new Vector3(0.4f, 0.4f, 0.4f);

        
        // Each pulse waits 0.15 s in total. Pulses 0–2 play the gold sound, 3–6 the gem sound, and
        // 7 on (spy cards, blueprints) the special sound.
        for(int i=0; i<PulseObjects.Length; i++)
        {
            // The 0.1 s punch outlasts the 0.05 s wait, so each sound plays mid-punch.
            PulseObjects[i].DOPunchScale(scaler, 0.1f, 1);
            yield return new WaitForSeconds(0.05f);

            if(i<3)
            {
                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_GOLD);
            }
            else if(i>=3 && i<7)
            {
                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_GEM);
            }
            else if(i>=7)
            {
                AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.TALLY_SPECIAL);
            }

            yield return new WaitForSeconds(0.1f);
        }

        yield return null;
    }

}
