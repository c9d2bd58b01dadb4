/*
 * Wraps a map from a generic symbol to a name and symbol pair. Name returns the pair's key and
 * Symbol its value, and each returns an empty string for an unknown generic symbol. The dictionary
 * is held by reference, so the caller's later changes show through.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Support.Logging;
using Sumo.Support.Conversion;

namespace Sumo.Logic.SystemCodes
{
	class VariablesNames
    {
		private Dictionary<string, KeyValuePair<string, string>> variablesNames;

		public VariablesNames(Dictionary<string, KeyValuePair<string, string>> data)
		{
			this.variablesNames = data;
		}

		public string Name(string genericSymbol)
		{
			string returnThis = string.Empty;

			if (this.variablesNames.ContainsKey(genericSymbol))
			{
				returnThis = this.variablesNames[genericSymbol].Key;
			}

			return returnThis;
		}

		public string Symbol(string genericSymbol)
		{
			string returnThis = string.Empty;

			if (this.variablesNames.ContainsKey(genericSymbol))
			{
				returnThis = this.variablesNames[genericSymbol].Value;
			}

			return returnThis;
		}
    }
}
