using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Install
{
    /// <summary>
    /// Conversions the installer uses on registry, INI and file values.
    /// </summary>
    static class DConv
    {
        /// <summary>
        /// The object's text, or fallback when the object is null.
        /// </summary>
        public static string ToSafeString(object o, string fallback)
        {
            return o == null ? fallback : o.ToString();
        }

        /// <summary>
        /// True for text starting with 't', 'T' or a digit 1-9.
        /// </summary>
        public static bool ToBool(string data)
        {
            if (string.IsNullOrEmpty(data))
                return false;
            return data[0] == 't' || data[0] == 'T' || ((data[0] > '0') && (data[0] <= '9'));
        }

        /// <summary>
        /// NaN for empty or unparsable text; a comma counts as the decimal point.
        /// </summary>
        public static double ToDouble(string data)
        {
            if (string.IsNullOrEmpty(data))
                return double.NaN;
            data = data.Replace(',', '.').Trim();
            if (data.ToLowerInvariant() == "nan")
                return double.NaN;

            double rv;
            if (double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out rv))
                return rv;
            if (double.TryParse(data, out rv))
                return rv;
            return double.NaN;
        }

        /// <summary>
        /// MD5 of the file's bytes as 32 lower-case hex digits.
        /// </summary>
        public static string MD5ofFile(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(stream))
                        sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
        }
    }
}
