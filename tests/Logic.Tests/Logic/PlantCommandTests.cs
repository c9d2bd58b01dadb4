using System;
using System.IO;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Xunit;

namespace Program.Tests.Logic
{
    /// <summary>
    /// Plant commands do and undo their change themselves; the undo manager runs nothing while
    /// the core reports no active licence (the stand-in core never does).
    /// </summary>
    [Collection("Sumo registry")]
    public class PlantCommandTests
    {
        [Fact]
        public void AddConnectRenameExecuteAndUndo()
        {
            BasicProject project = LogicEnvironment.NewProject("commands");
            WorkingTable table = project.Plant;
            ProcUnit first = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            ProcUnit added = table.UnitPalette.Units["reactor"].Clone(table);
            added.Identifier = table.NextPID;
            added.Name = "Reactor9";

            var add = new AddUnitCommand(project, table, added);
            add.Execute();
            Assert.Same(added, table.Units[added.Identifier]);
            add.Undo();
            Assert.False(table.Units.ContainsKey(added.Identifier));

            var pipe = new Pipe { Input = first.GetConnector("Influent"), Output = first.GetConnector("Effluent"), Identifier = table.NextPID, Parent = table };
            var connect = new PipeConnectCommand(project, table, pipe);
            connect.Execute();
            Assert.Same(pipe, table.Pipes[pipe.Identifier]);
            Assert.Contains(pipe, first.GetConnector("Effluent").Pipes);
            connect.Undo();
            Assert.Empty(table.Pipes);
            Assert.Empty(first.GetConnector("Effluent").Pipes);

            var rename = new ChangeUnitNameCommand(project, first, "Aeration");
            rename.Execute();
            Assert.Equal("Aeration", first.Name);
            rename.Undo();
            Assert.Equal("Reactor1", first.Name);
        }

        [Fact]
        public void UndoManagerRefusesWithoutActiveLicenceAndProjectStaysUnmodified()
        {
            BasicProject project = LogicEnvironment.NewProject("licence");
            WorkingTable table = project.Plant;
            ProcUnit unit = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            project.IsPlantModified = false;
            int refused = 0;
            EventHandler<IntEventArgs> onRefused = (s, e) => refused++;
            UndoManager.Instance.LicenseInactive.RegisterPermanent(onRefused);
            try
            {
                UndoManager.Instance.Execute(new ChangeUnitNameCommand(project, unit, "Aeration"));

                Assert.Equal(1, refused);
                Assert.Equal("Reactor1", unit.Name);
                Assert.Equal("-", UndoManager.Instance.GetUndoString());
                Assert.False(project.IsPlantModified);
                project.IsPlantModified = true;
                Assert.True(project.IsPlantModified);
            }
            finally
            {
                UndoManager.Instance.LicenseInactive.Unregister(onRefused);
            }
        }

        [Fact]
        public void PipeInputIsNotMovedOntoAnInputThatHoldsAPipe()
        {
            BasicProject project = LogicEnvironment.NewProject("reconnect");
            WorkingTable table = project.Plant;
            ProcUnit r1 = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            ProcUnit r2 = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            ProcUnit r3 = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            Pipe first = table.Connect(r1.GetConnector("Effluent"), r2.GetConnector("Influent"));
            Pipe second = table.Connect(r3.GetConnector("Effluent"), r1.GetConnector("Influent"));

            // the drawing board drops the second pipe's input end on the first pipe's input; the
            // group lets the command run without a licence
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            table.ChangePipeInput(second, r2.GetConnector("Influent"));
            UndoManager.Instance.FinishGroupCommandExecution();

            Assert.Same(first, Assert.Single(r2.GetConnector("Influent").Pipes));
            Assert.Same(r1.GetConnector("Influent"), second.Input);
            Assert.Same(second, Assert.Single(r1.GetConnector("Influent").Pipes));
        }

        [Fact]
        public void PlantFileOfAnotherVersionLoadsWithWarning()
        {
            BasicProject project = LogicEnvironment.NewProject("version");
            WorkingTable table = project.Plant;
            table.AddUnit(table.UnitPalette.Units["reactor"], false);
            string file = Path.Combine(project.ProjectDataPath, "old.plant");
            table.SavePlantXML(file, project.ProjectDataPath);
            project.ErrorManager.Clear();

            table.NewDocument(project);
            table.LoadPlantXML(file, project.ProjectDataPath);
            Assert.False(table.IncompatibleLoad);
            Assert.Empty(project.ErrorManager.ErrorsList);

            File.WriteAllText(file, File.ReadAllText(file).Replace("version=\"4.3\"", "version=\"4.2\""));
            table.NewDocument(project);
            table.LoadPlantXML(file, project.ProjectDataPath);
            Assert.True(table.IncompatibleLoad);
            Assert.Equal(BasicErrorTypes.Main, project.ErrorManager.ErrorsList.Single().ErrorType);
            Assert.Contains("Reactor1", table.Units.Values.Select(u => u.Name));
        }
    }
}
