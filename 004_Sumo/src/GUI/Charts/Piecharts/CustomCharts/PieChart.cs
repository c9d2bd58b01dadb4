/*
 * Draws a pseudo-3D pie chart from a list of slices, each with a name, colour, visibility and
 * outward push, and saves or loads it as an R script. Paint converts values to the system default
 * unit where a conversion exists and computes each slice's angles and points through
 * PieData.setGrPars. It then collects side faces and walls as PieEntity paths, sorts them by
 * depth, paints them back to front, and paints the top faces last. Every shape is also painted
 * into a hidden bitmap in a colour derived from the slice's index, which Pointing reads back.
 * Pointing, GetPieDataFromPoint and the face painters read the geometry that the last Paint stored
 * on each PieData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.IO;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts.Piecharts.CustomCharts
{
    /// <summary>
    /// simple representation of pie chart
    /// </summary>
    class PieChart : IDisposable
    {
        #region member variables

        //overall size
        private float _width = 200, _height = 100;
        /// <summary>
        /// Hit map: Paint fills each slice here in a colour encoding its Index, and Pointing
        /// decodes the pixel under the cursor. It is replaced on each Paint and released in
        /// Dispose.
        /// </summary>
        private Bitmap _mapbmp;
        //central font, color and backcolor        
        private Font _font = SystemFonts.DefaultFont;
        private Color _backColor = Color.White, _foreColor = Color.Black;
        /// <summary>
        /// FOR PUBLIC USE (AND SERIALIZATION)
        /// </summary>
        public List<PieData> Data = new List<PieData>();
        //INTERNAL (no serialize)
        double sum;
        /// <summary>
        /// Size of the top ellipse. Paint sets it by removing twice the largest push from both axes
        /// and, for the height, also the depth.
        /// </summary>
        float W, H;
        /// <summary>
        /// Side faces and walls gathered during Paint. The list is cleared at the start of each
        /// pass and sorted before drawing.
        /// </summary>
        protected List<PieEntity> ents = new List<PieEntity>();
        /// <summary>
        /// Static, so every chart shares one brush and pen. Each drawing step sets their colour
        /// immediately before use.
        /// </summary>
        protected static SolidBrush _br = new SolidBrush(Color.White);
        protected static Pen _pn = new Pen(Color.Black);
        /// <summary>
        /// Receives the ellipse centre on each Paint; GetPieDataFromPoint measures angles from it.
        /// </summary>
        private LastDrawedPointing _ldp = new LastDrawedPointing();
        private IFormatter _formatter = new DecimalFormatter(0);
        #endregion

        #region PUBLIC INSTANCE MEMBERS
        
        public float Width { get { return _width; } set { _width = value; } }
        public float Height { get { return _height; } set { _height = value; } }
        public Font Font { get { return _font; } set { _font = value; } }
        public Color ForeColor { get { return _foreColor; } set { _foreColor = value; } }
        public Color BackColor { get { return _backColor; } set { _backColor = value; } }
        /// <summary>
        /// Always reports true and ignores assignments, so copying it in CloneTo changes nothing.
        /// </summary>
        public bool AutoScale { get { return true; } set { } }
        /// <summary>
        /// Thickness of the 3D rim in drawing units. It is subtracted from the height available to
        /// the top ellipse.
        /// </summary>
        public float Deep = 20;
        public Legend Legend { get; private set; }
        #endregion

        #region USER INTERFACE - TOOLBARS, SETTINGS, LEGENDS
        
        public PieChart()
        {
            // The legend gets its rows through a callback, so each call builds them from the
            // current Data list.
            Legend =new Legend(() => {
                List<ILegendRow> res = new List<ILegendRow>(Data.Count);
                for (int i = 0; i < Data.Count; i++)
                {
                    res.Add(Data[i]);
                }
                return res;
            });            
        }
        /// <summary>
        /// Returns hover text of the form name: value with an optional unit, or an empty string if
        /// nothing is hit. Open legend rows are checked first, then the hit map. Coordinates are in
        /// the same space as Paint's Graphics.
        /// </summary>
        public string Pointing(float x, float y)
        {
            if (Legend.Open)
            {
                // A unit name of ? counts as no unit here, so no unit suffix is added.
                foreach (PieData d in Data)
                    if (d.LegendPosition.Contains(x, y))
                        if (d.UnitConversion == null || d.UnitConversion.UnitName == "?")
                            return d.FormattedName + @": " + _formatter.Format(d.S_val);
                        else
                            return string.Format("{0}: {1} {2}", d.FormattedName, _formatter.Format(d.S_val), d.UnitConversion.UnitName);
            }
            // Points outside the hit map, or any point before the first Paint, hit nothing.
            if ((x < 0) || (y < 0) || (_mapbmp == null) || (x >= _mapbmp.Width) || (y >= _mapbmp.Height))
                return "";            
            int id = (DConv.IDFromColor(_mapbmp.GetPixel((int)x, (int)y)));
            // Paint numbers every slice by position, hidden ones included, so the decoded id
            // indexes Data directly. Any id outside that range yields an empty string.
            if ((id >= 0) && (id < Data.Count))
            {
                PieData d = Data[id];
                if (d.UnitConversion == null)
                    return d.FormattedName + @": " + _formatter.Format(d.S_val);
                else
                    return string.Format("{0}: {1} {2}", d.FormattedName, _formatter.Format(d.S_val), d.UnitConversion.UnitName);
            }
            else return "";
        }
        /// <summary>
        /// Gets the slice drawn at the given position.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public PieData GetPieDataFromPoint(float x, float y)
        {
            // Angle of the point around the centre in degrees, in the range -180..180 with y
            // pointing down, the same convention the stored slice angles use.
            double ang = Math.Atan2(y - _ldp.Y0, x - _ldp.X0) * 180 / Math.PI;
            // Slices store S_oang2 <= S_ang2, and the start may lie below -180, so the point is
            // tested both at ang and at ang-360. Example: a slice from 90 to 360 is stored as
            // -270..0, and a point at 135 matches through 135-360 = -225.
            foreach (PieData d in Data)
                if (((d.S_ang2 >= ang) && (d.S_oang2 <= ang)) || ((d.S_ang2 >= ang - 360) && (d.S_oang2 <= ang - 360)))
                    return d;
            return null;
        }
        #endregion

        #region SAVE/LOAD
        /// <summary>
        /// Copies styling only; the target keeps its own Data, Width and Height.
        /// </summary>
        public void CloneTo(PieChart other)
        {
            other.Deep = Deep;            
            other.Font = Font;
            other.ForeColor = ForeColor;
            other.BackColor = BackColor;
            other.AutoScale = AutoScale;
        }
        #endregion

        #region basic drawing routine
        /// <summary>
        /// Full redraw at offset (X, Y). It recomputes the geometry of every slice, rebuilds the
        /// hit map and stores the per-slice drawing values that the hover and lookup methods rely
        /// on.
        /// </summary>
        public void Paint(Graphics gr, float X, float Y)
        {
            // A transparent back colour skips the fill, so whatever is underneath shows through.
            if (_backColor != Color.Transparent)
            {
                _br.Color = _backColor;
                gr.FillRectangle(_br, X, Y, _width, _height);
            }
            if (_mapbmp != null)
                _mapbmp.Dispose();
            // Sized X+Width by Y+Height so its pixels share gr's coordinates and Pointing can read
            // them directly.
            _mapbmp = new Bitmap((int)(X + _width), (int)(Y + _height));
            Graphics bgr = Graphics.FromImage(_mapbmp);
            sum = 0;
            float push = 0;
            _pn.Color = _foreColor;
            float or, dr;
            //count sum
            //define property
            int index = 0;
            // First pass: stores the converted value in S_val and sums only visible slices with a
            // positive raw Value. It also finds the largest push to reserve as a margin, and
            // numbers every slice so that Index matches its position in Data.
            foreach (PieData d in Data)
            {
                if (d.Reference != null && d.Reference.ReferredVariable != null)
                    d.UnitConversion = UnitConverter.MasterInstance.GetConversion(d.Reference.ReferredVariable.Unit, @"!!SystemDefault!!");
                else
                    d.UnitConversion = UnitConverter.MasterInstance.GetConversion(d.MeasuredUnit, @"!!SystemDefault!!");
                double value = (d.UnitConversion == null) ? d.Value : d.UnitConversion.ConvertFromNative(d.Value);
                d.S_val = value;
                if (d.Visible && d.Value > 0)
                {
                    sum += d.S_val;
                    if (push < d.Push) push = d.Push;
                }
                d.Index = index;
                index++;
            }
            // With no positive visible value, only the background is painted and the new hit map
            // stays blank.
            if (sum <= 0) return;
            // Example: Width 200, Height 100, Deep 20 and a largest push of 10 give W = 180 and H
            // = 60, with the drawing moved 10 inwards on both axes.
            W = _width - push * 2;
            H = _height - Deep - push * 2;
            X += push;
            Y += push;
            _ldp.Init(X + W / 2, Y + H / 2, W / 2, H / 2, -W / 2, -H / 2, W / 2, H / 2);
            //main draw
            //ellipse axis
            or = W / 2;
            // or and dr are the semi-axes. They are also the centre's offset from the ellipse's
            // top-left corner.
            dr = H / 2;

            double oang = 0, ang, prevAng = 0;
            double cos, sin;
            // Each slice starts where the previous one ended. The first starts at angle 0, the
            // rightmost point (W, dr).
            float oX = W, oY = dr, cX = 0, cY, ofX = 0;
            foreach (PieData d in Data)
            {
                if (d.Visible && d.Value > 0)
                {
                    _br.Color = d.Color;
                    double ns = oang + d.S_val;
                    // Cumulative share of the total, mapped to radians. Example: values 1 and 3
                    // give a sum of 4. The first slice ends at 1/4 * 2π = π/2, the bottom point
                    // (or, H), because y grows downward; the second ends at 2π.
                    ang = ns / sum * 2 * Math.PI;
                    cos = Math.Cos(ang);
                    sin = Math.Sin(ang);
                    //new point
                    cX = or * (float)cos + or;
                    cY = dr * (float)sin + dr;
                    //ang 2
                    double cang2 = (float)(Math.Atan2(cY - dr, cX - or) * 180 / Math.PI);
                    // Passes, in order: the previous end angle as the start, the centre (or, dr),
                    // the end point, the previous end point as the start point, and both angles in
                    // radians.
                    d.setGrPars(ofX, (float)cang2, or, dr, cX, cY, oX, oY, prevAng, ang);
                    //push params
                    oang = ns;
                    prevAng = ang;
                    oX = cX; oY = cY;
                    ofX = (float)cang2;
                }
            }
            // A slice holding the whole sum is not pushed, so the full disc stays centred.
            foreach (PieData d in Data)
                if (d.Visible && d.Value > 0 && d.S_val == sum)
                    d.S_PushX = d.S_PushY = 0;
            ents.Clear();
            foreach (PieData d in Data)
            {
                if (d.Visible && d.Value > 0)
                {
                    InnerPaint(gr, X, Y, d);
                }
            }
            PieEntity[] arr = ents.ToArray();
            // Lower depth keys sort first and are painted first, so faces nearer the viewer cover
            // those behind them.
            Array.Sort(arr);
            foreach (PieEntity e in arr)
            {
                _br.Color = e.color;
                gr.FillPath(_br, e.GP);
                gr.DrawPath(_pn, e.GP);
                // The same path is filled into the hit map in the colour of the slice's index.
                _br.Color = DConv.ColorFromID(e.owner.Index);
                bgr.FillPath(_br, e.GP);
            }
            //top parts
            foreach (PieData d in Data)
            {
                // Top faces come last so they cover the sides. Each is drawn again into the hit
                // map with the slice colour temporarily swapped for the index colour, then
                // restored.
                if (d.Visible && d.Value > 0)
                {
                    //painting
                    CirclePaint(gr, X, Y, d);
                    //bitmap pricking
                    Color bcol = d.Color;
                    d.Color = DConv.ColorFromID(d.Index);
                    CirclePaint(bgr, X, Y, d);
                    d.Color = bcol;
                }
            }
            bgr.Dispose();
        }
        #endregion
        #region drawing internals
        private void CirclePaint(Graphics gr, float X, float Y, PieData p)
        {
            _br.Color = p.Color;
            // A slice holding the whole sum is drawn as the full ellipse. Its end point is (W,
            // dr), so S_dx equals W and S_dx*H/W equals H, centred on (S_ox, S_oy).
            if (p.S_val == sum)
            {
                gr.FillEllipse(_br, X + p.S_ox - p.S_dx / 2, Y + p.S_oy - ((p.S_dx * H / W)) / 2, p.S_dx, (p.S_dx * H / W));
                gr.DrawEllipse(_pn, X + p.S_ox - p.S_dx / 2, Y + p.S_oy - ((p.S_dx * H / W)) / 2, p.S_dx, (p.S_dx * H / W));
                return;
            }

            // Wedge path: start point to centre, centre to end point, then the arc from the end
            // angle back to the start angle with a negative sweep, all shifted by the slice's
            // push.
            GraphicsPath pa = new GraphicsPath();
            pa.AddLine(p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
            pa.AddLine(p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY);
            pa.AddArc(X + p.S_PushX, Y + p.S_PushY, W, H, p.S_ang2, p.S_oang2 - p.S_ang2);
            gr.FillPath(_br, pa);
            gr.DrawPath(_pn, pa);
        }
        /// <summary>
        /// collects the side faces and the wall of one slice
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="p"></param>
        private void InnerPaint(Graphics gr, float X, float Y, PieData p)
        {
            //for Z sort
            InPaintStart(gr, X, Y, p);
            // The order of adding does not matter, because Paint sorts all collected entities
            // before drawing.
            InPaintEnd(gr, X, Y, p);
            WallPaint(gr, X, Y, p);
        }
        /// <summary>
        /// collects the starting side face of one slice
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="p"></param>
        private void InPaintStart(Graphics gr, float X, float Y, PieData p)
        {
            // Quad from the centre to the start point, extruded down by Deep. It is keyed by the
            // start point's y, so faces whose edge lies higher on screen are drawn earlier.
            GraphicsPath pa = new GraphicsPath();
            pa.AddLine(p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY);
            pa.AddLine(p.S_odx + X + p.S_PushX, p.S_ody + Y + p.S_PushY, p.S_odx + X + p.S_PushX, p.S_ody + Y + Deep + p.S_PushY);
            pa.AddLine(p.S_odx + X + p.S_PushX, p.S_ody + Y + Deep + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep);
            pa.AddLine(p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
            ents.Add(new PieEntity(pa, p.Color, p.S_ody, p, 0));
        }
        private void InPaintEnd(Graphics gr, float X, float Y, PieData p)
        {
            // Same quad at the end point, keyed by the end point's y.
            GraphicsPath pa = new GraphicsPath();
            pa.AddLine(p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY);
            pa.AddLine(p.S_dx + X + p.S_PushX, p.S_dy + Y + p.S_PushY, p.S_dx + X + p.S_PushX, p.S_dy + Y + Deep + p.S_PushY);
            pa.AddLine(p.S_dx + X + p.S_PushX, p.S_dy + Y + Deep + p.S_PushY, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep);
            pa.AddLine(p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY + Deep, p.S_ox + X + p.S_PushX, p.S_oy + Y + p.S_PushY);
            ents.Add(new PieEntity(pa, p.Color, p.S_dy, p, 1));
        }
        private void WallPaint(Graphics gr, float X, float Y, PieData p)
        {
            GraphicsPath pa = new GraphicsPath();
            // By default the wall follows the rim from the end angle back to the start angle.
            float ang = p.S_ang2;
            float cx = p.S_dx, cy = p.S_dy;
            // Full disc: the wall covers only the front half, from the left point at (0, H/2)
            // through the bottom to the right. S_oang2 is overwritten with -360 for this.
            if (sum == p.S_val)
            {
                ang = -180;
                cx = 0; cy = H / 2;
                p.S_oang2 = -360;
            }
            else if ((p.S_ang2 > -180) && (p.S_oang2 < -180))
            {
                // When the stored start lies below -180 and the end above it, the wall is cut so
                // it begins at the left point and runs back to the start angle.
                ang = -180; cx = 0; cy = H / 2;
            }
            else if (p.S_ang2 < -180) return;
            // Top rim arc, down the start edge by Deep, bottom rim arc back, then up at the end or
            // cut point.
            pa.AddArc(X + p.S_PushX, Y + p.S_PushY, W, H, ang, p.S_oang2 - ang);
            pa.AddLine(X + p.S_PushX + p.S_odx, Y + p.S_PushY + p.S_ody, X + p.S_PushX + p.S_odx, Y + p.S_PushY + p.S_ody + Deep);
            pa.AddArc(X + p.S_PushX, Y + Deep + p.S_PushY, W, H, p.S_oang2, ang - p.S_oang2);
            pa.AddLine(X + p.S_PushX + cx, Y + p.S_PushY + cy + Deep, X + p.S_PushX + cx, Y + p.S_PushY + cy);
            // Depth key is the centre y plus the sine of the middle angle times H, so walls facing
            // the viewer sort later. setGrPars forces C_Z to 1 for the slice crossing the bottom
            // point, so its wall is drawn after the others.
            ents.Add(new PieEntity(pa, p.Color, p.S_oy + (float)p.C_Z * H, p, 2));
        }
        #endregion        

        #region loading/saving
        /// <summary>
        /// convert chart to R-based pie chart
        /// </summary>
        /// <returns></returns>
        public string RCode()
        {
            // Each list is built with a leading comma that is cut off below. For slices a and b,
            // the names line becomes names = c("a","b"). Raw Values are written, not the
            // unit-converted ones.
            string vals = "";
            string name = "";
            string col = "";
            foreach (PieData d in Data)
            {
                vals += "," + DConv.DoubleToStr(d.Value);
                name += @",""" + d.Name + @"""";
                col += "," + DConv.ColToR(d.Color);
            }
            return
                "#PieChart\n" +
                "#Generated by Sumo\n" +
                "#Modify at your own risk\n" +
                "#Data\n" +
                "values = c(" + (vals.Length > 0 ? vals.Substring(1) : "") + ")\n" +
                "names = c(" + (name.Length > 0 ? name.Substring(1) : "") + ")\n" +
                "cols = c(" + (col.Length > 0 ? col.Substring(1) : "") + ")\n" +
                "#Display\n" +
                "pie (values, names, col=cols)\n";
        }
        /// <summary>
        /// save chart as R script to file
        /// </summary>
        /// <param name="filename"></param>
        public void SaveToFile(string filename)
        {
            // The writer is closed even if building or writing the script throws.
            StreamWriter sw = new StreamWriter(filename);
            try
            {
                sw.Write(RCode());
            }
            finally
            {
                sw.Close();
            }
        }
        /// <summary>
        /// load chart from R script
        /// </summary>
        /// <param name="sr"></param>
        public void LoadFromStream(StreamReader sr)
        {
            // Existing slices are discarded before reading.
            Data.Clear();
            string line;
            // Lines after #Display are skipped until a #Data line switches reading back on.
            bool display = false;
            double[] vals = null;
            List<string> names = new List<string>();
            Color[] cols = null;
            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "#Display") display = true;
                if (line == "#Data") display = false;
                if (!display)
                {
                    if (line.StartsWith(@"#")) continue;
                    // values = is 9 characters long, so the text from c( onwards is what gets
                    // parsed.
                    if (line.StartsWith("values = "))
                        vals = DConv.DVecFromR(line.Substring(9));
                    else if (line.StartsWith("names = c("))
                        getNames(names, line.Substring(10));
                    else if (line.StartsWith("cols = c(rgb"))
                    {
                        // Drops the 12-character prefix and the closing bracket, then splits on
                        // ,rgb. Example: cols = c(rgb(1,0,0),rgb(0,1,0)) becomes (1,0,0)|(0,1,0),
                        // and each piece gets rgb put back in front.
                        string[] c = line.Substring(12, line.Length - 13).Replace(",rgb", "|").Split('|');
                        cols = new Color[c.Length];
                        for (int i = 0; i < cols.Length; i++)
                            cols[i] = DConv.ColFromR("rgb" + c[i]);
                    }
                }
            }
            // Names set the slice count, and values and colours are matched to them by position.
            // Both lines must therefore be present with at least as many entries as there are
            // names.
            int index = 0;
            foreach (string name in names)
            {
                Data.Add(new PieData(name, cols[index], vals[index]));
                index++;
            }
        }
        /// <summary>
        /// Replaces the list's contents with each text found between a pair of double quotes, in
        /// order. A quote without a closing partner ends the scan. Example: "a","b") gives a and b.
        /// </summary>
        private static void getNames(List<string> er, string line)
        {
            er.Clear();
            int index = 0, xindex;
            xindex = line.IndexOf('"', index);
            while (xindex >= 0)
            {
                int x2index = line.IndexOf('"', xindex + 1);
                if (x2index < 0)
                {
                    //no closing quote
                    break;
                }
                //save string
                er.Add(line.Substring(xindex + 1, x2index - xindex - 1));
                //go to next
                index = x2index + 1;
                xindex = line.IndexOf('"', index);
            }
            return;
        }
        #endregion

        /// <summary>
        /// Releases only the hit map; the static brush and pen stay in use for other charts.
        /// </summary>
        public void Dispose()
        {
            if (_mapbmp != null)
                _mapbmp.Dispose();
        }
    }
    /// <summary>
    /// only wrapper for ent draw
    /// </summary>
    class PieEntity : IComparable
    {
        public PieData owner;
        public Color color;
        public GraphicsPath GP;
        /// <summary>
        /// Depth key: lower values sort and paint first.
        /// </summary>
        public float order;
        /// <summary>
        /// 0 for the start face, 1 for the end face and 2 for the wall, as set by the face
        /// painters.
        /// </summary>
        public int tag;
        public int CompareTo(object o)
        {
            if (!(o is PieEntity)) return 0;
            if ((((PieEntity)o).order - order) > 0) return -1;
            else return 1;
        }
        public PieEntity(GraphicsPath gp, Color col, float Z, PieData owner, int tag)
        {
            GP = gp;
            color = col;
            order = Z;
            this.owner = owner;
            this.tag = tag;
        }
    }
    /// <summary>
    /// represents one value, its name and output color
    /// </summary>
    class PieData : IComparable,ILegendRow
    {
        #region MEMBERS
        public Color Color;
        /// <summary>
        /// Distance the slice moves outward along its middle angle. Paint reserves the largest
        /// visible push as a margin.
        /// </summary>
        public float Push;
        private double _value;
        public string Name;
        /// <summary>
        /// FOR DRAW ONLY
        /// </summary>
        public float S_oang2, S_ang2, S_ox, S_oy, S_dx, S_dy, S_odx, S_ody;
        /// <summary>
        /// Offset produced by the push. setGrPars sets it, and Paint zeroes it for a slice holding
        /// the whole sum.
        /// </summary>
        public float S_PushX, S_PushY;
        /// <summary>
        /// Sine of the middle angle, used in the wall's depth key.
        /// </summary>
        public double C_Z;
        /// <summary>
        /// Value after unit conversion, used for the angles, the sum and the hover text.
        /// </summary>
        public double S_val;
        /// <summary>
        /// Sort key for CompareTo, set by setGrPars.
        /// </summary>
        public double C_Y;
        #endregion
        public PieChart Parent { get; set; }
        public bool Visible { get; set; } = true;
        public VariableItem Reference;
        public int ArrayIndex;
        public string MeasuredUnit;
        public RectangleF LegendPosition { get; set; }
        public RectangleF LegendCheckbox { get; set; }
        public UnitConverter.Conversion UnitConversion { get; set; }
        /// <summary>
        /// Position in Data, reassigned on each Paint and encoded as the slice's hit-map colour.
        /// </summary>
        public int Index { get; set; }

        #region PUBLIC MEMBERS
        /// <summary>
        /// default constructor
        /// </summary>
        public PieData()
        {
            Visible = true;
            Push = 10;
        }
        /// <summary>
        /// Orders ascending by C_Y; an object that is not a PieData compares as equal.
        /// </summary>
        public int CompareTo(object o)
        {
            if (!(o is PieData)) return 0;
            if ((((PieData)o).C_Y - C_Y) > 0) return -1;
            else return 1;
        }
        /// <summary>
        /// Force this line to take all parameters of other line.
        /// </summary>
        /// <param name="other"></param>
        public void ApplyStyle(PieData other)
        {
            this.Color = other.Color;
            this.Push = other.Push;
            this.Visible = other.Visible;
        }
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// wrapper to init new item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="value"></param>
        public PieData(string name, Color color, double value)
        {
            Value = value;
            Name = name;
            Color = color;
            Visible = true;
            Push = 10;
        }
        /// <summary>
        /// constructor to init new item
        /// </summary>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="value"></param>
        /// <param name="push"></param>
        public PieData(string name, Color color, double value, float push)
        {
            Value = value;
            Name = name;
            Color = color;
            Push = push;
            Visible = true;
        }
        #endregion

        #region Graphic properties set,get
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }
        public string FormattedName { get; set; }
        /// <summary>
        /// FOR DRAW ONLY
        /// </summary>
        /// <param name="oang2"></param>
        /// <param name="ang2"></param>
        /// <param name="ox"></param>
        /// <param name="oy"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="odx"></param>
        /// <param name="ody"></param>
        /// <param name="oang"></param>
        /// <param name="ang"></param>
        public void setGrPars(float oang2, float ang2, float ox, float oy, float dx, float dy, float odx, float ody, 
            double oang, double ang)
        {
            // Keeps the start angle at or below the end angle by moving it down a full turn when
            // the slice wraps past 0. Example: 90 to about 0 becomes -270 to 0, an arc of 270.
            if ((oang2 - ang2) > 0)
            {
                oang2 -= 360;
            }
            // Middle angle in radians, which sets the push direction and the depth key. Example: a
            // slice from 0 to π/2 gives π/4, so a push of 10 moves it about 7.07 right and 7.07
            // down.
            double ang3 = (ang + oang) / 2;
            S_oang2 = oang2;
            S_ang2 = ang2;
            S_ox = ox;
            S_oy = oy;
            S_dx = dx;
            S_dy = dy;
            S_odx = odx;
            S_ody = ody;
            C_Z = Math.Sin(ang3);
            S_PushX = Push * (float)Math.Cos(ang3);
            S_PushY = Push * (float)C_Z;

            // A slice spanning the bottom point π/2 gets C_Y and C_Z of 1, and one spanning the
            // top point 3π/2 gets C_Y of -1. Any other slice uses the sine of whichever of its
            // start and end angles has the point lower on screen.
            if ((oang < Math.PI / 2) && (ang > Math.PI / 2))
            {
                C_Y = 1; C_Z = 1;
            }
            else if ((oang < 3 * Math.PI / 2) && (ang > 3 * Math.PI / 2)) C_Y = -1;
            else if (ody > dy) C_Y = Math.Sin(oang);
            else C_Y = Math.Sin(ang);            
        }

        /// <summary>
        /// Fills the legend swatch with the slice colour; the brush is disposed right after.
        /// </summary>
        public void DrawStyle(Graphics gr, float x, float y, float w, float h)
        {
            using (SolidBrush br = new SolidBrush(this.Color))
            {
                gr.FillRectangle(br, x, y, w, h);
            }
        }
        #endregion
    }
}
