/*
 * Models one unit on a plant's drawing board: where it sits, how big it is, its quarter-turn
 * rotation and mirroring, its connectors, parameters, attributes and dynamic input tables.
 * Painting runs in a fixed order. Paint sums pipe widths into each connector's width,
 * CalculateConnectionPorts places the connectors on screen, PaintRec draws the image and status
 * marks under a rotated transform, and PaintName draws the name last. ObjectXML writes the unit as
 * a procunit element and FromXML reads one back, sending problems to the parent project's error
 * manager. FromXML then expands array parameters and checks the automatic prototype choice against
 * ModelBased.ChoosePrototype. Images, component name and MD5 check come from the Shared object,
 * which Clone hands to the copy by reference. Custom parameters are kept per global model name, so
 * they need a Parent with a GlobalModel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Sumo.Support.Logging;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Logic.Models;
using Sumo.Support.DataManipulation;
using Sumo.Plugins;
using Sumo.Translation;
using Sumo.GUI.Basic.EquationDefinitions;

namespace Sumo.Logic.Plants
{

    /// <summary>
    /// Units used to construct the overall model. Each unit corresponds to 
    /// an instance of the same unit on the model palette. Can also denote
    /// more complex models.
    /// </summary>
    internal class ProcUnit : IComparable
    {
        /// <summary>
        /// Connectors in insertion order; GetConnector returns the first one whose OriginalName
        /// matches, so on duplicate names the earlier connector wins.
        /// </summary>
        private List<Connector> _connectors = new List<Connector>();
        /// <summary>
        /// Stored unrotated dimensions; Width and Height swap them on screen for odd rotations. The
        /// constructor overwrites this initial value with 50 by 50.
        /// </summary>
        private SizeF _size = new SizeF(100, 50);
        /// <summary>
        /// Center of the unit in unzoomed coordinates; Paint multiplies it by the zoom before
        /// drawing.
        /// </summary>
        private PointF _pos = new PointF(0, 0);
        private string _name = "";
        private string _class = "";
        private string _decription;
        private WorkingTable _parent;
        private Dictionary<ProcUnit, ProcUnit> _sameunit = new Dictionary<ProcUnit, ProcUnit>();
        private ParameterCollection _parameters = null;
        private List<IParameterTable> _stateVariables = new List<IParameterTable>();
        /// <summary>
        /// Number of clockwise quarter turns; the Rotates setter keeps it in the range 0 to 3.
        /// </summary>
        private int _rotates;

        /// <summary>
        /// Copy of the name used in equation paths; Name updates it, and GetFullName reads it
        /// through CalculatedSumoName.
        /// </summary>
        private string _calcsumoname = "";
        /// <summary>
        /// Unit strings saved as the mvunit and cvunit XML attributes and read back by FromXML with
        /// an empty default.
        /// </summary>
        public string MVUnit = "";
        public string CVUnit = "";
        /// <summary>
        /// Starts at -1 from the constructor; FromXML only checks and renames labels when this is
        /// zero or more.
        /// </summary>
        private int _id;


        /// <summary>
        /// Numeric identifier used for saving purposes.
        /// </summary>
        public int Identifier
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Its Conflicted flag makes IsWorking false, and IsControlled picks which control mark
        /// PaintRec draws.
        /// </summary>
        public ControlData ControlData { get; set; } = new ControlData();

        /// <summary>
        /// Custom parameters of the unit.
        /// </summary>
        public ParameterCollection Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Image of the unit.
        /// </summary>
        public Image Image
        {
            get { return GetCurrentImage(); }
        }

        /// <summary>
        /// Connectors for the unit.
        /// </summary>
        public List<Connector> Connectors { get { return _connectors; } }

        /// <summary>
        /// Size of the unit.
        /// </summary>
        public SizeF Size
        {
            get { return _size; }
            set { _size = value; }
        }

        /// <summary>
        /// Optimization priority of the PU; high flows are given high priority.
        /// </summary>
        public double Priority { get; set; }

        /// <summary>
        /// Width of the unit (in meters).
        /// </summary>
        public float Width
        {
            // On screen the width is the stored height when the unit has turned an odd number of
            // quarter turns. Example: size 100x50 with Rotates 1 gives Width 50.
            get { return HorizontalVerticalSwapped() ? _size.Height : _size.Width; }
            set
            {
                // Writes to whichever stored dimension shows as the width, so on a unit turned one
                // quarter turn, Width = 80 sets _size.Height to 80.
                if (HorizontalVerticalSwapped())
                    _size.Height = value;
                else
                    _size.Width = value;
            }
        }

        /// <summary>
        /// Height of the unit (in meters).
        /// </summary>
        public float Height
        {
            // The same swap as Width: with size 100x50 and Rotates 1, Height reads 100.
            get { return HorizontalVerticalSwapped() ? _size.Width : _size.Height; }
            set
            {
                if (HorizontalVerticalSwapped())
                    _size.Width = value;
                else
                    _size.Height = value;
            }
        }

        /// <summary>
        /// The center location of the unit (in meters).
        /// </summary>
        public PointF Location
        {
            get { return _pos; }
            set { _pos = value; }
        }

        /// <summary>
        /// The top-left location of the unit.
        /// </summary>
        public PointF TopLeftLocation
        {
            // Uses the on-screen Width and Height, so this is the corner of the rotated footprint.
            // Example: center (200,100), size 100x50 gives (150,75) at Rotates 0 and (175,50) at
            // Rotates 1.
            get { return new PointF(_pos.X - Width / 2, _pos.Y - Height / 2); }
            // The reverse of the getter: it moves the center so the rotated footprint's corner
            // lands on the value, and the size stays the same.
            set { _pos = new PointF(value.X + Width / 2, value.Y + Height / 2); }
        }

        /// <summary>
        /// The top of the unit.
        /// </summary>
        public float Top
        {
            get { return _pos.Y - Height / 2; }
            // Moves the center so that the top edge of the on-screen footprint lands on the value.
            set { _pos.Y = (value + Height / 2); }
        }

        /// <summary>
        /// The left of the unit.
        /// </summary>
        public float Left
        {
            get { return _pos.X - Width / 2; }
            // Moves the center so that the left edge of the on-screen footprint lands on the
            // value.
            set { _pos.X = value + Width / 2; }
        }

        /// <summary>
        /// The unique name of the unit.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the same name changes nothing, so the calculated name is only reset
                // when the name really changes.
                if (_name != value)
                {
                    _name = value;
                    _calcsumoname = _name;
                }
            }
        }

        /// <summary>
        /// The name shown in the drawing board: the label if labels are visible and set, otherwise the name.
        /// </summary>
        public string VisibleName
        {
            get
            {
                // A label that is empty or only whitespace falls back to Name, even when labels
                // are switched on.
                return (SumoSettings.WorkingTableSettings.UnitLabelVisible && !string.IsNullOrWhiteSpace(Label)) ? Label : Name;
            }
        }

        /// <summary>
        /// The calculated name in equations
        /// </summary>
        public string CalculatedSumoName
        {
            get { return _calcsumoname; }
        }

        /// <summary>
        /// Was the processunit initialized automatically from the model-side
        /// exchange.data file?
        /// </summary>
        public bool AutoChosenPU { get; set; }

        /// <summary>
        /// Model based characters in the unit.
        /// </summary>
        public ModelBasedProcUnit ModelBased { get; set; }

        /// <summary>
        /// Should the name label be shown in the drawing board?
        /// </summary>
        public bool ShowName { get; set; }

        /// <summary>
        /// Optional user-defined name that will be visible in the drawing board instead of the name.
        /// Must be unique in whole plant.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// A template name for the class of this object.
        /// </summary>
        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }

        /// <summary>
        /// A description.
        /// </summary>
        public string Description
        {
            get { return _decription; }
            set { _decription = value; }
        }

        /// <summary>
        /// Custom model parameters.
        /// </summary>
        public Dictionary<Parameter, Parameter> CustomParameters {
            get
            {
                // Creates an empty dictionary the first time the current global model's name is
                // asked for. Switching the global model therefore shows a different set, and the
                // other model's entries stay in CustomModelParameters.
                if (!CustomModelParameters.ContainsKey(Parent.GlobalModel.Name))
                    CustomModelParameters[Parent.GlobalModel.Name] = new Dictionary<Parameter, Parameter>();
                return CustomModelParameters[Parent.GlobalModel.Name];
            }
        }

        /// <summary>
        /// Custom model parameters.
        /// </summary>
        public Dictionary<string, Dictionary<Parameter, Parameter>> CustomModelParameters { get; set; }

        /// <summary>
        /// The parent working table.
        /// </summary>
        public WorkingTable Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// The number of times this PU has been rotated by 90 degrees.
        /// </summary>
        public int Rotates
        {
            get { return _rotates; }
            set
            {
                // C# remainder keeps the sign, so negative results are shifted up by 4. Examples:
                // 5 becomes 1 and -1 becomes 3.
                _rotates = value % 4;
                if (_rotates < 0)
                    _rotates += 4;
            }
        }

        /// <summary>
        /// How many degrees the PU has been rotated to adjust to particular PFDSim design 
        /// specifications related to connector directions. For example Crude Distillation must 
        /// have its cold inputs on left and top and therefore it has 28.6 degrees rotation
        /// clockwise. If there is no specification for a PU, SpecAngles value will be 0.
        /// </summary>
        public float SpecAngles { get; set; }

        /// <summary>
        /// Is the unit mirrored horizontally?
        /// </summary>
        public bool HorizontalMirror { get; set; }

        /// <summary>
        /// Is the unit mirrored vertically?
        /// </summary>
        public bool VerticalMirror { get; set; }

        /// <summary>
        /// The process unit of which this is a part, for plantwide purposes.
        /// </summary>
        public ProcUnit Owner { get; set; }

        // Used ONLY in Service and Control Studio scenario
        public List<InputDataTable> InputData { get; private set; }

        public readonly Lock ParameterLock = new Lock();

        public readonly Lock CodeLock = new Lock();

        /// <summary>
        /// Contains the process unit types in the current base model that refer to the same process unit types.
        /// </summary>
        public Dictionary<ProcUnit, ProcUnit> SameUnit
        {
            get { return _sameunit; }
            set { _sameunit = value; }
        }

        public Connector DisplayPort { get; set; }

        public Connector SankeyPort { get; set; }

        /// <summary>
        /// Code added by the user.
        /// </summary>
        public CodeCollection Code { get; set; }

        public ExpanderCacheID ParameterExpanderCacheID { get; set; }

        public ExpanderCacheID CodeExpanderCacheID { get; set; }

        public int CodeExpanderCacheHit { get; set; }

        public int ParameterExpanderCacheHit { get; set; }

        public bool IsValidForModel { get; set; }

        public bool SMTError { get; set; }

        /// <summary>
        /// PU Data shared between similar PUs.
        /// </summary>
        public SharedPUData Shared { get; set; }
       

        /// <summary>
        /// Is sankey port used for low-level model energy calculations?
        /// </summary>
        public bool Rule_SankeyRole { get; set; }

        /// <summary>
        /// Some attributes: these apply only to full PU.
        /// </summary>
        public ProcUnitAttributes Attributes;

        /// <summary>
        /// The manual mark needs two things: the unit was not chosen automatically, and the shared
        /// MultiPU group holds more than one process unit.
        /// </summary>
        public bool ShowManualMark { get { return !AutoChosenPU && Shared.MultiPU.ProcessUnits.Count > 1; } }

        public GeneralEquationTab PlantwideOwner { get; set; }

        public bool IsWorking() {
            // When any of these three checks fails, Paint adds the Errorous option and PaintRec
            // draws a cross over the unit.
            return IsValidForModel && !SMTError && !ControlData.Conflicted;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProcUnit()
        {
            // Each new unit gets its own SharedPUData here; Clone replaces it with the source's
            // shared instance.
            Owner = null;
            CustomModelParameters = new Dictionary<string, Dictionary<Parameter, Parameter>>();
            InputData = new List<InputDataTable>();
            Identifier = -1;
            ShowName = true;
            Label = "";
            SpecAngles = 0;
            Code = new CodeCollection();
            AutoChosenPU = false;
            IsValidForModel = true;
            // Overrides the 100x50 value from the field initializer.
            Size = new SizeF(50, 50);
            Shared = new SharedPUData();
            Rule_SankeyRole = true;
            SMTError = false;
            // Attributes keep a reference to this unit as their owner, so Clone builds new ones
            // for the copy instead of sharing these.
            Attributes = new ProcUnitAttributes(this);
        }

        /// <summary>
        /// Find the image that is appropriate for the selected model.
        /// </summary>
        /// <returns>Image of the unit in this model, potentially null.</returns>
        public Image GetCurrentImage()
        {
            // The first entry whose condition holds for this unit wins, so the order of
            // Shared.Images sets the priority. When none match, PaintRec draws a plain rectangle
            // with the component name instead.
            foreach (PUImageEntry entry in Shared.Images)
                if (entry.Condition.GetValue(this))
                    return entry.Image;
            return null;
        }

        public string GetCurrentTooltip()
        {
            // Uses the same first-match rule as GetCurrentImage, so the tooltip names the image
            // being shown.
            foreach (PUImageEntry entry in Shared.Images)
                if (entry.Condition.GetValue(this))
                    return entry.Name;
            return null;
        }

        public Image GetStandardImage()
        {
            // The standard image is always the last entry, whatever the conditions; it is null
            // only when there are no entries.
            if (Shared.Images.Count > 0)
                return Shared.Images[Shared.Images.Count - 1].Image;
            return null;
        }

        /// <summary>
        /// Returns the full hierarchical path of this PU.
        /// </summary>
        /// <returns>The hierarchical path.</returns>
        public string GetFullName()
        {
            // The plantwide unit gets a fixed marker. A unit with an owner joins its owner's path
            // with "..", recursing up the chain, so owner "A" and unit "B" give "A..B".
            if (this == Parent.Plantwide)
                return "<<Plant";
            if (Owner != null)
                return Owner.GetFullName() + ".." + CalculatedSumoName;
            return CalculatedSumoName;
        }

        /// <summary>
        /// Paints the process unit and the connectors..
        /// </summary>
        /// <param name="gr">The graphics.</param>
        /// <param name="zoom">The zoom level.</param>
        /// <param name="showname">Should the name be painted?</param>
        public void Paint(Graphics gr, float zoom, bool showname)
        {
            //Calculate width for connectors
            foreach (Connector conn in _connectors)
            {
                // The width is reset first so repeated paints don't add up. Example: pipes of
                // width 2 and 3 at zoom 1.5 give 7.5.
                conn.Width = 0;
                foreach (Pipe p in conn.Pipes)
                    conn.Width += (p.PipeStyle.Width) * zoom;
            }

            // Places the connectors in unzoomed coordinates, using the stored (unswapped) size and
            // the current rotation, before anything is drawn.
            CalculateConnectionPorts(_pos.X, _pos.Y, _size.Width, _size.Height,_rotates);

            // Marks are always requested from here; the name and the error cross depend on the
            // argument and on IsWorking.
            PUPaintOptions options = PUPaintOptions.ShowMarks;
            if (showname)
                options |= PUPaintOptions.ShowName;
            if (!IsWorking())
                options |= PUPaintOptions.Errorous;

            // Passes the zoomed center and the stored unrotated size; PaintRec applies the
            // rotation through a transform.
            PaintRec(gr, _pos.X * zoom, _pos.Y * zoom, _size.Width * zoom, _size.Height * zoom, zoom, options);
        }
        
        /// <summary>
        /// Is the unit rotated to an angle where the width and the height seems to be swapped?
        /// </summary>
        public bool HorizontalVerticalSwapped(int rotates = -999)
        {
            // -999 means "use this unit's own rotation"; otherwise the given count is tested. Odd
            // counts (1 and 3) swap the axes.
            if (rotates == -999) return _rotates % 2 == 1;
            else return rotates % 2 == 1;
        }

        [Flags]
        public enum PUPaintOptions
        {
            /// <summary>
            /// Flags are combined with bitwise OR, so each value is a separate bit: Envless skips
            /// the rotation and mirroring transforms, and ShowMarks draws the status icons below
            /// the unit.
            /// </summary>
            Default = 0,
            ShowName = 1,
            Envless = 2,
            Errorous = 4,
            ShowMarks = 8,
        }

        /// <summary>
        /// Mirrors the PU.
        /// </summary>
        /// <param name="vertical">Should the mirroring be vertical?</param>
        public void Mirror(bool vertical)
        {
            // A flip asked for on screen is turned into the unit's own frame. Example: with
            // Rotates 1, asking for a vertical flip gives vertical = false, so HorizontalMirror is
            // toggled.
            vertical ^= HorizontalVerticalSwapped();
            if (vertical)
                VerticalMirror = !VerticalMirror;
            else
                HorizontalMirror = !HorizontalMirror;
        }

        /// <summary>
        /// Paints the process unit so that it is rotated properly.
        /// </summary>
        /// <param name="gr">Graphics.</param>
        /// <param name="cx">Center x-coordinate.</param>
        /// <param name="cy">Center y-coordinate.</param>
        /// <param name="width">Width of the PU.</param>
        /// <param name="height">Height of the PU.</param>
        /// <param name="zoom">The zoom level.</param>
        /// <param name="options">Painting options.</param>
        public void PaintRec(Graphics gr, float cx, float cy, float width, float height, float zoom, PUPaintOptions options)
        {
            // The whole transform is saved so that it can be undone before the marks and name are
            // drawn in plain screen space.
            System.Drawing.Drawing2D.GraphicsState gstate = gr.Save();

            // Moving the origin to the center makes rotation and mirroring pivot around the middle
            // of the unit.
            gr.TranslateTransform(cx, cy);
            int rotates = 0;
            // With Envless the rotation stays 0, so the name is placed as if the unit were
            // unrotated; the energy center icon is painted this way.
            if (!options.HasFlag(PUPaintOptions.Envless))
            {
                // Quarter turns in degrees plus the extra SpecAngles angle for this unit.
                gr.RotateTransform(90 * _rotates + SpecAngles);
                if (HorizontalMirror)
                    gr.ScaleTransform(-1, 1);
                if (VerticalMirror)
                    gr.ScaleTransform(1, -1);
                
                rotates = _rotates;
            }

            foreach (Connector conn in _connectors)
            {
                // A connector is drawn only if it has a positive image size and its image is in
                // the port image cache.
                if (conn.ImageSize > 0 && ImageCache.PortImages.ContainsKey(conn.ImageEntry))
                {
                    // Energy-mode connectors are hidden when there is no parent, or when the
                    // parent's "Energy" global attribute is false.
                    if (conn.Rule_EnergyMode && Parent == null) continue;
                    if (conn.Rule_EnergyMode && !Parent.GetGlobalAttributeValue("Energy")) continue; 

                    // GUIPos is a percentage of the unit's size, changed here into an offset from
                    // the center. Example: GUIPos (100,50) on a 100-wide unit gives (50,0), the
                    // middle of the right edge.
                    Vector2D ptr = new Vector2D((0.01f * conn.GUIPos.X - 0.5f) * width, (0.01f * conn.GUIPos.Y - 0.5f) * height);
                    System.Drawing.Drawing2D.GraphicsState connstate = gr.Save();
                    gr.TranslateTransform(ptr.X, ptr.Y);
                    // Turns the port image to point along the connector's direction: the angle
                    // from the X axis, changed from radians to degrees and negated.
                    gr.RotateTransform(-Vector2D.UnitX.Angle(conn.Direction) * 180 / (float)Math.PI);
                    // Rounds to the nearest whole pixel. Example: image size 16 at zoom 1.5 gives
                    // 24.5, which becomes 24.
                    int csize = (int)(conn.ImageSize * zoom + 0.5f);
                    // EMF images are scaled as vectors; otherwise a bitmap of the exact pixel size
                    // is taken from the cache under the given key.
                    if (SumoSettings.WorkingTableSettings.UseEMFImages)
                        gr.DrawImage(ImageCache.PortImages[conn.ImageEntry], -csize / 2, -csize / 2, csize, csize);
                    else
                        gr.DrawImage(ImageCache.GetBitmap("port-" + conn.ImageEntry, ImageCache.PortImages[conn.ImageEntry], csize, csize), -csize / 2, -csize / 2);
                    gr.Restore(connstate);
                }
            }

            Image theunit = GetCurrentImage();
            if (theunit == null)
            {
                // Fallback when no image condition matches: a black frame with the component name
                // near its top.
                gr.DrawRectangle(SumoSettings.CommonColors.Pen_Black, -width / 2, -height / 2, width, height);
                PointF txtpos = new PointF();
                txtpos = new PointF(-width / 2, 20 - height / 2);
                gr.DrawString(Shared.CompName, SystemFonts.DefaultFont, SumoSettings.DrawingBoardColors.Br_GUIName, txtpos);
            }
            else if (SumoSettings.WorkingTableSettings.UseEMFImages)
                gr.DrawImage(theunit, -width / 2, -height / 2, width, height);
            else
                gr.DrawImage(ImageCache.GetBitmap("PU: " + Name, theunit, (int)width, (int)height), -width / 2, -height / 2, width, height);

            if (options.HasFlag(PUPaintOptions.Errorous))
            {

                // The shared pen's width is set on each paint so the cross stays 3 units thick at
                // any zoom.
                SumoSettings.DrawingBoardColors.ResizablePen_NotWorking.Width = zoom * 3f;
                gr.DrawLine(SumoSettings.DrawingBoardColors.ResizablePen_NotWorking, -width / 2, -height / 2, width / 2, height / 2);
                gr.DrawLine(SumoSettings.DrawingBoardColors.ResizablePen_NotWorking, -width / 2, height / 2, width / 2, -height / 2);
                
            }

            // Mark size in pixels, for example 21 at zoom 1 or 41 at zoom 2.
            int markwidth = (int)(zoom * 20) + 1;

            // Undoing the rotation here keeps the marks and the name upright whatever the unit's
            // orientation.
            gr.Restore(gstate);
            if (options.HasFlag(PUPaintOptions.ShowMarks))
            {
                // markpos counts the marks drawn so far. Each new mark sits one markwidth further
                // right along the bottom edge of the on-screen footprint, starting at its left
                // edge.
                int markpos = 0;
                if (ShowManualMark)
                {
                    gr.DrawImage(ImageCache.GetBitmap("ManualMark", ImageCache.Mark_Manual, markwidth, markwidth), cx - Width / 2 * zoom + (markpos) * markwidth, cy + Height / 2 * zoom, markwidth, markwidth);
                    markpos++;
                }
                if (InputData.Count > 0)
                {
                    // The dynamic mark shows as enabled if at least one input table is enabled.
                    bool enabled = false;
                    foreach (InputDataTable idt in InputData)
                        if (idt.Enabled)
                        {
                            enabled = true;
                            break;
                        }
                

                    gr.DrawImage(ImageCache.GetBitmap("DynamicMark", enabled ? ImageCache.Mark_DynamicInput : ImageCache.Mark_DynamicInput_disabled, markwidth, markwidth), cx - Width / 2 * zoom + (markpos) * markwidth, cy + Height / 2 * zoom, markwidth, markwidth);
                    markpos++;
                }
                if (CustomParameters.Count > 0)
                {
                    gr.DrawImage(ImageCache.GetBitmap("LocalMark", ImageCache.Mark_LocalModel, markwidth, markwidth), cx - Width / 2 * zoom + (markpos) * markwidth, cy + Height / 2 * zoom, markwidth, markwidth);
                    markpos++;
                }
                var cctype = ControlData.IsControlled();
                if (cctype != ControlOwnership.None)
                {
                    // An Active control ownership gets the normal manipulated mark; any other
                    // ownership except None gets the disabled one.
                    gr.DrawImage(ImageCache.GetBitmap("ControlMark", cctype == ControlOwnership.Active ? ImageCache.Mark_Manipulated : ImageCache.Mark_Manipulated_disabled, markwidth, markwidth), cx - Width / 2 * zoom + (markpos) * markwidth, cy + Height / 2 * zoom, markwidth, markwidth);
                    markpos++;
                }
                // The energy center icon appears when the plantwide owner's chart needs energy but
                // the parent's global "Energy" attribute is off.
                if (PlantwideOwner != null && !_parent.GetGlobalAttributeValue("Energy") && PlantwideOwner.Chart.RootElement.RequiresEnergy())
                {
                    // The energy center is painted at zoom 1 with Envless, 1.2 marks wide, and
                    // centered half a mark into its slot.
                    _parent.EnergyCenter.PaintRec(gr, cx - Width / 2 * zoom + (markpos + 0.5f) * markwidth, cy + Height / 2 * zoom + markwidth*0.5f, markwidth * 1.2f, markwidth * 1.2f, 1, PUPaintOptions.Envless);
                    markpos++;
                }
            }



            // The name is drawn after the transform is undone, using the rotation chosen above,
            // which is 0 for Envless painting.
            if (options.HasFlag(PUPaintOptions.ShowName))
                PaintName(gr, cx, cy, width, height, rotates);
        }

        /// <summary>
        /// Calculates the positions for the connectors.
        /// </summary>
        /// <param name="cx">Center x-coordinate.</param>
        /// <param name="cy">Center y-coordinate.</param>
        /// <param name="width">Width of the PU.</param>
        /// <param name="height">Height of the PU.</param>
        /// <param name="rotates">Rotation amount.</param>
        private void CalculateConnectionPorts(float cx, float cy, float width, float height, int rotates)
        {
            // left and top start at the top-left corner of the on-screen footprint.
            PointF ptr = new PointF();
            float left = cx - width / 2, top = cy - height / 2;
            if (HorizontalVerticalSwapped(rotates))
            {
                left = cx - height / 2;
                top = cy - width / 2;
            }
            // Mirroring moves the start to the opposite edge and makes the extent negative, so
            // percentages count back from that edge. Example: left 0 and width 100 become left 100
            // and width -100, so GUIPos.X 20 lands at 80.
            if (HorizontalMirror)
            {
                if (!HorizontalVerticalSwapped())
                    left += width;
                else
                    top += width;
                width = -width;
            }
            if (VerticalMirror)
            {
                if (!HorizontalVerticalSwapped())
					top += height;
				else
					left += height;

                height = -height;
            }
            // Each case maps the unit's own percentages onto the screen for that many clockwise
            // quarter turns. Example, Rotates 1, size 100x50, center (0,0): left is -25 and top is
            // -50, and GUIPos (0,50) maps to (0,-50), so a left port ends up on the top.
            foreach (Connector conn in _connectors)
            {
                switch (rotates)
                {
                    case 3:
                        ptr.X = left + height * conn.GUIPos.Y / 100;
                        ptr.Y = top + width - width * conn.GUIPos.X / 100;
                        break;
                    // A half turn counts both percentages back from the far edges, so GUIPos (0,0)
                    // lands at the bottom-right corner.
                    case 2:
                        ptr.X = left + width - width * conn.GUIPos.X / 100;
                        ptr.Y = top + height - height * conn.GUIPos.Y / 100;
                        break;
                    case 1:
                        ptr.X = left + height - height * conn.GUIPos.Y / 100;
                        ptr.Y = top + width * conn.GUIPos.X / 100;
                        break;
                    case 0:
                        ptr.X = left + width * conn.GUIPos.X / 100;
                        ptr.Y = top + height * conn.GUIPos.Y / 100;
                        break;
                }
                conn.AbsPos = ptr;
            }
        }

        /// <summary>
        /// Paint the name of the unit.
        /// </summary>
        /// <param name="gr">Graphics.</param>
        /// <param name="cx">Center x-coordinate.</param>
        /// <param name="cy">Center y-coordinate.</param>
        /// <param name="width">Width of the PU.</param>
        /// <param name="height">Height of the PU.</param>
        /// <param name="rotates">Rotation amount.</param>
        public void PaintName(Graphics gr, float cx, float cy, float width, float height, int rotates)
        {
            // Like the connectors, the name is placed from the top-left of the on-screen
            // footprint.
            float left = cx - width / 2, top = cy - height / 2;
            if (HorizontalVerticalSwapped(rotates))
            {
                left = cx - height / 2;
                top = cy - width / 2;
            }

            // The text is drawn one default font line height above the top edge.
            float linedist = Sumo.Support.DataManipulation.Constants.DPI.DefaultFontHeight;
            // With labels switched on, the Label is drawn with the GUI name brush; otherwise the
            // internal name is drawn with the in-code name brush.
            if (SumoSettings.WorkingTableSettings.UnitLabelVisible)
                gr.DrawString(Label, SystemFonts.DefaultFont, SumoSettings.DrawingBoardColors.Br_GUIName, left, top - linedist);
            else
                gr.DrawString(_name, SystemFonts.DefaultFont, SumoSettings.DrawingBoardColors.Br_IncodeName, left, top - linedist);
        }

        /// <summary>
        /// Clones this ProcUnit.
        /// </summary>
        /// <returns>The clone.</returns>
        public ProcUnit Clone(WorkingTable newparent)
        {
            // The copy takes its identifier from the new parent's NextPID and keeps -1 when there
            // is no new parent.
            ProcUnit clone = new ProcUnit();
            clone.Parent = newparent;
            clone.AutoChosenPU = AutoChosenPU;
            clone.ModelBased = ModelBased.Clone();
            if (newparent != null)
                clone.Identifier = newparent.NextPID;
            foreach (Connector conn in _connectors)
            {
                // Connectors are built again for the copy from the source's names, types,
                // positions and images, so none are shared with the source.
                Connector newconn = new Connector(clone, conn.OriginalName, conn.AType, conn.CType, conn.GUIPos, conn.ImageEntry, conn.ImageSize);
                newconn.Rule_EnergyMode = conn.Rule_EnergyMode;
                clone.Connectors.Add(newconn);
            }
            // The sizes are set while the copy's rotation is still 0, so Width and Height write
            // straight to the stored dimensions. Setting Rotates first would swap them.
            clone.Width = _size.Width;
            clone.Height = _size.Height;
            clone.Name = _name;
            // The display and Sankey ports are looked up again by OriginalName, so they point at
            // the copy's own connectors.
            if (DisplayPort != null)
                clone.DisplayPort = clone.GetConnector(DisplayPort.OriginalName);
            if (SankeyPort != null)
                clone.SankeyPort = clone.GetConnector(SankeyPort.OriginalName);
            clone.Left = Left;
            clone.Top = Top;
            clone.Rule_SankeyRole = Rule_SankeyRole;
            
            // Goes through the Rotates setter, so the value is normalized to 0 to 3.
            clone.Rotates = _rotates;
            clone.HorizontalMirror = HorizontalMirror;
            clone.VerticalMirror = VerticalMirror;
            clone.ShowName = ShowName;
            // The state variable tables are cloned one by one, and only when the source has a
            // parameter collection.
            if (_parameters != null)
                foreach (IParameterTable pt in _stateVariables)
                    clone._stateVariables.Add(pt.Clone());
            // Attributes are cloned with the copy as their owner.
            clone.Attributes = Attributes.Clone(clone);
            // The copy's parameter collection is built new from the copy and the source
            // collection's name, not copied value by value.
            clone.Parameters = new ParameterCollection(clone, Parameters.Name);
            clone.IsValidForModel = IsValidForModel;
            clone.SMTError = SMTError;
            // Shared is assigned by reference, so the images, component name and MD5 check are the
            // same object for the source and the copy.
            clone.Shared = Shared;
            return clone;
        }
        /// <summary>
        /// A readable ToString overload for process units.
        /// </summary>
        public override string ToString()
        {
            // An empty or null name falls back to the shared component name.
            if (!string.IsNullOrEmpty(_name))
                return _name;
            else
                return Shared.CompName;
        }

        /// <summary>
        /// Retrieves the named connector.
        /// </summary>
        /// <param name="name">Name of the connector.</param>
        /// <returns>The connector, null if not found.</returns>
        public Connector GetConnector(string name)
        {
            foreach (Connector conn in _connectors)
                if (conn.OriginalName == name)
                    return conn;
            return null;
        }

        /// <summary>
        /// Saves the processunit node to XML.
        /// </summary>
        /// <param name="sbuilder">The string builder receiving the XML.</param>
        /// <param name="tab">Indentation.</param>
        /// <param name="datapath">Folder for the input data files.</param>
        public void ObjectXML(IStringBuilder sbuilder, string tab, string datapath)
        {
            // Writes the start tag and its attributes, closes it with ">", then writes the child
            // elements and the closing tag. The "class" attribute holds Shared.CompName, not the
            // Class property.
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "procunit");
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "md5check", Shared.MD5Check);
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", _name);
            ProjectXmlHelper.AddXmlParam(sbuilder, "label", Label);
            ProjectXmlHelper.AddXmlParam(sbuilder, "class", Shared.CompName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "centerx", SumoConverter.ToString(_pos.X));
            ProjectXmlHelper.AddXmlParam(sbuilder, "centery", SumoConverter.ToString(_pos.Y));
            ProjectXmlHelper.AddXmlParam(sbuilder, "rotates", _rotates.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "horizontalmirror", HorizontalMirror.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "verticalmirror", VerticalMirror.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "showname", ShowName.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "autochosen", AutoChosenPU.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "cvunit", CVUnit);
            ProjectXmlHelper.AddXmlParam(sbuilder, "mvunit", MVUnit);
            sbuilder.Append(">\n");

            // Only the custom parameters of the current global model are written, each keyed by
            // its symbol.
            foreach (KeyValuePair<Parameter, Parameter> kvp in CustomParameters)
            {
                ProjectXmlHelper.StartXmlTag(sbuilder, "custommodelparameter");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", kvp.Key.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", kvp.Value.Value);
                ProjectXmlHelper.AddXmlParam(sbuilder, "comment", kvp.Value.Comment);
                sbuilder.Append("/>\n");
            }

            foreach (KeyValuePair<string, Attribute<bool>> kvp in Attributes.PULevelAttributes)
            {
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "attribute");
                ProjectXmlHelper.AddXmlParam(sbuilder, "key", kvp.Key);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", kvp.Value.Value.ToString());
                sbuilder.Append("/>\n");
            }

            // GUI-only attribute groups are skipped; for the others the symbol of the selected
            // value is saved.
            foreach (KeyValuePair<string, AttributeGroup> kvp in Attributes.AttributeGroups)
                if (!kvp.Value.Rule_GUIGroup)
                {
                    sbuilder.Append(tab + "  ");
                    ProjectXmlHelper.StartXmlTag(sbuilder, "attributegroup");
                    ProjectXmlHelper.AddXmlParam(sbuilder, "key", kvp.Key);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "value", kvp.Value.Selected.Symbol);
                    sbuilder.Append("/>\n");
                }

            // Requires a parameter collection; it and the model-based options write their own
            // nested elements.
            _parameters.ObjectXml(sbuilder, tab + "  ");
            ModelBased.ObjectXML(sbuilder, tab + "  ");

            // Each input table writes its data file into datapath before the element that names
            // that file is written.
            foreach (InputDataTable idt in InputData)
            {
                idt.WriteSaveTSV(datapath);
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "inputdata");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", idt.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "data", idt.SaveFilename);
                ProjectXmlHelper.AddXmlParam(sbuilder, "filename", idt.Filename);
                ProjectXmlHelper.AddXmlParam(sbuilder, "interpolation", ((int)idt.Interpolation).ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cyclestartms", idt.CycleStartMs.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cycletimems", idt.CycleTimeMs.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "cycle", idt.Cycle.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", idt.Enabled.ToString());
                sbuilder.Append("/>\n");
            }

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "procunit");
        }

        /// <summary>
        /// Loads the ProcUnit from an XML node.
        /// </summary>
        /// <param name="node">The node.</param>
        public bool FromXML(XmlNode node)
        {
            // success turns false for unknown attribute keys and for attribute groups that cannot
            // be matched. Any exception is logged and makes the method return false.
            bool success = true;
            try
            {
                // The name attribute is required; if it is missing, the exception is caught below
                // and the load returns false.
                Name = node.Attributes["name"].Value;
                string md5check = ProjectXmlHelper.ReadParamString(node, "md5check", "");
                // An MD5 mismatch marks the parent as an incompatible load and adds an info issue,
                // but loading continues.
                if (Shared.MD5Check != md5check)
                {
                    _parent.IncompatibleLoad = true;
                    _parent.Project.ErrorManager.AddError(BasicErrorTypes.Info, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_CHANGED", new string[] { Shared.CompName + " - " + _name }), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_CHANGED_SUGGESTION"), Constants.IssuePriorities.ProcUnit);
                }
                // Reads the "left"/"top" position first; if center attributes are also present
                // they are read after it and win.
                if (node.Attributes["left"] != null)
                {
                    Left = (float)ProjectXmlHelper.ReadParamDouble(node, "left", 0);
                    Top = (float)ProjectXmlHelper.ReadParamDouble(node, "top", 0);
                }
                if (node.Attributes["centerx"] != null)
                {
                    _pos.X = (float)ProjectXmlHelper.ReadParamDouble(node, "centerx", 0);
                    _pos.Y = (float)ProjectXmlHelper.ReadParamDouble(node, "centery", 0);
                }
                _rotates = ProjectXmlHelper.ReadParamInt(node, "rotates", 0);
                HorizontalMirror = ProjectXmlHelper.ReadParamBool(node, "horizontalmirror", false);
                VerticalMirror = ProjectXmlHelper.ReadParamBool(node, "verticalmirror", false);
                CVUnit = ProjectXmlHelper.ReadParamString(node, "cvunit", "");
                MVUnit = ProjectXmlHelper.ReadParamString(node, "mvunit", "");

                ShowName = ProjectXmlHelper.ReadParamBool(node, "showname", true);

                string labelstr = ProjectXmlHelper.ReadParamString(node, "label", "");
                // Labels are only checked and made unique when the unit has an identifier; a
                // warning is added if the label had to change.
                if (Identifier >= 0)
                {
                    Label = Parent.FirstAllowedLabel(labelstr, Identifier);
                    if (Label != labelstr)
                        _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED", new string[] { labelstr, Label }), LanguageSupport.Instance().Translate("@PROJECTISSUE_NAMEUSEDRENAMED_SUGGESTION"), 5);
                }

                AutoChosenPU = ProjectXmlHelper.ReadParamBool(node, "autochosen", false);

                foreach (XmlNode subnode in node.ChildNodes)
                {
                    switch (subnode.Name)
                    {
                        case "attribute":
                            {
                                string key = ProjectXmlHelper.ReadParamString(subnode, "key", "");
                                // An unknown attribute key makes success false, but the rest of
                                // the node is still read.
                                if (Attributes.PULevelAttributes.ContainsKey(key))
                                    Attributes.PULevelAttributes[key].Value = ProjectXmlHelper.ReadParamBool(subnode, "value", false);
                                else
                                    success = false;
                                break;
                            }
                        case "attributegroup":
                            {
                                string key = ProjectXmlHelper.ReadParamString(subnode, "key", "");
                                string value = ProjectXmlHelper.ReadParamString(subnode, "value", "");
                                // First tries an exact key match; on failure it searches the group
                                // keys ignoring case, while the value must still match exactly.
                                if (Attributes.AttributeGroups.ContainsKey(key) && Attributes.AttributeGroups[key].Values.ContainsKey(value))
                                    Attributes.AttributeGroups[key].Selected = Attributes.AttributeGroups[key].Values[value];
                                else
                                {
                                    success = false;

                                    var lkey = key.ToLowerInvariant();
                                    foreach (string k in Attributes.AttributeGroups.Keys)
                                    {
                                        if (k.ToLowerInvariant()==lkey)
                                        {
                                            key = k;
                                            if (Attributes.AttributeGroups[key].Values.ContainsKey(value))
                                            {
                                                Attributes.AttributeGroups[key].Selected = Attributes.AttributeGroups[key].Values[value];
                                                success = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case "parametertable":
                        case "parameterset":
                            {
                                // The unit expander updates the parameters before their values are
                                // read from the node.
                                _parent.Project.Environment.UnitExpander.UpdateUnitParameters(Parent, this);
                                _parameters.UpdateParametersFromXMLNode(subnode, _parent.Project.ErrorManager, VisibleName);
                                break;
                            }
                        case "options":
                            {
                                if (!ModelBased.FromXML(subnode))
                                    _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS", new string[] { VisibleName }), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_SUGGESTION"), 5);
                                break;
                            }
                        case "custommodelparameter":
                            {
                                // Makes sure the global model is loaded before its parameter
                                // symbols are looked up.
                                ModelPalette.Instance().EnsureLoad(Parent.GlobalModel);
                                string key = ProjectXmlHelper.ReadParamString(subnode, "key", "");
                                string value = ProjectXmlHelper.ReadParamString(subnode, "value", "");
                                string comment = ProjectXmlHelper.ReadParamString(subnode, "comment", "");
                                if (Parent.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(key))
                                {
                                    Parameter p = Parent.GlobalModel.Parameters.ParameterBySymbol[key];
                                    // Stores a clone of the global parameter under the global
                                    // parameter as key. The comment is read again so that a
                                    // missing comment falls back to the global parameter's
                                    // comment.
                                    CustomParameters[p] = p.Clone();
                                    CustomParameters[p].Value = value;
                                    comment = ProjectXmlHelper.ReadParamString(subnode, "comment", p.Comment);
                                    CustomParameters[p].Comment = comment;
                                }
                                else if (!PluginList.PUConverter.SetCustomParameter(CustomParameters, Parent.GlobalModel, key, value, _parent.Project.ErrorManager, VisibleName, comment))
                                    _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING", new string[] { key, VisibleName, value }), LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
                                break;
                            }
                        case "modelparameter":
                            {
                                ModelPalette.Instance().EnsureLoad(Parent.GlobalModel);
                                // In this layout the parameter entries are grandchildren of the
                                // modelparameter node.
                                foreach (XmlNode node2 in subnode.ChildNodes)
                                    foreach (XmlNode node3 in node2.ChildNodes)
                                    {
                                        string key = ProjectXmlHelper.ReadParamString(node3, "key", "");
                                        string value = ProjectXmlHelper.ReadParamString(node3, "value", "");
                                        if (Parent.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(key))
                                        {
                                            Parameter p = Parent.GlobalModel.Parameters.ParameterBySymbol[key];
                                            CustomParameters[p] = p.Clone();
                                            CustomParameters[p].Value = value;
                                            CustomParameters[p].Comment = ProjectXmlHelper.ReadParamString(node3, "comment", p.Comment);
                                        }
                                        else
                                            _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING", new string[] { key, VisibleName }), LanguageSupport.Instance().Translate("@PROJECTISSUE_CUSTOMPARAMETER_SUMOSYMBOLMISSING_SUGGESTION"), 5);
                                    }
                                // Runs after these parameters are loaded so that inherited
                                // attributes match whether any custom parameters exist.
                                RefreshModelAttributes();
                                break;
                            }
                            
                        case "inputdata":
                            {
                                // If any step of this table's load fails, an error issue is added
                                // and the table is left out of InputData.
                                InputDataTable newtable = new InputDataTable(Parent.Project);
                                try
                                {
                                    newtable.Name = subnode.Attributes["name"].Value;
                                    newtable.Owner = this;
                                    newtable.Interpolation = (InterpolationType)ProjectXmlHelper.ReadParamInt(subnode, "interpolation", 0);
                                    newtable.Cycle = ProjectXmlHelper.ReadParamBool(subnode, "cycle", false);
                                    newtable.CycleStartMs = ProjectXmlHelper.ReadParamLong(subnode, "cyclestartms", 0);
                                    newtable.CycleTimeMs = ProjectXmlHelper.ReadParamLong(subnode, "cycletimems", 0);
                                    newtable.Enabled = ProjectXmlHelper.ReadParamBool(subnode, "enabled", true);
                                    try
                                    {
                                        // Only the file name part of each stored path is kept,
                                        // joined to the project data path, so folders recorded in
                                        // the file are not used.
                                        newtable.SaveFilename = System.IO.Path.Combine(_parent.Project.ProjectDataPath, System.IO.Path.GetFileName(ProjectXmlHelper.ReadParamString(subnode, "data", "")));
                                        newtable.Filename = System.IO.Path.Combine(_parent.Project.ProjectDataPath, System.IO.Path.GetFileName(ProjectXmlHelper.ReadParamString(subnode, "filename", "")));
                                    }
                                    catch (ArgumentException ex)
                                    {
                                        SumoLogger.LogException(ex);
                                    }

                                    string data;
                                    // Reads the whole data file; if PastedData rejects it, its
                                    // LastError becomes the message of the error issue below.
                                    using (System.IO.StreamReader reader = new System.IO.StreamReader(newtable.SaveFilename))
                                        data = reader.ReadToEnd();
                                    if (!newtable.PastedData(data, true, this))
                                        throw new Exception(newtable.LastError);

                                    InputData.Add(newtable);
                                }
                                catch (Exception ex)
                                {
                                    _parent.Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE", new string[] { _name, LanguageSupport.Instance().Translate(ex.Message) }), LanguageSupport.Instance().Translate("@PROJECTISSUE_DYNAMICDATALOADFAILURE_SUGGESTION"), Constants.IssuePriorities.InputData);
                                }
                                break;
                            }

                    }
                }

                // Array parameters are expanded only after all values from the node are loaded.
                foreach (Parameter p in Parameters.ParameterBySymbol.Values)
                    if (p.Rule_Array.Count > 0)
                        p.CreateArrayValues(true);
                foreach (KeyValuePair<Parameter, Parameter> kvp in CustomParameters)
                    if (kvp.Value.Rule_Array.Count > 0)
                        kvp.Value.CreateArrayValues(true);
                
                // A unit that is valid for the model is treated as auto-chosen when the XML does
                // not record the choice.
                if (IsValidForModel && node.Attributes["autochosen"] == null)
                    AutoChosenPU = true;
                if (AutoChosenPU)
                {
                    // Only filled by ChoosePrototype as an out value; the choice is judged by the
                    // returned prototype's component name.
                    Dictionary<string, Attribute<string>> attrs = new Dictionary<string, Attribute<string>>();
                    // If the model would now choose a different prototype and the unit is not
                    // valid, the automatic choice is dropped and a warning is issued.
                    string orig = ModelBased.ChoosePrototype(_parent, out attrs).Shared.CompName;
                    
                    if (Shared.CompName != orig && !IsValidForModel)
                    {
                        AutoChosenPU = false;
                        _parent.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_OTHERCHOICE", new string[] { VisibleName }), LanguageSupport.Instance().Translate("@PROJECTISSUES_PROCESSUNIT_OPTIONS_OTHERCHOICE_SUGGESTION"), 5);
                    }
                }
                else
                    AutoChosenPU = false;
                return success;
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                return false;
            }
        }

        public void RefreshModelAttributes()
        {
            // Inherited attributes become true when the unit has no custom parameters for the
            // current model, and false when it has any.
            bool defaults = (CustomParameters.Count == 0);
            foreach (Attribute<bool> attr in Attributes.PULevelAttributes.Values)
            {
                if (attr.Rule_Inherit)
                    attr.Value = defaults;
            }
        }

        /// <summary>
        /// For comparable usage in lists etc.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Negated so that higher priority sorts first, for example 5 before 2. An argument
            // that is not a ProcUnit gives null from "as" and then a NullReferenceException.
            return -Priority.CompareTo((obj as ProcUnit).Priority);
        }
    }
}
