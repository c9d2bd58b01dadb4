using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using ProcessCodeReader.Constants;
using Utl;

namespace ProcessCodeLexer
{
	/// <summary>
	/// Handles array notation using matrix notation.
	/// </summary>
	internal class CompositArray
	{
		private readonly List<SumoCode> rows = new List<SumoCode>();

		internal bool IsEmpty => rows.Count == 0;

		/// <summary>
		/// Adds a row to the array.
		/// </summary>
		/// <param name="codeLine"></param>
		/// <returns>True if the array is ok, false if not.</returns>
		internal bool AddRow(SumoCode codeLine)
		{
			if (codeLine.GetProperty("$type") != TableType.Array) return false;
			// Only Array rows with an empty Symbol are taken; they get the symbol of the sum row
			// later, in Expand.
			if (string.IsNullOrEmpty(codeLine.GetProperty(ColumnName.Symbol))) { rows.Add(codeLine); return true; }
			return false;
		}

		internal ExpansionStatus Expand(Expander exp, SumoCode sumRow, Rule rule, out IList<SumoCode> expansion)
		{
			var accumulator = new GroupedList<SumoCode>();

			string groupKey = sumRow.GetProperty(ColumnName.Symbol); //The "object to be sum:ed
			var sumStatus = exp.Expand(sumRow, rule, out IList<SumoCode> singleExpansion); //Each SV up to nested SV's done here...

			foreach (SumoCode arrayRow in rows)
			{
				// Overwrites the row's symbol with the sum row's symbol, so the rows stay changed
				// after this call.
				arrayRow.SetProperty(ColumnName.Symbol, groupKey);
				Rule subRule=rule.CreateFrom(arrayRow.GetProperty(ColumnName.Rule));
				if (ExpansionStatus.NotNeeded == exp.Expand(arrayRow, subRule, out IList<SumoCode> arrayExpansion))
				{ //This array row did not expand at all (not needed)..., use the plain code as it is
					accumulator.Add(groupKey, arrayRow);
					continue;
				}
				if (arrayExpansion.Count > 0) foreach (SumoCode rowExp in arrayExpansion)	//Every slave gets the master group symbol, to be merged below...
					{
						string key = rowExp.GetProperty(ColumnName.Symbol);
						accumulator.Add(key, rowExp);
					}
				
			}
			// When the sum row itself did not expand, all array rows are summed into it under its
			// own symbol.
			if (ExpansionStatus.NotNeeded == sumStatus) //The case "slave"[0 - 10]+3*"master" is a hybrid
			{
				IList<SumoCode> masters=accumulator.GetRange(groupKey);
				ArraySum(sumRow, masters);
			}
			else
			{//The case "slave"[0 - 10]+3*"master"[x - 5] is a double hybrid
				// Otherwise each expanded sum line collects the array rows that expanded to the
				// same symbol.
				foreach (SumoCode sv in singleExpansion)
				{
					string groupKey1 = sv.GetProperty(ColumnName.Symbol);
					IList<SumoCode> masters = accumulator.GetRange(groupKey1);
					ArraySum(sv, masters);
				}
			}
			expansion = singleExpansion;
			return sumStatus;
		}

		private static void ArraySum(SumoCode expandedSumRow, IList<SumoCode>expandedArrayRows)
		{
			if (0 == expandedArrayRows.Count) return;

			var accumulator = new Dictionary<string, List<string>>();

			foreach (var arrayRows in expandedArrayRows)
			{
				string indexes = arrayRows.GetProperty("$indexes");
				if (!string.IsNullOrEmpty(indexes)) expandedSumRow.SetProperty("$indexes", indexes);
				//Both "Expression" and "Default" may beed summing up...
				foreach (var pn in arrayRows.PropertyNames.Where(pn => pn.StartsWith(ColumnName.Expression) || pn.StartsWith(ColumnName.Default)))
				{
					if(!accumulator.Keys.Contains(pn))accumulator[pn] =new List<string>();
					string temp = arrayRows.GetProperty(pn);
					// Each term is wrapped in parentheses before joining, so "a+b" and "c" give
					// "(a+b)+(c)"; empty values are skipped.
					if (!string.IsNullOrEmpty(temp)) accumulator[pn].Add(temp.WrapIn('(', ')'));
				}
			}
			// A property present only as empty strings is written as an empty string.
			foreach (string key in accumulator.Keys)expandedSumRow.SetProperty(key,string.Join("+", accumulator[key]));
		}
	}
}
