/*
 * Expands one Excel template worksheet into filled report rows. Concretize reads the template rows
 * in order and clones each one. It scans the clone's cells for $-prefixed markers that write
 * labels, titles, headers and images, pull in nested template parts, or bind cells to a table. A
 * row bound to a table becomes a template that CreateRow clones once for each selected data row. A
 * running output row counter keeps the template's vertical gaps while rows grow or vanish, and a
 * last pass rewrites every cell reference to its row's new index. The column helpers convert
 * between letters and zero-based numbers so that filter markers can shift cells sideways.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Linq;

using CellValues = DocumentFormat.OpenXml.Spreadsheet.CellValues;

namespace Sumo.Support.Reporting
{
    /// <summary>
    /// Pairs one template worksheet with the template that owns it, so that nested part markers can
    /// reach the owner's other sheets.
    /// </summary>
    class ExcelTemplateSheet
    {
        /// <summary>
        /// Concretize clones each row before editing it, so this sheet is not edited here and can
        /// be concretized many times, as a $$ part marker does once per table in its group.
        /// </summary>
        public DocumentFormat.OpenXml.Packaging.WorksheetPart OriginalSheet { get; private set; }
        /// <summary>
        /// Supplies GetCellValue for reading marker text and TemplateSheets for looking up the
        /// sheets that $$ markers name.
        /// </summary>
        public ExcelTemplate Parent { get; private set; }

        public ExcelTemplateSheet(ExcelTemplate parent, DocumentFormat.OpenXml.Packaging.WorksheetPart originalsheet)
        {
            this.Parent = parent;
            this.OriginalSheet = originalsheet;
        }

        /// <summary>
        /// Clones a template row and writes one data row into it. Every cell whose column letters
        /// equal a field's column takes that field's value. A null value becomes an empty
        /// string. Text matching IsNumber is typed Number, and anything else is typed String.
        /// </summary>
        private DocumentFormat.OpenXml.Spreadsheet.Row CreateRow(DocumentFormat.OpenXml.Spreadsheet.Row rowTemplate, FillingRow trow, SheetFillingInfo info, List<Field> fields)
        {
            // Cloning keeps the template row's styles and leaves firstrow2 unchanged, so the same
            // template row can be cloned again for every data row.
            DocumentFormat.OpenXml.Spreadsheet.Row clo = (DocumentFormat.OpenXml.Spreadsheet.Row)rowTemplate.Clone();

            foreach (DocumentFormat.OpenXml.Spreadsheet.Cell c in clo.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>())
            {

                // A cell matches a field when its reference with the digits removed equals the
                // field's column, so "D12" gives "D". When two fields share a column, the later
                // field's value stays because each one overwrites the cell.
                foreach (Field f in fields.Where(fil => new string(c.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()) == fil.Column))
                {
                    // The value is looked up in the data row's Cells by the field's TCol.
                    string value = trow.Cells[f.TCol];
                    if (value == null) value = "";
                    c.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(value);
                    // An empty string fails the pattern, so blank values are written as String
                    // cells.
                    if (IsNumber.IsMatch(value))
                    {
                        c.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(DocumentFormat.OpenXml.Spreadsheet.CellValues.Number);
                    }
                    else
                    {
                        c.DataType = new DocumentFormat.OpenXml.EnumValue<DocumentFormat.OpenXml.Spreadsheet.CellValues>(DocumentFormat.OpenXml.Spreadsheet.CellValues.String);
                    }
                }
                
            }

            return clo;
        }

        /// <summary>
        /// Accepts an optional sign, then digits with an optional point or a leading point, then an
        /// optional exponent. "12", "-3.5", ".5", "1." and "2E-3" match; "1,000", "1.2.3" and "" do
        /// not.
        /// </summary>
        private static readonly Regex IsNumber = new Regex(@"^[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)([Ee][-+]?[0-9]+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Chooses which rows of a bound table a data template row repeats for. Top/First map to
        /// First, Bottom/Last to Last, Middle and Only to themselves, and a missing or unknown
        /// token leaves All. First and Last take one row only when the table has two or more rows,
        /// and Middle takes the rows between them when there are three or more. Only takes the
        /// single row of a table with at most one. Rows marked First, Middle, Last and Only
        /// together render each row once: a one-row table uses Only, and a five-row table gives
        /// First, three Middle and Last.
        /// </summary>
        enum FillingRule
        {
            All,
            First,
            Middle,
            Last,
            Only
        }
        /// <summary>
        /// Turns column letters into a zero-based number, in base 26 with digits A=1 to Z=26,
        /// ignoring case. "A" gives 0, "Z" gives 25, "AA" gives 26*1+1-1 = 26 and "AB" gives 27.
        /// Callers pass the reference with its digits already removed.
        /// </summary>
        static int ExcelColumnId(char[] chars)
        {
            int result = 0;
            for (int i = 0;i < chars.Length;i++)
            {
                result *= 26;
                result += char.ToLowerInvariant(chars[i]) - 'a' + 1;
            }
            return result - 1;
        }

        /// <summary>
        /// Reverses ExcelColumnId by taking the last letter from (n-1)%26 and then dropping it. For
        /// id 27, n=28 gives B and then n=(28-1)/26=1 gives A, so the result is "AB". A negative id
        /// skips the loop and returns an empty string.
        /// </summary>
        static string ExcelColumnName(int id)
        {
            int n = id + 1;
            string res = string.Empty;
            while (n > 0)
            {
                int n1 = (n - 1) % 26;
                res = Convert.ToChar('A' + n1) + res;
                n = (n - n1) / 26;
            }
            return res;
        }

        /// <summary>
        /// Clones a cell and moves its reference sideways by columnoffset while keeping its row
        /// number, so "C5" with offset -1 becomes "B5". Filter markers call it with emptycol so
        /// that new cells land after the columns already added or removed in the same row.
        /// </summary>
        static DocumentFormat.OpenXml.Spreadsheet.Cell CellColumnOffset(DocumentFormat.OpenXml.Spreadsheet.Cell template, int columnoffset)
        {
            DocumentFormat.OpenXml.Spreadsheet.Cell clo = (DocumentFormat.OpenXml.Spreadsheet.Cell)template.Clone();
            string num = new string(clo.CellReference.Value.ToCharArray().Where(p => char.IsDigit(p)).ToArray());
            int colid = ExcelColumnId(clo.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray());
            colid += columnoffset;
            clo.CellReference = ExcelColumnName(colid) + num;
            return clo;
        }

        /// <summary>
        /// Returns this sheet's placed rows and image anchors. The first template row lands at (its
        /// template index - 1) + startrowindex, and later rows follow by template gap or by
        /// expansion. The walk stops at an $EndPart cell, and info.Tables["_"] is overwritten while
        /// $$ markers run.
        /// </summary>
        public ExcelConcretizedSheet Concretize(SheetFillingInfo info, uint startrowindex)
        {
            var rows = new ExcelConcretizedSheet(startrowindex);
            var rowstart = OriginalSheet.Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>();

            // Holds the fields gathered from the current data template row's bound cells. It is
            // cleared after that row is expanded so the next bound row starts empty.
            List<Field> fields = new List<Field>();

            // Holds the repeat rule of the current bound row. It is reset to All whenever a row's
            // first binding is read.
            FillingRule level = FillingRule.All;

            // Template index of the last placed row, so each new row can move currentrow forward
            // by the template gap and keep blank rows between them.
            uint basecurrentrow = 0;

            // Stays null until the first template row is handled; that row is placed by the
            // startrowindex offset instead of by gap.
            DocumentFormat.OpenXml.Spreadsheet.Row firstrow = null;
            // Set by an $EndPart cell; the row holding it and every later row are dropped.
            bool finish = false;
            // Output index of the last written row. It starts at startrowindex and is rebased when
            // the first row is placed.
            uint currentrow = startrowindex;
            
            foreach (DocumentFormat.OpenXml.Spreadsheet.Row rowTemplate in OriginalSheet.Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>().Elements<DocumentFormat.OpenXml.Spreadsheet.Row>())
            {
                //Clone row
                // create a new row based on info of the found row (including cell formatting)
                DocumentFormat.OpenXml.Spreadsheet.Row clo = (DocumentFormat.OpenXml.Spreadsheet.Row)rowTemplate.Clone();
                //Pattern
                //$Company:Column:test:Top
                //$Company:Column:test
                //$Company:Header:test
                //go through each cell to find pattern
                bool nofirst = false;
                // Set to this row's clone by the row's first Column or Cell binding, with table2
                // as the table whose rows fill it. While it is null, the row is handled as a plain
                // row.
                DocumentFormat.OpenXml.Spreadsheet.Row firstrow2 = null;
                FillingTable table2 = null;
                // Net column shift inside this row caused by filter markers. Each dropped marker
                // cell subtracts one and each extra middle column adds one, and later $! cells and
                // $!Image anchors are placed by it. Cells without those markers keep their
                // columns.
                int emptycol = 0;

                // Both lists are applied only after the cell walk ends. Removals run first and the
                // extra cells are then appended at the end of the row.
                List<DocumentFormat.OpenXml.Spreadsheet.Cell> extras = new List<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                List<DocumentFormat.OpenXml.Spreadsheet.Cell> todelete = new List<DocumentFormat.OpenXml.Spreadsheet.Cell>();
                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in clo.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                {
                    if (cell == null) continue;
                    // The cell's text is tested against each marker form in turn, and only the
                    // first form that matches is applied.
                    string value = Parent.GetCellValue(cell);
                    // The break skips todelete and extras, and the row is never placed because the
                    // row loop stops right after this cell walk.
                    if (value == "$EndPart")
                    {
                        finish = true;
                        nofirst = true;
                        break;
                    }
                    // The anchor is the cell's own template position, zero-based, so "C4" gives
                    // column 2 and row 3. The cell is removed only when the key exists; otherwise
                    // the marker text stays in place.
                    if (value.StartsWith("$Image:"))
                    {
                        string key = value.Replace("$Image:", "").Trim();
                        if (info.Images.ContainsKey(key))
                        {
                            todelete.Add(cell);
                            int r = Convert.ToInt32(new string(cell.CellReference.Value.ToCharArray().Where(p => char.IsDigit(p)).ToArray())) - 1;
                            int c = ExcelColumnId(cell.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray());
                            rows.Images.Add(new KeyValuePair<Point, FillingImage>(new Point(c, r), info.Images[key]));
                        }
                    }
                    else if (value.StartsWith("$!Image:"))
                    {
                        string key = value.Replace("$!Image:", "").Trim();
                        if (info.Images.ContainsKey(key))
                        {
                            todelete.Add(cell);
                            int r = Convert.ToInt32(new string(cell.CellReference.Value.ToCharArray().Where(p => char.IsDigit(p)).ToArray())) - 1;
                            int c = ExcelColumnId(cell.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray());
                            c += emptycol;
                            rows.Images.Add(new KeyValuePair<Point, FillingImage>(new Point(c, r), info.Images[key]));
                        }
                    }
                    else if (value.IndexOf("$Label:", StringComparison.Ordinal) != -1)
                    {
                        string key = value.Replace("$Label:", "").Trim();
                        //Has input
                        if (info.Labels.ContainsKey(key))
                        {
                            cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Labels[key]);
                            cell.DataType = CellValues.String;
                        }
                    }
                    else if (value.StartsWith("$$") && value != "$$")
                    {
                        string[] parts = value.Substring(2).Split(':');

                        foreach (string tablename in info.TableGroups[parts[0]])
                        {
                            info.Tables["_"] = info.Tables[tablename];
                            ExcelConcretizedSheet partSheet = Parent.TemplateSheets[parts[1]].Concretize(info, currentrow + 1);
                            rows.Rows.AddRange(partSheet.Rows);
                            rows.Images.AddRange(partSheet.Images);
                            currentrow = Convert.ToUInt32(partSheet.GetLastRow());
                        }

                        // Unless this is the first template row, the marker row itself is not
                        // placed. basecurrentrow is not moved here, so the next row's gap is
                        // counted from the row before the marker row.
                        nofirst = true;
                    }
                    else if (value.StartsWith("$!") && value != "$!")
                    {
                        //filter
                        string[] parts = value.Substring(2).Split(':');
                        string tableid = parts[0];
                        if (info.Tables.ContainsKey(tableid))
                        {
                            switch (parts[1])
                            {
                                // The Cell form also binds each new cell to its column as a Field,
                                // so the header text is replaced by data when the row expands, and
                                // it makes this row the data template.
                                case "Cell":
                                    todelete.Add(cell);
                                    switch (parts[3])
                                    {
                                        case "Only":
                                            if (info.Tables[tableid].OrderedColumns.Count == 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[0].Header);
                                                headerc.DataType = CellValues.String;

                                                fields.Add(new Field(new string(headerc.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), info.Tables[tableid], info.Tables[tableid].OrderedColumns[0]));
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                        case "Left":
                                            if (info.Tables[tableid].OrderedColumns.Count > 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[0].Header);
                                                headerc.DataType = CellValues.String;

                                                fields.Add(new Field(new string(headerc.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), info.Tables[tableid], info.Tables[tableid].OrderedColumns[0]));
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                        case "Middle":
                                            // With four columns this creates cells for columns 1
                                            // and 2 at offsets emptycol and emptycol+1, leaving
                                            // emptycol one higher. The -1 after the loop accounts
                                            // for the marker cell itself, so three columns net
                                            // zero and two columns net -1.
                                            for (int i = 1; i < info.Tables[tableid].OrderedColumns.Count - 1; i++)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[i].Header);
                                                headerc.DataType = CellValues.String;

                                                fields.Add(new Field(new string(headerc.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), info.Tables[tableid], info.Tables[tableid].OrderedColumns[i]));

                                                emptycol += 1;
                                            }
                                            emptycol -= 1;
                                            break;
                                        case "Right":
                                            if (info.Tables[tableid].OrderedColumns.Count > 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns.Last().Header);
                                                headerc.DataType = CellValues.String;

                                                fields.Add(new Field(new string(headerc.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), info.Tables[tableid], info.Tables[tableid].OrderedColumns.Last()));
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                    }

                                    // Only the row's first binding sets table2 and the rule. Here
                                    // the level token is parts[2] and is read only when the marker
                                    // has more than three parts.
                                    if (firstrow2 == null)
                                    {
                                        firstrow2 = clo;
                                        table2 = info.Tables[tableid];
                                        level = FillingRule.All;
                                        if (parts.Length > 3)
                                        {
                                            switch (parts[2])
                                            {
                                                case "Only":
                                                    level = FillingRule.Only;
                                                    break;
                                                case "Top":
                                                case "First":
                                                    level = FillingRule.First;
                                                    break;
                                                case "Middle":
                                                    level = FillingRule.Middle;
                                                    break;
                                                case "Bottom":
                                                case "Last":
                                                    level = FillingRule.Last;
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                // The Header form places the same header cells as Cell but binds
                                // no fields, so the row stays a plain row.
                                case "Header":
                                    todelete.Add(cell);
                                    switch (parts[2])
                                    {
                                        case "Only":
                                            if (info.Tables[tableid].OrderedColumns.Count == 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[0].Header);
                                                headerc.DataType = CellValues.String;
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                        case "Left":
                                            if (info.Tables[tableid].OrderedColumns.Count > 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[0].Header);
                                                headerc.DataType = CellValues.String;
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                        case "Middle":
                                            for (int i = 1; i < info.Tables[tableid].OrderedColumns.Count - 1; i++)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns[i].Header);
                                                headerc.DataType = CellValues.String;
                                                emptycol += 1;
                                            }
                                            emptycol -= 1;
                                            break;
                                        case "Right":
                                            if (info.Tables[tableid].OrderedColumns.Count > 1)
                                            {
                                                DocumentFormat.OpenXml.Spreadsheet.Cell headerc = CellColumnOffset(cell, emptycol);
                                                extras.Add(headerc);
                                                headerc.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].OrderedColumns.Last().Header);
                                                headerc.DataType = CellValues.String;
                                            }
                                            else
                                            {
                                                //remove cell create empty column in this row
                                                emptycol -= 1;
                                            }
                                            break;
                                    }
                                    break;
                                case "Title":
                                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].Title);
                                    cell.DataType = CellValues.String;
                                    break;
                                case "Info":
                                    // Info writes the entry of the table's Info that parts[2]
                                    // names.
                                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].Info[parts[2]]);
                                    cell.DataType = CellValues.String;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else if (value.StartsWith("$") && value != "$")
                    {
                        //tablename:column
                        string[] parts = value.Substring(1).Split(':');
                        string tableid = parts[0];
                        //make sure its a valid table binding
                        if (info.Tables.ContainsKey(tableid))
                        {
                            switch (parts[1])
                            {
                                case "Column":
                                    // The first Column binding in a row makes it the data
                                    // template; later bindings in the same row only add fields
                                    // that read from the same table2.
                                    if (firstrow2 == null)
                                    {
                                        firstrow2 = clo;
                                        table2 = info.Tables[tableid];
                                        level = FillingRule.All;

                                        if (parts.Length > 3)
                                        {
                                            switch (parts[3])
                                            {
                                                case "Only":
                                                    level = FillingRule.Only;
                                                    break;
                                                case "Top":
                                                case "First":
                                                    level = FillingRule.First;
                                                    break;
                                                case "Middle":
                                                    level = FillingRule.Middle;
                                                    break;
                                                case "Bottom":
                                                case "Last":
                                                    level = FillingRule.Last;
                                                    break;
                                            }
                                        }

                                        // A fifth part names a child table. An unknown name makes
                                        // table2 a new FillingTable instead of the parent table,
                                        // and no field is added for that cell below.
                                        if (parts.Length > 4)
                                        {
                                            if (info.Tables[tableid].ChildTables.ContainsKey(parts[4]))
                                            {
                                                table2 = info.Tables[tableid].ChildTables[parts[4]];
                                            }
                                            else
                                            {
                                                table2 = new FillingTable("none");
                                            }
                                        }
                                    }
                                    // For a child binding the column comes from the child table,
                                    // while the data rows come from table2.
                                    if (parts.Length > 4)
                                    {
                                        if (info.Tables[tableid].ChildTables.ContainsKey(parts[4]))
                                        {
                                            //child table entry
                                            fields.Add(new Field(new string(cell.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), table2, info.Tables[tableid].ChildTables[parts[4]].Columns[parts[2]]));
                                        }
                                    }
                                    else
                                    {
                                        fields.Add(new Field(new string(cell.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray()), table2, info.Tables[tableid].Columns[parts[2]]));
                                    }
                                    break;
                                case "Header":
                                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].Columns[parts[2]].Header);
                                    cell.DataType = CellValues.String;
                                    break;
                                case "Title":
                                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].Title);
                                    cell.DataType = CellValues.String;
                                    break;
                                case "Info":
                                    cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(info.Tables[tableid].Info[parts[2]]);
                                    cell.DataType = CellValues.String;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // A cell still stored as a shared-string index is rewritten as a literal
                    // String holding the text read above, so the placed row carries the text
                    // itself. Marker cells rewritten earlier already have DataType String and are
                    // skipped.
                    if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                    {
                        cell.CellValue = new DocumentFormat.OpenXml.Spreadsheet.CellValue(value);
                        cell.DataType = CellValues.String;
                    }
                }
                if (finish) break;
                // Removals run before the appends, so the new cells land after the row's remaining
                // cells.
                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell e in todelete)
                {
                    e.Remove();
                }
                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell e in extras)
                {
                    clo.Append(e);
                }

                //deal with current row
                if (firstrow == null)
                {
                    firstrow = clo;
                    basecurrentrow = clo.RowIndex;
                    currentrow = (basecurrentrow - 1) + currentrow;
                    clo.RowIndex = currentrow;
                    rows.Rows.Add(clo);
                }
                else
                {
                    // For a data template row, currentrow first moves to one less than where the
                    // gap would put the row, and each data row then adds one. With the last placed
                    // row at 5 and a gap of one, currentrow becomes 5 and three data rows land on
                    // 6, 7 and 8. With no data rows currentrow stays 5, so the next template row
                    // one below takes row 6 in place of the empty block.
                    if (firstrow2 != null)
                    {
                        currentrow = currentrow - 1;
                        currentrow += (clo.RowIndex - basecurrentrow);
                        basecurrentrow = clo.RowIndex;
                        List<FillingRow> mtable = table2.Rows;
                        // Narrows the table's rows to those the FillingRule allows; All keeps
                        // every row.
                        switch (level)
                        {
                            case FillingRule.Only:
                                if (mtable.Count > 1)
                                {
                                    mtable = new List<FillingRow>();
                                }
                                break;
                            case FillingRule.First:
                                mtable = new List<FillingRow>();
                                if (table2.Rows.Count > 1)
                                    mtable.Add(table2.Rows.First());
                                break;
                            case FillingRule.Last:
                                mtable = new List<FillingRow>();
                                if (table2.Rows.Count > 1)
                                    mtable.Add(table2.Rows.Last());
                                break;
                            case FillingRule.Middle:
                                mtable = new List<FillingRow>();
                                if (table2.Rows.Count > 2)
                                {
                                    for (int i = 1; i < (table2.Rows.Count - 1); i++)
                                    {
                                        mtable.Add(table2.Rows[i]);
                                    }
                                }
                                break;
                        }
                        // Each data row clones firstrow2, which is the template row after its
                        // marker cells were removed and extras appended, and then fills the bound
                        // cells.
                        foreach (FillingRow trow in mtable)
                        {
                            DocumentFormat.OpenXml.Spreadsheet.Row row = CreateRow(firstrow2, trow, info, fields);
                            currentrow += 1;
                            row.RowIndex = currentrow;
                            rows.Rows.Add(row);
                        }
                        // Setting nofirst keeps the template row itself from also being placed as
                        // a plain row.
                        firstrow2 = null;
                        fields.Clear();
                        nofirst = true;
                    }
                    // A plain row moves currentrow forward by the template gap so blank template
                    // rows stay blank. With template rows 4 and 7 and row 4 placed at 10, this row
                    // lands at 13.
                    if (!nofirst)
                    {
                        currentrow = (currentrow + (clo.RowIndex - basecurrentrow));
                        basecurrentrow = clo.RowIndex;

                        clo.RowIndex = currentrow;

                        rows.Rows.Add(clo);
                    }
                }
            }
            // Cells of cloned rows still carry their template row numbers. Each reference keeps
            // its column letters and takes the row's final index, so "B6" in a row placed at 11
            // becomes "B11". This also covers part rows added by $$ markers.
            foreach (DocumentFormat.OpenXml.Spreadsheet.Row row in rows.Rows)
            {
                foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in row.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>())
                {
                    string columnName = new string(cell.CellReference.Value.ToCharArray().Where(p => !char.IsDigit(p)).ToArray());
                    cell.CellReference = columnName + ((int)row.RowIndex.Value);
                }
            }
            return rows;
        }
    }
}
