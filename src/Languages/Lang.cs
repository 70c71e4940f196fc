/*
 * Loads translated word tables from XML resources and turns keyed text into display strings.
 * Lang.Add parses one language document, cleans each entry with FixText and stores a LanguageWords
 * per language. CurrentWords picks the table for DrarevexSettings.Language, falling back to
 * USEnglish and then an empty table; Refresh re-picks it after a language change. Parse accepts
 * "~Key" or "~Key,arg,..." and resolves it through Get and Format, which fills {n} placeholders.
 * LangText wraps such a key with its resolved text, cached until Refresh is called on that
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Uninstall.Languages
{
    /// <summary>
    /// Equality, hashing and the == operators compare only the key text, so two instances with the
    /// same key are equal even if one has not been refreshed since a language change.
    /// </summary>
    public struct LangText
    {
        public LangText(string NewValue)
        {
            MyValue = NewValue;
            if (MyValue != null)
            {
                MyText = Lang.Parse(MyValue);
            }
            else
            {
                MyText = null;
            }
        }

        private string MyValue;
        private string MyText;

        public bool IsEmpty
        {
            get
            {
                // Tests the resolved text; a missing key resolves to "!" plus the key, so it does
                // not count as empty.
                return string.IsNullOrEmpty(MyText);
            }
        }

        public override int GetHashCode()
        {
            if (MyValue != null)
            {
                return MyValue.GetHashCode();
            }
            else
            {
                return 0;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is LangText)
            {
                return ((LangText)obj).Value == MyValue;
            }
            else
            {
                return false;
            }
        }

        public static bool operator ==(LangText x, LangText y)
        {
            return x.Value == y.Value;
        }

        public static bool operator !=(LangText x, LangText y)
        {
            return x.Value != y.Value;
        }

        /// <summary>
        /// Lets a LangText be used where a string is expected, yielding the cached translation.
        /// </summary>
        public static implicit operator string(LangText x)
        {
            return x.Text;
        }

        /// <summary>
        /// Re-resolves the key against the current word table; instances created before a language
        /// change keep showing the old language until this runs.
        /// </summary>
        public void Refresh()
        {
            if (MyValue != null)
            {
                MyText = Lang.Parse(MyValue);
            }
        }

        public string Value
        {
            get
            {
                return MyValue;
            }
        }

        public string Text
        {
            get
            {
                return MyText;
            }
        }

        public override string ToString()
        {
            return MyText;
        }
    }

    public class Lang
    {
        /// <summary>
        /// Lists loaded languages in enum declaration order, in an array sized by the number of
        /// loaded tables.
        /// </summary>
        public static LanguageNames[] GetLoaded()
        {
            LanguageNames[] Result = new LanguageNames[MyLanguages.Count];
            int Count = 0;
            LanguageNames[] Names = (LanguageNames[])Enum.GetValues(typeof(LanguageNames));
            for (int i = 0; i < Names.Length; i++)
            {
                if (MyLanguages.ContainsKey(Names[i]))
                {
                    Result[Count] = Names[i];
                    Count++;
                }
            }

            return Result;
        }

        public static LangText[] GetLoadedNames()
        {
            LangText[] Result = new LangText[MyLanguages.Count];
            int Count = 0;
            LanguageNames[] Names = (LanguageNames[])Enum.GetValues(typeof(LanguageNames));
            for (int i = 0; i < Names.Length; i++)
            {
                if (MyLanguages.ContainsKey(Names[i]))
                {
                    // Keys such as "~German" resolve through the native language names every
                    // loaded LanguageWords table adds, so each language is shown in its own name,
                    // such as Deutsch.
                    Result[Count] = new LangText("~" + Names[i].ToString());
                    Count++;
                }
            }

            return Result;
        }

        public static void Load(string Folder)
        {
            Load(Folder, (LanguageNames[])Enum.GetValues(typeof(LanguageNames)));
        }

        /// <summary>
        /// For each name, reads the entry assembly's embedded resource Folder + "." + name +
        /// ".xml"; for example Folder "Res" and German give "Res.German.xml". Names with no such
        /// resource are skipped. Exceptions from Add, such as for a language already loaded,
        /// propagate out.
        /// </summary>
        public static void Load(string Folder, LanguageNames[] Names)
        {
            Assembly Assem = null;
            Stream ST = null;
            StreamReader SR = null;
            string Text = null;

            for (int i = 0; i < Names.Length; i++)
            {
                Assem = Assembly.GetEntryAssembly();
                ST = Assem.GetManifestResourceStream(Folder + "." + Names[i] + ".xml");

                if (ST != null)
                {

                    SR = new StreamReader(ST);
                    Text = SR.ReadToEnd();
                    SR.Close();

                    Add(Text);
                }
            }
        }

        public static void Add(string Source)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.LoadXml(Source);
            Dictionary<string, string> List = new Dictionary<string, string>();
            // The root's name attribute must match a LanguageNames member with exact case; a
            // missing attribute or unknown name throws, and loading the same language twice makes
            // MyLanguages.Add throw.
            LanguageNames Language = (LanguageNames)Enum.Parse(typeof(LanguageNames), Doc.DocumentElement.Attributes["name"].Value);
            for (XmlNode Node = Doc.DocumentElement.FirstChild; Node != null; Node = Node.NextSibling)
            {
                // Entries are processed in document order, so a {~Key} reference in FixText can
                // only reach entries defined above it; each entry needs a unique name attribute.
                List.Add(Node.Attributes["name"].Value, FixText(Node.InnerText, List));
            }
            MyLanguages.Add(Language, new LanguageWords(Language, List));
        }

        /// <summary>
        /// Cleans entry text at load time. Spaces at the start of each line are dropped (tabs are
        /// kept) and trailing white space is trimmed. {} and {digits} are kept for Format, {~Key}
        /// becomes the quoted earlier entry, and any other {word} is emitted without braces. With
        /// Name = "App", "  Remove {~Name}?\r\n   {0} files" becomes "Remove 'App'?\r\n{0} files".
        /// </summary>
        private static string FixText(string Text, Dictionary<string, string> DefaultWords)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return Text;
            }
            StringBuilder Result = new StringBuilder();
            StringBuilder Code = new StringBuilder();
            char C;
            bool Started = false;
            bool NewLine = true;
            for (int i = 0; i < Text.Length; i++)
            {
                C = Text[i];
                if (C == '{')
                {
                    Started = true;
                }
                else if (C == '}')
                {
                    Started = false;
                    // After a placeholder the line has content, so later spaces on it are kept.
                    NewLine = false;
                    if (Code.Length == 0 || char.IsNumber(Code[0]))
                    {
                        Result.Append("{" + Code.ToString() + "}");
                    }
                    else if (Code.ToString().StartsWith("~"))
                    {
                        // The referenced name must already be in DefaultWords; otherwise the
                        // indexer throws and the whole language fails to load.
                        Result.Append("'" + DefaultWords[Code.ToString().Substring(1)] + "'");
                    }
                    else
                    {
                        Result.Append(Code);
                    }
                    Code.Length = 0;
                }
                else if (Started)
                {
                    Code.Append(C);
                }
                else
                {
                    if (!NewLine || C != ' ')
                    {
                        NewLine = (C == '\r' || C == '\n');
                        Result.Append(C);
                    }
                }
            }
            return Result.ToString().TrimEnd();
        }

        public static void Add(LanguageNames Language, Dictionary<string, string> DefaultWords)
        {
            MyLanguages.Add(Language, new LanguageWords(Language, DefaultWords));
        }

        private static LanguageWords MyCurrentWords = null;

        private static Dictionary<LanguageNames, LanguageWords> MyLanguages = new Dictionary<LanguageNames, LanguageWords>();

        /// <summary>
        /// Chosen lazily on first use, which may trigger the settings lookup in
        /// DrarevexSettings.Language; after that it changes only through Refresh.
        /// </summary>
        private static LanguageWords CurrentWords
        {
            get
            {
                if (MyCurrentWords == null)
                {
                    if (MyLanguages.ContainsKey(DrarevexSettings.Language))
                    {
                        MyCurrentWords = MyLanguages[DrarevexSettings.Language];
                    }
                    else if (MyLanguages.ContainsKey(LanguageNames.USEnglish))
                    {
                        MyCurrentWords = MyLanguages[LanguageNames.USEnglish];
                    }
                    else
                    {
                        MyCurrentWords = new LanguageWords();
                    }
                }
                return MyCurrentWords;
            }
        }

        public static void Refresh()
        {
            if (MyLanguages.ContainsKey(DrarevexSettings.Language))
            {
                MyCurrentWords = MyLanguages[DrarevexSettings.Language];
            }
            else if (MyLanguages.ContainsKey(LanguageNames.USEnglish))
            {
                MyCurrentWords = MyLanguages[LanguageNames.USEnglish];
            }
            else
            {
                MyCurrentWords = new LanguageWords();
            }
        }

        /// <summary>
        /// Text after the leading key is split on every comma into arguments, so arguments cannot
        /// contain commas. "~Files,3,~Name" calls Get("Files", "3", "~Name"). Text without a
        /// leading ~ is returned unchanged, or wrapped in question marks when Tools.IsDebugPC is
        /// true.
        /// </summary>
        public static string Parse(string Text)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return Text;
            }

            if (Text.StartsWith("~"))
            {
                if (Text.IndexOf(',') > -1)
                {
                    string[] Words = Text.Split(',');
                    string[] Result = new string[Words.Length - 1];
                    for (int i = 0; i < Result.Length; i++)
                    {
                        Result[i] = Words[i + 1];
                    }
                    return Get(Words[0].Substring(1), Result);
                }
                else
                {
                    return Get(Text.Substring(1));
                }
            }
            else if (Tools.IsDebugPC)
            {
                return ("?" + Text + "?");
            }
            else
            {
                return Text;
            }
        }

        /// <summary>
        /// A missing key yields "!" plus the key instead of throwing, making untranslated entries
        /// visible.
        /// </summary>
        public static string Get(string Name)
        {
            if (CurrentWords.Contains(Name))
            {
                return CurrentWords.Get(Name);
            }
            else
            {
                return ("!" + Name);
            }
        }

        /// <summary>
        /// String arguments beginning with ~ are translated in place in Values, so an array the
        /// caller passes directly is changed. A missing key gives "!" plus the key. Any exception,
        /// such as from an empty string argument or a placeholder index beyond Values, gives "!Bad
        /// Language Value," plus the key.
        /// </summary>
        public static string Get(string Name, params object[] Values)
        {
            try
            {
                if (CurrentWords.Contains(Name))
                {
                    string Word = null;
                    for (int i = 0; i < Values.Length; i++)
                    {
                        if (Values[i] is string)
                        {
                            Word = (string)Values[i];
                            if (Word != null && Word[0] == '~')
                            {
                                Values[i] = Get(Word.Substring(1));
                            }
                        }
                    }
                    return Format(CurrentWords.Get(Name), Values);
                }
                else
                {
                    return ("!" + Name);
                }
            }
            catch
            {
                return ("!Bad Language Value," + Name);
            }
        }

        /// <summary>
        /// Replaces each {n} with Values[n].ToString(), reading n through Tools.ToInt; there is no
        /// escape for literal braces, and text after an unclosed { is dropped. "{1} of {0}" with 3
        /// and 5 gives "5 of 3".
        /// </summary>
        private static string Format(string Text, object[] Values)
        {
            StringBuilder Result = new StringBuilder();
            StringBuilder Code = new StringBuilder();
            char C;
            bool Started = false;
            for (int i = 0; i < Text.Length; i++)
            {
                C = Text[i];
                if (C == '{')
                {
                    Started = true;
                }
                else if (C == '}')
                {
                    Started = false;
                    Result.Append(Values[Tools.ToInt(Code.ToString())].ToString());
                    Code.Length = 0;
                }
                else if (Started)
                {
                    Code.Append(C);
                }
                else
                {
                    Result.Append(C);
                }
            }

            return Result.ToString();
        }
    }
}
