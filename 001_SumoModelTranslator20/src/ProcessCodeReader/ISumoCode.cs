/*
 * Holds a code's named string properties in two forms: SumoCode, a mutable dictionary-backed map
 * that can be cloned and compared, and SumoLine, a struct of three parallel arrays (key hash
 * codes, keys, values) built and read through the SumoLineApi extension methods.
 * SumoLineApi.Create turns a property dictionary, or a key set plus a matching value list, into a
 * SumoLine. The third Create overload returns a new line with one name added or replaced, and
 * leaves the source arrays untouched. Lookups on a SumoLine compare hash codes only, scanning from
 * the start and taking the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utl;

namespace ProcessCodeReader
{
    /// <summary>
    /// A map of Code properties (which each one being a string, actually). The most important is Symbol.
    /// </summary>
    public class SumoCode : IEquatable<SumoCode>, IProvideSumoProperty<string>, IClone<SumoCode>
    {
        /// <summary>
        /// Key order here is the dictionary's enumeration order, and both ToString and Equals
        /// depend on it.
        /// </summary>
        protected readonly Dictionary<string, string> PropertyCatalog;

        #region all kinds of constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SumoCode()
        {
            PropertyCatalog = new Dictionary<string, string>(5);
        }
        /// <summary>
        /// Set the capacity to avoid frequently resizing underlying memory.
        /// </summary>
        /// <param name="capacity"></param>
        public SumoCode(int capacity)
        {
            PropertyCatalog = new Dictionary<string, string>(capacity);
        }

        private SumoCode(SumoCode source)
        {
            // Copies the entries into a new dictionary, so later SetProperty calls on the clone do
            // not touch the source.
            PropertyCatalog = new Dictionary<string, string>(source.PropertyCatalog);
        }

        #endregion

        #region Properties
        public void SetProperty(string propertyName, string propertyValue)
        {
            // Null or empty names are ignored without error; any other name is added, or has its
            // value overwritten.
            if (string.IsNullOrEmpty(propertyName))
                return;
            PropertyCatalog[propertyName] = propertyValue;
        }

        public string GetProperty(string propertyName)
        {
            // Returns null both for a missing name and for a name whose stored value is null, so
            // callers cannot tell the two apart.
            if (string.IsNullOrEmpty(propertyName))
                return null;
            if (!PropertyCatalog.Keys.Contains(propertyName))
                return null;
            return PropertyCatalog[propertyName];
        }

        public IEnumerable<string> PropertyNames
        {
            get { return PropertyCatalog.Keys; }
        }
        #endregion

        #region Presentation
        /// <returns> e.g. T210=SP1*SP2 </returns>
        public override string ToString()
        {
            var str = new StringBuilder();
            str.Append(GetProperty("Symbol"));
            str.Append("=");
            // Takes the first key starting with "Expression" in enumeration order; with none, the
            // result ends at "=", and a missing Symbol as well gives just "=".
            var exprName = PropertyNames.FirstOrDefault(p => p.StartsWith("Expression"));
            if (exprName != null)
            {
                str.Append(GetProperty(exprName));
            }
            return str.ToString();
        }      
        #endregion

        #region Miscellaneous
        public SumoCode Clone()
        {
            return new SumoCode(this);
        }

        public bool Equals(SumoCode other)
        {
            if (other == null)
                return false;
            // Compares key-value pairs in enumeration order, so two codes holding the same entries
            // added in a different order can compare unequal.
            return PropertyCatalog.SequenceEqual(other.PropertyCatalog);
        }

        #endregion
    }

    /// <summary>
    /// Keys[i], Values[i] and HashCodes[i] describe the same property, so the three arrays must
    /// keep the same length.
    /// </summary>
    public struct SumoLine
    {
        public int [] HashCodes;
        public string[] Keys;
        public string[] Values;

        public override string ToString()
        {
            string row = SumoLineApi.GetProperty(this, "$row") ?? "?";
            string symbol = SumoLineApi.GetProperty(this, "Symbol");
            // Falls back to Default when there is no Expression entry, and to "..." when neither
            // exists, giving e.g. "12: T210 = SP1*SP2".
            string expr = SumoLineApi.GetProperty(this, "Expression") ?? SumoLineApi.GetProperty(this, "Default") ?? "...";
            return $"{row}: {symbol} = {expr}";
        }
    }

    public static class SumoLineApi
    {
        public static SumoLine Create(Dictionary<string, string> propertyCatalog)
        {
            var line = new SumoLine();
            int i = 0;
            int count = propertyCatalog.Count;

            line.HashCodes = new int[count];
            foreach (var key in propertyCatalog.Keys)
                line.HashCodes[i++] = key.GetHashCode();

            line.Keys = new string[count];
            i = 0;
            foreach (var key in propertyCatalog.Keys)
                line.Keys[i++] = key;

            line.Values = new string[count];
            i = 0;
            foreach (var key in propertyCatalog.Keys)
                line.Values[i++] = propertyCatalog[key];

            return line;
        }

        /// <summary>
        /// Values are taken by position in the set's enumeration order, so values needs at least
        /// keys.Count entries lined up with that order.
        /// </summary>
        public static SumoLine Create(HashSet<string> keys, List<string> values)
        {
            var line = new SumoLine();
            int i;
            int count = keys.Count;            

            i = 0;
            line.HashCodes = new int[count];
            foreach (var key in keys)
                line.HashCodes[i++] = key.GetHashCode();

            i = 0;
            line.Keys = new string[count];
            foreach (var key in keys)
                line.Keys[i++] = key;

            line.Values = new string[count];
            i = 0;
            for (; i < count; ++i)
                line.Values[i] = values[i];

            return line;
        }

        /// <summary>
        /// Add or replace name-value pair, returning a new object.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SumoLine Create(SumoLine src, string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                return src;

            SumoLine line = new SumoLine();
            int i = 0;
            int indexOfOld = -1;
            int count = src.Keys.Length;
            int newLen = count;

            // Finds the first slot whose stored hash equals the name's hash; when none matches,
            // the loop leaves i equal to count.
            var hashName = name.GetHashCode();
            for (; i < count; ++i)
            {
                if (src.HashCodes[i] == hashName)
                {
                    indexOfOld = i;
                    break;
                }
            }

            // existed is true when the scan found no match (i reached count); the arrays then grow
            // by one so the name can be appended at index count.
            bool existed = i == count;
            if (existed)
                ++newLen;
            
            line.HashCodes = new int[newLen];
            for (i = 0; i < count; ++i)
                line.HashCodes[i] = src.HashCodes[i];
            if (existed)
                line.HashCodes[count] = hashName;

            line.Keys = new string[newLen];
            for (i = 0; i < count; ++i)
                line.Keys[i] = src.Keys[i];
            if (existed)
                line.Keys[count] = name; //count should not be indexOfOld in this case.

            line.Values = new string[newLen];
            for (i = 0; i < count; ++i)
                line.Values[i] = indexOfOld == i ? value : src.Values[i];
            if (existed)
                line.Values[count] = value;

            return line;
        }


        /// <summary>
        /// Compares hash codes only, not the key strings, and returns the first matching index or
        /// -1.
        /// </summary>
        internal static int IndexOf(this SumoLine src, string name)
        {
            var hashName = name.GetHashCode();
            for (int i = 0; i < src.Keys.Length; ++i)
            {
                if (src.HashCodes[i] == hashName)
                    return i;
            }
            return -1;
        }


        public static string GetProperty(this SumoLine src, string name)
        {
            var index = src.IndexOf(name);
            if (index != -1)
                return src.Values[index];
            return null;
        }


        /// <summary>
        /// A TryGet-style lookup: the bool separates a missing name from a stored null value, which
        /// GetProperty cannot do.
        /// </summary>
        public static bool Get(this SumoLine src, string name, out string val)
        {
            var index = src.IndexOf(name);
            if (index == -1)
            {
                val = null;
                return false;
            }
            else
            {
                val = src.Values[index];
                return true;
            }
        }

    }
}
