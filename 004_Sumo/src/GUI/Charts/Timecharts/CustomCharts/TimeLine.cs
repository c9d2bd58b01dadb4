/*
 * One series on a time chart: its style, its points, the unit conversion for its values and its
 * legend state. Paint maps each stored point through the unit conversion and, on Y, the parent's
 * optional log10. It then scales the point to pixels and draws point markers and connecting lines.
 * A per-call bit matrix of occupied pixels skips points that land on or next to one already drawn.
 * In fast mode, drawing resumes from the node saved in Points.tagfast instead of the start.
 */
using System;
using System.Drawing;
using Sumo.Engine;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    class TimeLine : ILegendRow
    {
        public float PRadius = 1;
        public float Line;
        public PointDList Points = new PointDList();
        public Color Color = Color.Red;
        public PointStyle PointStyle = PointStyle.Square;

        /// <summary>
        /// Shared by every instance and recolored or resized on each draw call.
        /// </summary>
        private static Pen _pn = new Pen(Color.Black);
        private static SolidBrush _br = new SolidBrush(Color.Black);
        private static PointF[] _diamond = new PointF[4];

        private string[] _hostXY = new string[2];
        private string _name = "";

        public string CurrentUnit { get; set; }

        /// <summary>
        /// Number of points Paint left out in its last call because their pixel was already taken.
        /// </summary>
        public int skipped;
        private string[] _delimit = new string[] { "__" };

        public string Name { get; set; }
        
        public string FormattedName { get; set; }

        public TimeChart Parent { get; set; }
        public bool HighLighted { get; set; }


        public bool DrawHL { get; set; }

        public RectangleF LegendPosition { get; set; }

        public RectangleF LegendCheckbox { get; set; }

        public bool Visible { get; set; }

        public int ArrayIndex { get; set; }
        public VariableItem Reference { get; set; }
        public UnitConverter.Conversion UnitConversion { get; set; }
        public string MeasuredNativeUnit { get; set; }

        public TimeLine()
        {
            this._hostXY[0] = "t";
            Visible = true;
        }

        /// <summary>
        /// Points are re-added to a new list, which recomputes its statistics. Reference and
        /// UnitConversion are shared with the original, not copied.
        /// </summary>
        public TimeLine Clone(TimeChart newparent)
        {
            var res = new TimeLine();
            res._name = this._name;
            res.Name = this.Name;
            res.Line = this.Line;
            res.PRadius = this.PRadius;
            res.FormattedName = this.FormattedName;
            res.Color = this.Color;
            res.PointStyle = this.PointStyle;
            res.skipped = this.skipped;
            res.Parent = newparent;
            res.Visible = this.Visible;
            res.ArrayIndex = this.ArrayIndex;
            res.Reference = this.Reference;
            res.MeasuredNativeUnit = this.MeasuredNativeUnit;
            res.UnitConversion = UnitConversion;
            int i = 0, cnt = this.Points.Count;
            for (PointDListNode next = this.Points.start; next != null && i < cnt; next = next.next, i++)
            {
                res.Points.Add(next.value);
            }
            return res;
        }

        /// <summary>
        /// Copies style and visibility only; name, points and unit settings stay as they are.
        /// </summary>
        public void ApplyStyle(TimeLine tl)
        {
            Line = tl.Line;
            PRadius = tl.PRadius;
            Color = tl.Color;
            PointStyle = tl.PointStyle;
            Visible = tl.Visible;
        }

        /// <summary>
        /// r is half the marker size, so a square or circle with r = 3 is 6 pixels across. With r
        /// of 2 or less the shape is always a square. Styles other than the three handled draw
        /// nothing.
        /// </summary>
        public static void DrawPoint(Graphics gr, Brush br, float x, float y, float r, PointStyle style)
        {
            if (r <= 2)
            {
                style = PointStyle.Square;
            }

            switch (style)
            {
                case PointStyle.Circle:
                    gr.FillEllipse(br, x - r, y - r, 2 * r, 2 * r);
                    break;
                case PointStyle.Diamond:
                    _diamond[0].X = x - r;
                    _diamond[0].Y = y;
                    _diamond[1].X = x;
                    _diamond[1].Y = y + r;
                    _diamond[2].X = x + r;
                    _diamond[2].Y = y;
                    _diamond[3].X = x;
                    _diamond[3].Y = y - r;
                    gr.FillPolygon(br, _diamond);
                    break;
                case PointStyle.Square:
                    gr.FillRectangle(br, x - r, y - r, 2 * r, 2 * r);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The unit conversion or log10 need not keep the stored order, so both extremes are
        /// converted and the larger is taken. When the converted minimum is infinite, as on an
        /// empty list, the converted maximum is returned.
        /// </summary>
        public double MaxY()
        {
            double min = this.ConvertFromNative(this.Points.YMin, UnitConversion, Parent.AlterFunction);
            double max = this.ConvertFromNative(this.Points.YMax, UnitConversion, Parent.AlterFunction);
            if (double.IsInfinity(min))
                return max;
            if (min > max)
                return min;
            return max;
        }

        public double MinY()
        {
            double min = this.ConvertFromNative(this.Points.YMin, UnitConversion, Parent.AlterFunction);
            double max = this.ConvertFromNative(this.Points.YMax, UnitConversion, Parent.AlterFunction);
            if (double.IsInfinity(max))
                return min;
            if (min < max)
                return min;
            return max;
        }

        /// <summary>
        /// Averages the stored values first and converts afterwards. With log10 this gives the log
        /// of the mean: points 1 and 100 give log10(50.5), about 1.70, not 1.
        /// </summary>
        public double Avg()
        {
            if (Points.Count == 0)
                return 0;
            double avg = Points.SumY / Points.Count;
            return ConvertFromNative(avg, UnitConversion, Parent.AlterFunction);
        }

        /// <summary>
        /// Without a conversion the raw maximum is returned. The X values never get log10, since
        /// the alter function is fixed to Identity.
        /// </summary>
        public double MaxX(UnitConverter.Conversion xaxleconversion)
        {
            if (xaxleconversion == null)
                return Points.XMax;
            double min = this.ConvertFromNative(this.Points.XMin, xaxleconversion, AlterFunction.Identity);
            double max = this.ConvertFromNative(this.Points.XMax, xaxleconversion, AlterFunction.Identity);
            if (double.IsInfinity(min))
                return max;
            if (min > max)
                return min;
            return max;
        }

        public double MinX(UnitConverter.Conversion xaxleconversion)
        {
            if (xaxleconversion == null)
                return Points.XMin;
            double min = this.ConvertFromNative(this.Points.XMin, xaxleconversion, AlterFunction.Identity);
            double max = this.ConvertFromNative(this.Points.XMax, xaxleconversion, AlterFunction.Identity);
            if (double.IsInfinity(max))
                return min;
            if (min < max)
                return min;
            return max;
        }

        /// <summary>
        /// Legend sample: a marker in the middle of the box and, when Line is above 0, a horizontal
        /// line across the full width at mid height.
        /// </summary>
        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            _br.Color = Color;
            DrawPoint(gr, _br, x + w * 0.5f, y + h * 0.5f, this.PRadius, this.PointStyle);
            if (Line > 0)
            {
                _pn.Width = Line;
                _pn.Color = Color;
                gr.DrawLine(_pn, x, y + h * 0.5f, x + w, y + h * 0.5f);
            }
        }

        /// <summary>
        /// When fast painting has a resume point, the conversion is kept unless force is set. The
        /// source unit is the referred variable's unit if there is one, else MeasuredNativeUnit.
        /// </summary>
        public void CheckUnitConv(bool force)
        {
            if (Points.tagfast == null | force)
            {
                if (Reference == null || Reference.ReferredVariable == null)
                {
                    UnitConversion = UnitConverter.MasterInstance.GetConversion(MeasuredNativeUnit, "!!SystemDefault!!");
                }
                else
                {
                    UnitConversion = UnitConverter.MasterInstance.GetConversion(Reference.ReferredVariable.Unit, "!!SystemDefault!!");
                }
            }
        }

        #region private multiarray
        /// <summary>
        /// The bit matrix is row-major with width bits per row. Example: X = 3, Y = 2, width = 10
        /// gives bit 23, byte 2, mask 128. X outside the row and byte offsets outside the array
        /// return false. A small negative offset such as -3 divides to byte 0 but leaves remainder
        /// -3, so the pw2 lookup throws and the catch returns false.
        /// </summary>
        static byte[] pw2 = new byte[] { 1, 2, 4, 8, 16, 32, 64, 128 };
        public static bool IS(int X, int Y, int width, byte[] matrix)
        {
            try
            {
                if (X < 0 || X >= width) return false;
                var bitoffset = X + Y * width;
                int superoffset = bitoffset / 8;
                if (superoffset < 0 || superoffset >= matrix.Length) return false;
                var superbit = pw2[bitoffset % 8];
                var value = matrix[superoffset];
                return ((value & superbit) != 0);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Same addressing as IS. Out-of-range positions are ignored, so marking the neighbours of
        /// an edge pixel needs no bounds checks from the caller.
        /// </summary>
        public static void SET(int X, int Y, int width, byte[] matrix)
        {
            try
            {
                if (X < 0 || X >= width) return;
                var bitoffset = X + Y * width;
                int superoffset = bitoffset / 8;
                if (superoffset < 0 || superoffset >= matrix.Length) return;
                var superbit = pw2[bitoffset % 8];
                var value = matrix[superoffset];
                matrix[superoffset] = (byte)(value | superbit);
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Paints a time chart line
        /// </summary>
        public void Paint(Graphics gr, float X0, float Y0, double sX, double sY, double tx, double ty, bool fast, int width, int height, UnitConverter.Conversion xaxleconversion)
        {
            // One bit per pixel, rounded up: a 100 by 50 area needs 626 bytes. The matrix is new
            // on each call, so occupancy does not carry over between calls.
            var mat = new byte[width * height / 8 + 1];
            skipped = 0;
            PointF rP = new PointF(0, 0);
            PointF ppwP = new PointF(0, 0);
            bool ppw = true;
            _br.Color = Color;
            _pn.Color = Color;
            _pn.Width = DrawHL ? 2 * Line : Line;
            int i = 0, cnt = Points.Count;

            // Without a resume point, or when fast is false, drawing starts from the first point.
            // Otherwise it starts at the last point drawn before, which has ppw set and so only
            // serves as the start of the next segment.
            if (Points.tagfast == null || !fast)
            {
                Points.tagfast = Points.start;
            }
            for (PointDListNode next = Points.tagfast; next != null && i < cnt; next = next.next, i++)
            {
                var pt = next.value;
                pt.Y = this.ConvertFromNative(pt.Y, this.UnitConversion, Parent.AlterFunction);
                pt.X = this.ConvertFromNative(pt.X, xaxleconversion, AlterFunction.Identity);
                // Y is flipped for screen space. Example: X0 = 50, sX = 2, tx = 10 and a point at
                // X = 15 give pixel X 60.
                rP.X = (float)(X0 + sX * (pt.X - tx));
                rP.Y = (float)(Y0 - sY * (pt.Y - ty));
                var x = (int)Math.Round(rP.X);
                var y = (int)Math.Round(rP.Y);
                // A drawn point marks its own pixel and its four neighbours, so later points
                // landing on any of them are counted in skipped and get no marker or line.
                if (!IS(x, y, width, mat))
                {
                    SET(x, y, width, mat);
                    SET(x - 1, y, width, mat);
                    SET(x + 1, y, width, mat);
                    SET(x, y - 1, width, mat);
                    SET(x, y + 1, width, mat);

                    // The current and previous Y must both lie within 65000 pixels of zero for
                    // anything to be drawn. A point outside that range still becomes the previous
                    // point for the next one.
                    if (rP.Y < 65000 && rP.Y > -65000 && ppwP.Y < 65000 && ppwP.Y > -65000)
                    {
                        if (this.Points.FirstPointMode && ppw)
                        {
                            var size = (Math.Max(this.PRadius, this.Line) + 3) * 2;
                            DrawPoint(gr, _br, rP.X, rP.Y, size, PointStyle.Circle);
                        }
                        else if (this.PRadius > 0)
                        {
                            DrawPoint(gr, _br, rP.X, rP.Y, DrawHL ? 2 * this.PRadius : this.PRadius, this.PointStyle);
                        }
                        if (!ppw && Line > 0)
                        {
                            try
                            {
                                gr.DrawLine(_pn, ppwP, rP);
                            }
                            catch (System.Exception e)
                            {
                                SumoLogger.LogException(e);
                            }
                        }
                    }
                    ppw = false;
                    ppwP.X = rP.X;
                    ppwP.Y = rP.Y;
                    // Only drawn points move the resume point. Skipped ones leave it on the last
                    // point actually painted.
                    Points.tagfast = next;
                }
                else
                {
                    this.skipped++;
                }
            }
        }

        /// <summary>
        /// Applies the unit conversion when there is one, then log10 when requested.
        /// </summary>
        private double ConvertFromNative(double native, UnitConverter.Conversion uc, AlterFunction af)
        {
            double res = native;
            if (uc != null)
            {
                res = uc.ConvertFromNative(res);
            }

            if (af == AlterFunction.Log10)
                res = Math.Log10(res);
            return res;
        }
    }
}
