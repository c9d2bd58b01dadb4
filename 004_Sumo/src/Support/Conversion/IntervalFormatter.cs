using System;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Formats every value of an axis alike: the interval Minimum..Maximum decides once whether
    /// the labels use exponent notation (the larger end at or above 1e6, or below 1e-5 and not
    /// zero), so all labels of one axis share one form.
    /// </summary>
    class IntervalFormatter : IFormatter
    {
        private const double ExponentialMaxLimit = 1e6;
        private const double ExponentialMinLimit = 1e-5;

        public int Decimals { get; set; } = 3;
        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public string Format(double value)
        {
            double magnitude = Math.Max(Math.Abs(Minimum), Math.Abs(Maximum));
            bool exponential = magnitude != 0 && (magnitude >= ExponentialMaxLimit || magnitude < ExponentialMinLimit);
            return DecimalFormatter.Format(value, Decimals, exponential);
        }

        public IFormatter Clone()
        {
            return new IntervalFormatter() { Decimals = Decimals, Minimum = Minimum, Maximum = Maximum };
        }
    }
}
