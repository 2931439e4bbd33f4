/*
 * Asks whether to swap characters in a popup, while a CharacterSwap's chat window shows the NPC's
 * lines. ShowPopup binds the CharacterSwap, scales the popup in and fills the chat window.
 * ConfirmSwap and DismissPopup set an accept or reject line and start CompleteDismissPopup, which
 * scales the popup out and hides it. Talking and ClosingInProgress let Update spot a ShowPopup
 * made while a close is still running and reopen cleanly.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SwitchCharacterPopUp : MonoBehaviour
{
    public Image Portrait;
    public Text Question;
    /// <summary>
    /// ShowPopup sets Talking and a dismiss clears it; ClosingInProgress stays true from a dismiss
    /// until CompleteDismissPopup ends.
    /// </summary>
    public bool Talking, ClosingInProgress;

    CharacterSwap characterSwap;

    private void Update()
    {
        // Both are true only when ShowPopup ran during a close. The close is stopped by name,
        // which works because it was started by name, and tweens are killed so the pending scale
        // to zero stops.
        if(Talking && ClosingInProgress)
        {
            StopCoroutine("CompleteDismissPopup");
            ClosingInProgress = false;

            if(characterSwap.ChatWindow != null)
                characterSwap.ChatWindow.DOKill();

            transform.DOKill();
            ShowPopup(characterSwap);
        }

        if(!TutorialManager.Singleton.TutorialPause)
        {
            // Escape counts as a refusal, only while a swap is bound and its object is active.
            if(characterSwap != null && characterSwap.gameObject.activeInHierarchy)
            {
                if(Input.GetKeyUp(KeyCode.Escape))
                {
                    DismissPopup();
                }
            }
        }
    }

    public void SetPortraitSprite(Sprite s)
    {
        UIAlphaAtlasFixup fixup = GetComponentInParent<UIAlphaAtlasFixup>();

        if(fixup)
            fixup.SetSprite(Portrait, s);
    }

    public void SetQuestionText(TranslationManager.TranslationType switchQuestion)
    {
        Question.text = TranslationManager.Singleton.GetTranslatedString(switchQuestion, null);
    }

    /// <summary>
    /// Running tweens on the popup and chat window are killed first, so an earlier scale-out cannot
    /// fight the new scale-in. The chat window shows the SelectedText line with its speech bubble
    /// hidden.
    /// </summary>
    public void ShowPopup(CharacterSwap character)
    {
        HqController.WindowOpen = true;

        characterSwap = character;

        transform.DOKill();

        if(characterSwap.ChatWindow != null)
            characterSwap.ChatWindow.DOKill();

        Talking = true; 
        SetPortraitSprite(character.Portrait);
        SetQuestionText(character.SwitchText);

        gameObject.SetActive(true);
        transform.DOScale(1f, 0.3f);

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        characterSwap.ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(characterSwap.SelectedText, characterSwap.ChatWindow.ChatText, false);
        characterSwap.ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(characterSwap.NameText, null);
        characterSwap.ChatWindow.SetPortraitSprite(characterSwap.Portrait);
        characterSwap.ChatWindow.gameObject.SetActive(true);
        characterSwap.ChatWindow.AnimateIn(false);
        characterSwap.ChatWindow.SpeechBubble.gameObject.SetActive(false);
    }

    /// <summary>
    /// The swap is applied before the popup closes; the accept path then skips unpausing and
    /// dismissing the chat window.
    /// </summary>
    public void ConfirmSwap()
    {
        characterSwap.SwapCharacterConfirmed();
        DismissPopup(false);
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so any line can be picked; RejectText and
    /// AcceptText each need at least one entry.
    /// </summary>
    public void DismissPopup(bool saidNo = true)
    {
        Talking = false;
        ClosingInProgress = true;

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        characterSwap.ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(saidNo ? characterSwap.RejectText[Random.Range(0 , characterSwap.RejectText.Length)] : characterSwap.AcceptText[Random.Range(0, characterSwap.AcceptText.Length)], characterSwap.ChatWindow.ChatText, false);
        characterSwap.ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(characterSwap.NameText, null);
        characterSwap.ChatWindow.SetPortraitSprite(characterSwap.Portrait);
        characterSwap.ChatWindow.gameObject.SetActive(true);
        characterSwap.ChatWindow.SpeechBubble.gameObject.SetActive(false);

        // Started by name so Update can stop it by name.
        StartCoroutine("CompleteDismissPopup", (saidNo));
    }

    IEnumerator CompleteDismissPopup(bool saidNo = true)
    {
        Talking = false;
        ClosingInProgress = true;

        AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.NPC);

        characterSwap.ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(saidNo ? characterSwap.RejectText[Random.Range(0, characterSwap.RejectText.Length)] : characterSwap.AcceptText[Random.Range(0, characterSwap.AcceptText.Length)], characterSwap.ChatWindow.ChatText, false);
        characterSwap.ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(characterSwap.NameText, null);
        characterSwap.ChatWindow.SetPortraitSprite(characterSwap.Portrait);
        characterSwap.ChatWindow.gameObject.SetActive(true);
        characterSwap.ChatWindow.SpeechBubble.gameObject.SetActive(false);

        transform.DOScale(0, 0.35f);

        // Example: an accept hides the popup after 0.15 seconds, before the 0.35-second scale-out
        // ends; a refusal waits 0.5 seconds.
        yield return new WaitForSeconds(0.15f);
        if (saidNo)
            yield return new WaitForSeconds(0.35f);

        gameObject.SetActive(false);

        if (saidNo)
            PauseMenu.Paused = false;

        // Only a refusal unpauses and dismisses the chat window.
        if (saidNo)
        {
            characterSwap.ChatWindow.DismissWindow();
        }
        ClosingInProgress = false;

        // Paired with ShowPopup raising the same flag.
        HqController.WindowOpen = false;
        yield return null;
    }
}
