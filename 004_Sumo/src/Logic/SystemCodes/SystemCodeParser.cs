/*
 * Reads a system code file into a SystemCode, pulling named sheets in a fixed order: conversions,
 * unit conversion, model options, species, then constants and settings.
 * HumanToAsciiConversion.Init runs after the first four are set and before the parameter
 * collections are built. Failures are not thrown: Parse returns null and LastError holds one of
 * the codes, and it is reset to EverythingOk at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.Conversion;
using System.IO;
using Sumo.Support.DataManipulation;
using Sumo.Support;
using ProcessCodeReader;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Logging;
using Sumo.Translation;

namespace Sumo.Logic.SystemCodes
{
	class SystemCodeParser : ISystemCodeParser
	{
		public const int EverythingOk = 0;
		public const int SystemCodeNotFound = 1;
		public const int OpenXMLNotFound = 2;
		public const int ParsingError = 3;
		public int LastError { get; private set; }
		public ISystemCode Parse(string filePath)
		{
			LastError = SystemCodeParser.EverythingOk;
			try
			{
				SourceCode psc = Support.Initialization.GlobalSumo.Settings.ProcessCode.GetSourceCode(filePath);
				// The checksum is the MD5 of the file's bytes.
				SystemCode sc = new SystemCode(DConv.MD5ofFile(filePath));
				Dictionary<string, string> sumoconv = new Dictionary<string, string>();
				ParseSumoConv(psc.GetCode("Sumoconv"), sumoconv);
				sc.SumoConv = sumoconv;

				sc.UnitConverter = ParseUnitConverter(psc.GetCode("Unit conv"));

				sc.ModelOptions = new ModelOptionTableCollection();
				sc.ModelOptions.LoadSheet(psc.GetTaggedCode("Model options"));
				sc.SpeciesConv = new SpeciesConvCollection(psc.GetCode("Species"));

				HumanToAsciiConversion.Init(sc);

				ParameterCollection constants = new ParameterCollection(null, "Constants");
				sc.Constants = UnitExpander.UpdateParameterCollection(constants, psc.GetCode("Constants"), "System Constants");

				ParameterCollection settings = new ParameterCollection(null, "System settings");
				sc.Settings = UnitExpander.UpdateParameterCollection(settings, psc.GetCode("System settings"), "System Settings");

				return sc;
			}
			catch (FileNotFoundException exception)
			{
				SumoLogger.LogException(exception);
				SumoLogger.LogError(Sumo.Support.Logging.LogCategory.SETUP, "Encountered exception while parsing systemcode: " + exception.Message);
				// A file-not-found error that names the OpenXml assembly is reported as a missing
				// library rather than a missing system code file.
				if (exception.Message.Contains("DocumentFormat.OpenXml"))
					LastError = OpenXMLNotFound;
				else
					LastError = SystemCodeNotFound;
			}
			catch (Exception exception)
			{
				SumoLogger.LogException(exception);
				SumoLogger.LogError(Sumo.Support.Logging.LogCategory.SETUP, "Encountered exception while parsing systemcode: " + exception.Message);
				LastError = ParsingError;
			}
			return null;
		}
		private void ParseSumoConv(IList<SumoCode> lst, Dictionary<string,string> dict)
		{
			foreach (SumoCode cd in lst)
			{
				// A later row with the same Human text overwrites an earlier one.
				dict[cd.GetProperty("Human")] = cd.GetProperty("ASCII");
			}
		}

		/// <summary>
		/// Rows come as a header row followed by conversion factor rows. Each factor row is read
		/// against the latest header. For example, a header with "in code"=U and C=T, followed by a
		/// factor row holding 2 under C, calls Add(U, C, T, 2).
		/// </summary>
		private IUnitConverter ParseUnitConverter(IList<SumoCode> lst)
		{
			// Entries are added to the shared master instance, so they accumulate across parses.
			UnitConverter result = UnitConverter.MasterInstance;
			Dictionary<string, string> prefixes = new Dictionary<string, string>();
			foreach (SumoCode sc in lst)
			{
				if (sc.GetProperty(ProcessCodeReader.Constants.ColumnName.VariableType) == "conversion factor")
				{
					// A factor row that appears before any header throws KeyNotFoundException,
					// which Parse reports as ParsingError.
					string unit = prefixes["in code"];
					foreach (KeyValuePair<string, string> prefix in prefixes)
					{
						string conv = sc.GetProperty(prefix.Key);
						if (conv != null)
						{
							double value = SumoConverter.ToDouble(conv);
							// Non-numeric cells convert to NaN and are skipped.
							if (!double.IsNaN(value))
								result.Add(unit, prefix.Key, prefix.Value, value);
						}
					}
				}
				else
				{
					// Each header row replaces the previous header's columns.
					prefixes.Clear();
					// store prefixes in dictionary
					foreach (string name in sc.PropertyNames)
					{
						if (!ProcessCodeReader.SourceCodeExtension.IsTag(name) && (name != ProcessCodeReader.Constants.ColumnName.VariableType))
							prefixes.Add(name, sc.GetProperty(name));
					}
				}
			}
			return result;
		}
	}
}
