/*
 * Runs the in-game tutorial pop-ups through one scene-wide instance. Five sequences (first play,
 * first combat, boss boost, and single-entry power belt and tech watch unlocks) step through
 * TutorialDetails, each call showing an entry's animation, translated text and title. A sequence's
 * first call activates the object, pauses and hooks the Next button back to the same method, so
 * clicks and Escape advance it. One counter serves all sequences. The first-play close resets it
 * and hides everything so the object can be reused; the other closes destroy the object, and
 * OnDestroy then removes the dock, animations and pop-up.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InGameTutorial : MonoBehaviour {

    #region structs

    [System.Serializable]
    public struct PopUpInfo
    {
        public GameObject PopUpText;
        public Text TextBox;
        public Text Title;
        public Button NextButton;
        public CanvasGroup Group;
    }

    #endregion

    public PopUpInfo PopUp;

    
    public TutorialManager.TutorialDetails[] FirstPlayDetails;
    public TutorialManager.TutorialDetails[] FirstCombat;
    public TutorialManager.TutorialDetails[] BossBoost;

    /// <summary>
    /// Set by the first instance's Awake and cleared in its OnDestroy; any later instance destroys
    /// itself.
    /// </summary>
    public static InGameTutorial Singleton;

    public TutorialManager.TutorialDetails UnlockPowerBelt;

    public TutorialManager.TutorialDetails UnlockTechWatch;

    /// <summary>
    /// Index of the next entry in whichever sequence is running; one counter serves every Show
    /// method.
    /// </summary>
    private int currentPopUp;

    

    public GameObject Dock;

    public GameObject MiniAnims;

    /// <summary>
    /// Mirrors PauseMenu.Paused for this tutorial: set when a sequence opens, cleared when it
    /// closes or in OnDestroy.
    /// </summary>
    [System.NonSerialized]
    public bool Paused;

    private void Awake()
    {
        if (Singleton == null)
        {
            Singleton = this;
            // The object starts inactive, so Start runs only after a Show method first activates
            // it.
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Escape counts only while the dock is shown, and then acts as a Next click.
        if (Dock.activeInHierarchy && Input.GetKeyUp(KeyCode.Escape))
        {
            PopUp.NextButton.onClick.Invoke();
        }
    }

    void Start()
    {
        
        Dock.gameObject.SetActive(true);
        MiniAnims.gameObject.SetActive(true);
        var tutCamera = GameObject.FindGameObjectWithTag("TutorialCamera");
        // Moves the dock under the camera tagged TutorialCamera and sizes and places it in that
        // camera's local space.
        Dock.transform.SetParent(tutCamera.transform);
        Dock.transform.localScale = Vector3.one * 4.5f;
        Dock.transform.localPosition = new Vector3(0.35f, -0.6f);

        PopUp.PopUpText.transform.SetParent(GameObject.FindGameObjectWithTag("MainCanvas").transform);
        // After moving the pop-up under MainCanvas, runs the alpha fixup found above it. Making it
        // the first sibling lets later canvas children draw over it.
        PopUp.PopUpText.GetComponentInParent<UIAlphaAtlasFixup>().UpdateAllRecursively();        
        PopUp.PopUpText.transform.SetAsFirstSibling();
        PopUp.PopUpText.transform.localPosition = Vector3.zero;
        PopUp.PopUpText.transform.localScale = Vector3.one;

        PopUp.PopUpText.GetComponentInChildren<RectTransform>().anchoredPosition = new Vector2(120, -70);
        PopUp.Group.DOFade(1, 0.5f);
        PauseMenu.Paused = true;
        Paused = true;
        TutorialManager.Singleton.TutorialPause = true;

        // A missing key or 0 becomes 1; any other stored value is left as is.
        if(PlayerPrefs.GetInt("ShowLarryOnReturn", 0) == 0)
        {
            PlayerPrefs.SetInt("ShowLarryOnReturn", 1);
        }

    }

    public void ShowFirstInGame()
    {
        // Closing branch for first play. The callback hides rather than destroys, so the instance
        // survives for later sequences.
        if (currentPopUp >= FirstPlayDetails.Length)
        {
            WorldClickDetection.PointerUp = false;
            var closeTween = PopUp.Group.DOFade(0, 0.5f);
            closeTween.OnComplete(() =>
            {
                gameObject.SetActive(false);
                Dock.SetActive(false);
                PopUp.PopUpText.SetActive(false);
                FirstPlayDetails[FirstPlayDetails.Length - 1].Animation.SetActive(false);
                PauseMenu.Paused = false;
                Paused = false;
                // Resetting the counter and removing the listener lets the next sequence start
                // from its own first entry on this object.
                currentPopUp = 0;
                PopUp.NextButton.onClick.RemoveAllListeners();
                TutorialManager.Singleton.TutorialPause = false;
            });
            return;
        }

        //Deals with the tut animationss
        if(currentPopUp != 0)
        {
            FirstPlayDetails[currentPopUp - 1].Animation.SetActive(false);
        }

        FirstPlayDetails[currentPopUp].Animation.SetActive(true);

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(FirstPlayDetails[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(FirstPlayDetails[currentPopUp].TranslatedTitle, null, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            gameObject.SetActive(true);
            // The InGameTut flag is stored when the sequence starts, not when it ends.
            PlayerPrefs.SetInt("InGameTut", 1);
            PopUp.NextButton.onClick.AddListener(() => { ShowFirstInGame(); });
        }


        currentPopUp++;
        // Every shown step sets TutorialPause; only the close callbacks clear it.
        TutorialManager.Singleton.TutorialPause = true;
    }

    public void ShowFirstCombat()
    {
        if (currentPopUp >= FirstCombat.Length)
        {
            WorldClickDetection.PointerUp = false;
            var closeTween = PopUp.Group.DOFade(0, 0.5f);
            closeTween.OnComplete(() =>
            {
                TutorialManager.Singleton.TutorialPause = false;
                // Destroying the singleton makes OnDestroy remove the dock, pop-up and animations
                // and clear the pause flags.
                Destroy(gameObject);

            });
            return;
        }

        //Deals with the tut animationss
        if (currentPopUp != 0)
        {
            FirstCombat[currentPopUp - 1].Animation.SetActive(false);
        }

        FirstCombat[currentPopUp].Animation.SetActive(true);

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(FirstCombat[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(FirstCombat[currentPopUp].TranslatedTitle, PopUp.Title, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        // Re-shows what the first-play close hid and drops that sequence's listener before adding
        // its own. Alpha is set to 1 at once instead of faded.
        if (currentPopUp == 0)
        {
            gameObject.SetActive(true);
            Dock.SetActive(true);
            PopUp.PopUpText.SetActive(true);
            FirstPlayDetails[FirstPlayDetails.Length - 1].Animation.SetActive(false);
            PauseMenu.Paused = true;
            Paused = true;
            currentPopUp = 0;
            PopUp.NextButton.onClick.RemoveAllListeners();
            PlayerPrefs.SetInt("FirstCombatUITut", 1);
            PopUp.Group.alpha = 1;
            PopUp.NextButton.onClick.AddListener(() => { ShowFirstCombat(); });
        }
        currentPopUp++;
        TutorialManager.Singleton.TutorialPause = true;
    }

    public void ShowUnlockPowerBelt()
    {
        // Single entry: the first call shows UnlockPowerBelt, the second stores PowerBeltTut and
        // closes. This works only when the shared counter is 0 on the first call.
        if (currentPopUp >= 1)
        {
            PlayerPrefs.SetInt("PowerBeltTut", 1);
            var closeTween = PopUp.Group.DOFade(0, 0.5f);
            closeTween.OnComplete(() =>
            {
                TutorialManager.Singleton.TutorialPause = false;
                Destroy(gameObject);
            });
            return;
        }

        UnlockPowerBelt.Animation.SetActive(true);

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(UnlockPowerBelt.TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(UnlockPowerBelt.TranslatedTitle, null, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            gameObject.SetActive(true);
            Dock.SetActive(true);
            PopUp.PopUpText.SetActive(true);
            PauseMenu.Paused = true;
            Paused = true;
            PopUp.Group.DOFade(1, 0.5f);
            PopUp.NextButton.onClick.AddListener(() => { ShowUnlockPowerBelt(); });
        }


        currentPopUp++;
        TutorialManager.Singleton.TutorialPause = true;
    }

    public void ShowUnlockTechWatch()
    {
        // Same single-entry flow as the power belt, storing TechWatchTut on close.
        if (currentPopUp >= 1)
        {
            PlayerPrefs.SetInt("TechWatchTut", 1);
            var closeTween = PopUp.Group.DOFade(0, 0.5f);
            closeTween.OnComplete(() =>
            {
                TutorialManager.Singleton.TutorialPause = false;
                Destroy(gameObject);
            });
            return;
        }

        UnlockTechWatch.Animation.SetActive(true);

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(UnlockTechWatch.TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(UnlockTechWatch.TranslatedTitle, null, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            gameObject.SetActive(true);
            Dock.SetActive(true);
            PopUp.PopUpText.SetActive(true);
            PauseMenu.Paused = true;
            Paused = true;
            PopUp.Group.DOFade(1, 0.5f);
            PopUp.NextButton.onClick.AddListener(() => { ShowUnlockTechWatch(); });
        }


        currentPopUp++;
        TutorialManager.Singleton.TutorialPause = true;
    }

    public void ShowBossBoostInGame()
    {
        // Closes on the second call, after BossBoost[0] has shown.
        if (currentPopUp >= 1)
        {
            WorldClickDetection.PointerUp = false;
            var closeTween = PopUp.Group.DOFade(0, 0.5f);
            closeTween.OnComplete(() =>
            {
                // Hides and resets the same state as the first-play close, then destroys the
                // object as well.
                gameObject.SetActive(false);
                Dock.SetActive(false);
                PopUp.PopUpText.SetActive(false);
                BossBoost[BossBoost.Length - 1].Animation.SetActive(false);
                PauseMenu.Paused = false;
                TutorialManager.Singleton.TutorialPause = false;
                Paused = false;
                currentPopUp = 0;
                PopUp.NextButton.onClick.RemoveAllListeners();
                Destroy(gameObject);
            });
            return;
        }

        //Deals with the tut animationss
        if (currentPopUp != 0)
        {
            BossBoost[currentPopUp - 1].Animation.SetActive(false);
        }

        BossBoost[currentPopUp].Animation.SetActive(true);

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(BossBoost[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(BossBoost[currentPopUp].TranslatedTitle, null, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            gameObject.SetActive(true);
            Dock.SetActive(true);
            PopUp.PopUpText.SetActive(true);
            PauseMenu.Paused = true;
            Paused = true;
            PopUp.Group.DOFade(1, 0.5f);
            // Recorded when the boss boost sequence opens.
            PlayerPrefs.SetInt("BossBoostTut", 1);
            PopUp.NextButton.onClick.AddListener(() => { ShowBossBoostInGame(); });
        }


        currentPopUp++;
        TutorialManager.Singleton.TutorialPause = true;
    }

    private void OnDestroy()
    {
        // Only the registered instance cleans up, so a duplicate destroyed in Awake leaves the
        // dock, pop-up and pause flags alone.
        if(Singleton == this)
        {
            Singleton = null;
            Destroy(MiniAnims);
            Destroy(Dock);
            Destroy(PopUp.PopUpText);
            PauseMenu.Paused = false;
            Paused = false;
        }
    }

}
