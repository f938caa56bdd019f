/*
 * Loads a tab-separated localization table into one lowercase-keyed dictionary per locale column
 * and serves string lookups from whichever dictionary is currently applied. The table is read
 * lazily on the first SetKey call, which then maps the locale code to its ResourceGroup and
 * applies it. Applying a locale swaps the active dictionary and publishes LocaleChangedEvent.
 * HasKey, LookupLocalized and Reset need a locale to have been applied first, because myCurrentLoc
 * and myLocaleId stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ni.utils.str;
using App;
using Animation2;

namespace Events
{
    public class LocaleManager : IPropertyStore
    {
        private readonly Dictionary<Str, ResourceGroup> myLocalesMap = new Dictionary<Str, ResourceGroup>();
        private ResourceGroup myLocaleId;
        private readonly Dictionary<ResourceGroup, Dictionary<Str, string>> myLocales = new Dictionary<ResourceGroup, Dictionary<Str, string>>();
        private bool myInitialized;
        private Dictionary<Str, string> myCurrentLoc;

        public LocaleManager() {
            GameContext.GetLogger(LogLevel.core)?.Log("blue", "LocaleTSV is up");
        }

        public bool IsReady() {
            return myInitialized;
        }

        /// <summary>
        /// The flag is set only after LoadLocales returns, so a load that throws is retried on the
        /// next call; an unknown code makes the map indexer throw KeyNotFoundException.
        /// </summary>
        public void SetKey(Str localeId) {
            if (!myInitialized) {
                LoadLocales();
                myInitialized = true;
            }
            ApplyLocale(myLocalesMap[localeId]);
        }
        
        public ResourceGroup GetValue() {
            return myLocaleId;
        }
        
        public bool HasKey(Str key) {
            return myCurrentLoc.ContainsKey(key);
        }

        /// <summary>
        /// Text that is not a valid key, or whose lowercased form has no Str, is returned
        /// unchanged.
        /// </summary>
        public string Resolve(string text) {
            if (!global::ni.utils.str.StringUtils.isValidLocalizationKey(text)) 
                return text;
            Str str = Str.get(text.ToLower());
            if (str != null) 
                return LookupLocalized(str);
            return text;
        }

        public string GetString(Str key) {
            if (!key.isValidLocalizationKey()) 
                return key.String;
            return LookupLocalized(key);
        }

        /// <summary>
        /// Keys are lowercased to match the loader's lowercased keys; a missing key returns the
        /// key's own text, while a key stored with an empty value returns an empty string.
        /// </summary>
        public string LookupLocalized(Str key) {
            myCurrentLoc.TryGetValue(key.toLower(), out string text);
            if (text == null) return key.String;
            return text;
        }
        /// <summary>
        /// The file under Assets/DontCommit takes precedence when it exists; otherwise the bundled
        /// Localization TextAsset is used.
        /// </summary>
        private static string LoadLocalizationText() {
            string result;
            TextFileWriter tsvRu = new TextFileWriter("Assets/DontCommit/Resources/Common/Config/Localization.txt", Encoding.UTF8);
            if (tsvRu.Exists()) result = tsvRu.ReadAllWithEncoding(Encoding.UTF8);
            else result = Resources.Load<TextAsset>("Common/Config/Localization").text;
            return result;
        }


        /// <summary>
        /// Header cell 0 labels the key column, and each later non-empty, not-yet-seen cell becomes
        /// a locale. For example, with header "LocalizationId\tru\ten" and row "Title\tA", key
        /// "title" maps to "A" for ru and to an empty string for en, with an error logged.
        /// </summary>
        protected void LoadLocales() {
            myLocales.Clear();
            myLocalesMap.Clear();
            // Rows split on CRLF or bare LF line endings.
            string[] lines = LoadLocalizationText().Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
            string[] header = lines[0].Split('\t');
            List<Dictionary<Str, string>> list = new List<Dictionary<Str, string>>();
            for (int i = 1; i < header.Length; i++) {
                Str localeName = Str.create(header[i]);
                ResourceGroup localeOut = new ResourceGroup(localeName);
                if (!string.IsNullOrEmpty(localeName.String) && !myLocales.ContainsKey(localeOut))
                {
                    Dictionary<Str, string> hashtable = new Dictionary<Str, string>();
                    myLocales.Add(localeOut, hashtable);
                    list.Add(hashtable);

                    myLocalesMap.Add(localeName, localeOut);
                }
            }
            for (int j = 1; j < lines.Length; j++) {
                string[] row = lines[j].Split('\t');
                for (int k = 0; k < list.Count; k++)
                {
                    // A duplicate key keeps its first value and logs an error once per locale.
                    Str key = Str.create(row[0].Trim().ToLower());
                    if (list[k].ContainsKey(key))
                        GameContext.GetLogger(LogLevel.error)?.Log("red", "Дубликат ключа локализации: " + key);
                    else if (row.Length <= k + 1)
                    {
                        Debug.LogError("missing locale entry: " + key);
                        list[k].Add(key, string.Empty);
                    }
                    else list[k].Add(key, row[k + 1]);
                }
            }
        }
        
        /// <summary>
        /// A locale missing from myLocales is ignored with no event; state is assigned before
        /// publishing so lookups through this manager already use the new dictionary.
        /// </summary>
        protected void ApplyLocale(ResourceGroup aLocale) {
            if (myLocales.ContainsKey(aLocale)) {
                myLocaleId = aLocale;
                myCurrentLoc = myLocales[aLocale];
                GameContext.GetLogger(LogLevel.core)?.Log("blue", "LocaleChangedEvent (" + aLocale + ") fire");
                LocaleChangedEvent.Publish();
            }
        }

        /// <summary>
        /// Writes the current locale's entries to Assets/exportLocale.txt as key-tab-value lines in
        /// dictionary order; the header always names ru whatever locale is active.
        /// </summary>
        public void Reset() {
            Dictionary<Str, string> ruLocale = myLocales[myLocaleId];
            TextFileWriter tsvRu = new TextFileWriter("Assets/exportLocale.txt", Encoding.UTF8);
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("LocalizationId\tru\n");
            foreach(var e in ruLocale) {
                strBuilder.Append(e.Key);
                strBuilder.Append("\t");
                strBuilder.Append(e.Value);
                strBuilder.Append("\n");
            }
            tsvRu.WriteAll(strBuilder.ToString());
        }
    }
}
