/*
 * Lists unequipped spies as cards so the player can fill a squad slot. Callers first set slotIndex
 * through SetSlotIndex, or set SpyToReplace, then call SelectSlot(replace). SelectSlot grows the
 * scroll content and places one card per free spy down a column, or shows a no-agents message and
 * closes after five seconds. A card's EquipSpy call equips its spy into the slot, and Back
 * destroys the cards, shrinks the content and returns to character select.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpyEquipScreen : MonoBehaviour
{
    public Spy[] AllSpys;

    public Spy SpyToReplace;

    public SpyCard SpyCardPrefab;

    public RectTransform ScrollViewContent;

    public GameObject SpyEquipScreenObj;

    public GameObject CharacterSelectScreen;

    public GameObject HQButton;

    public GameObject BackButton;

    public Text NoAgentsMessageTitle;

    public Text NoAgentsMessage;

    /// <summary>
    /// Vertical space per card, used both to grow the content and to space the cards.
    /// </summary>
    public float HeightOffset = 800f;

    /// <summary>
    /// Cards from the last SelectSlot call; a card's Index is its position in this list.
    /// </summary>
    private List<SpyCard> spawnedCard = new List<SpyCard>();

    private bool selected;

    private float clickTime;

    /// <summary>
    /// Half the content height after growth; card positions count down from this value.
    /// </summary>
    private float halfSizeY;

    /// <summary>
    /// Set by SelectSlot; chooses whether EquipSpy takes SpyToReplace's slot or uses slotIndex.
    /// </summary>
    private bool replaceSpy;

    private int slotIndex;

    private const float HOLDTIME = 0.5f;

    public void OnEnable()
    {
        BackButton.SetActive(true);
        // Moves the HQ button to the bottom-right corner, matching the layout the mission-select
        // screen uses; Back undoes this.
        HQButton.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
        HQButton.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
        HQButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(330f, HQButton.GetComponent<RectTransform>().anchoredPosition.y);
    }

    public void SetSlotIndex(int index)
    {
        slotIndex = index;
    }

    public void SelectSlot(bool replace)
    {
        replaceSpy = replace;
        SpyEquipScreenObj.SetActive(true);
        CharacterSelectScreen.SetActive(false);
        int cardCount = 0;
        for (int i = 0; i < AllSpys.Length; i++)
        {
            if (AllSpys[i].CurrentEquippedState == Spy.EquippedState.NOT_EQUIPPED)
            {
                cardCount++;
                // Content starts tall enough for one card, so it grows by HeightOffset only from
                // the second free spy on; DeleteAllCards takes the growth back.
                if (cardCount > 1)
                {
                    ScrollViewContent.sizeDelta = new Vector3(ScrollViewContent.sizeDelta.x, ScrollViewContent.sizeDelta.y + HeightOffset);
                }
            }
        }
        if (cardCount == 0)
        {
            NoAgentsMessageTitle.gameObject.SetActive(true);
            NoAgentsMessage.gameObject.SetActive(true);
            // Uses the coroutine's name as a string; CloseWindow calls Back after five seconds.
            StartCoroutine("CloseWindow");
        }
        else
        {
            NoAgentsMessageTitle.gameObject.SetActive(false);
            NoAgentsMessage.gameObject.SetActive(false);
        }
        halfSizeY = ScrollViewContent.sizeDelta.y / 2f;
        cardCount = 0;
        for (int j = 0; j < AllSpys.Length; j++)
        {
            if (AllSpys[j].CurrentEquippedState == Spy.EquippedState.NOT_EQUIPPED)
            {
                SpyCard spyCard = Object.Instantiate(SpyCardPrefab);
                spyCard.transform.SetParent(ScrollViewContent);
                spyCard.transform.localScale = Vector3.one;
                RectTransform cardRect = spyCard.GetComponent<RectTransform>();
                // With HeightOffset 800 and content grown to 2400 (halfSizeY 1200), cards sit at y
                // 800, 0 and -800, each centred in its own 800-unit band from the top and shifted
                // left by half the card width.
                cardRect.anchoredPosition = new Vector2(-cardRect.sizeDelta.x / 2f, halfSizeY - HeightOffset * cardCount - HeightOffset / 2f);
                spyCard.SpyCardObject.SetActive(true);
                AllSpys[j].SetUpSpyCard(spyCard, false);
                spyCard.AssociatedSpy = AllSpys[j];
                spyCard.Popup = false;
                spyCard.CloseButton.SetActive(false);
                spyCard.EquipScreen = this;
                // Index counts only spawned cards, not positions in AllSpys, so EquipSpy looks up
                // the spy through spawnedCard.
                spyCard.Index = cardCount;
                spawnedCard.Add(spyCard);
                cardCount++;
            }
        }
    }

    public void Back()
    {
        DeleteAllCards();
        SpyEquipScreenObj.SetActive(false);
        CharacterSelectScreen.SetActive(true);
        BackButton.SetActive(false);
        HQButton.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0f);
        HQButton.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0f);
        HQButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, HQButton.GetComponent<RectTransform>().anchoredPosition.y);
    }

    public void EquipSpy(int index)
    {
        // When replacing, the new spy takes the old spy's slot; the old spy gets slot -1 and
        // becomes unequipped. SpyToReplace is then cleared, so it must be set again before the
        // next replacement.
        spawnedCard[index].AssociatedSpy.SetState(Spy.EquippedState.EQUIPPED);
        if (replaceSpy)
        {
            spawnedCard[index].AssociatedSpy.SetSlotIndex(SpyToReplace.SlotIndex);
            SpyToReplace.SetSlotIndex(-1);
            SpyToReplace.SetState(Spy.EquippedState.NOT_EQUIPPED);
            SpyToReplace = null;
        }
        else
        {
            spawnedCard[index].AssociatedSpy.SetSlotIndex(slotIndex);
        }
        // Back destroys every card, including the one whose tap called this method.
        Back();
    }

    private void DeleteAllCards()
    {
        if (spawnedCard.Count > 1)
        {
            // Removes Count-1 offsets, matching SelectSlot's growth from the second free spy on;
            // for example, three cards take back 1600 when HeightOffset is 800.
            ScrollViewContent.sizeDelta = new Vector2(ScrollViewContent.sizeDelta.x, ScrollViewContent.sizeDelta.y - HeightOffset * (spawnedCard.Count - 1));
        }
        for (int i = 0; i < spawnedCard.Count; i++)
        {
            Object.Destroy(spawnedCard[i].gameObject);
        }
        spawnedCard.Clear();
        // Each card set TutorialPause in its Start; these cards never pass through DismissPopUp.
        TutorialManager.Singleton.TutorialPause = false;
    }

    private IEnumerator CloseWindow()
    {
        yield return new WaitForSeconds(5f);
        Back();
    }
}
