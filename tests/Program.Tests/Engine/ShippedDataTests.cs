using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Program.Tests.Panels;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.ModelConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Xunit;

namespace Program.Tests.Engine
{
    /// <summary>
    /// Jobs on the process code that ships in 004_Sumo/data (model Sumo1, unit Tank, system code,
    /// plant-wide template): the plant built as MainForm.Rebuild builds it (translator, slcompiler
    /// stand-in, core), behind the refused licence.
    /// </summary>
    [Collection("Engine")]
    public class ShippedDataTests : IDisposable
    {
        private readonly ConcurrentQueue<SumoMessage> _messages = new ConcurrentQueue<SumoMessage>();
        private PanelHost _host;
        private int _finished;

        public ShippedDataTests()
        {
            // the program's start on this thread, as the other engine tests make it (it tells the
            // windows of earlier tests the language)
            Assert.NotNull(ProgramSetup.Settings.Value);
            Ui.Run(() => _host = new PanelHost());
            TextBroadcaster.BroadcastingMsg.RegisterProject((s, e) => _messages.Enqueue(e.Message));
            _host.Engine.SimulationFinished.RegisterProject((s, e) => Interlocked.Increment(ref _finished));
        }

        public void Dispose() => Ui.Run(() => _host.Dispose());

        /// <summary>MainForm.Rebuild; the engine loads the built model and runs it to time 0.</summary>
        private void Build()
        {
            int finished = _finished;
            ProgramSetup.StartBuild(_host.Engine, _host.Project);
            for (int i = 0; i < 3000 && _finished == finished && _messages.IsEmpty; i++)
                Thread.Sleep(10);
            Assert.Empty(_messages);
            Assert.True(_host.Engine.IsModelLoaded);
        }

        private void WaitForValue(string variable, double value) => ProgramSetup.WaitForValue(_host.Engine, variable, value);

        [Fact]
        public void Sumo1_parameter_changed_for_the_plant_and_for_one_tank_reaches_the_core()
        {
            ProcUnit tank = null;
            Parameter mu = _host.Plant.GlobalModel.Parameters.ParameterBySymbol["mu"];
            Ui.Run(() => tank = _host.Add("tank"));
            Build();
            new ChangeGlobalParameterCommand(_host.Project, _host.Plant.GlobalModel, mu, 8, null, _host.Engine).Execute();
            WaitForValue("Sumo__Plant__param__Sumo1__mu", 8);

            // the tank's first own value gives it its copies of the model parameters: a new model
            new ChangeLocalParameterCommand(_host.Project, tank, mu, 9, null, _host.Engine).Execute();
            Build();
            WaitForValue("Sumo__Plant__Tank1__param__Sumo1__mu", 9);
            Assert.Equal(8, _host.Engine.GetCurrentValue("Sumo__Plant__param__Sumo1__mu"));
            new ChangeLocalParameterCommand(_host.Project, tank, mu, 7, null, _host.Engine).Execute();
            WaitForValue("Sumo__Plant__Tank1__param__Sumo1__mu", 7);
            // without its own value the tank's copy takes the plant's again
            new RemoveLocalParameterCommand(_host.Project, tank, mu, null, _host.Engine).Execute();
            WaitForValue("Sumo__Plant__Tank1__param__Sumo1__mu", 8);
        }

        [Fact]
        public void Ratio_tab_of_two_tank_volumes_builds()
        {
            Ui.Run(() =>
            {
                // MainForm: the environment's plant-wide panel, Init with the plant, FillControllers
                var panel = _host.Project.Environment.PlantWide;
                panel.Init(_host.Plant, _host.Project.Environment.Settings);
                panel.FillControllers();
                ProcUnit t1 = _host.Add("tank"), t2 = _host.Add("tank");
                var tab = (GeneralEquationTab)PanelHost.Call(panel, "CreateTabFromScheme", "RATIO", false);
                new CommandAddEquationTab(_host.Project, tab, PanelHost.Field<DyPanelTC>(panel, "tc")).Execute();
                var div = (EqDivision)tab.Chart.RootElement;
                foreach (var (sum, unit) in new[] { ((EqSum)div.Upper, t1), ((EqSum)div.Lower, t2) })
                    new ModifyEqSumCommand(_host.Project, sum, new List<IEqElement> { new EqUnitOrPort(unit, sum, tab.Chart) }, sum.Elements).Execute();
                tab.VariableChoices[0].Action("V");
                tab.VariableChoices[1].Action("V");
            });
            Build();
            Assert.Contains("Sumo__Plant__Ratio1", _host.Engine.Variables.Keys);
        }

        [Fact]
        public void Plant_wide_parameter_of_the_template_is_in_the_model_and_the_core()
        {
            Ui.Run(() => _host.Add("tank"));
            Build();
            Assert.Contains("cname=\"Sumo__Plant__param__T_plant\"", File.ReadAllText(_host.Project.ModelXmlPath));
            Assert.Equal(20, _host.Engine.GetCurrentValue("Sumo__Plant__param__T_plant"));
        }
    }
}
