using Sumo.Support.Conversion;
using Xunit;

namespace Program.Tests.Support
{
    public class UnitCalculatorTests
    {
        [Theory]
        [InlineData("g.m-3", "m3.d-1", "g.m-6.d")]
        [InlineData("kg/d", "kg", "d-1")]
        [InlineData("m3.d-1", "m3.d-1", "-")]
        [InlineData("g.m-3", "", "")]
        public void DivideAddsUpExponents(string upper, string lower, string expected)
        {
            // g.m-3 over m3.d-1 gives m to the -3 - 3 = -6 and d to the +1; equal units give "-",
            // and an empty divisor gives an empty result.
            var calc = new UnitCalculator(upper);
            calc.Divide(new UnitCalculator(lower));
            Assert.Equal(expected, calc.ToString());
        }
    }
}
