/*
 * Holds one boss chapter's configuration and its progress state, an int where -1 means locked and
 * the other values are read by BossBattleUi.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;

public class BossChapter : MonoBehaviour
{
    [Serializable]
    public struct BossDetails
    {
        public string Suspect;
        public TranslationManager.TranslationType Name;
        public TranslationManager.TranslationType Location;
        public int IntelCost;
        public int Difficulty;
        public int GoldReward;
        public int BluePrintReward;
        public int DiscReward;
        public Spy SpyCardReward;
    }

    public BossDetails BossInfo;
    public Image Icon;
    public Sprite Active;
    public Sprite InActive;
    public Sprite LockedIcon;
    public BossChapter ChapterToUnlock;

    public int State;
    public int ObjectiveIndex;
    public string ComicName;

    public bool ShowCinematic = true;

    /// <summary>
    /// Only state -1 changes visuals here, disabling the button and showing the lock sprite; other
    /// states re-enable the button and leave the sprite to the caller.
    /// </summary>
    public void SetState(int newState)
    {
        State = newState;
        UIAlphaAtlasFixup AtlasFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        if (State == -1)
        {
            GetComponent<Button>().enabled = false;
            AtlasFixup.SetSprite(Icon, LockedIcon);
        }
        else
        {
            GetComponent<Button>().enabled = true;
        }
    }
}
