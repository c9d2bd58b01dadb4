using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Small conversions shared by the whole program: safe strings, colours (hex, R scripts and
    /// the id colours of hit-test bitmaps), numbers for R scripts, rectangles and MD5 checksums.
    /// </summary>
    static class DConv
    {
        #region strings
        /// <summary>
        /// The object's text, or the default for null.
        /// </summary>
        public static string ToSafeString(this object obj, string defaultValue = "")
        {
            if (obj == null) return defaultValue;
            return obj.ToString();
        }

        /// <summary>
        /// Trimmed text; null gives "".
        /// </summary>
        public static string SafeTrim(string str)
        {
            if (str == null) return "";
            return str.Trim();
        }

        /// <summary>
        /// The text between the first and the last double quote; "" when there is no pair.
        /// </summary>
        public static string getDQuoteStr(string str)
        {
            if (str == null) return "";
            int start = str.IndexOf('"');
            int end = str.LastIndexOf('"');
            if (start < 0 || end <= start) return "";
            return str.Substring(start + 1, end - start - 1);
        }

        /// <summary>
        /// Shortens the text until it, followed by the ending, fits the width.
        /// </summary>
        public static string LimitLength(Graphics g, Font font, string text, float width, string ending)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (g.MeasureString(text, font).Width <= width) return text;
            for (int length = text.Length - 1; length > 0; length--)
            {
                string shorter = text.Substring(0, length) + ending;
                if (g.MeasureString(shorter, font).Width <= width) return shorter;
            }
            return ending;
        }

        /// <summary>
        /// A number given as text rewritten with the given decimals; text that is no number stays.
        /// </summary>
        public static string Reformat(string number, int decimals)
        {
            double value = StrToDouble(number);
            if (double.IsNaN(value)) return number;
            return value.ToString("F" + Math.Max(0, decimals), CultureInfo.InvariantCulture);
        }
        #endregion

        #region numbers
        /// <summary>
        /// A number as R (and the project files) read it: invariant culture, full precision.
        /// </summary>
        public static string DoubleToStr(double value)
        {
            if (double.IsNaN(value)) return "NA";
            if (double.IsInfinity(value)) return value > 0 ? "Inf" : "-Inf";
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static string DoubleToStr(float value)
        {
            if (float.IsNaN(value)) return "NA";
            if (float.IsInfinity(value)) return value > 0 ? "Inf" : "-Inf";
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a number written by DoubleToStr; "NA" and unreadable text give NaN.
        /// </summary>
        public static double StrToDouble(string str)
        {
            double value;
            if (str == null) return double.NaN;
            if (str.Trim() == "Inf") return double.PositiveInfinity;
            if (str.Trim() == "-Inf") return double.NegativeInfinity;
            if (double.TryParse(str.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return double.NaN;
        }

        /// <summary>
        /// Reads an R vector "c(1,2.5,NA)".
        /// </summary>
        public static double[] DVecFromR(string str)
        {
            string s = str.Trim();
            if (s.StartsWith("c(")) s = s.Substring(2);
            if (s.EndsWith(")")) s = s.Substring(0, s.Length - 1);
            if (s.Trim().Length == 0) return new double[0];
            string[] parts = s.Split(',');
            double[] result = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                result[i] = StrToDouble(parts[i]);
            return result;
        }

        /// <summary>
        /// The first round number (a whole multiple of the value's power of ten) at or above the
        /// value enlarged by the factor; 83 with 1.2 gives 100, -5 with 1.2 gives -4.
        /// </summary>
        public static double FirstBiggerRound(double value, double factor)
        {
            double x = value > 0 ? value * factor : value / factor;
            if (x == 0 || double.IsNaN(x) || double.IsInfinity(x)) return x;
            double step = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(x))));
            return Math.Ceiling(x / step) * step;
        }

        /// <summary>
        /// The mirror of FirstBiggerRound: the first round number at or below the value
        /// widened by the factor; 5 with 1.2 gives 4, -83 with 1.2 gives -100.
        /// </summary>
        public static double FirstSmallerRound(double value, double factor)
        {
            return -FirstBiggerRound(-value, factor);
        }

        public static float Max(float a, float b, float c)
        {
            return Math.Max(a, Math.Max(b, c));
        }

        public static float DistanceSquared(PointF a, PointF b)
        {
            float dx = a.X - b.X;
            float dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// The factor that fits an item of the given size into the box, keeping its proportions.
        /// </summary>
        public static float ScaleItemToBox(int width, int height, float boxWidth, float boxHeight)
        {
            if (width <= 0 || height <= 0) return 1f;
            return Math.Min(boxWidth / width, boxHeight / height);
        }
        #endregion

        #region rectangles
        /// <summary>
        /// The rectangle spanned by two corners, whatever their order.
        /// </summary>
        public static Rectangle RectangleFromPoints(int x1, int y1, int x2, int y2)
        {
            return new Rectangle(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        }

        /// <summary>
        /// Turns a start and a signed extent into a rectangle with positive size, then adds the
        /// extra width and height (1 makes a cell range include its end cell).
        /// </summary>
        public static Rectangle FixRectangle(int x, int y, int width, int height, int addWidth, int addHeight)
        {
            if (width < 0) { x += width; width = -width; }
            if (height < 0) { y += height; height = -height; }
            return new Rectangle(x, y, width + addWidth, height + addHeight);
        }
        #endregion

        #region colours
        /// <summary>
        /// The colour that encodes an id in a hit-test bitmap. Black (the background) stands for
        /// no id, so id 0 is the colour 0x000001.
        /// </summary>
        public static Color ColorFromID(int id)
        {
            int value = id + 1;
            return Color.FromArgb(255, (value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF);
        }

        /// <summary>
        /// The id encoded by ColorFromID; black gives -1.
        /// </summary>
        public static int IDFromColor(Color color)
        {
            return ((color.R << 16) | (color.G << 8) | color.B) - 1;
        }

        /// <summary>
        /// The colour part way from a to b: 0 gives a, 255 gives b.
        /// </summary>
        public static Color ColorBetween(this Color a, Color b, int amount)
        {
            return Color.FromArgb(
                a.A + (b.A - a.A) * amount / 255,
                a.R + (b.R - a.R) * amount / 255,
                a.G + (b.G - a.G) * amount / 255,
                a.B + (b.B - a.B) * amount / 255);
        }

        /// <summary>
        /// Colour as six hex digits "RRGGBB" (alpha is dropped).
        /// </summary>
        public static string ColorToHex3(Color color)
        {
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Reads "RRGGBB" (or "#RRGGBB", or eight digits "AARRGGBB").
        /// </summary>
        public static Color HexToColor(string hex)
        {
            string s = hex.Trim().TrimStart('#');
            int value = int.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (s.Length > 6) return Color.FromArgb(value);
            return Color.FromArgb(255, Color.FromArgb(value));
        }

        /// <summary>
        /// Colour as an R call "rgb(r,g,b,maxColorValue=255)".
        /// </summary>
        public static string ColToR(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "rgb({0},{1},{2},maxColorValue=255)", color.R, color.G, color.B);
        }

        /// <summary>
        /// Reads an R "rgb(r,g,b)" call; the components are 0..1 unless maxColorValue says
        /// otherwise.
        /// </summary>
        public static Color ColFromR(string str)
        {
            string s = str.Trim();
            int open = s.IndexOf('(');
            int close = s.LastIndexOf(')');
            if (open < 0) throw new FormatException("Not an R colour: " + str);
            s = s.Substring(open + 1, (close > open ? close : s.Length) - open - 1);
            List<double> components = new List<double>();
            double max = 1;
            foreach (string part in s.Split(','))
            {
                string[] named = part.Split('=');
                if (named.Length == 2)
                {
                    if (named[0].Trim() == "maxColorValue") max = StrToDouble(named[1]);
                    continue;
                }
                components.Add(StrToDouble(part));
            }
            if (components.Count < 3) throw new FormatException("Not an R colour: " + str);
            Func<double, int> toByte = v => Math.Max(0, Math.Min(255, (int)Math.Round(v / max * 255)));
            return Color.FromArgb(toByte(components[0]), toByte(components[1]), toByte(components[2]));
        }
        #endregion

        #region references
        /// <summary>
        /// Whether the very object (not an equal one) is in the list.
        /// </summary>
        public static bool ContainsRef<T>(this IEnumerable<T> list, T item) where T : class
        {
            if (list == null) return false;
            foreach (T element in list)
            {
                if (ReferenceEquals(element, item)) return true;
            }
            return false;
        }
        #endregion

        #region checksums
        /// <summary>
        /// MD5 of the file's bytes as 32 lower-case hex digits; a missing file gives "".
        /// </summary>
        public static string MD5ofFile(string path)
        {
            if (!File.Exists(path)) return "";
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the text as 32 lower-case hex digits.
        /// </summary>
        public static string MD5ofString(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
        #endregion
    }
}
