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
    }
}
