/*
 * On start, keeps the screen awake, selects the first quality level whose name contains "fastest"
 * in any letter case, caps the frame rate and loads the Intro scene.
 */
using UnityEngine;


public class QualitySettingEditor : MonoBehaviour {

    // Use this for initialization
    void Start () {

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        string[] qualityLevels = QualitySettings.names;

        foreach (string qualityLevel in qualityLevels)
        {
            if (qualityLevel.ToLower().Contains("fastest"))
            {
                QualitySettings.SetQualityLevel(System.Array.IndexOf(qualityLevels, qualityLevel));
                break;
            }
        }

        // With vSync disabled, Unity uses targetFrameRate to limit the rate to 30.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        Application.LoadLevel("Intro");
    }
}
