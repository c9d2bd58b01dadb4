/*
 * Adds an XML Debugger entry, with the shortcut Ctrl+Shift+X, to the main form's advanced menu,
 * and opens a debugger window from it. The window is created in GUILoaded, and Init only records
 * the current project. Each click passes that project to the window before showing it, so the
 * window always uses the most recently initialised project.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.Initialization;
using SumoXMLDebugger;
using System;
using System.Windows.Forms;

namespace Sumo.Plugins.XmlDebugger
{
    class XmlDebuggerMain : ISumoPlugin
    {
        ToolStripMenuItem mi_main = new ToolStripMenuItem("XML Debugger");

        private MainForm _mainform;
        private BasicProject _project;

        private XmlDebuggerForm _form = null;

        #region ISumoPlugin Members

        public void SetDefaultINI(INIManager inimanager)
        {
            //no-op
        }

        public void GUILoaded(MainForm mainform)
        {
            _mainform = mainform;
            mainform.mi_advanced.DropDownItems.Add(mi_main);
            mi_main.ShortcutKeys = Keys.X | Keys.Shift | Keys.Control;
            mi_main.Click += mi_main_Click;

            _form = new SumoXMLDebugger.XmlDebuggerForm();
        }

        void mi_main_Click(object sender, EventArgs e)
        {
            // Relies on GUILoaded having already created the form; the form's Init is repeated on
            // every click.
            _form.Init(_project);
            _form.Show();
        }

        public void Load(string str)
        {
            //no-op
        }

        public void Save(string str)
        {
            //no-op
        }

        public void Init(BasicProject project)
        {
            _project = project;
        }
        #endregion



        #region IDisposable Members

        public void Dispose()
        {
            _form.Dispose();
            mi_main.Dispose();
        }

        #endregion
    }
}
