using System.Collections.Generic;
using System.Text.RegularExpressions;
using Utl;

namespace SumoModelTranslator20
{
	/// <summary>
	/// Represents right hand side of an equation
	/// which could be of form
	/// <br></br>variable1 = variable2 + variable3 - 2.0;
	/// <br></br>It takes this equation part
	/// <br></br>variable2 + variable3 - 2.0;
	/// </summary>
	public class RightHandSide
	{
		public string RightHandSideString { get; private set; }

		public string CPPRightHandSide { get; private set; }

		/// <summary>
		/// Filled once by the constructor; each distinct identifier appears once.
		/// </summary>
		public IList<Identifier> CPPIdentifiers = new List<Identifier>();

		/// <summary>
		/// Constructs RightHandSide Instance
		/// </summary>
		/// <param name="rightHandSide">Represents right hand side of an equation
		/// which could be of form
		/// <br></br>variable1 = variable2 + variable3 - 2.0;
		/// <br></br>It takes this equation part
		/// <br></br>variable2 + variable3 - 2.0;
		/// </param>
		public RightHandSide(string rightHandSide)
		{
			RightHandSideString = rightHandSide;
			TranslateToCPP("");
		}

		/// <summary>
		/// Constructs RightHandSide Instance
		/// </summary>
		/// <param name="rightHandSide">Represents right hand side of an equation
		/// which could be of form
		/// <br></br>variable1 = variable2 + variable3 - 2.0;
		/// <br></br>It takes this equation part
		/// <br></br>variable2 + variable3 - 2.0;
		/// </param>
		/// <param name="indexSymbol">Index symbol in code container</param>
		public RightHandSide(string rightHandSide, string indexSymbol)
		{
			RightHandSideString = rightHandSide;
			TranslateToCPP(indexSymbol);
		}

		/// <summary>
		/// Leaves CPPIdentifiers empty and both strings empty.
		/// </summary>
		public RightHandSide()
		{
			RightHandSideString = "";
			CPPRightHandSide = "";
		}

		/// <summary>
		/// Translatesthe right hand side to CPP equation
		/// Searches for all common functions and SMT variables
		/// and extracts
		/// </summary>
		/// <param name="indexSymbol"></param>
		private void TranslateToCPP(string indexSymbol)
		{
			// Empty input leaves CPPRightHandSide null.
			if (string.IsNullOrEmpty(RightHandSideString))
				return;
			// The division handling from ExtendSecondParameter goes into the stored C++ string
			// itself. The masking below touches only a local copy.
			CPPRightHandSide = Common.ExtendSecondParameter(RightHandSideString, '/', Common.SmallNumReplace, true);
			string cppString = CPPRightHandSide;

			// Collect all string literals then replace them by @0, @1, @2 ...
			// and all functions like SUM( or HSP(
			TokenReplacer tokenReplacer = new TokenReplacer();
			// Order matters: string literals are masked first so words inside quotes are not read
			// as identifiers, then function names with their parenthesis, then numbers like 1.5e-3
			// so the "e" is not taken as an identifier.
			cppString = tokenReplacer.Replace(cppString, RegexStringLiteral);
			cppString = tokenReplacer.Replace(cppString, RegexFunctions);
			cppString = tokenReplacer.Replace(cppString, RegexSciNum);

			MatchCollection mc = RegexTokens.Matches(cppString);
			HashSet<string> hostIdentifiers = new HashSet<string>();
			foreach (Match match in mc)
			{
				// Keywords and the loop index symbol are left out; the HashSet keeps each name
				// once.
				if (!Keywords.Contains(match.Value) &&
					match.Value != indexSymbol)
					hostIdentifiers.Add(match.Value);
			}
			foreach (string hostIdentifier in hostIdentifiers)
				CPPIdentifiers.Add(new Identifier(hostIdentifier));
		}

		/// <summary>
		/// Right hand side as it is defined in Microsoft Excel
		/// </summary>
		/// <returns>Right hand side as defined in Microsoft Excel</returns>
		public override string ToString()
		{
			return RightHandSideString;
		}

		/// <summary>
		/// Right hand side as defined in CPP file
		/// </summary>
		/// <returns>Right hand side as defined in CPP file</returns>
		internal string ToCPPString()
		{
			return CPPRightHandSide;
		}

		/// <summary>
		/// Provides a regex for identifiers
		/// </summary>
		static Regex RegexTokens = new Regex(@"[_a-zA-Z][\w.]*", RegexOptions.Compiled);

		/// <summary>
		/// Provides a regex for functions in identifiers
		/// </summary>
		static Regex RegexFunctions = new Regex(@"[_a-zA-Z][\w.]*\(", RegexOptions.Compiled);

		/// <summary>
		/// Provides a regex for string literals in identifiers
		/// </summary>
		static Regex RegexStringLiteral = new Regex(@"""[^""]*""", RegexOptions.Compiled);

		/// <summary>
		/// Regex for numbers contaning the character 'E' or 'e'
		/// </summary>
		static Regex RegexSciNum = new Regex(@"[\d]+(\.[\d]+)?[E|e][+|-]?([\d]+)+", RegexOptions.Compiled);

		/// <summary>
		/// Set of keywords like "true" and "false"
		/// </summary>
		static HashSet<string> Keywords = new HashSet<string>() { "true", "false" };
	}
}
