using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The HQ chat window: an NPC's line, name and portrait. Its Next button closes it and opens what
/// the NPC leads to (NextButton.ObjectToEnable); DismissWindow only closes it.
/// </summary>
public class NPCChatWindow : MonoBehaviour
{
    public MenuTriggerDetection CurrentMenu;
    public Text ChatText;
    public Text NameText;
    public Image Protrait;
    public Image SpeechBubble;
    public ChatNextButton NextButton;

    /// <summary>
    /// Set by the opener for each chat; the bubble over the speaker shows once the window is in.
    /// </summary>
    public bool ShowSpeechBubble;

    private const float ANIMATE_TIME = 0.3f;

    public void SetPortraitSprite(Sprite s)
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();

        if (fixup)
            fixup.SetSprite(Protrait, s);
        else
            Protrait.sprite = s;
    }

    /// <summary>
    /// Grows the window in. Without the Next button the opener closes it itself; instant shows it at
    /// full size at once.
    /// </summary>
    public void AnimateIn(bool showNextButton = true, bool instant = false)
    {
        HqController.WindowOpen = true;

        if (NextButton)
            NextButton.gameObject.SetActive(showNextButton);

        // Also cancels a dismissal still shrinking the window.
        transform.DOKill();

        if (instant)
        {
            transform.localScale = Vector3.one;
            ShowBubble();
        }
        else
        {
            transform.localScale = Vector3.zero;
            transform.DOScale(1f, ANIMATE_TIME).OnComplete(ShowBubble);
        }
    }

    private void ShowBubble()
    {
        if (ShowSpeechBubble && SpeechBubble)
            SpeechBubble.gameObject.SetActive(true);
    }

    public void DismissWindow()
    {
        // Cleared at once, so a window opened by Next can set it again.
        HqController.WindowOpen = false;
        ShowSpeechBubble = false;

        if (CurrentMenu)
        {
            CurrentMenu.ResetAnimationToIdle();
            CurrentMenu = null;
        }

        transform.DOKill();
        transform.DOScale(0f, ANIMATE_TIME).OnComplete(() => gameObject.SetActive(false));
    }
}
