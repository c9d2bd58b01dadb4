using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Unit arithmetic on unit strings as the process code writes them: factors joined by '.',
    /// each with an optional signed integer exponent ("g.m-3", "m3.d-1"); a '/' negates the
    /// exponents of the factors after it. "-" is dimensionless; "" (or "?") is an unknown unit,
    /// and anything divided with an unknown unit is unknown.
    /// </summary>
    class UnitCalculator
    {
        private readonly List<KeyValuePair<string, int>> _factors = new List<KeyValuePair<string, int>>();
        private bool _unknown;

        public UnitCalculator(string unit)
        {
            unit = (unit ?? "").Trim();
            if (unit == "" || unit == Constants.UnitConversion.Unknown)
            {
                _unknown = true;
                return;
            }
            string[] quotient = unit.Split('/');
            for (int q = 0; q < quotient.Length; q++)
            {
                foreach (string part in quotient[q].Split('.'))
                {
                    string factor = part.Trim();
                    if (factor == "" || factor == "-" || factor == "1") continue;
                    Match match = Constants.UnitConversion.UnitExpRegex.Match(factor);
                    string name = match.Groups[1].Value;
                    int exponent = match.Groups[2].Value == "" ? 1 : int.Parse(match.Groups[2].Value);
                    if (match.Groups[2].Value == "-") { name = factor; exponent = 1; }
                    Add(name, q == 0 ? exponent : -exponent);
                }
            }
        }

        private void Add(string name, int exponent)
        {
            for (int i = 0; i < _factors.Count; i++)
            {
                if (_factors[i].Key == name)
                {
                    _factors[i] = new KeyValuePair<string, int>(name, _factors[i].Value + exponent);
                    return;
                }
            }
            _factors.Add(new KeyValuePair<string, int>(name, exponent));
        }

        /// <summary>
        /// Divides this unit by the other in place.
        /// </summary>
        public void Divide(UnitCalculator other)
        {
            _unknown |= other._unknown;
            foreach (var factor in other._factors)
                Add(factor.Key, -factor.Value);
        }

        /// <summary>
        /// The unit in the '.' form, factors in order of first appearance, exponent 1 left out;
        /// "-" when everything cancels, "" when unknown.
        /// </summary>
        public override string ToString()
        {
            if (_unknown) return "";
            List<string> parts = new List<string>();
            foreach (var factor in _factors)
            {
                if (factor.Value == 0) continue;
                parts.Add(factor.Value == 1 ? factor.Key : factor.Key + factor.Value);
            }
            return parts.Count == 0 ? "-" : string.Join(".", parts);
        }
    }
}
