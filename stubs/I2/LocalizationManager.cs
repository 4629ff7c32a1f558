// Stand-in for I2 Localization's LocalizationManager (namespace I2.Loc). The translation table is
// Resources/I2Languages.csv: a header "Key,<language>,<language>..." and one row per term.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        /// <summary>Resources path of the translation table.</summary>
        public const string TablePath = "I2Languages";

        private static readonly object s_Lock = new object();
        private static List<string> s_Languages;
        private static Dictionary<string, string[]> s_Terms;
        private static string s_CurrentLanguage;

        static LocalizationManager()
        {
            Host.HostReset += () => { lock (s_Lock) { s_Languages = null; s_Terms = null; s_CurrentLanguage = null; } };
        }

        /// <summary>
        /// The language texts are shown in. It starts as the system's language when the table has
        /// it, else the table's first one. Setting a language the table has re-localizes every
        /// Localize component; other values are ignored.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                EnsureLoaded();
                return s_CurrentLanguage;
            }
            set
            {
                EnsureLoaded();
                if (!HasLanguage(value))
                {
                    Debug.LogWarning("I2: no language " + value + " in the translation table");
                    return;
                }
                if (value == s_CurrentLanguage) return;
                s_CurrentLanguage = value;
                LocalizeAll(true);
            }
        }

        public static bool HasLanguage(string language)
        {
            EnsureLoaded();
            return !string.IsNullOrEmpty(language) && s_Languages.Contains(language);
        }

        /// <summary>
        /// The term's text in the current language (or overrideLanguage). A term missing from the
        /// table comes back as it was given, so text that is already translated passes through; an
        /// empty cell falls back to the table's first language. The RTL and parameter options have
        /// no effect here.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            if (TryGetTranslation(Term, out string translation, overrideLanguage)) return translation;
            return Term;
        }

        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
        }

        // True when the table has the term; Translation is its text in the language.
        private static bool TryGetTranslation(string Term, out string Translation, string overrideLanguage = null)
        {
            Translation = null;
            EnsureLoaded();
            if (string.IsNullOrEmpty(Term) || !s_Terms.TryGetValue(Term, out var texts)) return false;
            int column = s_Languages.IndexOf(overrideLanguage ?? s_CurrentLanguage);
            Translation = column >= 0 && !string.IsNullOrEmpty(texts[column]) ? texts[column] : texts[0];
            return true;
        }

        /// <summary>Re-translates every Localize component, active or not.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (var go in Engine.LiveObjects())
            {
                foreach (var localize in go.GetComponents<Localize>()) localize.OnLocalize(Force);
            }
        }

        private static void EnsureLoaded()
        {
            lock (s_Lock)
            {
                if (s_Terms != null) return;
                var languages = new List<string>();
                var terms = new Dictionary<string, string[]>();
                var table = Resources.Load<TextAsset>(TablePath);
                if (table == null) Debug.LogError("I2: translation table Resources/" + TablePath + " not found");
                else
                {
                    var rows = ParseCsv(table.text);
                    if (rows.Count > 0)
                    {
                        for (int i = 1; i < rows[0].Count; i++) languages.Add(rows[0][i].Trim());
                        for (int r = 1; r < rows.Count; r++)
                        {
                            var row = rows[r];
                            if (row.Count == 0 || string.IsNullOrWhiteSpace(row[0])) continue;
                            var texts = new string[Math.Max(1, languages.Count)];
                            for (int i = 0; i < texts.Length; i++) texts[i] = i + 1 < row.Count ? row[i + 1] : string.Empty;
                            terms[row[0].Trim()] = texts;
                        }
                    }
                }
                s_Languages = languages;
                s_Terms = terms;
                s_CurrentLanguage = StartLanguage(languages);
            }
        }

        private static string StartLanguage(List<string> languages)
        {
            var system = Application.systemLanguage;
            string name = system == SystemLanguage.ChineseSimplified || system == SystemLanguage.ChineseTraditional ? "Chinese" : system.ToString();
            if (languages.Contains(name)) return name;
            return languages.Count > 0 ? languages[0] : string.Empty;
        }

        // Rows of a CSV text: fields split at commas; a quoted field may hold commas, line breaks
        // and doubled quotes.
        private static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    if (any || field.Length > 0) row.Add(field.ToString());
                    if (row.Count > 0) rows.Add(row);
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any || field.Length > 0) row.Add(field.ToString());
            if (row.Count > 0) rows.Add(row);
            return rows;
        }
    }
}
