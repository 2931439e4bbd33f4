/*
 * Shows one spy's card, either inside the equip screen's list (Popup false) or as a standalone
 * pop-up. When the card has an Effects particle system, Start moves it to the player, fades the
 * card in and punches each field in turn. Every card pauses the tutorial in Start. Only list cards
 * pass taps to their SpyEquipScreen; pop-ups leave through DismissPopUp or the Escape key.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SpyCard : MonoBehaviour
{
    public GameObject SpyCardObject;

    public GameObject CloseButton;

    public Image Portrait;

    public Text Name;

    public Text Level;

    public Text CurrentSuccessRate;

    public Text NextLevelIncrease;

    public Text XP;

    public Text Description;

    public Spy AssociatedSpy;

    public SpyEquipScreen EquipScreen;

    public GameObject UnlockedInformation;

    /// <summary>
    /// Position of this card in the equip screen's spawnedCard list, passed back to
    /// SpyEquipScreen.EquipSpy.
    /// </summary>
    public int Index;

    /// <summary>
    /// True for a standalone pop-up; this blocks EquipSpy and enables Escape dismissal.
    /// </summary>
    public bool Popup;

    public ParticleSystem Effects;

    private void Start()
    {
        if (Effects)
        {
            Effects.transform.position = PlayerStateController.Player.transform.position;
            GetComponent<CanvasGroup>().DOFade(1f, 0.3f);
            // After a 0.5 s wait, the portrait, name, level, description and success rate each
            // punch in that order, with 0.2 s between them.
            Sequence s = DOTween.Sequence();
            s.AppendInterval(0.5f);
            s.Append(Portrait.rectTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10)).AppendInterval(0.2f);
            s.Append(Name.rectTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10)).AppendInterval(0.2f);
            s.Append(Level.rectTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10)).AppendInterval(0.2f);
            s.Append(Description.rectTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10)).AppendInterval(0.2f);
            s.Append(CurrentSuccessRate.rectTransform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10)).AppendInterval(0.2f);
        }
        // Pauses the tutorial while any card exists; DismissPopUp, or for equip-screen cards
        // SpyEquipScreen.DeleteAllCards, is what clears it.
        TutorialManager.Singleton.TutorialPause = true;
    }

    public void EquipSpy()
    {
        if (!Popup)
        {
            EquipScreen.EquipSpy(Index);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PICKUP);
        }
    }

    public void SetEquipped()
    {
    }

    public void SetLocked()
    {
    }

    public void DismissPopUp()
    {
        // Destroy takes effect at the end of the frame, so the next line still runs.
        Object.Destroy(base.gameObject);
        TutorialManager.Singleton.TutorialPause = false;
    }

    private void Update()
    {
        // Escape dismisses every pop-up card, not only the top one; equip-screen cards leave by Back.
        if (Popup && Input.GetKeyUp(KeyCode.Escape))
        {
            DismissPopUp();
        }
    }
}
