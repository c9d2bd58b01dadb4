/*
 * Builds a lookup of species conversion entries from code rows, one entry per row and keyed by
 * Symbol, with each entry copying five text properties from its row.
 */
using System.Collections.Generic;
using ProcessCodeReader;
using Sumo.Support.DataManipulation;
using System.Windows.Forms;

namespace Sumo.Logic.SystemCodes
{
	class SpeciesConvCollection
	{
		public Dictionary<string, SpeciesConvParameter> Parameters { get; private set; }
		public SpeciesConvCollection(IList<SumoCode> lst)
		{
			Parameters = new Dictionary<string, SpeciesConvParameter>();
			foreach (SumoCode cd in lst)
			{
				SpeciesConvParameter scp = new SpeciesConvParameter();
				scp.Symbol = cd.GetProperty("Symbol");
				scp.ASCII = cd.GetProperty("ASCII");
				scp.Name = cd.GetProperty("Name");
				scp.Unit = cd.GetProperty("Unit");
				scp.Rule = cd.GetProperty("Rule");
				// The indexer lets a later row with the same Symbol replace an earlier one instead
				// of throwing. A null Symbol would throw.
				Parameters[scp.Symbol] = scp;
			}
		}

	}


	class SpeciesConvParameter
	{
		public string Symbol { get; set; }
		public string Name { get; set; }
		public string ASCII { get; set; }
		public string Unit { get; set; }
		public string Rule { get; set; }
	}
}
