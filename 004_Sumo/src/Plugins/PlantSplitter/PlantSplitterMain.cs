/*
 * Adds a Split Plant item to the debug menu. Clicking it gathers the plant-wide equation code from
 * every plant-wide page of the current project into one PlantwideInfo and passes that, with the
 * project, to TranslatorWrapperSplitter. Init must have supplied the project before the item is
 * clicked.
 */
using System;
using Sumo.Plugins.Interfaces;
using Sumo.Logic.Projects.V1;
using System.Windows.Forms;
using Sumo.Support.Logging;
using Sumo.Support.Initialization;
using SumoOpc;
using Sumo.Translation;
using ProcessCodeReader;
using Sumo.Logic.Plants;

namespace Sumo.Plugins.PlantSplitter
{
    class PlantSplitterMain : ISumoPlugin
    {
        private BasicProject _project;

        public void GUILoaded(Sumo.GUI.Main.MainForm mainform)
        {
            mainform.mi_debug.DropDownItems.Add(mi_main);
            mi_main.Click += Mi_main_Click;
        }

        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Split Plant");



        private void Mi_main_Click(object sender, EventArgs e)
        {
            TranslatorWrapperSplitter writer = new TranslatorWrapperSplitter();
            PlantwideInfo pwi = new PlantwideInfo();
            
            // Each page adds its code to the shared pwi, so all pages are collected before
            // Translate runs.
            foreach (Sumo.GUI.Basic.EquationDefinitions.GeneralEquationTab tab in _project.Environment.PlantWide.GetPages())
            {
                tab.CreatePlantWideCode(pwi);
            }
                writer.Translate(_project, pwi);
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
    }
}
