/*
 * A WinForms control that plots simulated and measured time series on a CustomCharts.TimeChart
 * model, and handles drag zooming, hover tooltips, legend clicks and a right-click menu. Simulated
 * lines are built from VariableItem references, and each gets a listener stored in _simul; those
 * listeners reach the engine only when RegisterListeners copies them into the listener pool.
 * Measured lines come from imported tables or from saved project data. Additions to the line list
 * run under _modifyLock, and nearly every edit clears the model's Fast flag before a Refresh.
 * ObjectXML writes settings as XML plus a binary data file, and FromXML rebuilds the lines in
 * saved order before loading that file back into them.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;
using System.Xml;

using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;

using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Plants;

using Sumo.Engine;
using Sumo.Engine.Interfaces;

using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.GUI.Charts.Styles;
using Sumo.GUI.Charts.Timecharts.CustomCharts;


namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// Implements IVariablesListenersContainer through AddSeries and AddSerie, which put a listener
    /// keyed by the series name into the pool and add the series to the chart.
    /// </summary>
    internal class TimeChart : UserControl, IVariablesListenersContainer
    {
        #region Variables and delegates

        /// <summary>
        /// Supplies the engine, plant, error manager, data path and drawing board used throughout
        /// the control.
        /// </summary>
        protected BasicProject _project;
        /// <summary>
        /// Becomes Zooming on a left mouse press and returns to None on mouse up; Paint and
        /// MouseMoveHandler both branch on it.
        /// </summary>
        protected TimeChartState _state;

        /// <summary>
        /// Corners of the zoom drag in control pixels; MouseUpHandler converts them to chart
        /// coordinates only when the drag is released.
        /// </summary>
        protected Point _zoomstart;
        protected Point _zoomcurr;

        /// <summary>
        /// True while this control's tooltip is shown, so MouseMoveHandler can choose between
        /// updating, showing or hiding it.
        /// </summary>
        private bool _showing;

        /// <summary>
        /// Each new line, simulated or measured, takes its color from GetNextStyle here.
        /// </summary>
        protected SimpleDataStyleMgr _styler = new SimpleDataStyleMgr();

        /// <summary>
        /// Holds the lines, axes, legend and auto-scaling flags and does all the drawing; this
        /// control forwards mouse input and settings to it.
        /// </summary>
        protected CustomCharts.TimeChart _chart = new CustomCharts.TimeChart();

        /// <summary>
        /// Owner units of simulated references, gathered in AddSimulatedParameter; a unit shared by
        /// several lines is stored once.
        /// </summary>
        protected HashSet<ProcUnit> _referencedUnits = new HashSet<ProcUnit>();

        /// <summary>
        /// Owner connectors of simulated references, gathered the same way as _referencedUnits.
        /// </summary>
        protected HashSet<Connector> _referencedConnectors = new HashSet<Connector>();

        /// <summary>
        /// One axes dialog reused by double-click and the settings menu: ApplyChart loads it, and
        /// on OK its ModifiedChart is copied into _chart through an undoable command.
        /// </summary>
        protected AxesConfiguration _acw = new AxesConfiguration();
        /// <summary>
        /// Protect runs the given delegate under this lock; line additions, measured imports and
        /// engine updates go through it.
        /// </summary>
        public Lock _modifyLock = new Lock();

        /// <summary>
        /// Rebuilt from scratch by RegisterListeners; AddSerie adds to it directly.
        /// </summary>
        private IVariablesListenersCollection _simulatedListeners = new ListenersPool();

        /// <summary>
        /// Listener made for each simulated line when it is added; it waits here until
        /// RegisterListeners binds it to the matching engine variable name.
        /// </summary>
        private Dictionary<TimeLine, IVariablesListener> _simul = new Dictionary<TimeLine, IVariablesListener>();
        #endregion

        #region Public methods

        public TimeChart(BasicProject project, double stoptime)
        {
            // Designer setup must come first because later steps use mi_settings, mi_delete and
            // mi_jumptounit.
            InitializeComponent();

            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            _project = project;
            // Starts true so that the first StopUpdate repaints once.
            Redraw = true;
            // With stoptime <= 0 the "dynamic" mode leaves the chart Locked; with a positive stop
            // time the X range is set up for auto-scaling (see Scale).
            InitCharts(stoptime, "dynamic");

            // Dispose unregisters this handler, so the converter stops calling a disposed control.
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(MasterInstance_CurrentUnitSystemChanged);


            // Binds the menu items to translation keys so their text follows the current language
            // instead of the designer's defaults.
            LanguageSupport.Instance().AddControl(mi_settings, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_SETTINGS");
            LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_DELETE");
            LanguageSupport.Instance().AddControl(mi_jumptounit, LanguageSupport.MenuItemText, "@TR_TIMECHART_CONTEXT_TIMELINE_JUMPTOUNIT");
        }

        /// <summary>
        /// Reacts to a change of unit system, which changes the displayed Y values and so the Y
        /// range.
        /// </summary>
        protected virtual void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            // The event may come from a non-UI thread; the handler then re-enters itself on the UI
            // thread through Invoke.
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(() => MasterInstance_CurrentUnitSystemChanged(sender, e)));
            else
            {
                _chart.Fast = false;
                // Setting MinY to +infinity and MaxY to -infinity leaves an empty range, so any Y
                // value is below the min and above the max and both bounds are taken again from
                // the data.
                if (_chart.AutoScale)
                {
                    _chart.MinY = double.PositiveInfinity;
                    _chart.MaxY = double.NegativeInfinity;
                }
                Refresh();
            }
        }


        /// <summary>
        /// Builds a new control over the same project, with the current MaxX as its stop time, and
        /// copies the settings with CloneTo. It then empties the copied line list and adds the
        /// lines again: simulated lines get new listeners and a color from the clone's own styler,
        /// and measured lines are cloned onto the new chart. The clone's listeners are not
        /// registered until RegisterListeners is called on it.
        /// </summary>
        public virtual object Clone()
        {
            TimeChart res = new TimeChart(_project, _chart.MaxX);
            _chart.CloneTo(res.Chart);
            res._chart.TimeLines.Clear();

            foreach (TimeLine tl in _chart.TimeLines)
            {
                // A non-null Reference is what marks a line as simulated, here and in ObjectXML.
                if (tl.Reference != null)
                    res.AddSimulatedParameter(tl.Reference, tl.ArrayIndex);
                else
                    res.AddMeasuredLine(tl.Clone(res._chart));
            }
            return res;
        }

        /// <summary>
        /// Written as the "title" attribute by ObjectXML and read back by FromXML.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Consumed by StopUpdate, which refreshes once and clears it.
        /// </summary>
        public bool Redraw { get; set; }

        /// <summary>
        /// Timechart model, can be used for timechart settings and modification.
        /// </summary>
        public CustomCharts.TimeChart Chart
        {
            get { return _chart; }
        }

        /// <summary>
        /// Identifier of the timechart inside the plant.
        /// </summary>
        public int Identifier { get; set; }

        /// <summary>
        /// Reports the state of the listener pool, which RegisterListeners and UnregisterListeners
        /// change.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return _simulatedListeners.IsRegistered;
            }
        }

        /// <summary>
        /// Labels both axes, sets the X conversion from days to days, then applies the stop time
        /// through Scale.
        /// </summary>
        protected virtual void InitCharts(double stoptime, string mode)
        {
            _chart.XAxle = "Time";
            _chart.YAxle = "Value";
            _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("d", "d");

            Scale(stoptime, mode);
        }

        /// <summary>
        /// Under the lock, rebinds every simulated line's reference to the given engine and
        /// recomputes its names, unit and unit conversion. Measured lines are skipped.
        /// </summary>
        public virtual void UpdateFromEngine(ProtoEngine engine)
        {
            _modifyLock.Protect(() => //blocking
            {
                foreach (TimeLine s in _chart.TimeLines)
                {
                    if (s.Reference != null)
                    {
                        s.Reference.UpdateFromEngine(engine);
                        s.Name = s.Reference.FullName;
                        if (s.Reference.ReferredVariable != null)
                        {
                            // A line takes its native unit from the engine variable, and
                            // CheckUnitConv(true) then updates the line's conversion to match.
                            s.MeasuredNativeUnit = s.Reference.ReferredVariable.Unit;
                            s.CheckUnitConv(true);
                            _chart.Fast = false;
                        }
                        // The array index becomes a suffix; for example FullName "X" with index 2
                        // gives the name "X(2)". RegisterListeners keys the variable with the same
                        // "X(2)" form.
                        if (s.ArrayIndex >= 0)
                            s.Name += "(" + s.ArrayIndex + ")";
                        s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);
                    }
                }
            });
        }

        /// <summary>
        /// Virtual so that derived charts can supply their own listener type; AddSimulatedParameter
        /// calls it once for each new line.
        /// </summary>
        protected virtual IVariablesListener GetNewVariableListener(TimeLine tl)
        {
            return new SerieListener(this, tl, _project.Engine);
        }

        /// <summary>
        /// Creates a simulated line with no markers and width 2, stores its listener in _simul,
        /// adds it to the chart and records the reference's owner unit or connector. The line
        /// receives engine values only after RegisterListeners runs.
        /// </summary>
        public TimeLine AddSimulatedParameter(VariableItem reference, int arrayIndex)
        {
            return _modifyLock.Protect<TimeLine>(() => //blocking
             {
                 TimeLine tl = new TimeLine();
                 tl.Parent = _chart;
                 tl.Name = reference.FullName;
                 if (arrayIndex >= 0)
                     tl.Name += "(" + arrayIndex + ")";
                 tl.FormattedName = reference.ComputeFormattedName(arrayIndex);
                 tl.PointStyle = PointStyle.None;
                 tl.PRadius = 0;
                 tl.Line = 2;
                 tl.Reference = reference;
                 tl.ArrayIndex = arrayIndex;

                 tl.Color = _styler.GetNextStyle();

                 // Keyed by the line object itself, so two lines for the same variable each keep
                 // their own listener.
                 _simul[tl] = GetNewVariableListener(tl);
                 addSerieToChart(tl);

                 if (reference.OwnerUnit != null && !_referencedUnits.Contains(reference.OwnerUnit))
                     _referencedUnits.Add(reference.OwnerUnit);
                 if ((reference.OwnerConnector != null) && !_referencedConnectors.Contains(reference.OwnerConnector))
                     _referencedConnectors.Add(reference.OwnerConnector);

                 return tl;
             });
        }

        /// <summary>
        /// Refreshes Name and FormattedName of every simulated line whose reference is owned by the
        /// sender connector, using the same "(index)" suffix rule as UpdateFromEngine.
        /// </summary>
        private void OwnerConnector_NameChanged(object sender, EventArgs e)
        {
            foreach (TimeLine s in _chart.TimeLines)
            {
                if ((s.Reference != null) && (s.Reference.OwnerConnector == sender))
                {
                    s.Name = s.Reference.FullName;
                    if (s.ArrayIndex >= 0)
                        s.Name += "(" + s.ArrayIndex + ")";
                    s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);
                }
            }
            _chart.Fast = false;
        }

        /// <summary>
        /// Same as OwnerConnector_NameChanged, but it matches lines by their owner unit.
        /// </summary>
        private void OwnerUnit_NameChanged(object sender, EventArgs e)
        {
            foreach (TimeLine s in _chart.TimeLines)
            {
                if ((s.Reference != null) && (s.Reference.OwnerUnit == sender))
                {
                    s.Name = s.Reference.FullName;
                    if (s.ArrayIndex >= 0)
                        s.Name += "(" + s.ArrayIndex + ")";
                    s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);
                }
            }
            _chart.Fast = false;
        }

        /// <summary>
        /// Appends the line under the lock and sets its Parent to this chart, so lines cloned or
        /// built elsewhere draw in this model. It repaints straight away.
        /// </summary>
        private void addSerieToChart(TimeLine s)
        {
            _modifyLock.Protect(() => //blocking
             {
                 _chart.TimeLines.Add(s);
                 _chart.Fast = false;
                 s.Parent = _chart;
                 Refresh();
             });
        }

        #region Measured operations

        /// <summary>
        /// Runs after a line's Visible flag is toggled: under AutoScale only the Y bounds that are
        /// in auto mode are reset, so they are taken again from the lines still shown.
        /// </summary>
        private void cb_CheckedChanged(TimeLine tl)
        {
            _chart.Fast = false;

            if (_chart.AutoScale)
            {
                if (_chart.AutoYMin)
                    _chart.MinY = double.PositiveInfinity;

                if (_chart.AutoYMax)
                    _chart.MaxY = double.NegativeInfinity;

            }

            Refresh();
        }

        /// <summary>
        /// Imports a table whose column 0 holds times and whose other columns each become a
        /// measured line named by the column's ParameterSymbol.
        /// </summary>
        public void AddMeasuredData(InputDataTable table)
        {
            _modifyLock.Protect(() => //blocking
             {
                 // Needs a conversion from the table's time unit into the chart's native X unit;
                 // if none exists, the import stops before any line is added and the message lists
                 // the units that are available.
                 var x_conv = UnitConverter.MasterInstance.GetConversion(_chart.XAxleConversion.NativeUnit, table.Columns[0].UnitConversion.UnitName);
                 if (x_conv == null)
                 {
                     SumoMessageBox.Show(string.Format("X Axle is not measured in '{0}', try {1}", table.Columns[0].UnitConversion.UnitName, string.Join(", ", UnitConverter.MasterInstance.GetAvailableConversions(_chart.XAxleConversion.NativeUnit))));
                     return;
                 }

                 TimeLine tl = null;
                 for (int i = 1; i < table.Columns.Count; i++)
                 {
                     // A null line means the name duplicates an existing line, and that column's
                     // values are skipped.
                     tl = AddMeasuredParameter(table.Columns[i].ParameterSymbol);

                     if (tl != null)
                     {
                         for (int j = 0; j < table.Columns[i].Data.Count; j++)
                         {
                             // NaN cells are dropped. X is converted to the chart's native unit,
                             // while Y is kept as given.
                             if (!double.IsNaN(table.Columns[i].Data[j]))
                                 _chart.AddDataPoint(tl, new PointD(x_conv.ConvertToNative(table.Columns[0].Data[j]), table.Columns[i].Data[j]), true);
                         }
                     }
                 }

             });
        }


        /// <summary>
        /// Creates a measured line drawn as diamonds of radius 4 with no connecting line. It
        /// returns null and broadcasts an error if any existing line, simulated or measured,
        /// already has the name.
        /// </summary>
        public TimeLine AddMeasuredParameter(string name)
        {
            TimeLine tl = new TimeLine();
            tl.Parent = _chart;
            // A name that still has the prefix is accepted with a warning, and the prefix is
            // removed; for example "Sumo__Plant__Q" becomes "Q".
            if (name.StartsWith("Sumo__Plant__"))
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@WARNING_DATAIMPORT_SUMONAME", name), LanguageSupport.Instance().Translate("@WARNING_DATAIMPORT_SUMONAME_SUGGESTION"), BasicErrorTypes.Warning));
                name = name.Substring("Sumo__Plant__".Length);
            }

            foreach (TimeLine s in _chart.TimeLines)
            {
                if (s.Name == name)
                {
                    TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Other, LanguageSupport.Instance().Translate("@ERROR_DATAIMPORT_NAMEDUPLICATE", name), LanguageSupport.Instance().Translate("@ERROR_DATAIMPORT_NAMEDUPLICATE_SUGGESTION"), BasicErrorTypes.Error));
                    return null;
                }
            }

            tl.Name = name;
            tl.FormattedName = name;
            tl.PointStyle = PointStyle.Diamond;
            tl.Color = _styler.GetNextStyle();
            tl.PRadius = 4;
            tl.Line = 0;
            addSerieToChart(tl);
            return tl;
        }

        /// <summary>
        /// Adds a line that is already built and keeps its own style; Clone uses it for measured
        /// lines.
        /// </summary>
        public void AddMeasuredLine(TimeLine tl)
        {
            addSerieToChart(tl);
        }

        #endregion
        /// <summary>
        /// Removes all time lines from time chart
        /// </summary>
        public void Clear()
        {
            // Only the chart's list is emptied; _simul and the listener pool keep their entries.
            _chart.TimeLines.Clear();
        }

        /// <summary>
        /// Changes the color of a curve representing the selected measured parameter, if there is any.
        /// Only the first curve representing the parameter is modified.
        /// If there is no curve representing the selected parameter, nothing happen.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="color">New color</param>
        public void SetParameterColor(string name, Color color)
        {
            // The model's name lookup, so with duplicate names only the first line is recolored.
            TimeLine tl = _chart.FindTimelineByName(name);
            if (tl != null)
            {
                tl.Color = color;
                _chart.Fast = false;
            }
        }

        /// <summary>
        /// Sets the measured data of a measured parameter. If the parameter is not contained in the chart, nothing happen.
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="data">Data with timestamp</param>
        public void SetParameterData(string name, Dictionary<double, double> data)
        {
                // Writes the data as given, with timestamps not converted.
                doSetParameterData(name, data);
        }

        private void doSetParameterData(string name, Dictionary<double, double> data)
        {
            // Each dictionary key is unique, so the line receives at most one point per timestamp,
            // added in the dictionary's enumeration order.
            TimeLine tl = _chart.FindTimelineByName(name);
            if (tl != null)
            {
                foreach (double timestamp in data.Keys)
                    _chart.AddDataPoint(tl, new PointD(timestamp, data[timestamp]), false);
            }

        }

        /// <summary>
        /// Adds new data for the inserted simulated parameter name.
        /// </summary>
        /// <param name="name">Simulated parameter name</param>
        /// <param name="time">Simulation time</param>
        /// <param name="value">Measured value</param>
        public void SetParameterSimulatedData(string name, double time, double value)
        {
            doSetParameterData(name, time, value);
        }

        private void doSetParameterData(string name, double time, double value)
        {
            // Unknown names are ignored, so values for a variable not on this chart are simply
            // dropped.
            TimeLine tl = _chart.FindTimelineByName(name);
            if (tl != null)
                _chart.AddDataPoint(tl, new PointD(time, value), false);
        }

        /// <summary>
        /// Checks if timeline contains the parameter with a given name.
        /// </summary>
        /// <param name="name">Name of the timeline to search</param>
        /// <returns>Returns the timeline, if the name does not exist, returns null.</returns>
        public TimeLine ContainsParameter(string name)
        {
            // Linear search that returns the first line with exactly this name.
            foreach (TimeLine line in _chart.TimeLines)
                if (line.Name == name)
                    return line;
            return null;
        }

        public void BindData(OleDbDataReader reader, string column)
        {
            throw new NotImplementedException("No binddata in the new timechart");
        }

        public void AlignSimulatedParameter(int id, double simulatedTime, double simulationStep, double realWorldTime)
        {
            doAlignSimulatedParameter(id, simulatedTime, simulationStep, realWorldTime);
        }

        private void doAlignSimulatedParameter(int id, double simulatedTime, double simulationStep, double realWorldTime)
        {
            throw new NotImplementedException("doAlignSimulatedParameter was never implemented");
        }

        /// <summary>
        /// Locks the chart only when there is no positive stop time in "dynamic" mode. For example,
        /// Scale(0, "dynamic") sets Locked and changes nothing else, while Scale(10, "dynamic")
        /// unlocks, turns on AutoScale, and sets MinX to 0 and MaxX to 10 for each X end that is in
        /// Growing mode.
        /// </summary>
        public virtual void Scale(double stopTime, string mode)
        {
            _chart.Locked = (stopTime <= 0 && mode == "dynamic");

            if (stopTime > 0)
            {
                _chart.AutoScale = true;
                if (_chart.AutoXMin == AutoMode.Growing)
                    _chart.MinX = 0;
                if (_chart.AutoXMax == AutoMode.Growing)
                    _chart.MaxX = stopTime;

                // The stop time is also handed to the model through HackFixXMaxAuto, whatever the
                // X auto modes are.
                _chart.HackFixXMaxAuto = stopTime;
            }
        }
        #endregion

        #region Zoom

        /// <summary>
        /// A left press starts a zoom drag whose anchor is the press position.
        /// </summary>
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _state = TimeChartState.Zooming;
                _zoomstart = e.Location;
            }
        }

        /// <summary>
        /// While zooming, the tooltip is hidden and the current corner is tracked with a repaint on
        /// every move. Otherwise the model reports what lies under the cursor, and a tooltip with a
        /// 10-pixel hot box around the pointer is shown, moved or hidden.
        /// </summary>
        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (_state == TimeChartState.Zooming)
            {
                if (_showing)
                {
                    ToolTipWindow.HideToolTip();
                    _showing = false;
                }
                _zoomcurr = e.Location;
                Refresh();
            }
            else
            {

                String mess = _chart.Pointing(e.X, e.Y);
                // Pointing can change the model's hover state, for example highlighting; Changed
                // tells whether that needs a repaint.
                if (_chart.Changed)
                    Refresh();
                if (!String.IsNullOrEmpty(mess))
                {
                    if (_showing)
                    {
                        ToolTipWindow.UpdateToolTip("", mess);
                        ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                    }
                    else
                    {
                        ToolTipWindow.ShowToolTip("", mess, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                        _showing = true;
                    }
                }
                else if (_showing)
                {
                    ToolTipWindow.HideToolTip();
                    _showing = false;
                }
            }
        }

        /// <summary>
        /// A double-click within 10 pixels of either axis opens the axes page. On a legend entry it
        /// either toggles the line (checkbox) or opens that line's settings page. Accepted dialog
        /// changes go through the undo manager.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            if ((Math.Abs(e.Y - _chart.XAxleY) < 10) || (Math.Abs(e.X - _chart.YAxleX) < 10))
            {
                _acw.ApplyChart(_chart, InitialPage.Axes);
                if (_acw.ShowDialog() == DialogResult.OK)
                {
                    UndoManager.Instance.Execute(new CommandCopyTimechartSettings(_project, _acw.ModifiedChart, _chart));
                    Refresh();
                }
            }
            else
            {
                foreach (TimeLine s in _chart.TimeLines)
                {
                    RectangleF rf = s.LegendPosition;
                    if (s.LegendPosition.Contains(e.X, e.Y))
                    {
                        if (s.LegendCheckbox.Contains(e.X, e.Y))
                        {
                            s.Visible = !s.Visible;
                            cb_CheckedChanged(s);
                        }
                        else
                        {
                            _acw.ApplyChart(_chart, InitialPage.Lines, s);
                            if (_acw.ShowDialog() == DialogResult.OK)
                            {
                                UndoManager.Instance.Execute(new CommandCopyTimechartSettings(_project, _acw.ModifiedChart, _chart));
                                Refresh();
                            }
                        }
                        // Only the first legend entry under the cursor is handled.
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Register all variables referenced by this timeline.
        /// This timeline will be updated at the same time as other families of variables.
        /// </summary>		
        public void RegisterListeners()
        {
            // Clearing drops every earlier entry, including any added by AddSerie, and only lines
            // with a listener in _simul are added back.
            _simulatedListeners.Clear();
            foreach (TimeLine tl in _chart.TimeLines)
            {
                // A line is bound only if it has a stored listener, a reference, and a variable of
                // that full name in the current engine; other lines stay on the chart without live
                // updates.
                if (_simul.ContainsKey(tl) && (tl.Reference != null) && _project.Engine.Core.Variables.ContainsKey(tl.Reference.FullName))
                {
                    Variable v = _project.Engine.Core.Variables[tl.Reference.FullName];
                    // Array elements are keyed as "Name(index)", for example "X(2)"; scalar
                    // variables use the bare full name.
                    if (tl.ArrayIndex >= 0)
                        _simulatedListeners.AddListener(string.Format("{0}({1})", v.FullName, tl.ArrayIndex), _simul[tl]);
                    else
                        _simulatedListeners.AddListener(v.FullName, _simul[tl]);

                }
            }
            _simulatedListeners.RegisterListeners();
        }

        public void UnregisterListeners()
        {
            // Leaves the pool's entries in place; RegisterListeners clears and rebuilds them
            // anyway.
            _simulatedListeners.UnregisterListeners();
        }
        #region IVariablesListenersContainer Members

        /// <summary>
        /// Adds each series in list order through AddSerie.
        /// </summary>
        public void AddSeries(List<TimeLine> series)
        {
            foreach (TimeLine s in series)
            {
                AddSerie(s);
            }
        }

        /// <summary>
        /// Unlike AddSimulatedParameter, this creates a SerieListener directly, keys it by the
        /// series name and adds it to the pool rather than to _simul.
        /// </summary>
        public void AddSerie(TimeLine serie)
        {
            _simulatedListeners.AddListener(serie.Name, new SerieListener(this, serie, _project.Engine));
            addSerieToChart(serie);
        }

        #endregion


        public void StartUpdate()
        {

        }

        /// <summary>
        /// Repaints only the first time after Redraw was set. If the control is hidden, the flag is
        /// still cleared and no repaint happens.
        /// </summary>
        public void StopUpdate()
        {
            if (Redraw)
            {
                Redraw = false;
                if (Visible)
                    Refresh();
            }
        }

        #region Serialization

        /// <summary>
        /// The point data goes to a binary file named from Identifier (Identifier 3 gives
        /// "tc3.dat") in datPath, which is written before the XML. The XML then records the axis
        /// settings, the file name, and one element per line in list order. FromXML depends on that
        /// order to match the file's data to its lines.
        /// </summary>
        public virtual void ObjectXML(IStringBuilder sbuilder, string tab, string datPath)
        {
            string datasrc = String.Format("tc{0}.dat", Identifier);

            ITimeChartSerializer serializer = new SimpleBinaryTimeChartSerializer();
            serializer.Save(_chart, _project, System.IO.Path.Combine(datPath, datasrc), false);

            sbuilder.Append(tab + "<timechart");
            ProjectXmlHelper.AddXmlParam(sbuilder, "title", Title);
            ProjectXmlHelper.AddXmlParam(sbuilder, "autoscale", _chart.AutoScale.ToString());
            // The X auto modes are stored as two Growing flags plus a separate "windowmode" flag;
            // FromXML turns the pair back into AutoMode values.
            ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmax", (_chart.AutoXMax == AutoMode.Growing).ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "autoymax", _chart.AutoYMax.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "autoxmin", (_chart.AutoXMin == AutoMode.Growing).ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "autoymin", _chart.AutoYMin.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "windowsize", SumoConverter.ToString(_chart.AutoXWindow));
            ProjectXmlHelper.AddXmlParam(sbuilder, "windowmode", (_chart.AutoXMax == AutoMode.Window).ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "maxx", SumoConverter.ToString(_chart.MaxX));
            ProjectXmlHelper.AddXmlParam(sbuilder, "maxy", SumoConverter.ToString(_chart.MaxY));
            ProjectXmlHelper.AddXmlParam(sbuilder, "minx", SumoConverter.ToString(_chart.MinX));
            ProjectXmlHelper.AddXmlParam(sbuilder, "miny", SumoConverter.ToString(_chart.MinY));
            ProjectXmlHelper.AddXmlParam(sbuilder, "splitx", _chart.SplitX.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "splity", _chart.SplitY.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "decx", _chart.XFormat.Decimals.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "decy", _chart.YFormat.Decimals.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "xunit", _chart.XAxleConversion.UnitName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "datasrc", datasrc);
            // Stored as the enum's integer; FromXML accepts only 0 and 1 back.
            ProjectXmlHelper.AddXmlParam(sbuilder, "yalter", ((int)_chart.AlterFunction).ToString());
            sbuilder.Append(">\n");

            foreach (TimeLine tl in _chart.TimeLines)
            {
                string name = null;
                // Simulated lines also carry "sumopath"; measured lines are written with the same
                // attributes apart from that one.
                if (tl.Reference != null)
                    name = "simulated_serie";
                else
                    name = "measured_serie";

                sbuilder.Append(tab + "  <" + name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", tl.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", tl.ArrayIndex.ToString());
                // Color is written both by name and as separate R, G, B, A values; FromXML prefers
                // the components.
                ProjectXmlHelper.AddXmlParam(sbuilder, "color", tl.Color.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "colorR", tl.Color.R.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "colorG", tl.Color.G.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "colorB", tl.Color.B.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "colorA", tl.Color.A.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "enabled", tl.Visible.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "lineWidth", SumoConverter.ToString(tl.Line));
                ProjectXmlHelper.AddXmlParam(sbuilder, "pRadius", SumoConverter.ToString(tl.PRadius));
                ProjectXmlHelper.AddXmlParam(sbuilder, "pStyle", ((int)tl.PointStyle).ToString());
                if (tl.Reference != null)
                    ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", tl.Reference.FullName);
                sbuilder.Append("/>\n");
            }
            sbuilder.Append(tab + "</timechart>\n");
        }

        /// <summary>
        /// Restores settings and lines from a node written by ObjectXML. The node must carry a
        /// "title" attribute, since it is read without a fallback. Each other attribute falls back
        /// to the chart's current value when absent.
        /// </summary>
        public virtual void FromXML(XmlNode node)
        {
            Title = node.Attributes["title"].Value;

            _chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
            // A saved true maps to Growing and false to None; Window mode is restored afterwards
            // from "windowmode".
            _chart.AutoXMax = ProjectXmlHelper.ReadParamBool(node, "autoxmax", _chart.AutoXMax == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoYMax = ProjectXmlHelper.ReadParamBool(node, "autoymax", _chart.AutoYMax);
            _chart.AutoXMin = ProjectXmlHelper.ReadParamBool(node, "autoxmin", _chart.AutoXMin == AutoMode.Growing) ? AutoMode.Growing : AutoMode.None;
            _chart.AutoYMin = ProjectXmlHelper.ReadParamBool(node, "autoymin", _chart.AutoYMin);
            int yalter = ProjectXmlHelper.ReadParamInt(node, "yalter", 0);
            // Values outside 0 and 1 leave the current AlterFunction unchanged.
            if ((yalter >= 0) && (yalter < 2))
                _chart.AlterFunction = (AlterFunction)yalter;
            bool win = ProjectXmlHelper.ReadParamBool(node, "windowmode", false);
            _chart.AutoXWindow = (float)ProjectXmlHelper.ReadParamDouble(node, "windowsize", 1);

            // Applied after both X flags are read, so it overrides them; for example
            // autoxmax=False with windowmode=True gives Window at both ends.
            if (win)
                _chart.AutoXMin = _chart.AutoXMax = AutoMode.Window;

            _chart.MaxX = ProjectXmlHelper.ReadParamDouble(node, "maxx", _chart.MaxX);
            _chart.MaxY = ProjectXmlHelper.ReadParamDouble(node, "maxy", _chart.MaxY);
            _chart.MinX = ProjectXmlHelper.ReadParamDouble(node, "minx", _chart.MinX);
            _chart.MinY = ProjectXmlHelper.ReadParamDouble(node, "miny", _chart.MinY);
            _chart.SplitX = ProjectXmlHelper.ReadParamInt(node, "splitx", _chart.SplitX);
            _chart.SplitY = ProjectXmlHelper.ReadParamInt(node, "splity", _chart.SplitY);
            _chart.XFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decx", _chart.XFormat.Decimals);
            _chart.YFormat.Decimals = ProjectXmlHelper.ReadParamInt(node, "decy", _chart.YFormat.Decimals);
            // Builds the X conversion from days into the saved unit; an unknown unit gives null,
            // which falls back to days to days.
            _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("d", ProjectXmlHelper.ReadParamString(node, "xunit", "d"));
            if (_chart.XAxleConversion == null)
                _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion("d", "d");

            string datasrc = ProjectXmlHelper.ReadParamString(node, "datasrc", "");
            // The lines in their saved order, null for a series that is not recreated, so the
            // data file's blocks are matched to their own lines.
            List<TimeLine> savedLines = new List<TimeLine>();

            foreach (XmlNode xn in node.ChildNodes)
            {
                string name = null;
                int arrayindex = -1;
                TimeLine tl = null;
                switch (xn.Name)
                {
                    case "simulated_serie":

                        name = ProjectXmlHelper.ReadParamString(xn, "name", string.Empty);
                        string symbol = name;
                        arrayindex = ProjectXmlHelper.ReadParamInt(xn, "arrayindex", -1);

                        // The saved name may carry an array suffix: "X(2)" gives the symbol "X",
                        // while the index itself comes from the "arrayindex" attribute.
                        int index = name.IndexOf('(');
                        if (index >= 0)
                            symbol = name.Substring(0, index);
                        VariableItem reference = VariableItem.Create(null, _project.Plant, symbol, 0, null);
                        // A variable that no longer exists in the plant raises a project warning
                        // naming the parent node's "name" attribute, or "(null)" when it is
                        // missing, and creates no line.
                        if (reference.Type == VariableType.Undefined)
                        {
                            _project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING", (node.ParentNode.Attributes["name"] == null) ? "(null)" : (node.ParentNode.Attributes["name"].Value), xn.Attributes["name"].Value), LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                            break;
                        }
                        tl = AddSimulatedParameter(reference, arrayindex);
                        tl.Visible = ProjectXmlHelper.ReadParamBool(xn, "enabled", true);
                        break;

                    case "measured_serie":
                        {
                            name = ProjectXmlHelper.ReadParamString(xn, "name", string.Empty);
                            // Null if the name duplicates a line already rebuilt; the series then
                            // gets no styling or points.
                            tl = AddMeasuredParameter(name);
                            break;
                        }
                    default: break;
                }
                // name is set only for a saved series.
                if (name != null)
                    savedLines.Add(tl);
                if (tl != null)
                {
                    // If R, G and B are all present the color is built from them, with alpha
                    // defaulting to 255; if any is missing, the named color is used instead,
                    // defaulting to "Black".
                    int rcol = ProjectXmlHelper.ReadParamInt(xn, "colorR", -1);
                    int gcol = ProjectXmlHelper.ReadParamInt(xn, "colorG", -1);
                    int bcol = ProjectXmlHelper.ReadParamInt(xn, "colorB", -1);
                    int acol = ProjectXmlHelper.ReadParamInt(xn, "colorA", 255);

                    if (rcol < 0 || gcol < 0 || bcol < 0)
                        tl.Color = Color.FromName(ProjectXmlHelper.ReadParamString(xn, "color", "Black"));
                    else
                        tl.Color = Color.FromArgb(acol, rcol, gcol, bcol);


                    // -999 marks a missing attribute; any negative value keeps the style set when
                    // the line was created.
                    double vald = ProjectXmlHelper.ReadParamDouble(xn, "pRadius", -999);
                    if (vald >= 0)
                        tl.PRadius = (float)vald;
                    vald = ProjectXmlHelper.ReadParamDouble(xn, "lineWidth", -999);
                    if (vald >= 0)
                        tl.Line = (float)vald;

                    // Only point styles 0 to 3 are accepted; anything else keeps the default
                    // style.
                    int pstyle = ProjectXmlHelper.ReadParamInt(xn, "pStyle", -1);
                    if ((pstyle >= 0) && (pstyle < 4))
                        tl.PointStyle = (PointStyle)pstyle;

                    // Inline points are child elements with x and y attributes; a later point with
                    // the same x replaces the earlier one.
                    Dictionary<double, double> data = new Dictionary<double, double>();
                    foreach (XmlNode nn in xn.ChildNodes)
                    {
                        double x_val = SumoConverter.ToDouble(nn.Attributes["x"].Value);
                        if (data.ContainsKey(x_val))
                            data.Remove(x_val);
                        data.Add(x_val, SumoConverter.ToDouble(nn.Attributes["y"].Value));
                    }
                    // Looks the line up by its saved name, which for simulated lines already
                    // includes the "(index)" suffix.
                    doSetParameterData(name, data);
                }
            }

            // The data file is read from the project's data path, and savedLines gives each stored
            // block its line, or null for a skipped one.
            if (!String.IsNullOrEmpty(datasrc))
            {
                ITimeChartSerializer serializer = new SimpleBinaryTimeChartSerializer();
                serializer.Load(_chart, _project, System.IO.Path.Combine(_project.ProjectDataPath, datasrc), savedLines);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Draws the chart with anti-aliasing, starting right of the button column (pb_full.Right +
        /// pb_full.Left, 33 + 3 = 36 pixels with the designer layout), then the legend from the
        /// right edge. Exceptions are logged and not rethrown.
        /// </summary>
        private void TimeChart_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;

                GraphicsState state = g.Save();
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                _chart.Paint(g, pb_full.Right + pb_full.Left, 0f);
                _chart.Legend.PaintFromRight(g, this.Width, 0f);

                if (_state == TimeChartState.Zooming)
                {
                    // Restoring the saved state before drawing the zoom rectangle turns
                    // anti-aliasing back off for it.
                    g.Restore(state);
                    _pn.Color = Color.Red;
                    g.DrawRectangle(_pn, DConv.RectangleFromPoints(_zoomstart.X, _zoomstart.Y, _zoomcurr.X, _zoomcurr.Y));
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Static, so one pen is shared by every TimeChart instance.
        /// </summary>
        private static Pen _pn = new Pen(Color.Red);

        /// <summary>
        /// Keeps the model 100 pixels narrower than the control (a 511-pixel control gives a
        /// 411-pixel chart) and as tall as the control, then repaints. Any failure is logged and
        /// reported to the user.
        /// </summary>
        private void TimeChart_Resize(object sender, EventArgs e)
        {
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: timechart");
                if (_chart != null)
                {
                    _chart.Width = Width - 100;
                    _chart.Height = this.Height;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@simulator.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Applies the control's initial size to the model before the first paint.
        /// </summary>
        private void TimeChart_Load(object sender, EventArgs e)
        {
            TimeChart_Resize(sender, e);
        }

        private void TimeChart_VisibleChanged(object sender, EventArgs e)
        {

        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Lines chosen by the last right-click; the context menu handlers act on it.
        /// </summary>
        List<TimeLine> _selected = new List<TimeLine>();

        /// <summary>
        /// A right-click on a legend entry selects just that line; otherwise it selects every
        /// highlighted line, and the menu opens only if at least one was found. A left-click
        /// toggles the legend open or closed, or toggles a line's visibility through its legend
        /// checkbox.
        /// </summary>
        private void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _selected.Clear();
                foreach (TimeLine s in _chart.TimeLines)
                {
                    RectangleF rf = s.LegendPosition;

                    if (s.LegendPosition.Contains(e.X, e.Y))
                    {
                        _selected.Add(s);
                        mi_settings.Enabled = true;
                        cm_timeline.Show(Cursor.Position);
                        return;
                    }
                }

                foreach (TimeLine s in _chart.TimeLines)
                {
                    if (s.HighLighted)
                        _selected.Add(s);
                }

                if (_selected.Count > 0)
                {
                    // Settings can edit only one line, so the item is disabled when several are
                    // selected.
                    mi_settings.Enabled = (_selected.Count == 1);
                    cm_timeline.Show(Cursor.Position);
                    return;
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
                    _chart.Legend.Open = !_chart.Legend.Open;
                else
                {
                    foreach (TimeLine s in _chart.TimeLines)
                    {
                        if (s.LegendCheckbox.Contains(e.Location))
                        {
                            s.Visible = !s.Visible;
                            cb_CheckedChanged(s);
                            break;
                        }
                    }
                }
            }
        }


        private void mi_settings_Click(object sender, EventArgs e)
        {
            // Edits the first selected line; the menu enables this item only when exactly one line
            // is selected.
            _acw.ApplyChart(_chart, InitialPage.Lines, _selected[0]);
            if (_acw.ShowDialog() == DialogResult.OK)
            {
                UndoManager.Instance.Execute(new CommandCopyTimechartSettings(_project, _acw.ModifiedChart, _chart));
                Refresh();
            }
        }

        private void mi_delete_Click(object sender, EventArgs e)
        {
            // Removal goes through an undoable command that receives the selected lines.
            UndoManager.Instance.Execute(new CommandRemoveTimeChartParameters(_project, this, _selected));
        }

        private void mi_jumptounit_Click(object sender, EventArgs e)
        {
            // Lines without a simulated reference or an owner unit have nothing to jump to, so an
            // info box is shown instead.
            if ((_selected.Count == 0) || (_selected[0].Reference == null) || (_selected[0].Reference.OwnerUnit == null))
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_TIMECHART_NOUNITASSOCIATEDWITHLINE"),
                                    LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                return;
            }
            // Selects the unit in the plant view, makes it the only selected unit, raises the
            // selection event, then scrolls the drawing board to it.
            _project.Environment.DrawingBoard.PlantView.Selected = _selected[0].Reference.OwnerUnit;
            _project.Environment.DrawingBoard.PlantView.ClearUnitSelection();
            _project.Environment.DrawingBoard.PlantView.AddUnitToSelection(_project.Environment.DrawingBoard.PlantView.Selected);
            _project.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();
            _project.Environment.DrawingBoard.JumpToUnit(_project.Environment.DrawingBoard.PlantView.Selected);
        }

        #endregion

        /// <summary>
        /// Highlights the button and shows its tooltip with the button's own bounds as the hot
        /// area.
        /// </summary>
        private void pb_full_MouseEnter(object sender, EventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            pb.BackColor = Color.LightBlue;
            Point point = pb_full.PointToClient(Cursor.Position);
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate("@TR_TIMECHART_TOOLTIP_FULLVIEW"), 0, 0, pb_full.Width, pb_full.Height, point.X, point.Y);
        }

        private void pb_full_MouseLeave(object sender, EventArgs e)
        {
            // Also wired to pb_window's MouseLeave, so both buttons go back to white.
            PictureBox pb = (PictureBox)sender;
            pb.BackColor = Color.White;
        }

        private void pb_full_Click(object sender, EventArgs e)
        {
            // Full view: both X ends are put back to Growing and both Y bounds to auto, so the
            // whole data range is shown again.
            Chart.AutoXMin = AutoMode.Growing;
            Chart.AutoYMin = true;
            Chart.AutoXMax = AutoMode.Growing;
            Chart.AutoYMax = true;
            Chart.AutoScale = true;
            Chart.Fast = false;
            Refresh();
        }

        private void pb_window_Click(object sender, EventArgs e)
        {
            // Keeps the current X span as the window width; for example, MinX 2 and MaxX 7 give a
            // window of 5 that then follows the data.
            Chart.AutoXWindow = (float)(Chart.MaxX - Chart.MinX);
            Chart.AutoXMin = AutoMode.Window;
            Chart.AutoXMax = AutoMode.Window;
            Chart.AutoYMin = true;
            Chart.AutoYMax = true;
            Chart.AutoScale = true;
            Chart.Fast = false;
            Refresh();
        }

        private void pb_window_MouseEnter(object sender, EventArgs e)
        {
            PictureBox pb = (PictureBox)sender;
            pb.BackColor = Color.LightBlue;
            Point point = pb_window.PointToClient(Cursor.Position);
            ToolTipWindow.ShowToolTip("", LanguageSupport.Instance().Translate("@TR_TIMECHART_TOOLTIP_WINDOWED"), 0, 0, pb_window.Width, pb_window.Height, point.X, point.Y);
        }

        /// <summary>
        /// Finishes a zoom. A left release more than 5 pixels from the start in both directions
        /// sets the ranges to the dragged box; anything smaller is treated as a click. In both
        /// cases zoom state ends and the rectangle is erased by the repaint.
        /// </summary>
        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            if (_state == TimeChartState.Zooming)
            {
                if (e.Button == MouseButtons.Left && (Math.Abs(e.X - _zoomstart.X) > 5) && (Math.Abs(e.Y - _zoomstart.Y) > 5))
                {
                    // Pixels are mapped to data coordinates with the last drawn projection, so the
                    // box matches what the user saw.
                    PointF start = _chart.LastDrawedPointing.Pointing(e.X, e.Y);
                    PointF end = _chart.LastDrawedPointing.Pointing(_zoomstart.X, _zoomstart.Y);

                    // If either corner lies beyond the current MaxX, X max keeps growing;
                    // otherwise all four bounds are fixed.
                    _chart.AutoXMax = (end.X > _chart.MaxX) || (start.X > _chart.MaxX) ? AutoMode.Growing : AutoMode.None;
                    _chart.AutoXMin = AutoMode.None;
                    _chart.AutoYMax = _chart.AutoYMin = false;
                    // Min and max are ordered explicitly, so a drag from bottom right to top left
                    // gives the same range as the opposite drag.
                    _chart.MinX = end.X < start.X ? end.X : start.X;
                    _chart.MaxX = end.X > start.X ? end.X : start.X;
                    _chart.MinY = end.Y < start.Y ? end.Y : start.Y;
                    _chart.MaxY = end.Y > start.Y ? end.Y : start.Y;
                    _chart.Fast = false;
                }

                _state = TimeChartState.None;
                Refresh();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches from the shared UnitConverter.MasterInstance before the control is
            // released.
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(MasterInstance_CurrentUnitSystemChanged);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm_timeline = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_settings = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_jumptounit = new System.Windows.Forms.ToolStripMenuItem();
            this.pb_full = new System.Windows.Forms.PictureBox();
            this.pb_window = new System.Windows.Forms.PictureBox();
            this.cm_timeline.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_full)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_window)).BeginInit();
            this.SuspendLayout();
            // 
            // cm_timeline
            // 
            this.cm_timeline.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_timeline.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_settings,
            this.mi_delete,
            this.mi_jumptounit});
            this.cm_timeline.Name = "cm_timeline";
            this.cm_timeline.Size = new System.Drawing.Size(166, 82);
            // 
            // mi_settings
            // 
            this.mi_settings.Name = "mi_settings";
            this.mi_settings.Size = new System.Drawing.Size(165, 26);
            this.mi_settings.Text = "settings";
            this.mi_settings.Click += new System.EventHandler(this.mi_settings_Click);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(165, 26);
            this.mi_delete.Text = "delete";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // mi_jumptounit
            // 
            this.mi_jumptounit.Name = "mi_jumptounit";
            this.mi_jumptounit.Size = new System.Drawing.Size(165, 26);
            this.mi_jumptounit.Text = "jump to unit";
            this.mi_jumptounit.Click += new System.EventHandler(this.mi_jumptounit_Click);
            // 
            // pb_full
            // 
            this.pb_full.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.TimeChart_Full;
            this.pb_full.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_full.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_full.Location = new System.Drawing.Point(3, 3);
            this.pb_full.Name = "pb_full";
            this.pb_full.Size = new System.Drawing.Size(30, 30);
            this.pb_full.TabIndex = 1;
            this.pb_full.TabStop = false;
            this.pb_full.Click += new System.EventHandler(this.pb_full_Click);
            this.pb_full.MouseEnter += new System.EventHandler(this.pb_full_MouseEnter);
            this.pb_full.MouseLeave += new System.EventHandler(this.pb_full_MouseLeave);
            // 
            // pb_window
            // 
            this.pb_window.BackgroundImage = global::Sumo.Support.DataManipulation.ImageCache.TimeChart_Window;
            this.pb_window.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_window.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_window.Location = new System.Drawing.Point(3, 39);
            this.pb_window.Name = "pb_window";
            this.pb_window.Size = new System.Drawing.Size(30, 30);
            this.pb_window.TabIndex = 2;
            this.pb_window.TabStop = false;
            this.pb_window.Click += new System.EventHandler(this.pb_window_Click);
            this.pb_window.MouseEnter += new System.EventHandler(this.pb_window_MouseEnter);
            this.pb_window.MouseLeave += new System.EventHandler(this.pb_full_MouseLeave);
            // 
            // TimeChart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pb_window);
            this.Controls.Add(this.pb_full);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TimeChart";
            this.Size = new System.Drawing.Size(511, 298);
            this.Load += new System.EventHandler(this.TimeChart_Load);
            this.VisibleChanged += new System.EventHandler(this.TimeChart_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.TimeChart_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseClickHandler);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MouseDoubleClickHandler);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownHandler);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMoveHandler);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MouseUpHandler);
            this.Resize += new System.EventHandler(this.TimeChart_Resize);
            this.cm_timeline.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_full)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb_window)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Menu shown by MouseClickHandler for the lines in _selected.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip cm_timeline;
        private System.Windows.Forms.ToolStripMenuItem mi_settings;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private System.Windows.Forms.ToolStripMenuItem mi_jumptounit;
        /// <summary>
        /// Together with pb_window, the two 30-pixel buttons at the top left; pb_full's position
        /// sets where Paint starts the chart.
        /// </summary>
        private System.Windows.Forms.PictureBox pb_full;
        private System.Windows.Forms.PictureBox pb_window;

    }
}
