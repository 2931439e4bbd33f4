/*
 * Counts the spies that are not LOCKED. Each frame, if none of UiWindows is active, it polls every
 * spy's TimeToCompletion, which opens the mission complete screen once that spy's mission time has
 * passed.
 */
using UnityEngine;

public class SpyAgencyHqPopUp : MonoBehaviour
{
    public Spy[] PotentailSpys;
    public GameObject[] UiWindows;

    public int GetAvailableCount()
    {
        int count = 0;
        foreach(Spy s in PotentailSpys)
        {
            if (s.CurrentEquippedState != Spy.EquippedState.LOCKED)
                count++;
        }
        return count;
    }

    void Update()
    {
        bool show = true;
        for (int i = 0; i < UiWindows.Length; ++i)
        {
            if(UiWindows[i].activeSelf)
            {
                show = false;
                break;
            }
        }
        if(show)
        {
            for (int i = 0; i < PotentailSpys.Length; ++i)
            {
                PotentailSpys[i].TimeToCompletion();
            }
        }
    }
}
