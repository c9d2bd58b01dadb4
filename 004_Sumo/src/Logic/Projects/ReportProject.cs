/*
 * Builds a spreadsheet report of a simulation project from an Excel template, one worksheet per
 * topic: a project overview with a plant image, the notes, the modified parameters, each output
 * chart or table, the global model and every process unit. Callers use Begin to create the
 * ReportMaker for a target file, then Write, then Close, and dispose the object to release the
 * template. Each Write* method fills a SheetFillingInfo with labels, images and FillingTables,
 * asks GetTabNameForString for a unique sheet name, and passes the data to
 * ReportMaker.AddDataToSheet with a template section name. Images are rendered with GDI+ into PNG
 * files in the project data folder, handed to the sheet by path, and deleted once the sheet is
 * filled. Chart sizes and the heavy-load switch come from INI settings read in Write and shared by
 * the chart writers through fields.
 */
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;

namespace Sumo.Logic.Projects;

/// <summary>
/// Owns one Excel template for its whole lifetime and a fresh ReportMaker per Begin call; the
/// tab-name counter is reset on each Begin so sheet names are unique within one workbook.
/// </summary>
internal class ReportProject : IDisposable
{

    /// <summary>
    /// Selects how ExportPlantImage sizes its bitmap: from the plant bounds, as a fixed square, or
    /// at four times the base scale.
    /// </summary>
    public enum PlantImageType
    {
        /// <summary>
        /// Bitmap sized to the plant bounds at scale 1, reduced only if maxdimension forces it.
        /// </summary>
        Normal,
        /// <summary>
        /// Square maxdimension-by-maxdimension bitmap with the scaled plant centred in it; needs a
        /// positive maxdimension to create the bitmap.
        /// </summary>
        Box,
        /// <summary>
        /// Starts from scale 4 before the maxdimension limit is applied.
        /// </summary>
        HighRes
    }
    /// <summary>
    /// Created by Begin and set to null by Close, so every Write* method must run between those two
    /// calls.
    /// </summary>
    public ReportMaker ReportMaker { get; set; }
    /// <summary>
    /// Maps a lower-cased, sanitised sheet title to how many sheets have already used it, so
    /// repeated titles get a numbered suffix.
    /// </summary>
    private Dictionary<string, int> _tabnumbers = new Dictionary<string, int>();
    /// <summary>
    /// Loaded once in the constructor, shared by every ReportMaker created in Begin, and released
    /// by Dispose.
    /// </summary>
    private ExcelTemplate _template;

    /// <summary>
    /// Opens the template file right away; the object must be disposed to release it.
    /// </summary>
    public ReportProject(string templatefile)
    {
        _template = new ExcelTemplate(templatefile);

    }
    /// <summary>
    /// Paints every visible process unit and pipe of the plant into one PNG at path, with the
    /// transform chosen so the plant bounds land inside the bitmap.
    /// </summary>
    public static void ExportPlantImage(BasicProject project, string path, bool shownames = true, int maxdimension = 0, PlantImageType pit = PlantImageType.Normal)
    {
        // Plant bounds in drawing coordinates; their Left and Top are later translated to the
        // origin so nothing is painted at negative pixels.
        RectangleF rec = project.Plant.GetPlantBoundaries();
        // HighRes starts at scale 4; the other types start at 1.
        float scale = pit == PlantImageType.HighRes ? 4 : 1;
        float w = rec.Width;
        float h = rec.Height;
        // Each check lowers the scale so that side fits within maxdimension. Example: w=2000,
        // h=500, maxdimension=1000, HighRes gives 8000 > 1000, so scale becomes 0.5 and the height
        // of 250 already fits.
        if (maxdimension > 0)
        {
            if (w * scale > maxdimension)
            {
                scale = maxdimension / w;
            }
            if (h * scale > maxdimension)
            {
                scale = maxdimension / h;
            }
        }


        // This global setting stays on while units and pipes are painted and is switched back off
        // at the end of the method.
        SumoSettings.WorkingTableSettings.UseEMFImages = true;
        Bitmap img = null;
        // Box always uses a square canvas of maxdimension; the other types use the scaled bounds,
        // truncated to whole pixels.
        if (pit == PlantImageType.Box)
        {
            img = new Bitmap(maxdimension, maxdimension);
        }
        else
        {
            img = new Bitmap((int)(w * scale), (int)(h * scale));
        }
        Graphics gr = Graphics.FromImage(img);
        // Without names the background is not filled, so a new GDI+ bitmap stays transparent.
        if (shownames)
        {
            gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);
        }
        // GDI+ prepends each transform, so points run through them in reverse call order: shift by
        // the bounds corner, centre on the origin, scale, then move to the middle of the square.
        // The plant's centre therefore lands at (maxdimension/2, maxdimension/2).
        if (pit == PlantImageType.Box)
        {
            gr.TranslateTransform(maxdimension * 0.5f, maxdimension * 0.5f);
            gr.ScaleTransform(scale, scale);
            gr.TranslateTransform(-w * 0.5f, -h * 0.5f);
            gr.TranslateTransform(-rec.Left, -rec.Top);
        }
        else
        {
            // Points are shifted by the bounds corner and then scaled, which puts the top-left of
            // the bounds at pixel (0,0).
            gr.ScaleTransform(scale, scale);
            gr.TranslateTransform(-rec.Left, -rec.Top);
        }
        gr.SmoothingMode = SmoothingMode.AntiAlias;
        float linewidth = 1;
        foreach (ProcUnit pu in project.Plant.Units.Values)
        {
            // Units with a negative identifier and pipe-type units are skipped here; SpecAngles is
            // reset to 0 on each painted unit itself, not on a copy, before it is drawn.
            if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu))
            {
                pu.SpecAngles = 0;
                pu.Paint(gr, linewidth, pu.ShowName && shownames);
            }
        }

        // All pipes are drawn before any pipe name, so later pipe lines cannot cover the names.
        foreach (Pipe pipe in project.Plant.Pipes.Values)
        {
            pipe.Paint(gr, linewidth, true);
        }
        foreach (Pipe pipe in project.Plant.Pipes.Values)
        {
            if (pipe.ShowName && shownames)
            {
                pipe.PaintName(gr, linewidth, null);
            }
        }
        // The image is saved before its Graphics is disposed; the EMF setting is reset only once
        // painting has finished.
        img.Save(path);
        img.Dispose();
        gr.Dispose();
        SumoSettings.WorkingTableSettings.UseEMFImages = false;
    }
    /// <summary>
    /// Renders one unit at double size with its name and marks into a PNG. The bitmap is one pixel
    /// wider and taller than twice the unit size so the outline on the far edge is not clipped.
    /// </summary>
    private void ExportPUImage(ProcUnit pu, string path)
    {
        Bitmap img = new Bitmap((int)pu.Size.Width * 2 + 1, (int)pu.Size.Height * 2 + 1);
        Graphics gr = Graphics.FromImage(img);
        ProcUnit.PUPaintOptions options = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
        // A unit that is not working is drawn with the Errorous flag added to the base options.
        if (!pu.IsWorking())
        {
            options |= ProcUnit.PUPaintOptions.Errorous;
        }
        // The centre point is (Width, Height) in bitmap pixels, the middle of the doubled canvas.
        pu.PaintRec(gr, pu.Size.Width * 2 * 0.5f, pu.Size.Height * 2 * 0.5f, pu.Size.Width * 2, pu.Size.Height * 2, 2, options);
        img.Save(path);
        img.Dispose();
        gr.Dispose();
    }

    /// <summary>
    /// Writes an output table tab to its own sheet, using column 0 for the symbol, then one column
    /// per chart column, then the unit.
    /// </summary>
    private void WriteOutputSetupTable(TableTab tab)
    {
        if (tab == null)
        {
            return;
        }

        // The "Dynamic" key is the table slot that the "table" template section reads.
        SheetFillingInfo info = new SheetFillingInfo();
        FillingTable table = new FillingTable(tab.Text);
        info.Tables["Dynamic"] = table;

        FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
        table.Columns.Add("Symbol", col_symbol);
        table.OrderedColumns.Add(col_symbol);


        // Keys "col0", "col1", … follow chart-column order; OrderedColumns holds Symbol at index
        // 0, so chart column k sits at index k+1.
        int i = 0;
        foreach (var col in tab.Chart.Columns)
        {
            FillingColumn col_desc = new FillingColumn(col.Title, "col" + i);
            table.Columns.Add("col" + i, col_desc);
            table.OrderedColumns.Add(col_desc);
            i++;
        }

        FillingColumn col_unit = new FillingColumn("Unit", "Unit");
        table.Columns.Add("Unit", col_unit);
        table.OrderedColumns.Add(col_unit);


        // EmptyFormatter is passed with the master converter so the descriptors produce display
        // strings for each cell.
        EmptyFormatter empty = new EmptyFormatter();
        foreach (var row in tab.Chart.Rows)
        {
            FillingRow dat = new FillingRow();

            dat.Cells[col_symbol] = Sumo.GUI.Basic.TableViews.OutputDescriptors.SymbolDescriptor.Instance.GetStringValue(row, empty, UnitConverter.MasterInstance);

            dat.Cells[col_unit] = Sumo.GUI.Basic.TableViews.OutputDescriptors.UnitDescriptor.Instance.GetStringValue(row, empty, UnitConverter.MasterInstance);

            // Starts at 1 to step over the Symbol column in OrderedColumns. With three chart
            // columns the values go to indices 1–3 and the Unit column stays at index 4.
            i = 1;
            foreach (var col in tab.Chart.Columns)
            {

                dat.Cells[table.OrderedColumns[i]] = col.GetStringValue(row, empty, UnitConverter.MasterInstance);
                i++;
            }

            table.Rows.Add(dat);
        }

        // Sheet names pass through GetTabNameForString so titles that repeat or contain reserved
        // characters still produce a valid, unique sheet.
        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
        ReportMaker.AddDataToSheet(sheet, 1, "table", info);


    }
    /// <summary>
    /// Writes a pie chart tab as a PNG with its legend on the right, plus a Symbol/Value/Unit table
    /// of the slices, and removes the temporary image afterwards.
    /// </summary>
    private void WriteOutputSetupPieChart(BasicProject project, PieChartTab tab)
    {
        if (tab == null)
        {
            return;
        }

        // Every chart writer uses this same file name, so each one deletes it at the end before
        // the next chart is rendered.
        string chartfile = System.IO.Path.Combine(project.ProjectDataPath, "chart.png");
        // This 800×600 bitmap only supplies a Graphics for measuring the legend; it is disposed
        // before the real image is created.
        Bitmap img = new Bitmap(800, 600);
        Graphics gr = Graphics.FromImage(img);
        List<ILegendRow> lrows = tab.Chart.Chart.Legend.GetRows();
        SizeF lsize = tab.Chart.Chart.Legend.Size(gr, lrows);
        gr.Dispose();
        img.Dispose();


        // Final width is the configured chart width plus the measured legend width plus one pixel.
        // Example: _chartwidth=600 and a legend 140.6 wide give 741 pixels.
        img = new Bitmap(_chartwidth + (int)lsize.Width + 1, _chartheight);
        gr = Graphics.FromImage(img);
        gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);
        // The chart's own size is saved, set to the report size for painting, and restored, so the
        // on-screen chart keeps its layout.
        float w = tab.Chart.Chart.Width;
        float h = tab.Chart.Chart.Height;
        tab.Chart.Chart.Width = _chartwidth;
        tab.Chart.Chart.Height = _chartheight;
        tab.Chart.Chart.Paint(gr, 0, 0);
        tab.Chart.Chart.Legend.Paint(gr, _chartwidth, 0, lsize, lrows);
        tab.Chart.Chart.Width = w;
        tab.Chart.Chart.Height = h;


        img.Save(chartfile);
        img.Dispose();
        gr.Dispose();

        SheetFillingInfo info = new SheetFillingInfo();

        FillingTable table = new FillingTable(tab.Text);

        info.Images["Chart"] = new FillingImage(chartfile, tab.Text, tab.Text);
        info.Tables["Data"] = table;

        FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
        table.Columns.Add(col_symbol.Key, col_symbol);

        FillingColumn col_val = new FillingColumn("Value", "Value");
        table.Columns.Add(col_val.Key, col_val);

        FillingColumn col_unit = new FillingColumn("Unit", "Unit");
        table.Columns.Add(col_unit.Key, col_unit);


        foreach (var data in tab.Chart.Chart.Data)
        {
            FillingRow row = new FillingRow();
            row.Cells[col_symbol] = data.FormattedName;
            // Values are converted from native units only when the slice has a conversion;
            // otherwise the raw value is written.
            row.Cells[col_val] = SumoConverter.ToString(data.UnitConversion == null ? data.Value : data.UnitConversion.ConvertFromNative(data.Value));
            // A missing conversion or the unit name "?" both produce an empty unit cell.
            row.Cells[col_unit] = data.UnitConversion == null || data.UnitConversion.UnitName == "?" ? "" : data.UnitConversion.UnitName;
            table.Rows.Add(row);
        }

        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
        ReportMaker.AddDataToSheet(sheet, 1, "piechart", info);




        // Runs after AddDataToSheet, which has received the image path; the file must exist until
        // that call returns.
        SumoFileHandler.Delete(chartfile);

    }
    /// <summary>
    /// Writes a Sankey chart as a PNG of its units and pipes at the chart's own size, plus a table
    /// of one value per pipe.
    /// </summary>
    private void WriteOutputSetupSankey(BasicProject project, SankeyTab tab)
    {
        if (tab == null)
        {
            return;
        }

        string chartfile = System.IO.Path.Combine(project.ProjectDataPath, "chart.png");
        Bitmap img = new Bitmap(800, 600);
        Graphics gr = Graphics.FromImage(img);

        gr.Dispose();
        img.Dispose();

        // Unlike the other charts, the bitmap uses the chart's Width and Height rather than the
        // configured report size, and there is no legend.
        img = new Bitmap(tab.Chart.Width, tab.Chart.Height);
        gr = Graphics.FromImage(img);
        gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);


        tab.Chart.paintUnitsAndPipes(gr);

        img.Save(chartfile);
        img.Dispose();
        gr.Dispose();

        SheetFillingInfo info = new SheetFillingInfo();

        FillingTable table = new FillingTable(tab.Text);

        info.Images["Chart"] = new FillingImage(chartfile, tab.Text, tab.Text);
        info.Tables["Data"] = table;

        FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
        table.Columns.Add(col_symbol.Key, col_symbol);

        FillingColumn col_val = new FillingColumn("Value", "Value");
        table.Columns.Add(col_val.Key, col_val);

        FillingColumn col_unit = new FillingColumn("Unit", "Unit");
        table.Columns.Add(col_unit.Key, col_unit);

        // The pipe data is read inside the chart's DataLock so the dictionary is not changed while
        // it is enumerated.
        tab.Chart.DataLock.Protect(() =>
        {
            foreach (KeyValuePair<Pipe, SankeyPipeData> k in tab.Chart.PipeData)
            {
                FillingRow row = new FillingRow();
                row.Cells[col_symbol] = k.Key.VisibleName;
                // Values stay in native units; every row shows the chart-wide MUnit string as its
                // unit.
                row.Cells[col_val] = SumoConverter.ToString(k.Value.NativeValue);
                row.Cells[col_unit] = tab.Chart.MUnit;
                table.Rows.Add(row);
            }
        });

        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
        // The "piechart" template section is reused, since this sheet has the same
        // chart-plus-table layout.
        ReportMaker.AddDataToSheet(sheet, 1, "piechart", info);




        SumoFileHandler.Delete(chartfile);

    }

    /// <summary>
    /// Merges the time lines of a chart into one table: column 0 is the X value and each line gets
    /// its own column, with a leading row of unit names. Rows come out in ascending X only if each
    /// line's points are already sorted by X.
    /// </summary>
    private void FillingData(Sumo.GUI.Charts.Timecharts.CustomCharts.TimeChart chart, SheetFillingInfo info, string tabletitle)
    {

        // One cursor per time line into that line's linked list of points; a null entry means the
        // line has no more points.
        PointDListNode[] points = new PointDListNode[chart.TimeLines.Count];
        double tval, val;
        FillingTable table = new FillingTable(tabletitle); ;
        info.Tables["Dynamic"] = table;

        bool started = true;
        int i = 0;
        string s = chart.XAxle;
        FillingColumn fc = new FillingColumn(s, "time");
        table.Columns.Add("time", fc);
        table.OrderedColumns.Add(fc);



        // The first data row holds units rather than values; a missing conversion or the name "?"
        // becomes an empty cell.
        FillingRow unitrow = new FillingRow();
        if (chart.XAxleConversion != null && chart.XAxleConversion.UnitName != "?")
        {
            unitrow.Cells[fc] = chart.XAxleConversion.UnitName;
        }
        else
        {
            unitrow.Cells[fc] = "";
        }
        foreach (TimeLine tl in chart.TimeLines)
        {
            // Each cursor starts at the head of its line; columns "col0"… follow TimeLines order,
            // so line i is OrderedColumns[i + 1].
            points[i] = tl.Points.start;

            s = tl.FormattedName;
            s = string.Format("{0}", s);
            FillingColumn fcol = new FillingColumn(s, "col" + i);
            if (tl.UnitConversion != null && tl.UnitConversion.UnitName != "?")
            {
                unitrow.Cells[fcol] = tl.UnitConversion.UnitName;
            }
            else
            {
                unitrow.Cells[fcol] = "";
            }
            table.Columns.Add("col" + i, fcol);
            table.OrderedColumns.Add(fcol);

            i++;
        }
        table.Rows.Add(unitrow);



        // Each pass finds the smallest X among the current cursors, writes one row for it, and
        // advances only the cursors sitting at that X. When every cursor is null, the loop stops.
        while (started)
        {
            started = false;
            // Starts at +∞ so any point's X replaces it; started records whether any cursor is
            // still live.
            tval = double.PositiveInfinity;
            for (i = 0; i < points.Length; i++)
            {
                if (points[i] != null)
                {
                    started = true;
                    if (tval > points[i].value.X)
                    {
                        tval = points[i].value.X;
                    }
                }
            }
            if (!started)
            {
                break;
            }
            FillingRow row = new FillingRow();
            double convval = chart.XAxleConversion == null ? tval : chart.XAxleConversion.ConvertFromNative(tval);
            row.Cells[fc] = SumoConverter.ToString(convval);
            for (i = 0; i < points.Length; i++)
            {
                // A line whose next point lies later than tval gets a blank cell in this row.
                // Example: line A at X=0,1 and line B at X=0,2 give rows 0:(a0,b0), 1:(a1,""),
                // 2:("",b2).
                if (points[i] == null || points[i].value.X > tval)
                {
                    row.Cells[table.OrderedColumns[i + 1]] = "";
                }
                else
                {
                    val = chart.TimeLines[i].UnitConversion != null ?
                        chart.TimeLines[i].UnitConversion.ConvertFromNative(points[i].value.Y) : points[i].value.Y;
                    row.Cells[table.OrderedColumns[i + 1]] = SumoConverter.ToString(val);
                    // Only cursors that contributed a value move on, which keeps each point in
                    // exactly one row.
                    points[i] = points[i].next;
                }
            }
            table.Rows.Add(row);
        }

    }

    /// <summary>
    /// Writes a table as tab-separated text: a header line of column headers, then one line per
    /// row, cells in OrderedColumns order.
    /// </summary>
    private void WriteFillingTableToTSV(string path, FillingTable table)
    {
        StreamWriter writer = new StreamWriter(path);
        bool first = true;
        // The first flag puts a tab before every column except the first, so lines have no leading
        // or trailing tab.
        foreach (var column in table.OrderedColumns)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                writer.Write("\t");
            }
            writer.Write(column.Header);
        }
        writer.WriteLine();
        // Rows include the unit row that FillingData places first.
        foreach (var row in table.Rows)
        {
            first = true;
            foreach (var column in table.OrderedColumns)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    writer.Write("\t");
                }
                writer.Write(row.Cells[column]);
            }
            writer.WriteLine();
        }
        writer.Close();
    }
    /// <summary>
    /// Writes a time chart tab as a PNG with legend plus its merged data table; in heavy-load mode
    /// the data goes to a TSV file beside the workbook and the sheet only names that file.
    /// </summary>
    private void WriteOutputSetupTimechart(BasicProject project, TimeChartTab tab, bool heavyload)
    {
        if (tab == null)
        {
            return;
        }
        string chartfile = System.IO.Path.Combine(project.ProjectDataPath, "chart.png");
        Bitmap img = new Bitmap(800, 600);
        Graphics gr = Graphics.FromImage(img);
        List<ILegendRow> lrows = tab.Chart.Chart.Legend.GetRows();
        SizeF lsize = tab.Chart.Chart.Legend.Size(gr, lrows);
        gr.Dispose();
        img.Dispose();


        img = new Bitmap(_chartwidth + (int)lsize.Width + 1, _chartheight);
        gr = Graphics.FromImage(img);
        gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);
        float w = tab.Chart.Chart.Width;
        float h = tab.Chart.Chart.Height;
        tab.Chart.Chart.Width = _chartwidth;
        tab.Chart.Chart.Height = _chartheight;
        // Fast is turned off before painting the report image.
        tab.Chart.Chart.Fast = false;
        tab.Chart.Chart.Paint(gr, 0, 0);
        tab.Chart.Chart.Legend.Paint(gr, _chartwidth, 0, lsize, lrows);
        tab.Chart.Chart.Width = w;
        tab.Chart.Chart.Height = h;
        tab.Chart.Chart.Fast = false;


        img.Save(chartfile);
        img.Dispose();
        gr.Dispose();

        SheetFillingInfo info = new SheetFillingInfo();


        // Fills info.Tables["Dynamic"], which the heavy-load branch below reads back.
        FillingData(tab.Chart.Chart, info, tab.Text);


        info.Images["Chart"] = new FillingImage(chartfile, tab.Text, tab.Text);

        string s = GetTabNameForString(tab.Text);
        // Heavy load replaces the data table with an empty two-column table whose second header is
        // the TSV path, then writes the full table to that path.
        if (heavyload)
        {
            FillingTable iTable = info.Tables["Dynamic"];
            FillingTable oTable = new FillingTable(tab.Text);
            info.Tables["Dynamic"] = oTable;
            FillingColumn col0 = new FillingColumn("File", "time");
            oTable.Columns.Add("time", col0);
            oTable.OrderedColumns.Add(col0);

            // The TSV name comes from the workbook name. Example: "report.xlsx" with sheet name
            // "Flow" gives "report_Flow.tsv".
            string textfile = ReportMaker.FileName.Replace(".xlsx", string.Format("_{0}.tsv", s));
            FillingColumn col1 = new FillingColumn(textfile, "col0");
            oTable.Columns.Add("col" + 0, col1);
            oTable.OrderedColumns.Add(col1);

            WriteFillingTableToTSV(textfile, iTable);
        }
        Sheet sheet = ReportMaker.CreateSheet(s);
        ReportMaker.AddDataToSheet(sheet, 1, "chart", info);


        SumoFileHandler.Delete(chartfile);

    }
    /// <summary>
    /// Same steps as the time-chart overload, applied to an XY chart tab whose chart also carries
    /// time lines.
    /// </summary>
    private void WriteOutputSetupTimechart(BasicProject project, XYChartTab tab, bool heavyload)
    {
        if (tab == null)
        {
            return;
        }
        string chartfile = System.IO.Path.Combine(project.ProjectDataPath, "chart.png");
        Bitmap img = new Bitmap(800, 600);
        Graphics gr = Graphics.FromImage(img);
        List<ILegendRow> lrows = tab.Chart.Chart.Legend.GetRows();
        SizeF lsize = tab.Chart.Chart.Legend.Size(gr, lrows);
        gr.Dispose();
        img.Dispose();


        img = new Bitmap(_chartwidth + (int)lsize.Width + 1, _chartheight);
        gr = Graphics.FromImage(img);
        gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);
        float w = tab.Chart.Chart.Width;
        float h = tab.Chart.Chart.Height;
        tab.Chart.Chart.Width = _chartwidth;
        tab.Chart.Chart.Height = _chartheight;
        tab.Chart.Chart.Fast = false;
        tab.Chart.Chart.Paint(gr, 0, 0); ;
        tab.Chart.Chart.Legend.Paint(gr, _chartwidth, 0, lsize, lrows);
        tab.Chart.Chart.Width = w;
        tab.Chart.Chart.Height = h;
        tab.Chart.Chart.Fast = false;


        img.Save(chartfile);
        img.Dispose();
        gr.Dispose();

        SheetFillingInfo info = new SheetFillingInfo();


        FillingData(tab.Chart.Chart, info, tab.Text);


        info.Images["Chart"] = new FillingImage(chartfile, tab.Text, tab.Text);

        string s = GetTabNameForString(tab.Text);
        if (heavyload)
        {
            FillingTable iTable = info.Tables["Dynamic"];
            FillingTable oTable = new FillingTable(tab.Text);
            info.Tables["Dynamic"] = oTable;
            FillingColumn col0 = new FillingColumn("File", "time");
            oTable.Columns.Add("time", col0);
            oTable.OrderedColumns.Add(col0);

            string textfile = ReportMaker.FileName.Replace(".xlsx", string.Format("_{0}.tsv", s));
            FillingColumn col1 = new FillingColumn(textfile, "col0");
            oTable.Columns.Add("col" + 0, col1);
            oTable.OrderedColumns.Add(col1);

            WriteFillingTableToTSV(textfile, iTable);
        }
        Sheet sheet = ReportMaker.CreateSheet(s);
        ReportMaker.AddDataToSheet(sheet, 1, "chart", info);


        SumoFileHandler.Delete(chartfile);

    }

    /// <summary>
    /// Writes a bar chart tab as a PNG with legend plus a table with one row per bar row and one
    /// column per bar column, values converted per row.
    /// </summary>
    private void WriteOutputSetupBarchart(BasicProject project, BarChartTab tab)
    {
        if (tab == null)
        {
            return;
        }
        string chartfile = System.IO.Path.Combine(project.ProjectDataPath, "chart.png");
        Bitmap img = new Bitmap(800, 600);
        Graphics gr = Graphics.FromImage(img);
        List<ILegendRow> lrows = tab.Chart.Chart.Legend.GetRows();
        SizeF lsize = tab.Chart.Chart.Legend.Size(gr, lrows);
        gr.Dispose();
        img.Dispose();


        img = new Bitmap(_chartwidth + (int)lsize.Width + 1, _chartheight);
        gr = Graphics.FromImage(img);
        gr.FillRectangle(SumoSettings.CommonColors.Br_Back, 0, 0, img.Width, img.Height);
        float w = tab.Chart.Chart.Width;
        float h = tab.Chart.Chart.Height;
        tab.Chart.Chart.Width = _chartwidth;
        tab.Chart.Chart.Height = _chartheight;
        tab.Chart.Chart.Fast = false;
        tab.Chart.Chart.Paint(gr, 0, 0);
        tab.Chart.Chart.Legend.Paint(gr, _chartwidth, 0, lsize, lrows);
        tab.Chart.Chart.Width = w;
        tab.Chart.Chart.Height = h;
        tab.Chart.Chart.Fast = false;


        img.Save(chartfile);
        img.Dispose();
        gr.Dispose();


        SheetFillingInfo info = new SheetFillingInfo();
        FillingTable table = new FillingTable(tab.Text);
        info.Tables["Dynamic"] = table;

        FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
        table.Columns.Add("Symbol", col_symbol);
        table.OrderedColumns.Add(col_symbol);
        int i = 0;
        foreach (var col in tab.Chart.Chart.Columns)
        {
            FillingColumn col_desc = new FillingColumn(col.Name, "col" + i);
            table.Columns.Add("col" + i, col_desc);
            table.OrderedColumns.Add(col_desc);
            i++;
        }

        FillingColumn col_unit = new FillingColumn("Unit", "Unit");
        table.Columns.Add("Unit", col_unit);
        table.OrderedColumns.Add(col_unit);

        EmptyFormatter empty = new EmptyFormatter();
        foreach (var row in tab.Chart.Chart.Rows)
        {
            FillingRow dat = new FillingRow();

            dat.Cells[col_symbol] = row.FormattedName;

            // The unit comes from the row's conversion; a missing conversion or "?" gives an empty
            // cell.
            dat.Cells[col_unit] = row.UnitConversion == null || row.UnitConversion.UnitName == "?" ? "" : row.UnitConversion.UnitName;

            // Reset to 1 because OrderedColumns[0] is Symbol; bar column k goes to index k+1.
            i = 1;
            foreach (var col in tab.Chart.Chart.Columns)
            {

                dat.Cells[table.OrderedColumns[i]] = row.UnitConversion == null ? SumoConverter.ToString(row.Cells[col]) : SumoConverter.ToString(row.UnitConversion.ConvertFromNative(row.Cells[col]));
                i++;
            }

            table.Rows.Add(dat);
        }

        // The image caption uses tab.Name, while the sheet name is built from tab.Text.
        info.Images["Chart"] = new FillingImage(chartfile, tab.Name, tab.Name);

        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString(tab.Text));
        ReportMaker.AddDataToSheet(sheet, 1, "chart", info);


        SumoFileHandler.Delete(chartfile);

    }

    /// <summary>
    /// Sends an output tab to the writer for its runtime type. A null tab, or a type not listed
    /// here, writes nothing. The chart writers use _chartwidth and _chartheight, which Write sets.
    /// </summary>
    public void WriteChart(BasicProject project, OutputTab tab, bool heavyload)
    {
        if (tab == null)
        {
            return;
        }
        if (tab is TableTab)
        {
            WriteOutputSetupTable(tab as TableTab);
        }
        else if (tab is BarChartTab)
        {
            WriteOutputSetupBarchart(project, tab as BarChartTab);
        }
        else if (tab is TimeChartTab)
        {
            WriteOutputSetupTimechart(project, tab as TimeChartTab, heavyload);
        }
        else if (tab is XYChartTab)
        {
            WriteOutputSetupTimechart(project, tab as XYChartTab, heavyload);
        }
        else if (tab is PieChartTab)
        {
            WriteOutputSetupPieChart(project, tab as PieChartTab);
        }
        else if (tab is SankeyTab)
        {
            WriteOutputSetupSankey(project, tab as SankeyTab);
        }
    }

    /// <summary>
    /// Builds the "Modified Parameters" sheet from three sources: global model parameters that
    /// differ from default, each unit's parameters whose value or comment differs from default, and
    /// each unit's own overrides of global model parameters.
    /// </summary>
    private void WriteChanged(BasicProject project)
    {
        Model model = project.Plant.GlobalModel;
        SheetFillingInfo info = new SheetFillingInfo();

        info.Labels["Name"] = model.Name;

        // The "Parameters" group lists table titles in the order they are added; only tables that
        // end up with at least one row are listed.
        info.TableGroups["Parameters"] = new List<string>();
        EmptyFormatter empty = new EmptyFormatter();
        foreach (ParameterTable table in model.Parameters.Tables)
        {
            FillingTable current = new FillingTable(model.Name + " - " + table.Name);

            FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
            current.Columns.Add("Symbol", col_symbol);

            FillingColumn col_name = new FillingColumn("Name", "Name");
            current.Columns.Add("Name", col_name);

            FillingColumn col_val = new FillingColumn("Value", "Value");
            current.Columns.Add("Value", col_val);

            FillingColumn col_unit = new FillingColumn("Unit", "Unit");
            current.Columns.Add("Unit", col_unit);

            FillingColumn col_comment = new FillingColumn("Comment", "Comment");
            current.Columns.Add("Comment", col_comment);

            foreach (Parameter p in table.Rows)
            {
                // Only non-default global parameters are reported; the comment is not compared
                // here, unlike the unit loop below.
                if (!p.IsDefault(true))
                {
                    // Quick and diirty way to clone table view parameter with view change does not affect value
                    TableViewParameter view = p.View; // Store original view
                    p.View = null;
                    TableViewParameter paramview = TableViewParameter.FromParameter(p);
                    p.View = view; // Assign back original view

                    FillingRow row = new FillingRow();
                    // The shared formatter takes each parameter's own decimal count before its
                    // value is formatted, so it must be set again on every row.
                    empty.Decimals = paramview.Decimals;
                    row.Cells[col_symbol] = paramview.Symbol;
                    row.Cells[col_name] = paramview.Name;
                    row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                    row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                    row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                    current.Rows.Add(row);
                }
            }
            if (current.Rows.Count > 0)
            {
                info.Tables[current.Title] = current;
                info.TableGroups["Parameters"].Add(current.Title);
            }

        }

        foreach (ProcUnit pu in project.Plant.Units.Values)
        {
            foreach (ParameterTable table in pu.Parameters.Tables)
            {
                FillingTable current = new FillingTable(pu.VisibleName + " - " + table.Name);

                FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
                current.Columns.Add("Symbol", col_symbol);

                FillingColumn col_name = new FillingColumn("Name", "Name");
                current.Columns.Add("Name", col_name);

                FillingColumn col_val = new FillingColumn("Value", "Value");
                current.Columns.Add("Value", col_val);

                FillingColumn col_unit = new FillingColumn("Unit", "Unit");
                current.Columns.Add("Unit", col_unit);

                FillingColumn col_comment = new FillingColumn("Comment", "Comment");
                current.Columns.Add("Comment", col_comment);

                foreach (Parameter p in table.Rows)
                {
                    // The finalized value is computed before the parameter is altered, so the view
                    // built below shows it instead of the stored Value.
                    string pval = p.GetFinalizedValue();
                    // A unit parameter counts as changed if its value is not default or its
                    // comment differs from the default comment, with null comments treated as
                    // empty.
                    if (!p.IsDefault(true) || DConv.ToSafeString(p.Comment, "") != DConv.ToSafeString(p.DefaultComment, ""))
                    {
                        // Quick and diirty way to clone table view parameter with view change does not affect value
                        TableViewParameter view = p.View; // Store original view
                        string val = p.Value;

                        p.View = null;
                        // Value is swapped for the finalized value only while the view is built,
                        // then restored together with View, so the parameter is left as it was.
                        p.Value = pval;
                        TableViewParameter paramview = TableViewParameter.FromParameter(p);

                        p.Value = val;
                        p.View = view; // Assign back original view

                        FillingRow row = new FillingRow();
                        empty.Decimals = paramview.Decimals;
                        row.Cells[col_symbol] = paramview.Symbol;
                        row.Cells[col_name] = paramview.Name;
                        row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                        row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                        row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                        current.Rows.Add(row);
                    }
                }
                if (current.Rows.Count > 0)
                {
                    info.Tables[current.Title] = current;
                    info.TableGroups["Parameters"].Add(current.Title);
                }
            }
            // Global model parameters are listed per unit only where the unit holds its own copy
            // in CustomParameters; titles combine unit, model and table names.
            foreach (ParameterTable table in pu.Parent.GlobalModel.Parameters.Tables)
            {
                FillingTable current = new FillingTable(string.Format("{0} - {1} - {2}", pu.VisibleName, pu.Parent.GlobalModel.Name, table.Name));

                FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
                current.Columns.Add("Symbol", col_symbol);

                FillingColumn col_name = new FillingColumn("Name", "Name");
                current.Columns.Add("Name", col_name);

                FillingColumn col_val = new FillingColumn("Value", "Value");
                current.Columns.Add("Value", col_val);

                FillingColumn col_unit = new FillingColumn("Unit", "Unit");
                current.Columns.Add("Unit", col_unit);

                FillingColumn col_comment = new FillingColumn("Comment", "Comment");
                current.Columns.Add("Comment", col_comment);


                foreach (Parameter p in table.Rows)
                {
                    if (!pu.CustomParameters.ContainsKey(p))
                    {
                        continue;
                    }
                    Parameter unitp = pu.CustomParameters[p];
                    // Quick and diirty way to clone table view parameter with view change does not affect value
                    TableViewParameter view = unitp.View; // Store original view
                    string val = unitp.Value;
                    unitp.View = null;
                    // The unit's copy shows its finalized value in the report; Value and View are
                    // restored straight after the view is created.
                    unitp.Value = unitp.GetFinalizedValue();
                    TableViewParameter unitparam = TableViewParameter.FromParameter(unitp);
                    unitp.View = view;
                    unitp.Value = val;
                    FillingRow row = new FillingRow();
                    empty.Decimals = unitparam.Decimals;
                    row.Cells[col_symbol] = unitparam.Symbol;
                    row.Cells[col_name] = unitparam.Name;
                    row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                    row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                    row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                    current.Rows.Add(row);
                }
                // Tables is keyed by title, so a later table with the same title takes the earlier
                // one's place in the dictionary.
                if (current.Rows.Count > 0)
                {
                    info.Tables[current.Title] = current;
                    info.TableGroups["Parameters"].Add(current.Title);
                }
            }
        }


        Sheet sheet = ReportMaker.CreateSheet("Modified Parameters");
        ReportMaker.AddDataToSheet(sheet, 1, "modifiedparams", info);

    }
    /// <summary>
    /// Writes the "Model" sheet with every global model parameter, splitting each table into
    /// default rows and an "Alternate" child table of non-default rows.
    /// </summary>
    private void WriteModel(BasicProject project)
    {
        Model model = project.Plant.GlobalModel;
        SheetFillingInfo info = new SheetFillingInfo();

        info.Labels["Name"] = model.Name;

        info.TableGroups["Parameters"] = new List<string>();
        EmptyFormatter empty = new EmptyFormatter();
        foreach (ParameterTable table in model.Parameters.Tables)
        {
            FillingTable current = new FillingTable(table.Name);

            FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
            current.Columns.Add("Symbol", col_symbol);

            FillingColumn col_name = new FillingColumn("Name", "Name");
            current.Columns.Add("Name", col_name);

            FillingColumn col_val = new FillingColumn("Value", "Value");
            current.Columns.Add("Value", col_val);

            FillingColumn col_unit = new FillingColumn("Unit", "Unit");
            current.Columns.Add("Unit", col_unit);

            FillingColumn col_comment = new FillingColumn("Comment", "Comment");
            current.Columns.Add("Comment", col_comment);

            // The child table reuses the parent's column objects, so one column key set addresses
            // cells in both tables.
            FillingTable alternative = new FillingTable(table.Name);

            current.ChildTables["Alternate"] = alternative;

            alternative.Columns.Add("Symbol", col_symbol);
            alternative.Columns.Add("Name", col_name);
            alternative.Columns.Add("Value", col_val);
            alternative.Columns.Add("Unit", col_unit);
            alternative.Columns.Add("Comment", col_comment);


            foreach (Parameter p in table.Rows)
            {
                // Quick and diirty way to clone table view parameter with view change does not affect value
                TableViewParameter view = p.View; // Store original view
                p.View = null;
                TableViewParameter paramview = TableViewParameter.FromParameter(p);
                p.View = view; // Assign back original view

                FillingRow row = new FillingRow();
                empty.Decimals = paramview.Decimals;
                row.Cells[col_symbol] = paramview.Symbol;
                row.Cells[col_name] = paramview.Name;
                row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                // Default parameters stay in the main table and all others go to the alternate
                // table; the comment is not part of this test.
                if (p.IsDefault(true))
                {
                    current.Rows.Add(row);
                }
                else
                {
                    alternative.Rows.Add(row);
                }
            }
            // Unlike WriteChanged, every table is added even when it has no rows.
            info.Tables[current.Title] = current;
            info.TableGroups["Parameters"].Add(current.Title);
        }

        Sheet sheet = ReportMaker.CreateSheet("Model");
        ReportMaker.AddDataToSheet(sheet, 1, "model", info);
    }

    /// <summary>
    /// Writes one sheet per process unit: labels, a unit image, its parameter tables, its
    /// global-model overrides and its input data tables.
    /// </summary>
    private void WriteUnit(BasicProject project, ProcUnit pu)
    {
        // Brings the unit's parameters up to date before they are read.
        project.Environment.UnitExpander.UpdateUnitParameters(pu.Parent, pu);

        SheetFillingInfo info = new SheetFillingInfo();

        info.Labels["VisualName"] = pu.VisibleName;
        info.Labels["CoreName"] = pu.CalculatedSumoName;
        info.Labels["Type"] = pu.Shared.CompName;
        info.Labels["Category"] = pu.Shared.Category;
        info.Labels["MultiPU"] = pu.Shared.MultiPU.CompName;

        string puImage = System.IO.Path.Combine(project.ProjectDataPath, pu.CalculatedSumoName + ".png");

        // The image file is named after the unit's calculated name and is deleted at the end of
        // the method, after the sheet is filled.
        ExportPUImage(pu, puImage);
        info.Images["Unit"] = new FillingImage(puImage, pu.VisibleName, pu.VisibleName);

        info.TableGroups["Parameters"] = new List<string>();
        info.TableGroups["Dynamic"] = new List<string>();
        info.TableGroups["LocalModel"] = new List<string>();
        EmptyFormatter empty = new EmptyFormatter();
        // Each unit table is split: rows with default value and default comment go to the main
        // table, all others to the "Alternate" child.
        foreach (ParameterTable table in pu.Parameters.Tables)
        {
            FillingTable current = new FillingTable(table.Name);

            FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
            current.Columns.Add("Symbol", col_symbol);

            FillingColumn col_name = new FillingColumn("Name", "Name");
            current.Columns.Add("Name", col_name);

            FillingColumn col_val = new FillingColumn("Value", "Value");
            current.Columns.Add("Value", col_val);

            FillingColumn col_comment = new FillingColumn("Comment", "Comment");
            current.Columns.Add("Comment", col_comment);

            FillingColumn col_unit = new FillingColumn("Unit", "Unit");
            current.Columns.Add("Unit", col_unit);

            FillingTable alternative = new FillingTable(table.Name);

            current.ChildTables["Alternate"] = alternative;

            alternative.Columns.Add("Symbol", col_symbol);
            alternative.Columns.Add("Name", col_name);
            alternative.Columns.Add("Value", col_val);
            alternative.Columns.Add("Unit", col_unit);
            alternative.Columns.Add("Comment", col_comment);

            foreach (Parameter p in table.Rows)
            {

                // Quick and diirty way to clone table view parameter with view change does not affect value
                TableViewParameter view = p.View; // Store original view
                p.View = null;
                TableViewParameter paramview = TableViewParameter.FromParameter(p);
                p.View = view; // Assign back original view

                FillingRow row = new FillingRow();
                empty.Decimals = paramview.Decimals;
                row.Cells[col_symbol] = paramview.Symbol;
                row.Cells[col_name] = paramview.Name;
                row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(paramview, empty, UnitConverter.MasterInstance);
                // Null comments count as empty, so a null comment and an empty default comment
                // match.
                if (p.IsDefault(true) && DConv.ToSafeString(p.Comment, "") == DConv.ToSafeString(p.DefaultComment, ""))
                {
                    current.Rows.Add(row);
                }
                else
                {
                    alternative.Rows.Add(row);
                }
            }
            info.Tables[current.Title] = current;
            info.TableGroups["Parameters"].Add(current.Title);
        }

        // Only global parameters present in the unit's CustomParameters are listed; here the
        // stored Value is used as it is, without the finalized-value swap done in WriteChanged.
        foreach (ParameterTable table in pu.Parent.GlobalModel.Parameters.Tables)
        {
            FillingTable current = new FillingTable(string.Format("{0} - {1}", pu.Parent.GlobalModel.Name, table.Name));

            FillingColumn col_symbol = new FillingColumn("Symbol", "Symbol");
            current.Columns.Add("Symbol", col_symbol);

            FillingColumn col_name = new FillingColumn("Name", "Name");
            current.Columns.Add("Name", col_name);

            FillingColumn col_val = new FillingColumn("Value", "Value");
            current.Columns.Add("Value", col_val);

            FillingColumn col_unit = new FillingColumn("Unit", "Unit");
            current.Columns.Add("Unit", col_unit);

            FillingColumn col_comment = new FillingColumn("Comment", "Comment");
            current.Columns.Add("Comment", col_comment);


            foreach (Parameter p in table.Rows)
            {
                if (!pu.CustomParameters.ContainsKey(p))
                {
                    continue;
                }
                Parameter unitp = pu.CustomParameters[p];

                // Quick and diirty way to clone table view parameter with view change does not affect value
                TableViewParameter view = unitp.View; // Store original view
                unitp.View = null;
                TableViewParameter unitparam = TableViewParameter.FromParameter(unitp);
                unitp.View = view; // Assign back original view

                FillingRow row = new FillingRow();
                empty.Decimals = unitparam.Decimals;
                row.Cells[col_symbol] = unitparam.Symbol;
                row.Cells[col_name] = unitparam.Name;
                row.Cells[col_val] = ValueDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                row.Cells[col_unit] = UnitDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                row.Cells[col_comment] = CommentDescriptor.Instance.GetStringValue(unitparam, empty, UnitConverter.MasterInstance);
                current.Rows.Add(row);
            }
            if (current.Rows.Count > 0)
            {

                info.Tables[current.Title] = current;
                info.TableGroups["Parameters"].Add(current.Title);
            }
        }

        // Input tables are keyed "dynamic0", "dynamic1", … in InputData order, so their keys stay
        // distinct even when table names repeat.
        int index = 0;
        foreach (InputDataTable table in pu.InputData)
        {
            FillingTable current = new FillingTable(table.Name);
            // The Info entries are translated texts for the enabled state, the interpolation mode
            // (its key built from the upper-cased enum name) and, for cyclic tables only, the
            // repeat period.
            current.Info["enabled"] = LanguageSupport.Instance().Translate(table.Enabled ? "@TR_REPORT_DYNAMICDATA_ENABLED" : "@TR_REPORT_DYNAMICDATA_DISABLED");
            current.Info["interpolation"] = LanguageSupport.Instance().Translate("@TR_DATAINPUT_INTERPOLATION_" + (table.Interpolation.ToString().ToUpperInvariant()));
            // The cycle time is stored in milliseconds and divided by HOURS_TO_MS to show hours;
            // non-cyclic tables get an empty entry.
            current.Info["repeated"] = table.Cycle ? LanguageSupport.Instance().Translate("@TR_REPORT_DYNAMICDATA_REPEATED", SumoConverter.ToString(table.CycleTimeMs / (double)Constants.UnitConversion.HOURS_TO_MS)) : "";
            FillingRow unitrow = new FillingRow();
            foreach (InputDataColumn col in table.Columns)
            {
                FillingColumn fcol = new FillingColumn(string.Format("{0}", col.GetTSVHeader(pu.VisibleName)), col.GetTSVHeader(""));
                current.Columns.Add(fcol.Key, fcol);
                current.OrderedColumns.Add(fcol);
                // The first row holds each column's unit name; the header uses the unit's visible
                // name while the key uses an empty name.
                unitrow.Cells[fcol] = col.UnitConversion.UnitName;
            }
            current.Rows.Add(unitrow);
            // The row count comes from the first column's data, so the table needs at least one
            // column and every column needs at least that many values.
            for (int i = 0; i < table.Columns[0].Data.Count; i++)
            {
                FillingRow row = new FillingRow();
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    // NaN values become empty cells; other values are converted from native units
                    // before formatting.
                    if (double.IsNaN(table.Columns[j].Data[i]))
                    {
                        row.Cells[current.OrderedColumns[j]] = "";
                    }
                    else
                    {
                        row.Cells[current.OrderedColumns[j]] = SumoConverter.ToString(table.Columns[j].UnitConversion.ConvertFromNative(table.Columns[j].Data[i]));
                    }
                }
                current.Rows.Add(row);
            }
            info.Tables["dynamic" + index] = current;
            info.TableGroups["Dynamic"].Add("dynamic" + index);
            index++;
        }


        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString(pu.VisibleName));
        ReportMaker.AddDataToSheet(sheet, 1, "procunit", info);


        // Deleted only after AddDataToSheet has taken the image path.
        SumoFileHandler.Delete(puImage);
    }

    /// <summary>
    /// Writes the "Project Overview" sheet: file path, time of writing, a plant image, model and
    /// last-simulation settings, and the visible selected model options.
    /// </summary>
    private void WriteProject(BasicProject project)
    {
        SheetFillingInfo info = new SheetFillingInfo();

        info.Labels["Path"] = project.SumoFilePath;
        info.Labels["Version"] = "21.0.2";
        info.Labels["Time"] = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();

        string plantImage = System.IO.Path.Combine(project.ProjectDataPath, "plant.png");
        // Default arguments are used: names shown, no size limit, Normal sizing.
        ExportPlantImage(project, plantImage);
        info.Images["Plant"] = new FillingImage(plantImage, "Plant", "Plant");
        info.Labels["Model"] = project.Plant.GlobalModel.Name;


        info.Labels["Scenario"] = project.Environment.Simulate.LastSimulation.Scenario;
        info.Labels["Start"] = project.Environment.Simulate.LastSimulation.StartType;
        info.Labels["StopTime"] = project.Environment.Simulate.LastSimulation.StopTime;
        info.Labels["StopTimeUnit"] = project.Environment.Simulate.LastSimulation.StopUnit;

        info.Labels["Datacomm"] = project.Environment.Simulate.LastSimulation.DataComm;
        info.Labels["DatacommUnit"] = project.Environment.Simulate.LastSimulation.DataUnit;




        FillingTable table = new FillingTable("ModelOptions");
        info.Tables.Add("ModelOptions", table);
        FillingColumn col_name = new FillingColumn("Name", "Name");
        table.Columns.Add(col_name.Key, col_name);
        FillingColumn col_label = new FillingColumn("Label", "Label");
        table.Columns.Add(col_label.Key, col_label);
        foreach (ModelOptionTable optiontable in project.Environment.SystemCode.ModelOptions.List)
        {
            // An option is listed only if a selection exists, has a label, and its rule does not
            // contain "hidden".
            if (optiontable.Selected != null && optiontable.Selected.Label != null && !optiontable.Selected.Rule.Contains("hidden"))
            {
                FillingRow row = new FillingRow();
                row.Cells[col_name] = optiontable.Selected.Label.Text;
                row.Cells[col_label] = "";
                table.Rows.Add(row);
            }
        }
        // Only the first option row gets the "Model Options:" caption; the rest stay blank, so the
        // caption appears once beside the list.
        if (table.Rows.Count > 0)
        {
            table.Rows[0].Cells[col_label] = "Model Options:";
        }

        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString("Project Overview"));
        ReportMaker.AddDataToSheet(sheet, 1, "project", info);


        SumoFileHandler.Delete(plantImage);
    }

    /// <summary>
    /// Turns the notes' RTF into plain text and writes one row per line.
    /// </summary>
    private void WriteNotes(BasicProject project)
    {
        SheetFillingInfo info = new SheetFillingInfo();
        using (RichTextBox rtb = new RichTextBox())
        {
            // The RichTextBox is used only to convert RTF to plain text and is disposed at the end
            // of the using block.
            rtb.Rtf = project.Environment.NoteForm.GetRtf();

            // Splitting on '\n' matches RichTextBox line breaks; empty notes still give one row
            // holding an empty string.
            string[] lines = rtb.Text.Split('\n');

            FillingTable table = new FillingTable("Notes");
            info.Tables.Add("Notes", table);
            FillingColumn col_name = new FillingColumn("Line", "Line");
            table.Columns.Add(col_name.Key, col_name);
            foreach (string line in lines)
            {
                FillingRow row = new FillingRow();
                row.Cells[col_name] = line;
                table.Rows.Add(row);
            }
        }

        Sheet sheet = ReportMaker.CreateSheet(GetTabNameForString("Notes"));
        ReportMaker.AddDataToSheet(sheet, 1, "notes", info);

    }


    /// <summary>
    /// Report chart size in pixels, read and clamped in Write; the chart writers read these and get
    /// 0 if Write has not set them.
    /// </summary>
    private int _chartheight;
    private int _chartwidth;

    /// <summary>
    /// Makes a title usable as a unique sheet name: replaces reserved characters, cuts it to 25
    /// characters, and adds a counter to repeats, comparing without regard to case.
    /// </summary>
    public string GetTabNameForString(string title)
    {

        char[] chars = title.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            // Excel does not allow \ / [ ] ? * : in sheet names; '!' is replaced with a space as
            // well.
            if ("\\/[]!?*:".Contains(chars[i]))
            {
                chars[i] = ' ';
            }
        }

        title = new string(chars);
        // 25 characters leave room for a suffix such as " (12)" within Excel's 31-character limit
        // for sheet names.
        if (title.Length > 25)
        {
            title = title.Substring(0, 25);
        }

        // Counts are keyed on the lower-cased title because Excel treats sheet names that differ
        // only in case as the same.
        string lowerTitle = title.ToLowerInvariant();
        if (_tabnumbers.ContainsKey(lowerTitle))
        {


            // A repeat returns the title with the incremented count. Example: "Flow", "flow",
            // "FLOW" give "Flow", "flow (2)", "FLOW (3)".
            return string.Format("{0} ({1})", title, ++_tabnumbers[lowerTitle]);
        }
        else
        {
            // The first use of a title stores 1 and returns it unchanged.
            _tabnumbers[lowerTitle] = 1;
        }
        return title;

    }
    /// <summary>
    /// Must be called before Write; it also clears the sheet-name counters so names are numbered
    /// per workbook.
    /// </summary>
    public void Begin(string filename)
    {


        ReportMaker = new ReportMaker(filename, _template);
        _tabnumbers.Clear();
    }

    /// <summary>
    /// Fills the whole workbook for one project. It reads the chart-size settings, decides heavy
    /// load from the total number of chart points, then writes the sheets.
    /// </summary>
    public void Write(BasicProject project)
    {
        bool heavyload = false;
        _chartheight = INIManager.Instance.GetInteger("Report_ChartHeight");
        // Values of 100 or less, including a missing setting that reads as 0, become 100.
        if (_chartheight <= 100)
        {

            _chartheight = 100;
        }

        _chartwidth = INIManager.Instance.GetInteger("Report_ChartWidth");

        if (_chartwidth <= 100)
        {

            _chartwidth = 100;
        }

        // CreateSheet is called in this order: overview, notes, modified parameters, each output
        // tab, model, then each unit.
        WriteProject(project);
        WriteNotes(project);
        WriteChanged(project);
        double count = 0;
        // Counts points over all time and XY charts only; other tab types do not add to the total.
        foreach (ITCPage page in project.Environment.OutputSetup.GetChartTabs().TabPages)
        {

            if (page is TimeChartTab)
            {
                foreach (TimeLine l in (page as TimeChartTab).Chart.Chart.TimeLines)
                {
                    count += l.Points.Count;
                }
            }
            else if (page is XYChartTab)
            {
                foreach (TimeLine l in (page as XYChartTab).Chart.Chart.TimeLines)
                {
                    count += l.Points.Count;
                }
            }
        }
        // Exceeding the INI limit shows one warning and switches every time and XY chart to
        // writing its data to a TSV file.
        if (count > INIManager.Instance.GetDouble("Report_HeavyLoadLimit"))
        {
            heavyload = true;
            SumoMessageBox.Show(
                LanguageSupport.Instance().Translate("@WARNING_REPORT_HEAVYLOAD"),
                LanguageSupport.Instance().Translate("@WARNING_GUI_TITLE"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning
            );
        }
        // Tabs are written in tab-page order; pages that are not OutputTabs reach WriteChart as
        // null and are skipped.
        foreach (ITCPage page in project.Environment.OutputSetup.GetChartTabs().TabPages)
        {
            WriteChart(project, page as OutputTab, heavyload);
        }

        WriteModel(project);

        foreach (ProcUnit pu in project.Plant.Units.Values)
        {
            WriteUnit(project, pu);
        }
    }

    /// <summary>
    /// Finishes the workbook and drops the ReportMaker; another Begin is needed before the next
    /// Write.
    /// </summary>
    public void Close()
    {
        ReportMaker.Finish();

        ReportMaker = null;
    }

    /// <summary>
    /// Releases only the template; Close must still be called to finish a workbook started by
    /// Begin.
    /// </summary>
    public void Dispose() => _template.Dispose();
}
