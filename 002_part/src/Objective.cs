/*
 * Base component for mission objectives: it holds their icons, text, rewards and collection
 * counts, and offers virtual hooks for subclasses. InIt has to run before SetCollectionValue. InIt
 * turns the inspector NumberToCollect into the MaxCollect cap and starts the count at MinCollect,
 * and SetCollectionValue then grows the count with the mission level.
 */
using UnityEngine;

public class Objective : MonoBehaviour
{
    public Sprite ObjectiveIcon;
    public Sprite SecondObjectiveIcon;
    public string ObjectiveText;
    public string ObjectiveCompleteText;
    public TranslationManager.TranslationType ObjectiveTextTranslationType;
    public int NumberToCollect = 4;
    public int GoldReward = 10;
    public int UnlockLevel;
    public int MaxCollect;
    public int MinCollect;

    public bool SpawnObjectives = true;
    public bool Walkable = true;
    public bool Timed;

    /// <summary>
    /// Call once: a second call would copy the already lowered NumberToCollect into MaxCollect.
    /// </summary>
    public void InIt()
    {
        MaxCollect = NumberToCollect;
        NumberToCollect = MinCollect;

        SetObjectiveText();
    }

    public void SetObjectiveText()
    {
        ObjectiveText = TranslationManager.Singleton.GetTranslatedString(ObjectiveTextTranslationType);
    }

    /// <summary>
    /// Only even, non-zero mission levels change the count, to MinCollect plus half the level,
    /// clamped to the range. With Min 2 and Max 6, level 4 gives 4, and level 10 gives 7, which is
    /// clamped to 6. Odd levels keep the previous value.
    /// </summary>
    public void SetCollectionValue()
    {
        if (ObjectiveController.Singleton.CurrentMissionLevel % 2 == 0 && ObjectiveController.Singleton.CurrentMissionLevel != 0)
        {
            NumberToCollect = MinCollect;
            int add = ObjectiveController.Singleton.CurrentMissionLevel / 2;
            NumberToCollect += add;
            NumberToCollect = Mathf.Clamp(NumberToCollect, MinCollect, MaxCollect);
        }

    }

    /// <summary>
    /// Gold grows by 100 per chapter and per difficulty step, from 100 (chapter 0, EASY) to 500
    /// (chapter 2, HARD). Any other chapter, or a difficulty outside the three cases, returns 0.
    /// </summary>
    public int GetGold(ObjectiveController.Difficulty difficulty)
    {
        if(ObjectiveController.Singleton.ChapterIndex == 0)
        {
            switch(difficulty)
            {
                case ObjectiveController.Difficulty.EASY:
                    return 100;
                case ObjectiveController.Difficulty.MEDIUM:
                    return 200;
                case ObjectiveController.Difficulty.HARD:
                    return 300;
            }
        }

        if (ObjectiveController.Singleton.ChapterIndex == 1)
        {
            switch (difficulty)
            {
                case ObjectiveController.Difficulty.EASY:
                    return 200;
                case ObjectiveController.Difficulty.MEDIUM:
                    return 300;
                case ObjectiveController.Difficulty.HARD:
                    return 400;
            }
        }

        if (ObjectiveController.Singleton.ChapterIndex == 2)
        {
            switch (difficulty)
            {
                case ObjectiveController.Difficulty.EASY:
                    return 300;
                case ObjectiveController.Difficulty.MEDIUM:
                    return 400;
                case ObjectiveController.Difficulty.HARD:
                    return 500;
            }
        }

        return 0;
    }

    /// <summary>
    /// These hooks do nothing by default: CheckObjectiveComplete reports false and
    /// IncrementCompletion returns 0 unless overridden.
    /// </summary>
    public virtual void ResetObjective()
    { }

    public void Reset()
    { }

    public virtual bool CheckObjectiveComplete()
    { return false; }

    public virtual int IncrementCompletion(int value)
    {
        return 0;
    }

    public virtual void MissionStart()
    {

    }
}
