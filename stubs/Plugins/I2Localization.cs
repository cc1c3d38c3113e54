// Stand-in for the I2 Localization plug-in: the game's terms, in English, are read from the data file the game ships
// in its Resources folder (I2Languages.json, an object term -> text).
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> s_terms;

        /// <summary>The text of the term in the current language; the term itself when it has none.</summary>
        public static string GetTermTranslation(string Term)
        {
            if (s_terms == null)
            {
                TextAsset source = Resources.Load<TextAsset>("I2Languages");
                s_terms = source == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(source.text);
            }
            string translation;
            return s_terms.TryGetValue(Term, out translation) ? translation : Term;
        }
    }
}
