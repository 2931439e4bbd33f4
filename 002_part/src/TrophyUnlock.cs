/*
 * Gates the trophy room behind an HQ purchase. A click opens HqUpgrades at item 2 with Upgrade as
 * the close-time callback. After buying, closing the window runs Upgrade, which opens the doors,
 * shows a tutorial popup and saves "TrophiesUnlocked". SetUnlocked shows or hides the door objects
 * and sets pathfinding walkability at each one.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrophyUnlock : MonoBehaviour , IPointerClickHandler
{
    public HqUpgrades HqUpgradeScreen;
    public Animator AnimationController;
    public GameObject[] Doors;

    public void Start()
    {
        // Only the exact string "Unlocked" counts; a missing key or any other value keeps the
        // doors closed.
        if (PlayerPrefs.HasKey("TrophiesUnlocked"))
        {
            if (PlayerPrefs.GetString("TrophiesUnlocked") == "Unlocked")
            {
                SetUnlocked(true);
            }
            else
            {
                SetUnlocked(false);
            }
        }
        else
        {
            SetUnlocked(false);
        }
    }

    public void OnPointerClick(PointerEventData clickEvent)
    {
        // Upgrade runs when the window closes on its upgrade or completed screen, that is, once
        // item 2's level is 1 or more; forceOpen opens it on any screen.
        HqUpgradeScreen.UpgradeCallBack = null;
        HqUpgradeScreen.ActivateAnimCallBack = Upgrade;
        HqUpgradeScreen.ActivateWindow(2, true);
        HqUpgradeScreen.CloseWithoutUnlockingCallBack = null;
    }

    public void Upgrade()
    {
        StartCoroutine("ShowAnim");

        HQExtrasTutorial tutorialPanel = Instantiate(Resources.Load<HQExtrasTutorial>("TutorialPopUpHQ"));
        tutorialPanel.ShowTrophiesUnlock();
        PlayerPrefs.SetString("TrophiesUnlocked", "Unlocked");
    }

    IEnumerator ShowAnim()
    {
        AnimationController.Play("OpenDoor");

        yield return new WaitForSeconds(0.1f);
        // The sprite hides 0.1 seconds in and the doors open at 2.1 seconds.
        GetComponent<SpriteRenderer>().enabled = false;
        yield return new WaitForSeconds(2f);
        SetUnlocked();
    }

    public void SetUnlocked(bool unlock = true)
    {
        for (int i = 0; i < Doors.Length; i++)
        {
            Doors[i].gameObject.SetActive(!unlock);
            // Takes the pathfinding node nearest each door and makes it walkable only when
            // unlocked.
            AstarPath.active.GetNearest(Doors[i].transform.position).node.Walkable = unlock;
        }
    }
}
