using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Texts of the game by ID, and currency symbols by ISO code, from the language's data in Resources
/// (one language: English).
/// </summary>
public class LocalizationManager
{
    /// <summary>
    /// How a currency's price is written.
    /// </summary>
    public class CurrencyData
    {
        public static CurrencyData Empty = new CurrencyData();

        public object symbol = string.Empty;

        /// <summary>
        /// Symbol before the amount.
        /// </summary>
        public bool pre;
    }

    /// <summary>
    /// The language's data file.
    /// </summary>
    [JsonObject]
    protected class LanguageData
    {
        public Dictionary<string, string> Texts = new Dictionary<string, string>();

        public Dictionary<string, CurrencyData> Currencies = new Dictionary<string, CurrencyData>();
    }

    public static string LanguageDataPath = "Localization/English";

    protected static LanguageData language;

    protected static LanguageData Language
    {
        get
        {
            if (language == null)
            {
                TextAsset data = Resources.Load(LanguageDataPath) as TextAsset;
                language = data != null ? JsonConvert.DeserializeObject<LanguageData>(data.text) : new LanguageData();
            }
            return language;
        }
    }

    /// <summary>
    /// Currency writing by upper-case ISO code.
    /// </summary>
    public static Dictionary<string, CurrencyData> CurrencyDataTable
    {
        get { return Language.Currencies; }
    }

    public static string GetLocalizedString(string id)
    {
        return GetLocalizedString(id, false);
    }

    /// <summary>
    /// The text with the ID; the ID itself when the language has none (logged unless silent).
    /// </summary>
    public static string GetLocalizedString(string id, bool silent)
    {
        string text;
        if (Language.Texts.TryGetValue(id, out text))
        {
            return text;
        }
        if (!silent)
        {
            Debug.Log("No localized text " + id);
        }
        return id;
    }

    public string GetLocalizedStringUseID(string id)
    {
        return GetLocalizedString(id, false);
    }

    public string GetLocalizedStringUseID(string id, bool silent)
    {
        return GetLocalizedString(id, silent);
    }
}
