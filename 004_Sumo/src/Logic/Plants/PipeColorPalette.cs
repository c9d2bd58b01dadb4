/*
 * Picks a pipe colour from a fixed scale of five greys, running from light grey for small values
 * to black for large ones.
 */
using System.Drawing;

namespace Sumo.Logic.Plants
{
    internal class PipeColorPalette
    {
        static Color Grey_015 = Color.FromArgb(217, 217, 217);
        static Color Grey_025 = Color.FromArgb(192, 192, 192);
        static Color Grey_050 = Color.FromArgb(127, 127, 127);
        static Color Grey_070 = Color.FromArgb(77, 77, 77);
        static Color Grey_100 = Color.FromArgb(0, 0, 0);

        public static Color DefaultColor => Grey_070;

        /// <summary>
        /// Thresholds rise by factors of ten: 250 gives the mid grey, and NaN fails every test and
        /// gives black.
        /// </summary>
        public static Color GetColorFromXTSS(double value)
        {
            if (value < 10)
                return Grey_015;
            if (value < 100)
                return Grey_025;
            if (value < 1000)
                return Grey_050;
            if (value < 10000)
                return Grey_070;
            return Grey_100;
        }
    }
}
