using System;
using System.Collections.Concurrent;
using System.Threading;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Plugins;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Program.Tests.Inputs;
using Xunit;

namespace Program.Tests.Engine
{
    /// <summary>
    /// Tanks of the shipped process code joined by pipes (the hidden PipeFake unit) and closed
    /// into a loop (the hidden HiddenLoopBreaker unit), built as MainForm.Rebuild builds them.
    /// </summary>
    [Collection("Engine")]
    public class PipeAndLoopTests : IDisposable
    {
        private readonly ConcurrentQueue<SumoMessage> _messages = new ConcurrentQueue<SumoMessage>();
        private readonly InputProject _p = new InputProject();
        private int _finished;

        public PipeAndLoopTests()
        {
            TextBroadcaster.BroadcastingMsg.RegisterProject((s, e) => _messages.Enqueue(e.Message));
            _p.Engine.SimulationFinished.RegisterProject((s, e) => Interlocked.Increment(ref _finished));
        }

        public void Dispose() => _p.Dispose();

        private void WaitFinished(int count)
        {
            for (int i = 0; i < 3000 && _finished < count; i++)
                Thread.Sleep(10);
            Assert.Equal(count, _finished);
        }

        /// <summary>MainForm.Rebuild: the recycle check, translation, compilation and load.</summary>
        private void Build()
        {
            ProgramSetup.StartBuild(_p.Engine, _p.Project);
            WaitFinished(1);
            Assert.DoesNotContain(_messages, m => m.MessageType == BasicErrorTypes.Error);
            Assert.True(_p.Engine.IsModelLoaded);
        }

        [Fact]
        public void Two_tanks_joined_by_a_pipe_are_built_and_run_and_the_connection_undone()
        {
            WorkingTable table = _p.Plant;
            ProcUnit t1 = _p.Tank, t2 = table.AddUnit(UnitPalette.Instance().Units["tank"], false);
            // the drawing board's connect is one undo step; without a licence the undo manager
            // keeps none, so the test holds it in a group of its own
            GroupCommand connect = UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            Pipe pipe = table.Connect(t1.GetConnector("Effluent"), t2.GetConnector("Influent"));
            UndoManager.Instance.FinishGroupCommandExecution();
            Assert.Equal("Pipe1", pipe.Name);
            Assert.True(UnitPalette.Instance().IsPipeUnit(table.Units[pipe.Identifier]));

            Build();
            Assert.Equal(100, _p.Engine.GetCurrentValue("Sumo__Plant__Tank2__V"));
            _p.Engine.Start(3600000.0, 3600000.0);
            WaitFinished(2);

            connect.Undo();
            Assert.Empty(table.Pipes);
            Assert.False(table.Units.ContainsKey(pipe.Identifier));
            Assert.Empty(t2.GetConnector("Influent").Pipes);
        }

        [Fact]
        public void A_loop_of_two_tanks_is_built_with_the_suggested_loop_breaker()
        {
            WorkingTable table = _p.Plant;
            ProcUnit t1 = _p.Tank, t2 = table.AddUnit(UnitPalette.Instance().Units["tank"], false);
            table.Connect(t1.GetConnector("Effluent"), t2.GetConnector("Influent"));
            table.Connect(t2.GetConnector("Effluent"), t1.GetConnector("Influent"));

            Build();
            Assert.Single(PluginList.RecycleChecker.SuggestedBreakers);
        }
    }
}
