/*
 * Runs one slot button on the spy select screen. It keeps the slot's lock or equip state, saved in
 * PlayerPrefs under "Slot" plus SlotIndex, and the spy shown in it. SetCurrentSpy shows either a
 * ready marker or a countdown. Update refreshes the countdown and, when it runs out, resets the
 * slot and reselects it on SpySelectPage. UnlockSlot spends gold to turn a locked slot into an
 * empty one and rebuilds the page.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpySlot : MonoBehaviour {

    public int Cost;
    public int SlotIndex;
    public Spy.EquippedState EquippedState;
    public RectTransform SlotAvailable;
    public RectTransform SlotLocked;
    public RectTransform SlotFull;

    public Image ActiveBacking;
    public Image Portrait;
    public Text TimeTillCompleteText;
    public Text CostText;

    public Sprite ActiveReady;
    public Sprite ActiveBusy;
    public Button SwapOverlay;
    public SpySelect SpySelectPage;

    private Spy currentSpy;
    private bool updateTime;

    public void UpdateState()
    {        
        // The inspector value is kept unless a saved state exists for this slot.
        if (PlayerPrefs.HasKey("Slot" + SlotIndex.ToString()))
        {
            EquippedState = (Spy.EquippedState)PlayerPrefs.GetInt("Slot" + SlotIndex.ToString());
        }

        CostText.text = Cost.ToString();
    }

    public Spy GetCurrentSpy()
    {
        return currentSpy;
    }

    public void SetCurrentSpy(Spy spy)
    {
        currentSpy = spy;
        EquippedState = Spy.EquippedState.EQUIPPED;

        string time = currentSpy.TimeToCompletion();
        UIAlphaAtlasFixup alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();        

        // An empty completion time means the spy is idle. The slot shows READY with the ready
        // backing and stops per-frame updates.
        if (time == string.Empty)
        {
            TimeTillCompleteText.text = TranslationManager.Singleton.GetTranslatedString(TranslationManager.TranslationType.READY);
            alphaFixup.SetSprite(ActiveBacking, ActiveReady);
            updateTime = false;
        }
        else
        {
            TimeTillCompleteText.text = time;
            alphaFixup.SetSprite(ActiveBacking, ActiveBusy);
            updateTime = true;
        }

    }

    public void SetEquippedState(Spy.EquippedState state)
    {
        EquippedState = state;
        
        // Saved as the enum's int value, which UpdateState casts back.
        PlayerPrefs.SetInt("Slot" + SlotIndex.ToString(), (int)EquippedState);
    }

    public void UnlockSlot()
    {
        // Gold must be strictly greater than Cost. With 100 gold, a slot costing 100 is not
        // bought. After the purchase the page is rebuilt so the slot shows as available.
        int currentGold = PlayerPrefs.GetInt("TotalGold", 0);

        if(currentGold > Cost)
        {
            PlayerPrefs.SetInt("TotalGold", currentGold - Cost);
            SetEquippedState(Spy.EquippedState.NOT_EQUIPPED);
            SpySelectPage.SetUp();

            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.MINOR_UPGRADE);
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.PURCHASE);
        }
    }

    void Update()
    {
        if(updateTime && currentSpy)
        {
            TimeTillCompleteText.text = currentSpy.TimeToCompletion();

            // When the countdown ends, the slot switches to READY and this slot is reselected by
            // its position in CharacterSelectButtons, which refreshes the detail panel buttons.
            if(string.IsNullOrEmpty(TimeTillCompleteText.text))
            {
                SetCurrentSpy(currentSpy);
                SpySelectPage.SelectSpy(System.Array.IndexOf(SpySelectPage.CharacterSelectButtons, this));
                updateTime = false;
            }
        }
    }
}
