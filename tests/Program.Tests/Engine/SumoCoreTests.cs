using System;
using System.IO;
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
    /// The engine path through the program's own SumoCore: the core (sumocore.dll) is the
    /// stand-in from stubs/, found in the output folder.
    /// </summary>
    [Collection("Engine")]
    public class SumoCoreTests : IDisposable
    {
        public void Dispose()
        {
            UndoManager.Instance.Core = null;
        }

        private static string Out => AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void InitModel_turns_away_missing_and_too_big_model_files()
        {
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            string notAModel = Path.Combine(Out, "Data", "Engine", "tiny.xml");
            Assert.Equal(InitModelReturnVal.MODELNOTFOUND, core.InitModel(Path.Combine(Out, "nothere.dll"), true));
            INIManager.Instance["ModelDll_MaxSize"] = "10";
            Assert.Equal(InitModelReturnVal.MODELTOOBIG, core.InitModel(notAModel, true));
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            core.CSumo_Destroy();
            core.FreeCore();
        }

        [Fact]
        public void A_variable_without_a_namespace_keeps_its_whole_name_as_short_name()
        {
            INIManager.Instance["ModelDll_MaxSize"] = "600000000";
            string model = Path.Combine(Path.GetTempPath(), "g004a_core_" + Guid.NewGuid().ToString("N") + ".model");
            File.WriteAllText(model, "SUMOMODEL 1\nTemperature\tREAL\tC\t20\nSumo__Plant__Q\tREAL\tm3/d\t5\n");
            var core = new SumoCore();
            Assert.True(core.LoadCore("sumocore.dll"), core.LastError);
            try
            {
                Assert.Equal(InitModelReturnVal.OK, core.InitModel(model, true));
                Assert.Equal("Temperature", core.Variables["Temperature"].Name);
                Assert.Equal("Q", core.Variables["Sumo__Plant__Q"].Name);
            }
            finally
            {
                core.Stop();
                core.CSumo_Destroy();
                core.FreeCore();
                File.Delete(model);
            }
        }
    }
}
