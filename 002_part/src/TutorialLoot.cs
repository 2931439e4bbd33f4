/*
 * Looting this object hides the tutorial window and loads the ComicBook scene instead of the
 * normal loot behaviour.
 */
using System.Collections;
using UnityEngine;

public class TutorialLoot : LootableObject
{
    protected override IEnumerator LootAnimation()
    {
        TutorialManager.Singleton.HideWindow();
        Loading.Singleton.LoadLevel("ComicBook", false);
        yield return (null);
    }
}
