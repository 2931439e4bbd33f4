/*
 * Makes an HQ NPC or object react when the player, after clicking it, stands in its 2D trigger.
 * Once the player's movement ends, it either fills and opens the chat window with a random
 * translated line, name and portrait, or swaps ObjectToDisable for ObjectToEnable. Closed and
 * ClickedOn gate each visit, and leaving the trigger resets both and parks the speech bubble off
 * screen. Update keeps the label and speech bubble over the object in screen space, and subclasses
 * can override the start, trigger and chat steps.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class MenuTriggerDetection : MonoBehaviour
{
    public GameObject ObjectToEnable;
    public GameObject ObjectToDisable;
    public GameObject TextLabel;
    public Vector3 Offset;

    /// <summary>
    /// Only Closed starts true; ClickedOn starts false and must be set elsewhere before a visit can
    /// begin.
    /// </summary>
    public bool ClickedOn, Closed = true;

    public NPCChatWindow ChatWindow;

    protected virtual void Start()
    {
        if (AdjustSpriteDepth)
        {
            // Lower objects draw in front: y = 3 gives order -2, and y = 0.4 rounds 1 - 0.4 = 0.6
            // up to 1.
            GetComponent<SpriteRenderer>().sortingOrder = Mathf.RoundToInt(-transform.position.y + 1f);
        }

        //Assumes NPC when disabling as part of tut in current level state
        if (DisableForTutorial && TutorialManager.Singleton.SetHQTutorialState(false))
        {
            // A disabled object can't trigger and looks grey until EnableInteraction reverses both
            // changes.
            GetComponent<BoxCollider2D>().enabled = false;
            GetComponent<SpriteRenderer>().color = Color.grey;
        }

    }

    public void EnableInteraction()
    {
        GetComponent<BoxCollider2D>().enabled = true;
        GetComponent<SpriteRenderer>().color = Color.white;
    }

    protected virtual void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player") && Closed && ClickedOn)
        {
            // Stay fires every physics step while the player walks on: one coroutine is enough.
            Closed = false;
            if (ChatWindow)
                StartCoroutine("OpenChatWindow");
            else
                StartCoroutine("DisableWindow");
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // Leaving re-arms the trigger, and a new click is needed before the next visit.
            Closed = true;
            ClickedOn = false;

            if (SpeechBubble)
            {
                // Moved far off screen and dropped, so Update stops placing it over this object.
                SpeechBubble.transform.position = new Vector2(10000f, 10000f);
                SpeechBubble = null;
            }
        }
    }

    public virtual void ResetAnimationToIdle()
    {

    }

    private void OnEnable()
    {
        if (TextLabel)
            TextLabel.SetActive(true);
    }

    private void OnDisable()
    {
        if (TextLabel)
            TextLabel.SetActive(false);

        // Disabling the object also hides its chat window.
        if (ChatWindow)
            ChatWindow.gameObject.SetActive(false);
    }

    protected virtual void Update()
    {
        if (TextLabel)
            TextLabel.transform.position = Camera.main.WorldToScreenPoint(transform.position + Offset);

        if (SpeechBubble)
            SpeechBubble.transform.position = Camera.main.WorldToScreenPoint(transform.position + Offset);
    }

    protected virtual IEnumerator OpenChatWindow()
    {
        // Waits until the player stops following a path, so the window opens on arrival.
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

        // The shared chat window records this object as its current menu and gets ObjectToEnable
        // for its next button.
        ChatWindow.CurrentMenu = this;

        ChatWindow.ShowSpeechBubble = true;
        ChatWindow.NextButton.ObjectToEnable = ObjectToEnable;

        // Random.Range with ints excludes the max, so any line of ChatText can be picked.
        ChatWindow.ChatText.text = TranslationManager.Singleton.GetTranslatedString(ChatText[Random.Range(0, ChatText.Length)], ChatWindow.ChatText);
        ChatWindow.NameText.text = TranslationManager.Singleton.GetTranslatedString(NameText, null, true);
        ChatWindow.SetPortraitSprite(Portrait);

        // The bubble starts hidden, but keeping the reference lets Update position it over this
        // NPC.
        ChatWindow.SpeechBubble.gameObject.SetActive(false);

        SpeechBubble = ChatWindow.SpeechBubble;

        ChatWindow.gameObject.SetActive(true);
        ChatWindow.AnimateIn();

        Closed = false;
    }

    IEnumerator DisableWindow()
    {
        while (PlayerStateController.Player.Follower.IsPathOrMoveInProgress())
        {
            yield return null;
        }

        // ObjectToEnable is switched on only when an ObjectToDisable is set.
        if (ObjectToDisable)
        {
            ObjectToDisable.SetActive(false);
            ObjectToEnable.SetActive(true);
        }

        if (SpeechBubble)
        {
            SpeechBubble.transform.position = new Vector2(10000f, 10000f);
            SpeechBubble = null;
        }

        Closed = false;
    }

    public Image SpeechBubble;
    public TranslationManager.TranslationType[] ChatText;
    public TranslationManager.TranslationType NameText;
    public Sprite Portrait;
    public GameObject TalkTile;
    public bool AdjustSpriteDepth = true;
    public bool FaceLeft;
    public bool DisableForTutorial;
}
