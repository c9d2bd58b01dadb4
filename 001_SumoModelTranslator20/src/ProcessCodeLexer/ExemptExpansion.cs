namespace ProcessCodeLexer
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	using ProcessCodeReader;
	using Utl;

	/// <summary>
	/// Expands by resolving exempt expressions e.g. Unit.xlsx!SUNIT { Exempt=TEMP.xlsx!TEMP[1:3] }
    /// All-in-one processing will produce incorrect namespace e.g. will expand Unit.xlsx!SUNIT only.
    /// This is a workaround to pre-expand for exempt.
	/// </summary>
	internal class ExemptExpansion
	{
		private readonly ExpansionSource modelController;
		private readonly Rule rule;

		/// <summary>
		/// Initializes an instance of the <see cref="ExemptExpansion"/> class.
		/// </summary>
		/// <param name="modelController">A model controller.</param>
		/// <param name="rule">The Rule to expand.</param>
		private ExemptExpansion(ExpansionSource modelController, Rule rule)
		{
			this.modelController = modelController;
			this.rule = rule;
		}

		/// <summary>
		/// Expands a Rule using Exempt expressions.
		/// </summary>
		/// <param name="modelController">A model controller.</param>
		/// <param name="rule">The Rule to expand.</param>
		internal static Rule Expand(ExpansionSource modelController, Rule rule)
		{
			var expander = new ExemptExpansion(modelController, rule);
			return expander.Expand();
		}

		private Rule Expand()
		{
			var newParts = new List<string>();
			foreach (string part in rule.Parts)
			{
				// Parts without Exempt or Only, without a matched argument, or without a known
				// model are kept unchanged.
				if (!part.Contains("Exempt") && !part.Contains("Only"))
				{
					newParts.Add(part);
					continue;
				}

				var exemptExpandableMatch = SourceCodeExtension.RegexArg.Match(part);
				if (!exemptExpandableMatch.Success)
				{
					newParts.Add(part);
					continue;
				}

				var exemptExpandable = exemptExpandableMatch.Value;
				var modelId = modelController.ModelIdFrom(exemptExpandable);
				if (modelId == null)
				{
					newParts.Add(part);
					continue;
				}

				var sheetName = Expandable.ExtractSheetName(exemptExpandable, modelController.GetModelPattern(modelId));
				// Entries come from the model named in the argument, not the default model.
				var result = rule.Expand(modelController.Get(modelId), sheetName);

				if (exemptExpandable.Contains("SV"))
				{
					result = Expandable.GetSVSubset(result, exemptExpandable);
				}

				string shorthand = Expandable.ExtractShorthand(exemptExpandable);
				foreach (var expansion in result)
				{
					string preprocessedExemptPart = SourceCodeExtension.RegexArg
						.Replace(part, exemptExpandable.Replace(shorthand, expansion.GetProperty("Symbol")));
					newParts.Add(preprocessedExemptPart);
				}
			}

			// An empty catalog produces no parts for that rule part.
			return new Rule(string.Join(";", newParts), null, null);
		}
	}
}
