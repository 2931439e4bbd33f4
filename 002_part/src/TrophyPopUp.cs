/*
 * Shows the trophy-earned banner that UnlockTrophy spawns. InIt picks the icon and text by the
 * trophy's enum value, animates in and sets the tutorial pause, which blocks Escape elsewhere.
 * DismissWindow fades out, destroys the banner and clears both flags.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrophyPopUp : MonoBehaviour
{
    public RectTransform Shine;
    public RectTransform MainTransform;
    public CanvasGroup MainGroup;
    public Image Icon;
    public Text Description;

    public Sprite[] TrophyIcons;
    public TranslationManager.TranslationType[] TranslatedDescs;

    /// <summary>
    /// Both arrays are indexed by the enum's integer value, so they must follow enum order and hold
    /// at least eight entries.
    /// </summary>
    public void InIt(TrophyMenuInteraction.TrophyType type)
    {
        UIAlphaAtlasFixup fixup = Icon.GetComponentInParent<UIAlphaAtlasFixup>();
        fixup.SetSprite(Icon, TrophyIcons[(int)type]);

        Description.text = TranslationManager.Singleton.GetTranslatedString(TranslatedDescs[(int)type], Description);

        MainGroup.DOFade(1f, 0.3f);
        MainTransform.DOPunchScale(new Vector3(0.4f, 0.4f, 0.4f), 0.5f);
        // Adds 360 degrees every 0.5 seconds, looping without end.
        Shine.DORotate(new Vector3(0, 0, 360f), 0.5f, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental);

        TutorialManager.Singleton.TutorialPause = true;
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            DismissWindow();
        }
    }

    public void DismissWindow()
    {
        // The flags reset only when the 0.3-second fade completes.
        MainGroup.DOFade(0f, 0.3f).OnComplete(
            () =>
            {
                Destroy(gameObject);
                TrophyMenuInteraction.TrophyRewardShowing = false;
                TutorialManager.Singleton.TutorialPause = false;
            }
        );
    }
}
