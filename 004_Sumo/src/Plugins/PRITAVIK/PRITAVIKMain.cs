/*
 * Imports measured plant data from tab-separated files in a folder the user picks, applies it to
 * the open project, and can undo that import. Input files change model or unit parameters:
 * steady-state rows change them at once, and timed rows become an input data table that is sent to
 * the engine. Output files become measured values, shown as extra columns in tables and bar charts
 * and as extra lines in time charts. Each change is recorded in the fields so Clear can reverse it
 * and Save and Load can keep references to it. GUILoaded reads the INI manager stored by
 * SetDefaultINI, and Load, Save and the import all use the project stored by Init.
 */
namespace Sumo.Plugins.PRITAVIK
{
    using Sumo.GUI.Basic.TableViews.OutputDescriptors;
    using Sumo.GUI.Charts;
    using Sumo.GUI.Charts.Barcharts;
    using Sumo.GUI.Charts.Barcharts.Commands;
    using Sumo.GUI.Charts.Barcharts.CustomCharts;
    using Sumo.GUI.Charts.Tables;
    using Sumo.GUI.Charts.Timecharts;
    using Sumo.GUI.Charts.Timecharts.CustomCharts;
    using Sumo.Logic.Plants;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Initialization;
    using Sumo.Support.Logging;
    using Sumo.Support.Undomanager;
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.IO;
    using Sumo.GUI.Main;
    using Sumo.Logic.Projects.V1;
    using Sumo.Plugins.Interfaces;
    using Sumo.Logic.Projects;

    /// <summary>
    /// Implements the host's plugin interface. All state lives in instance fields, so one instance
    /// serves one project at a time, and Init resets the records.
    /// </summary>
    internal class PRITAVIKMain : ISumoPlugin
    {
        /// <summary>
        /// Static parameter changes from steady-state input rows, keyed by the full column header
        /// such as 'Unit1..Param'. Each entry keeps both the old and the new value so Clear can put
        /// the old one back.
        /// </summary>
        Dictionary<string, StaticInputModificationEntry> _inputentries = new Dictionary<string, StaticInputModificationEntry>();
        /// <summary>
        /// Measured static values from output files, keyed by the engine's core variable name and
        /// then by zero-based array index, where -1 stands for a scalar variable.
        /// </summary>
        Dictionary<string, Dictionary<int, StaticOutputEntry>> _outputentries = new Dictionary<string, Dictionary<int, StaticOutputEntry>>();
        /// <summary>
        /// Measured time series from output files, keyed the same way as the static output entries.
        /// Time charts look their lines up here by the reference's full name and the line's array
        /// index.
        /// </summary>
        Dictionary<string, Dictionary<int, DynamicOutputEntry>> _dynamicoutputentries = new Dictionary<string, Dictionary<int, DynamicOutputEntry>>();
        /// <summary>
        /// Table columns, bar chart columns and time chart lines created by the import, each paired
        /// with the tab that holds it. Clear uses these pairs to remove the additions and Save uses
        /// them to record them.
        /// </summary>
        List<KeyValuePair<TableTab, ColumnDescriptor>> _columnsaddedtotables = new List<KeyValuePair<TableTab, ColumnDescriptor>>();
        List<KeyValuePair<BarChartTab, HistoColumn>> _columnsaddedtobarcharts = new List<KeyValuePair<BarChartTab, HistoColumn>>();
        /// <summary>
        /// Input data tables built from timed input rows and added to the plant. Clear unloads each
        /// one from the engine and removes it from the plant's input data.
        /// </summary>
        List<InputDataTable> _dynamicentries = new List<InputDataTable>();
        List<KeyValuePair<TimeChartTab, TimeLine>> _linesaddedtocharts = new List<KeyValuePair<TimeChartTab, TimeLine>>();
        /// <summary>
        /// Tabs that received new columns. Using sets means each tab is refreshed once, however
        /// many columns it got.
        /// </summary>
        HashSet<TableTab> _modifiedtables = new HashSet<TableTab>();
        HashSet<BarChartTab> _modifiedbarcharts = new HashSet<BarChartTab>();
        /// <summary>
        /// Menu entries are created with English text here and registered for translation in
        /// GUILoaded. The Clear entry stays disabled until there is an import to undo.
        /// </summary>
        ToolStripMenuItem mi_main = new ToolStripMenuItem("Database");
        ToolStripMenuItem mi_about = new ToolStripMenuItem("About");
        ToolStripMenuItem mi_import = new ToolStripMenuItem("Import");
        ToolStripMenuItem mi_clear = new ToolStripMenuItem("Clear imported values");

        Sumo.Logic.Projects.V1.BasicProject _project;
        /// <summary>
        /// Initial folder of the import dialog, read from the INI manager in GUILoaded.
        /// </summary>
        string _rootdir;

        /// <summary>
        /// Used as the prefix of the INI key, which makes that key 'Database_Root', and as the last
        /// folder of the default root path.
        /// </summary>
        const string _name = "Database";

        INIManager _inimanager;

        /// <summary>
        /// Stores the INI manager for GUILoaded and registers the root directory setting with a
        /// default path under the user's local application data folder.
        /// </summary>
        public void SetDefaultINI(INIManager inimanager)
        {
            _inimanager = inimanager;
            inimanager.AddCommentedValue(_name + "_Root", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21", _name), "The root directory of database tsvs");
        }

        MainForm _mainform;

        /// <summary>
        /// Registers the menu texts for translation and adds the Database menu under the main
        /// form's mi_advanced menu. It also reads the root folder and wires the click handlers. It
        /// reads _inimanager, so SetDefaultINI must have run first.
        /// </summary>
        public void GUILoaded(MainForm mainform)
        {
            Sumo.Support.Conversion.LanguageSupport.Instance().AddControl(mi_main, Sumo.Support.Conversion.LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_MAIN");
            Sumo.Support.Conversion.LanguageSupport.Instance().AddControl(mi_import, Sumo.Support.Conversion.LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_IMPORT");
            Sumo.Support.Conversion.LanguageSupport.Instance().AddControl(mi_clear, Sumo.Support.Conversion.LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_CLEAR");
            Sumo.Support.Conversion.LanguageSupport.Instance().AddControl(mi_about, Sumo.Support.Conversion.LanguageSupport.MenuItemText, "@TR_PLUGIN_DATABASE_ABOUT");

            mi_main.DropDownItems.Add(mi_import);
            mi_main.DropDownItems.Add(mi_clear);
            mi_main.DropDownItems.Add(mi_about);
            mainform.mi_advanced.DropDownItems.Add(mi_main);

            _rootdir = _inimanager[_name + "_Root"];
            mi_import.Click += new EventHandler(mi_import_Click);
            mi_clear.Click += new EventHandler(mi_clear_Click);
            mi_about.Click += new EventHandler(mi_about_Click);
            mi_clear.Enabled = false;
            _mainform = mainform;
        }

        #region ISimulatorPlugin Members

        /// <summary>
        /// Stores the project that every other member works on and empties the records from any
        /// earlier project. Only the plugin's lists are reset here; nothing in the plant, the
        /// charts or the engine is undone.
        /// </summary>
        public void Init(BasicProject project)
        {
            _project = project;
            Clear();
        }

        /// <summary>
        /// Writes Plugin_Database.xml into the project directory. It writes one element per static
        /// input change (each entry writes itself) and one per input data table, by name. It also
        /// writes one per added time chart line, bar chart column and table column, each by chart
        /// identifier and display name. Measured output values are not written, so a reloaded
        /// project keeps only what Load can find again by name.
        /// </summary>
        public void Save(string directory)
        {
            FileBuilder writer = new FileBuilder(Path.Combine(directory, "Plugin_Database.xml"));
            writer.Append("<DatabaseMain>\n");
            foreach (StaticInputModificationEntry entry in _inputentries.Values)
            {
                entry.ObjectXML(writer, "  ");
            }
            foreach (InputDataTable tab in _dynamicentries)
            {
                // Each child element is indented by two spaces and closed as an empty element; all
                // of its data is in attributes.
                writer.Append("  ");
                ProjectXmlHelper.StartXmlTag(writer, "InputDataTable");
                ProjectXmlHelper.AddXmlParam(writer, "name", tab.Name);
                writer.Append("/>\n");
            }
            foreach (KeyValuePair<TimeChartTab, TimeLine> line in _linesaddedtocharts)
            {
                writer.Append("  ");
                ProjectXmlHelper.StartXmlTag(writer, "LineAddedToChart");
                // Tables and bar charts use the same 'Chart' and 'Line' attribute names, and Load
                // reads those two names for all three kinds.
                ProjectXmlHelper.AddXmlParam(writer, "Chart", line.Key.Identifier.ToString());
                ProjectXmlHelper.AddXmlParam(writer, "Line", line.Value.FormattedName);
                writer.Append("/>\n");
            }
            foreach (KeyValuePair<BarChartTab, HistoColumn> column in _columnsaddedtobarcharts)
            {
                writer.Append("  ");
                ProjectXmlHelper.StartXmlTag(writer, "ColumnAddedToBarchart");
                ProjectXmlHelper.AddXmlParam(writer, "Chart", column.Key.Identifier.ToString());
                ProjectXmlHelper.AddXmlParam(writer, "Line", column.Value.Name);
                writer.Append("/>\n");
            }
            foreach (KeyValuePair<TableTab, ColumnDescriptor> column in _columnsaddedtotables)
            {
                writer.Append("  ");
                ProjectXmlHelper.StartXmlTag(writer, "ColumnAddedToTable");
                ProjectXmlHelper.AddXmlParam(writer, "Chart", column.Key.Identifier.ToString());
                ProjectXmlHelper.AddXmlParam(writer, "Line", column.Value.Title);
                writer.Append("/>\n");
            }
            writer.Append("</DatabaseMain>");
            writer.Close();
        }

        /// <summary>
        /// Empties every record list and disables Clear without touching the plant, the charts or
        /// the engine. Init and Load call it, and Load's catch block uses it to discard a partly
        /// read file.
        /// </summary>
        void Clear()
        {
            _inputentries.Clear();
            _columnsaddedtotables.Clear();
            _columnsaddedtobarcharts.Clear();
            _dynamicentries.Clear();
            _dynamicoutputentries.Clear();
            _linesaddedtocharts.Clear();
            _modifiedbarcharts.Clear();
            _modifiedtables.Clear();
            _outputentries.Clear();
            mi_clear.Enabled = false;
        }

        /// <summary>
        /// Finds an output tab by its numeric identifier among the chart tab pages and returns the
        /// first match, or null if none matches. Load passes -1 when the Chart attribute is
        /// missing, which finds a tab only if some tab has that identifier.
        /// </summary>
        OutputTab GetChartTabById(int id)
        {
            foreach (OutputTab tab in _project.Environment.OutputSetup.GetChartTabs().TabPages)
            {
                if (tab.Identifier == id) return tab;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the records from Plugin_Database.xml after emptying them. Tables, charts,
        /// columns and lines are looked up by identifier and name in the current project; anything
        /// not found is reported to the project's error manager and skipped. Any exception,
        /// including a duplicate input key, is logged, and Clear then drops everything read so far.
        /// </summary>
        public void Load(string directory)
        {
            string fileName = Path.Combine(directory, "Plugin_Database.xml");
            this.Clear();
            // Without a saved file there is nothing to restore, and since Clear has already run,
            // the plugin stays empty.
            if (!SumoFileHandler.Exists(fileName)) return;
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                StreamReader s = new StreamReader(fileName);
                doc.LoadXml(s.ReadToEnd());
                s.Close();
                // ChildNodes[0] is taken as the DatabaseMain root. That is the first node Save
                // writes, because Save emits no XML declaration. Element names not handled below
                // are ignored.
                foreach (System.Xml.XmlNode node2 in doc.ChildNodes[0].ChildNodes)
                {
                    switch (node2.Name)
                    {
                        case "StaticInputModificationEntry":
                            StaticInputModificationEntry inputentry = new StaticInputModificationEntry();
                            inputentry.FromXml(node2, _project.Plant, this);
                            // The key read from the XML must be unique; a duplicate makes Add
                            // throw, and the whole load is then discarded by the catch block.
                            _inputentries.Add(inputentry.Key, inputentry);
                            break;
                        case "InputDataTable":
                            // The table is matched by exact name against the plant's input data,
                            // and the first match wins.
                            string tablename = ProjectXmlHelper.ReadParamString(node2, "name", "");
                            InputDataTable table = null;
                            foreach (InputDataTable tab in _project.Plant.Plantwide.InputData)
                            {
                                if (tab.Name == tablename)
                                {
                                    table = tab;
                                    break;
                                }
                            }
                            // A saved table that no longer exists is reported and skipped, not
                            // recreated.
                            if (table != null) _dynamicentries.Add(table);
                            else _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_FAILIDDYNAMICINPUT", tablename),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_FAILIDDYNAMICINPUT_SUGGESTION"), 0);
                            break;
                        case "ColumnAddedToTable":
                            string columnname = ProjectXmlHelper.ReadParamString(node2, "Line", "");
                            int chartid = ProjectXmlHelper.ReadParamInt(node2, "Chart", -1);
                            // The 'as' cast gives null both when no tab has the id and when the
                            // tab is of another kind, and both cases report the same error.
                            TableTab tt = GetChartTabById(chartid) as TableTab;
                            if (tt == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLENOTFOUND", chartid.ToString()),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLENOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            ColumnDescriptor cd = null;
                            // Columns are matched by title in list order, so when two columns
                            // share a title, the first one is taken.
                            foreach (ColumnDescriptor c in tt.Chart.Columns)
                            {
                                if (c.Title == columnname)
                                {
                                    cd = c;
                                    break;
                                }
                            }
                            if (cd == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLECOLUMNNOTFOUND", columnname),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TABLECOLUMNNOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            _columnsaddedtotables.Add(new KeyValuePair<TableTab, ColumnDescriptor>(tt, cd));
                            // Only tables and bar charts are marked as modified; there is no such
                            // set for time chart lines.
                            _modifiedtables.Add(tt);
                            break;
                        case "ColumnAddedToBarchart":
                            columnname = ProjectXmlHelper.ReadParamString(node2, "Line", "");
                            chartid = ProjectXmlHelper.ReadParamInt(node2, "Chart", -1);
                            BarChartTab bct = GetChartTabById(chartid) as BarChartTab;
                            if (bct == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTNOTFOUND", chartid.ToString()),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTNOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            HistoColumn bccd = null;
                            // Bar chart columns are matched by Name, which is the text Save wrote
                            // for them.
                            foreach (HistoColumn c in bct.Chart.Chart.Columns)
                            {
                                if (c.Name == columnname)
                                {
                                    bccd = c;
                                    break;
                                }
                            }
                            if (bccd == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTCOLUMNNOTFOUND", columnname),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_BARCHARTCOLUMNNOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            _columnsaddedtobarcharts.Add(new KeyValuePair<BarChartTab, HistoColumn>(bct, bccd));
                            _modifiedbarcharts.Add(bct);
                            break;
                        case "LineAddedToChart":
                            columnname = ProjectXmlHelper.ReadParamString(node2, "Line", "");
                            chartid = ProjectXmlHelper.ReadParamInt(node2, "Chart", -1);
                            TimeChartTab tct = GetChartTabById(chartid) as TimeChartTab;
                            if (tct == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTNOTFOUND", chartid.ToString()),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTNOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            TimeLine tl = null;
                            // Lines are matched by FormattedName, the same text Save writes for
                            // time chart lines.
                            foreach (TimeLine t in tct.Chart.Chart.TimeLines)
                            {
                                if (t.FormattedName == columnname)
                                {
                                    tl = t;
                                    break;
                                }
                            }
                            if (tl == null)
                            {
                                _project.ErrorManager.AddError(Sumo.Logic.Projects.BasicErrorTypes.Error,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTLINENOTFOUND", columnname),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_TIMECHARTLINENOTFOUND_SUGGESTION"), 0);
                                break;
                            }
                            _linesaddedtocharts.Add(new KeyValuePair<TimeChartTab, TimeLine>(tct, tl));
                            break;
                    }
                }

                // Clear is enabled when any input change or input data table was restored. Load
                // never fills _outputentries, so that part of the test adds nothing here.
                if (_inputentries.Count > 0 || _dynamicentries.Count > 0 || _outputentries.Count > 0)
                {
                    mi_clear.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                this.Clear();
            }
        }

        /// <summary>
        /// Resolves a header prefix to a process unit by comparing it with each unit's name and
        /// label. The first unit in dictionary order that matches wins, and null means no unit
        /// matched.
        /// </summary>
        ProcUnit GetProcUnit(string name)
        {
            foreach (ProcUnit unit in _project.Plant.Units.Values)
            {
                if (name == unit.Name || name == unit.Label) return unit;
            }
            return null;
        }

        /// <summary>
        /// Resolves parametername and stores the result in entry.Parameter, leaving it null when
        /// nothing matches. When both a model and a unit are set, the model's parameter is cloned
        /// into the unit's custom parameters and the entry works on that clone. With only a model,
        /// the model's own parameter is used; with only a unit, the unit's parameter is used.
        /// </summary>
        public void SetParameterForEntry(StaticInputModificationEntry entry, string parametername)
        {
            entry.Parameter = null;
            if (entry.Model != null)
            {
                if (entry.Model.Parameters.ParameterBySymbol.ContainsKey(parametername))
                {
                    Sumo.Support.DataManipulation.Parameter p = entry.Model.Parameters.ParameterBySymbol[parametername];
                    if (entry.ProcessUnit != null)
                    {
                        entry.Parameter = entry.ProcessUnit.CustomParameters[p] = p.Clone();
                    }
                    else
                    {
                        entry.Parameter = p;
                    }
                    return;
                }
            }
            else
            {
                // ProcessUnit must not be null on this path; ReadInputFile checks that a unit or a
                // model is set before calling.
                ProcUnit unit = entry.ProcessUnit;
                if (unit.Parameters.ParameterBySymbol.ContainsKey(parametername))
                {
                    entry.Parameter = unit.Parameters.ParameterBySymbol[parametername];
                    return;
                }
                else
                {
                    entry.Parameter = null;
                }
            }
        }

        /// <summary>
        /// Reads one input TSV. Line one is the header, with 'Time' first and then
        /// 'unit..parameter' columns; line two gives each column's unit; later lines are data rows.
        /// Rows whose time cell parses to NaN are steady-state rows, and each of their cells
        /// becomes a static change applied to the parameter and sent to the engine at once. Rows
        /// with a numeric time feed an input data table named after the file, which is added to the
        /// plant and engine only after the whole file is read.
        /// </summary>
        void ReadInputFile(string file)
        {
            StreamReader sr = new StreamReader(file);
            Dictionary<string, StaticInputModificationEntry> loadedentries = new Dictionary<string, StaticInputModificationEntry>();
            // The file name without its extension becomes the table name; for example,
            // input_flows.tsv gives a table named input_flows.
            DynamicTableEntry dynamictableentry = new DynamicTableEntry(Path.GetFileNameWithoutExtension(file), _project);
            Dictionary<string, DynamicInputEntry> loadeddynamicentries = new Dictionary<string, DynamicInputEntry>();
            string line = sr.ReadLine();
            string[] cols = line.Split('\t');
            line = sr.ReadLine();
            string[] units = line.Split('\t');
            string globalmodelname = _project.Plant.GlobalModel.Name;
            int lineno = 2;
            double time = 0;
            // A wrong first header stops the file before any parameter is touched.
            if (cols[0] != "Time")
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME", file, cols[0]),
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME_SUGGESTION"), BasicErrorTypes.Error));
                return;
            }
            
            // Column 0 holds the time, so parameter columns start at 1. Any bad header cell ends
            // the whole file before any data row is applied.
            for (int i = 1; i < cols.Length; i++)
            {
                int sepindex = cols[i].IndexOf("..");
                if (sepindex < 0)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER", file, cols[i]),
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                // Splits at the first '..'. For example, 'Unit1..Param' gives unit part 'Unit1'
                // and parameter part 'Param', while 'Unit1..G..Param' gives 'Unit1' and
                // 'G..Param'.
                string shortname = cols[i].Substring(0, sepindex);
                string longname = cols[i].Substring(sepindex + 2);
                StaticInputModificationEntry entry = new StaticInputModificationEntry();
                entry.ArrayIndex = -1;

                // For an array element, the parameter part is cut where the match starts and gets
                // '[]' appended. The captured number is taken as 1-based, so a captured 3 sets
                // ArrayIndex to 2. Without a match, ArrayIndex stays -1, meaning a scalar.
                Match match = Constants.ParameterTables.ArrayElementRegex.Match(longname);
                if (match != null && match.Success)
                {

                    longname = longname.Substring(0, match.Index) + "[]";
                    entry.ArrayIndex = Convert.ToInt32(match.Groups[1].Value) - 1;
                }

                ProcUnit unit = GetProcUnit(shortname);
                // When the prefix names no unit, the whole header is tested as a global model
                // reference: if G is the global model's name, 'G..Param' selects the model and the
                // parameter 'Param'. When a unit is found and the rest reads 'G..Param', the model
                // is selected too, and SetParameterForEntry then clones the model's parameter for
                // that unit.
                if (unit == null) longname = cols[i];
                if (longname.StartsWith(globalmodelname + ".."))
                {
                    entry.Model = _project.Plant.GlobalModel;
                    longname = longname.Substring(globalmodelname.Length + 2);
                }
                entry.ProcessUnit = unit;
                if (entry.ProcessUnit == null && entry.Model == null)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGUNITORMODEL", file, cols[0], shortname),
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGUNITORMODEL_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                // Leaves entry.Parameter null when the symbol is unknown, and that ends the file
                // below.
                this.SetParameterForEntry(entry, longname);
                if (entry.Parameter == null)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGPARAMETER", file, cols[0], longname),
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_MISSINGPARAMETER_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }

                // Every valid column also gets a dynamic entry tied to the table. Which of the two
                // entries a cell feeds depends on that row's time cell.
                DynamicInputEntry dynamicinputentry = new DynamicInputEntry();
                dynamicinputentry.Owner = dynamictableentry;
                dynamicinputentry.Parameter = entry.Parameter;
                dynamicinputentry.FullName = cols[i];
                loadeddynamicentries[cols[i]] = dynamicinputentry;
                dynamictableentry.Columns.Add(dynamicinputentry);
                loadedentries[cols[i]] = entry;
            }
            while ((line = sr.ReadLine()) != null)
            {
                lineno++;
                // Blank lines are skipped but still counted in lineno, so later error messages
                // report the right line.
                if (string.IsNullOrWhiteSpace(line)) continue;
                string[] values = line.Split('\t');
                // Each row must have as many cells as both header lines; for example, 4 headers, 4
                // units and a 3-cell row stop the file. Static changes from earlier rows stay
                // applied and recorded, while the timed table is dropped because the return skips
                // its creation.
                if (cols.Length != units.Length || units.Length != values.Length)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH",
                        file, cols.Length.ToString(), units.Length.ToString(), values.Length.ToString(), lineno.ToString(), line),
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                time = SumoConverter.ToDouble(values[0]);
                // Only numeric times are kept, and each column's timed values line up with Times
                // by position.
                if (!double.IsNaN(time)) dynamictableentry.Times.Add(time);
                for (int i = 1; i < cols.Length; i++)
                {
                    if (double.IsNaN(time))
                    {
                        // A header already changed by an earlier steady-state row, or by an
                        // earlier file in the same import, stops the file. This means each header
                        // is changed at most once per import.
                        if (_inputentries.ContainsKey(cols[i]))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDDATA_STEADYSTATE", file, cols[i]),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDDATA_STEADYSTATE_SUGGESTION"), BasicErrorTypes.Error));
                            return;
                        }
                        StaticInputModificationEntry entry = loadedentries[cols[i]];
                        entry.Key = cols[i];
                        // The old value is read before the write so Clear can restore it. Scalars
                        // use Value, and array elements use ArrayValues at ArrayIndex.
                        if (entry.ArrayIndex < 0) entry.OldValue = entry.Parameter.Value;
                        else entry.OldValue = entry.Parameter.ArrayValues[entry.ArrayIndex];
                        double value = SumoConverter.ToDouble(values[i]);
                        // A non-numeric cell is stored as text, unchanged. A number is converted
                        // from the unit on line two into the parameter's own unit and then stored
                        // as text. A unit with no available conversion skips only this cell and
                        // leaves the parameter unchanged.
                        if (double.IsNaN(value))
                        {
                            entry.NewValue = values[i];
                        }
                        else if (UnitConverter.MasterInstance.GetAvailableConversions(entry.Parameter.Unit).Contains(units[i]))
                        {
                            entry.NewValue = SumoConverter.ToString(UnitConverter.MasterInstance.ToNative(value, units[i], entry.Parameter.Unit));
                        }
                        else
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION", file, cols[i], units[i], entry.Parameter.Unit),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        // Add cannot hit a duplicate here, because the ContainsKey check above ran
                        // for this same key.
                        _inputentries.Add(entry.Key, entry);
                        if (entry.ArrayIndex < 0)
                        {
                            // Both branches send the parameter's core command to the engine
                            // straight away, so a steady-state change reaches the engine before
                            // the file's remaining rows are read.
                            entry.Parameter.Value = entry.NewValue;
                            entry.Parameter.CreateArrayValues(true);
                            _project.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                        }
                        else
                        {
                            entry.Parameter.ArrayValues[entry.ArrayIndex] = entry.NewValue;
                            entry.Parameter.CreateArrayValues(false);

                            _project.Engine.Core.CSumo_Command_Send(entry.Parameter.GetCoreCommand(false));
                        }
                        //refresh dimensioning parameters
                        foreach (string sym in entry.Parameter.Dimensionating)
                        {
                            entry.Parameter.Collection.ParameterBySymbol[sym].CreateArrayValues(false);
                        }
                    }
                    else
                    {
                        // Timed rows add one value per column, NaN cells included, so every column
                        // keeps exactly one value per numeric time. A unit with no conversion
                        // throws, and the caller then drops the rest of the file.
                        DynamicInputEntry entry = loadeddynamicentries[cols[i]];
                        double value = SumoConverter.ToDouble(values[i]);
                        if (double.IsNaN(value))
                        {
                            entry.Values.Add(value);
                        }
                        else if (UnitConverter.MasterInstance.GetAvailableConversions(entry.Parameter.Unit).Contains(units[i]))
                        {
                            entry.Values.Add(UnitConverter.MasterInstance.ToNative(value, units[i], entry.Parameter.Unit));
                        }
                        else
                        {
                            throw new FormatException(string.Format("Unit conversion error in '{0}': '{1}' - cannot convert {2} to {3}",
                                file, cols[i], units[i], entry.Parameter.Unit));
                        }
                    }
                }
            }
            sr.Close();
            // A file with only steady-state rows creates no table. Otherwise the table is built
            // from the collected times and columns, added to the plant's input data, sent to the
            // engine and recorded for Clear and Save.
            if (dynamictableentry.Times.Count > 0)
            {
                dynamictableentry.InitializeDataTable();
                _project.Plant.Plantwide.InputData.Add(dynamictableentry.DataTable);
                dynamictableentry.DataTable.UpdateEngine(_project, _project.Engine, true);
                _dynamicentries.Add(dynamictableentry.DataTable);
            }
        }

        /// <summary>
        /// Reads one output TSV, laid out like an input file, into measured values. Steady-state
        /// rows (time parses to NaN) fill _outputentries with one value per core variable and array
        /// index. Timed rows fill _dynamicoutputentries with time and value pairs. A bad header
        /// cell or an unknown variable skips only its own column, whereas in input files such a
        /// header ends the file.
        /// </summary>
        void ReadOutputFile(string file)
        {
            StreamReader sr = new StreamReader(file);
            string line = sr.ReadLine();
            string[] cols = line.Split('\t');
            line = sr.ReadLine();
            string[] units = line.Split('\t');
            // Both arrays are indexed by column position, and a null slot marks a skipped column.
            // Static entries are prepared from the header, while dynamic entries are created on
            // the first timed row.
            DynamicOutputEntry[] loadeddynamicentries = new DynamicOutputEntry[cols.Length];
            StaticOutputEntry[] loadedstaticentries = new StaticOutputEntry[cols.Length];
            if (cols[0] != "Time")
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME", file, cols[0]),
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_TIME_SUGGESTION"), BasicErrorTypes.Error));
                return;
            }
            int lineno = 2;
            for (int i = 1; i < cols.Length; i++)
            {
                int sepindex = cols[i].IndexOf("..");
                // This only reports the problem: the slot stays null and the column is ignored in
                // every row.
                if (sepindex < 0) TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER", file, cols[i]),
                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_SUGGESTION"), BasicErrorTypes.Error));
                else
                {
                    StaticOutputEntry entry = new StaticOutputEntry();
                    entry.ArrayIndex = -1;
                    string shortname = cols[i].Substring(0, sepindex);
                    string longname = cols[i].Substring(sepindex + 2);


                    Match match = Constants.ParameterTables.ArrayElementRegex.Match(longname);
                    if (match != null && match.Success)
                    {
                        // Unlike input files, no '[]' is appended; the bare name together with
                        // ArrayIndex identifies the element.
                        longname = longname.Substring(0, match.Index);
                        entry.ArrayIndex = Convert.ToInt32(match.Groups[1].Value) - 1;
                    }

                    // UpgradeTable and UpgradeBarchart look values up by namespace plus symbol, so
                    // they find only entries whose core name built here has that same form.
                    string corename = HumanToAsciiConversion.SumoName(GetProcUnit(shortname), longname, false);
                    if (!_outputentries.ContainsKey(corename)) _outputentries[corename] = new Dictionary<int, StaticOutputEntry>();
                    // Only variables known to the loaded engine are accepted; any other column is
                    // reported and skipped.
                    if (!_project.Engine.Core.Variables.ContainsKey(corename))
                    {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                            LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_VARIABLE",
                            file, cols[i], corename),
                            LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_VARIABLE_SUGGESTION"), BasicErrorTypes.Error));
                        continue;
                    }
                    entry.CoreName = corename;
                    loadedstaticentries[i] = entry;
                }
            }
            while ((line = sr.ReadLine()) != null)
            {
                lineno++;
                string[] values = line.Split('\t');
                // Same cell-count rule as for input files: a mismatch stops the file, and values
                // taken from earlier rows are kept.
                if (cols.Length != units.Length || units.Length != values.Length)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH",
                        file, cols.Length.ToString(), units.Length.ToString(), values.Length.ToString(), lineno.ToString(), line),
                        LanguageSupport.Instance().Translate("@ERROR_DATABASE_CELLCOUNTMISSMATCH_SUGGESTION"), BasicErrorTypes.Error));
                    return;
                }
                // All columns of a row share this time, and NaN sends the whole row to the static
                // branch.
                double time = SumoConverter.ToDouble(values[0]);
                for (int i = 1; i < cols.Length; i++)
                {
                    if (double.IsNaN(time))
                    {
                        if (_outputentries.ContainsKey(cols[i]))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED",
                                file, cols[i]),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        StaticOutputEntry entry = loadedstaticentries[i];
                        if (entry == null) continue;
                        // If an earlier row or file already supplied a value for this variable and
                        // index, the earlier value is kept and the new cell is reported as already
                        // loaded.
                        if (_outputentries[entry.CoreName].ContainsKey(entry.ArrayIndex))
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED",
                                file, cols[i]),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        Sumo.Engine.Variable v = _project.Engine.Core.Variables[entry.CoreName];
                        double value = SumoConverter.ToDouble(values[i]);
                        // Non-numeric text is kept as it is. Numbers are converted to the
                        // variable's native unit and stored as text, which UpgradeTable and
                        // UpgradeBarchart later parse back into numbers.
                        if (double.IsNaN(value))
                        {
                            entry.Value = values[i];
                        }
                        else if (UnitConverter.MasterInstance.GetAvailableConversions(v.Unit).Contains(units[i]))
                        {
                            entry.Value = SumoConverter.ToString(UnitConverter.MasterInstance.ToNative(value, units[i], v.Unit));
                        }
                        else
                        {
                            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION",
                                file, cols[i], units[i], v.Unit),
                                LanguageSupport.Instance().Translate("@ERROR_DATABASE_UNITCONVERSION_SUGGESTION"), BasicErrorTypes.Error));
                            continue;
                        }
                        // The entry is stored only after its value was set, so a failed conversion
                        // leaves no entry for this variable and index.
                        _outputentries[entry.CoreName][entry.ArrayIndex] = entry;
                    }
                    else
                    {
                        // The dynamic entry is created on the column's first timed row, copying
                        // the core name and index from the static entry. It is registered once for
                        // each variable and index pair.
                        DynamicOutputEntry entry = loadeddynamicentries[i];
                        if (entry == null)
                        {
                            if (loadedstaticentries[i] == null) continue;
                            entry = loadeddynamicentries[i] = new DynamicOutputEntry();
                            loadeddynamicentries[i].ArrayIndex = loadedstaticentries[i].ArrayIndex;
                            loadeddynamicentries[i].CoreName = loadedstaticentries[i].CoreName;
                            if (!_dynamicoutputentries.ContainsKey(entry.CoreName))
                            {
                                _dynamicoutputentries[entry.CoreName] = new Dictionary<int, DynamicOutputEntry>();
                            }
                            // If an earlier file already registered this variable and index, this
                            // column's timed cell is reported and skipped for this row.
                            if (_dynamicoutputentries[entry.CoreName].ContainsKey(loadedstaticentries[i].ArrayIndex))
                            {

                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other,
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED",file, cols[i]),
                                    LanguageSupport.Instance().Translate("@ERROR_DATABASE_INVALIDHEADER_LOADED_SUGGESTION"), BasicErrorTypes.Error));
                                continue;
                            }
                            _dynamicoutputentries[loadeddynamicentries[i].CoreName][loadeddynamicentries[i].ArrayIndex] = loadeddynamicentries[i];


                        }
                        Sumo.Engine.Variable v = _project.Engine.Core.Variables[entry.CoreName];
                        double value = SumoConverter.ToDouble(values[i]);
                        if (double.IsNaN(value))
                        {
                            // Timed output cells must be numbers. A non-number throws, and
                            // mi_import_Click logs it and moves on to the next file, keeping
                            // whatever values were read so far.
                            throw new FormatException(string.Format("File: {0} Unable to add non-number dynamics data for ({1};{2})", file, time, values[i]));
                        }
                        else if (UnitConverter.MasterInstance.GetAvailableConversions(v.Unit).Contains(units[i]))
                        {
                            // Points are added in file order, with the time as key and the
                            // converted value as value.
                            entry.TimedValues.Add(new KeyValuePair<double, double>(time, UnitConverter.MasterInstance.ToNative(value, units[i], v.Unit)));
                        }
                        else
                        {
                            throw new FormatException(string.Format("Unit conversion error in '{0}': '{1}' - cannot convert {2} to {3}",
                                file, cols[i], units[i], v.Unit));
                        }
                    }
                }
            }
            sr.Close();
        }

        /// <summary>
        /// Adds a 'Measured ...' column for each table column that has a reference. It fills the
        /// column for every row whose namespace-plus-symbol id has a static measured value at the
        /// column's array index. The column list is copied first because AddColumn adds to it while
        /// the loop runs. A new column is created only on the first matching row, so columns
        /// without data add nothing.
        /// </summary>
        private void UpgradeTable(TableTab table)
        {
            foreach (ColumnDescriptor cd in new List<ColumnDescriptor>(table.Chart.Columns))
            {
                if (cd.Reference == null) continue;
                ColumnDescriptor added = null;
                string prefix = cd.Reference.NameSpace;
                foreach (OutputRow row in table.Chart.Rows)
                {
                    if (row.Variable == null) continue;
                    string id = prefix + row.Variable.Symbol;
                    if (_outputentries.ContainsKey(id))
                    {
                        foreach (StaticOutputEntry entry in _outputentries[id].Values)
                        {
                            if (entry.ArrayIndex != cd.ArrayIndex) continue;
                            if (added == null)
                            {
                                added = table.Chart.AddColumn("Measured " + cd.Reference.ComputeColumnName(-1), null, cd.ArrayIndex);
                            }
                            // Each matching row gets a new REAL cell holding the measured value,
                            // parsed back from its stored text.
                            row.Cells[added] = new OutputCell();
                            row.Cells[added].Type = Sumo.Engine.CType_e.REAL;
                            row.Cells[added].Value = SumoConverter.ToDouble(entry.Value);
                        }
                    }
                }
                if (added != null)
                {
                    _columnsaddedtotables.Add(new KeyValuePair<TableTab, ColumnDescriptor>(table, added));
                    _modifiedtables.Add(table);
                }
            }
        }

        /// <summary>
        /// Works like UpgradeTable, but for bar charts. Rows with a reference supply the symbol,
        /// and columns with a reference supply the namespace and array index. The measured value is
        /// written directly into the row's cell for the new column.
        /// </summary>
        private void UpgradeBarchart(BarChartTab barchart)
        {
            foreach (HistoColumn cd in new List<HistoColumn>(barchart.Chart.Chart.Columns))
            {
                if (cd.Reference == null) continue;
                HistoColumn added = null;
                string prefix = cd.Reference.NameSpace;
                foreach (HistoRow row in barchart.Chart.Chart.Rows)
                {
                    if (row.Reference == null) continue;
                    string id = prefix + row.Reference.Symbol;
                    if (_outputentries.ContainsKey(id))
                    {
                        foreach (StaticOutputEntry entry in _outputentries[id].Values)
                        {
                            if (entry.ArrayIndex != cd.ArrayIndex) continue;
                            if (added == null)
                            {
                                added = barchart.Chart.AddColumn("Measured " + cd.Reference.ComputeColumnName(cd.ArrayIndex), null, cd.ArrayIndex);
                            }
                            row.Cells[added] = SumoConverter.ToDouble(entry.Value);
                        }
                    }
                }
                if (added != null)
                {
                    _columnsaddedtobarcharts.Add(new KeyValuePair<BarChartTab, HistoColumn>(barchart, added));
                    _modifiedbarcharts.Add(barchart);
                }
            }
        }
       
        /// <summary>
        /// Adds a 'Measured ...' line for each referenced line whose reference full name and array
        /// index have a timed measured series. The new line takes the same colour as the original
        /// and gets the series' points. The line list is copied because AddMeasuredParameter adds
        /// to it. The chart is unlocked during the work and then returned to its earlier lock
        /// state.
        /// </summary>
        private void UpgradeTimeChart(TimeChartTab timechart)
        {
            Sumo.GUI.Charts.Timecharts.TimeChart chart = timechart.Chart;
            List<TimeLine> lines = new List<TimeLine>();
            lines.AddRange(chart.Chart.TimeLines);
            bool oldlock = chart.Chart.Locked;
            chart.Chart.Locked = false;
            foreach (TimeLine line in lines)
            {
                if (line.Reference != null && _dynamicoutputentries.ContainsKey(line.Reference.FullName) && _dynamicoutputentries[line.Reference.FullName].ContainsKey(line.ArrayIndex))
                {
                    TimeLine added = chart.AddMeasuredParameter("Measured " + line.FormattedName);
                    added.Color = line.Color;
                    foreach (KeyValuePair<double, double> point in _dynamicoutputentries[line.Reference.FullName][line.ArrayIndex].TimedValues)
                    {
                        // Points are added one at a time, in the order the file's rows gave them.
                        chart.Chart.AddDataPoint(added, new PointD(point.Key, point.Value), false);
                    }
                    _linesaddedtocharts.Add(new KeyValuePair<TimeChartTab, TimeLine>(timechart, added));

                }
            }
            chart.Chart.Locked = oldlock;
        }

        /// <summary>
        /// Dispatches on the tab's kind; tabs of any other kind are left unchanged.
        /// </summary>
        private void UpgradeChart(OutputTab charttab)
        {
            if (charttab is TableTab) UpgradeTable(charttab as TableTab);
            else if (charttab is BarChartTab) UpgradeBarchart(charttab as BarChartTab);
            else if (charttab is TimeChartTab) UpgradeTimeChart(charttab as TimeChartTab);
        }

        /// <summary>
        /// Imports a scenario folder chosen by the user, and the engine must have a model loaded.
        /// Any earlier import is undone first, then every input*.tsv is read before any
        /// output*.tsv. Each file is read in its own try block: an exception is logged and shown,
        /// and reading goes on with the next file. Afterwards every chart tab is upgraded and
        /// modified tables refresh their columns.
        /// </summary>
        private void mi_import_Click(object sender, EventArgs e)
        {
            if (!_project.Engine.IsModelLoaded)
            {
                SumoMessageBox.Show("Sumo should be ready for simulation before you can import data");
                return;
            }
            bool oldmodified = _project.IsPlantModified;
            FolderBrowserDialog sfd = new FolderBrowserDialog();
            sfd.ShowNewFolderButton = false;
            sfd.Description = "Select Scenario folder";
            sfd.SelectedPath = _rootdir;

            if (sfd.ShowDialog() != DialogResult.OK) return;
            // Clearing runs only after the dialog is confirmed, so cancelling keeps the previous
            // import in place.
            if (_inputentries.Count > 0 || _dynamicentries.Count > 0 || _outputentries.Count > 0) mi_clear_Click(sender, e);
            DirectoryInfo di = new DirectoryInfo(sfd.SelectedPath);
            // A header changed by one input file makes any later input file that changes it again
            // stop at that row.
            foreach (FileInfo f in di.GetFiles("input*.tsv"))
            {
                try
                {
                    ReadInputFile(f.FullName);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                    SumoMessageBox.Show("Exception logged during PRITAVIK load of " + f.FullName);
                }
            }
            // Both input views are refreshed once, after all input files, so they show the changed
            // parameters.
            _project.Environment.InputConstants.ForceRefreshTable();
            _project.Environment.InputSetup.ForceRefreshTable();

            foreach (FileInfo f in di.GetFiles("output*.tsv"))
            {
                try
                {
                    ReadOutputFile(f.FullName);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                    SumoMessageBox.Show("Exception logged during PRITAVIK load of " + f.FullName);
                }
            }
            // Every chart tab is scanned, even when no output file was read; with no measured
            // data, nothing is added.
            foreach (OutputTab tab in _project.Environment.OutputSetup.GetChartTabs().TabPages)
            {
                UpgradeChart(tab);
            }

            foreach (TableTab ct in _modifiedtables)
            {
                ct.Chart.RefreshColumns();
            }
            // Undo history is cleared after the bulk changes. The plant's modified flag is put
            // back to its state before the import, while the project as a whole is marked as
            // changed.
            UndoManager.Instance.Clear();
            _project.IsPlantModified = oldmodified;
            _project.IsProjectModified = true;
            mi_clear.Enabled = true;
            _mainform.Refresh();
        }

        /// <summary>
        /// Undoes the import recorded in the fields. A changed parameter or array element gets its
        /// old value back only if it still equals the imported value, so a later edit by the user
        /// is kept. Added table columns, bar chart columns and time chart lines are removed. Input
        /// data tables are unloaded from the engine and taken off the plant, and every record list
        /// is emptied.
        /// </summary>
        private void mi_clear_Click(object sender, EventArgs e)
        {
            bool oldmodified = _project.IsPlantModified;
            foreach (StaticInputModificationEntry entry in _inputentries.Values)
            {
                if (entry.ArrayIndex < 0)
                {
                    if (entry.NewValue == entry.Parameter.Value)
                    {
                        entry.Parameter.Value = entry.OldValue;
                        entry.Parameter.CreateArrayValues(true);
                    }
                }
                else
                {
                    // The bounds check skips elements that no longer exist; for example, once the
                    // array has shrunk to 2 elements, an entry with ArrayIndex 3 is left alone.
                    if (entry.ArrayIndex < entry.Parameter.ArrayValues.Count && entry.NewValue == entry.Parameter.ArrayValues[entry.ArrayIndex])
                    {
                        entry.Parameter.ArrayValues[entry.ArrayIndex] = entry.OldValue;
                        entry.Parameter.CreateArrayValues(false);
                    }
                }

                //refresh dimensioning parameters
                foreach (string sym in entry.Parameter.Dimensionating)
                {
                    entry.Parameter.Collection.ParameterBySymbol[sym].CreateArrayValues(false);
                }

            }
            // Table columns are removed first, and each modified table then refreshes once.
            foreach (KeyValuePair<TableTab, ColumnDescriptor> added in _columnsaddedtotables)
            {
                added.Key.Chart.Columns.Remove(added.Value);
            }
            foreach (TableTab ct in _modifiedtables)
            {
                ct.Chart.RefreshColumns();
            }
            foreach (KeyValuePair<BarChartTab, HistoColumn> added in _columnsaddedtobarcharts)
            {
                // Every column that has the recorded column's name is collected and removed
                // through one command, so columns sharing that name are removed with it.
                List<HistoColumn> cols = new List<HistoColumn>();
                foreach (HistoColumn c in added.Key.Chart.Chart.Columns)
                {
                    if (c.Name == added.Value.Name) cols.Add(c);
                }

                new CommandRemoveBarChartColumn(_project, added.Key.Chart, cols).Execute();
            }
            foreach (InputDataTable inputdata in _dynamicentries)
            {
                // The engine is told to unload each table before the table leaves the plant's
                // input data.
                _project.Engine.SendCommand(inputdata.GetCoreUnloadCommand());
                _project.Plant.Plantwide.InputData.Remove(inputdata);
            }
            foreach (KeyValuePair<TimeChartTab, TimeLine> line in _linesaddedtocharts)
            {
                line.Key.Chart.Chart.TimeLines.Remove(line.Value);
                line.Key.Chart.Chart.Fast = false;
            }
            // The lists are emptied only after all removals, because the loops above read from
            // them.
            _linesaddedtocharts.Clear();
            _columnsaddedtotables.Clear();
            _columnsaddedtobarcharts.Clear();
            _modifiedtables.Clear();
            _modifiedbarcharts.Clear();
            _dynamicoutputentries.Clear();
            // The input views refresh after the parameters have been restored above.
            _project.Environment.InputConstants.ForceRefreshTable();
            _project.Environment.InputSetup.ForceRefreshTable();
            _inputentries.Clear();
            _outputentries.Clear();
            _dynamicentries.Clear();
            UndoManager.Instance.Clear();
            _project.IsPlantModified = oldmodified;
            _project.IsProjectModified = true;
            mi_clear.Enabled = false;
            _mainform.Refresh();
        }

        /// <summary>
        /// Shows a fixed acknowledgement text in a plain message box with an OK button; it changes
        /// no state.
        /// </summary>
        private void mi_about_Click(object sender, EventArgs e)
        {
            SumoMessageBox.Show("The Hach WIMS database import feature was developed with the support of Riverbend Utility District, Springfield (http://riverbend.example/)",
                "Sumo", MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        #endregion ISimulatorPlugin Members
    }
}
