using System;
using System.IO;
using System.Linq;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Xunit;

namespace Program.Tests.Inputs
{
    /// <summary>
    /// Dynamic input tables on the tank's volume V (native m3): the pasted text, the files and
    /// commands written for the core, and the checker of the input panel.
    /// </summary>
    [Collection("Engine")]
    public class InputDataTableTests
    {
        private static InputDataTable Pasted(InputProject p, string name, string text)
        {
            // 1 m3 = 1000 L, for tables pasted in litres.
            UnitConverter.MasterInstance.Add("m3", "SI", "L", 1000);
            var idt = new InputDataTable(p.Project) { Name = name };
            Assert.True(idt.PastedData(text, true, p.Tank), idt.LastError);
            p.Tank.InputData.Add(idt);
            return idt;
        }

        [Fact]
        public void Pasted_table_is_kept_and_written_for_the_core_in_native_units_and_saved_in_the_pasted_units()
        {
            using (var p = new InputProject())
            {
                // 12 h = 0.5 d and 1000 L = 1 m3. "?" becomes NaN and the blank line is skipped.
                var idt = Pasted(p, "Table1", "Time\tV\r\nh\tL\r\n0\t1000\r\n\r\n12\t?\r\n");
                Assert.Equal(new[] { 0.0, 0.5 }, idt.Columns[0].Data);
                Assert.Equal(1.0, idt.Columns[1].Data[0], 9);
                Assert.True(double.IsNaN(idt.Columns[1].Data[1]));

                string dir = p.Project.ProjectDataPath;
                idt.WriteCoreTSV(dir);
                Assert.Equal(Path.Combine(dir, "Tank1_Table1.tsv"), idt.Filename);
                // The core file uses native units and full core names, and writes NaN back as "?".
                Assert.Equal(new[] { "Sumo__Time\tSumo__Plant__Tank1__param__V", "0\t1", "0.5\t?" }, File.ReadAllLines(idt.Filename));

                idt.WriteSaveTSV(dir);
                Assert.Equal(Path.Combine(dir, "Save_Tank1_Table1"), idt.SaveFilename);
                // The save file keeps the pasted units and values as they were typed.
                Assert.Equal(new[] { "Time\tV", "h\tL", "0\t1000", "12\t?" }, File.ReadAllLines(idt.SaveFilename));
            }
        }

        [Theory]
        [InlineData("Time\tV", "@ERROR_DATAINPUT_NODATAONCLIPBOARD")]
        [InlineData("Time\nd\n0", "@ERROR_DATAINPUT_NODATAONCLIPBOARD")]
        [InlineData("Day\tV\nd\tm3\n0\t1", "@ERROR_DATAINPUT_FIRSTROWNOTIME")]
        [InlineData("Time\tW\nd\tm3\n0\t1", "@ERROR_DATAINPUT_PARAMETERMISSING W")]
        [InlineData("Time\tV\nd\n0\t1", "@ERROR_DATAINPUT_UNITROW_COUNTMISMATCH")]
        [InlineData("Time\tV\nd\tkg\n0\t1", "@ERROR_DATAINPUT_UNITROW_CONVERSIONERROR m3 -> kg")]
        [InlineData("Time\tV\nd\tm3\n0\t1\n1", "@ERROR_DATAINPUT_DATAROW_COUNTMISMATCH 3")]
        [InlineData("Time\tV\nd\tm3\n", "@ERROR_DATAINPUT_NODATAONCLIPBOARD")]
        [InlineData("Time\tV\nh\tm3\n1\t1", "@ERROR_DATAINPUT_NOZEROTIME")]
        public void Paste_is_refused_with_the_first_problem(string text, string error)
        {
            using (var p = new InputProject())
            {
                var idt = new InputDataTable(p.Project);
                Assert.False(idt.PastedData(text, true, p.Tank));
                Assert.Equal(error, idt.LastError);
            }
        }

        [Fact]
        public void Core_command_carries_interpolation_and_a_cycle_from_zero_and_pairs_load_with_unload()
        {
            using (var p = new InputProject())
            {
                var idt = Pasted(p, "Table1", "Time\tV\nd\tm3\n0\t1\n1\t2");
                idt.Filename = "f.tsv";
                idt.Command = "";
                idt.Interpolation = InterpolationType.Linear;
                idt.Cycle = true;
                idt.CycleStartMs = 5;
                idt.CycleTimeMs = 86400000;
                // Building the command writes cycle start 0 back into CycleStartMs.
                Assert.Equal("loadtsv \"f.tsv\" -interpolation linear -cyclestart 0 -cycletime 86400000 ;", idt.GetCoreCommand());
                Assert.Equal(0, idt.CycleStartMs);
                // Both calls change state: a second load or a second unload is commented out with
                // "#".
                Assert.StartsWith("#loadtsv", idt.GetCoreCommand());
                Assert.Equal("unloadtsv \"f.tsv\";", idt.GetCoreUnloadCommand());
                Assert.Equal("#unloadtsv \"f.tsv\";", idt.GetCoreUnloadCommand());

                idt.Interpolation = InterpolationType.Cubic;
                idt.Cycle = false;
                Assert.Equal("loadtsv \"f.tsv\" -interpolation cubic ;", idt.GetCoreCommand());
                idt.Loaded = false;
                idt.Enabled = false;
                // A table that is neither loaded nor enabled is still written, but commented out.
                Assert.StartsWith("#loadtsv", idt.GetCoreCommand());
            }
        }

        [Fact]
        public void Checker_names_a_parameter_set_by_two_enabled_tables()
        {
            using (var p = new InputProject())
            {
                var t1 = Pasted(p, "Table1", "Time\tV\nd\tm3\n0\t1");
                var t2 = Pasted(p, "Table2", "Time\tV\nd\tm3\n0\t2");
                string n = p.Tank.VisibleName;
                // One line per parameter set by more than one enabled table, naming each table.
                // Disabling one clears it.
                Assert.Equal(n + "..V: " + n + " Table1, " + n + " Table2" + Environment.NewLine, DynamicInputChecker.Check(p.Plant));
                t2.Enabled = false;
                Assert.Equal("", DynamicInputChecker.Check(p.Plant));
            }
        }

        [Fact]
        public void Input_script_for_the_core_writes_each_table_and_its_load_command()
        {
            using (var p = new InputProject())
            {
                var t1 = Pasted(p, "Table1", "Time\tV\nd\tm3\n0\t1\n1\t3");
                t1.Interpolation = InterpolationType.Linear;
                var t2 = Pasted(p, "Table2", "Time\tV\nd\tm3\n0\t2");
                t2.Enabled = false;
                string dir = p.Project.ProjectDataPath;

                var commands = p.Plant.GetInputCommandsForCore(p.Core, SCSType.Initialize, true);
                string script = Path.Combine(dir, "script_" + SCSType.Initialize + ".scs");
                // All commands go into one script run by a single execute. Paths use forward
                // slashes.
                Assert.Equal("execute \"" + script + "\"", Assert.Single(commands));
                string[] lines = File.ReadAllLines(script);
                Assert.Equal("path \"" + dir.Replace('\\', '/') + "/\";", lines[0]);
                Assert.Contains("loadtsv \"" + dir.Replace('\\', '/') + "/Tank1_Table1.tsv\" -interpolation linear ;", lines);
                // The disabled table is still written and listed, with its load commented out.
                Assert.Contains("#loadtsv \"" + dir.Replace('\\', '/') + "/Tank1_Table2.tsv\" ;", lines);
                Assert.True(File.Exists(Path.Combine(dir, "Tank1_Table2.tsv")));
                Assert.True(t1.Loaded);
            }
        }

        [Fact]
        public void Time_in_days_takes_the_unit_that_the_system_code_gives_it()
        {
            var conv = new UnitConverter();
            conv.Add("d", "SI", "h", 24);
            conv.CurrentUnitSystem = "SI";
            Assert.Equal("h", conv.GetCurrentUnitForInCodeUnit("d"));
            // "!!SystemDefault!!" takes the current system's unit for days: 1 d = 24 h.
            Assert.Equal(24.0, conv.FromNative(1, "!!SystemDefault!!", "d"));
        }
    }
}
