using System.IO;
using System.Linq;
using System.Reflection;
using Sumo.Logic.Plants;
using Sumo.Plugins;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Xunit;

namespace Program.Tests.Inputs
{
    /// <summary>
    /// The database plug-in's import (Advanced > Database > Import) of a scenario's input*.tsv,
    /// file by file as its menu handler reads them, on the tank project with its model loaded.
    /// </summary>
    [Collection("Engine")]
    public class DatabaseImportTests
    {
        private static void Import(InputProject p, string text)
        {
            // The plug-in is found by its type name in the loaded plug-in list.
            var plugin = PluginList.Plugins.First(x => x.GetType().Name == "PRITAVIKMain");
            plugin.Init(p.Project);
            // the unit's parameters as a build leaves them
            p.Project.Environment.UnitExpander.UpdateUnitParameters(p.Plant, p.Tank);
            string file = Path.Combine(p.Project.ProjectDataPath, "input1.tsv");
            File.WriteAllText(file, text);
            // The menu handler's private reader is invoked for the one file, as that handler reads
            // each file.
            plugin.GetType().GetMethod("ReadInputFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, new object[] { file });
        }

        [Fact]
        public void Header_without_separator_is_reported_by_its_column_and_stops_the_file()
        {
            using (var p = new InputProject())
            {
                // The header error text is set to its second argument alone, so the broadcast
                // message is exactly the column reported.
                LanguageSupport.Instance().Dict[LanguageSupport.Instance().CurrentLanguage]["@ERROR_DATABASE_INVALIDHEADER"] = "\\2";
                string message = null;
                TextBroadcaster.BroadcastingMsg.RegisterProject((s, e) => message = e.Message.Message);
                // "V" lacks the unit prefix that "Tank..V" has. The file stops there and no input
                // table is added.
                Import(p, "Time\tTank..V\tV\nd\tm3\tm3\n0\t5\t5\n");
                Assert.Equal("V", message);
                Assert.Empty(p.Plant.Plantwide.InputData);
            }
        }

        [Fact]
        public void Imported_time_series_is_written_again_at_the_cold_start_and_drives_its_parameter()
        {
            using (var p = new InputProject())
            {
                Import(p, "Time\tTank..V\nd\tm3\n0\t5\n1\t7\n");
                // the Simulate panel's cold start
                p.Plant.GetInputCommandsForCore(p.Core, SCSType.Initialize, true).ForEach(c => p.Core.CSumo_Command_Send(c));
                p.Plant.GetInputCommandsForCore(p.Core, SCSType.ColdStart, false).ForEach(c => p.Core.CSumo_Command_Send(c));
                InputDataTable table = Assert.Single(p.Plant.Plantwide.InputData);
                Assert.Equal(new[] { "Sumo__Time\tSumo__Plant__Tank1__param__V", "0\t5", "1\t7" }, File.ReadAllLines(table.Filename));
                // One day in one-day steps. The parameter reaches 7, the table's value at day 1.
                p.Engine.Start(86400000, 86400000);
                p.WaitForValue("Sumo__Plant__Tank1__param__V", 7);
            }
        }
    }
}
