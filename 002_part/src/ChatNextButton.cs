using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Next button of an NPCChatWindow: it closes the chat and opens the speaker's menu.
/// </summary>
public class ChatNextButton : MonoBehaviour
{
    public GameObject ObjectToEnable;

    void Awake()
    {
        Button button = GetComponent<Button>();
        if (button)
            button.onClick.AddListener(Next);
    }

    public void Next()
    {
        if (AudioControl.Singleton)
            AudioControl.Singleton.PlayOneShot(AudioControl.SoundType.BUTTON);

        NPCChatWindow window = GetComponentInParent<NPCChatWindow>();
        if (window)
            window.DismissWindow();

        if (ObjectToEnable)
            ObjectToEnable.SetActive(true);
    }
}
