/*
 * Keeps one language's translations as a table from lower-cased item id to text, with lookups that
 * fall back to a caller's default and a measure of how much of the table has text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Concept.Utils
{
    public class IntlLanguage
    {
        #region public Nethods

        public IntlLanguage(string code)
        {
            Code = code;
            _translations = new Hashtable();
        }

        public override string ToString()
        {
            if (Code != String.Empty)
                return Name + " (" + Code + ")";
            return Name;
        }

        public void SetTranslation(string id, string text)
        {
            // Ids are lower-cased, so lookups ignore case, and a literal backslash-n in the text
            // becomes the platform newline. An empty text still creates the id, which then counts
            // as missing a translation.
            _translations[id.ToLower()] = text.Replace(@"\n", Environment.NewLine);
        }

        public bool HasTranslation(string id)
        {
            return _translations.ContainsKey(id.ToLower());
        }

        public string Translate(string id, string defaultText)
        {
            if (id != null)
            {
                string key = id.ToLower();
                // An id that is present but empty returns defaultText, the same as an absent id.
                if (_translations.ContainsKey(key) && !String.IsNullOrEmpty((string)_translations[key]))
                    return (string)_translations[key];
                return defaultText;
            }
            return defaultText;
        }


        #endregion

        #region Public Properties

        public string Code { get; private set; }

        public string Name { get; set; }

        public string IconPath { get; set; }

        public TranslationStatus TranslationStatus
        {
            get
            {
                int percentage = 0;
                if ((IntlIds.Count() > 0))
                {
                    // The share of ids with empty text in whole percent, rounded down: 3 empty of
                    // 8 gives 37, so High. A language with no ids stays at 0 and so reports All.
                    percentage = 100 * IntlIdsMissingTranslation.Count() / IntlIds.Count();
                }
                if (percentage == 0)
                    return TranslationStatus.All;
                else
                if (percentage < 50)
                    return TranslationStatus.High;
                else
                if (percentage == 50)
                    return TranslationStatus.Half;
                else
                if (percentage < 100)
                    return TranslationStatus.Low;
                else
                if (percentage == 100)
                    return TranslationStatus.None;
                return TranslationStatus.UnDefined;
            }
        }

        public IEnumerable<string> IntlIds
        {
            get
            {
                return _translations.Keys.Cast<string>();
            }
        }

        public IEnumerable<string> IntlIdsMissingTranslation
        {
            get
            {
                // Sorted so the ids come out in alphabetical order.
                return IntlIds.Where(key => String.IsNullOrEmpty((string)_translations[key])).OrderBy(key=> key);
            }
        }

        #endregion

        #region Private Instance Fields

        private readonly Hashtable _translations;

        #endregion

        public static IntlLanguage NullLanguage
        {
            get
            {
                // Created on first use with an empty code, so its ToString shows only "(none)".
                IntlLanguage language = _nullLanguage;
                if (language == null)
                {
                    language = new IntlLanguage(String.Empty);
                    language.Name = "(none)";
                    _nullLanguage = language;
                }
                return language;
            }
        }

        private static IntlLanguage _nullLanguage;
    }
}
