using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.Win32;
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
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Support.EventArguments;
using Sumo.Translation;
using Sumo.Translation.Interfaces;
using Xunit;

namespace Program.Tests.Engine
{
    /// <summary>
    /// The model build as the program joins it: settings as the installer leaves them (install and
    /// build folder = the output folder, holding the shipped "Process code", demo.dynlic,
    /// slcompiler.exe and sumocore.dll), the environment as MainForm.SplashInit sets it up, a plant
    /// of one tank, the build of a tab switch (MainForm.Rebuild), and the engine as the Simulate
    /// panel drives it.
    /// </summary>
    [Collection("Engine")]
    public class ModelBuildTests : IDisposable
    {
        /// <summary>
        /// One hour in milliseconds, the unit of the engine's times.
        /// </summary>
        private const double HourMs = 3600000.0;

        private static string Out => ProgramSetup.Out;

        private static readonly Lazy<MixedSettingsMgr> Settings = ProgramSetup.Settings;

        /// <summary>
        /// A concurrent queue, as the handlers can run off the test thread.
        /// </summary>
        private readonly ConcurrentQueue<SumoMessage> _messages = new ConcurrentQueue<SumoMessage>();
        private readonly SumoCore _core = new SumoCore();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own loaded core.
        /// </summary>
        public ModelBuildTests()
        {
            Assert.NotNull(Settings.Value);
            TextBroadcaster.BroadcastingMsg.RegisterProject((s, e) => _messages.Enqueue(e.Message));
            Assert.True(_core.LoadCore("sumocore.dll"), _core.LastError);
        }

        /// <summary>
        /// The core is stopped, destroyed and only then freed. The undo manager drops the core, so
        /// no later test reaches it after it is freed.
        /// </summary>
        public void Dispose()
        {
            EventHandling.ClearProject();
            _core.Stop();
            _core.CSumo_Destroy();
            _core.FreeCore();
            UndoManager.Instance.Core = null;
        }

        /// <summary>
        /// Polls for up to 3000 x 10 ms, about 30 s. The last assert makes a timeout fail the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 3000 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void Tank_plant_is_translated_compiled_loaded_run_its_states_saved_and_loaded_and_rebuilt()
        {
            MixedSettingsMgr settings = Settings.Value;
            // the program stops here (MainForm.handleLicense); what follows lies behind the check
            Assert.False(_core.CSumo_License_Is_Valid(Path.Combine(settings.InstallPath, "demo.dynlic")));
            // The license still counts as active, so the build and run below can go ahead.
            Assert.NotEqual(0, _core.CSumo_License_Is_Active());

            var engine = new ProtoEngine(settings, _core);
            var slc = new SLCompilerExeWrapper();
            slc.Init();
            var builder = new BackgroundModelBuilder(settings, new TranslatorWrapper(), slc, engine);
            builder.BuildFinished.RegisterPermanent(engine.OnBuildFinished);

            // MainForm.SplashInit, createDefaultProject and MainForm_OldLoad
            BasicProject project = ProgramSetup.NewProject(engine);
            WorkingTable table = project.Plant;

            ProcUnit tank = table.AddUnit(UnitPalette.Instance().Units["tank"], false);
            Assert.Equal("Tank1", tank.Name);
            int refused = 0;
            UndoManager.Instance.LicenseInactive.RegisterProject((s, e) => refused++);
            // With an inactive license, Undo is refused exactly once and the tank stays in the
            // plant.
            UndoManager.Instance.Undo();
            Assert.Equal(1, refused);
            Assert.Contains(tank, table.Units.Values);

            int finished = 0, callbacks = 0;
            var codes = new ConcurrentQueue<string>();
            engine.SimulationFinished.RegisterProject((s, e) => Interlocked.Increment(ref finished));
            engine.CallbackEnded.RegisterProject((s, e) => Interlocked.Increment(ref callbacks));
            engine.CoreMessageArrived.RegisterProject((s, e) => codes.Enqueue(e.Code));

            // MainForm.Rebuild; the model is loaded and initialised by the engine's own handler
            builder.InputFile = project.ModelXmlPath;
            builder.OutputFile = project.ModelDllPath;
            builder.Start(project, table);
            // The build with its load and initialisation raises SimulationFinished once.
            WaitFor(() => finished == 1);
            Assert.True(File.Exists(project.ModelXmlPath));
            Assert.True(engine.IsModelLoaded);
            Assert.Equal(ModelLoadedStatus.Initialized, _core.ModelLoaded);
            Assert.Contains("Sumo__Plant__Tank1__V", engine.Variables.Keys);
            Assert.Equal(100, engine.GetCurrentValue("Sumo__Plant__Tank1__V"));

            // a day in hours, as the Simulate panel starts it
            engine.SendCommand("set Sumo__Plant__Tank1__V 250");
            callbacks = 0;
            // 24 hours in one-hour steps gives 25 callbacks, for 0 to 24 h inclusive. 24 x 3600000
            // ms is one day, both simulated and as the stop time.
            engine.Start(24 * HourMs, HourMs);
            WaitFor(() => finished == 2);
            Assert.Contains("530002", codes);
            Assert.Equal(25, callbacks);
            Assert.Equal(1.0, engine.GetCurrentSimTimeInDays());
            Assert.Equal(1.0, engine.GetStopTimeInDays());
            Assert.False(engine.IsRunning);

            string states = project.GetSystemStatesPathInvariant("any");
            engine.SaveSystemState(states, true);
            Assert.True(File.Exists(states));
            string loaded = null;
            engine.SystemStateLoaded.RegisterProject((s, e) => loaded = e.Message);
            // The volume is overwritten with 9, so reading 250 afterwards proves the load restored
            // the saved state.
            engine.SendCommand("set Sumo__Plant__Tank1__V 9");
            engine.LoadSystemState(states, false);
            WaitFor(() => loaded == states);
            Assert.Equal(250, engine.GetCurrentValue("Sumo__Plant__Tank1__V"));
            Assert.DoesNotContain(_messages, m => m.MessageType == BasicErrorTypes.Error);

            // the next tab switch with the plant unchanged keeps the model file; the load takes
            // back the saved states
            string stamp = File.GetLastWriteTimeUtc(project.ModelDllPath).ToString("o");
            // Waiting over a second means a rewritten model file would show a later timestamp. The
            // "o" format compares the stamps at full precision.
            Thread.Sleep(1100);
            builder.Start(project, table);
            WaitFor(() => finished == 3);
            Assert.Equal(stamp, File.GetLastWriteTimeUtc(project.ModelDllPath).ToString("o"));
            Assert.True(engine.IsModelLoaded);
            Assert.Equal(250, engine.GetCurrentValue("Sumo__Plant__Tank1__V"));
        }

        [Fact]
        public void Compiler_error_line_is_reported_and_the_compilation_failed()
        {
            string dir = Path.Combine(Path.GetTempPath(), "modelbuild-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string input = Path.Combine(dir, "sumoproject.xml");
            // The compiler refuses this input, so no dll may appear.
            File.WriteAllText(input, "<plant/>");
            var slc = new SLCompilerExeWrapper();
            slc.SetLinesSplit(2000);
            slc.SetBuildPath(Out);
            slc.SetSourcePath(dir);
            slc.SetInputFile(input);
            slc.SetOutputFile(Path.Combine(dir, "sumoproject.dll"));

            Assert.Equal(CompilationResult.Failed, slc.SLCompile());
            Assert.False(File.Exists(Path.Combine(dir, "sumoproject.dll")));
            // Exactly one message: the compiler's error, in the model-building category.
            SumoMessage error = Assert.Single(_messages);
            Assert.Equal(SumoMessageCategory.ModelBuilding, error.Category);
            Assert.Equal(BasicErrorTypes.Error, error.MessageType);
            Assert.StartsWith("[Error]: ", error.Message);
        }

        [Fact]
        public void Built_file_that_is_no_model_leaves_the_engine_unloaded_and_tells_the_user()
        {
            var engine = new ProtoEngine(Settings.Value, _core);
            bool? success = null;
            engine.ModelLoaded.RegisterProject((s, e) => success = e.Success);

            // The XML file stands as the built model, which the core cannot load.
            engine.OnBuildFinished(this, new BuildFinishedArgs(Path.Combine(Out, "Data", "Engine", "tiny.xml"), null));

            Assert.False(success);
            Assert.False(engine.IsModelLoaded);
            Assert.Equal(ModelLoadedStatus.NotLoaded, _core.ModelLoaded);
            SumoMessage error = Assert.Single(_messages);
            Assert.Equal(SumoMessageCategory.CoreMessages, error.Category);
            Assert.Equal("Sumo can't load the built model file", error.Message);
        }

        [Fact]
        public void Compiler_errors_on_one_source_line_are_all_reported()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sumobuild_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string cpp = Path.Combine(dir, "model.cpp");
                File.WriteAllLines(cpp, new[] { "int a;", "a = b + c;", "int d;", "d = e;" });
                File.WriteAllText(Path.Combine(dir, "variables.var"), "");
                File.WriteAllLines(Path.Combine(dir, "Log_1.txt"), new[] {
                    cpp + ":2: error: 'b' was not declared", cpp + ":2: error: 'c' was not declared",
                    cpp + ":4: error: 'e' was not declared" });

                var errors = CompilationErrorToHuman.CheckDirectory(dir);

                Assert.Equal(new[] { 2, 2, 4 }, errors.ConvertAll(e => e.Line));
                Assert.Equal("a = b + c;", errors[1].Equation);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
