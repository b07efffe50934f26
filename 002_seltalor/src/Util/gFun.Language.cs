/*
 * Loads the user-interface texts from per-language tab-separated files and looks them up by key.
 * It falls back to English and then to the key itself. LoadLanguage fills the current dictionary,
 * ReadTextFromLanguage reads from it, and LanguageChange also saves the choice and republishes
 * every text as a WPF application resource. Both dictionaries are shared static state, replaced
 * whole rather than edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace seltalor.Util
{
    public static partial class gFun
    {
        //texts of the current language (keys the file lacks hold the English text)
        private static Dictionary<string, string> mdicLanguageText = new Dictionary<string, string>();
        /// <summary>
        /// English (file 2) is read only once, on first need, by either ReadTextFromLanguage or
        /// LoadLanguage.
        /// </summary>
        private static Dictionary<string, string> mdicEnglishText = null;

        /// <summary>
        /// The lookup goes current language, then English, then the key itself. A key missing from
        /// both, such as "10062", is returned as "10062".
        /// </summary>
        public static string ReadTextFromLanguage(string id)
        {
            string strText;
            if (mdicLanguageText.TryGetValue(id, out strText))
            {
                return strText;
            }
            if (mdicEnglishText == null)
            {
                mdicEnglishText = ReadLanguageFile(2);
            }
            if (mdicEnglishText.TryGetValue(id, out strText))
            {
                return strText;
            }
            return id;
        }

        /// <summary>
        /// The order matters. RefreshLanguageResources reads mdicLanguageText, so it must run after
        /// LoadLanguage. The choice is saved to the local ini under LANGUAGE/default.
        /// </summary>
        public static void LanguageChange(int languageId)
        {
            gVar.gintCurLanguageID = languageId;
            LoadLanguage(languageId);
            gVar.giniLocal.WriteString("LANGUAGE", "default", languageId.ToString());
            RefreshLanguageResources();
        }

        /// <summary>
        /// Reads the texts of the language, English filling the keys the language has no text for.
        /// </summary>
        public static void LoadLanguage(int languageId)
        {
            if (mdicEnglishText == null)
            {
                mdicEnglishText = ReadLanguageFile(2);
            }
            // The chosen language's own texts take precedence, and English only fills its gaps.
            // Loading English itself (id 2) simply copies nothing.
            Dictionary<string, string> dicText = ReadLanguageFile(languageId);
            foreach (KeyValuePair<string, string> kv in mdicEnglishText)
            {
                if (!dicText.ContainsKey(kv.Key))
                {
                    dicText[kv.Key] = kv.Value;
                }
            }
            // The whole dictionary is replaced in one assignment, so readers never see a
            // half-filled set.
            mdicLanguageText = dicText;
        }

        //Resources\Lang\<id>.txt: one "key<TAB>text" line per key, \n written as an escape
        internal static Dictionary<string, string> ReadLanguageFile(int languageId)
        {
            Dictionary<string, string> dicText = new Dictionary<string, string>();
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Lang", languageId.ToString() + ".txt");
            // A missing file gives an empty set. Every key then falls back to English or to the
            // key itself.
            if (!File.Exists(strFile))
            {
                return dicText;
            }
            foreach (string strLine in File.ReadAllLines(strFile, Encoding.UTF8))
            {
                int intTab = strLine.IndexOf('\t');
                // A line with no tab, or one starting with a tab (empty key), is skipped. A
                // repeated key keeps its last text.
                if (intTab > 0)
                {
                    // The text is everything after the first tab, so later tabs stay in it. A
                    // written backslash-n becomes a real line break, as in "a\nb".
                    dicText[strLine.Substring(0, intTab)] = strLine.Substring(intTab + 1).Replace("\\n", "\n");
                }
            }
            return dicText;
        }

        //every text becomes an application resource (one merged dictionary, swapped whole), so {DynamicResource key} changes with the language
        private static object mobjLanguageResources = null;

        private static void RefreshLanguageResources()
        {
            System.Windows.ResourceDictionary dicResources = new System.Windows.ResourceDictionary();
            foreach (KeyValuePair<string, string> kv in mdicLanguageText)
            {
                dicResources[kv.Key] = kv.Value;
            }
            // The previous language dictionary is removed before the new one is added, so only one
            // is ever merged and its keys cannot shadow the new texts.
            System.Windows.Application.Current.Resources.MergedDictionaries.Remove(mobjLanguageResources as System.Windows.ResourceDictionary);
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(dicResources);
            mobjLanguageResources = dicResources;
        }
    }
}
