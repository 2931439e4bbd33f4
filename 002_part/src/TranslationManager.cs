using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent owner of the game's text. The strings come from Resources "Translations": one line
/// per key (the enum member name), a tab-separated column per language. A missing translation
/// falls back to English, and a missing key to its own name.
/// </summary>
public class TranslationManager : MonoBehaviour
{
    /// <summary>
    /// Member names are the table keys, and mission titles are saved as these names and parsed
    /// back with Enum.Parse, so names must not change.
    /// </summary>
    public enum TranslationType
    {
        ATTACK,
        BLIND,
        BUCKLE_BLAST,
        CANT_REACH_HERE,
        CONFUSION_CLOUD,
        CRITICAL,
        DEFENSE,
        DELIVER_DATA,
        DELIVER_INTEL,
        FEAR,
        FIND_INTEL,
        FIND_KEYCARD,
        FOUND,
        GOLD,
        INVESTIGATE_ENEMY_ACTIVITY,
        LEVEL,
        LVL,
        MAX,
        MAX_LEVEL,
        MISS,
        MISSION_COMPLETE,
        MISSION_FAILED,
        READY,
        RETRIEVE_DATA,
        REWARD,
        SELECT_A_MISSION,
        SHOCK,
        SLOW,
        SPY_RETURNED,
        SUSPECT,
        TIMED,
        TP,
        UNLOCK_WITH_TECH_WATCH
    }

    public enum CutsceneTranslationType
    {
        CUT_SCENE_BLANK
    }

    [Serializable]
    public struct LanguageFont
    {
        public SystemLanguage Language;
        public Font HeaderFont;
        public Font BodyFont;
    }

    public static TranslationManager Singleton;

    // Fonts for languages not listed in LanguageFonts.
    public Font HeaderFont;
    public Font BodyFont;
    public LanguageFont[] LanguageFonts;

    /// <summary>
    /// The languages the LanguageSelector offers; anything else is shown in English.
    /// </summary>
    private static readonly SystemLanguage[] supportedLanguages =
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

    private SystemLanguage currentLanguage = SystemLanguage.English;
    private Dictionary<string, string[]> strings = new Dictionary<string, string[]>();
    private List<string> columns = new List<string>();

    void Awake()
    {
        if (Singleton == null)
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
            LoadStrings();
            // Same key and default as LanguageSelector reads.
            currentLanguage = Supported((SystemLanguage)PlayerPrefs.GetInt("PlayerLanguage", (int)Application.systemLanguage));
        }
        else if (Singleton != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (Singleton == this)
            Singleton = null;
    }

    private void LoadStrings()
    {
        strings.Clear();
        columns.Clear();

        TextAsset data = Resources.Load<TextAsset>("Translations");
        if (data == null)
        {
            Debug.LogError("TranslationManager: no Translations table in Resources");
            return;
        }

        foreach (string rawLine in data.text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
                continue;

            string[] cells = line.Split('\t');
            // The first line names the columns: KEY, then one language per column.
            if (columns.Count == 0)
            {
                columns.AddRange(cells);
                continue;
            }

            for (int i = 1; i < cells.Length; i++)
                cells[i] = cells[i].Replace("\\n", "\n");
            strings[cells[0].Trim()] = cells;
        }
    }

    private static SystemLanguage Supported(SystemLanguage language)
    {
        return Array.IndexOf(supportedLanguages, language) >= 0 ? language : SystemLanguage.English;
    }

    private string Lookup(string key)
    {
        string[] cells;
        if (!strings.TryGetValue(key, out cells))
            return key;

        string translated = Cell(cells, currentLanguage.ToString());
        if (string.IsNullOrEmpty(translated))
            translated = Cell(cells, SystemLanguage.English.ToString());
        return string.IsNullOrEmpty(translated) ? key : translated;
    }

    private string Cell(string[] cells, string language)
    {
        int column = columns.IndexOf(language);
        return column > 0 && column < cells.Length ? cells[column] : null;
    }

    private Font GetFont(bool header)
    {
        if (LanguageFonts != null)
        {
            foreach (LanguageFont languageFont in LanguageFonts)
            {
                if (languageFont.Language == currentLanguage)
                    return header ? languageFont.HeaderFont : languageFont.BodyFont;
            }
        }
        return header ? HeaderFont : BodyFont;
    }

    public string GetTranslatedString(TranslationType type, Text text = null, bool header = true, int fixedFontSize = -1)
    {
        string translated = Lookup(type.ToString());
        if (text != null)
        {
            text.text = translated;
            SetFont(text, header, fixedFontSize);
        }
        return translated;
    }

    public string GetTranslatedString(CutsceneTranslationType type, Text text = null, bool header = true, int fixedFontSize = -1)
    {
        string translated = Lookup(type.ToString());
        if (text != null)
        {
            text.text = translated;
            SetFont(text, header, fixedFontSize);
        }
        return translated;
    }

    public string GetTranslatedMeshString(TranslationType type, TextMesh textMesh = null, bool header = true, int fixedFontSize = -1)
    {
        string translated = Lookup(type.ToString());
        if (textMesh != null)
        {
            textMesh.text = translated;
            SetFont(textMesh, header, fixedFontSize);
        }
        return translated;
    }

    /// <summary>
    /// Sets the language's font. -1 keeps dynamic sizing (best fit comes back if an AutoFontSetter
    /// saw it on). Any other size is in screen units, the canvas size times the CanvasScaler's
    /// scale, as LabelTranslator and AutoFontSetter pass it; the Text is left at the matching
    /// canvas size, so a caller that stores fontSize and passes it again gets the same size back.
    /// </summary>
    public void SetFont(Text text, bool header = true, int fixedFontSize = -1)
    {
        if (text == null)
            return;

        ApplyFont(text, header);

        if (fixedFontSize == -1)
        {
            AutoFontSetter setter = text.GetComponent<AutoFontSetter>();
            if (setter != null && setter.wasBestFit)
                text.resizeTextForBestFit = true;
            return;
        }

        CanvasScaler scaler = text.GetComponentInParent<CanvasScaler>();
        float scale = scaler != null && scaler.transform.localScale.x > 0f ? scaler.transform.localScale.x : 1f;

        int size;
        // Keeps the current size when it already gives the passed one, so truncation in the
        // callers' scaling never shrinks it.
        if ((int)(text.fontSize * scale) == fixedFontSize)
            size = text.fontSize;
        else if (text.resizeTextForBestFit && (int)(text.resizeTextMaxSize * scale) == fixedFontSize)
            size = text.resizeTextMaxSize;
        else
            size = Mathf.Max(1, Mathf.RoundToInt(fixedFontSize / scale));

        text.resizeTextForBestFit = false;
        text.fontSize = size;
    }

    public void SetFont(TextMesh textMesh, bool header = true, int fixedFontSize = -1)
    {
        if (textMesh == null)
            return;

        Font font = GetFont(header);
        if (font != null)
            textMesh.font = font;

        if (fixedFontSize != -1)
            textMesh.fontSize = fixedFontSize;
    }

    private void ApplyFont(Text text, bool header)
    {
        Font font = GetFont(header);
        if (font != null)
            text.font = font;
    }

    public SystemLanguage GetCurrentLanguage()
    {
        return currentLanguage;
    }

    /// <summary>
    /// Saves the choice and re-labels the loaded scene, hidden panels included: every LabelTranslator
    /// runs again, and every AutoFontSetter's text gets the new language's font at its current size.
    /// </summary>
    public void ChangeLanguage(SystemLanguage language)
    {
        currentLanguage = Supported(language);
        PlayerPrefs.SetInt("PlayerLanguage", (int)currentLanguage);
        PlayerPrefs.Save();

        foreach (LabelTranslator label in Resources.FindObjectsOfTypeAll<LabelTranslator>())
        {
            label.Start();
        }

        foreach (AutoFontSetter setter in Resources.FindObjectsOfTypeAll<AutoFontSetter>())
        {
            Text text = setter.GetComponent<Text>();
            if (text != null)
                ApplyFont(text, setter.Header);
            else
                SetFont(setter.GetComponent<TextMesh>(), setter.Header, -1);
        }
    }
}
