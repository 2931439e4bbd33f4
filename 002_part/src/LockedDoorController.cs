using System.Collections.Generic;
using DG.Tweening;
using DunGen;
using UnityEngine;

/// <summary>
/// Holds the key cards the player carries; each locked door takes the last one. The cards sit on
/// the KeyCardBacking, which drops in with the first card and goes when the last is used.
/// </summary>
public class LockedDoorController : MonoBehaviour
{
    public static LockedDoorController Singleton;

    public List<KeyCard> CollectedCard = new List<KeyCard>();
    public int CollectedCardCount;

    public CanvasGroup KeyCardBacking;
    public float CardFlyTime = 0.5f;

    void Awake()
    {
        Singleton = this;
    }

    /// <summary>
    /// Called by MapGenerator on the new map before the scan: leaves one key card per locked door
    /// (tech-unlocked doors need none) and clears the cards of the last mission. Static, since this
    /// controller may not have woken yet.
    /// </summary>
    public static void SetUpKeys(RuntimeDungeon dungeon)
    {
        if (Singleton)
        {
            Singleton.ClearCards();
        }

        Dungeon current = dungeon.Generator.CurrentDungeon;
        List<LockedDoor> doors = new List<LockedDoor>();
        foreach (LockedDoor door in current.GetComponentsInChildren<LockedDoor>(true))
        {
            if (door.gameObject.activeInHierarchy && !door.TechUnlock)
                doors.Add(door);
        }

        List<KeyCard> keys = new List<KeyCard>();
        List<KeyCard> spareKeys = new List<KeyCard>();
        foreach (KeyCard key in current.GetComponentsInChildren<KeyCard>(true))
        {
            if (key.gameObject.activeInHierarchy)
                keys.Add(key);
            else if (key.transform.parent == null || key.transform.parent.gameObject.activeInHierarchy)
                spareKeys.Add(key);
        }

        // Too few cards: switch on spare ones placed by the map.
        while (keys.Count < doors.Count && spareKeys.Count > 0)
        {
            KeyCard key = spareKeys[Random.Range(0, spareKeys.Count)];
            spareKeys.Remove(key);
            key.gameObject.SetActive(true);
            keys.Add(key);
        }
        // Too many cards: drop the extra ones.
        while (keys.Count > doors.Count)
        {
            KeyCard key = keys[Random.Range(0, keys.Count)];
            keys.Remove(key);
            key.gameObject.SetActive(false);
        }
        // Still too few: the doors without a card are removed so no path stays shut.
        while (doors.Count > keys.Count)
        {
            LockedDoor door = doors[Random.Range(0, doors.Count)];
            doors.Remove(door);
            door.gameObject.SetActive(false);
        }
    }

    void ClearCards()
    {
        CollectedCard.Clear();
        CollectedCardCount = 0;
        if (KeyCardBacking)
        {
            KeyCardBacking.DOKill();
            KeyCardBacking.alpha = 0;
        }
    }

    public void DropDownBacking()
    {
        if (KeyCardBacking)
        {
            KeyCardBacking.gameObject.SetActive(true);
            KeyCardBacking.DOKill();
            KeyCardBacking.DOFade(1f, 0.3f);
        }
    }

    public void IncreaseCardCollection(KeyCard card)
    {
        CollectedCard.Add(card);
        CollectedCardCount++;
    }

    /// <summary>
    /// Spends the last card: its image flies to the door and the card is removed.
    /// </summary>
    public void DecreaseCardCollection(Vector3 doorPosition)
    {
        if (CollectedCard.Count == 0)
            return;

        KeyCard card = CollectedCard[CollectedCard.Count - 1];
        CollectedCard.RemoveAt(CollectedCard.Count - 1);
        CollectedCardCount--;

        if (card && card.UiImage)
        {
            Transform image = card.UiImage.transform;
            image.DOKill();
            image.DOMove(Camera.main.WorldToScreenPoint(doorPosition), CardFlyTime);
            // KeyCard.OnDestroy removes the image with the card.
            image.DOScale(Vector3.zero, CardFlyTime).OnComplete(() =>
            {
                if (card)
                    Destroy(card.gameObject);
            });
        }
        else if (card)
        {
            Destroy(card.gameObject);
        }

        if (CollectedCardCount <= 0 && KeyCardBacking)
        {
            KeyCardBacking.DOKill();
            KeyCardBacking.DOFade(0f, CardFlyTime);
        }
    }
}
