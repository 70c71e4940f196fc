/*
 * Keeps application settings as a string-keyed dictionary saved to an XML file in a folder under
 * SystemInformation.AppFolder, and works out the interface language from it. Load creates the
 * folder and fills the dictionary. The typed Get and Set methods only touch memory, so changes
 * reach disk only through Save, which rewrites the whole file. The Language property reads its
 * stored value lazily and falls back to the OS culture. Its setter stores the choice, asks Lang to
 * reselect its word table, saves, and raises OnLanguageChanged. File and folder errors are
 * swallowed, leaving the settings empty or unsaved instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Uninstall
{
    public class DrarevexSettings
    {
        /// <summary>
        /// Raised only from the Language setter, after the new value has been stored, Lang has been
        /// refreshed and the settings saved, so handlers already see the word table for the new
        /// language.
        /// </summary>
        public static event VEmpty OnLanguageChanged;

        public static void Load()
        {
            // A failure to create the folder is ignored; LoadValues then finds no file and the
            // settings stay empty.
            string Folder = SystemInformation.AppFolder + Path.DirectorySeparatorChar + "Drarevex Studios" + Path.DirectorySeparatorChar;

            try
            {
                if (!Directory.Exists(Folder))
                {
                    Directory.CreateDirectory(Folder);
                }
            }
            catch
            {
            }

            LoadValues();
        }

        private static void LoadValues()
        {
            // Clearing first makes a second Load replace earlier values instead of failing on
            // duplicate keys.
            MyValues.Clear();
            string FileName = SystemInformation.AppFolder + Path.DirectorySeparatorChar + "Drarevex Studios" + Path.DirectorySeparatorChar + "Settings.xml";

            if (File.Exists(FileName))
            {
                try
                {
                    string Text = Tools.Load(FileName);
                    XmlDocument Doc = new XmlDocument();
                    Doc.LoadXml(Text);
                    // Each child of the root element becomes one entry, keyed by its element name
                    // with its inner text as value, matching the layout Save writes. A repeated
                    // element name makes Add throw; the catch below then keeps the entries read so
                    // far and drops the rest. An unreadable or malformed file leaves the
                    // dictionary empty.
                    for (XmlNode Node = Doc.DocumentElement.FirstChild; Node != null; Node = Node.NextSibling)
                    {
                        MyValues.Add(Node.Name, Node.InnerText);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Writes every in-memory value as an element named by its key under a Settings root,
        /// replacing the file. The Language setter calls it; otherwise it must be called
        /// explicitly, since the Set methods persist nothing. Any failure, including creating the
        /// folder, is swallowed.
        /// </summary>
        public static void Save()
        {
            string FileName = null;
            try
            {
                string Folder = SystemInformation.AppFolder + Path.DirectorySeparatorChar + "Drarevex Studios";

                if (!Directory.Exists(Folder))
                {
                    Directory.CreateDirectory(Folder);
                }

                FileName = SystemInformation.AppFolder + Path.DirectorySeparatorChar + "Drarevex Studios" + Path.DirectorySeparatorChar + "Settings.xml";
                StringBuilder Sb = new StringBuilder();
                Sb.Append("<Settings>\r\n");
                foreach (KeyValuePair<string, string> Ki in MyValues)
                {
                    // The key is used as the element name on both tags, so it must be a valid XML
                    // name for LoadValues to read the file back; the value is escaped as element
                    // text.
                    Sb.Append("\t<" + Tools.AttEncode(Ki.Key) + ">" + Tools.XmlEncode(Ki.Value) + "</" + Tools.AttEncode(Ki.Key) + ">\r\n");
                }

                Sb.Append("</Settings>\r\n");
                Tools.Save(FileName, Sb.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holds every setting as text; typed getters convert on each read and typed setters store
        /// the ToString output.
        /// </summary>
        private static Dictionary<string, string> MyValues = new Dictionary<string, string>();
        private static bool SaveWarning = true;

        /// <summary>
        /// Returns null when the key is absent; a stored value is never null, because SetString
        /// removes the key instead.
        /// </summary>
        public static string GetString(string Name)
        {
            if (MyValues.ContainsKey(Name))
            {
                return MyValues[Name];
            }
            else
            {
                return null;
            }
        }

        public static string GetString(string Name, string Default)
        {
            if (MyValues.ContainsKey(Name))
            {
                return MyValues[Name];
            }
            else
            {
                return Default;
            }
        }

        /// <summary>
        /// A null value deletes the key, so GetString then returns null or the supplied default;
        /// any other value adds or overwrites.
        /// </summary>
        public static void SetString(string Name, string Value)
        {
            if (Value == null)
            {
                if (MyValues.ContainsKey(Name))
                {
                    MyValues.Remove(Name);
                }
            }
            else
            {
                if (MyValues.ContainsKey(Name))
                {
                    MyValues[Name] = Value;
                }
                else
                {
                    MyValues.Add(Name, Value);
                }
            }
        }

        public static double GetDouble(string Name)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Tools.ToDouble(MyValues[Name]);
            }
            else
            {
                return 0;
            }
        }

        public static double GetDouble(string Name, double Default)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Tools.ToDouble(MyValues[Name]);
            }
            else
            {
                return Default;
            }
        }

        public static void SetDouble(string Name, double Value)
        {
            if (MyValues.ContainsKey(Name))
            {
                MyValues[Name] = Value.ToString();
            }
            else
            {
                MyValues.Add(Name, Value.ToString());
            }
        }

        public static int GetInteger(string Name)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Tools.ToInt(MyValues[Name]);
            }
            else
            {
                return 0;
            }
        }

        public static int GetInteger(string Name, int Default)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Tools.ToInt(MyValues[Name]);
            }
            else
            {
                return Default;
            }
        }

        public static void SetInteger(string Name, int Value)
        {
            if (MyValues.ContainsKey(Name))
            {
                MyValues[Name] = Value.ToString();
            }
            else
            {
                MyValues.Add(Name, Value.ToString());
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False" in any case, with surrounding white
        /// space allowed, and throws FormatException otherwise; SetBoolean writes exactly those
        /// strings.
        /// </summary>
        public static bool GetBoolean(string Name)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Convert.ToBoolean(MyValues[Name]);
            }
            else
            {
                return false;
            }
        }

        public static bool GetBoolean(string Name, bool Default)
        {
            if (MyValues.ContainsKey(Name))
            {
                return Convert.ToBoolean(MyValues[Name]);
            }
            else
            {
                return Default;
            }
        }

        public static void SetBoolean(string Name, bool Value)
        {
            if (MyValues.ContainsKey(Name))
            {
                MyValues[Name] = Value.ToString();
            }
            else
            {
                MyValues.Add(Name, Value.ToString());
            }
        }

        /// <summary>
        /// MyLanguage caches the stored text and also serves as the already-read flag: while it is
        /// null the getter consults the settings, afterwards it returns MyLanguageValue directly.
        /// </summary>
        private static string MyLanguage = null;
        private static LanguageNames MyLanguageValue = LanguageNames.USEnglish;
        public static LanguageNames Language
        {
            get
            {
                if (MyLanguage == null)
                {
                    MyLanguage = GetString("Language");
                    // An absent or empty setting picks a language from the current culture; that
                    // choice is only cached in memory, not stored in the settings.
                    if (string.IsNullOrEmpty(MyLanguage))
                    {
                        MyLanguageValue = FindLanguage();
                        MyLanguage = MyLanguageValue.ToString();
                    }
                    else
                    {
                        try
                        {
                            // Parsing ignores case, so "german" matches German. If the text names
                            // no enum member, the exception is swallowed and MyLanguageValue stays
                            // USEnglish. Because MyLanguage is no longer null, the setting is not
                            // parsed again.
                            LanguageNames Value = (LanguageNames)Enum.Parse(typeof(LanguageNames), MyLanguage, true);
                            MyLanguageValue = Value;
                        }
                        catch
                        {
                        }
                    }
                }
                return MyLanguageValue;
            }
            set
            {
                // The comparison is against the cached text, so assigning the current language
                // does nothing; if the getter has never run, MyLanguage is null and any assignment
                // goes through.
                if (MyLanguage != value.ToString())
                {
                    MyLanguage = value.ToString();
                    MyLanguageValue = value;
                    SetString("Language", MyLanguage);
                    // Lang.Refresh reads Language back, so the fields above must be set first;
                    // saving and the event follow, so listeners run with the new word table in
                    // place.
                    Uninstall.Languages.Lang.Refresh();
                    Save();
                    if (OnLanguageChanged != null)
                    {
                        OnLanguageChanged();
                    }
                }
            }
        }

        public static bool LanguageRTL
        {
            get
            {
                // Only Arabic and Persian count as right-to-left among the interface languages.
                return (Language == LanguageNames.Arabic || Language == LanguageNames.Persian);
            }
        }

        /// <summary>
        /// Decides direction from the first strong character. It returns true as soon as a code
        /// point in U+0591–U+06FF appears, which spans the Hebrew and Arabic blocks, and false at
        /// the first other letter. Digits, spaces and punctuation are skipped, so "12 שלום" gives
        /// true and "A שלום" gives false. Null, empty, or text with neither gives false.
        /// </summary>
        public static bool TestLanguageRTL(string Text)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return false;
            }

            for (int i = 0; i < Text.Length; i++)
            {
                int j = Text[i];
                // The range test must come before IsLetter, since Hebrew and Arabic letters are
                // letters too and would otherwise take the false branch.
                if (j >= 0x0591 && j <= 0x06FF)
                {
                    return true;
                }
                if (char.IsLetter(Text[i]))
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the current culture's two-letter ISO code to a LanguageNames value, defaulting to
        /// USEnglish for unlisted codes. Several codes map to another listed language: ca and eu to
        /// Spanish, sr, hr and bs to Bulgarian, be to Russian, ug to Persian, nb and nn to
        /// Norwegian, and ab to Turkish.
        /// </summary>
        private static LanguageNames FindLanguage()
        {
            LanguageNames Result = LanguageNames.USEnglish;
            string Name = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
            switch (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "ar":
                    Result = LanguageNames.Arabic;
                    break;
                case "zh":
                    Result = LanguageNames.ChineseSimplified;
                    break;
                case "ja":
                    Result = LanguageNames.Japanese;
                    break;
                case "ko":
                    Result = LanguageNames.Korean;
                    break;
                case "fa":
                    Result = LanguageNames.Persian;
                    break;
                case "hi":
                    Result = LanguageNames.Hindi;
                    break;
                case "th":
                    Result = LanguageNames.Thai;
                    break;
                case "bg":
                    Result = LanguageNames.Bulgarian;
                    break;
                case "cs":
                    Result = LanguageNames.Czech;
                    break;
                case "da":
                    Result = LanguageNames.Danish;
                    break;
                case "nl":
                    Result = LanguageNames.Dutch;
                    break;
                case "en":
                    Result = LanguageNames.USEnglish;
                    break;
                case "fr":
                    Result = LanguageNames.French;
                    break;
                case "de":
                    Result = LanguageNames.German;
                    break;
                case "el":
                    Result = LanguageNames.Greek;
                    break;
                case "hu":
                    Result = LanguageNames.Hungarian;
                    break;
                case "id":
                    Result = LanguageNames.Indonesian;
                    break;
                case "it":
                    Result = LanguageNames.Italian;
                    break;
                case "lv":
                    Result = LanguageNames.Latvian;
                    break;
                case "no":
                    Result = LanguageNames.Norwegian;
                    break;
                case "pl":
                    Result = LanguageNames.Polish;
                    break;
                case "pt":
                    Result = LanguageNames.Portuguese;
                    break;
                case "ro":
                    Result = LanguageNames.Romanian;
                    break;
                case "ru":
                    Result = LanguageNames.Russian;
                    break;
                case "sk":
                    Result = LanguageNames.Slovak;
                    break;
                case "sl":
                    Result = LanguageNames.Slovenian;
                    break;
                case "ca":
                    Result = LanguageNames.Spanish;
                    break;
                case "es":
                    Result = LanguageNames.Spanish;
                    break;
                case "eu":
                    Result = LanguageNames.Spanish;
                    break;
                case "sv":
                    Result = LanguageNames.Swedish;
                    break;
                case "tr":
                    Result = LanguageNames.Turkish;
                    break;
                case "uk":
                    Result = LanguageNames.Ukrainian;
                    break;
                case "vi":
                    Result = LanguageNames.Vietnamese;
                    break;
                case "sr":
                    Result = LanguageNames.Bulgarian;
                    break;
                case "hr":
                    Result = LanguageNames.Bulgarian;
                    break;
                case "bs":
                    Result = LanguageNames.Bulgarian;
                    break;
                case "nb":
                    Result = LanguageNames.Norwegian;
                    break;
                case "nn":
                    Result = LanguageNames.Norwegian;
                    break;
                case "be":
                    Result = LanguageNames.Russian;
                    break;
                case "ug":
                    Result = LanguageNames.Persian;
                    break;
                case "ab":
                    Result = LanguageNames.Turkish;
                    break;
            }
            // Checked after the switch so it overrides the Arabic result: these full culture
            // names, lowercased above (ar-MA becomes ar-ma), select French instead.
            if (Name == "ar-ma" || Name == "ar-tn" || Name == "ar-eg" || Name == "ar-lb" || Name == "ar-dz")
            {
                Result = LanguageNames.French;
            }
            return Result;
        }
    }
}
