/*
 * Holds one out-of-tolerance symbol with its reference and result values, renders it as an HTML
 * table row, and sorts in descending order of deviation so the worst value is listed first.
 */
using System;
using System.Linq;

namespace Sumo.Plugins.Testing
{
	class ErrorousData : IComparable<ErrorousData>
	{
		public string Symbol;
		public double Reference;
		public double CurrentValue;
		public double Error;

		public ErrorousData(string symbol, double reference, double value)
		{
			Symbol = symbol;
			Reference = reference;
			CurrentValue = value;
			// The larger of the two ratios, so the order of the values does not matter: reference
			// 2 with value 4 gives 2, and so does reference 4 with value 2.
			Error = Math.Max((Reference / CurrentValue), (CurrentValue / Reference));
		}

		public int CompareTo(ErrorousData other)
		{
			return -Error.CompareTo(other.Error);
		}

		public override string ToString()
		{
			return string.Format("<tr><td>{0}</td><td style=\"padding-left:10px; padding-right:10px\">{1}</td><td>{2}</td></tr>", Symbol, CurrentValue, Reference);
		}
	}
}
