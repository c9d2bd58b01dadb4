/*
 * Lays out and draws a grid of output rows against a list of column descriptors, with a fixed name
 * column on the left, a unit column on the right and a header band on top, and maps mouse points
 * back to grid positions. CalculateSizes sets the measured name, unit and title sizes that Paint
 * and HitTest read, and Paint records the unit column's screen span that HitTest uses. Paint also
 * stamps each column's index and X span and each row's Y span. Selection, HitTest results and
 * GetCellContent share one grid numbering: column -1 is the name column, Columns.Count is the unit
 * column and row -1 is the header.
 */
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.Tables.CustomCharts
{
    internal class TableChart
    {
        public List<OutputRow> DataSource { get; set; }
        public List<ColumnDescriptor> Columns { get; set; }
        public float ItemHeight { get; set; }
        /// <summary>
        /// A positive override wins; zero or a negative value falls back to the height computed by
        /// CalculateSizes.
        /// </summary>
        public float TitleHeight
        {
            get => this.TitleHeightOverride > 0 ? this.TitleHeightOverride : this.CalculatedTitleHeight;
        }
        public float TitleHeightOverride { get; set; }
        public float CalculatedTitleHeight { get; private set; }
        public float MinContentWidth { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color HeaderColor { get; set; }
        public float CalculatedNameWidth { get; private set; }
        public float NameWidthOverride { get; set; }
        public float NameWidth { get => this.NameWidthOverride > 0 ? this.NameWidthOverride : this.CalculatedNameWidth; }
        public float CalculatedUnitWidth { get; private set; }
        public float UnitWidthOverride { get; set; }
        public float UnitWidth { get => this.UnitWidthOverride > 0 ? this.UnitWidthOverride : this.CalculatedUnitWidth; }
        public float ContentWidth { get; private set; }
        public float ContentHeight { get; private set; }
        public float ContentHSpace { get; private set; }
        public float ContentVSpace { get; private set; }
        public float UnitColumnXStart { get; private set; }
        public float UnitColumnXEnd { get; private set; }
        public Font Font { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }
        /// <summary>
        /// Held in grid cells, not pixels: Left to Right and Top to Bottom are half-open column and
        /// row ranges in the shared numbering.
        /// </summary>
        public Rectangle Selection { get; set; }
        public Color SelectionColor { get; set; }

        /// <summary>
        /// Shared by every instance and recoloured before each use, so its colour must be set
        /// before every fill or draw.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(Color.White);
        private static Pen _pn = new Pen(Color.Black);

        private Logic.Projects.V1.BasicProject _project;
        private string _unit;
        private string _name;

        /// <summary>
        /// Singleton descriptors that give the text for the name and unit columns of a row.
        /// </summary>
        private SymbolDescriptor _namecol = SymbolDescriptor.Instance;
        private UnitDescriptor _unitcol = UnitDescriptor.Instance;

        public TableChart(Logic.Projects.V1.BasicProject project)
        {
            _project = project;
            // For example, a DPI ratio of 1.5 gives a row height of 30; the product is truncated
            // to a whole number.
            ItemHeight = (int)(20 * Support.DataManipulation.SumoSettings.GUISettings.DPIHandler.DPIRatio);
            MinContentWidth = 100;
            Width = 300;
            Height = 300;
            BackColor = Color.White;
            ForeColor = Color.Black;
            HeaderColor = Color.FromArgb(240, 240, 255);
            SelectionColor = Color.LightBlue;
            _unit = "Unit";
            _name = "Name";

            Font = SystemFonts.DefaultFont;

            Columns = new List<ColumnDescriptor>();
            DataSource = new List<OutputRow>();

            // A sentinel that can match no cell, because the lowest grid index is -1 and the width
            // is zero; ClearSelection uses the same value.
            this.Selection = new Rectangle(-2, -2, 0, 0);
        }

        //It calculates dynamic sizes and names
        public void CalculateSizes(Graphics gr)
        {
            // The translated titles are stored here and later drawn by Paint and returned by
            // GetCellContent; until this first runs they are the literal "Name" and "Unit".
            _name = Support.Conversion.LanguageSupport.Instance().Translate(SymbolDescriptor.Instance.Title);
            _unit = Support.Conversion.LanguageSupport.Instance().Translate(UnitDescriptor.Instance.Title);

            float minnamewidth = gr.MeasureString(_name, this.Font).Width;
            float minunitwidth = gr.MeasureString(_unit, this.Font).Width;

            // The unit column must fit both its title and the widest unit text the converter can
            // produce.
            float wd = Support.Conversion.UnitConverter.MasterInstance.GetWidestUnit(this.Font);
            if (wd > minunitwidth)
                minunitwidth = wd;

            ContentHeight = DataSource.Count * ItemHeight;

            //Calculates minimum mandatory widths where possible
            foreach (OutputRow row in this.DataSource)
            {
                // Each name is measured, truncated and given one extra pixel, and the widest one
                // sets the minimum width of the name column.
                wd = (int)gr.MeasureString(this._namecol.GetStringValue(row, null, Sumo.Support.Conversion.UnitConverter.MasterInstance), this.Font).Width + 1;
                if (wd > minnamewidth)
                    minnamewidth = wd;
            }


            this.ContentWidth = 0;
            float ts = 0;
            // Each title is measured wrapped within its column width, and the tallest one drives
            // the header height.
            foreach (ColumnDescriptor col in this.Columns)
            {
                this.ContentWidth += col.ColumnWidth;
                float h = gr.MeasureString(col.Title, this.Font, new SizeF(col.ColumnWidth, 1000)).Height;
                if (h > ts)
                    ts = h;
            }

            //If too narrow, proportionately cut the name and unit columns
            if (minnamewidth + minunitwidth + this.MinContentWidth > this.Width)
            {
                // The overflow is taken from the name and unit columns in proportion to their
                // widths. Example: name 120, unit 80, MinContentWidth 100 and Width 250 give an
                // overflow of 50 and leave name 90 and unit 60.
                wd = minnamewidth + minunitwidth + this.MinContentWidth - this.Width;
                float total = minnamewidth + minunitwidth;
                minnamewidth = minnamewidth - wd * minnamewidth / total;
                minunitwidth = minunitwidth - wd * minunitwidth / total;
                // Clamped so that a very narrow chart never yields a negative width.
                if (minnamewidth <= 0)
                    minnamewidth = 0;
                if (minunitwidth <= 0)
                    minunitwidth = 0;
            }


            this.CalculatedNameWidth = minnamewidth;
            this.CalculatedUnitWidth = minunitwidth;
            ContentHSpace = Width - NameWidth - UnitWidth;
            ContentVSpace = Height - TitleHeight;
            // Rounds up to whole rows, always adding one. With ItemHeight 20, a title height of 25
            // gives 40, and a title height of exactly 20 also gives 40.
            this.CalculatedTitleHeight = ((int)(ts / ItemHeight) + 1) * ItemHeight;
        }
        public void Paint(Graphics gr)
        {
            // Data columns start right after the name column and shift left by the horizontal
            // scroll; rows start below the header and shift up by the vertical scroll.
            float x = NameWidth - HorizontalOffset;
            float y = TitleHeight - VerticalOffset;
            _br.Color = BackColor;
            _pn.Color = ForeColor;

            // Drawing is layered: cells first, then the header band, grid lines, name and unit
            // columns and corner cells, each painting over whatever scrolled beneath it.
            gr.FillRectangle(_br, 0, 0, Width, Height);

            float nx = x, ny = y;
            int cix = 0, rix = 0;

            float cellsendx = 0,
                 contentstartx = 0,
                  rowendy = 0,
                  tableendy = 0,
                  unitcolumnstartx = 0;

            _br.Color = ForeColor;
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            cellsendx = NameWidth;
            nx = x;

            // Stores each column's screen span for other code to use. Each column is given
            // its position in Columns as ColumnIndex.
            foreach (ColumnDescriptor coli in this.Columns)
            {
                coli.ColumnIndex = cix;
                coli.StartX = nx;
                coli.EndX = nx + coli.ColumnWidth;
                nx += coli.ColumnWidth;
                cix++;
            }

            // The unit column follows the last data column but never goes past the right edge.
            // Example: Width 300, UnitWidth 50 and columns ending at 400 pin it to 250..300.
            cellsendx = nx;
            if (cellsendx > Width - UnitWidth)
                cellsendx = Width - UnitWidth;
            // Despite its name, this is the right edge of the unit column and so the right edge of
            // the whole table.
            contentstartx = cellsendx + UnitWidth;

            unitcolumnstartx = cellsendx;

            // HitTest reads these pixel bounds to recognise the unit column and its border lines.
            this.UnitColumnXStart = unitcolumnstartx;
            this.UnitColumnXEnd = contentstartx;



            ny = y;
            // The Y span is set for every row, visible or not.
            foreach (OutputRow rowi in this.DataSource)
            {
                rowi.StartY = ny;
                rowi.EndY = ny + ItemHeight;
                ny += ItemHeight;
            }

            rowendy = ny;
            // The outer border stops at the last row or at the chart's bottom edge, whichever
            // comes first.
            tableendy = Math.Min(rowendy, this.Height);

            cix = 0;
            rix = 0;
            ny = y;
            nx = x;

            // Cell text stays on one line, while the header text allowed to wrap below matches how
            // CalculateSizes measured the titles.
            sf.FormatFlags |= StringFormatFlags.NoWrap;
            foreach (OutputRow rowi in this.DataSource)
            {
                // A row whose top is above zero is skipped whole, but rix still counts up so that
                // selection matching stays on the right rows; rows below Height end the loop.
                if (ny > Height)
                    break;
                else if (ny < 0)
                {
                    rix++;
                    ny += ItemHeight;
                    continue;
                }

                nx = x;
                cix = 0;
                foreach (ColumnDescriptor coli in this.Columns)
                {
                    // Columns lying wholly left of the view are skipped while still advancing cix;
                    // anything beyond Width stops the row.
                    if (nx > Width)
                        break;
                    else if (nx + coli.ColumnWidth < 0)
                    {
                        cix++;
                        nx += coli.ColumnWidth;
                        continue;
                    }

                    _br.Color = ForeColor;

                    RectangleF cellrect = new RectangleF(nx, ny, coli.ColumnWidth, ItemHeight);
                    
                    
                    // Selection highlight takes precedence over value colouring for the same cell.
                    if (Selection.Left <= cix && Selection.Right > cix
                        && Selection.Top <= rix && Selection.Bottom > rix)
                    {
                        _br.Color = SelectionColor;
                        gr.FillRectangle(_br, cellrect);
                        _br.Color = ForeColor;
                    }
                    else
                    {
                        // Colouring from the column is used only when the row has a Coloring, the
                        // cell exists and is not in error.
                        if (rowi.Coloring != null && rowi.Cells.ContainsKey(coli) && !rowi.Cells[coli].IsError())
                        {
                            _br.Color = coli.GetColor(rowi);
                            gr.FillRectangle(_br, cellrect);
                            _br.Color = ForeColor;
                        }
                    }
                    

                    // Placeholder shown when the row has no cell for this column.
                    string t = "BUG";
                    if (rowi.Cells.ContainsKey(coli))
                    {
                        if (rowi.Cells[coli].IsError())
                            _br.Color = Color.Red;
                        t = coli.GetStringValue(rowi, rowi.Formatter, Support.Conversion.UnitConverter.MasterInstance);
                    }
                    
                    gr.DrawString(t, Font, _br, cellrect, sf);

                    nx += coli.ColumnWidth;
                    cix++;
                }


                rix++;
                ny += ItemHeight;
            }
            // This band covers cells that were scrolled up under the header.
            _br.Color = this.HeaderColor;
            gr.FillRectangle(_br, 0, 0, contentstartx, TitleHeight);


            _br.Color = ForeColor;
            nx = x;
            cix = 0;
            // The header is row -1, so a header cell is highlighted when the selection's row range
            // includes -1.
            int selix = -1;
            sf.FormatFlags &= ~StringFormatFlags.NoWrap;
            foreach (ColumnDescriptor coli in this.Columns)
            {
                if (nx > Width)
                    break;
                else if (nx + coli.ColumnWidth < 0)
                {
                    nx += coli.ColumnWidth;
                    cix++;
                    continue;
                }
                RectangleF rect = new RectangleF(nx, 0, coli.ColumnWidth, TitleHeight);
                if (Selection.Left <= cix && Selection.Right > cix
                    && Selection.Top <= selix && Selection.Bottom > selix)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rect);
                    _br.Color = ForeColor;
                }
                sf.Alignment = StringAlignment.Center;
                gr.DrawString(coli.Title, Font, _br, rect, sf);

                nx += coli.ColumnWidth;
                cix++;
            }


            // Vertical lines are drawn only strictly between the name column edge and the unit
            // column, so they never cross those fixed columns.
            nx = x;
            foreach (ColumnDescriptor coli in this.Columns)
            {
                if (nx > Width)
                    break;
                else if (nx + coli.ColumnWidth < 0)
                {
                    nx += coli.ColumnWidth;
                    continue;
                }
                if (nx > NameWidth && nx < cellsendx)
                {
                    gr.DrawLine(_pn, nx, 0, nx, rowendy);
                }
                nx += coli.ColumnWidth;
            }

            // Blanks the name and unit areas so that cells scrolled sideways beneath them are
            // hidden before their own text is drawn.
            _br.Color = BackColor;
            gr.FillRectangle(_br, 0, 0, NameWidth, Height);
            gr.FillRectangle(_br, cellsendx, 0, UnitWidth, Height);

            ny = y;
            _br.Color = ForeColor;
            cix = -1;
            rix = 0;
            sf.FormatFlags |= StringFormatFlags.NoWrap;
            foreach (OutputRow rowi in this.DataSource)
            {
                if (ny > Height)
                    break;
                else if (ny < 0)
                {
                    ny += ItemHeight;
                    rix++;
                    continue;
                }


                RectangleF rect = new RectangleF(0, ny, NameWidth, ItemHeight);
                cix = -1;
                if (Selection.Left <= cix && Selection.Right > cix
                    && Selection.Top <= rix && Selection.Bottom > rix)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rect);
                    _br.Color = ForeColor;
                }

                sf.Alignment = StringAlignment.Near;
                gr.DrawString(this._namecol.GetStringValue(rowi, null, Support.Conversion.UnitConverter.MasterInstance), Font, _br, rect, sf);

                

                rect = new RectangleF(cellsendx, ny, UnitWidth, ItemHeight);
                // The unit column takes index Columns.Count in selection checks, just as the name
                // column takes -1.
                cix = this.Columns.Count;
                if (Selection.Left <= cix && Selection.Right > cix
                    && Selection.Top <= rix && Selection.Bottom > rix)
                {
                    _br.Color = SelectionColor;
                    gr.FillRectangle(_br, rect);
                    _br.Color = ForeColor;
                }
                sf.Alignment = StringAlignment.Center;
                gr.DrawString(this._unitcol.GetStringValue(rowi, null, Support.Conversion.UnitConverter.MasterInstance), Font, _br, rect, sf);

                // Row separators are skipped while the row's top lies within the header, so they
                // do not cross the header band.
                if (ny > TitleHeight)
                    gr.DrawLine(_pn, 0, ny, contentstartx, ny);
                ny += ItemHeight;
                rix++;
            }
            gr.DrawLine(_pn, 0, ny, contentstartx, ny);

            // A corner header cell is highlighted when the selection includes row -1 and reaches
            // its column: Left == -1 for the name column, Right past Columns.Count for the unit
            // column.
            _br.Color = (Selection.Top == -1 && Selection.Left == -1) ? SelectionColor : HeaderColor;
            gr.FillRectangle(_br, 0, 0, NameWidth, TitleHeight);

            _br.Color = (Selection.Top == -1 && Selection.Right > Columns.Count) ? SelectionColor: HeaderColor;
            gr.FillRectangle(_br, cellsendx, 0, contentstartx - cellsendx , TitleHeight);

            _br.Color = ForeColor;

            gr.DrawLine(_pn, NameWidth, 0, NameWidth, rowendy);
            gr.DrawLine(_pn, cellsendx, 0, cellsendx, rowendy);
            gr.DrawLine(_pn, 0, TitleHeight, contentstartx, TitleHeight);

            RectangleF namerect = new RectangleF(0, 0, NameWidth, TitleHeight);
            sf.Alignment = StringAlignment.Near;
            gr.DrawString(this._name, Font, _br, namerect, sf);

            namerect = new RectangleF(cellsendx, 0, UnitWidth, TitleHeight);
            sf.Alignment = StringAlignment.Center;
            gr.DrawString(this._unit, Font, _br, namerect, sf);
            
            // The outline ends at contentstartx horizontally and at tableendy vertically.
            gr.DrawRectangle(_pn, 0, 0, contentstartx, tableendy);
        }

        public TableChartHitTestResult HitTest(Point p)
        {
            // Points further right than the unit column's right edge plus the grab radius hit
            // nothing.
            if (p.X > this.UnitColumnXEnd + Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius)
            {
                return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);
            }
            if (p.Y < this.TitleHeight)
            {
                if (p.X <= this.NameWidth)
                {
                    // Near the name column's right edge the column line -1 is reported, which is
                    // the border between the name column and the first data column.
                    if (p.X >= this.NameWidth - Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, -1, -1);
                    }
                    else if (p.Y >= this.TitleHeight - 5)
                    {
                        // The bottom 5 pixels of the name header are the header row's border line.
                        return new TableChartHitTestResult(TableChartHitEnum.HeaderRowLine, -1, -1);
                    }
                    return new TableChartHitTestResult(TableChartHitEnum.NameHeader, -1, -1);
                }
                else if (p.X >= this.UnitColumnXStart)
                {
                    // The unit header's left edge is the line after the last data column
                    // (Columns.Count - 1) and its right edge is line Columns.Count.
                    if (p.X < this.UnitColumnXStart + Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, this.Columns.Count - 1, -1);
                    }
                    if (p.X > this.UnitColumnXEnd - Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, this.Columns.Count, -1);
                    }
                    return new TableChartHitTestResult(TableChartHitEnum.UnitHeader, this.Columns.Count, -1);
                }

                //below calculations replicate the ones in Paint()
                float x = this.NameWidth - this.HorizontalOffset;

                int ix = 0;
                foreach (ColumnDescriptor colt in this.Columns)
                {
                    // Both edges are inclusive, so a point exactly on a shared border matches the
                    // earlier column first.
                    if (x <= p.X && x + colt.ColumnWidth >= p.X)
                    {
                        if (x >= p.X - Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius)
                        {
                            return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, ix - 1, -1);
                        }
                        if (x + colt.ColumnWidth - Support.DataManipulation.Constants.TableChart.ColumnLineSelectRadius <= p.X)
                        {
                            return new TableChartHitTestResult(TableChartHitEnum.ColumnLine, ix, -1);
                        }
                        return new TableChartHitTestResult(TableChartHitEnum.ColumnHeader, ix, -1);
                    }
                    x += colt.ColumnWidth;
                    ix++;
                }
            }
            else
            {
                // Example: TitleHeight 40, ItemHeight 20, no scroll and Y 85 give (85 - 40) / 20 =
                // 2.25, which truncates to row 2.
                int rowix = (int)((p.Y + this.VerticalOffset - this.TitleHeight) / this.ItemHeight);
                if (rowix < 0 || rowix >= this.DataSource.Count)
                {
                    return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);
                }
                else if (p.X <= this.NameWidth)
                {
                    // This uses the screen position of the header line, so it matches only just
                    // below the header whatever the vertical scroll is.
                    if (p.Y <= this.TitleHeight + 5)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.HeaderRowLine, -1, -1);
                    }
                    return new TableChartHitTestResult(TableChartHitEnum.NameColumn, -1, rowix);
                }
                else if (p.X >= this.UnitColumnXStart)
                {
                    // The unit column is reported with column index Columns.Count, like in
                    // Selection.
                    return new TableChartHitTestResult(TableChartHitEnum.UnitColumn, this.Columns.Count, rowix);
                }

                float x = this.NameWidth - this.HorizontalOffset;
                int ix = 0;
                foreach (ColumnDescriptor colt in this.Columns)
                {
                    if (x <= p.X && x + colt.ColumnWidth >= p.X)
                    {
                        return new TableChartHitTestResult(TableChartHitEnum.Cell, ix, rowix);
                    }
                    x += colt.ColumnWidth;
                    ix++;
                }
            }

            // Reached when a header point falls past the last data column but before the unit
            // column.
            return new TableChartHitTestResult(TableChartHitEnum.None, -1, -1);
        }
        public void ClearSelection()
        {
            // Resets to the sentinel, which SomethingSelected rejects because Left is below -1.
            this.Selection = new Rectangle(-2, -2, 0, 0);
        }
        public bool SomethingSelected()
        {
            // A valid selection starts no lower than the name column or header (-1) and spans at
            // least one cell.
            if (this.Selection.Left >= -1 && this.Selection.Top >= -1 && this.Selection.Width > 0 && this.Selection.Height > 0)
                return true;
            return false;
        }
        public string GetCellContent(int x, int y)
        {
            // The accepted range is x from -1 to Columns.Count and y from -1 to the last row;
            // anything outside returns an empty string.
            if (x < -1 || y < -1 || x >= this.Columns.Count + 1 || y >= this.DataSource.Count)
            {
                return "";
            }

            if (y == -1)//heaedr
            {
                if (x == -1)
                {
                    // These header texts come from the last CalculateSizes call.
                    return this._name;
                }
                else if (x == this.Columns.Count)
                {
                    return this._unit;
                }
                return this.Columns[x].Title;
            }

            // Uses a fresh EmptyFormatter rather than the row's own Formatter that Paint draws
            // with, so the text returned here can differ from what is shown.
            Support.Conversion.EmptyFormatter fm = new Support.Conversion.EmptyFormatter();
            if (x == -1)
            {
                return this._namecol.GetStringValue(this.DataSource[y], fm, Support.Conversion.UnitConverter.MasterInstance);
            }
            else if (x == this.Columns.Count)
            {
                return this._unitcol.GetStringValue(this.DataSource[y], fm, Support.Conversion.UnitConverter.MasterInstance);
            }
            return this.Columns[x].GetStringValue(this.DataSource[y], fm, Support.Conversion.UnitConverter.MasterInstance);
        }
    }

    /// <summary>
    /// Immutable result of HitTest. ColumnIndex uses the shared grid numbering, and -1 in RowIndex
    /// means the hit is in the header or has no row.
    /// </summary>
    internal class TableChartHitTestResult
    {
        public TableChartHitEnum Type { get; protected set; }
        public int ColumnIndex { get; protected set; }
        public int RowIndex { get; protected set; }
        public TableChartHitTestResult(TableChartHitEnum type, int col, int row)
        {
            this.Type = type;
            this.ColumnIndex = col;
            this.RowIndex = row;
        }
    }
}
