/*
 * Recognises the two kinds of expandable symbol notation in process code: shorthands such as PAR,
 * CVAR, SPC and state-variable forms like "L.xSV", and model syntax matched by a caller-supplied
 * model pattern. Shorthand matches are reduced to their SV form where one is present and mapped to
 * sheet names through a fixed table. Model-syntax matches are split into model id, sheet name and
 * column name plus array notation. State-variable shorthands also act as filters on code lines,
 * comparing the Phase and Particle size properties with the prefix and the letter in the
 * shorthand.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Utl;

namespace ProcessCodeLexer
{
	/// <summary>
	/// Helper class for extracting ShortHand and finding sheet names
	/// </summary>
	public static class Expandable
	{
		/// <summary>
		/// The lookahead stops a shorthand from matching when it is the start of a longer
		/// identifier, so "PARx" does not match but "PAR*2" does.
		/// </summary>
		private static Regex regexShorthand = new Regex(@"(PAR|CVAR|([L|G|S]\.)?([x|c|s])?SV|SPC)(?![a-zA-Z0-9])", RegexOptions.Compiled);
		private static Regex regexSV = new Regex(@"([L|G|S]\.)?([x|c|s])?SV", RegexOptions.Compiled);
		private static Regex regexQuoted = new Regex("\".*?\"", RegexOptions.Compiled);
		/// <summary>
		/// Spaces inside quoted names are swapped for this marker so that the model pattern's
		/// word-character groups can match them, and they are restored afterwards.
		/// </summary>
		private const string SpaceReplacePattern = "_q_Q_q_";

		/// <summary>
		/// Keys are the bare shorthands; any SV variant such as "G.xSV" maps here only through the
		/// substring test in ExtractInfo.
		/// </summary>
		private static Dictionary<string, string>shorthandSheetNames = new Dictionary<string, string>()
		{
			{"PAR","Parameters"},
			{"CVAR","Calculated variables"},
			{"SV","Components"},
			{"SPC","Species"}
		};


		/// <summary>
		/// Empty input or an empty pattern gives false even when the source holds a shorthand.
		/// </summary>
		public static bool IsExpandable(string source, string modelPattern)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(modelPattern)) return false;
			if (null != ExtractShorthand(source)) return true;
			return Regex.Match(source, modelPattern).Success;
		}

		public static bool IsModelExpandable(string source, string modelPattern)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(modelPattern)) return false;
			return Regex.Match(source, modelPattern).Success;
		}

		/// <summary>
		/// If a shorthand is found, the whole source is searched again for an SV form, so "G.xSV"
		/// is returned with its prefixes while "PAR" is returned as is.
		/// </summary>
		public static string ExtractShorthand(string source)
		{
			if (string.IsNullOrEmpty(source)) return null;
			var m = regexShorthand.Match(source);
			if(m.Success)
			{
				var m2 = regexSV.Match(source);
				return m2.Success ? m2.Value : m.Value;
			}
			return null;
		}

		public static string ShorthandToSheetName(string source)
		{
			string temp = null;
			if (shorthandSheetNames.TryGetValue(source, out temp)) return temp;
			return source;
		}

		/// <summary>
		/// Only the first model-syntax match is used; its sheet name then replaces the source for
		/// the shorthand lookup below.
		/// </summary>
		public static (string sheet, string column) ExtractInfo(string source, string modelPattern)
		{
			string extractedColumn = null;
			var modelSyntaxes = Expandable.GetModelSyntaxExpandables(source, modelPattern).FirstOrDefault();
			
			if (modelSyntaxes.Value != null)
			{
				extractedColumn = modelSyntaxes.ColumnName;
				source = modelSyntaxes.SheetName;
			}

			// This is a substring test, so "xSV" or "G.xSV" resolves to "Components"; the first
			// key found wins.
			foreach (string s in shorthandSheetNames.Keys)
			{
				if (source.Contains(s))
				{
					return (shorthandSheetNames[s], extractedColumn);
				}
			}
			
			// Without a model-syntax match and without a shorthand, the sheet is null and so is
			// the column.
			return (modelSyntaxes.Value != null ? source : null, extractedColumn);
		}

		public static string ExtractSheetName(string source, string modelPattern)
		{
			return ExtractInfo(source, modelPattern).sheet;
		}

		public struct ModelSyntax { public string Value, ModelId, SheetName, ColumnName; }

		public static IList<string> GetShorthandExpandables(string source)
		{
			if(string.IsNullOrEmpty(source)) return Empty<string>.Elements;

			var accumulator = new HashSet<string>();
			foreach (Match m in regexShorthand.Matches(source))
			{
				var temp = m.Value.Trim();
				var m2 = regexSV.Match(temp);
				accumulator.Add(m2.Success ? m2.Value : temp);
			}
			// Results are distinct and sorted longest first, so "G.xSV" comes before "SV".
			return accumulator.OrderByDescending(sh => sh.Length).ToList();
		}

		public static IList<ModelSyntax> GetModelSyntaxExpandables(string source, string modelPattern)
		{
			if(string.IsNullOrEmpty(source) || string.IsNullOrEmpty(modelPattern)) return Empty<ModelSyntax>.Elements;
			
			var accumulator = new List<ModelSyntax>();

			foreach (Match m in regexQuoted.Matches(source))
			{
				// The quotes are trimmed before matching, but Value keeps the original quoted
				// text.
				Match match = Regex.Match(m.Value.Trim('"').Replace(" ", SpaceReplacePattern), modelPattern);
				if (match.Success)
				{
					accumulator.Add(new ModelSyntax()
					{
						Value = m.Value.Replace(SpaceReplacePattern, " "),
						ModelId = match.ModelidFromMatch(),
						SheetName = match.SheetNameFromMatch().Replace(SpaceReplacePattern, " "),
						ColumnName = match.ColumnNameFromMatch().Replace(SpaceReplacePattern, " ") + match.ArrayNotationFromMatch()
					});
					// Removing each matched quoted text keeps the unquoted pass below from
					// matching it a second time.
					source = source.Replace(m.Value, "");
				}
			}

			var matches = Regex.Matches(source, modelPattern);

			foreach (Match m in matches)
			{
				accumulator.Add(new ModelSyntax()
				{
					Value = m.Value,
					ModelId = m.ModelidFromMatch(),
					SheetName = m.SheetNameFromMatch(),
					ColumnName = m.ColumnNameFromMatch() + m.ArrayNotationFromMatch()
				});
			}

			return accumulator;
		}

		/// <summary>
		/// Group numbers follow the pattern built in ExpansionSource.Add: 3 is the model id, 4 the
		/// sheet, 5 the column and 6 the optional bracketed array notation.
		/// </summary>
		private static string ModelidFromMatch(this Match match)
		{
			return match.Groups[3].Value;
		}

		private static string SheetNameFromMatch(this Match match)
		{
			return match.Groups[4].Value;
		}

		private static string ColumnNameFromMatch(this Match match)
		{
			return match.Groups[5].Value;
		}

		private static string ArrayNotationFromMatch(this Match match)
		{
			return match.Groups[6].Value;
		}


		/// <summary>
		/// Extract the subset of code lines for th given SV notation.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static IList<T> GetSVSubset<T>(IList<T> source, string sv) where T : IProvideSumoProperty<string>
		{
			// An sv that holds no SV form yields an empty list rather than the whole source.
			var match = regexSV.Match(sv);
			if (!match.Success) return Empty<T>.Elements;
			return source.Where(s => s.IsMatchingSV(match)).ToList();
		}

		private static bool IsMatchingSV(this IProvideSumoProperty<string> source, Match matchSV)
		{
			// The count includes group 0, so a plain "SV" gives 1 and every line matches.
			switch (GetGroupSuccessCount(matchSV.Groups))
			{
				case 1:
					return true;
				// With one optional group present, "G.SV" compares Phase with "G", and "xSV"
				// compares Particle size with "X".
				case 2:
					bool first = matchSV.Groups[1].Success;
					string propertyName = first ? "Phase" : "Particle size";
					string value = first ? matchSV.Groups[1].Value.Trim('.') : matchSV.Groups[2].Value.ToUpper();
					return source.GetProperty(propertyName) == value;
				// "L.cSV" needs both Phase "L" and Particle size "C".
				case 3:
					string phase = matchSV.Groups[1].Value.Trim('.');
					string psize = matchSV.Groups[2].Value.ToUpper();
					return source.GetProperty("Phase") == phase && source.GetProperty("Particle size") == psize;
				default:
					return true;
			}

		}

		private static int GetGroupSuccessCount(GroupCollection source)
		{
			return source.OfType<Group>().Count(g => g.Success);
		}
	}
}
