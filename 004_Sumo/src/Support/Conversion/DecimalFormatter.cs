using System;
using System.Globalization;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Fixed decimals, switching to exponent notation for magnitudes at or above
    /// ExponentialMaxLimit or (other than zero) below ExponentialMinLimit.
    /// </summary>
    class DecimalFormatter : IFormatter
    {
        public int Decimals { get; set; } = 3;
        public double ExponentialMaxLimit { get; set; } = 1e6;
        public double ExponentialMinLimit { get; set; } = 1e-5;

        public DecimalFormatter()
        {
        }

        public DecimalFormatter(int decimals)
        {
            Decimals = decimals;
        }

        public string Format(double value)
        {
            double magnitude = Math.Abs(value);
            return Format(value, Decimals, magnitude != 0 && (magnitude >= ExponentialMaxLimit || magnitude < ExponentialMinLimit));
        }

        /// <summary>
        /// The value with the given decimals (none when negative), in the current culture,
        /// as 1.235E+06 when exponential.
        /// </summary>
        internal static string Format(double value, int decimals, bool exponential)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) return value.ToString(CultureInfo.CurrentCulture);
            if (decimals < 0) decimals = 0;
            if (exponential)
                return value.ToString((decimals > 0 ? "0." + new string('0', decimals) : "0") + "E+00", CultureInfo.CurrentCulture);
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        public IFormatter Clone()
        {
            return new DecimalFormatter(Decimals) { ExponentialMaxLimit = ExponentialMaxLimit, ExponentialMinLimit = ExponentialMinLimit };
        }
    }
}
