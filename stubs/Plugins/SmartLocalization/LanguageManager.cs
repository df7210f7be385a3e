// Stands in for Smart Localization's LanguageManager (SmartLocalization): the texts of the loaded
// language, read from the language file the game ships in its Resources:
// Resources/Localization/<language code>.json, one JSON object of key -> text. English is the one shipped.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;
        public string nativeName;

        public SmartCultureInfo(string languageCode, string englishName, string nativeName)
        {
            this.languageCode = languageCode;
            this.englishName = englishName;
            this.nativeName = nativeName;
        }
    }

    public class LanguageManager
    {
        public const string LanguageFolder = "Localization/";

        static LanguageManager instance;

        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null) instance = new LanguageManager(new SmartCultureInfo("en", "English", "English"));
                return instance;
            }
        }

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        LanguageManager(SmartCultureInfo culture)
        {
            CurrentlyLoadedCulture = culture;
            TextAsset file = Resources.Load<TextAsset>(LanguageFolder + culture.languageCode);
            if (file == null)
            {
                Debug.LogError("LanguageManager: no language file Resources/" + LanguageFolder + culture.languageCode);
                return;
            }
            texts = JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
        }

        public bool HasKey(string key)
        {
            return key != null && texts.ContainsKey(key);
        }

        // The text for the key; null (and a warning) when the language has no such key.
        public string GetTextValue(string key)
        {
            string text;
            if (key != null && texts.TryGetValue(key, out text)) return text;
            Debug.LogWarning("LanguageManager: no text for key '" + key + "'");
            return null;
        }
    }
}
