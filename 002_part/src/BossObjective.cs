/*
 * Boss variant of the collect objective, holding name, portrait, icon and gold reward fields for
 * display.
 */
using UnityEngine;

public class BossObjective : CollectObjective 
{
    
    public TranslationManager.TranslationType BossWin;
    public string ComicName;
    public TranslationManager.TranslationType BossName;
    public GameObject EliteIcon;
    public int BossGoldReward;
    public Sprite Portrait;

    public override bool CheckObjectiveComplete()
    {
        // Unlike the base class, this needs an exact match, so a count past the target (for
        // example 4 of 3) never completes.
        if (numberCollected == NumberToCollect)
        {
            numberCollected = 0;
            return true;
        }
        return false;
    }
}
