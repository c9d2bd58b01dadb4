/*
 * Draws a grouped bar chart with GDI+. Columns are categories along the x axis, and rows are
 * series that store one native value per column in HistoRow.Cells. Each column draws one bar per
 * visible row. Paint lays out the axes, the y grid and the bars, and stores every bar's rectangle
 * and each column's horizontal span; Pointing later uses these to turn a position back into a
 * value label. SetMax, which Paint calls when AutoScale is on, takes the y range from the
 * unit-converted values. RCode and SaveToFile write the data as an R barplot script, and
 * LoadFromStream reads the data part of such a script back through Init.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Barcharts.CustomCharts
{
    internal class Histogram
    {
        private float _width = 200;
        private float _height = 200;
        /// <summary>
        /// Requested number of y grid intervals; Paint may draw fewer when labels would not fit.
        /// </summary>
        private int _splitCountY = 10;
        private Color _backColor = System.Drawing.Color.White;
        private Color _foreColor = System.Drawing.Color.Black;
        /// <summary>
        /// Number format for y labels; the formatted MaxY also sets the width of the left margin.
        /// </summary>
        private string _yFormat = "0.00";
        private Font _font = System.Drawing.SystemFonts.DefaultFont;
        private string _yAxle = "Y";

        
        /// <summary>
        /// Brush and pen are static, so every Histogram shares them; Paint sets their colors before
        /// each use.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(System.Drawing.Color.Black);
        private static Pen _pn = new Pen(System.Drawing.Color.Black);


        public float Width {
            get { return _width; }
            set { _width  = value; }
        }
        public float Height {
            get { return _height; }
            set { _height  = value; }
        }
        
        /// <summary>
        /// Set by Paint to the y position of the horizontal axis, in the chart's own coordinates.
        /// </summary>
        public float XAxleY {get;set;}
        public int SplitY {
            get { return _splitCountY; }
            set { _splitCountY = value; }
        }
        /// <summary>
        /// With AutoScale on, SetMax only ever raises this value and never lowers it.
        /// </summary>
        public double MaxY {
            get { return _maxY; }
            set { _maxY = value; }
        }
        public double MinY {
            get { return _minY; }
            set { _minY  = value; }
        }
        public Color BackColor {
            get { return _backColor; }
            set { _backColor  = value; }
        }
        public Color ForeColor {
            get { return _foreColor; }
            set { _foreColor  = value; }
        }
        public Font Font {
            get { return _font; }
            set { _font  = value; }
        }

        public string YAxle {
            get { return _yAxle; }
            set { _yAxle = value; }
        }
        public string YFormat {
            get { return _yFormat; }
            set { _yFormat = value; }
        }
        private double _maxY = 0;
        private double _minY = 0;

        private bool _autoscale = false;
        public bool AutoScale {
            get { return _autoscale; }
            set { _autoscale = value; }
        }

        /// <summary>
        /// While false, the next Paint looks up each row's unit conversion again; Paint sets it to
        /// true at its end, so setting it back to false forces a new lookup.
        /// </summary>
        private bool _fast = false;
        public bool Fast {
            get { return _fast; }
            set { _fast = value; }
        }

        /// <summary>
        /// Public lists; cell values are found by HistoColumn key in each HistoRow.Cells, so every
        /// column in Columns needs an entry in every row.
        /// </summary>
        public List<HistoColumn> Columns = new List<HistoColumn>();
        public List<HistoRow> Rows = new List<HistoRow>();
        public Histogram()
        {
            // The lambda reads Rows each time it is called, so the legend shows the current rows,
            // not the rows at construction time.
            Legend = new Legend(() =>
            {
                List<ILegendRow> legendrows = new List<ILegendRow>(Rows.Count);
                for (int i = 0; i < Rows.Count; i++)
                {
                    legendrows.Add(Rows[i]);
                }
                return legendrows;
            }
            );
        }    
        /// <summary>
        /// Maps chart values to pixel positions; Paint sets it up on each call.
        /// </summary>
        private LastDrawedPointing _ldp = new LastDrawedPointing();
        public Legend Legend { get; private set; }

        /// <summary>
        /// Returns a label "column row: value" for the bar under (x, y), or an empty string if
        /// there is none. Coordinates are relative to the X0, Y0 origin passed to Paint. The method
        /// relies on startX, endX and Areas from the last Paint, so it must not run before a paint.
        /// </summary>
        public string Pointing(float x, float y)
        {
            foreach (HistoColumn c in Columns)
            {
                if (c.Visible)
                {

                    // The column span is checked first, so rows are only tested for the column
                    // under x.
                    if (x > c.startX && x < c.endX)
                    {
                       
                        foreach (HistoRow r in Rows)
                        {
                            if (r.Visible)
                            {
                                
                                if (c.Areas[r].Bottom > y && c.Areas[r].Top < y && c.Areas[r].Left < x && c.Areas[r].Right > x)
                                {
                                    // The value is converted and shown with its unit unless there
                                    // is no conversion or the unit is "?"; in that case the raw
                                    // native value is shown.
                                    string valuestr = r.UnitConversion == null || r.UnitConversion.UnitName == "?" ? SumoConverter.ToString(r.Cells[c])
                                        : SumoConverter.ToString(r.UnitConversion.ConvertFromNative(r.Cells[c])) + " " + r.UnitConversion.UnitName;

                                    return string.Format("{0} {1}: {2}", c.Name, r.FormattedName, valuestr);
                                }

                            }
                        }
                    }
                }
            }
            return "";

        }

        /// <summary>
        /// Finds the largest and smallest converted value among visible rows across all columns,
        /// then widens MaxY/MinY through DConv rounding with factor 1.2. MinY is reset to 0 on
        /// every call and goes below 0 only for negative data. MaxY only grows, so the scale does
        /// not shrink when values fall.
        /// </summary>
        public void SetMax()
        {
            // Both extremes start at 0, so 0 always lies within the range used.
            double max = 0;
            double min = 0;
            double temp = 0;
            foreach (HistoColumn c in Columns)
            {
                temp = 0;
                foreach (HistoRow r in Rows)
                {
                    if (r.Visible)
                    {
                        temp = r.UnitConversion == null ? r.Cells[c] : r.UnitConversion.ConvertFromNative(r.Cells[c]);
                        if (temp > max)
                        {
                            max = temp;
                        }
                        if (temp < min)
                        {
                            min = temp;
                        }
                    }

                }
            }
            _minY = 0;
            if (max > _maxY)
            {
                _maxY = DConv.FirstBiggerRound(max, 1.2f);
            }
            if (min < _minY)
            {
                _minY = DConv.FirstSmallerRound(min, 1.2f);
            }

        }
        /// <summary>
        /// Draws the chart with its top-left corner at (X0, Y0). It works in translated
        /// coordinates, so the stored bar rectangles and column spans are relative to that origin.
        /// The steps are: refresh unit conversions unless Fast, autoscale if asked, draw the axes
        /// and y grid, then draw bars column by column.
        /// </summary>
        public void Paint(Graphics gr, float X0, float Y0)
        {
            SizeF textSize;
            if (!_fast)
            {
                foreach (HistoRow r in this.Rows)
                {
                    if (r.Reference != null && r.Reference.ReferredVariable != null)
                    {
                        // A row linked to a variable uses that variable's unit; otherwise it uses
                        // MeasuredUnit. Either way the conversion target is "!!SystemDefault!!".
                        r.UnitConversion = UnitConverter.MasterInstance.GetConversion(r.Reference.ReferredVariable.Unit, "!!SystemDefault!!");
                    }
                    else
                    {
                        r.UnitConversion = UnitConverter.MasterInstance.GetConversion(r.MeasuredUnit, "!!SystemDefault!!");
                    }

                }
            }
            if (_autoscale)
            {
                SetMax();

            }
            gr.TranslateTransform(X0, Y0);
            int Columns = this.Columns.Count;
            int Rows = this.Rows.Count;
            // Avoids division by zero in the bar-width step when there are no rows.
            if(Rows==0) { Rows = 1;  }
            double Max = this.MaxY;
            double Min = this.MinY;
            

            // An empty or inverted range is replaced by 0..1E-50, so the later divisions by (Max -
            // Min) stay finite.
            if (Max <= Min) { Min = 0; Max = 1E-50;}
            
            textSize = gr.MeasureString(Max.ToString(_yFormat), _font);
            
            
            // Offset.X is the width of the widest expected y label; Offset.Y is 1.5 text heights
            // and serves as top and bottom margin.
            PointF Offset = new System.Drawing.PointF(textSize.Width, textSize.Height * 1.5f);
            PointF size = new System.Drawing.PointF(this.Width - Offset.Y, this.Height - Offset.Y);
            // The value area is the chart minus the margins, with x running over the column count
            // and y from Min to Max.
            _ldp.Init(X0 + Offset.X, Y0 + 2F * Offset.Y, size.X - Offset.X, size.Y - 2F * Offset.Y, 0, Min, this.Columns.Count, Max);

            float xAxleY = this.Height - Offset.Y;

            bool negative = false;
            // When the range crosses zero, the x axis is drawn at value 0, not at the bottom.
            // Subtracting Y0 converts the mapped position into the translated space.
            if (Min < 0 && Max >= 0)
            {
                PointF w = _ldp.RealWorldCoord(0, 0);
                xAxleY = w.Y - Y0;
                negative = true;
            }


            double sy = _splitCountY;
           

            _br.Color = _backColor;
            gr.FillRectangle(_br, 0, 0, Width, Height);
            _pn.Color = _foreColor;
            XAxleY = xAxleY;
            
            gr.DrawLine(_pn, Offset.X, this.Height - Offset.Y / 2, Offset.X, Offset.Y);
            gr.DrawLine(_pn, Offset.X, xAxleY, this.Width - textSize.Width, xAxleY);
            _pn.EndCap = LineCap.NoAnchor;

            _br.Color = _foreColor;
            textSize = gr.MeasureString(this.YAxle, _font);
            float h = textSize.Height;
            gr.DrawString(this.YAxle, _font, _br, Offset.X, 0);

            // Pixel height of one grid interval across the value area.
            float yg0 = (size.Y - Offset.Y * 2) / (float)sy;
            #region Algorhitm which calculates how many grids to draw on Y axle
            // If an interval is shorter than one text line, the interval count is lowered to the
            // largest divisor of SplitY that fits. For example, a 100px area, SplitY 10 and 15px
            // text give 10px intervals; iNum = 100/15 - 1 = 5, 10 % 5 == 0, so 5 intervals of 20px
            // are drawn.
            if (yg0 < h)
            {
                int iNum = (int)((size.Y - Offset.Y * 2) / h) - 1;
                if (iNum < 1)
                {
                    sy = 1;
                    return;
                }
                while (sy % iNum != 0)
                {
                    iNum -= 1;
                }
                sy = iNum;
                yg0 = (size.Y - Offset.Y * 2) / (float)sy;
            }
            #endregion
            double dwy = (Max - Min) / sy;

            if (negative)
            {
                // Gridlines start at a whole multiple of the interval at or just above Min,
                // because the cast truncates toward zero: Min -25 with an interval of 10 starts at
                // -20, and lines follow at each step up to Max.
                double dwycur = dwy * (int)(Min / dwy);
                while (dwycur <= Max)
                {
                    float wy = _ldp.RealWorldCoord(0, (float)dwycur).Y - Y0;
                    gr.DrawLine(_pn, Offset.X - Offset.Y * 0.25f, wy, size.X, wy);
                    string str = dwycur.ToString(_yFormat);
                    textSize = gr.MeasureString(str, _font);
                    gr.DrawString(str, _font, _br, Offset.X - textSize.Width, wy - textSize.Height / 2);
                    dwycur += dwy;

                }

            }
            else
            {


                // Without negative values, SplitY + 1 lines are drawn evenly from Min at the
                // bottom up to Max.
                for (int i = 0; i <= sy; i++)
                {

                    gr.DrawLine(_pn, Offset.X - Offset.Y * 0.25F, size.Y - yg0 * i, size.X, size.Y - yg0 * i);
                    string str = (Min + dwy * i).ToString(_yFormat);
                    textSize = gr.MeasureString(str, _font);
                    gr.DrawString(str, _font, _br, Offset.X - textSize.Width, size.Y - yg0 * i - textSize.Height / 2f);
                }
            }

            // After this loop, Rows holds the number of visible rows, which sets the bar width
            // within each column.
            foreach (HistoRow r in this.Rows)
            {
                if (!r.Visible)
                {
                    Rows--;
                }
            }



           
            float xs = (size.X - Offset.X) / (float)this.Columns.Count;
            // Pixels per value unit, used to scale bar heights.
            float ys = (size.Y - 2 * Offset.Y)/ (float)(Max - Min);

            int clp = 0;
            foreach (HistoColumn c in this.Columns)
            {
                string s = DConv.LimitLength(gr, _font, c.Name, xs, "…");
                textSize = gr.MeasureString(s, _font);
                _br.Color = _foreColor;
                // The column span is stored for Pointing's hit test.
                c.startX = Offset.X + clp * xs;
                c.endX = Offset.X + clp * xs + xs;
                gr.DrawString(s, _font, _br, Offset.X + clp * xs + xs / 2 - textSize.Width / 2, this.Height - textSize.Height);
                gr.DrawLine(_pn, c.endX, size.Y - Offset.Y / 2, Offset.X + clp * xs + xs, size.Y + Offset.Y / 2);
                if (negative)
                {
                    gr.DrawLine(_pn, (Offset.X + clp * xs + xs), xAxleY - Offset.Y / 2, (Offset.X + clp * xs + xs), xAxleY + Offset.Y / 2);
                }

                // Bars share 90% of the column width, but no bar is wider than half a column;
                // lastxdraw centres the group. For example, a 100px column with 3 visible rows
                // gives 30px bars starting at 5; with one row the bar is capped at 50px and starts
                // at 25.
                float rwidth = (xs * 0.9F) / Rows;
                if (rwidth > xs * 0.5F) { rwidth = xs * 0.5F; }
                float lastxdraw = (xs - rwidth * Rows) / 2F;
                foreach (HistoRow r in this.Rows)
                {
                    if (r.Visible)
                    {
                       
                        // In negative mode heights are measured from 0, so bars grow up or down
                        // from the axis; otherwise they are measured from Min and rise from the
                        // bottom.
                        float height = (float)(((r.UnitConversion == null ? r.Cells[c] : r.UnitConversion.ConvertFromNative(r.Cells[c])) - (negative ? 0 : Min)) * ys);
                        _br.Color = r.Color;
                        if (negative)
                        {
                            if (height < 0)
                            {
                                // A negative height becomes a rectangle that hangs below the axis,
                                // with a positive height of -height.
                                c.Areas[r] = new RectangleF(Offset.X + clp * xs + lastxdraw, xAxleY, rwidth, -height);

                            }
                            else
                            {
                                c.Areas[r] = new RectangleF(Offset.X + clp * xs + lastxdraw, xAxleY - height, rwidth, height);

                            }
                        }
                        else
                        {
                            c.Areas[r] = new RectangleF(Offset.X + clp * xs + lastxdraw, this.Height - Offset.Y - height, rwidth, height);
                       
                        }
                        // The rectangle is kept in Areas so Pointing can find this bar later.
                        gr.FillRectangle(_br, c.Areas[r]);
                       
                        lastxdraw += rwidth;
                    }
                }
                clp++;
            }
            gr.TranslateTransform(-X0, -Y0);
            // Later paints skip the unit-conversion lookup until Fast is set to false again.
            _fast = true;//Indicate the paint mechanism that since now everything can be drawn fast, without color or unit re-convert;
        }

        /// <summary>
        /// Replaces all columns and rows with new blank ones; every row gets a cell set to 0 for
        /// each new column.
        /// </summary>
        public void Init(int columns, int rows)
        {
            this.Columns.Clear();
            this.Rows.Clear();
            for (int i = 0; i < columns; i++)
            {
                this.Columns.Add(new HistoColumn());
            }
            for (int i = 0; i < rows; i++)
            {
                HistoRow row = new HistoRow();
                foreach (HistoColumn c in this.Columns)
                {
                    row.Cells[c] = 0;
                }
                this.Rows.Add(row);
            }

        }
        /// <summary>
        /// Builds an R script holding colors, values, counts and names, followed by a barplot
        /// section. Each list is built with a leading comma that Substring(1) removes, so at least
        /// one row and one column are needed for those calls to succeed.
        /// </summary>
        public string RCode()
        {
            string colnames = "";
            string colcolors = "";
            string values = "";
            string rownames = "";

            foreach (HistoColumn c in Columns)
            {
                colnames += ",\"" + c.Name + "\"";
                // Values are written column by column: all rows of column 1, then all rows of
                // column 2, and so on. This matches matrix(..., byrow=FALSE) in the script and the
                // index ck * rows + k used by LoadFromStream.
                foreach(HistoRow r in Rows)
                {
                    values += "," + DConv.DoubleToStr(r.Cells[c]);
                }
            }
            foreach (HistoRow r in Rows)
            {
                colcolors += "," + DConv.ColToR(r.Color);
                rownames += ",\"" + r.Name + "\"";
            }
            string rc = 
                "#Histogram"+"\n"+
                "#Generated by Sumo"+"\n"+
                "#Modify at your own risk"+"\n"+
                "#Data"+"\n"+
                "colors = c("+colcolors.Substring(1)+")"+"\n"+
                "mx = c("+values.Substring(1)+")"+"\n"+
                "columns = " + Columns.Count + "\n"+
                "rows = "+Rows.Count+"\n"+
                "names = c("+colnames.Substring(1)+")"+"\n"+
                "rnames = c("+rownames.Substring(1)+")"+"\n"+
                "#Display"+"\n"+
                "hist <- matrix(mx, ncol=columns,byrow=FALSE)"+"\n"+
                "colnames(hist)=names"+"\n"+
                "barplot(hist,col=colors)"+"\n";

            return rc;
        }
        public void SaveToFile(string filename)
        {
            // The file is created or overwritten with the text from RCode.
            StreamWriter sw = new StreamWriter(filename);
            sw.Write(RCode());
            sw.Close();
        }

        /// <summary>
        /// Collects the text between each pair of double quotes, in order. For example, ("a","b")
        /// gives a and b. A final unmatched quote is ignored, and any text before the first quote
        /// does not matter.
        /// </summary>
        private static void getNames(List<string> names, string line)
        {
            names.Clear();
            int start = 0;
            int index = line.IndexOf('"', start);

            int end;

            while (index >= 0)
            {
                end = line.IndexOf('"', index + 1);
                if (end < 0)
                {
                    break;
                }
                names.Add(line.Substring(index + 1, end - index - 1));
                start = end + 1;
                index = line.IndexOf('"', start);
            }

        }
        
        /// <summary>
        /// Reads a script in the form RCode writes and applies the lines between "#Data" and
        /// "#Display", using the prefixes mx, names, rnames, columns, rows and colors. Lines after
        /// "#Display" and comment lines are skipped. Values are taken column by column, and colors
        /// needs at least one entry per row name.
        /// </summary>
        public void LoadFromStream(StreamReader sr)
        {
            bool display = false;
            string line;
            Double[] values = null;
            int cols = 0;
            int rows = 0;
            List<string> colnames = new List<string>();
            List<string> rownames = new List<string>();

            Color[] colors = null;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "#Display") { display = true; }
                if (line == "#Data") { display = false; }
                if (!display && !line.StartsWith("#"))
                {

                    if (line.StartsWith("mx = "))
                    {
                        // The text after "mx = " is passed on whole, including its c( ... ), for
                        // DConv to parse.
                        values = DConv.DVecFromR(line.Substring(5));
                    }
                    else if(line.StartsWith("names = c("))
                    {
                        getNames(colnames, line.Substring(10));
                    }
                    else if (line.StartsWith("rnames = c("))
                    {
                        // Cutting only 10 characters leaves "(" before the names, which getNames
                        // ignores because it reads only quoted text.
                        getNames(rownames, line.Substring(10));
                    }
                    else if(line.StartsWith("columns = "))
                    {
                        cols = Convert.ToInt32(line.Substring(10));
                    }
                    else if(line.StartsWith("rows = "))
                    {
                        rows = Convert.ToInt32(line.Substring(7));
                    }
                    else if (line.StartsWith("colors = c(rgb"))
                    {
                        // Drops the "colors = c(rgb" prefix and the closing parenthesis, then
                        // splits at each ",rgb" and puts "rgb" back on each part. For example,
                        // rgb(A),rgb(B) gives rgb(A) and rgb(B).
                        string[] clr = line.Substring(14, line.Length-15).Replace(",rgb","|").Split('|');
                        colors = new Color[clr.Length];
                        for (int i = 0; i < colors.Length; i++)
                        {
                            colors[i] = DConv.ColFromR("rgb"+clr[i]);
                        }
                    }
                    
                    Init(cols, rows);

                    int ck = 0;
                    //Inicialize
                    foreach(string n in rownames)
                    {
                        Rows[ck].Color = colors[ck];
                        Rows[ck].Name = n;
                        ck++;

                    }
                    ck = 0;
                    foreach (string n in colnames)
                    {
                        Columns[ck].Name = n;
                        for (int k = 0; k < rows; k++)
                        {
                            // Column ck and row k read value index ck * rows + k; with 3 rows,
                            // column 1 and row 2 read index 5.
                            Rows[k].Cells[Columns[ck]] = values[ck * rows + k];
                        }
                        ck++;

                    }


                }

            }

        }
    }
    /// <summary>
    /// One category on the x axis; its position and bar rectangles are filled in by
    /// Histogram.Paint.
    /// </summary>
    internal class HistoColumn
    {
        public string Name = "";
        /// <summary>
        /// Horizontal span of the column from the last paint, relative to the paint origin.
        /// </summary>
        public float startX;
        public float endX;
        public VariableItem Reference;
        public bool Visible = true;
        public int ArrayIndex = -1;
        
        
        /// <summary>
        /// Bar rectangle per row from the last paint; rows that were never painted have no entry.
        /// </summary>
        public Dictionary<HistoRow, RectangleF> Areas = new Dictionary<HistoRow, RectangleF>();
        public HistoColumn()
        {

        }
        

    }
    /// <summary>
    /// One data series: its color, its name, its unit handling and a native value for each column.
    /// It also serves as a legend row.
    /// </summary>
    internal class HistoRow : ILegendRow
    {
        public VariableItem Reference;
        
        
        /// <summary>
        /// Set by Histogram.Paint; when it is null, values are used in native units.
        /// </summary>
        public Sumo.Support.Conversion.UnitConverter.Conversion UnitConversion { get; set; }
        /// <summary>
        /// A linked variable's formatted name takes priority over Name.
        /// </summary>
        public string FormattedName { get
            {
                if (Reference != null)
                {
                    return Reference.FormattedName;
                }

                return Name;
            }
        }
        /// <summary>
        /// Unit used for the conversion lookup when the row is not linked to a variable.
        /// </summary>
        public string MeasuredUnit;
        public Color Color = Color.Blue;
        public string Name = "";
        public string UnifiedName = "";
        public bool Visible { get; set; } = true;
        /// <summary>
        /// Fills the legend swatch with the row color, using a brush that is disposed right after.
        /// </summary>
        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            using (SolidBrush br = new SolidBrush(Color))
            {
                gr.FillRectangle(br, x, y, w, h);
            }
        }
        public RectangleF LegendPosition { get; set; } = RectangleF.Empty;
        public RectangleF LegendCheckbox { get; set; } = RectangleF.Empty;
        /// <summary>
        /// Native (unconverted) value per column; Histogram reads it with the column as key.
        /// </summary>
        public Dictionary<HistoColumn, double> Cells = new Dictionary<HistoColumn, double>();
        public HistoRow()
        {

        }
    }
}
