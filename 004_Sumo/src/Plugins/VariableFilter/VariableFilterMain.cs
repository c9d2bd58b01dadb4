/*
 * Adds a debug menu entry that shows a filter window. The window is created once with the plugin
 * and reused on every click, because the form hides instead of closing. Init hands the project's
 * engine core to that window, and Dispose releases both the menu item and the window.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Initialization;
using System;
using System.Windows.Forms;

namespace Sumo.Plugins.VariableFilter
{
    class VariableFilterMain : ISumoPlugin
    {
        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Open Variable Filter");
        private VariableFilterForm vff = new VariableFilterForm();
        
        public VariableFilterMain()
        {
            mi_main.Click += mi_main_Click;
        }

        private void mi_main_Click(object sender, EventArgs e)
        {
            vff.Show();
        }

        public void GUILoaded(MainForm mainform)
        {
            mainform.mi_debug.DropDownItems.Add(mi_main);
        }

        public void Init(BasicProject project)
        {
            // Each call replaces the core the form holds with the new project's core.
            vff.Core = project.Engine.Core;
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

        public void Dispose()
        {
            mi_main.Dispose();
            vff.Dispose();
        }
    }
}
