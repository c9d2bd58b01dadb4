/*
 * Holds one table of time-series input data for a plant unit and moves it between pasted text, TSV
 * files and engine commands. PastedData parses tab-separated text into Columns and stores every
 * value in native units. The text holds a header row starting with "time", then a unit row, then
 * data rows. UpdateEngine writes those native values with WriteCoreTSV and sends loadtsv or
 * unloadtsv commands, using the Loaded flag to track whether the engine holds the table.
 * WriteSaveTSV writes the same three-part layout back in display units, and Revalidate re-binds
 * the headers after the owning unit changes.
 */
using Sumo.Engine;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Sumo.Logic.Plants
{
    class InputDataTable
    {
        #region Properties

        /// <summary>
        /// With no Owner, "Plant" replaces the owner name in Fullname and in the file name, so Name
        /// "T1" gives "Plant T1" and "Plant_T1".
        /// </summary>
        public ProcUnit Owner { get; set; }//Tabsheet/ProjectExElement(Parent) + ProcessUnit(Plant)
        public string Name { get; set; }
        public string Fullname => $"{(Owner == null ? "Plant" : Owner.VisibleName)} {Name}";
        public string LastError { get; set; }
        public InterpolationType Interpolation { get; set; }//Associated with the "Command"
        public bool Cycle { get; set; }//Associated with the "Command"
        public long CycleStartMs { get; set; }//Associated with the "Command"
        public long CycleTimeMs { get; set; }//Associated with the "Command"
        /// <summary>
        /// Base of both the core and the save file names before sanitizing; it uses the owner's
        /// CalculatedSumoName rather than its VisibleName.
        /// </summary>
        private string UnsanitizedFile => $"{(Owner == null ? "Plant" : Owner.CalculatedSumoName)}_{Name}";
        public string Command { get; set; }
        public string Filename { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// True while the engine holds this table: GetCoreCommand sets it when it emits an active
        /// loadtsv, and GetCoreUnloadCommand clears it.
        /// </summary>
        public bool Loaded { get; set; }

        /// <summary>
        /// Set by Revalidate when a header no longer resolves or its unit conversion cannot be
        /// rebuilt.
        /// </summary>
        public bool ModelError { get; set; }//If a parameter is formatted wrongly, then this is the failsafe of if the TSV data is loaded

        public BasicProject Project { get; set; }

        public string SaveFilename { get; set; }//If the table is saved with the project

        /// <summary>
        /// Column 0 is the time column. PastedData appends here without clearing and adds one entry
        /// to each column's Data per data row.
        /// </summary>
        public List<InputDataColumn> Columns { get; private set; }

        #endregion 

        public InputDataTable(BasicProject project)
        {
            // Defaults: no interpolation option, enabled, not loaded, no model error and no file
            // written yet.
            Interpolation = InterpolationType.None;
            Filename = string.Empty;
            Enabled = true;

            ModelError = false;
            Columns = new List<InputDataColumn>();
            Project = project;
            Loaded = false;
        }

        #region CoreInput

        /// <summary>
        /// Builds the loadtsv line for the engine. Example: Filename "d/Plant_T1.tsv", Linear
        /// interpolation, and Cycle with CycleTimeMs 60000 give: loadtsv "d/Plant_T1.tsv"
        /// -interpolation linear -cyclestart 0 -cycletime 60000, then Command and ";".
        /// </summary>
        public string GetCoreCommand()
        {
            var intt = "";
            var cycl = "";

            //-interpolation [none|linear|cubic]
            switch (Interpolation)
            {
                // InterpolationType.None, like any value without a case, adds no option.
                case InterpolationType.Linear:
                    intt = " -interpolation linear";
                    break;
                case InterpolationType.Cubic:
                    intt = " -interpolation cubic";
                    break;
            }

            //-cyclestart <initial t> -cycletime <duration>
            if(Cycle)
            {
                // Cycling always starts at 0 here; any earlier CycleStartMs is overwritten before
                // it is formatted.
                CycleStartMs = 0;
                cycl = $" -cyclestart {CycleStartMs} -cycletime {CycleTimeMs}";
            }
          
            //Active
            if (Enabled && !Loaded)
            {
                // Only an enabled, unloaded table gets the active command, and it is then marked
                // loaded, so a second call before an unload returns the "#"-prefixed form.
                Loaded = true;
                return $"loadtsv \"{Filename}\"{intt}{cycl} {Command};";
            }
            else
            {
                // Disabled or already loaded tables get the same text with a leading "#".
                return $"#loadtsv \"{Filename}\"{intt}{cycl} {Command};";
            }
        }

        /// <summary>
        /// Builds unloadtsv for the current Filename, with a leading "#" when nothing is loaded. It
        /// always clears Loaded, so the next GetCoreCommand on an enabled table is active again.
        /// </summary>
        public string GetCoreUnloadCommand()
        {
            StringBuilder bul = new StringBuilder();

            if (!Loaded)
                bul.Append("#");

            bul.Append("unloadtsv \"");
            bul.Append(Filename);
            bul.Append("\";");

            Loaded = false;

            return bul.ToString();
        }

        public void WriteCoreTSV(string datapath)
        {
            // Sets Filename as a side effect, so a loadtsv built afterwards points at this file:
            // the sanitized UnsanitizedFile plus ".tsv" inside datapath.
            Filename = Path.Combine(datapath, SumoFileHandler.SanitizeFileName(UnsanitizedFile) + ".tsv");
            using StreamWriter writer = new StreamWriter(Filename);

            // Only columns with a non-empty core header are written; cols keeps them in order so
            // the header and data cells stay aligned.
            List<InputDataColumn> cols = new List<InputDataColumn>();

            string strval = "";

            //Add the header for each column
            foreach (var icol in Columns)
            {
                var istr = icol.GetCoreHeader();

                if (!string.IsNullOrEmpty(istr))
                {
                    strval += "\t" + istr;
                    cols.Add(icol);
                }
            }

            // Every header was added with a leading tab, which Substring(1) drops; this needs at
            // least one non-empty header.
            writer.WriteLine(strval.Substring(1));

            //Write the data column by column
            for (int idt = 0; idt < Columns[0].Data.Count; idt++)
            {
                // The first cell comes from Columns[0], the time column, which is taken to be
                // cols[0]; the inner loop then starts at 1. Columns must hold at least the time
                // column.
                strval = SumoConverter.ToString(Columns[0].Data[idt]);

                for (int icol = 1; icol < cols.Count; icol++)
                {
                    // NaN values are written as "?".
                    if(double.IsNaN(cols[icol].Data[idt]))
                        strval += $"\t?";
                    else
                        strval += $"\t{SumoConverter.ToString(cols[icol].Data[idt])}";
                }

                writer.WriteLine(strval);
            }

            writer.Close();
        }

        #endregion

        #region SaveFile

        /// <summary>
        /// Writes a header row, a unit-name row and then data rows, with values converted from
        /// native units to each column's display unit. This is the same layout PastedData reads.
        /// SaveFilename gets a "Save_" prefix and no extension.
        /// </summary>
        public void WriteSaveTSV(string datapath)
        {
            SaveFilename = Path.Combine(datapath, "Save_" + SumoFileHandler.SanitizeFileName(UnsanitizedFile));
            StreamWriter writer = new StreamWriter(SaveFilename);

            List<InputDataColumn> cols = new List<InputDataColumn>();

            string strval = "";

            //Add the header for each column
            foreach (var icol in Columns)
            {
                // These headers include the owner's visible name, unlike the core headers used for
                // the engine file.
                var istr = icol.GetTSVHeader(Owner==null?"":Owner.VisibleName);

                if (!string.IsNullOrEmpty(istr))
                {
                    strval += "\t" + istr;
                    cols.Add(icol);
                }
            }

            writer.WriteLine(strval.Substring(1));
            
            //The header of the units
            strval = "";

            foreach (var icol in cols)
                strval += "\t" + icol.UnitConversion.UnitName;

            writer.WriteLine(strval.Substring(1));

            //Write the data column by column
            for (int idt = 0; idt < Columns[0].Data.Count; idt++)
            {
                // Unlike WriteCoreTSV, every value here goes through ConvertFromNative, the time
                // column included.
                strval = SumoConverter.ToString(Columns[0].UnitConversion.ConvertFromNative(Columns[0].Data[idt]));

                for (int icol = 1; icol < cols.Count; icol++)
                {
                    if (double.IsNaN(cols[icol].Data[idt]))
                        strval += $"\t?";
                    else
                        strval += $"\t{SumoConverter.ToString(cols[icol].UnitConversion.ConvertFromNative(cols[icol].Data[idt]))}";
                    //Converted -> On the physical unit
                }

                writer.WriteLine(strval);
            }

            writer.Close();
        }

        #endregion
        
        /// <summary>
        /// Re-resolves each data column, from index 1 on, against pu and keeps each column's
        /// display unit. At the first failing column ModelError is set and later columns are left
        /// unchecked. Owner becomes pu either way.
        /// </summary>
        public void Revalidate(ProcUnit pu)
        {
            ModelError = false;
            
            for (int icol = 1; icol < Columns.Count; icol++)
            {
                var prevunitconv = Columns[icol].UnitConversion;
                // The header is rebuilt from the old Owner's visible name, which is why Owner is
                // only replaced after the loop.
                var iparam = Columns[icol].ParseTSVHeader(pu.Parent,pu, Columns[icol].GetTSVHeader(Owner == null ? "" : Owner.VisibleName));
                
                // A missing parameter or one with a static rule flags the table, the same cases
                // PastedData rejects.
                if (iparam == null || !string.IsNullOrEmpty(iparam.Rule_Static))
                {
                    ModelError = true;
                    break;
                }

                var nunit = Columns[icol].UnitConversion.NativeUnit;
                // Builds a conversion from the parameter's native unit to the unit name the column
                // had before; if no such conversion exists, the old one is restored and the table
                // is flagged.
                Columns[icol].UnitConversion = UnitConverter.MasterInstance.GetConversion(nunit, prevunitconv.UnitName);

                if(Columns[icol].UnitConversion==null)
                {
                    Columns[icol].UnitConversion = prevunitconv;
                    ModelError = true;
                    break;
                }
            }

            Owner = pu;
        }

        #region Paste
        /// <summary>
        /// Parses pasted tab-separated text into Columns. On the first problem it returns false and
        /// puts a language key in LastError; columns and values added before the failure stay in
        /// Columns. With validateHeaders false, headers are kept as raw symbols on the plant and
        /// units are not matched to a parameter.
        /// </summary>
        public bool PastedData(string data,bool validateHeaders, ProcUnit owner)
        {
            // Owner is set first because ParseTSVHeader receives it below.
            Owner = owner;

            //Clean input
            data = data.Replace("\r", "");
            // Carriage returns are removed first so CRLF text splits on "\n" alone; the text is
            // then normalized before any parsing.
            data = HumanToAsciiConversion.NormalizeUserString(data);

            //Check the TSV
            string[] rows = data.Split('\n');

            // At least a header row and a unit row are needed. A paste with no data rows passes
            // here and is caught by the check at the end.
            if (rows == null || rows.Length < 2 || rows[0] == "")
            {
                LastError = @"@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }

            //Extract the header too
            string[] row = rows[0].Split('\t');

            // A header needs "time" plus at least one data column.
            if (row == null || row.Length < 2)
            {
                LastError = "@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }

            for (int i = 0; i < row.Length; i++)
                row[i] = row[i].Trim();

            //Validate we have a non-case match on "time" as the first column
            if (row[0].ToLowerInvariant() != "time")
            {
                LastError = "@ERROR_DATAINPUT_FIRSTROWNOTIME";
                return false;
            }

            // The time column is always Columns[0]; data columns follow in header order.
            Columns.Add(new InputDataTimeColumn());

            //Create the column(s) and add the data (starts at index=1)
            for (int icol = 1; icol < row.Length; icol++)
            {
                var icolumn = new InputDataColumn();

                var name = row[icol].Trim();

                //Remove validation - for Legacy support -P02
                if (validateHeaders) {
                    var iparam = icolumn.ParseTSVHeader(Project.Plant, Owner, row[icol]);

                    if (iparam == null) {
                        LastError = $"@ERROR_DATAINPUT_PARAMETERMISSING {row[icol]}";
                        return false;
                    }

                    if (!string.IsNullOrEmpty(iparam.Rule_Static)) {
                        LastError = $"{row[icol]} - @ERROR_DATAINPUT_PARAMETERSTATIC_{iparam.Rule_Static}";
                        return false;
                    }
                } else {
                    // Without validation the column is bound to the plant by its raw header text.
                    // It gets a conversion with factor 1.0 so the unit step below has a NativeUnit
                    // to read.
                    icolumn.WTable = Project.Plant;
                    icolumn.ParameterSymbol = row[icol];

                    icolumn.UnitConversion = new UnitConverter.Conversion("", "", "", 1.0);
                }

                Columns.Add(icolumn);
            }

            //Fix units - 3.0 started this feature
            if (!string.IsNullOrEmpty(rows[1])) {
                row = rows[1].Split('\t');

                //Check for col mismatch
                if (row.Length != Columns.Count) {
                    LastError = "@ERROR_DATAINPUT_UNITROW_COUNTMISMATCH";
                    return false;
                }

                for (int i = 0; i < row.Length; i++) {
                    var basicUnit = Columns[i].UnitConversion.NativeUnit;

                    if (validateHeaders) {
                        // Converts between the parameter's native unit and the pasted unit; an
                        // unknown pair fails the paste.
                        Columns[i].UnitConversion = UnitConverter.MasterInstance.GetConversion(basicUnit, row[i]);

                        if (Columns[i].UnitConversion == null) {
                            LastError = "@ERROR_DATAINPUT_UNITROW_CONVERSIONERROR " + basicUnit + " -> " + row[i];
                            return false;
                        }
                    } else {
                        // Without validation the pasted unit is used on both sides of the
                        // conversion.
                        Columns[i].UnitConversion = UnitConverter.MasterInstance.GetConversion(row[i], row[i]);
                    }
                }
            }

            //Get the data
            for (int irow = 2; irow < rows.Length; irow++)
            {
                //Ignore empty rows
                if (rows[irow] == "") continue;

                //Get the row data
                row = rows[irow].Split('\t');

                //Check for col mismatch
                if (row.Length != Columns.Count) {
                    // Blank lines, such as the one after a trailing newline, were skipped above.
                    // irow indexes rows, so the first data row is reported as 2.
                    LastError = $"@ERROR_DATAINPUT_DATAROW_COUNTMISMATCH {irow}";
                    return false;
                }

                //Store the actual data
                for (int icol = 0; icol < Columns.Count && icol < row.Length; icol++) {
                    // A cell read as NaN is stored as NaN, skipping compatibility mapping and unit
                    // conversion; the writers emit "?" for NaN. Other values are mapped, then
                    // converted to native units.
                    double val = SumoConverter.ToDouble(row[icol]);

                    //Protect against '?'
                    if (double.IsNaN(val)) {
                        Columns[icol].Data.Add(double.NaN);
                    } else {
                        //Apply the symbol compatibility
                        if (Columns[icol].SymbolCompatibilty != null)
                            val = Columns[icol].SymbolCompatibilty.GetNewValue(val);

                        //Conversion
                        Columns[icol].Data.Add(Columns[icol].UnitConversion.ConvertToNative(val));
                    }
                }
            }

            // Fails when no data row produced a value.
            if (Columns.Count < 1 || Columns[0].Data.Count < 1) {
                LastError = @"@ERROR_DATAINPUT_NODATAONCLIPBOARD";
                return false;
            }

            if (validateHeaders) {
                // With validation, the first time value, after conversion to native units, must be
                // exactly 0.0.
                if (Columns[0].Data[0] != 0.0) {
                    LastError = @"@ERROR_DATAINPUT_NOZEROTIME";
                    return false;
                }
            }

            //Everything seems to be okay
            return true;
        }

        #endregion

        #region BasicCorePlant

        /// <summary>
        /// Syncs the engine with this table, but only while a model is loaded. A disabled table is
        /// unloaded if needed. Otherwise the TSV is rewritten when forced or when the file is
        /// missing, any loaded copy is unloaded, and loadtsv is sent. Every unload clears Loaded,
        /// so the final GetCoreCommand on this path always yields the active command.
        /// </summary>
        public void UpdateEngine(BasicProject project, ProtoEngine engine, bool writeanyway)
        {
            if (engine.IsModelLoaded)
            {
                if (!Enabled)
                {
                    if (Loaded)
                        engine.SendCommand(GetCoreUnloadCommand());

                    Loaded = false;
                    return;
                }
                
                if (writeanyway || string.IsNullOrEmpty(Filename) || !SumoFileHandler.Exists(Filename))
                {
                    // The unload uses the old Filename, so it must be sent before WriteCoreTSV
                    // replaces that name.
                    if (Loaded)
                        engine.SendCommand(GetCoreUnloadCommand());

                    WriteCoreTSV(project.ProjectDataPath);
                }
                else if (Loaded)
                {
                    // The file is kept but still unloaded, so the loadtsv below comes out active
                    // rather than "#"-prefixed.
                    engine.SendCommand(this.GetCoreUnloadCommand());
                }

                //Add it
                engine.SendCommand(this.GetCoreCommand());
            }
        }

        #endregion
    }
}
