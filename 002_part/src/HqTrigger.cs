/*
 * Drives the HQ tutorial. Each UpdateTutorial call shows the next TriggerStrings entry in the HQ
 * pop-up, picks the speaker portrait and applies that step's scene changes: finding Nicole and
 * setting her talking, placing and hiding a BobertArrow copy, and disabling then re-enabling
 * Nicole's collider. Step 3 first opens the upgrade NPC's object and shows its pop-up only on the
 * following call. After the last entry it enables Nicole's object, dismisses the pop-up, records
 * the tutorial state and unpauses, and further calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HqTrigger : TutorialTrigger {

    public Image Portrait;

    public Sprite[] Portraits;

    public GameObject BobertArrow;

    /// <summary>
    /// Found at step 0 and used by steps 1 and 4 onward and by the closing branch, so the sequence
    /// depends on step 0 running first.
    /// </summary>
    private NicoleMissionNPC nicole;

    /// <summary>
    /// Makes step 3 take two calls: the first opens the upgrade NPC object and returns without
    /// advancing, the second finds this set and shows the pop-up.
    /// </summary>
    private bool upgradesOpen;

    private GameObject newArrow;

    public override void UpdateTutorial()
    {
        if (currentIndex > TriggerStrings.Length)
            return;

        // Closing branch: currentIndex moves past Length so the guard above ignores any later
        // call.
        if (currentIndex == TriggerStrings.Length)
        {
            nicole.ObjectToEnable.SetActive(true);
            TutorialManager.Singleton.PlayingHQTut = false;
            TutorialManager.Singleton.HQPopUp.FinalDismissPopUp();
            currentIndex++;
            TutorialManager.Singleton.SetHQTutorialState(true, false);
            PauseMenu.Paused = false;
            TutorialManager.Singleton.TutorialPause = false;
            return;
        }

        if (currentIndex == 3 && !upgradesOpen)
        {
            upgradesOpen = true;
            // The upgrade NPC is looked up by its object name, Bobert_UpgradeNPC.
            var upgradeNpc = GameObject.Find("Bobert_UpgradeNPC").GetComponent<BobartLarryNPC>();
            upgradeNpc.ObjectToEnable.SetActive(true);
            return;
        }

        Debug.Log("Current Index = " + currentIndex);
        TutorialManager.Singleton.HQPopUp.ShowPopUp(TriggerStrings[currentIndex]);

        var alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();

        // Index 7 and indexes above 8 match no case, so the previous step's portrait stays.
        switch (currentIndex)
        {
            case 0:
            case 1:
            case 4:
            case 5:
            case 6:
                alphaFixup.SetSprite(Portrait, Portraits[0]);
                break;
            case 2:
            case 3:
                alphaFixup.SetSprite(Portrait, Portraits[1]);
                break;
            case 8:
                alphaFixup.SetSprite(Portrait, Portraits[2]);
                break;
        }
        

        if (currentIndex == 0)
        {
            Debug.Log("CAMERA POSITION BEFORE: " + Camera.main.transform.position);
            Debug.Log("CAMERA POSITION AFTER: " + Camera.main.transform.position);

            nicole = FindObjectOfType<NicoleMissionNPC>();
            nicole.SetTalking();
        }

        if (currentIndex == 1)
        {
            
            TutorialManager.Singleton.TutorialPause = true;

            // Nicole's collider stays off from step 1 until the step 4 check below turns it back
            // on.
            nicole.GetComponent<BoxCollider2D>().enabled = false;
            StartCoroutine(ResetNicole());
            PauseMenu.Paused = true;
            TutorialManager.Singleton.HQPopUp.SetButtonToFinalDismiss();
            // The arrow copy is created once and reused, placed at scene root at a fixed world
            // position, then hidden again at step 2.
            if(newArrow == null)
            {
                newArrow = Instantiate(BobertArrow);
                newArrow.transform.SetParent(null);
            }

            newArrow.transform.position = new Vector3(-13.5f, 1.5f, 0.2f);
            newArrow.SetActive(true);
        }

        if (currentIndex == 2)
        {
            TutorialManager.Singleton.TutorialPause = true;

            TutorialManager.Singleton.HQPopUp.SetButtonToDismiss();

            if (newArrow != null)
            {
                newArrow.SetActive(false);
                
            }
                
        }

        if (currentIndex == 3)
        {
            TutorialManager.Singleton.TutorialPause = true;
        }

        if (currentIndex == 4)
        {
            TutorialManager.Singleton.TutorialPause = true;
            TutorialManager.Singleton.HQPopUp.SetButtonToFinalDismiss();
        }

        if (currentIndex >= 4)
        {
            nicole.GetComponent<BoxCollider2D>().enabled = true;
        }

        if (currentIndex == 5)
        {
            TutorialManager.Singleton.TutorialPause = true;
            TutorialManager.Singleton.HQPopUp.SetButtonToDismiss();
        }

        if (currentIndex > 5)
        {
            TutorialManager.Singleton.TutorialPause = true;
        }
        

        currentIndex++;
    }

    /// <summary>
    /// Returns Nicole to her idle animation 2 seconds after step 1 starts this coroutine.
    /// </summary>
    private IEnumerator ResetNicole()
    {
        yield return new WaitForSeconds(2);
        nicole.ResetAnimationToIdle();
    }
}
