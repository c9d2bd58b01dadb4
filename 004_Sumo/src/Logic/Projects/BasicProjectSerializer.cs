using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Logic.SystemCodes.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;

namespace Sumo.Logic.Projects
{
    /// <summary>
    /// Writes and reads the project data folder: the plant (sumoproject.plant), the project file
    /// (sumoproject.proj: settings, panels, model options, charts) and the notes, and packs the
    /// folder into the .sumo archive through the project's packager.
    /// </summary>
    internal class BasicProjectSerializer
    {
        public const string NotesFile = "notes.rtf";
        public const string UserScriptFile = "userscript.txt";

        BasicProject _project;
        BasicEnvironment _env;

        /// <summary>
        /// Raised when an archive written on another thread is finished (or failed).
        /// </summary>
        public Event<SaveEventArgs> SaveFinished = new Event<SaveEventArgs>(true);

        public BasicProjectSerializer(BasicProject project, BasicEnvironment env)
        {
            _project = project;
            _env = env;
        }

        #region Save

        /// <summary>
        /// Writes plant, notes and project file into the saving folder and archives it to the
        /// .sumo file (the autosave file when autosave is set).
        /// </summary>
        public bool Save(BasicProject project, SaveType savetype, bool sameThread, bool autosave)
        {
            // Kept so the archive-finished handler unregisters from the project being saved.
            _project = project;
            string dir = project.GetSavingPath();
            try
            {
                SumoFileHandler.CreateLocalDirectory(dir, true);
                project.Plant.SavePlantXML(project.GetPlantFilePath(), dir);
                SaveNotes(project, dir);
                using (FileBuilder fb = new FileBuilder(project.GetSumoProjectFilePath()))
                {
                    WriteProject(project, fb);
                    fb.Close();
                }
            }
            catch (Exception e)
            {
                SumoLogger.LogError(LogCategory.SAVE, "Unable to write project data to " + dir);
                SumoLogger.LogException(e);
                // Only saves on another thread report through SaveFinished; a same-thread caller
                // relies on the return value.
                if (!sameThread)
                    SaveFinished.Invoke(this, new SaveEventArgs(false));
                return false;
            }

            // An autosave writes to the autosave file, so the project's own .sumo file is left
            // untouched.
            string archive = autosave ? project.AutoSaveFilePath : project.SumoFilePath;
            if (!sameThread)
                project.CreateArchiveFinished.RegisterProject(project_CreateArchiveFinished);
            project.CreateArchive(dir, archive, savetype, sameThread);
            // Synchronous saves report the packager's result. Asynchronous saves return true,
            // which only means the archive was started.
            if (sameThread)
                return project.PackageStatus == PackageStatus.Succeeded;
            return true;
        }

        private void project_CreateArchiveFinished(object sender, SaveEventArgs e)
        {
            SaveFinished.Invoke(this, e);
            // A failed save that is retried keeps the handler for the next round.
            if (e.Succeed || !e.Retry)
                _project.CreateArchiveFinished.Unregister(project_CreateArchiveFinished);
        }

        private void SaveNotes(BasicProject project, string dir)
        {
            if (project.Environment == null)
                return;
            if (project.Environment.PlantSetup != null)
                OnGuiThread(project, () => File.WriteAllText(Path.Combine(dir, NotesFile), project.Environment.PlantSetup.GetNoteRtf()));
            if (project.Environment.ScriptForm != null)
                project.Environment.ScriptForm.SaveNote(project, UserScriptFile, false);
        }

        /// <summary>
        /// The project file: settings as attributes, then panels, model options and charts.
        /// </summary>
        private void WriteProject(BasicProject project, IStringBuilder sb)
        {
            // Splitter positions and MD5 values are written as attributes of the root element and
            // read back by Load.
            sb.Append("<sumoproject");
            sb.AddXmlParam("version", project.Version);
            sb.AddXmlParam("name", project.Name);
            sb.AddXmlParam("hsplit", SumoConverter.ToString(project.HorizontalSplitterPercentagle));
            sb.AddXmlParam("vsplit", SumoConverter.ToString(project.VerticalSplitterPercentagle));
            sb.AddXmlParam("systemcodemd5", project.SystemCodeMD5Check ?? "");
            sb.AddXmlParam("plantwidemd5", project.PlantwideMD5 ?? "");
            sb.Append(">\n");

            sb.StartXmlTag("settings");
            sb.AddXmlParam("showprocunitnames", SumoSettings.WorkingTableSettings.ShowProcUnitNames.ToString());
            sb.AddXmlParam("showpipenames", SumoSettings.WorkingTableSettings.ShowPipeNames.ToString());
            sb.Append("/>\n");

            BasicEnvironment env = project.Environment;
            // The leading spaces only indent the file.
            sb.Append("  ");
            sb.StartXmlTag("panels");
            sb.Append(">\n");
            if (env != null)
            {
                OnGuiThread(project, () =>
                {
                    // Order and element names must match what Load reads. The drawing board,
                    // plant-wide and simulate panels are looked up by element name.
                    if (env.PlantSetup != null) env.PlantSetup.ObjectXML(sb, "    ");
                    if (env.DrawingBoard != null) env.DrawingBoard.ObjectXML(sb, "    ");
                    if (env.PlantWide != null) env.PlantWide.ObjectXML(sb, "    ");
                    if (env.ModelSetup != null) env.ModelSetup.ObjectXML(sb, "    ");
                    if (env.InputSetup != null) env.InputSetup.ObjectXML(sb, "    ");
                    if (env.InputConstants != null) env.InputConstants.ObjectXML(sb, "    ");
                    if (env.OutputSetup != null) env.OutputSetup.ObjectXML(sb, "    ");
                    if (env.Simulate != null) env.Simulate.ObjectXML(sb, "    ");
                });
            }
            sb.CloseXmlTag("panels");

            sb.Append("  ");
            sb.StartXmlTag("modeloptions");
            sb.Append(">\n");
            if (env != null && env.SystemCode != null && env.SystemCode.ModelOptions != null)
            {
                foreach (ModelOptionTable table in env.SystemCode.ModelOptions.List)
                {
                    // Tables without a selection are not written, so on load they keep their
                    // current selection.
                    if (table.Selected == null)
                        continue;
                    ProjectXmlHelper.StartXmlTag("    ", sb, "option");
                    sb.AddXmlParam("table", table.Name);
                    sb.AddXmlParam("selected", table.Selected.Symbol);
                    sb.Append("/>\n");
                }
            }
            sb.CloseXmlTag("modeloptions");

            sb.Append("  ");
            sb.StartXmlTag("charts");
            sb.Append(">\n");
            if (project.Results != null)
            {
                OnGuiThread(project, () =>
                {
                    foreach (OutputTab output in project.Results.Outputs)
                        output.ObjectXML(sb, "    ");
                });
            }
            sb.CloseXmlTag("charts");
            sb.CloseXmlTag("sumoproject");
        }

        #endregion

        #region Load

        /// <summary>
        /// Reads the extracted data folder of the project: plant, project file, panels, notes,
        /// model options and charts.
        /// </summary>
        public bool Load(BasicProject project)
        {
            _project = project;
            try
            {
                string dir = project.ProjectDataPath;
                project.Ev_LoadingEvent("Loading plant", Constants.Loading.LoadingPlant);
                project.Plant.LoadPlantXML(project.GetPlantFilePath(), dir);
                project.Plant.LoadDelayedData();

                XmlDocument doc = new XmlDocument();
                // No external DTDs or entities are fetched while parsing.
                doc.XmlResolver = null;
                doc.Load(project.GetSumoProjectFilePath());
                XmlNode root = doc.DocumentElement;

                // Missing attributes keep the project's current values.
                project.HorizontalSplitterPercentagle = (float)root.ReadParamDouble("hsplit", project.HorizontalSplitterPercentagle);
                project.VerticalSplitterPercentagle = (float)root.ReadParamDouble("vsplit", project.VerticalSplitterPercentagle);
                project.SystemCodeMD5Check = root.ReadParamString("systemcodemd5", "");
                project.PlantwideMD5 = root.ReadParamString("plantwidemd5", "");
                XmlNode settings = root.SelectSingleNode("settings");
                if (settings != null)
                {
                    SumoSettings.WorkingTableSettings.ShowProcUnitNames = settings.ReadParamBool("showprocunitnames", SumoSettings.WorkingTableSettings.ShowProcUnitNames);
                    SumoSettings.WorkingTableSettings.ShowPipeNames = settings.ReadParamBool("showpipenames", SumoSettings.WorkingTableSettings.ShowPipeNames);
                }

                project.Ev_LoadingEvent("Loading layout", Constants.Loading.LoadingLayout);
                XmlNode panels = root.SelectSingleNode("panels");
                BasicEnvironment env = project.Environment;
                if (panels != null && env != null)
                    OnGuiThread(project, () => LoadPanels(env, panels));
                LoadNotes(project, dir);

                project.Ev_LoadingEvent("Loading model options", Constants.Loading.LoadingModelOptions);
                XmlNode options = root.SelectSingleNode("modeloptions");
                if (options != null && env != null && env.SystemCode != null && env.SystemCode.ModelOptions != null)
                    OnGuiThread(project, () => LoadModelOptions(project, env.SystemCode.ModelOptions, options));

                project.Ev_LoadingEvent("Loading charts", Constants.Loading.LoadingCharts);
                LoadCharts(doc, project);
                return true;
            }
            catch (Exception e)
            {
                SumoLogger.LogError(LogCategory.PROJECT, "Unable to load project from " + project.ProjectDataPath);
                SumoLogger.LogException(e);
                return false;
            }
        }

        private void LoadPanels(BasicEnvironment env, XmlNode panels)
        {
            // These panels read from the panels element itself. The three below each get their own
            // child element, selected by name.
            if (env.PlantSetup != null) env.PlantSetup.FromXML(panels);
            if (env.ModelSetup != null) env.ModelSetup.FromXML(panels);
            if (env.InputSetup != null) env.InputSetup.FromXML(panels);
            if (env.InputConstants != null) env.InputConstants.FromXML(panels);
            if (env.OutputSetup != null) env.OutputSetup.FromXML(panels);
            foreach (XmlNode node in panels.ChildNodes)
            {
                switch (node.Name)
                {
                    case "basicdrawingboard":
                        if (env.DrawingBoard != null) env.DrawingBoard.FromXML(node);
                        break;
                    case "PlantWide":
                        if (env.PlantWide != null) env.PlantWide.FromXML(node);
                        break;
                    case "Simulate":
                        if (env.Simulate != null) env.Simulate.FromXML(node);
                        break;
                }
            }
        }

        private void LoadNotes(BasicProject project, string dir)
        {
            BasicEnvironment env = project.Environment;
            if (env == null)
                return;
            string notes = Path.Combine(dir, NotesFile);
            if (env.PlantSetup != null && File.Exists(notes))
            {
                string rtf = File.ReadAllText(notes);
                OnGuiThread(project, () => env.PlantSetup.SetNoteRtf(rtf));
            }
            if (env.ScriptForm != null)
                env.ScriptForm.LoadNote(project, UserScriptFile, false);
        }

        /// <summary>
        /// Applies each stored selection the way a user choice does, outside the undo history.
        /// </summary>
        private void LoadModelOptions(BasicProject project, ModelOptionTableCollection collection, XmlNode options)
        {
            foreach (XmlNode node in options.SelectNodes("option"))
            {
                ModelOptionTable table;
                if (!collection.Tables.TryGetValue(node.ReadParamString("table", ""), out table))
                    continue;
                ModelOptionParameter row;
                // Unknown table or symbol names are skipped. A row that is already selected runs
                // no command.
                if (!table.Table.TryGetValue(node.ReadParamString("selected", ""), out row) || row == table.Selected)
                    continue;
                new ChangeModelOptionCommand(project, table, row).Execute();
            }
        }

        /// <summary>
        /// Creates the charts that the document holds (a project file, or a .sumochart file) and
        /// appends them to the project's outputs.
        /// </summary>
        public void LoadCharts(XmlDocument doc, BasicProject project)
        {
            XmlNode root = doc.DocumentElement;
            if (root == null)
                return;
            // A document whose root is "charts" or contains a "charts" element loads each child as
            // a chart. Otherwise the root itself is taken as a single chart, as in a .sumochart
            // file holding one chart.
            XmlNode charts = root.Name == "charts" ? root : root.SelectSingleNode("charts");
            List<XmlNode> nodes = new List<XmlNode>();
            if (charts != null)
                foreach (XmlNode n in charts.ChildNodes) nodes.Add(n);
            else
                nodes.Add(root);

            OnGuiThread(project, () =>
            {
                foreach (XmlNode node in nodes)
                {
                    OutputTab tab = CreateChart(project, node.Name);
                    // Elements that name no known chart type are skipped without a message.
                    if (tab == null)
                        continue;
                    try
                    {
                        // A chart is added only if FromXML succeeds. A failing chart becomes a
                        // warning, and the remaining charts still load.
                        tab.FromXML(node);
                        project.Results.Outputs.Add(tab);
                    }
                    catch (Exception e)
                    {
                        SumoLogger.LogException(e);
                        project.ErrorManager.AddError(BasicErrorTypes.Warning, "Chart '" + node.ReadParamString("name", node.Name) + "' could not be loaded: " + e.Message, "", 5);
                    }
                }
            });
        }

        private static OutputTab CreateChart(BasicProject project, string element)
        {
            double stop = project.Engine != null ? project.Engine.GetStopTimeInDays() : 0;
            // Without an engine or a positive stop time, charts are created with a 10-day range.
            if (stop <= 0) stop = 10.0;
            switch (element)
            {
                case "timecharttab": return new TimeChartTab(project, stop);
                case "xycharttab": return new XYChartTab(project, stop);
                case "tabletab": return new TableTab(project.Plant, project.Engine);
                case "piecharttab": return new PieChartTab(project);
                case "sankeytab": return new SankeyTab(project);
                case "barcharttab": return new BarChartTab(project.Plant, project.Engine);
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Controls are touched on the main form's thread when loading or saving runs on a worker.
        /// </summary>
        private static void OnGuiThread(BasicProject project, Action action)
        {
            // Invoke waits for the action and rethrows its exceptions on the calling thread, so
            // the try/catch in Save and Load still sees them.
            Form main = project.Environment == null ? null : project.Environment.MainForm;
            if (main != null && main.InvokeRequired)
                main.Invoke(action);
            else
                action();
        }
    }
}
