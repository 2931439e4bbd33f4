/*
 * Chooses between the terms-of-use panel and the main menu from a saved flag, and starts menu
 * music. It handles Escape as a back step through panels or as a quit, and starts loading the HQ
 * or the tutorial comic.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    public GameObject mainMenu;
    public GameObject termsOfUse;
    public GameObject SettingsPanel, ButtonsPanel, CreditsPanel, CreditsButton, ConnectionErrorPanel;

    void Awake()
    {
        // A missing key reads as 0, so the terms show until the flag is saved as nonzero.
        if (PlayerPrefs.GetInt("TermsAccepted", 0) == 0)
        {
            mainMenu.SetActive(false);
            termsOfUse.SetActive(true);
        }
        else
        {
            mainMenu.SetActive(true);
            termsOfUse.SetActive(false);
        }
    }

	// Use this for initialization
	void Start ()
    {
        if(AudioControl.Singleton)
            AudioControl.Singleton.SwitchMusicTrack(AudioControl.MusicType.MENU, 0.5f, -1f);

        //This is placed in because some saves mess up the state of the game
        if (PlayerPrefs.GetInt("GoldBriefcases") == 0 && PlayerPrefs.GetInt("TotalGold") == 0)
        {
            // Applies only when both keys are 0 or absent.
            PlayerPrefs.SetInt("GoldBriefcases", 1);
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Escape closes settings (and credits inside it) first, then the connection error panel.
        // The last branch is reached only when settings is already inactive, so the app quits.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (SettingsPanel.activeInHierarchy)
            {
                if (CreditsPanel.activeInHierarchy)
                {
                    CreditsPanel.SetActive(false);
                    CreditsButton.SetActive(true);
                }
                SettingsPanel.SetActive(false);
                ButtonsPanel.SetActive(true);
            }

            else if(ConnectionErrorPanel.activeInHierarchy)
            {
                ConnectionErrorPanel.SetActive(false);
                ButtonsPanel.SetActive(true);
            }   
                     
            else if (!SettingsPanel.activeInHierarchy)
            {
                Application.Quit();
            }
        }
	}

    public void LoadHQ()
    {
        // The bool from LoadTutorialLevel picks the ComicBook scene over GumballHQ.
        if (TutorialManager.Singleton.LoadTutorialLevel(false))
            Loading.Singleton.LoadLevel("ComicBook", false);
        else
            Loading.Singleton.LoadLevel("GumballHQ", false);
    }
}
