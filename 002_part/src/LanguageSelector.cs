/*
 * Lets the player cycle through nine languages in a UI text field and apply the chosen one through
 * TranslationManager. The name shown and the SystemLanguage applied come from two parallel arrays
 * that share one static index. Start seeds that index from PlayerPrefs or the device language.
 * NextLanguage and PreviousLanguage then step it with wraparound, and each calls ButtonChange to
 * refresh the apply button. SetLanguage switches language and refreshes objective text only when
 * the choice differs from the active language.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelector : MonoBehaviour
{
    public Text LanguageText;
    public Image ApplyButton;
    public Sprite GreenButton;
    public Sprite GreyButton;

    /// <summary>
    /// Static, so every selector shares the chosen index and it outlives any one instance; it
    /// starts at 0.
    /// </summary>
    private static int currentIndex;
    private UIAlphaAtlasFixup alphaFixup;

    /// <summary>
    /// Entry i must name the same language as systemLanguages[i], since both arrays are read with
    /// currentIndex.
    /// </summary>
    private string[] languages =
    {
        "English",
        "Français",
        "Italiano",
        "Русский",
        "Türkçe",
        "Português",
        "Español",
        "日本語",
        "한국어"
    };

    private SystemLanguage[] systemLanguages =
    {
        SystemLanguage.English,
        SystemLanguage.French,
        SystemLanguage.Italian,
        SystemLanguage.Russian,
        SystemLanguage.Turkish,
        SystemLanguage.Portuguese,
        SystemLanguage.Spanish,
        SystemLanguage.Japanese,
        SystemLanguage.Korean
    };

    void Start()
    {
        SetCurrentIndex();
        // ButtonChange needs this reference, so it is looked up before the first ButtonChange
        // call.
        alphaFixup = GetComponentInParent<UIAlphaAtlasFixup>();
        LanguageText.text = languages[currentIndex];
        ButtonChange();
    }

    public void NextLanguage()
    {
        // Wraps around, so from index 8, the last of nine, it goes to 0.
        if (currentIndex == languages.Length - 1)
            currentIndex = 0;
        else
            ++currentIndex;

        LanguageText.text = languages[currentIndex];
        ButtonChange();
    }
    
    public void PreviousLanguage()
    {
        if (currentIndex == 0)
            currentIndex = languages.Length - 1;
        else
            --currentIndex;

        LanguageText.text = languages[currentIndex];
        ButtonChange();
    }

    private void ButtonChange()
    {
        // Apply is green and clickable only when the shown language differs from the active one;
        // otherwise it is grey and disabled.
        if (TranslationManager.Singleton.GetCurrentLanguage() != systemLanguages[currentIndex])
        {
            alphaFixup.SetSprite(ApplyButton, GreenButton);
            ApplyButton.GetComponent<Button>().interactable = true;
        }
        else if (TranslationManager.Singleton.GetCurrentLanguage() == systemLanguages[currentIndex])
        {
            alphaFixup.SetSprite(ApplyButton, GreyButton);
            ApplyButton.GetComponent<Button>().interactable = false;
        }
    }

    public void SetLanguage()
    {
        if (TranslationManager.Singleton.GetCurrentLanguage() != systemLanguages[currentIndex])
        {
            TranslationManager.Singleton.ChangeLanguage(systemLanguages[currentIndex]);
            // Skipped when no ObjectiveController singleton exists.
            if (ObjectiveController.Singleton != null) ObjectiveController.Singleton.UpdateObjectiveTranslations();
        }
    }

    private void SetCurrentIndex()
    {
        // A saved or device language outside these nine cases leaves currentIndex unchanged; for
        // example, German keeps the previous index, or 0 on first use.
        switch(PlayerPrefs.GetInt("PlayerLanguage", (int)Application.systemLanguage))
        {
            case (int)SystemLanguage.English: currentIndex = 0; break;
            case (int)SystemLanguage.French: currentIndex = 1; break;
            case (int)SystemLanguage.Italian: currentIndex = 2; break;
            case (int)SystemLanguage.Russian: currentIndex = 3; break;
            case (int)SystemLanguage.Turkish: currentIndex = 4; break;
            case (int)SystemLanguage.Portuguese: currentIndex = 5; break;
            case (int)SystemLanguage.Spanish: currentIndex = 6; break;
            case (int)SystemLanguage.Japanese: currentIndex = 7; break;
            case (int)SystemLanguage.Korean: currentIndex = 8; break;
        }
    }
}
