/*
 * Rewrites the properties of generated code lines by replacing expandable references with values
 * read from rows of a model sheet. ExpandAll walks each line and each non-tag property; Expand
 * splits the value into model-syntax references and plain shorthand references and resolves each
 * one through ProcessExpansion. ProcessExpansion finds the matching row, reads the column, adds
 * namespace and array decoration, and writes the result back to the current line. The current
 * line, property name and property value are instance fields shared by these methods, so they must
 * be set before Expand runs. Sheet expansions are cached per model and sheet. When a symbol lookup
 * is supplied, expression properties are also reduced by zeroing sum terms whose symbols are
 * unknown.
 */
namespace ProcessCodeLexer
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	using ProcessCodeReader;
	using Utl;
	using static ProcessCodeLexer.Constants.Expansion;
	using static ProcessCodeLexer.Constants.Rule;

	public class PropertyExpander
	{
		private static Regex regexSumTokens = new Regex("[a-zA-Z\\[][\\w,.+-\\[\\]]*", RegexOptions.Compiled);
		/// <summary>
		/// Removes a parenthesised group that starts with 0, plus a trailing '+', so terms zeroed
		/// by ReplaceSumTerms drop out: "(0*a)+(b)" becomes "(b)".
		/// </summary>
		private static Regex regexSkipZero = new Regex("\\(0\\*?[^()]*\\)\\+?", RegexOptions.Compiled);
		/// <summary>
		/// Values from these columns are copied as they are, with no preprocessing and no namespace
		/// or array decoration.
		/// </summary>
		private static HashSet<string> skipColumnNames = new HashSet<string> { "Name", "Unit" };

		private readonly ExpansionSource modelController;
		private readonly SimplePreprocessor simplePreprocessor;
		private readonly IPreProcess preprocessor;
		private readonly Rule rule;
		private readonly HashSet<string> symbolLookup;
		/// <summary>
		/// Keyed by model name + "/" + sheet name, so each sheet of a model is expanded through the
		/// rule at most once per instance.
		/// </summary>
		private Dictionary<string, IList<SumoCode>> expansionCatalog = new Dictionary<string, IList<SumoCode>>();
		/// <summary>
		/// Set by ExpandAll for the line and property being processed; ProcessExpansion updates the
		/// value and writes it back to the line.
		/// </summary>
		private SumoCode currentCodeLine;
		private string currentPropertyName;
		private string currentPropertyValue;

		public PropertyExpander(ExpansionSource modelController, IPreProcess preprocessor, Rule rule, HashSet<string> symbolLookup)
		{
			// Maps commas to underscores; SmartPreprocess uses it only for tokens that have no
			// indexer.
			simplePreprocessor = new SimplePreprocessor(new Dictionary<string, string> { { ",", "_" } });
			this.modelController = modelController;
			this.preprocessor = preprocessor;
			this.rule = rule.Clone();
			this.symbolLookup = symbolLookup;
		}

		/// <summary>
		/// Deferred mode turns an empty expression column into "0" instead of failing the line, and
		/// enables sum-term filtering in ProcessExpansion.
		/// </summary>
		private bool IsDeferred => symbolLookup != null;

		public IList<SumoCode> ExpandAll(IList<SumoCode> expansion)
		{
			// An empty input returns the shared empty list, not a new list.
			if (expansion.Count == 0)
			{
				return Empty<SumoCode>.Elements;
			}

			var result = new List<SumoCode>();
			foreach (var codeLine in expansion)
			{
				bool doAdd = true;
				currentCodeLine = codeLine;
				string info = currentCodeLine.GetProperty("$info") ?? "";
				string type = currentCodeLine.GetProperty("$type");

				// A Newton-Raphson type is cleared unless $info mentions Equilibrium.
				if (!info.Contains("Equilibrium") && type == "Newton-Raphson")
				{
					// type is only allowed Equilibrium
					currentCodeLine.SetProperty("$type", "");
				}

				// ToList takes a snapshot of the names because the loop body sets properties on
				// the same line.
				foreach (var propName in codeLine.PropertyNames.Where(pn => pn != "Symbol" && pn != "Principle/comment" && !(pn).IsTag()).ToList())
				{
					currentPropertyName = propName;
					currentPropertyValue = codeLine.GetProperty(propName);
					if (propName == "Name")
					{
						// Keeps the name as it was before expansion, since Expand may overwrite
						// Name.
						currentCodeLine.SetProperty("$originalName", currentPropertyValue);
					}

					var status = Expand();
					// One failed property drops the whole line and skips its remaining properties;
					// properties already rewritten stay changed on that object.
					if (status == ExpansionStatus.Failed)
					{
						doAdd = false;
						break;
					}
				}

				if (doAdd)
				{
					result.Add(codeLine);
				}
			}

			return result;
		}

		private ExpansionStatus Expand()
		{
			// Model-syntax substrings are removed from a copy so the shorthand pass only sees what
			// is left.
			var modelSyntaxSubstrings = modelController.GetModelSyntaxSubstrings(currentPropertyValue);
			var subExpandableText = currentPropertyValue;
			foreach (var match in modelSyntaxSubstrings)
			{
				subExpandableText = subExpandableText.Replace(match.Value, "");
			}

			var expandWithModelSyntaxStatus =
				Expander.ExpandManyByProperty<Expandable.ModelSyntax>(modelSyntaxSubstrings, ExpandOneByModelSyntax);
			// The shorthand pass runs only when the model-syntax pass did not fail.
			if (expandWithModelSyntaxStatus == ExpansionStatus.Failed)
			{
				return ExpansionStatus.Failed;
			}
			var expandWithShorthandStatus =
				Expander.ExpandManyByProperty<string>(Expandable.GetShorthandExpandables(subExpandableText), ExpandOneByShorthand);
			return expandWithShorthandStatus;
		}
		
		private IList<SumoCode> GetExpansionCatalog(SourceCode model, string sheetName)
		{
			var catalogKey = model.Name + "/" + sheetName;
			if (!expansionCatalog.TryGetValue(catalogKey, out var catalog))
			{
				catalog = rule.Expand(model, sheetName);
				expansionCatalog[catalogKey] = catalog;
			}

			return catalog;
		}

		private ExpansionStatus ExpandOneByModelSyntax(Expandable.ModelSyntax modelSyntaxExpandable)
		{
			var expandable = modelSyntaxExpandable.Value;
			var modelId = modelSyntaxExpandable.ModelId;
			var sheetName = Expandable.ShorthandToSheetName(modelSyntaxExpandable.SheetName);
			var colName = modelSyntaxExpandable.ColumnName;
			try
			{
				var model = modelController.Get(modelId);
				var expansionCodeLines = GetExpansionCatalog(model, sheetName);
				// A sheet that expands to no rows is an error, not an empty result.
				if (expansionCodeLines.Count == 0)
				{
					throw new GUIFriendlyException(Messages.ExpansionError, "@ERROR_SMT_EXPANSIONERROR", ExceptionSource.ProcessCode);
				}

				return ProcessExpansion(expandable, expansionCodeLines, colName, model.Name);
			}
			catch (GUIFriendlyException gfx)
			{
				gfx.Data[ExDataKey.PropertyName] = currentPropertyName;
				gfx.Data[ExDataKey.PropertyValue] = currentCodeLine.ToString();
				gfx.Data[ExDataKey.PropertyPart] = expandable;
				gfx.Data[ExDataKey.Sheet] = sheetName;

				throw;
			}
			catch (Exception x)
			{
				var gux = new GUIFriendlyException(Messages.LexerExpansionError, "@ERROR_SMT_LEXEREXPANSIONERROR", ExceptionSource.Sumo, x)
				{
					Data =
				{
					{ Messages.PropertyName, currentPropertyName },
					{ Messages.PropertyValue, currentCodeLine.ToString() },
					{ Messages.PropertyPart, expandable },
					{ Messages.Sheet, sheetName },
					{ Messages.RowNumber, currentCodeLine.GetProperty("$row") },
					{ Messages.ExceptionMessage, x.Message }
				}
				};
				throw gux;
			}
		}

		private ExpansionStatus ExpandOneByShorthand(string subExpandable)
		{
			// Any shorthand containing "SV" resolves against the SV sheet and is then narrowed to
			// its subset.
			var isSVExpansion = subExpandable.Contains("SV");
			var sheetName = Expandable.ShorthandToSheetName(isSVExpansion ? "SV" : subExpandable);
			try
			{
				// Shorthands always resolve against the model from Get() with no id, using the
				// Symbol column.
				var model = modelController.Get();
				var expansionCodeLines = GetExpansionCatalog(model, sheetName);
				if (expansionCodeLines.Count == 0)
				{
					throw new GUIFriendlyException(Messages.ExpansionError, "@ERROR_SMT_EXPANSIONERROR", ExceptionSource.ProcessCode);
				}

				if (isSVExpansion)
				{
					expansionCodeLines = Expandable.GetSVSubset(expansionCodeLines, subExpandable);
				}

				return ProcessExpansion(subExpandable, expansionCodeLines, "Symbol", model.Name);
			}
			catch (GUIFriendlyException gfx)
			{
				gfx.Data[ExDataKey.PropertyName] = currentPropertyName;
				gfx.Data[ExDataKey.PropertyValue] = currentCodeLine.ToString();
				gfx.Data[ExDataKey.PropertyPart] = subExpandable;
				gfx.Data[ExDataKey.Sheet] = sheetName;

				throw;
			}
			catch (Exception x)
			{
				var gux = new GUIFriendlyException(Messages.LexerExpansionError, "@ERROR_SMT_LEXEREXPANSIONERROR", ExceptionSource.Sumo, x)
				{
					Data =
				{
					[ExDataKey.PropertyName] = currentPropertyName,
					[ExDataKey.PropertyValue] = currentCodeLine.ToString(),
					[ExDataKey.PropertyPart] = subExpandable,
					[ExDataKey.Sheet] = sheetName,
					[ExDataKey.Row] = currentCodeLine.GetProperty("$row"),
					[ExDataKey.ExceptionMessage] = x.Message
				}
				};
				throw gux;
			}
		}

		private ExpansionStatus ProcessExpansion(string subExpandable, IList<SumoCode> expansionCodeLines, string colName, string modelName)
		{
			var expSymbol = currentCodeLine.GetProperty("$expSymbol");
			// A line counts as an array line when its $[] property is non-empty.
			var arrayType = !string.IsNullOrEmpty(currentCodeLine.GetProperty("$[]")) ? "[]" : "";
			var arrayNotation = "";
			// The index part is stripped from the column name and kept so it can be appended to
			// each token later; "[]" on a non-array line is rejected.
			var arrayPart = RegexArrayIndexPart.Match(colName);
			if (arrayPart.Success)
			{
				arrayNotation = arrayPart.Value;
				colName = colName.Replace(arrayNotation, "");

				if (arrayType == "" && arrayNotation == "[]")
				{
					throw new GUIFriendlyException("Array notation not allowed in non array code line.", "@ERROR_SMT_ARRAYNOTATION", ExceptionSource.ProcessCode);
				}
			}

			Tuple<SumoCode, string> result;
			// If the column name is itself a shorthand, the real column is read from the matched
			// row. A missing row then fails the line quietly, whereas a missing row for a plain
			// column throws.
			if (Expandable.ExtractShorthand(colName) != null)
			{
				result = ExpansionSymbol.FindBySymbol(expSymbol, expansionCodeLines);
				if (result == null)
				{
					return ExpansionStatus.Failed;
				}
				else
				{
					colName = ExpansionSymbol.FindByProperty(expSymbol, result.Item1);
					if (string.IsNullOrEmpty(colName))
					{
						throw new GUIFriendlyException(Messages.ExpansionError, "@ERROR_SMT_EXPANSIONERROR", ExceptionSource.ProcessCode);
					}
				}
			}
			else
			{
				result = ExpansionSymbol.FindBySymbol(expSymbol, expansionCodeLines);
				if (result == null)
				{
					throw new GUIFriendlyException(Messages.ExpansionError, "@ERROR_SMT_EXPANSIONERROR", ExceptionSource.ProcessCode);
				}
			}

			var expansionCodeLine = result.Item1;
			// When the row has no such column, the property is blanked and processing continues
			// with the next property.
			if (!expansionCodeLine.PropertyNames.Contains(colName))
			{
				currentPropertyValue = ""; // null
				currentCodeLine.SetProperty(currentPropertyName, ""); // can't leave it as $Part1
				return ExpansionStatus.NotNeeded;
			}

			currentCodeLine.SetProperty("$model", modelName);
			var expansion = expansionCodeLine.GetProperty(colName);
			// An empty expression value fails the line unless deferred, in which case it becomes
			// "0".
			if (string.IsNullOrEmpty(expansion) && currentPropertyName.Contains("Expression"))
			{
				if (!IsDeferred)
				{
					return ExpansionStatus.Failed;
				}

				expansion = "0";
			}

			if (!string.IsNullOrEmpty(expansion) && !skipColumnNames.Any(scn => colName == scn))
			{
				expansion = preprocessor.Replace(expansion);
				var namespaceCapture = RegexNamespace.Match(subExpandable);
				expansion = ProcessComplexExpression(expansion, arrayNotation, namespaceCapture.Success ? namespaceCapture.Value : "");
			}

			currentPropertyValue = GetReplacement(expansionCodeLines, subExpandable, expansion);
			// Only in deferred mode are expression properties filtered against the symbol lookup.
			if (IsDeferred && currentPropertyName.Contains("Expression"))
			{
				currentPropertyValue = ReplaceSumTerms(currentPropertyValue, colName + arrayPart);
			}

			currentCodeLine.SetProperty(currentPropertyName, currentPropertyValue);
			return ExpansionStatus.Successful;
		}

		/// <summary>
		/// A token without '[' only gets commas turned to underscores. A token with several '[' has
		/// its last bracket reduced to "[]" unless that bracket is already empty, then gets full
		/// preprocessing. A single indexer is preprocessed and then collapsed, so a result like
		/// x[y] becomes x[].
		/// </summary>
		private string SmartPreprocess(string token)
		{
			var open = token.IndexOf('[');
			if (open < 0)
			{
				return simplePreprocessor.Replace(token);
			}

			// We cannot just preprocess any token that may have an indexer.

			var close = token.LastIndexOf('[');
			if (close > open)
			{
				if (token[close + 1] != ']')
				{
					token = token.Substring(0, close);
					token += "[]";
				}

				return preprocessor.Replace(token);
			}


			string replaced = preprocessor.Replace(token);
			open = replaced.IndexOf('[');
			if (open < 0)
			{
				return replaced;
			}

			if (replaced[open + 1] == ']') // leave as is e.g. d[] whilst
			{
				return replaced;
			}

			// From now on we assume we have a token with one single [..].
			// We move those brackets at the end regardless of what's in between.
			// This has to with MyModel[x].Width[] -> model.mdlx.width[y]

			replaced = replaced.Substring(0, open);
			replaced += "[]";

			return replaced;
		}

		/// <summary>
		/// For the Symbol column, every token whose preprocessed form is not in symbolLookup is
		/// replaced by "0". For any other column, only the first token equal to the column name is
		/// handled: left alone if known, otherwise marked with ¤, or zeroed if already marked.
		/// String.Replace changes every occurrence of the token text.
		/// </summary>
		private string ReplaceSumTerms(string sumExpression, string colName)
		{
			var replaced = "";
			var tokens = TokenizeSum(sumExpression, out replaced);
			foreach (var token in tokens)
			{
				if (colName == "Symbol")
				{
					var processedToken = SmartPreprocess(token);
					if (!symbolLookup.Contains(processedToken))
					{
						replaced = replaced.Replace(token, "0");
					}
				}
				else if (token == colName)
				{
					var processedToken = SmartPreprocess(token);
					if (symbolLookup.Contains(processedToken))
					{
						break;
					}

					// Looks at the character before the token's first occurrence in the original
					// expression; Math.Max keeps the index valid when the token starts the string.
					var indexPre = Math.Max(0, sumExpression.IndexOf(token) - 1);
					if (sumExpression[indexPre] == "¤"[0])
					{
						replaced = replaced.Replace(token, "0"); // already been marked e.g. ¤Length+¤Area -> 0+0
					}
					else
					{
						replaced = replaced.Replace(token, "¤" + token);
					}

					break;
				}
			}

			// Spaces are removed before stripping zero groups, and leading or trailing '+' are
			// trimmed; if nothing remains, the result is "0".
			var filtered = regexSkipZero.Replace(replaced.Replace(" ", ""), "").Trim('+');
			if (string.IsNullOrEmpty(filtered))
			{
				filtered = "0";
			}

			return filtered;
		}

		/// <summary>
		/// Each non-function token gets the namespace prefix and array part, and the text between
		/// tokens is kept: "a+b" with "M." and "[]" becomes "M.a[]+M.b[]". Tokens are located in
		/// order from previousIndex, so repeated names map to successive occurrences.
		/// </summary>
		private string ProcessComplexExpression(string source, string arrayPart, string namespacePrefix)
		{
			if (string.IsNullOrEmpty(arrayPart) && string.IsNullOrEmpty(namespacePrefix))
			{
				return source;
			}

			var replaced = "";
			int previousIndex = 0;

			var tokens = TokenizeExpansionExcludeFn(source);
			foreach (var token in tokens)
			{
				var index = source.IndexOf(token, previousIndex);
				var appendedToken = namespacePrefix + token + arrayPart;
				replaced += (source.Substring(previousIndex, index - previousIndex) + appendedToken);
				previousIndex = index + token.Length;
			}

			if (previousIndex < source.Length)
			{
				replaced += (source.Substring(previousIndex, source.Length - previousIndex));
			}

			return replaced;
		}

		/// <summary>
		/// Model-syntax references are replaced as plain text. Otherwise the value is rebuilt token
		/// by token; for SV shorthands, a token containing any sheet symbol is kept unchanged.
		/// </summary>
		private string GetReplacement(IList<SumoCode> expansionCodeLines, string subExpandable, string expansion)
		{
			var replacement = currentPropertyValue;
			if (modelController.GetModelSyntaxSubstrings(subExpandable).Any())
			{
				return replacement.Replace(subExpandable, expansion);
			}

			var symbolList = expansionCodeLines.Select(cl => cl.GetProperty("Symbol")).ToList();

			var result = "";
			int previousIndex = 0;

			var tokens = TokenizeExpansion(replacement);
			foreach (var token in tokens)
			{
				var index = replacement.IndexOf(token, previousIndex);

				string repacement = null;
				if (subExpandable.Contains("SV"))
				{
					foreach (var symbol in symbolList)
					{
						if (token.Contains(symbol))
						{
							repacement = token;
							break;
						}
					}
				}

				if (repacement == null)
				{
					repacement = token.Replace(subExpandable, expansion);
				}

				result += (replacement.Substring(previousIndex, index - previousIndex) + repacement);
				previousIndex = index + token.Length;
			}

			if (previousIndex < replacement.Length)
			{
				result += (replacement.Substring(previousIndex, replacement.Length - previousIndex));
			}

			return result;
		}

		private List<string> TokenizeSum(string source, out string replaced)
		{
			// Scientific-notation numbers are removed first so their parts are not taken as terms.
			// Function names and the current value's model-syntax substrings are excluded, and
			// duplicates are dropped.
			replaced = RegexSciNum.Replace(source, "");
			var functions = RegexExpressionFunctions.Matches(replaced).OfType<Match>().Select(m => m.Value).ToList().Distinct().ToList();
			var allTokens = regexSumTokens.Matches(replaced).OfType<Match>().Select(m => m.Value).ToList().Distinct().ToList();
			var modelExpandables = modelController.GetModelSyntaxSubstrings(currentPropertyValue).Select(m => m.Value).ToList();
			return allTokens.Except(modelExpandables).Except(functions).ToList();
		}

		private List<string> TokenizeExpansionExcludeFn(string source)
		{
			var replaced = RegexSciNum.Replace(source, "");
			var functions = RegexExpressionFunctions.Matches(replaced).OfType<Match>().Select(m => m.Value).ToList().Distinct().ToList();
			var allTokens = RegexExpressionTokens.Matches(replaced).OfType<Match>().Select(m => m.Value).ToList();
			return allTokens.Where(v => !functions.Contains(v)).ToList();
		}

		private List<string> TokenizeExpansion(string source)
		{
			var replaced = RegexSciNum.Replace(source, "");
			// Duplicates are kept here because GetReplacement walks the tokens by position in
			// order.
			var allMatches = RegexExpressionTokens.Matches(replaced).OfType<Match>().ToList();
			return allMatches.Select(m => m.Value).ToList();
		}
	}
}
