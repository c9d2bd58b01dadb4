using System;
using System.IO;
using Program.Tests.Engine;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.PlantWide;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using Xunit;

namespace Program.Tests.Inputs
{
    /// <summary>
    /// A project of one tank as the main window creates it (settings from the model build test),
    /// the core loaded with the tank's variable table as the engine does after a build.
    /// </summary>
    internal sealed class InputProject : IDisposable
    {
        public SumoCore Core { get; } = new SumoCore();
        public ProtoEngine Engine { get; }
        public BasicProject Project { get; }
        public WorkingTable Plant => Project.Plant;
        public ProcUnit Tank { get; }
        public int Refused;

        public InputProject()
        {
            MixedSettingsMgr settings = ProgramSetup.Settings.Value;
            if (SumoSettings.GUISettings.DPIHandler == null)
                SumoSettings.GUISettings.DPIHandler = new DPIHandler(new System.Windows.Forms.Form());
            Assert.True(Core.LoadCore("sumocore.dll"), Core.LastError);
            Engine = new ProtoEngine(settings, Core);
            Project = ProgramSetup.NewProject(Engine);
            Tank = Plant.AddUnit(UnitPalette.Instance().Units["tank"], false);
            Directory.CreateDirectory(Project.ProjectDataPath);
            Assert.Equal(InitModelReturnVal.OK, Core.InitModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Inputs", "tank.model"), true));
            Engine.IsModelLoaded = true;
            UndoManager.Instance.LicenseInactive.RegisterProject((s, e) => Refused++);
        }

        /// <summary>Waits for the core's command thread to give a variable the value.</summary>
        public void WaitForValue(string variable, double value) => ProgramSetup.WaitForValue(Engine, variable, value);

        public void Dispose()
        {
            EventHandling.ClearProject();
            Core.Stop();
            Core.CSumo_Destroy();
            Core.FreeCore();
            UndoManager.Instance.Core = null;
        }
    }
}
