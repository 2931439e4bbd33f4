/*
 * Adds trophy behaviour to a menu trigger. The scene icon shows Portrait until the PlayerPrefs key
 * named after the trophy's enum value holds a nonzero value, then UnlockedIcon. Other code calls
 * the static UnlockTrophy; the first time a trophy is earned it spawns a TrophyPopUp on the main
 * canvas. OpenChatWindow overrides the base chat flow to show the trophy's icon as the portrait.
 */
using System.Collections;
using UnityEngine;

public class TrophyMenuInteraction : MenuTriggerDetection
{
    public enum TrophyType
    {
        BOX_SNAKE,
        COMBAT_PRO,
        SUPER_STEALTH,
        HACKATRONIC,
        INTEL_MASTER,
        SPY_GADGET_MASTER,
        QUADRUPLE_AGENT,
        SPY_AGENCY_CORP
    }

    [Header("Trophy Specific")]
    public Sprite UnlockedIcon;
    public SpriteRenderer TrophyIcon;
    public string TrophyName;
    public TrophyType TypeOfTrophy;
    /// <summary>
    /// Static, shared by all trophies; set while a TrophyPopUp is up and cleared by its
    /// DismissWindow.
    /// </summary>
    public static bool TrophyRewardShowing;

    protected override void Start()
    {
        base.Start();

        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        TrophyIcon.sprite = PlayerPrefs.GetInt(TypeOfTrophy.ToString(), 0) == 0 ? Portrait : UnlockedIcon;
    }

    protected override IEnumerator OpenChatWindow()
    {
        HqController.WindowOpen = true;

        // Waits for the player to stop walking before turning and opening the chat.
        while (PlayerStateController.Player.Follower.IsPathOrMoveInProgress())
        {
            yield return null;
        }

        if (FaceLeft)
        {
            PlayerStateController.Player.FaceLeft();
        }
        else
        {
            PlayerStateController.Player.FaceRight();
        }

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        ChatWindow.CurrentMenu = this;
        ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(ChatText[Random.Range(0, ChatText.Length)], ChatWindow.ChatText, false);
        ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(NameText, null);

        // An unlocked trophy shows its unlocked icon in the chat; a locked one shows Portrait.
        if (TrophyIcon.sprite != Portrait)
        {
            ChatWindow.SetPortraitSprite(TrophyIcon.sprite);
        }
        else
        {
            ChatWindow.SetPortraitSprite(Portrait);
        }

        ChatWindow.ShowSpeechBubble = false;
        ChatWindow.SpeechBubble.gameObject.SetActive(false);
        ChatWindow.gameObject.SetActive(true);
        ChatWindow.AnimateIn(true, false);

        Closed = false;
    }

    public static void UnlockTrophy(TrophyType trophyType)
    {
        int alreadyUnlocked = PlayerPrefs.GetInt(trophyType.ToString(), 0);

        // Only the first unlock of a trophy shows a popup; the key is written as 1 on every call
        // below.
        if (alreadyUnlocked == 0)
        {
            TrophyRewardShowing = true;

            GameObject canvasObject = GameObject.FindGameObjectWithTag("MainCanvas");
            // Loaded from Resources and made the last sibling so it draws above the canvas's other
            // children, 300 units below its anchor; the scale is reset after reparenting.
            TrophyPopUp popup = Instantiate(Resources.Load<TrophyPopUp>("TrophyUnlocked"));
            popup.transform.SetParent(canvasObject.transform);

            canvasObject.GetComponent<UIAlphaAtlasFixup>().UpdateRecursively(popup.gameObject);

            popup.transform.SetAsLastSibling();
            popup.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -300f);
            popup.transform.localScale = Vector3.one;
            popup.InIt(trophyType);
        }

        PlayerPrefs.SetInt(trophyType.ToString(), 1);
    }

    /// <summary>
    /// Re-reads the saved state so the scene icon changes after an unlock.
    /// </summary>
    public void UpdateTrophy()
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();
        TrophyIcon.sprite = PlayerPrefs.GetInt(TypeOfTrophy.ToString(), 0) == 0 ? Portrait : UnlockedIcon;
    }
}
