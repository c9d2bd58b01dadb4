/*
 * Indexes each CodePiece four ways: by Symbol, by SumoSymbol, and by the results of
 * HumanToAsciiConversion.Translate with "_" applied to each of those two.
 */
using System.Collections.Generic;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
	class CodeCollection
	{
		public Dictionary<string, CodePiece> CodeBySymbol { get; private set; }
		public Dictionary<string, CodePiece> CodeBySumoSymbol { get; private set; }
		public Dictionary<string, CodePiece> CodeByCppSymbol { get; private set; }
		public Dictionary<string, CodePiece> CodeByCppSumoSymbol { get; private set; }

		public CodeCollection()
		{
			CodeBySumoSymbol = new Dictionary<string, CodePiece>();
			CodeBySymbol = new Dictionary<string, CodePiece>();
			CodeByCppSumoSymbol = new Dictionary<string, CodePiece>();
			CodeByCppSymbol = new Dictionary<string, CodePiece>();
		}

		public void Clear()
		{
			CodeBySymbol.Clear();
			CodeBySumoSymbol.Clear();
			CodeByCppSymbol.Clear();
			CodeByCppSumoSymbol.Clear();
		}

		/// <summary>
		/// If a key already exists in an index, the new piece replaces the earlier one there
		/// without error, so the last piece added wins in each index. IsArray is set here from a
		/// trailing "[]" on Symbol.
		/// </summary>
		public void Add(CodePiece cp)
		{
			CodeBySymbol[cp.Symbol] = cp;
			CodeBySumoSymbol[cp.SumoSymbol] = cp;
			CodeByCppSumoSymbol[HumanToAsciiConversion.Translate(cp.SumoSymbol, "_")] = cp;
			CodeByCppSymbol[HumanToAsciiConversion.Translate(cp.Symbol, "_")] = cp;

			cp.IsArray = cp.Symbol.EndsWith("[]");
		}
	}
}
