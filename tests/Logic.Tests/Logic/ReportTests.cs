using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Sumo.Logic.Projects;
using Sumo.Support.Reporting;
using Xunit;

namespace Program.Tests.Logic
{
    /// <summary>
    /// The Excel report is built from the shipped template: parameter tables repeat a part sheet
    /// per table (default and changed rows), and chart tables spread their ordered columns.
    /// </summary>
    public class ReportTests
    {
        private static readonly string Template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Logic", "reporttemplate.xlsx");

        /// <summary>
        /// Fills a row in the order of table.Columns, giving every column a cell; columns past the
        /// given values get "". With the five Kinetic columns, ("mu", "6") gives mu, 6, "", "", "".
        /// </summary>
        private static FillingRow Row(FillingTable table, params string[] values)
        {
            var row = new FillingRow();
            int i = 0;
            foreach (FillingColumn col in table.Columns.Values)
                row.Cells[col] = i < values.Length ? values[i++] : "";
            return row;
        }

        [Fact]
        public void ReportIsWrittenFromTemplate()
        {
            // A unique temp name per run, so parallel runs never share a file; the finally block
            // deletes it.
            string file = Path.Combine(Path.GetTempPath(), "sumoreport_" + Guid.NewGuid().ToString("N") + ".xlsx");
            var report = new ReportProject(Template);
            report.Begin(file);

            var model = new SheetFillingInfo();
            model.Labels["Name"] = "ASM1";
            var kinetic = new FillingTable("Kinetic");
            foreach (string key in new[] { "Symbol", "Value", "Name", "Unit", "Comment" })
                kinetic.Columns.Add(key, new FillingColumn(key, key));
            // The child table reuses the parent's FillingColumn objects, so cells keyed by column
            // resolve the same in both tables.
            var changed = new FillingTable("Kinetic");
            foreach (var kv in kinetic.Columns) changed.Columns.Add(kv.Key, kv.Value);
            kinetic.ChildTables["Alternate"] = changed;
            kinetic.Rows.Add(Row(kinetic, "mu", "6"));
            changed.Rows.Add(Row(changed, "b", "0.62"));
            model.Tables["Kinetic"] = kinetic;
            model.TableGroups["Parameters"] = new List<string> { "Kinetic" };
            report.ReportMaker.AddDataToSheet(report.ReportMaker.CreateSheet("Model"), 1, "model", model);

            var chart = new SheetFillingInfo();
            var data = new FillingTable("Effluent");
            for (int i = 0; i < 3; i++)
            {
                var col = new FillingColumn("h" + i, "col" + i);
                data.Columns.Add(col.Key, col);
                data.OrderedColumns.Add(col);
            }
            data.Rows.Add(Row(data, "0", "1", "2"));
            chart.Tables["Dynamic"] = data;
            report.ReportMaker.AddDataToSheet(report.ReportMaker.CreateSheet("Table"), 1, "table", chart);
            // Close before Dispose so the package is finished before the file is opened again
            // below.
            report.Close();
            report.Dispose();

            try
            {
                using (var doc = SpreadsheetDocument.Open(file, false))
                {
                    var sheets = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToList();
                    Assert.Equal(new[] { "Model", "Table" }, sheets.Select(s => s.Name.Value));
                    Func<int, string> dump = n => string.Join(";", ((WorksheetPart)doc.WorkbookPart.GetPartById(sheets[n].Id)).Worksheet
                        .Descendants<Row>().Select(r => string.Join("|", r.Elements<Cell>().Select(c => c.InnerText))));
                    // The header comes out Symbol|Name|Value though the columns were added Symbol,
                    // Value, Name, so the template fixes the order. The changed row follows the
                    // default row.
                    Assert.Equal("Model|ASM1;Kinetic;Symbol|Name|Value|Unit|Comment;mu||6||;b||0.62||", dump(0));
                    // Ordered columns spread across one header row holding the first constructor
                    // argument of each column.
                    Assert.Equal("Effluent;h0|h1|h2;0|1|2", dump(1));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TwoImagesOnOneSheetShareOneDrawing()
        {
            string file = Path.Combine(Path.GetTempPath(), "sumoreport_" + Guid.NewGuid().ToString("N") + ".xlsx");
            string png = Path.Combine(Path.GetTempPath(), "sumoreport_" + Guid.NewGuid().ToString("N") + ".png");
            // A 4x4 PNG is enough to be embedded; the same file backs both images.
            using (var bm = new System.Drawing.Bitmap(4, 4))
                bm.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var report = new ReportProject(Template);
            report.Begin(file);
            Sheet sheet = report.ReportMaker.CreateSheet("Charts");
            report.ReportMaker.AddImageToSheet(sheet, 0, 0, new FillingImage(png, "first", "first"));
            report.ReportMaker.AddImageToSheet(sheet, 10, 0, new FillingImage(png, "second", "second"));
            report.Close();
            report.Dispose();

            try
            {
                using (var doc = SpreadsheetDocument.Open(file, false))
                {
                    var part = (WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().First().Id);
                    // Both images must go into the one drawing part, which then holds one anchor
                    // per image.
                    Assert.Single(part.Worksheet.Elements<Drawing>());
                    Assert.Equal(2, part.DrawingsPart.WorksheetDrawing.ChildElements.Count);
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(png);
            }
        }
    }
}
