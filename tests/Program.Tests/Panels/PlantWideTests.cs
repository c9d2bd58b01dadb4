/*
 * Tests the plant-wide code panel: tabs made from equation schemes and their numbering, undo of
 * added tabs and marks, the code a tab gives a PlantwideInfo, and reading the panel's XML back.
 * The constructor builds a PanelHost, initialises the environment's PlantWide panel with the plant
 * and settings, fills its controllers and keeps its private tab control for the add command. Tab
 * work runs on the shared UI thread; the last test builds VariableChoices alone and needs no UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.PlantWide;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.Translation;
using Xunit;

namespace Program.Tests.Panels
{
    /// <summary>The plant-wide panel: equation tabs from schemes and the code they give the translator.</summary>
    [Collection("Engine")]
    public class PlantWideTests : IDisposable
    {
        private PanelHost _host;
        private PlantWideCode _panel;
        private DyPanelTC _tc;

        public PlantWideTests() => Ui.Run(() =>
        {
            _host = new PanelHost();
            // MainForm: the environment's panel, Init with the plant, FillControllers
            _panel = _host.Project.Environment.PlantWide;
            _panel.Init(_host.Plant, _host.Project.Environment.Settings);
            _panel.FillControllers();
            // CommandAddEquationTab takes this private DyPanelTC to place the new tab and select
            // it.
            _tc = PanelHost.Field<DyPanelTC>(_panel, "tc");
        });

        public void Dispose() => Ui.Run(() => _host.Dispose());

        private GeneralEquationTab FromScheme(string scheme)
        {
            // CreateTabFromScheme only builds the tab; it joins the panel's pages once
            // CommandAddEquationTab executes, which is why undoing that command removes it again.
            var tab = (GeneralEquationTab)PanelHost.Call(_panel, "CreateTabFromScheme", scheme, false);
            new CommandAddEquationTab(_host.Project, tab, _tc).Execute();
            return tab;
        }

        [Fact]
        public void Sum_button_is_refused_and_a_sum_over_two_tanks_gives_the_translator_its_expression() => Ui.Run(() =>
        {
            // The Sum button's handler goes through the licence check, so it is refused once and
            // adds no page.
            PanelHost.Call(_panel, "bt_sum_Click", this, EventArgs.Empty);
            Assert.Equal(1, _host.Refused);
            Assert.Empty(_panel.GetEquationPages());

            ProcUnit t1 = _host.Add("tank"), t2 = _host.Add("tank");
            GeneralEquationTab tab = FromScheme("SUM");
            Assert.Equal("Sum1", tab.SumoName);
            var sum = (EqSum)tab.Chart.RootElement;
            var commands = new List<Sumo.SumoExport.ICommand>();
            // ObjectDropped collects commands instead of running them; dropping both tanks at once
            // yields exactly one command, which is executed here.
            sum.ObjectDropped(new DropDrawingboardObjectArgs(new[] { t1, t2 }), commands);
            Assert.Single(commands).Execute();
            // a unit with a display port is summed over that port
            Assert.Same(t1.DisplayPort, ((EqUnitOrPort)sum.Elements[0]).GetConnector());
            // dropping a unit that is in the sum already gives no command
            sum.ObjectDropped(new DropDrawingboardObjectArgs(t1), commands);
            Assert.Single(commands);

            // the tanks themselves (their ports carry no V in the shipped process code)
            new ModifyEqSumCommand(_host.Project, sum, new List<IEqElement> { new EqUnitOrPort(t1, sum, tab.Chart), new EqUnitOrPort(t2, sum, tab.Chart) }, sum.Elements).Execute();
            tab.VariableChoices[0].Action("V");
            Assert.True(sum.IsWorking());

            var pinfo = new PlantwideInfo();
            // Each page writes into the same PlantwideInfo; the single working Sum1 page gives one
            // entry.
            foreach (GeneralEquationTab page in _panel.GetEquationPages())
                page.CreatePlantWideCode(pinfo);
            // Worked example: Tank1 and Tank2 with variable V give
            // (Sumo__Plant__Tank1__V+Sumo__Plant__Tank2__V), each term the plant prefix, the unit
            // name and the variable joined by double underscores.
            var code = Assert.Single(pinfo.PlantwideCode);
            Assert.Equal("Sum1", code.GetProperty("Symbol"));
            Assert.Equal("(Sumo__Plant__Tank1__V+Sumo__Plant__Tank2__V)", code.GetProperty("Expression"));
            Assert.Equal("Codelocation(DataComm)", code.GetProperty("$info"));
        });

        [Fact]
        public void Each_scheme_gives_a_tab_named_by_the_first_free_number_and_undo_takes_it_back() => Ui.Run(() =>
        {
            // Numbering is per scheme, so SRT1, Sum1 and Ratio1 each start at 1, and each tab's
            // Chart.Scheme keeps the name it was made from.
            foreach (string scheme in new[] { "SRT", "SUM", "RATIO", "FLOWDEPENDENCE", "CONTROLLER", "CALCULATION" })
                Assert.Equal(scheme, FromScheme(scheme).Chart.Scheme);
            Assert.Equal(new[] { "SRT1", "Sum1", "Ratio1" }, _panel.GetEquationPages().Take(3).Select(t => t.SumoName));
            Assert.Null(PanelHost.Call(_panel, "CreateTabFromScheme", "NOSUCH", false));

            // The lower-case name is accepted, and Sum1 is taken, so the first free number gives
            // Sum2.
            GeneralEquationTab sum2 = (GeneralEquationTab)PanelHost.Call(_panel, "CreateTabFromScheme", "sum", false);
            Assert.Equal("Sum2", sum2.SumoName);
            var add = new CommandAddEquationTab(_host.Project, sum2, _tc);
            add.Execute();
            Assert.Same(sum2, _tc.SelectedTab);
            // Undo removes Sum2 and selection falls to index 5, the last of the six pages left
            // (indices 0 to 5).
            add.Undo();
            Assert.DoesNotContain(sum2, _panel.GetEquationPages());
            Assert.Equal(5, _tc.SelectedIndex);
        });

        [Fact]
        public void Empty_sum_writes_no_code_and_plantwide_xml_drops_unknown_items_with_an_error() => Ui.Run(() =>
        {
            FromScheme("SUM");
            var pinfo = new PlantwideInfo();
            _panel.GetEquationPages()[0].CreatePlantWideCode(pinfo);
            Assert.Empty(pinfo.PlantwideCode);

            var sb = new StringBuilderWrap();
            // ObjectXML writes the panel's tabs under one root element, so an unknown child can be
            // appended to that root before reading it back.
            _panel.ObjectXML(sb, "");
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            XmlNode unknown = doc.CreateElement("nosuchitem");
            doc.DocumentElement.AppendChild(unknown);

            // a project's plantwide tabs are added through UndoManager, so behind the licence none loads
            _panel.ClearControl();
            // Errors are counted before reading, so the check is relative: one new error, for the
            // nosuchitem element.
            int errors = _host.Project.ErrorManager.ErrorsList.Count;
            _panel.FromXML(doc.DocumentElement);
            Assert.Equal(1, _host.Refused);
            Assert.Empty(_panel.GetEquationPages());
            Assert.Equal(errors + 1, _host.Project.ErrorManager.ErrorsList.Count);
        });

        [Fact]
        public void Undoing_an_added_mark_after_its_removal_was_undone_unmarks_the_port() => Ui.Run(() =>
        {
            ProcUnit t1 = _host.Add("tank");
            GeneralEquationTab tab = FromScheme("SRT");
            IEqMark controlled = tab.Chart.Marks.Keys.Single();
            var port = new EqUnitOrPort(t1.DisplayPort, null, tab.Chart);
            var add = new AddMarkCommand(_host.Project, port, controlled, tab.Chart);
            add.Execute();
            var remove = new RemoveMarkCommand(_host.Project, port, controlled, tab.Chart);
            remove.Execute();
            // After this Undo the mark is back, so the add's Undo below acts on a mark restored by
            // another command and must still clear both the chart's list and the port's marks.
            remove.Undo();

            add.Undo();

            Assert.Empty(tab.Chart.Marks[controlled]);
            Assert.Empty(port.Marks);
            Assert.Equal(Markable_e.Disabled, controlled.Markable(port));
        });

        [Fact]
        public void Saved_choice_is_found_in_a_later_group_of_the_same_name()
        {
            var vc = new Sumo.Support.DataManipulation.VariableChoices("Variable", false, s => { }, null, () => { });
            var first = new Sumo.Support.DataManipulation.VariableChoice("Flow", "Flow");
            first.SecondaryChoices.Add(new Sumo.Support.DataManipulation.VariableChoice("Q", "Q"));
            var second = new Sumo.Support.DataManipulation.VariableChoice("Flow", "Flow");
            second.SecondaryChoices.Add(new Sumo.Support.DataManipulation.VariableChoice("QW", "QW"));
            vc.Choices.AddRange(new[] { first, new Sumo.Support.DataManipulation.VariableChoice("C", "C"), second });
            var doc = new XmlDocument();
            doc.LoadXml("<variablechoices name=\"Variable\" index1=\"Flow\" index2=\"QW\"/>");

            // index2 QW is not among the first Flow group's secondaries, so the search goes on to
            // the later Flow at index 2, where QW is secondary 0.
            vc.FromXml(doc.DocumentElement);

            Assert.Equal(2, vc.SelectedIndex);
            Assert.Equal(0, second.SecondaryIndex);
        }
    }
}
