using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Sumo.Engine;
using Sumo.Support.Initialization;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Engine
{
    /// <summary>
    /// LoadCore points the undo manager at its core, whose licence check then refuses every
    /// command: these tests run apart from the others and hand the undo manager back without a core.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// The engine path through the program's own SumoCore: the core (sumocore.dll) and the
    /// model compiler (slcompiler.exe) are the stand-ins from stubs/, found in the output folder.
    /// </summary>
    [Collection("Engine")]
    public class SumoCoreTests : IDisposable
    {
        public void Dispose()
        {
            UndoManager.Instance.Core = null;
        }

        private static string Out => AppDomain.CurrentDomain.BaseDirectory;

        private static string BuildModel(string dir)
        {
            string model = Path.Combine(dir, "sumoproject.dll");
            var psi = new ProcessStartInfo(Path.Combine(Out, "slcompiler.exe"),
                string.Format("\"{0}\" -o \"{1}\" -srcdir \"{2}\" -bp \"{3}\" -lines 2000 -guessbuild -compileFlags -O0 -cp \"\"",
                    Path.Combine(Out, "Data", "Engine", "tiny.xml"), model, dir, Out))
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
            return model;
        }

        [Fact]
        public void Core_refuses_the_licence_then_loads_sets_runs_and_saves_states()
        {
            string dir = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            File.WriteAllText(Path.Combine(dir, "demo.dynlic"), "");
            Assert.False(core.CSumo_License_Is_Valid(Path.Combine(dir, "demo.dynlic")));
            Assert.NotEqual(0, core.CSumo_License_Is_Active());

            var messages = new ConcurrentQueue<string>();
            int datacomm = 0;
            core.CoreMessages.RegisterPermanent((s, e) => { foreach (var m in e.Message.Split('#')) messages.Enqueue(m); });
            core.DataComm.RegisterPermanent((s, e) => Interlocked.Increment(ref datacomm));
            Assert.Equal(InitModelReturnVal.OK, core.InitModel(BuildModel(dir), true));
            Assert.Equal(CType_e.REALARRAY, core.Variables["Sumo__Plant__arr"].Type);
            Assert.Equal("m", core.GetUnit(core.Variables["Sumo__Plant__arr"]));
            Assert.Equal(3, core.Variables["Sumo__Plant__arr"].Sizes[0]);
            Assert.Equal("2.5", core.CSumo_Var_Get("Sumo__Plant__x"));

            core.CSumo_Command_Send("set Sumo__Plant__x 4; set Sumo__StopTime 86400000; set Sumo__DataComm 3600000; start");
            var sw = Stopwatch.StartNew();
            while (!messages.Any(m => m.StartsWith("530004")) && sw.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.Contains(messages, m => m.StartsWith("530002"));
            Assert.Contains(messages, m => m.StartsWith("530004"));
            Assert.Equal(25, datacomm); // t = 0 and every hour of one day
            Assert.Equal(1.0, core.CSumo_Var_Get_Time_Double());

            string states = Path.Combine(dir, "states.txt");
            core.CSumo_Command_Send(string.Format("savestates \"{0}\"; set Sumo__Plant__x 9; loadstates \"{0}\" -partial 1 -maptoic", states));
            sw.Restart();
            while (!messages.Any(m => m.StartsWith("530041")) && sw.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);
            Assert.Contains(messages, m => m.StartsWith("530045") && m.Contains(states));
            Assert.Equal("4", core.CSumo_Var_Get("Sumo__Plant__x"));
            core.Stop();
            core.CSumo_Destroy();
            core.FreeCore();
        }

        [Fact]
        public void InitModel_turns_away_missing_too_big_and_unreadable_model_files()
        {
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            string notAModel = Path.Combine(Out, "Data", "Engine", "tiny.xml");
            Assert.Equal(InitModelReturnVal.MODELNOTFOUND, core.InitModel(Path.Combine(Out, "nothere.dll"), true));
            INIManager.Instance["ModelDll_MaxSize"] = "10";
            Assert.Equal(InitModelReturnVal.MODELTOOBIG, core.InitModel(notAModel, true));
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            Assert.Equal(InitModelReturnVal.MODELLOADFAILED, core.InitModel(notAModel, true));
            Assert.Equal("Model could not be loaded.", core.LastError);
            Assert.Equal(ModelLoadedStatus.NotLoaded, core.ModelLoaded);
            core.CSumo_Destroy();
            core.FreeCore();
        }
    }
}
