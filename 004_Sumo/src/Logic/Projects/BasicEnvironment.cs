/*
 * Holds the application's shared state: the GUI panels, drawing board, engine, settings and other
 * services are settable properties, while the current project can be replaced only through
 * SetProject. The constructor builds the API around this object, loads plugins through it, and
 * then publishes the object through the static Instance field.
 */
using Sumo.Translation;
using Sumo.SumoExport;
using Sumo.GUI.Main;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Support.Initialization;
using Sumo.Logic.Plants;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Logging;
using Sumo.Logic.Projects.V1;
using Sumo.Engine;
using Sumo.Support.Conversion;

namespace Sumo.Logic.Projects
{
    internal class BasicEnvironment
    {
        /// <summary>
        /// Assigned only at the end of the constructor, after LoadPlugins has run. It therefore
        /// points to the most recently constructed environment, and it is still unset while the
        /// first environment's plugins load.
        /// </summary>
        public static BasicEnvironment Instance = null;
        public GUI.Panels.PlantConfiguration.DrawingBoard PlantSetup { get; set; }
        public GUI.Panels.PlantWide.PlantWideCode PlantWide { get; set; }
        public GUI.Panels.InputConfiguration.InputConstantsSetup InputConstants { get; set; }
        public GUI.Panels.InputConfiguration.InputDynamicSetup InputSetup { get; set; }
        public GUI.Panels.ModelConfiguration.ModelSetup ModelSetup { get; set; }
        public GUI.Panels.OutputConfiguration.Monitor OutputSetup { get; set; }
        public GUI.Panels.Simulation.Simulate Simulate { get; set; }
        public BasicDrawingBoard DrawingBoard { get; set; }
        public ProtoEngine Engine { get; set; }
        public ISystemCode SystemCode { get; set; }
        public WorkingTable WorkingTable { get; set; }
        public NoteForm ScriptForm { get; set; }
        public NoteForm NoteForm { get; set; }
        public UnitExpander UnitExpander { get; set; }
        public Support.Initialization.MixedSettingsMgr Settings { get; set; }
        
        public BasicProject Project
        {
            get => _project;
        }

        public SumoAPI API { get; private set; }

        public MainForm MainForm { get; set; }

        public DPIHandler DPIHandler { get; set; }

        BasicProject _project = null;

        public BasicEnvironment()
        {
            this.API = new SumoAPI(this);
            this.API.LoadPlugins();
            Instance = this;
        }

        public void SanityCheck()
        {

        }

        /// <summary>
        /// Stores the project and then asks UnitExpander to refresh for it. UnitExpander must
        /// therefore be assigned before the first call.
        /// </summary>
        public void SetProject(BasicProject project)
        {
            _project = project;
            UnitExpander.RefreshExpander(_project);
        }
    }
}
