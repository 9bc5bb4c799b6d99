// Stand-in for the I2 Localization asset (namespace I2.Loc): LocalizationManager with the current language
// and term lookup, as the game's scripts call it. The terms come from the game's terms file
// Assets/Resources/I2Languages.json (language code -> term -> text), read once when first needed.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static string mCurrentLanguageCode = "en";
        static Dictionary<string, Dictionary<string, string>> mLanguages;
        static string mFirstLanguage;

        public static string CurrentLanguageCode
        {
            get { return mCurrentLanguageCode; }
            set { mCurrentLanguageCode = value; }
        }

        /// <summary>The text of the term in the current language (or overrideLanguage); the term itself when it has none.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            LoadTerms();
            if (Term == null)
            {
                return null;
            }
            string lLanguage = overrideLanguage ?? mCurrentLanguageCode;
            Dictionary<string, string> lTerms;
            if (lLanguage == null || !mLanguages.TryGetValue(lLanguage, out lTerms))
            {
                if (mFirstLanguage == null)
                {
                    return Term;
                }
                lTerms = mLanguages[mFirstLanguage];
            }
            string lText;
            return lTerms.TryGetValue(Term, out lText) ? lText : Term;
        }

        static void LoadTerms()
        {
            if (mLanguages != null)
            {
                return;
            }
            mLanguages = new Dictionary<string, Dictionary<string, string>>();
            string lPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources", "I2Languages.json");
            if (!File.Exists(lPath))
            {
                return;
            }
            using (JsonDocument lDocument = JsonDocument.Parse(File.ReadAllText(lPath)))
            {
                foreach (JsonProperty lLanguage in lDocument.RootElement.EnumerateObject())
                {
                    Dictionary<string, string> lTerms = new Dictionary<string, string>();
                    foreach (JsonProperty lTerm in lLanguage.Value.EnumerateObject())
                    {
                        lTerms[lTerm.Name] = lTerm.Value.GetString();
                    }
                    mLanguages[lLanguage.Name] = lTerms;
                    if (mFirstLanguage == null)
                    {
                        mFirstLanguage = lLanguage.Name;
                    }
                }
            }
        }
    }
}
