/*
 * Writes a new .xlsx workbook with the OpenXML SDK, reusing the styles of an ExcelTemplate. The
 * constructor creates the file, choosing a numbered name if the plain one fails, and brings in the
 * template's styles part. CreateSheet adds empty worksheets. AddDataToSheet fills a sheet from a
 * named template sheet, copying its column definitions, placing its images through AddImageToSheet
 * and appending its rows. It returns the last row written so several blocks can be stacked on one
 * sheet, and Finish saves and closes the package last.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Sumo.Support.DataManipulation;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties;
using NonVisualPictureProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties;
using BlipFill = DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill;
using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using FromMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker;
using PictureLocks = DocumentFormat.OpenXml.Drawing.PictureLocks;
using Extents = DocumentFormat.OpenXml.Drawing.Extents;
namespace Sumo.Support.Reporting
{
    internal class ReportMaker
    {
        #region Fields and Properties

        /// <summary>
        /// Sheet ids start at 1 and grow by one per CreateSheet call, so each sheet gets a distinct
        /// SheetId.
        /// </summary>
        private UInt32Value _nextsheetid = 1;
        /// <summary>
        /// Picture ids grow by one per image across all sheets, so drawing property ids do not
        /// repeat within the workbook.
        /// </summary>
        private UInt32Value _nextpictureid = 1025;

        public string FileName { get; private set; }
        public Sheets Sheets { get; private set; }
        public SpreadsheetDocument SpreadsheetDocument { get; private set; }
        public WorkbookPart WorkbookPart { get; private set; }
        public ExcelTemplate Template { get; private set; }

        #endregion

        #region Methods

        public ReportMaker(string filepath, ExcelTemplate template)
        {

            // Every ".xlsx" in the path is removed and one is added back, so "out.xlsx" and "out"
            // both become "out.xlsx".
            filepath = filepath.Replace(".xlsx", "");
            string realname = filepath + ".xlsx";
            Template = template;
            try
            {
                SpreadsheetDocument = SpreadsheetDocument.Create(realname, SpreadsheetDocumentType.Workbook);
            }
            catch (Exception) { // file is in use
                // When the plain name cannot be created, tries "name(1).xlsx", "name(2).xlsx" and
                // so on; this loops while the candidate file exists and is in use, and rethrows otherwise.
                bool good = false;
                // Incremented before use, so the first retry is "name(1).xlsx".
                int version = 0;
                while (!good)
                {
                    try
                    {
                        version++;
                        realname = String.Format("{0}({1}).xlsx", filepath, version);
                        SpreadsheetDocument = SpreadsheetDocument.Create(realname, SpreadsheetDocumentType.Workbook);
                        good = true;
                    } catch (Exception) { if (!File.Exists(realname)) throw; }
                }
            }
            FileName = realname;
            WorkbookPart = SpreadsheetDocument.AddWorkbookPart();
            WorkbookPart.Workbook = new Workbook();
            Sheets = SpreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());
            // Brings the template's styles part into this package, so StyleIndex values in rows
            // built from template sheets point at the same styles; First throws if the template
            // has no styles part.
            WorkbookPart.AddPart<WorkbookStylesPart>(Template.TemplateDocument.WorkbookPart.GetPartsOfType<WorkbookStylesPart>().First());
        }

        public Sheet CreateSheet(string name)
        {
            var workbookPart = WorkbookPart;
            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet();

            // Id is the relationship id of the new worksheet part, which GetWorksheetPart later
            // uses to resolve the Sheet back to its part.
            Sheet sheet = new Sheet() { Id = SpreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = _nextsheetid, Name = name };
            _nextsheetid++;
            Sheets.Append(sheet);
            return sheet;
        }

        public SheetData GetSheetData(WorksheetPart worksheetPart)
        {
            SheetData sd = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            if (sd == null)
            {
                sd = new SheetData();
                worksheetPart.Worksheet.AppendChild(sd);
            }
            return sd;
        }

        public WorksheetPart GetWorksheetPart(Sheet sheet)
        {
            return (WorksheetPart)SpreadsheetDocument.WorkbookPart.GetPartById(sheet.Id.Value);
        }

        public void AddImageToSheet(Sheet sheet, uint rowindex, uint columnindex, FillingImage image)
        {
            var worksheetpart = GetWorksheetPart(sheet);
            // Ensures sheetData exists before the drawing element is appended below, because the
            // worksheet schema puts sheetData ahead of drawing.
            var sheetdata = GetSheetData(worksheetpart);


            //Get the ImagePart that contains the image to be added to the spreadsheet.  
            DrawingsPart dp = worksheetpart.DrawingsPart;
            // The first image on a sheet creates its drawings part, and later images add to that
            // same part.
            bool newdrawing = dp == null;
            if (newdrawing)
                dp = worksheetpart.AddNewPart<DrawingsPart>();
            // The part is declared as PNG, and the file's bytes are copied into it unchanged.
            ImagePart ip = dp.AddImagePart(ImagePartType.Png);
            using (System.IO.FileStream fs = new System.IO.FileStream(image.FileName, System.IO.FileMode.Open))
            {
                ip.FeedData(fs);
            }

            // Create locks.
            NonVisualDrawingProperties properties = new NonVisualDrawingProperties() { Id = _nextpictureid, Name = image.Name, Description = image.Description };
            _nextpictureid++;

            PictureLocks pl = new PictureLocks();
            pl.NoChangeAspect = true;
            pl.NoChangeArrowheads = true;

            NonVisualPictureDrawingProperties p = new NonVisualPictureDrawingProperties();
            p.PictureLocks = pl;

            NonVisualPictureProperties nonVisualPictureProperties = new NonVisualPictureProperties();
            nonVisualPictureProperties.NonVisualDrawingProperties = properties;
            nonVisualPictureProperties.NonVisualPictureDrawingProperties = p;

            // Stretch the picture
            Stretch stretch = new Stretch();
            stretch.FillRectangle = new FillRectangle();

            // Stretch the image
            BlipFill blipFill = new BlipFill();
            Blip blip = new Blip();
            blip.Embed = dp.GetIdOfPart(ip);
            blip.CompressionState = BlipCompressionValues.Print;
            blipFill.Blip = blip;
            blipFill.SourceRectangle = new SourceRectangle();
            blipFill.Append(stretch);

            Transform2D t2d = new Transform2D();
            Offset offset = new Offset();
            offset.X = 0;
            offset.Y = 0;
            t2d.Offset = offset;

            var bm = new Bitmap(image.FileName);
            Extents extents = new Extents();

            // https://stackoverflow.com/questions/18592903/how-to-size-an-image-in-openxml
            extents.Cx = bm.Width * (long)(914400 / bm.HorizontalResolution);
            extents.Cy = bm.Height * (long)(914400 / bm.VerticalResolution);
            bm.Dispose();
            t2d.Extents = extents;

            ShapeProperties sp = new ShapeProperties();
            sp.BlackWhiteMode = BlackWhiteModeValues.Auto;
            sp.Transform2D = t2d;

            PresetGeometry prstGeom = new PresetGeometry();
            prstGeom.Preset = ShapeTypeValues.Rectangle;
            prstGeom.AdjustValueList = new AdjustValueList();

            sp.Append(prstGeom);
            sp.Append(new NoFill());

            Picture picture1 = new Picture();
            picture1.NonVisualPictureProperties = nonVisualPictureProperties;
            picture1.BlipFill = blipFill;
            picture1.ShapeProperties = sp;

            DocumentFormat.OpenXml.Drawing.Spreadsheet.Position position = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Position();
            position.X = 0L;
            position.Y = 0L;

            DocumentFormat.OpenXml.Drawing.Spreadsheet.Extent extent = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Extent();
            // The anchor's extent repeats the shape size, so the picture is drawn at its natural
            // size.
            extent.Cx = extents.Cx;
            extent.Cy = extents.Cy;

            OneCellAnchor ocm = new OneCellAnchor();
            ocm.FromMarker = new FromMarker();
            // Places the picture's top-left corner at the given column and row with zero offset,
            // using the indexes exactly as passed.
            ocm.FromMarker.ColumnId = new ColumnId(columnindex.ToString());
            ocm.FromMarker.RowId = new RowId(rowindex.ToString());
            ocm.FromMarker.ColumnOffset = new ColumnOffset("0");
            ocm.FromMarker.RowOffset = new RowOffset("0");
            ocm.Extent = extent;

            ocm.Append(picture1);
            ocm.Append(new ClientData());

            // The first image starts a new WorksheetDrawing, and later ones append to the drawing
            // already in the part.
            var wsDrawing = newdrawing ? new WorksheetDrawing() : dp.WorksheetDrawing;
            wsDrawing.Append(ocm);

            DocumentFormat.OpenXml.Spreadsheet.Drawing drawing = new DocumentFormat.OpenXml.Spreadsheet.Drawing();
            drawing.Id = worksheetpart.GetIdOfPart(dp);

            wsDrawing.Save(dp);

            // The Drawing element that links the worksheet to its drawings part is appended only
            // once, with the first image.
            if (newdrawing)
                worksheetpart.Worksheet.Append(drawing);
        }

        public uint AddDataToSheet(Sheet sheet, uint startrowindex, string tempname, SheetFillingInfo filling)
        {
            // Concretize takes the filling data and start row and returns the rows and images to
            // insert.
            var concsheet = Template.TemplateSheets[tempname].Concretize(filling, startrowindex);
            var worksheetpart = GetWorksheetPart(sheet);
            // Column definitions are copied only while the sheet has none, so the first template
            // placed on a sheet sets them. On a fresh worksheet this runs before GetSheetData,
            // which keeps cols ahead of sheetData.
            if (worksheetpart.Worksheet.GetFirstChild<Columns>() == null)
            {
                var cols = Template.TemplateSheets[tempname].OriginalSheet.Worksheet.GetFirstChild<Columns>();
                if (cols != null)
                    worksheetpart.Worksheet.AppendChild(cols.Clone() as Columns);
            }
            
            var sheetdata = GetSheetData(worksheetpart);

            foreach (var image in concsheet.Images)
            {
                // Point X is used as the column and Y as the row.
                AddImageToSheet(sheet, (uint)image.Key.Y, (uint)image.Key.X, image.Value);
            }

            foreach (var row in concsheet.Rows)
            {
                sheetdata.Append(row);
            }
            // Callers can start the next block on the following row.
            return concsheet.GetLastRow();
        }

        public void Finish()
        {
            // Saves the workbook XML, then closes the package to write the file out.
            WorkbookPart.Workbook.Save();
            SpreadsheetDocument.Close();
        }

        #endregion
    }
}
