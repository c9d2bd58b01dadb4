/*
 * Carries one viewer item, made of a wrapped comparable object with its image, description and
 * category, and orders items by that wrapped object.
 */
using System;
using System.Drawing;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.CategoryViewers
{
    [Serializable]
    class ObjectSelectedEventArgs : EventArgs, IComparable
    {
        public IComparable Object { get; set; }
        public Image Image { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string LanguageComponent { get; set; }

        public string CategoryTranslate()
        {
            return CategoryTranslate(LanguageComponent, Category);
        }

        public static string CategoryTranslate(string component, string s)
        {
            // Builds the key from @TR_, the component, _CATEGORY_ and the category passed through
            // HumanToAsciiConversion and upper-cased invariantly; the raw category is the
            // fallback.
            return LanguageSupport.Instance().TranslateEntryWithDefault("@TR_"+component+"_CATEGORY_" + HumanToAsciiConversion.Translate(s, "").ToUpperInvariant(), s);
        }

        public int CompareTo(object obj)
        {
            return Object.CompareTo((obj as ObjectSelectedEventArgs).Object);
        }
    }
}
