/*
 * Test plugin that watches the builder and project loading. GUILoaded keeps the main form and
 * subscribes to the builder's finished and error events; on a build error it writes a console
 * message and closes the main form. Init stores the project and subscribes to its loading
 * progress. The handler unsubscribes itself once loading reports finished, so each Init call
 * listens through one load.
 */
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using System;
using System.Windows.Forms;

namespace Sumo.Plugins.Testing
{
    class RunNCompile : ISumoPlugin
    {        
        private MainForm _mainform;
        private BasicProject _project;
        private bool _describedToEngine = false;


        #region ISumoPlugin Members
        public void SetDefaultINI(INIManager inimanager)
        {
           
        }

        public void GUILoaded(MainForm mainform)
        {
            _mainform = mainform;
            // GUILoaded must run before any build error, because the error handler uses the stored
            // main form.
            mainform.Builder.BuildFinished.RegisterPermanent(Builder_BuildFinished);
            mainform.Builder.BuildError.RegisterPermanent(Builder_BuildError);
        }

        private void Builder_BuildError(object sender, BuildErrorArgs e)
        {
            Console.WriteLine("Build falied");
            _mainform.Close();
        }

        private void Builder_BuildFinished(object sender, BuildFinishedArgs e)
        {
        }        

        

        public void Init(BasicProject project)
        {
            
            _project = project;

            if (!_describedToEngine)
            {
                _describedToEngine = true;
                
            }
            
            _project.LoadingEvent.RegisterProject(_project_LoadingEvent);
        }

        
        public void _project_LoadingEvent(object sender, ProgressEventArgs e)
        {
            if (e.Progress == Constants.Loading.LoadingFinished)
            {
                
                _project.LoadingEvent.Unregister(_project_LoadingEvent);
            }
        }

        public void Save(string directory)
        {
            
        }

        public void Load(string directory)
        {
            
        }
        #endregion
    }
}
