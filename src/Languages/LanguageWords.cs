/*
 * Holds one language's word table as a key-to-text dictionary and answers the lookups Lang makes.
 * The loading constructor adds each language's name written in that language, so keys such as
 * "German" resolve the same way in every loaded table.
 */
using System.Collections.Generic;

namespace Uninstall.Languages
{
    class LanguageWords
    {
        /// <summary>
        /// An empty table that Lang uses when no usable language is loaded; every lookup through
        /// Lang then reports the key as missing.
        /// </summary>
        public LanguageWords()
        {
            MyWords = new Dictionary<string, string>();
        }
        /// <summary>
        /// The given dictionary is kept and extended, not copied. If the loaded file already
        /// defines one of these names, Dictionary.Add throws ArgumentException, which propagates
        /// out of Lang.Add.
        /// </summary>
        public LanguageWords(LanguageNames NewName, Dictionary<string, string> NewDefault)
        {
            MyName = NewName;
            MyWords = NewDefault;

            MyWords.Add("Urdu", "اردو");
            MyWords.Add("Malay", "Melayu");
            MyWords.Add("Maltese", "Malti");
            MyWords.Add("Welsh", "Cymraeg");
            MyWords.Add("Dutch", "Nederlands");
            MyWords.Add("Estonian", "Eesti");

            MyWords.Add("Finnish", "suomi");
            MyWords.Add("Catalan", "Català");

            MyWords.Add("Bulgarian", "Български");
            MyWords.Add("Arabic", "العربية");
            MyWords.Add("ChineseSimplified", "中文 (简体)");
            MyWords.Add("Czech", "Čeština");
            MyWords.Add("Danish", "dansk");
            MyWords.Add("French", "Français");
            MyWords.Add("German", "Deutsch");
            MyWords.Add("Greek", "Ελληνικά");
            MyWords.Add("HaitianCreole", "Kreyòl ayisyen");
            MyWords.Add("Hebrew", "עברית");
            MyWords.Add("Hindi", "हिंदी");
            MyWords.Add("HmongDaw", "Hmoob Daw");
            MyWords.Add("Hungarian", "magyar");
            MyWords.Add("Indonesian", "Indonesia");
            MyWords.Add("Italian", "Italiano");
            MyWords.Add("Japanese", "日本語");
            MyWords.Add("Korean", "한국어");
            MyWords.Add("Latvian", "Latviešu");
            MyWords.Add("Lithuanian", "Lietuvių");
            MyWords.Add("Norwegian", "Norsk");
            MyWords.Add("Persian", "فارسی");
            MyWords.Add("Polish", "Polski");
            MyWords.Add("Portuguese", "Português");
            MyWords.Add("Romanian", "Română");
            MyWords.Add("Russian", "русский");
            MyWords.Add("Slovak", "slovenčina");
            MyWords.Add("Slovenian", "slovenščina");
            MyWords.Add("Spanish", "Español");
            MyWords.Add("Swedish", "Svenska");
            MyWords.Add("Thai", "ไทย");
            MyWords.Add("Turkish", "Türkçe");
            MyWords.Add("Ukrainian", "українська");
            MyWords.Add("USEnglish", "English");
            MyWords.Add("Vietnamese", "Tiếng Việt");
        }
        private Dictionary<string, string> MyWords;

        private LanguageNames MyName;
        public LanguageNames Name
        {
            get
            {
                return MyName;
            }
            set
            {
                MyName = value;
            }
        }

        public bool Contains(string Name)
        {
            return MyWords.ContainsKey(Name);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key; Lang calls Contains first.
        /// </summary>
        public string Get(string Name)
        {
            return MyWords[Name];
        }
    }
}
