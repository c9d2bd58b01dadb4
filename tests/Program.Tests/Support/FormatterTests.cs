using System.Globalization;
using System.Threading;
using Sumo.Support.Conversion;
using Xunit;

namespace Program.Tests.Support
{
    public class FormatterTests
    {
        public FormatterTests()
        {
            // An invariant culture keeps "." as the decimal separator the expected strings use.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void DecimalFormatterRoundsAndSwitchesToExponentAtTheLimits()
        {
            var f = new DecimalFormatter(3);
            Assert.Equal("1.235", f.Format(1.23456));
            Assert.Equal("-0.001", f.Format(-0.0005));
            Assert.Equal("999999.400", f.Format(999999.4));
            // 999999.4 stays fixed but 1e6 switches to exponent form.
            Assert.Equal("1.000E+06", f.Format(1e6));
            Assert.Equal("0.000", f.Format(0));
            // 1e-5 still prints fixed, while 9.99e-6 switches, so the lower limit lies just below
            // 1e-5.
            Assert.Equal("0.000", f.Format(1e-5));
            Assert.Equal("9.990E-06", f.Format(9.99e-6));
            f.ExponentialMaxLimit = 100;
            // Clone keeps ExponentialMaxLimit: 150 is over 100, so it prints with an exponent.
            Assert.Equal("1.500E+02", f.Clone().Format(150));
        }

        [Fact]
        public void AxisLabelsShareTheFormOfTheirInterval()
        {
            // The form follows the interval: with a maximum of 2e6, even 5 prints with an
            // exponent.
            var f = new IntervalFormatter { Decimals = 1, Minimum = 0, Maximum = 2e6 };
            Assert.Equal("5.0E+00", f.Format(5));
            f.Maximum = 100;
            Assert.Equal("5.0", f.Format(5));
            Assert.Equal("0.1", new EmptyFormatter().Format(0.1));
            Assert.Equal("nan", new EmptyFormatter().Format(double.NaN));
        }
    }
}
