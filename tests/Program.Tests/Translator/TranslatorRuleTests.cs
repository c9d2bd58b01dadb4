/*
 * Checks single translator rules. The first facts read a table's type and name from the row above
 * its header and keep source code that is already loaded when the first table is read. Others
 * group sheet cells by header row and rewrite a power of a function call. The last fact covers the
 * errors CreateFromExe gives when the process code cannot be located or is incomplete. Every
 * reader shares the fixed cache folder from CacheDir.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProcessCodeReader;
using ProcessCodeTranslator;
using Utl;
using Xunit;

namespace Program.Tests.Translator
{
    public class TranslatorRuleTests
    {
        /// <summary>
        /// Unlike NewTempDir, this gives one fixed folder that is shared across facts and runs.
        /// </summary>
        private static string CacheDir => Path.Combine(Path.GetTempPath(), "p001-cache");

        [Fact]
        public void Table_name_type_and_info_come_from_the_row_above_the_header()
        {
            var table = new TestSourceCodeParser().GetFirstTable(TranslatorData.Plant, "Unit", CacheDir, "");

            // $type and $name are header properties, read from the row above the header, not from
            // any data line.
            Assert.Equal("Instance", table.Header.GetProperty("$type"));
            Assert.Equal("Plant", table.Header.GetProperty("$name"));
            var line = Assert.Single(table.GetCodeLines());
            Assert.Equal("Plant1", line.GetProperty("Symbol"));
            Assert.Equal("tank", line.GetProperty("Class"));
        }

        [Fact]
        public void Reading_the_first_table_keeps_the_source_code_already_loaded()
        {
            var processCode = new ProcessCode(null, false, CacheDir, "");
            // The source is loaded before GetFirstTable, so the fact can check that GetFirstTable
            // does not replace it.
            processCode.GetSourceCode(TranslatorData.Plant);

            processCode.GetFirstTable(TranslatorData.Plant, "Unit");

            var line = Assert.Single(processCode.GetSourceCode(TranslatorData.Plant).GetCode("Unit"));
            Assert.Equal("Plant1", line.GetProperty("Symbol"));
        }

        [Fact]
        public void Cells_group_by_header_row_and_the_name_row_of_a_later_table_is_left_out()
        {
            // Table 1: name row 1, header row 2, data rows 3-4. Table 2: name row 6, header row 7.
            var cells = new List<ISumoCell>
            {
                SumoCell.Create(1, 2, "First"),
                SumoCell.Create(2, 1, "Symbol"), SumoCell.Create(2, 2, "Name"),
                SumoCell.Create(3, 1, "a"), SumoCell.Create(4, 1, "b"),
                SumoCell.Create(6, 2, "Second"),
                SumoCell.Create(7, 1, "Symbol"), SumoCell.Create(7, 2, "Name"),
                SumoCell.Create(8, 1, "c"),
            };

            var groups = new TestSourceCodeParser().GetTableCells(cells);

            // Key -1 collects the cells that belong to no table body, here the two name rows 1 and
            // 6. Every other key is a header row.
            Assert.Equal(new[] { -1, 2, 7 }, groups.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 1, 6 }, groups[-1].Select(c => c.Row));
            // Row 2 appears twice because it has two header cells. Rows 3 and 4 appear once each,
            // since only column 1 is filled.
            Assert.Equal(new[] { 2, 2, 3, 4 }, groups[2].Select(c => c.Row));
            // The name row 6 sits just above header 7 but goes to -1, not to this group.
            Assert.Equal(new[] { 7, 7, 8 }, groups[7].Select(c => c.Row));
        }

        [Fact]
        public void A_power_of_a_function_call_keeps_the_function_name_inside_pow()
        {
            var code = new SumoCode();
            code.SetProperty("Expression", "exp(x)^2");

            new PreProcessor(new Dictionary<string, string>()).ExecuteOn(code, "Expression");

            // The whole call, name included, becomes the first pow argument: exp(x)^2 turns into
            // pow(exp(x),2).
            Assert.Equal("pow(exp(x),2)", code.GetProperty("Expression"));
        }

        [Fact]
        public void Missing_process_code_gives_the_codes_errors()
        {
            // A plant file with no grandparent folder has no process-code root.
            var (none, pathError) = ProcessCodeTranslator.Translator.CreateFromExe("/plant.xlsx", null, null, false, CacheDir, "");
            Assert.Null(none);
            Assert.Contains("cannot be determined from: /plant.xlsx", pathError.Error());

            // A class that no search path holds.
            var badClass = Assert.Throws<GUIFriendlyException>(
                () => ProcessCodeTranslator.Translator.CreateFromExe(TranslatorData.BadClassPlant, null, null, false, CacheDir, ""));
            // Data[ExDataKey.File] holds the missing name without its folder or extension.
            Assert.Equal("nosuchunit", badClass.Data[ExDataKey.File]);

            // A process-code tree without System files/systemcode.xlsx.
            var instances = Path.Combine(TranslatorData.NewTempDir(), "Plant instances");
            Directory.CreateDirectory(instances);
            // Only plant.xlsx is copied into a fresh Plant instances folder, so the tree has no
            // System files folder.
            var plant = Path.Combine(instances, "plant.xlsx");
            File.Copy(TranslatorData.Plant, plant);
            var noSystemCode = Assert.Throws<GUIFriendlyException>(
                () => ProcessCodeTranslator.Translator.CreateFromExe(plant, null, null, false, CacheDir, ""));
            Assert.Equal("systemcode", noSystemCode.Data[ExDataKey.File]);
        }
    }
}
