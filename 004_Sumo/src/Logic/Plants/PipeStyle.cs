/*
 * Draws plant pipes onto a System.Drawing surface in several styles that share one call protocol.
 * A caller first calls DrawPipeStart with the zoom, which clears the stored segments. It then
 * calls DrawPipeAdd once per segment, which stores both ends already multiplied by that zoom, and
 * finally DrawPipeFinish, which strokes the stored list. Styles reuse one pen per instance and one
 * brush shared by every instance, changing colour and width between passes, so outlined pipes come
 * from drawing the same segments twice with a narrower pen. Wrapper styles forward the protocol to
 * an inner style and let it draw on top.
 */
using System;
using System.Collections.Generic;

namespace Sumo.Logic.Plants
{
    using Sumo.Engine.Interfaces;
    using Sumo.Support.Conversion;
    using Sumo.Support.DataManipulation;
    using Sumo.Support.Initialization;
    using System.Drawing;

    internal abstract class PipeStyle
    {
        /// <summary>
        /// Each drawing method overwrites this pen's colour, width and caps, and only some of them
        /// restore the colour afterwards, so a method must set every pen property it relies on.
        /// </summary>
        protected Pen _pn = new Pen(Color.Black);
        /// <summary>
        /// Static, so every style of every type shares this brush; each DrawGrabPoint sets its
        /// colour just before filling.
        /// </summary>
        protected static SolidBrush _br = new SolidBrush(Color.Black);
        /// <summary>
        /// Set by DrawPipeStart and read by the later finish and grab-point calls; it stays 1 until
        /// the first start.
        /// </summary>
        protected float _zoom = 1;
        /// <summary>
        /// Segments of the pipe being drawn, already in zoomed units; most styles give the first
        /// entry the arrow cap.
        /// </summary>
        protected List<KeyValuePair<PointF, PointF>> _pipelines = new List<KeyValuePair<PointF, PointF>>();

        /// <summary>
        /// Base stroke width before zoom; pens use it multiplied by the zoom.
        /// </summary>
        public float Width { get; set; }
        public string Name { get; set; }
        public Color DefaultColor { get; set; }

        public PipeStyle(string name)
        {
            Name = name;
            // Some subclass constructors replace this blue.
            DefaultColor = Color.Blue;
        }

        public abstract void DrawPipeFinish(Graphics gr, Pipe pipe);
        /// <summary>
        /// Must run before DrawPipeAdd for each pipe; without the Clear, segments from the previous
        /// pipe would be drawn again.
        /// </summary>
        public virtual void DrawPipeStart(float zoom)
        {
            _pipelines.Clear();
            _zoom = zoom;
        }

        /// <summary>
        /// Uses the zoom from the latest DrawPipeStart, so a later zoom change does not rescale
        /// segments already stored.
        /// </summary>
        public virtual void DrawPipeAdd(Vector2D p1, Vector2D p2)
        {
            _pipelines.Add(new KeyValuePair<PointF, PointF>(p1 * _zoom, p2 * _zoom));
        }

        public virtual void DrawAllowedNow()
        { }

        public virtual void DrawPipeID(Graphics gr, float zoomlevel, Pipe pipe, float pipemulti)
        {
            var old = _pn.Color;
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = zoomlevel * Width * pipemulti;
            _pn.Color = DConv.ColorFromID(pipe.Identifier);

            var i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.ArrowAnchor : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }

            _pn.Color = old;
        }
        public abstract void DrawGrabPoint(Graphics gr, PointF p, float multi);
    }

    /// <summary>
    /// Colours the pipe from a value pushed in through the listener methods; the latest value is
    /// read at each DrawPipeFinish.
    /// </summary>
    internal class LiquidPipeStyle : PipeStyle, IVariablesListener
    {
        /// <summary>
        /// Volatile, so a write from a listener call on another thread is visible to the next draw.
        /// The start value 5000 maps to the same dark grey as the palette default.
        /// </summary>
        volatile float _value;

        public LiquidPipeStyle(string name) : base(name)
        {
            Width = 5;
            DefaultColor = PipeColorPalette.DefaultColor;
            _pn.Color = PipeColorPalette.DefaultColor;
            _value = 5000f;
        }

        /// <summary>
        /// One pass at zoom times Width with an arrow cap on the first segment; only the
        /// value-driven colour sets it apart.
        /// </summary>
        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.Color = PipeColorPalette.GetColorFromXTSS(_value);
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = _zoom * Width;
            var i = 0;

            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.ArrowAnchor : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }
        }
        /// <summary>
        /// Scales p by the zoom and fills a white circle centred there with diameter
        /// multi*zoom*Width. Example: p (10,10), zoom 2, multi 2 and Width 5 give a 20-unit circle
        /// whose top-left corner is (10,10).
        /// </summary>
        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            _br.Color = Color.White;
            gr.FillEllipse(_br, p.X * _zoom - (multi / 2) * _zoom * Width, p.Y * _zoom - (multi / 2) * _zoom * Width, multi * _zoom * Width, multi * _zoom * Width);
        }

        public void LoadSystemStateValue(double value)
        { _value = (float)value; }

        /// <summary>
        /// The time argument is ignored; only the latest value matters.
        /// </summary>
        public void SetVariable(double time,double value)
        { _value = (float)value; }

        /// <summary>
        /// Text values are ignored, so the previous colour stays.
        /// </summary>
        public void SetVariable(double time, string value)
        { }

        /// <summary>
        /// Resets to the start value, so the pipe goes back to the default grey.
        /// </summary>
        public void Empty()
        { _value = 5000f; }

        public bool GetAlways()
        {
            return false;
        }
    }

    /// <summary>
    /// Black pipe with a white core and black grab points.
    /// </summary>
    internal class GasPipeStyle : PipeStyle
    {
        public GasPipeStyle(string name) : base(name)
        {
            Width = 5;
        }

        /// <summary>
        /// Two passes over the same segments: black at full width, then white on top.
        /// </summary>
        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = _zoom * Width;
            _pn.Color = Color.Black;
            var i = 0;

            foreach (var pr in _pipelines)
            {
                var v = pr.Value;
                if (i == 0)
                {
                    _pn.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                    // The first segment is lengthened by 2*zoom along its direction, so the black
                    // outline arrow reaches past the white inner arrow. Example: a segment (0,0)
                    // to (10,0) at zoom 1 ends at (12,0). A zero-length segment is left as it is.
                    PointF p = new PointF(v.X - pr.Key.X, v.Y - pr.Key.Y);
                    float mag = (float)Math.Sqrt(p.X * p.X + p.Y * p.Y);
                    if (mag > 0)
                    {
                        p.X *= (2 * _zoom) / mag;
                        p.Y *= (2 * _zoom) / mag;
                    }
                    v.X += p.X;
                    v.Y += p.Y;
                }
                else
                    _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, v);
                i++;
            }

            _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            // The white core is 2*zoom narrower, which leaves a 1*zoom black edge on each side;
            // Width 5 at zoom 1 gives black 5 and white 3.
            _pn.Width -= 2 * _zoom;
            _pn.Color = Color.White;
            i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.ArrowAnchor : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }
        }
        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            _br.Color = Color.Black;
            gr.FillEllipse(_br, p.X * _zoom - (multi / 2) * _zoom * Width, p.Y * _zoom - (multi / 2) * _zoom * Width, multi * _zoom * Width, multi * _zoom * Width);
        }
    }

    /// <summary>
    /// A single black pass with an arrow on the first segment; grab points are white.
    /// </summary>
    internal class SolidPipeStyle : PipeStyle
    {
        public SolidPipeStyle(string name) : base(name)
        {
            Width = 5;
        }

        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = _zoom * Width;
            _pn.Color = Color.Black;
            var i = 0;

            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.ArrowAnchor : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }
        }
        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            _br.Color = Color.White;
            gr.FillEllipse(_br, p.X * _zoom - (multi / 2) * _zoom * Width, p.Y * _zoom - (multi / 2) * _zoom * Width, multi * _zoom * Width, multi * _zoom * Width);
        }
    }

    /// <summary>
    /// The line width is proportional to Value relative to MaxValue, scaled to the configured
    /// maximum width; the style draws no arrow and no grab point.
    /// </summary>
    internal class SankeyPipeStyle : PipeStyle
    {
        public float MaxValue { get; set; }
        public float Value { get; set; }
        public Color BorderColor { get; set; }
        public bool Selected { get; set; }

        public SankeyPipeStyle(string name) : base(name)
        {
            Width = 5;
            DefaultColor = Color.FromArgb(246, 230, 154);
            BorderColor = Color.FromArgb(222, 217, 139);
            _pn.Color = DefaultColor;
        }

        /// <summary>
        /// Draws a border pass in BorderColor, or dark red when selected, and then, if the line is
        /// wide enough, a fill pass 2 units narrower on top.
        /// </summary>
        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            var old = _pn.Color;
            // The fill starts as the pen's stored colour, which the constructor set from
            // DefaultColor and the end of this method restores; a later DefaultColor change does
            // not reach it. Selection or an invalid value turns the fill red.
            var col = old;
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            if (Selected)
                col = Color.Red;
            // A NaN or infinite Value cannot size a line, so it is drawn at half the maximum
            // width. Otherwise width is zoom*Value*maximum/MaxValue: Value 50, MaxValue 200,
            // maximum 20 and zoom 1 give 5.
            if (float.IsNaN(Value) || float.IsInfinity(Value))
            {
                _pn.Width = SumoSettings.GUISettings.SankeyPipeMaxWidth * 0.5f * _zoom;
                col = Color.Red;
            }
            else
                _pn.Width = (_zoom * Value * SumoSettings.GUISettings.SankeyPipeMaxWidth) / MaxValue;
            _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Color = Selected ? Color.DarkRed : BorderColor;

            foreach (var pr in _pipelines)
                gr.DrawLine(_pn, pr.Key, pr.Value);

            if (_pn.Width > 2)
            {
                _pn.Color = col;
                _pn.Width -= 2;
                foreach (var pr in _pipelines)
                    gr.DrawLine(_pn, pr.Key, pr.Value);
            }

            _pn.Color = old;
        }

        /// <summary>
        /// Same width rule as DrawPipeFinish, but with zoomlevel and pipemulti in place of the
        /// stored zoom. The first segment ends in a triangle cap and the second starts flat; all
        /// other ends are round.
        /// </summary>
        public override void DrawPipeID(Graphics gr, float zoomlevel, Pipe pipe, float pipemulti)
        {
            var old = _pn.Color;
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            if (float.IsNaN(Value) || float.IsInfinity(Value))
                _pn.Width = SumoSettings.GUISettings.SankeyPipeMaxWidth * 0.5f * zoomlevel * pipemulti;
            else
                _pn.Width = zoomlevel * Value * SumoSettings.GUISettings.SankeyPipeMaxWidth / MaxValue * pipemulti;
            _pn.Color = DConv.ColorFromID(pipe.Identifier);

            var i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.Triangle : System.Drawing.Drawing2D.LineCap.Round;
                _pn.StartCap = i == 1 ? System.Drawing.Drawing2D.LineCap.Flat : System.Drawing.Drawing2D.LineCap.Round ;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }

            _pn.Color = old; //color reset for normal pipes
        }

        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
        }
    }

    /// <summary>
    /// Highlight wrapper: draws a red band with a white interior, then lets Inner draw its own pipe
    /// on top.
    /// </summary>
    internal class SelectedPipeStyle : PipeStyle
    {
        public Color Color { get; set; }
        public PipeStyle Inner { get; set; }

        public SelectedPipeStyle(string name) : base(name)
        {
            Width = 5;
            Color = Color.Red;
        }

        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            if (Inner != null)
                Inner.DrawGrabPoint(gr, p, multi);
        }

        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = Inner == null ? _zoom * Width : _zoom * Inner.Width * 3;
            if (_pn.Width < 3)
                _pn.Width = 3;
            _pn.Color = Color;

            var i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.Triangle : System.Drawing.Drawing2D.LineCap.Round;
                _pn.StartCap = i == 1 ? System.Drawing.Drawing2D.LineCap.Flat : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }

            _pn.Color = Color.White;
            // The white width gets no minimum: at zoom 0.1 with Inner Width 5, the red is raised
            // to 3 while the white is 1.3.
            _pn.Width = Inner == null ? _zoom * (Width-2) : _zoom * (Inner.Width * 3 - 2);

            i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.Triangle : System.Drawing.Drawing2D.LineCap.Round;
                _pn.StartCap = i == 1 ? System.Drawing.Drawing2D.LineCap.Flat : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }

            // Drawn last so the inner pipe lies over the highlight, using the segments forwarded
            // by DrawPipeStart and DrawPipeAdd.
            if (Inner != null)
                Inner.DrawPipeFinish(gr, pipe);
        }

        /// <summary>
        /// Forwarding keeps Inner's zoom and segment list in step with this wrapper's; without it
        /// Inner would draw stale or empty segments.
        /// </summary>
        public override void DrawPipeStart(float zoom)
        {
            base.DrawPipeStart(zoom);
            if (Inner != null)
                Inner.DrawPipeStart(zoom);
        }

        public override void DrawPipeAdd(Vector2D p1, Vector2D p2)
        {
            base.DrawPipeAdd(p1, p2);
            if (Inner != null)
                Inner.DrawPipeAdd(p1, p2);
        }
    }

    /// <summary>
    /// Works like SelectedPipeStyle but has no white pass, so the inner pipe sits straight on a
    /// solid coloured band.
    /// </summary>
    internal class RedPipeStyle : PipeStyle
    {
        public Color Color { get; set; }
        public PipeStyle Inner { get; set; }

        public RedPipeStyle(string name) : base(name)
        {
            Width = 5;
            Color = Color.Red;
        }

        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            if (Inner != null)
                Inner.DrawGrabPoint(gr, p, multi);
        }

        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = Inner == null ? _zoom * Width : _zoom * Inner.Width * 3;
            if (_pn.Width < 3)
                _pn.Width = 3;
            _pn.Color = Color;

            var i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.Triangle : System.Drawing.Drawing2D.LineCap.Round;
                _pn.StartCap = i == 1 ? System.Drawing.Drawing2D.LineCap.Flat : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }

            if (Inner != null)
                Inner.DrawPipeFinish(gr, pipe);
        }

        /// <summary>
        /// Forwarding keeps Inner's zoom and segments in step with this wrapper's.
        /// </summary>
        public override void DrawPipeStart(float zoom)
        {
            base.DrawPipeStart(zoom);
            if (Inner != null)
                Inner.DrawPipeStart(zoom);
        }

        public override void DrawPipeAdd(Vector2D p1, Vector2D p2)
        {
            base.DrawPipeAdd(p1, p2);
            if (Inner != null)
                Inner.DrawPipeAdd(p1, p2);
        }
    }

    /// <summary>
    /// Yellow pipe with a black core. The yellow pass lengthens the first segment by 2*zoom for the
    /// arrow, and the black pass is 3*zoom narrower, so Width 5 at zoom 1 gives yellow 5 and black
    /// 2.
    /// </summary>
    internal class EnergyPipeStyle : PipeStyle
    {
        public EnergyPipeStyle(string name) : base(name)
        {
            Width = 5;
        }

        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width = _zoom * Width;
            _pn.Color = Color.Yellow;
            var i = 0;

            foreach (var pr in _pipelines)
            {
                var v = pr.Value;
                if (i == 0)
                {
                    _pn.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                    PointF p = new PointF(v.X - pr.Key.X, v.Y - pr.Key.Y);
                    float mag = (float)Math.Sqrt(p.X * p.X + p.Y * p.Y);
                    if (mag > 0)
                    {
                        p.X *= (2 * _zoom) / mag;
                        p.Y *= (2 * _zoom) / mag;
                    }
                    v.X += p.X;
                    v.Y += p.Y;
                }
                else
                    _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, v);
                i++;
            }

            _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            _pn.Width -= 3 * _zoom;
            _pn.Color = Color.Black;
            i = 0;
            foreach (var pr in _pipelines)
            {
                _pn.EndCap = i == 0 ? System.Drawing.Drawing2D.LineCap.ArrowAnchor : System.Drawing.Drawing2D.LineCap.Round;
                gr.DrawLine(_pn, pr.Key, pr.Value);
                i++;
            }
        }
        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            _br.Color = Color.Black;
            gr.FillEllipse(_br, p.X * _zoom - (multi / 2) * _zoom * Width, p.Y * _zoom - (multi / 2) * _zoom * Width, multi * _zoom * Width, multi * _zoom * Width);
        }
    }

    /// <summary>
    /// Style read from an INI file as numbered layers L1, L2 and so on, each with a width, a colour
    /// and an optional arrow, drawn in order so later layers lie on top.
    /// </summary>
    internal class FilePipeStyle : PipeStyle
    {
        /// <summary>
        /// Static table of file styles keyed by name, shared by all instances.
        /// </summary>
        public static CaselessDictionary<FilePipeStyle> RegisteredStyles = new CaselessDictionary<FilePipeStyle>();
        private INIManager _ini;

        /// <summary>
        /// Leaves _ini unset; only Clone calls it, and Clone assigns _ini right away.
        /// </summary>
        private FilePipeStyle(string name) : base(name)
        {

        }

        public FilePipeStyle(string name, string path) : base(name)
        {
            _ini = new INIManager();
            _ini.LoadINI(path);
            // Width is the first layer's width; the arrow offsets in DrawPipeFinish measure each
            // layer against it.
            Width = _ini.GetFloat("L1_Width");
        }

        /// <summary>
        /// The clone holds the same INIManager instance, so it reads the same settings without
        /// loading the file again.
        /// </summary>
        public FilePipeStyle Clone(string name)
        {
            return new FilePipeStyle(name)
            {
                _ini = _ini,
                Width = Width
            };
        }

        public override void DrawPipeFinish(Graphics gr, Pipe pipe)
        {
            _pn.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            var lineindex = 1;
            float lw;

            // Stops at the first layer whose width is not positive, so layer numbers must run
            // without gaps.
            while ((lw = _ini.GetFloat($"L{lineindex}_Width")) > 0)
            {
                _pn.Width = _zoom * lw;
                // Colour channels are integers from the file; Color.FromArgb throws if one is
                // outside 0 to 255.
                _pn.Color = Color.FromArgb(_ini.GetInteger($"L{lineindex}_Red"), _ini.GetInteger($"L{lineindex}_Green"), _ini.GetInteger($"L{lineindex}_Blue"));

                var i = 0;
                foreach (var pr in _pipelines)
                {
                    var v = pr.Value;
                    // With EndArrow set, the end of the first segment is pulled back toward its
                    // start by (Width - lw)*zoom. Example: Width 8, layer width 4 and zoom 1 move
                    // it back 4 units, while layer 1 is not moved at all.
                    if (i == 0 && _ini.GetBoolean($"L{lineindex}_EndArrow"))
                    {
                        _pn.EndCap = System.Drawing.Drawing2D.LineCap.ArrowAnchor;
                        PointF p = new PointF(v.X - pr.Key.X, v.Y - pr.Key.Y);
                        float mag = (float)Math.Sqrt(p.X * p.X + p.Y * p.Y);
                        if (mag > 0)
                        {
                            p.X *= ((Width - lw) * _zoom) / mag;
                            p.Y *= ((Width - lw) * _zoom) / mag;
                        }
                        v.X -= p.X;
                        v.Y -= p.Y;
                    }
                    else
                        _pn.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                    gr.DrawLine(_pn, pr.Key, v);
                    i++;
                }
                lineindex++;
            }
        }

        /// <summary>
        /// The grab-point colour comes from the GP_ keys; the circle geometry matches the other
        /// styles.
        /// </summary>
        public override void DrawGrabPoint(Graphics gr, PointF p, float multi)
        {
            _br.Color = Color.FromArgb(_ini.GetInteger("GP_Red"), _ini.GetInteger("GP_Green"), _ini.GetInteger("GP_Blue"));
            gr.FillEllipse(_br, p.X * _zoom - (multi / 2) * _zoom * Width, p.Y * _zoom - (multi / 2) * _zoom * Width, multi * _zoom * Width, multi * _zoom * Width);
        }
    }
}
