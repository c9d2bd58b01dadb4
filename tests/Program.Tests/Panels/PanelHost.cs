using System;
using System.Reflection;
using Program.Tests.Engine;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Panels
{
    /// <summary>
    /// A project on the shipped process code (ProgramSetup) with the core loaded and refusing the
    /// licence, as the program stands behind its licence check; counts UndoManager's refusals.
    /// </summary>
    internal sealed class PanelHost : IDisposable
    {
        public SumoCore Core { get; } = new SumoCore();
        public ProtoEngine Engine { get; }
        public BasicProject Project { get; }
        public WorkingTable Plant => Project.Plant;
        public int Refused;

        public PanelHost(BasicEnvironment env = null)
        {
            Assert.True(Core.LoadCore("sumocore.dll"), Core.LastError);
            Engine = new ProtoEngine(ProgramSetup.Settings.Value, Core);
            // MainForm: the DPI handler before any panel, and in the environment
            if (SumoSettings.GUISettings.DPIHandler == null)
                SumoSettings.GUISettings.DPIHandler = new DPIHandler(new System.Windows.Forms.Form());
            env = env ?? new BasicEnvironment();
            env.DPIHandler = SumoSettings.GUISettings.DPIHandler;
            Project = ProgramSetup.NewProject(Engine, env);
            UndoManager.Instance.LicenseInactive.RegisterProject((s, e) => Refused++);
        }

        public ProcUnit Add(string palette)
        {
            return Plant.AddUnit(UnitPalette.Instance().Units[palette], false);
        }

        /// <summary>Calls a panel's own (private) handler, as a click or key would.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.NotNull(m);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        public static T Field<T>(object target, string name)
        {
            FieldInfo f = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.NotNull(f);
            return (T)f.GetValue(target);
        }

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

namespace Program.Tests.Panels
{
    /// <summary>
    /// One UI thread with a message loop for all panel tests, as the program has one: panels
    /// marshal to the thread that made them (Invoke), which must keep running between tests.
    /// </summary>
    internal static class Ui
    {
        private static readonly Lazy<System.Windows.Forms.Form> Loop = new Lazy<System.Windows.Forms.Form>(() =>
        {
            System.Windows.Forms.Form form = null;
            var ready = new System.Threading.ManualResetEvent(false);
            var t = new System.Threading.Thread(() =>
            {
                form = new System.Windows.Forms.Form { ShowInTaskbar = false, Opacity = 0 };
                // under Mono, Invoke runs on the calling thread until the loop has started
                form.Load += (s, e) => { form.Visible = false; form.BeginInvoke((System.Windows.Forms.MethodInvoker)(() => ready.Set())); };
                System.Windows.Forms.Application.Run(form);
            });
            t.IsBackground = true;
            t.SetApartmentState(System.Threading.ApartmentState.STA);
            t.Start();
            ready.WaitOne();
            return form;
        });

        public static void Run(Action action)
        {
            Exception failure = null;
            Loop.Value.Invoke((System.Windows.Forms.MethodInvoker)(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            }));
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }
    }
}
