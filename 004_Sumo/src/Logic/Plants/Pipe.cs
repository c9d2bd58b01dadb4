/*
 * Draws and persists one connection between an input and an output connector on a working table.
 * Paint derives a one-axis unit direction for each connector from where it sits on its owner's
 * outline. It then routes the pipe: straight or Z-shaped for opposite directions, U-shaped for
 * equal ones, an L-corner otherwise, each with a stubbed fallback when the plain route would run
 * backwards. The routes store the stub ends (InputPoint, OutputPoint) and the label anchor
 * MidPoint. PaintName, the drag methods and GetDragPoint read these, so Paint must run first. Name
 * and Label live in the parent table's unit entry or an external port's owner.
 */
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Drawing;
using Sumo.Support.DataManipulation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace Sumo.Logic.Plants
{
    class Pipe
    {
        /// <summary>
        /// Key into _parent.Units for the entry holding this pipe's name and label.
        /// </summary>
        int _id;
        Connector _inp, _outp;
        string _calcsumoname;

        PointF _point;
        SizeF _midsize;

        /// <summary>
        /// Stub lengths from each connector to its first bend. The paint routines rewrite them, the
        /// drag methods adjust them, and ObjectXML saves them.
        /// </summary>
        private float _inputstart = 20;
        private float _outputstart = 20;

        WorkingTable _parent;

        /// <summary>
        /// _dInp and _dOut are unit directions along one axis, pointing away from the owners; _pInp
        /// and _pOut are the stub ends.
        /// </summary>
        Vector2D _dInp, _dOut, _pInp, _pOut;

        PipeStyle _pipestyle;

        #region Properties

        public int Identifier {
            get { return _id; }
            set { _id = value; }
        }

        public Connector Input
        {
            get { return _inp; }
            set{ _inp = value;}
        }

        public Connector Output
        {
            get { return _outp; }
            set { _outp = value; }
        }

        public bool Visible { get; set; }

        public PipeStyle PipeStyle
        {
            get { return _pipestyle; }
            set { _pipestyle = value; }
        }

        /// <summary>
        /// The real name of the pipe
        /// </summary>
        public string Name
        {
            // A pipe touching an external port takes that port owner's name, checking the input
            // side first. Otherwise it uses the name stored under Identifier in the parent table.
            get
            {
                
                if (_inp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    return _inp.Owner.Name;
                }
                else if(_outp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    return _outp.Owner.Name;
                }

                return _parent.Units[Identifier].Name;
            }

            set
            {
                if (_inp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    _inp.Owner.Name = value;
                }
                else if (_outp.Owner.Shared.Category == "EXTERNALPORTS")
                {
                    _outp.Owner.Name = value;
                }

                // The parent's unit entry and the calculated name are written even when an
                // external port also took the name. CalculatedSumoName changes only through this
                // setter.
                _parent.Units[Identifier].Name = value;
                _calcsumoname = value;
            }
        }

        /// <summary>
        /// Between Public/Internal SumoName
        /// </summary>
        public string CalculatedSumoName
        {
            get { return _calcsumoname; }
        }

        public Vector2D InputDir
        {
            get { return _dInp; }
            set { _dInp = value; }
        }

        public PointF InputPoint
        {
            get { return _pInp; }
        }

        public Vector2D OutputDir
        {
            get { return _dOut; }
            set { _dOut = value; }
        }

        public PointF OutputPoint
        {
            get { return _pOut; }
        }

        /// <summary>
        /// Label anchor, set by whichever paint route ran last.
        /// </summary>
        public PointF MidPoint
        {
            get { return _point; }
        }

        /// <summary>
        /// Measured from Name with the default font on each visible Paint.
        /// </summary>
        public SizeF MidSize
        {
            get { return _midsize; }
        }

        public WorkingTable Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// Shared by all pipes; used as the radius of every grab point.
        /// </summary>
        public static float DragPointRadius { get; set; }

        /// <summary>
        /// Override Label
        /// </summary>
        public string Label
        {
            get { return _parent.Units[Identifier].Label; }
            set { _parent.Units[Identifier].Label = value; }
        }

        public bool ShowName { get; set; }
        
        public string VisibleName
        {
            get
            {               
                // The label wins only when pipe labels are enabled and it has text; otherwise Name
                // is shown.
                if (!SumoSettings.WorkingTableSettings.PipeLabelVisible ||
                    string.IsNullOrWhiteSpace(Label))
                {
                    return Name;
                }

                return Label;
            }
        }

        public float InputStart
        {
            get { return _inputstart; }
            set { _inputstart = value; }
        }

        public float OutputStart
        {
            get { return _outputstart; }
            set { _outputstart = value; }
        }

        #endregion

        public Pipe()
        {
            Visible = true;
        }

        /// <summary>
        /// Unhooks the pipe from both connectors' Pipes lists; Input and Output must be set.
        /// </summary>
        public void Dispose()
        {
            _inp.Pipes.Remove(this);
            _outp.Pipes.Remove(this);
        }

        public string GetParameterSumoName(string symbol)
        {
            return HumanToAsciiConversion.SumoName(this, symbol);
        }

        #region Draw

        /// <summary>
        /// Used when the connectors face each other but are less than 4 apart or crossed. Stubs
        /// keep their lengths, and p1 and p2 sit on the line halfway between the stub ends.
        /// Example: dInp (1,0), dOut (-1,0), pInp (120,50), pOut (80,150) give p1 (120,100), p2
        /// (80,100) and midpoint (100,100).
        /// </summary>
        private void PaintNormalReversed(Graphics gr, float zoom, float dis)
        {
            _pInp = Input. AbsPos + _inputstart*_dInp;
            _pOut = Output.AbsPos + _outputstart*_dOut;

            Vector2D p1 = new Vector2D(
                Math.Abs(_dInp.X) * _pInp.X + Math.Abs(_dInp.Y) * (_pInp.X + _pOut.X) * 0.5f,
                Math.Abs(_dInp.Y) * _pInp.Y + Math.Abs(_dInp.X) * (_pInp.Y + _pOut.Y) * 0.5f);
            Vector2D p2 = new Vector2D(
                Math.Abs(_dOut.X) * _pOut.X + Math.Abs(_dOut.Y) * (_pOut.X + _pInp.X) * 0.5f,
                Math.Abs(_dOut.Y) * _pOut.Y + Math.Abs(_dOut.X) * (_pOut.Y + _pInp.Y) * 0.5f);

            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(p1, _pInp);
            PipeStyle.DrawPipeAdd(p2, p1);
            PipeStyle.DrawPipeAdd(_pOut, p2);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, this);

            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius);
            
            _point = (PointF)(0.5f * (p2 + p1));
        }

        /// <summary>
        /// dis is the gap between connectors measured along the output direction. Example: input at
        /// x=100 with dInp (1,0) and output at x=200 with dOut (-1,0) give dis = (100-200)*(-1) =
        /// 100.
        /// </summary>
        private void PaintNormal(Graphics gr, float zoom)
        {
            float dis;

            //Calculate distance
            dis = _dInp.X != 0 ? (Input.AbsPos.X - Output.AbsPos.X) * _dOut.X : (Input.AbsPos.Y - Output.AbsPos.Y) * _dOut.Y;

            if (dis < 4)
            {
                PaintNormalReversed(gr, zoom, dis);
                return;
            }

            // Both stubs are rescaled to split dis in their current ratio, so both ends land on
            // one line and the middle segment is perpendicular. Stubs 20 and 20 become 50 and 50,
            // putting both ends at x=150. Keeping the ratio makes repeated paints give the same
            // split.
            float tot = _inputstart + _outputstart; _inputstart /= tot; _inputstart *= dis;
            _outputstart /= tot; _outputstart *= dis; 

            //Reduce input start
            if(_inputstart < 2f)
            {
                // The minimum of 2 holds even if the stubs then add up to more than dis and their
                // ends no longer meet exactly.
                _inputstart = 2f;
            }

            //Reduce output start
            if (_outputstart < 2f)
            {
                _outputstart = 2f;
            }

            _pInp = Input.AbsPos + _inputstart*_dInp;
            _pOut = Output.AbsPos + _outputstart*_dOut;
            _point = (PointF)(0.5f * (_pInp + _pOut));
            
            //Actual drawing
            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_pOut, _pInp);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, this);

            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius);
        }

        /// <summary>
        /// The bend takes the input stub end's coordinate on the input's axis and the output stub
        /// end's on the other. For dInp (1,0) and dOut (0,1) it is (pInp.X, pOut.Y), giving four
        /// segments through both stub ends.
        /// </summary>
        private void PaintCornerReversed(Graphics gr, float zoom)
        {
            _pInp = Input.AbsPos + _inputstart * _dInp;
            _pOut = Output.AbsPos + _outputstart * _dOut;

            _point = (PointF)new Vector2D(
                    Math.Abs(_dInp.X) * _pInp.X + Math.Abs(_dOut.X) * _pOut.X,
                    Math.Abs(_dInp.Y) * _pInp.Y + Math.Abs(_dOut.Y) * _pOut.Y);

            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_point, _pInp);
            PipeStyle.DrawPipeAdd(_pOut, _point);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, this);

            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius);
        }

        /// <summary>
        /// Old CalculateConnections for planar conenction
        /// </summary>
        private void PaintCorner(Graphics gr, float zoom)
        {
            // The single bend takes x from the connector pointing vertically and y from the one
            // pointing horizontally. dInp (1,0) and dOut (0,1) give (Output.X, Input.Y). The stub
            // ends and the midpoint all sit on that bend.
            _pInp = _pOut = _point = new Vector2D(
                 Math.Abs(_dInp.Y) * Input.AbsPos.X +
                 Math.Abs(_dOut.Y) * Output.AbsPos.X,
                 Math.Abs(_dInp.X) * Input.AbsPos.Y +
                 Math.Abs(_dOut.X) * Output.AbsPos.Y
                );

            //Check for reverse
            Vector2D diff = _pOut - Output.AbsPos;
            diff.SetLength(1);
            Vector2D cand = _dOut;
            // diff + direction near zero means the bend lies opposite the way the connector faces,
            // so a plain L would leave it backwards. In that case the stubbed route is used; the
            // input is tested the same way below.
            if (Vector2D.Null.CloseEnough(diff + cand, 0.1f))
            {
                PaintCornerReversed(gr, zoom);
                return;
            }

            //Check for reverse
            diff = _pInp - Input.AbsPos;
            diff.SetLength(1);
            cand = _dInp;
            if (Vector2D.Null.CloseEnough(diff + cand, 0.1f))
            {
                PaintCornerReversed(gr, zoom);
                return;
            }

            // A plain corner resets both stubs to 4, so a later switch to another route starts
            // from short stubs.
            _inputstart = 4f;
            _outputstart = 4f;

            //Actual drawing
            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, this);

            // Both stub ends are the bend, so one grab point is enough.
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius);
        }

        /// <summary>
        /// U Way
        /// </summary>
        private void PaintUWay(Graphics gr, float zoom)
        {
            // x is the shared coordinate of the turn line beyond both connectors, first the
            // average of the two stub ends. Example: dInp = dOut = (1,0), input at x=100, output
            // at x=140, stubs 20 give x = 0.5*(120+160) = 140 and stubs 40 and 0. The output stub
            // is then raised to 2, x becomes 142, and the input stub becomes 42.
            float x;

            if (_dInp.X != 0)
            {
                //Fix input start and output start
                x = 0.5f * (Input.AbsPos.X + _inputstart * _dInp.X + Output.AbsPos.X + _outputstart * _dOut.X);

                _inputstart = _dInp.X * (x - Input.AbsPos.X);
                _outputstart = _dInp.X * (x - Output.AbsPos.X);

                // Only one side is clamped. dInp equals dOut here, so recomputing the other stub
                // from the shared x keeps both ends on that line.
                if (_inputstart < 2f)
                {
                    _inputstart = 2f;
                    x = Input.AbsPos.X + _inputstart * _dInp.X;
                    _outputstart = _dInp.X * (x - Output.AbsPos.X);
                }
                else if (_outputstart < 2f)
                {
                    _outputstart = 2f;
                    x = Output.AbsPos.X + _outputstart * _dOut.X;
                    _inputstart = _dInp.X * (x - Input.AbsPos.X);
                }

                // The middle segment runs between the two stub ends along the turn line.
                _pInp = new Vector2D(x, Input.AbsPos.Y);
                _pOut = new Vector2D(x, Output.AbsPos.Y);

            }
            else
            {
                //Fix input start and output start
                x = 0.5f * (Input.AbsPos.Y + _inputstart * _dInp.Y + Output.AbsPos.Y + _outputstart * _dOut.Y);

                _inputstart = _dInp.Y * (x - Input.AbsPos.Y);
                _outputstart = _dInp.Y * (x - Output.AbsPos.Y);

                if (_inputstart < 2f)
                {
                    _inputstart = 2f;
                    x = Input.AbsPos.Y + _inputstart * _dInp.Y;
                    _outputstart = _dInp.Y * (x - Output.AbsPos.Y);
                }
                else if (_outputstart < 2f)
                {
                    _outputstart = 2f;
                    x = Output.AbsPos.Y + _outputstart * _dOut.Y;
                    _inputstart = _dInp.Y * (x - Input.AbsPos.Y);
                }

                _pInp = new Vector2D(Input.AbsPos.X, x);
                _pOut = new Vector2D(Output.AbsPos.X, x);
            }

            _point = (PointF)(0.5f * (_pInp + _pOut));

            //Actual drawing
            PipeStyle.DrawPipeStart(zoom);
            PipeStyle.DrawPipeAdd(_pInp, Input.AbsPos);
            PipeStyle.DrawPipeAdd(_pOut, _pInp);
            PipeStyle.DrawPipeAdd(Output.AbsPos, _pOut);
            PipeStyle.DrawPipeFinish(gr, this);

            PipeStyle.DrawGrabPoint(gr, _pInp, DragPointRadius);
            PipeStyle.DrawGrabPoint(gr, _pOut, DragPointRadius);
        }

        /// <summary>
        /// Hidden pipes draw nothing and keep their previous points. With calcDir false, the
        /// directions set through InputDir and OutputDir are reused.
        /// </summary>
        public void Paint(Graphics gr, float zoom, bool calcDir = true)
        {            
            if (!Visible) {
                return;
            }

            _midsize = gr.MeasureString(Name, SystemFonts.DefaultFont);

            // Each direction is the connector's offset from its owner's centre, divided by the
            // owner's size. A connector in the middle of the right edge gives (0.5, 0), which is
            // snapped to its larger axis and normalized to (1, 0).
            if (calcDir)
            {
                //Calculate pin directions
                _dInp = (Vector2D)(new PointF(
                    (Input.AbsPos.X - (Input.Owner.Left + Input.Owner.Width / 2.0f)) / Input.Owner.Width,
                    (Input.AbsPos.Y - (Input.Owner.Top + Input.Owner.Height / 2.0f)) / Input.Owner.Height));
                _dOut = (Vector2D)(new PointF(
                    (Output.AbsPos.X - (Output.Owner.Left + Output.Owner.Width / 2.0f)) / Output.Owner.Width,
                    (Output.AbsPos.Y - (Output.Owner.Top + Output.Owner.Height / 2.0f)) / Output.Owner.Height));

                //Force them planar
                bool i = Math.Abs(_dInp.X) > Math.Abs(_dInp.Y), o = Math.Abs(_dOut.X) > Math.Abs(_dOut.Y);
                // A tie between |X| and |Y| snaps to the Y axis.
                if (i) _dInp.Y = 0; else _dInp.X = 0;
                if (o) _dOut.Y = 0; else _dOut.X = 0;
                _dInp.SetLength(1); _dOut.SetLength(1);
            }

            //Calculate connection points
            if (Vector2D.Null.CloseEnough(_dInp + _dOut, 0.1f))
            {
                // Directions summing to about zero are opposite, such as (1,0) and (-1,0).
                PaintNormal(gr, zoom);
                return;
            }
            else if (Vector2D.Null.CloseEnough(_dInp - _dOut, 0.1f))
            {
                // Equal directions take the U route.
                PaintUWay(gr, zoom);
                return;
            }
            else
            {
                // Any other pair is perpendicular after snapping and gets an L-corner.
                PaintCorner(gr, zoom);
            }
        }
        
        /// <summary>
        /// This is done depending if Visibility is on-off and external/internal switch 
        /// </summary>
        public void PaintName(Graphics gr, float zoom, string nameOverride = null)
        {
            // Pipes on external ports draw no name here.
            if (_inp.Owner.Shared.Category == "EXTERNALPORTS")
            {
                return;
            }
            else if (_outp.Owner.Shared.Category == "EXTERNALPORTS")
            {
                return;
            }

            // Order: an explicit override, then Label when pipe labels are enabled, otherwise Name
            // in the in-code colour; all at MidPoint scaled by zoom.
            if (nameOverride != null) {
                gr.DrawString(nameOverride, SystemFonts.DefaultFont,
                    SumoSettings.DrawingBoardColors.Br_GUIName, _point.X * zoom, _point.Y * zoom);
            } else if (SumoSettings.WorkingTableSettings.PipeLabelVisible) {
                gr.DrawString(Label, SystemFonts.DefaultFont,
                    SumoSettings.DrawingBoardColors.Br_GUIName, _point.X * zoom, _point.Y * zoom);
            } else {
                gr.DrawString(Name, SystemFonts.DefaultFont,
                    SumoSettings.DrawingBoardColors.Br_IncodeName, _point.X * zoom, _point.Y * zoom);
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        #region Connections

        public void MoveInputPoint(PointF pos)
        {
            // Projects the drag offset onto the input direction, so only movement along the stub
            // changes its length. With dInp (1,0) and the stub end at x=120, dragging to x=130
            // adds 10; negative results stop at 0.
            _inputstart += (pos.Y - _pInp.Y) * _dInp.Y + (pos.X - _pInp.X) * _dInp.X;
            if (_inputstart < 0) _inputstart = 0;
        }

        public void MoveOutputPoint(PointF pos)
        {
            _outputstart += (pos.Y - _pOut.Y) * _dOut.Y + (pos.X - _pOut.X) * _dOut.X;
            if (_outputstart < 0) _outputstart = 0;
        }

        /// <summary>
        /// Returns Input for any connector other than Input, including one not on this pipe.
        /// </summary>
        public Connector OtherConnector(Connector mine)
        {
            return Input != mine ? Input : Output;
        }

        /// <summary>
        /// Returns the input stub end only when con is Input, otherwise the output stub end.
        /// </summary>
        public PointF GetDragPoint(Connector con)
        {
            return Input != con ? OutputPoint : InputPoint;
        }
        #endregion

        #region WriteXML

        /// <summary>
        /// Writes one self-closed pipe element. pipeversion 1 tells FromXML that inputstart and
        /// outputstart are present.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            //Start tag with optional types
            sbuilder.Append(tab + "<pipe");
            sbuilder.AddXmlParam("id", Identifier.ToString());
            sbuilder.AddXmlParam("name", Name);
            sbuilder.AddXmlParam("inputunit", Input.Owner.Identifier.ToString());
            sbuilder.AddXmlParam("inputconn", Input.OriginalName);
            sbuilder.AddXmlParam("outputunit", Output.Owner.Identifier.ToString());
            sbuilder.AddXmlParam("outputconn", Output.OriginalName);
            sbuilder.AddXmlParam("width", SumoConverter.ToString(PipeStyle.Width));
            sbuilder.AddXmlParam("inputstart", SumoConverter.ToString(_inputstart));
            sbuilder.AddXmlParam("outputstart", SumoConverter.ToString(_outputstart));
            sbuilder.AddXmlParam("pipeversion", "1");//Version 1
            sbuilder.AddXmlParam("label", Label);
            sbuilder.AddXmlParam("showname", ShowName.ToString());

            sbuilder.Append("/>\n");
        }

        /// <summary>
        /// Parent and Identifier must be set first, because the Name and Label setters write into
        /// the parent's unit entry. Files without pipeversion, or with "0", keep the default stubs
        /// of 20.
        /// </summary>
        public void FromXML(XmlNode node)
        {
            //General
            Name = node.Attributes[@"name"].Value;

            //This is backwards compatible
            if( node.ReadParamString("pipeversion", "0") != "0")
            {
                _inputstart = (float)node.Attributes[@"inputstart"].Value.ToDouble(100);
                _outputstart = (float)node.Attributes[@"outputstart"].Value.ToDouble(100);
            }

            ShowName = node.ReadParamBool("showname", false);

            var desired = node.ReadParamString("label", "");
            // The label becomes whatever FirstAllowedLabel allows for this pipe; a rename adds a
            // warning naming both labels.
            Label = Parent.FirstAllowedLabel(desired, Identifier);
            if(desired != Label)
            {
                _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                    LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED", desired, Label),
                    LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED_SUGGESTION"), ProjectErrorCode.NameUsedRenamed);
            }
        }
        #endregion
    }
}
