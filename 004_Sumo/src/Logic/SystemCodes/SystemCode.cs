/*
 * Holds everything read from one system code file: unit converter, model options, species
 * conversions, constants, settings, the human-to-ASCII map and the checksum. Only the checksum is
 * set at construction, and the parser fills in the rest afterwards.
 */
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.Logic.SystemCodes
{
	class SystemCode : ISystemCode
	{
		#region ISumoCode:
		public IUnitConverter UnitConverter { get; set; }
		public ModelOptionTableCollection ModelOptions { get; set; }
		public SpeciesConvCollection SpeciesConv { get; set; }
		public ParameterCollection Constants { get; set; }
		public ParameterCollection Settings { get; set; }
		public Dictionary<string, string> SumoConv { get; set; }
		public string MD5Check { get; set; }
		#endregion

		public SystemCode(string md5check)
		{
			MD5Check = md5check;
		}


	}
}
