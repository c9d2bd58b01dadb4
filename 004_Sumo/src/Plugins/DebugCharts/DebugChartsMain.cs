/*
 * Adds a Debug menu entry that, when clicked, turns the engine's debug counter variables into
 * chart rows and passes them to the main form as extra charts. GUILoaded attaches the entry and
 * keeps the form, and Init keeps the project the click handler reads, so both must run before a
 * click. Load, Save and SetDefaultINI do nothing.
 */
using System;
using System.Text;
using Sumo.Support.Initialization;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.GUI.Main;
using System.Windows.Forms;

namespace Sumo.Plugins.DebugCharts
{
    class DebugChartsMain : ISumoPlugin
    {
        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Add Debug Charts");
        private BasicProject _project;
        private MainForm _mainForm;

        #region ISumoPlugin interface implementation
        public void GUILoaded(MainForm mainform)
        {
            mainform.mi_debug.DropDownItems.Add(mi_main);
            mi_main.Click += mi_main_Click;
            _mainForm = mainform;
        }

        public void Init(BasicProject project)
        {
            _project = project;
        }

        public void Load(string directory)
        {
        }

        public void Save(string directory)
        {

        }

        public void SetDefaultINI(INIManager inimanager)
        {

        }
        #endregion

        #region Make the block counters
        private void mi_main_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // With no variables the loop is skipped, and the placeholder is replaced by an empty
            // string.
            if (_project.Engine.Core.Variables != null)
            {
                foreach (string name in _project.Engine.Core.Variables.Keys)
                {
                    if (name.StartsWith("Sumo__Debug__Counter_"))
                    {
                        // Sumo__Debug__Counter_Pump becomes Counter_Pump, used as both row name
                        // and symbol.
                        string short_name = name.Replace("Sumo__Debug__", "");

                        sb.AppendLine(String.Format(@"<row name=""{0}"" symbol=""{0}"" currentunit=""!!SystemDefault!!""><cell column=""Debug"" value=""0""/></row>", short_name));
                    }
                }
            }

            // Each generated row, one per line, takes the place of the %%BLOCKCOUNTERS%% marker in
            // the chart template.
            _mainForm.LoadExtraCharts(Properties.Resources.debugcharts.Replace("%%BLOCKCOUNTERS%%", sb.ToString()));
        }
        #endregion
    }
}
