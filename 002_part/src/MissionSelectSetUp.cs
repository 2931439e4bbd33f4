/*
 * Fills the mission option buttons with random, distinct, unlocked objectives the first time the
 * screen is enabled. Later enables only refresh the text and gold. Each button's index is also its
 * difficulty. UpdateIcon copies a chosen button's count and icon into the top banner.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

public class MissionSelectSetUp : MissionScreensBasic 
{
    public MissionSelect[] MissionSelectButtons;
    public GameObject TopBannerBacking;

    public Text NumberToCollect;
    public Image ObjectiveIcon;
    public GameObject SelectMissionBacking;

    /// <summary>
    /// Holds the chosen objective index per button; -1 in the first slot means nothing has been
    /// chosen yet.
    /// </summary>
    private int[] usedObjectives = new int[]{-1, -1, -1};

    protected override void OnEnable()
    {
        base.OnEnable();
        if (TopBannerBacking)
        {
            TopBannerBacking.SetActive(false);
            ObjectiveIcon.transform.parent.gameObject.SetActive(false);
        }

        // Needs at least three objectives before filling buttons.
        if (ObjectiveController.Singleton && ObjectiveController.Singleton.AllObjectives.Length >= 3)
        {
            ObjectiveController.Singleton.SetUpCollectionValues();
            if (usedObjectives[0] == -1)
            {
                for (int i = 0; i < MissionSelectButtons.Length; i++) 
                {
                    int index = Random.Range(0, ObjectiveController.Singleton.AllObjectives.Length);
                    // Draws again until the index is unused and its UnlockLevel does not exceed
                    // CurrentMissionLevel.
                    while (usedObjectives.Contains(index) || ObjectiveController.Singleton.AllObjectives[index].UnlockLevel > ObjectiveController.Singleton.CurrentMissionLevel)
                    {
                        index = Random.Range(0, ObjectiveController.Singleton.AllObjectives.Length);
                    }
                    usedObjectives[i] = index;

                    MissionSelectButtons[i].ObjectiveIndex = index;
                    MissionSelectButtons[i].MainText.text = ObjectiveController.Singleton.AllObjectives[index].ObjectiveText;

                    if(MissionSelectButtons[i].NumberToCollectSecond)
                        MissionSelectButtons[i].NumberToCollectSecond.text = ObjectiveController.Singleton.AllObjectives[index].NumberToCollect.ToString();

                    MissionSelectButtons[i].NumberToCollect.text = ObjectiveController.Singleton.AllObjectives[index].NumberToCollect.ToString();
                    // The button index is cast to a Difficulty, so button 0 shows the gold for
                    // difficulty value 0, button 1 for value 1, and so on.
                    MissionSelectButtons[i].CoinValue.text = ObjectiveController.Singleton.AllObjectives[index].GetGold((ObjectiveController.Difficulty)i).ToString();

                    if (ObjectiveController.Singleton.AllObjectives[index].Timed)
                        MissionSelectButtons[i].Clock.SetActive(true);

                    UIAlphaAtlasFixup _fixup = GetComponentInParent<UIAlphaAtlasFixup>();
                    _fixup.SetSprite(MissionSelectButtons[i].Icon, ObjectiveController.Singleton.AllObjectives[index].ObjectiveIcon);

                    if (MissionSelectButtons[i].IconSecond)
                        _fixup.SetSprite(MissionSelectButtons[i].IconSecond, ObjectiveController.Singleton.AllObjectives[index].ObjectiveIcon);

                    RectTransform _icon = MissionSelectButtons[i].Icon.GetComponent<RectTransform>();
                    Vector2 originPos = _icon.anchoredPosition;
                    // Each icon bobs up by 20 to 40 units over 0.8 to 1.2 s, back and forth for
                    // int.MaxValue loops.
                    _icon.DOAnchorPos(originPos + new Vector2(0, Random.Range(20, 40)), Random.Range(0.8f, 1.2f)).SetLoops(int.MaxValue, LoopType.Yoyo);
                }
            }
            else
            {
                for (int i = 0; i < MissionSelectButtons.Length; i++) 
                {
                    MissionSelectButtons[i].MainText.text = ObjectiveController.Singleton.AllObjectives[MissionSelectButtons[i].ObjectiveIndex].ObjectiveText;
                    MissionSelectButtons[i].CoinValue.text = ObjectiveController.Singleton.AllObjectives[MissionSelectButtons[i].ObjectiveIndex].GetGold((ObjectiveController.Difficulty)i).ToString();
                }
            }

            // Going from last to first leaves button 0 as the last sibling, drawn on top, with
            // MissionButtons placed above all of them.
            for (int i = MissionSelectButtons.Length-1; i >= 0; i--)
            {
                MissionSelectButtons[i].transform.SetAsLastSibling();
            }

            if (MissionSelectButtons[0].MissionButtons)
            {
                MissionSelectButtons[0].MissionButtons.SetAsLastSibling();
            }
        }
    }

    public void UpdateIcon(int index)
    {
        if (NumberToCollect)
        {
            UIAlphaAtlasFixup _fixup = GetComponentInParent<UIAlphaAtlasFixup>();
            NumberToCollect.text = MissionSelectButtons[index].NumberToCollect.text;
            // After the punch finishes, the scale is set back to one.
            NumberToCollect.transform.parent.GetComponent<RectTransform>().DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f).OnComplete(delegate() { NumberToCollect.transform.parent.GetComponent<RectTransform>().localScale = Vector3.one; });
            _fixup.SetSprite(ObjectiveIcon, MissionSelectButtons[index].Icon.sprite);
            ObjectiveIcon.transform.parent.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        // Leaving the screen restores the select backing and hides the objective icon panel.
        if (SelectMissionBacking)
        {
            SelectMissionBacking.SetActive(true);
            ObjectiveIcon.transform.parent.gameObject.SetActive(false);
        }
    }
}
