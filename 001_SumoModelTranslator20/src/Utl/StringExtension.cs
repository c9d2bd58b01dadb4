/*
 * String helpers that find the first digit, normalise numeric text, parse a nullable boolean and
 * wrap a string in delimiters.
 */
namespace Utl
{
	using System;
	using System.Globalization;

	public static class StringExtension
	{
		private const NumberStyles DoubleStyle = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

		public static int FirstNumberIndex(this string source)
		{
			for (var index = 0; index < source.Length; ++index)
			{
				// Char.IsNumber also accepts non-ASCII numeric characters. A string without one
				// returns -1.
				if (Char.IsNumber(source[index]))
				{
					return index;
				}
			}

			return -1;
		}

		public static string ToSumoPrecision(this string source)
		{
			double numberText = 0;
			// "1.50" gives "1.5" and "1e3" gives "1000". Whitespace and thousands separators are
			// not allowed by DoubleStyle, so such text comes back unchanged.
			if (Double.TryParse(source, DoubleStyle, CultureInfo.InvariantCulture, out numberText))
			{
				return numberText.ToString(CultureInfo.InvariantCulture);
			}

			return source;
		}

		public static bool? ToBooly(this string source)
        {
            bool value;
            // Any text that bool.TryParse rejects gives null rather than false.
            if (bool.TryParse(source, out value))
            {
                return value;
            }

            return null;
        }

		public static string WrapIn(this string source, char open, char close)
		{
			// "x".WrapIn('(', ')') gives "(x)".
			char[] chars = new char[source.Length + 2];
			for (int index = 0 ; index < source.Length ; ++index) {
				chars[index+1] = source[index];
			}
			chars[0] = open;
			chars[chars.Length-1] = close;
			return new string(chars);
		}
	}
}
