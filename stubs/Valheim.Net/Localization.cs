// Stand-in for Valheim's Localization (global namespace): the selected language and its word
// table. Localize replaces each "$token" with its translation (unknown tokens stay as they are).
// Changing the language empties the table and raises OnLanguageChange, so the owners of words
// (Jotunn's LocalizationManager, the vanilla item names) add the new language's words again.
using System;
using System.Collections.Generic;
using System.Text;

public class Localization
{
    private static Localization s_instance;
    private string m_language = "English";
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public static event Action OnLanguageChange;

    public static Localization instance
    {
        get
        {
            if (s_instance == null) s_instance = new Localization();
            return s_instance;
        }
    }

    public string GetSelectedLanguage()
    {
        return m_language;
    }

    public void SetLanguage(string language)
    {
        if (string.IsNullOrEmpty(language)) return;
        m_language = language;
        m_translations.Clear();
        OnLanguageChange?.Invoke();
    }

    /// <summary>Adds a word of the selected language; the key is given without the "$".</summary>
    public void AddWord(string key, string value)
    {
        if (string.IsNullOrEmpty(key)) return;
        m_translations[key.TrimStart('$')] = value;
    }

    public bool TryTranslate(string word, out string translated)
    {
        string key = (word ?? "").TrimStart('$');
        return m_translations.TryGetValue(key, out translated);
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text ?? "";
        StringBuilder result = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '$')
            {
                int end = i + 1;
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
                string key = text.Substring(i + 1, end - i - 1);
                if (key.Length > 0 && m_translations.TryGetValue(key, out string word))
                {
                    result.Append(word);
                    i = end;
                    continue;
                }
            }
            result.Append(text[i]);
            i++;
        }
        return result.ToString();
    }
}
