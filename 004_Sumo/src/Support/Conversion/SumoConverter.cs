using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Sumo.Support.DataManipulation;
using static Sumo.Support.DataManipulation.Constants;
using Sumo.Support.Logging;

namespace Sumo.Support.Conversion
{
    static class SumoConverter
    {
        static public Dictionary<string, double> KnownValues { get; private set; }
        static public ParameterCollection SystemSettings { get; set; }

        static SumoConverter()
        {
            KnownValues = new Dictionary<string, double>();
            KnownValues["nan"] = double.NaN;
        }

        /// <summary>
        /// Builds a DateTime from six groups captured by Core.CoreDateTime, taken as year, month,
        /// day, hour, minute and second. A string that does not match, or parts out of range such
        /// as month 13, give DateTime.MinValue.
        /// </summary>
        static public DateTime FromCoreDate(string time)
        {
            Match match = Core.CoreDateTime.Match(time);
            if (match != null && match.Success)
            {
                DateTime rv = DateTime.MinValue;
                try
                {
                    rv = new DateTime(Convert.ToInt32(match.Groups[1].Value), Convert.ToInt32(match.Groups[2].Value), Convert.ToInt32(match.Groups[3].Value), Convert.ToInt32(match.Groups[4].Value), Convert.ToInt32(match.Groups[5].Value), Convert.ToInt32(match.Groups[6].Value));
                }
                catch (Exception e)
                {
                    rv = DateTime.MinValue;
                }
                return rv;
            }
            return DateTime.MinValue;
        }

        static public double ToDouble(this string data)
        {
            if (string.IsNullOrEmpty(data))
                return double.NaN;
            // Commas become dots before any lookup or parse, so "1,5" parses as 1.5.
            data = data.Replace(',', '.').Trim();

            // A string equal to a system parameter symbol is replaced by that parameter's value,
            // converted with this same method, so a parameter may refer to another symbol.
            if (SystemSettings != null && SystemSettings.ParameterBySymbol.ContainsKey(data))
            {
                return ToDouble(SystemSettings.ParameterBySymbol[data].Value);
            }

            if (KnownValues.ContainsKey(data.ToLowerInvariant()))
            {
                return KnownValues[data.ToLowerInvariant()];
            }

            double rv = double.NaN;
            // The invariant culture is tried first with NumberStyles.Any, which also accepts
            // signs, exponents and thousands separators. The current culture is only the second
            // attempt.
            if (Double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out rv))
                return rv;
            if (Double.TryParse(data, out rv))
                return rv;
            return double.NaN;
        }

        static public double ToDouble(this string data, double fallbackvalue)
        {
            double value = ToDouble(data);
            if (double.IsNaN(value))
                return fallbackvalue;
            return value;
        }

        static public bool DoubleTryParse(string value, out double parsed)
        {
            try
            {
                parsed = SumoConverter.ToDouble(value);
                if (double.IsNaN(parsed))
                    return false;
                return true;
            }
            catch (Exception e)
            {
                parsed = 0.0;
                return false;
            }
        }

        static public string ToString(double data)
        {
            if (double.IsNaN(data))
                return "nan";
            return data.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws on text that is not an integer, while Convert.ToInt32 returns 0 for null.
        /// </summary>
        static public int ToInt(string data)
        {
            return Convert.ToInt32(data);
        }

        /// <summary>
        /// Null, empty or unparsable text, including values outside the int range, gives the
        /// default.
        /// </summary>
        static public int ToInt(string data, int defaultvalue)
        {
            if (string.IsNullOrEmpty(data))
                return defaultvalue;
            try
            {
                return Convert.ToInt32(data);
            }
            catch (Exception e)
            {
                return defaultvalue;
            }
        }
        /// <summary>
        /// Only the first character counts: t, T or a digit from 1 to 9 gives true. So "True" and
        /// "10" are true, while "0", "false", "yes" and " t" are false.
        /// </summary>
        static public bool ToBool(this string data)
        {
            if (string.IsNullOrEmpty(data))
                return false;
            return data[0] == 't' || data[0] == 'T' || ((data[0] > '0') && (data[0] <= '9'));
        }
    }
}
