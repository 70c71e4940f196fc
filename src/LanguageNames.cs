/*
 * Lists the interface languages as enum members, whose numeric values follow their order from
 * zero.
 */
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Uninstall
{
    public enum LanguageNames
    {
        /// <summary>
        /// As the first member, USEnglish is the default value of any LanguageNames field that is
        /// never set.
        /// </summary>
        USEnglish,
        Arabic,
        Bulgarian,
        ChineseSimplified,
        Czech,
        Danish,
        Dutch,
        French,
        German,
        Greek,
        Hindi,
        Hungarian,
        Indonesian,
        Italian,
        Japanese,
        Korean,
        Latvian,
        Norwegian,
        Persian,
        Polish,
        Portuguese,
        Romanian,
        Russian,
        Slovak,
        Slovenian,
        Spanish,
        Swedish,
        Thai,
        Turkish,
        Ukrainian,
        Vietnamese,
        /// <summary>
        /// Inserting a member anywhere above shifts the numeric value of every member after it.
        /// </summary>
        USEnglishBack
    }
}
