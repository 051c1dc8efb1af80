// Stand-in for I2 Localization (I2.Loc), written from the game's calls: terms read from Resources/I2Languages.json.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Terms and language names are parsed from a JSON text resource the first time Sources or
    /// CurrentLanguage is read, into one LanguageSource that every lookup reads as Sources[0]. The
    /// starting language is the saved preference if it matches a name exactly, else English if
    /// listed, else the first language; when the JSON lists no languages, English alone is added.
    /// Setting CurrentLanguage ignores a name that matches nothing, even after the part from "(" on
    /// is dropped; otherwise it saves the chosen name and raises OnLocalizeEvent at once.
    /// </summary>
    public delegate void OnLocalizeCallback();

    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        public string[] Languages;

        public string GetTranslation(int p_index)
        {
            return Languages != null && p_index >= 0 && p_index < Languages.Length ? Languages[p_index] : null;
        }
    }

    public class LanguageSource
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public Dictionary<string, TermData> mTerms = new Dictionary<string, TermData>();

        public int GetLanguageIndex(string p_language, bool p_allowDiscartingRegion = true)
        {
            for (int i = 0; i < mLanguages.Count; i++) if (mLanguages[i].Name == p_language) return i;
            if (p_allowDiscartingRegion && p_language != null)
            {
                string bare = p_language.Split('(')[0].Trim();
                for (int i = 0; i < mLanguages.Count; i++) if (mLanguages[i].Name.Split('(')[0].Trim() == bare) return i;
            }
            return -1;
        }

        public TermData GetTermData(string p_term)
        {
            TermData term;
            return p_term != null && mTerms.TryGetValue(p_term, out term) ? term : null;
        }
    }

    public static class LocalizationManager
    {
        const string prefsKey = "I2 Language";
        static List<LanguageSource> sources;
        static string currentLanguage;

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<LanguageSource> Sources
        {
            get
            {
                if (sources == null) Load();
                return sources;
            }
        }

        static void Load()
        {
            LanguageSource source = new LanguageSource();
            TextAsset file = Resources.Load<TextAsset>("I2Languages");
            JObject root = file != null ? JObject.Parse(file.text) : new JObject();
            foreach (JToken language in (JArray)root["languages"] ?? new JArray())
                source.mLanguages.Add(new LanguageData { Name = (string)language["name"], Code = (string)language["code"] });
            if (source.mLanguages.Count == 0) source.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
            foreach (KeyValuePair<string, JToken> term in (JObject)root["terms"] ?? new JObject())
                source.mTerms[term.Key] = new TermData { Term = term.Key, Languages = term.Value.ToObject<string[]>() };
            sources = new List<LanguageSource> { source };
            string saved = PlayerPrefs.GetString(prefsKey, string.Empty);
            currentLanguage = source.GetLanguageIndex(saved, false) >= 0 ? saved
                : source.GetLanguageIndex("English", false) >= 0 ? "English" : source.mLanguages[0].Name;
            // The start language is told once, from the frame loop, so listeners added at start hear it too.
            EngineHost.Post(() => OnLocalizeEvent?.Invoke());
        }

        public static string CurrentLanguage
        {
            get
            {
                if (sources == null) Load();
                return currentLanguage;
            }
            set
            {
                int index = Sources[0].GetLanguageIndex(value, true);
                if (index < 0) return;
                currentLanguage = sources[0].mLanguages[index].Name;
                PlayerPrefs.SetString(prefsKey, currentLanguage);
                OnLocalizeEvent?.Invoke();
            }
        }

        public static string CurrentLanguageCode
        {
            get { return Sources[0].mLanguages[Sources[0].GetLanguageIndex(CurrentLanguage, false)].Code; }
        }

        public static bool HasLanguage(string p_language, bool p_allowDiscartingRegion = true, bool p_initialize = true)
        {
            return Sources[0].GetLanguageIndex(p_language, p_allowDiscartingRegion) >= 0;
        }

        public static List<string> GetAllLanguages()
        {
            return Sources[0].mLanguages.ConvertAll(l => l.Name);
        }

        public static TermData GetTermData(string p_term)
        {
            return Sources[0].GetTermData(p_term);
        }

        // A missing term (or a missing translation) gives the term itself, so callers can always Replace on it.
        public static string GetTermTranslation(string p_term)
        {
            TermData term = GetTermData(p_term);
            string translation = term != null ? term.GetTranslation(Sources[0].GetLanguageIndex(CurrentLanguage, false)) : null;
            return string.IsNullOrEmpty(translation) ? (p_term ?? string.Empty) : translation;
        }
    }
}
