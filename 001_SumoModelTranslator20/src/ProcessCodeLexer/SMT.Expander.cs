using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using ProcessCodeReader.Constants;
using Utl;
using static ProcessCodeReader.SourceCodeExtension;

namespace ProcessCodeLexer
{
	/// <summary>
	/// Provides code blocks from valid ExpansionSources when encountered in other code blocks and recursively append their code.
	/// </summary>
	public class Expander
	{
		/// <summary>
		/// The source of models and their patterns, used both to detect wildcard symbols and to
		/// read the model sheets behind them.
		/// </summary>
		private readonly ExpansionSource modelController;
		private readonly IProcessStateVariable svCalculator;
		private readonly IPreProcess preprocessor;
		/// <summary>
		/// Lines marked with "$defer" are parked here by Expand and are only expanded when
		/// ExpandDeferred runs.
		/// </summary>
		private readonly List<SumoCode> deferredExpansions = new List<SumoCode>();
		/// <summary>
		/// Stays null until ExpandDeferred has something to expand, so PropertyExpander can receive
		/// null on the first pass.
		/// </summary>
		private HashSet<string> expandedSymbols;

		public ISet<string> ExpandedSymbols => expandedSymbols;

		/// <summary>
		/// The default constructor
		/// </summary>
		/// <param name="xps">A complete <see cref="ExpansionSource"/> instance</param>
		public Expander(ExpansionSource xps)
		{
			modelController = xps;
			svCalculator = new DefaultSVCalculator();
		}

		/// <summary>
		/// A null svCalc falls back to the default calculator, but a null preprocessor is kept, and
		/// ExpandDeferred then calls it.
		/// </summary>
		public Expander(ExpansionSource xps, IProcessStateVariable svCalc, IPreProcess preprocessor)
		{
			modelController = xps;
			svCalculator = svCalc ?? new DefaultSVCalculator();
			this.preprocessor = preprocessor;
		}

		public IProcessStateVariable SVCalculator => svCalculator;

		/// <summary>
		/// Runs after the normal pass so that expandedSymbols can be seeded from every symbol
		/// already produced; it does nothing when no line was deferred.
		/// </summary>
		public void ExpandDeferred(List<SumoCode> expandedCode, IList<SumoCode> attributes, GroupedList<SumoCode> handlings)
		{
			if (deferredExpansions.Count == 0) return;

			expandedSymbols = new HashSet<string>(expandedCode.Select(e => e.GetProperty(ColumnName.Symbol)));
			List<SumoCode> postphonedExpanseions = new List<SumoCode>();

			foreach (SumoCode deferred in deferredExpansions)
			{
				var rule = new Rule(deferred.GetProperty(ColumnName.Rule), attributes, handlings);
				// Clearing "$defer" makes Expand expand the line now instead of parking it in
				// deferredExpansions again.
				deferred.SetProperty("$defer", ""); //This line is needed for recursive use of Expander, but should be ignored at first pass.
				Expand(deferred, rule, out IList<SumoCode> expansions);

				if (expansions.Count == 0) continue; //Nothing expanded, proceed

				SumoCode firstExpansion = expansions.First();
				bool containsArgMarker = false;
				// A "¤" marker in an Expression property means an argument is not yet resolved, so
				// the line is retried in a second round below.
				foreach (string propertyName in firstExpansion.PropertyNames) //Only check the first expansion, if it has our special marker, all other expansions will also contain that marker
				{
					if (!propertyName.StartsWith(ColumnName.Expression)) continue;
					if (firstExpansion.GetProperty(propertyName).Contains("¤"))
					{
						postphonedExpanseions.Add(deferred);
						containsArgMarker = true;
						break;
					}
				}

				if (containsArgMarker) continue; //No error, but not ready yet

				//At this point we have final expansions
				preprocessor.ExecuteOn(expansions, ColumnName.Symbol, ColumnName.Expression, ColumnName.Default);
				// Symbols added here are visible to PropertyExpander for the deferred lines that
				// follow in this loop.
				expandedSymbols.UnionWith(expansions.Select(e => e.GetProperty(ColumnName.Symbol)));
				expandedCode.AddRange(expansions);
			}

			// By this point every line without the marker has been expanded, so the postponed
			// lines can see those symbols when they expand again.
			postphonedExpanseions.ForEach(cl =>
			{
				var rule = new Rule(cl.GetProperty(ColumnName.Rule), attributes, handlings);
				Expand(cl, rule, out IList<SumoCode> expansions);
				foreach (SumoCode expCode in expansions)
				{
					foreach (string propertyName in expCode.PropertyNames.ToList())
					{
						if (!propertyName.StartsWith(ColumnName.Expression)) continue;
						string newExp = expCode.GetProperty(propertyName);
						// The marker is stripped, and the result is written back to the
						// property it was read from.
						newExp = newExp.Replace("¤", "");
						expCode.SetProperty(propertyName, newExp);
					}
				}
				preprocessor.ExecuteOn(expansions, ColumnName.Symbol, ColumnName.Expression, ColumnName.Default);
				expandedCode.AddRange(expansions);
			});
		}

		/// <summary>
		/// Expands any "expandable symbols"(a symbol combined with "Model wildcare" notation) in the given <see cref="SumoCode"/> line and its properties..
		/// </summary>
		/// <param name="source">The code line to expand.</param>
		public ExpansionStatus Expand(SumoCode source, Rule rule, out IList<SumoCode> expansion)
		{
			// When the method returns before the wildcard expansion runs, callers get an empty
			// list, never null.
			expansion = Empty<SumoCode>.Elements;

			string symbol = source.GetProperty(ColumnName.Symbol);

			// A line with no Symbol falls back to its C++ Inputs value and then to its Outputs
			// value.
			if (string.IsNullOrEmpty(symbol)) symbol = source.GetProperty(ColumnName.CppInputs);
			if (string.IsNullOrEmpty(symbol)) symbol = source.GetProperty(ColumnName.CppOutputs);

			if (string.IsNullOrEmpty(symbol)) return ExpansionStatus.NotNeeded;

			//Sanity check, the symbol should not contain whitespaces
			char[] chars = symbol.ToCharArray();
			var len = chars.Length;
			for (int i = 0; i < len; ++i)
			{
				if (!Char.IsWhiteSpace(chars[i])) continue;
				// Whitespace is allowed only when the whole symbol is wrapped in double quotes, as
				// in "my var"; an unquoted "a b" throws, with Count set to the 1-based position of
				// the space.
				if (chars[0] == '"' && chars[len - 1] == '"') break;
				throw new GUIFriendlyException("Whitespace in symbol", "@ERROR_SMT_WHITESPACEINSYMBOL", ExceptionSource.ProcessCode)
				{
					Data =
					{
						[ExDataKey.Row] = source.GetProperty("$row"),
						[ExDataKey.Symbol] = symbol,
						[ExDataKey.Count] = i + 1
					}
				};
			}

			var mulsum = rule.GetSumMulOperator();
			if (modelController.ModelIdFrom(symbol) == null)
			{ //This is not an expansion triggering symbol
				// An empty Item1 means the rule has no sum or multiply operator.
				if (mulsum.Item1 == "") return ExpansionStatus.NotNeeded;
				else if (rule.EvaluateSumMulRules(source, modelController, mulsum.Item1, mulsum.Item2)) return ExpansionStatus.NotNeeded;//Eavluated rules on non-model symbol

				return ExpansionStatus.Successful;//Nothing to do, all already done when preprosessing and expanding rules
			}
			else //^ its model triggering symbol...
			{
				// For a model symbol the sum/mul rules run first, and expansion then goes on
				// regardless of what they return.
				if (mulsum.Item1 != "") rule.EvaluateSumMulRules(source, modelController, mulsum.Item1, mulsum.Item2);
			}

			rule.ExpandRuleArgs(modelController);

			// A deferred line is returned as Successful with an empty expansion, and its output
			// only appears after ExpandDeferred runs.
			if (!string.IsNullOrEmpty(source.GetProperty("$defer"))) { deferredExpansions.Add(source); return ExpansionStatus.Successful; } //Expand these at last

			//At this point we have a symbol with a model wildcard syntax. Create a new code line for each matching symbol.
			expansion = ExpandSymbolRec(source, rule);
			// Functions the symbol pass consumed are removed before properties expand, and removed
			// again afterwards for those the property pass consumed.
			rule.RemoveConsumedFunctions();
			if (expansion.Count == 0) return ExpansionStatus.Successful;//No used variables ... should never happen

			//Now expand the properties of each symbol by replacing the macros acordingly...
			var pe = new PropertyExpander(modelController, preprocessor, rule, expandedSymbols);
			expansion = pe.ExpandAll(expansion);
			rule.RemoveConsumedFunctions();

			return ExpansionStatus.Successful;
		}

		/// <summary>
		/// Re-expands every result until SymbolExpander reports NotNeeded, so symbols with several
		/// wildcards become one line for each combination.
		/// </summary>
		private IList<SumoCode> ExpandSymbolRec(SumoCode source, Rule rule)
		{
			var expander = new SymbolExpander(source, modelController, svCalculator, rule);
			if (expander.Expand(out IList<SumoCode> expansions) == ExpansionStatus.NotNeeded) return expansions;

			var accumulator = new List<SumoCode>();

			foreach (var expanded in expansions) accumulator.AddRange(ExpandSymbolRec(expanded, rule));

			// When no deeper level produced lines, the lines of this level are the final ones.
			if (accumulator.Count > 0) return accumulator;

			return expansions;
		}

		/// <summary>
		/// Expands any "expandable symbols"(symbols combined with "Model wildcare" notation) in the given list
		/// by calling the method specified in the <paramref name="expandOne"/>
		/// </summary>
		/// <typeparam name="T">Any code type</typeparam>
		/// <param name="expandables">Code that contain "Model wildcare" in properties specified in keySelector</param>
		/// <param name="expandOne">A method that expands a single code block to any number</param>
		/// <returns>A LexerStatus reflecting the final outcome of expansions</returns>
		public static ExpansionStatus ExpandManyByProperty<T>(IList<T> expandables, Func<T, ExpansionStatus> expandOne)
		{
			// An empty list reports NotNeeded; otherwise the loop stops at the first Failed, and
			// the items after it are not expanded.
			if (expandables.Count == 0) return ExpansionStatus.NotNeeded;

			foreach (var one in expandables)
			{
				if (expandOne(one) == ExpansionStatus.Failed)
				{
					return ExpansionStatus.Failed;
				}
			}

			return ExpansionStatus.Successful;
		}

		internal IList<SumoCode> GetDefaultSVExpansion()
		{
			// Reads the Components sheet of the first registered model only.
			return modelController.Get().GetCode(Expandable.ShorthandToSheetName("SV"));
		}
	}

}
