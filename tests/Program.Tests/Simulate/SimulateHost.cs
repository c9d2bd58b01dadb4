using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Program.Tests.Engine;
using Sumo.Engine;
using Sumo.GUI.Main;
using Sumo.GUI.Panels.Simulation;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using Xunit;

namespace Program.Tests.Simulate
{
    /// <summary>
    /// The Simulate panel in a window on its own UI thread, wired to the engine as MainForm wires
    /// it (Init, Project, the engine events), on the default project with one tank whose model is
    /// built and loaded into the stand-in core the way a tab switch builds it.
    /// </summary>
    internal sealed class SimulateHost : IDisposable
    {
        public Form Window { get; private set; }
        public Sumo.GUI.Panels.Simulation.Simulate Panel { get; private set; }
        public NoteForm Script { get; private set; }
        public ProtoEngine Engine { get; }
        public SumoCore Core { get; } = new SumoCore();
        public BasicProject Project { get; private set; }
        public WorkingTable Table => Project.Plant;
        public ProcUnit Tank { get; private set; }
        public readonly ConcurrentQueue<SumoMessage> Messages = new ConcurrentQueue<SumoMessage>();
        public readonly ConcurrentQueue<string> Codes = new ConcurrentQueue<string>();
        private int _finished;
        public int Finished => _finished;
        private static readonly Lazy<SimulateHost> Shared = new Lazy<SimulateHost>(() => new SimulateHost());

        /// <summary>
        /// The one host of the test run (a second project on the same UI thread waits forever in
        /// WorkingTable.NewPlantwide under Mono), with its counters cleared and the licence gate of
        /// UndoManager on its core; Dispose takes the gate's core back as the other tests do.
        /// </summary>
        public static SimulateHost Begin()
        {
            SimulateHost h = Shared.Value;
            WaitFor(() => !h.Engine.IsRunning && !h.Field<bool>("_coreIsBusy"));
            Interlocked.Exchange(ref h._finished, 0);
            while (h.Codes.TryDequeue(out _)) { }
            while (h.Messages.TryDequeue(out _)) { }
            UndoManager.Instance.Core = h.Core;
            return h;
        }

        private SimulateHost()
        {
            var settings = ProgramSetup.Settings.Value;
            Assert.True(Core.LoadCore("sumocore.dll"), Core.LastError);
            Engine = new ProtoEngine(settings, Core);
            // The panel tests' one UI thread: Mono's Windows Forms keeps one message loop per process.
            Program.Tests.Panels.Ui.Run(() =>
            {
                Window = new Form { Width = 1000, Height = 700 };
                Panel = new Sumo.GUI.Panels.Simulation.Simulate { Dock = DockStyle.Fill };
                Window.Controls.Add(Panel);
                Script = new NoteForm(false);
                Window.Show();
            });
            TextBroadcaster.BroadcastingMsg.RegisterPermanent((s, e) => Messages.Enqueue(e.Message));
            Engine.CoreMessageArrived.RegisterPermanent((s, e) => Codes.Enqueue(e.Code + " " + e.Message));
            Engine.SimulationFinished.RegisterPermanent((s, e) => Interlocked.Increment(ref _finished));
            Dump = () => "finished " + Finished + ": " + string.Join(" | ", Codes) + " || " + string.Join(" | ", Messages.Select(m => m.Message));
            Ui(() =>
            {
                var env = new BasicEnvironment { Engine = Engine, Simulate = Panel, ScriptForm = Script };
                Project = ProgramSetup.NewProject(Engine, env);
                // MainForm: the engine events the panel listens to, then Init and Project
                Engine.BeforeModelLoaded.RegisterPermanent(RunTimeVariablesPool.Instance.OnModelLoaded);
                Engine.ModelInitialized.RegisterPermanent(Panel.OnModelInitialized);
                Engine.ModelUnloaded.RegisterPermanent(Panel.OnModelUnloaded);
                Engine.SystemStateLoaded.RegisterPermanent(Panel.OnEngineSystemStateLoaded);
                Engine.CallbackStarted.RegisterPermanent(Panel.OnCallbackStarted);
                Engine.CallbackEnded.RegisterPermanent(Panel.OnCallbackEnded);
                env.SystemCode.ModelOptions.Init(Project);
                Panel.Init(Table, Engine);
                Panel.Project = Project;
                Tank = Table.AddUnit(UnitPalette.Instance().Units["tank"], false);
            });
            ProgramSetup.StartBuild(Engine, Project);
            WaitFor(() => Finished == 1);
            Interlocked.Exchange(ref _finished, 0);
            Assert.True(Engine.IsModelLoaded);
            Ui(() => { });
        }

        public void Ui(Action action)
        {
            Window.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)Window.Invoke(func);
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Sumo.GUI.Panels.Simulation.Simulate).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Panel);
        }

        /// <summary>Calls one of the panel's private handlers on the UI thread.</summary>
        public void Click(string handler, params object[] args)
        {
            MethodInfo m = typeof(Sumo.GUI.Panels.Simulation.Simulate).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            Ui(() => m.Invoke(Panel, args.Length > 0 ? args : new object[] { Panel, EventArgs.Empty }));
        }

        /// <summary>
        /// Runs a handler that shows a message box: waits for the box, reads its text, answers it
        /// and returns the text.
        /// </summary>
        public string ClickAnswering(string handler, DialogResult answer, params object[] args)
        {
            MethodInfo m = typeof(Sumo.GUI.Panels.Simulation.Simulate).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            IAsyncResult done = Window.BeginInvoke(new Action(() => m.Invoke(Panel, args.Length > 0 ? args : new object[] { Panel, EventArgs.Empty })));
            Form box = null;
            WaitFor(() => (box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Window && f.Visible && f.Modal))) != null);
            string text = Ui(() => string.Join("\n", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box))));
            Ui(() => box.DialogResult = answer);
            Window.EndInvoke(done);
            return text;
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 3000 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition(), Dump?.Invoke());
        }

        /// <summary>What a failed wait tells.</summary>
        public static Func<string> Dump;

        public void Dispose()
        {
            UndoManager.Instance.Core = null;
        }
    }
}
