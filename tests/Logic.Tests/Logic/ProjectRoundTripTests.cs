using System;
using System.IO;
using System.Linq;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Xunit;

namespace Program.Tests.Logic
{
    /// <summary>
    /// A project built through the factory (two units, a pipe, a changed parameter, an input
    /// table) is saved to a .sumo file and opened again.
    /// </summary>
    [Collection("Sumo registry")]
    public class ProjectRoundTripTests
    {
        [Fact]
        public void SavedProjectOpensWithSamePlantParametersAndTables()
        {
            BasicProjectFactory factory = LogicEnvironment.Factory;
            BasicProject project = LogicEnvironment.NewProject("roundtrip");
            WorkingTable table = project.Plant;
            ProcUnit first = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            ProcUnit second = table.AddUnit(table.UnitPalette.Units["reactor"], false);
            Pipe pipe = table.Connect(first.GetConnector("Effluent"), second.GetConnector("Influent"));
            // Parameters are expanded before V can be looked up by symbol; the reopened unit gets
            // the same call.
            factory.Environment.UnitExpander.UpdateUnitParameters(table, first);
            first.Parameters.ParameterBySymbol["V"].Value = "2500";
            var feed = new InputDataTable(project);
            feed.Name = "feed";
            // Tab-separated text: the first row holds the names, the second the units, then the
            // data rows, so column 1 holds 1000 and 1500.
            Assert.True(feed.PastedData("time\tV\nd\tm3\n0\t1000\n1\t1500", true, first));
            first.InputData.Add(feed);

            string file = Path.Combine(Path.GetTempPath(), "roundtrip" + Guid.NewGuid().ToString("N") + ".sumo");
            try
            {
                factory.SaveAs(project, file, SaveType.Normal, true, false);

                // The file is opened into a new empty project made by the factory.
                BasicProject opened = factory.Open(file, factory.CreateProjectForLoading());

                Assert.NotNull(opened);
                Assert.Empty(opened.ErrorManager.ErrorsList);
                WorkingTable plant = opened.Plant;
                // Only identifiers above zero are compared; pipes are listed among the units,
                // hence "Pipe1".
                Assert.Equal(new[] { "Pipe1", "Reactor1", "Reactor2" }, plant.Units.Values.Where(u => u.Identifier > 0).Select(u => u.Name).OrderBy(n => n));
                Pipe reopened = plant.Pipes.Values.Single();
                Assert.Equal(pipe.Name, reopened.Name);
                // Output is the upstream end: Connect was given Reactor1's Effluent first.
                Assert.Equal("Reactor1", reopened.Output.Owner.Name);
                Assert.Equal("Reactor2", reopened.Input.Owner.Name);
                ProcUnit unit = plant.Units.Values.Single(u => u.Name == "Reactor1");
                factory.Environment.UnitExpander.UpdateUnitParameters(plant, unit);
                Assert.Equal("2500", unit.Parameters.ParameterBySymbol["V"].Value);
                InputDataTable table2 = unit.InputData.Single();
                Assert.Equal("feed", table2.Name);
                // Column 0 is time; column 1 holds the V values read back as doubles.
                Assert.Equal(new[] { 1000.0, 1500.0 }, table2.Columns[1].Data);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void NormalSaveIntoFolderWithDotKeepsTheFolder()
        {
            BasicProject project = LogicEnvironment.NewProject("dotted");
            // The folder name contains a dot, so the extension must not be taken from the folder
            // part of the path.
            string dir = Path.Combine(Path.GetTempPath(), "sumo.dotted" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                LogicEnvironment.Factory.SaveAs(project, Path.Combine(dir, "plant"), SaveType.Normal, true, false);

                // ".sumo" is appended to a file name given without an extension.
                Assert.Equal(Path.Combine(dir, "plant.sumo"), project.SumoFilePath);
                Assert.True(File.Exists(project.SumoFilePath));
            }
            finally
            {
                File.Delete(project.SumoFilePath);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ManuallyChosenUnitStaysManualAfterReopen()
        {
            BasicProjectFactory factory = LogicEnvironment.Factory;
            BasicProject project = LogicEnvironment.NewProject("manual");
            ProcUnit unit = project.Plant.AddUnit(project.Plant.UnitPalette.Units["reactor"], false);
            // Set to false, so the test shows the manual choice is saved rather than reset to
            // automatic when the file is opened.
            unit.AutoChosenPU = false;
            string file = Path.Combine(Path.GetTempPath(), "manual" + Guid.NewGuid().ToString("N") + ".sumo");
            try
            {
                factory.SaveAs(project, file, SaveType.Normal, true, false);

                BasicProject opened = factory.Open(file, factory.CreateProjectForLoading());

                Assert.False(opened.Plant.Units.Values.Single(u => u.Name == unit.Name).AutoChosenPU);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
