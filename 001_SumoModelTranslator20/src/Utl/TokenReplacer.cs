/*
 * Swaps each regex match for a numbered "@n@" placeholder and later puts the matched text back.
 * The catalog and counter persist across Replace calls, so numbering continues. Restore
 * substitutes every recorded token.
 */
namespace Utl
{
	using System.Collections.Generic;
	using System.Text.RegularExpressions;

	class TokenReplacer
	{
		private readonly Dictionary<string, string> literalCatalog = new Dictionary<string, string>();
		private int index;

		internal string Replace(string original, Regex method)
		{
			string tr = "";
			int cursor = 0;
			foreach (Match mm in method.Matches(original)) {
				string token = $"@{index}@";
				// For "a 'x' b" with a quoted-text pattern, the result is "a @0@ b".
				tr += original.Substring(cursor, mm.Index - cursor) + token;
				literalCatalog.Add(token, mm.Value);
				cursor = mm.Index + mm.Length;
				++index;
			}
			// A cursor still at zero means no match advanced it, so the original is returned.
			if (cursor == 0) {
				return original;
			} else {
				if (cursor < original.Length) {
					tr += original.Substring(cursor, original.Length - cursor);
				}
				return tr;
			}
		}

		internal string Restore(string source)
		{
			string tr = source;
			foreach (var token in literalCatalog.Keys) {
				tr = tr.Replace(token, literalCatalog[token]);
			}
			return tr;
		}
	}
}
