/*
 * Shows one of three NPC pop-up sequences in the HQ (trophies unlock, spy agency unlock or Larry's
 * tutorial), each built from an array of TutorialDetails. Start moves the pop-up onto the main
 * canvas, fades it in, picks Nicole's or Larry's portrait and sets PauseMenu.Paused. The chosen
 * Show method is called once to show the first entry and hook itself to the Next button. Each
 * click or Escape press then shows the next entry. After the last entry the pop-up fades out and
 * the object is destroyed, and OnDestroy lifts the pause.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HQExtrasTutorial : MonoBehaviour
{
    #region structs

    /// <summary>
    /// Groups the Inspector-assigned parts of the pop-up: root object, text fields, Next button,
    /// portrait image and the CanvasGroup whose alpha is faded.
    /// </summary>
    [System.Serializable]
    public struct PopUpInfo
    {
        public GameObject PopUpText;
        public Text TextBox;
        public Text Title;
        public Button NextButton;
        public Image Portrait;
        public CanvasGroup Group;
    }

    #endregion

    public PopUpInfo PopUp;

    public Sprite NicolePortrait;
    public Sprite LarryPortrait;


    public TutorialManager.TutorialDetails[] UnlockTrophies;

    public TutorialManager.TutorialDetails[] UnlockSpyAgency;

    public TutorialManager.TutorialDetails[] LarryTutorial;

    /// <summary>
    /// Index of the next entry to show. All three Show methods share it and nothing resets it, so
    /// calling a second method continues from the first one's count.
    /// </summary>
    private int currentPopUp;

    private UIAlphaAtlasFixup alphaFixup;

    // Use this for initialization
    void Start () {
        // Moves the pop-up under the object tagged MainCanvas and makes it the last sibling so it
        // draws over the others. Scale is reset because reparenting keeps world scale.
        PopUp.PopUpText.transform.SetParent(GameObject.FindGameObjectWithTag("MainCanvas").transform);
        PopUp.PopUpText.transform.SetAsLastSibling();
        PopUp.PopUpText.transform.localScale = Vector3.one;
        PopUp.PopUpText.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -655);
        PopUp.Group.DOFade(1, 0.5f);

        alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        // Larry's portrait is used only while PanningToLarry is set. ShowLarryTutorial also sets
        // it on every call.
        if (!PlayerStateController.Player.PanningToLarry)
            alphaFixup.SetSprite(PopUp.Portrait, NicolePortrait);
        else
            alphaFixup.SetSprite(PopUp.Portrait, LarryPortrait);

        alphaFixup.UpdateRecursively(gameObject);

        // Paused is cleared in OnDestroy. WindowOpen is cleared by the trophies and Larry closing
        // fades but not by the spy agency one.
        PauseMenu.Paused = true;
        HqController.WindowOpen = true;
	}

    public void ShowTrophiesUnlock()
    {
        // Past the last entry, fade out over 0.5 seconds, then clear WindowOpen and destroy. With
        // an empty array this happens on the first call.
        if(currentPopUp >= UnlockTrophies.Length)
        {
            PopUp.Group.DOFade(0, 0.5f).OnComplete(()=> { HqController.WindowOpen = false; Destroy(gameObject); });
            return;
        }

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(UnlockTrophies[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(UnlockTrophies[currentPopUp].TranslatedTitle, PopUp.Title, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            // Added only on the first entry and pointing back at this method, so each Next click
            // shows the following entry until the end branch runs.
            PopUp.NextButton.onClick.AddListener(() => { ShowTrophiesUnlock(); });
        }

        currentPopUp++;
    }

    public void ShowSpyAgencyUnlock()
    {
        if (currentPopUp >= UnlockSpyAgency.Length)
        {
            // This sequence clears ChatWindowUnlockOpen when it closes, leaving WindowOpen
            // untouched.
            PopUp.Group.DOFade(0, 0.5f).OnComplete(() => { HqController.ChatWindowUnlockOpen = false; Destroy(gameObject); });
            return;
        }

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(UnlockSpyAgency[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(UnlockSpyAgency[currentPopUp].TranslatedTitle, PopUp.Title, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            PopUp.NextButton.onClick.AddListener(() => { ShowSpyAgencyUnlock(); });
        }

        currentPopUp++;
    }

    public void ShowLarryTutorial()
    {
        // Set before the end check, so Larry's portrait also shows during the closing fade.
        alphaFixup.SetSprite(PopUp.Portrait, LarryPortrait);
        if (currentPopUp >= LarryTutorial.Length)
        {
            // Clearing PanningToLarry here makes the next instance's Start pick Nicole's portrait
            // again.
            PopUp.Group.DOFade(0, 0.5f).OnComplete(() => {
                Destroy(gameObject);
                PlayerStateController.Player.PanningToLarry = false;
                HqController.WindowOpen = false;
            });
            return;
        }

        PopUp.TextBox.text = TranslationManager.Singleton.GetTranslatedString(LarryTutorial[currentPopUp].TranslatedPopUpText, PopUp.TextBox, false);
        PopUp.Title.text = TranslationManager.Singleton.GetTranslatedString(LarryTutorial[currentPopUp].TranslatedTitle, PopUp.Title, true);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        //If is first button press, add buttons to button
        if (currentPopUp == 0)
        {
            PopUp.NextButton.onClick.AddListener(() => { ShowLarryTutorial(); });
        }

        currentPopUp++;

        // Written on every shown entry, so the flag is stored as soon as the first entry appears.
        PlayerPrefs.SetInt("LarryTutorialComplete", 1);
    }

    private void OnDestroy()
    {
        PauseMenu.Paused = false;
    }

    // Update is called once per frame
    void Update () {

        // Escape acts as a Next click and runs whichever Show method was hooked as the listener.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            PopUp.NextButton.onClick.Invoke();
        }
    }
}
