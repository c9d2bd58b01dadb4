/*
 * Shows a pie chart inside a WinForms user control, where each slice is a PieData that is either
 * bound to a simulated variable (it has a Reference) or holds a fixed measured value. Each
 * simulated slice gets a PieDataListener that writes incoming values into that slice and sets the
 * container's Redraw flag. RegisterListeners rebuilds the listener pool from the chart data, and
 * StopUpdate turns any pending Redraw into a single repaint. Changes to the chart's data list go
 * through _modifyLock. Mouse handlers drive tooltips, legend toggles and a context menu whose
 * selection feeds delete and jump-to-unit, while ObjectXML and FromXML save and load the slices.
 */
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Piecharts.Commands;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.GUI.Charts.Styles;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;


// Ignore Spelling: piechart xml Util

namespace Sumo.GUI.Charts.Piecharts
{
    /// <summary>
    /// Connects one PieData to the variable listener pool; it keeps only the latest value and
    /// ignores the time argument.
    /// </summary>
    internal class PieDataListener : IVariablesListener
    {
        PieChartContainer chart;
        PieData serie = null;

        public PieData Serie { get { return serie; } }

        public PieDataListener(PieChartContainer chart, PieData tl)
        {
            this.serie = tl;
            this.chart = chart;
        }

        /// <summary>
        /// Unlike SetVariable, this also flags the chart for repainting.
        /// </summary>
        public void LoadSystemStateValue(double value)
        {
            serie.Value = value;
            DrawAllowedNow();
        }

        private IAsyncResult _endinvoke = null;
        /// <summary>
        /// Marshals the reset onto the UI thread with a synchronous Invoke when called from another
        /// thread, so the slice is zeroed before Empty returns.
        /// </summary>
        public void Empty()
        {
            if (_endinvoke != null)
            {
                chart.EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            if (chart.InvokeRequired)
            {
                chart.Invoke(new MethodInvoker(() =>
                {
                    doEmpty();
                }));
                return;
            }
            doEmpty();
        }

        /// <summary>
        /// Stores the value without flagging a redraw, so the slice repaints only once Redraw is
        /// set by another path and StopUpdate or a Refresh runs.
        /// </summary>
        public void SetVariable(double time, double value)
        {
            serie.Value = value;
        }

        /// <summary>
        /// String values have no meaning for a pie slice and are dropped.
        /// </summary>
        public void SetVariable(double time, string value)
        {

        }

        private void doEmpty()
        {
            serie.Value = 0;
        }

        /// <summary>
        /// Only raises a flag; the actual Refresh happens later in StopUpdate, so many updates
        /// coalesce into one repaint.
        /// </summary>
        public void DrawAllowedNow()
        {
            chart.Redraw = true;
        }

        /// <summary>
        /// Always answers false to the listener pool.
        /// </summary>
        public bool GetAlways()
        {
            return false;
        }



    }

    internal partial class PieChartContainer : UserControl, IVariablesListenersContainer
    {
        protected BasicProject _project;
        public SimpleDataStyleMgr Styler = new SimpleDataStyleMgr();

        /// <summary>
        /// Keyed by slice name; Dictionary.Add in AddMeasuredParameter throws on a duplicate name.
        /// </summary>
        protected Dictionary<string, PieData> _measuredSeries = new Dictionary<string, PieData>();

        protected CustomCharts.PieChart _chart = new CustomCharts.PieChart();

        /// <summary>
        /// Units and connectors that own a referenced variable, collected as simulated slices are
        /// added.
        /// </summary>
        protected HashSet<ProcUnit> _referencedUnits = new HashSet<ProcUnit>();
        protected HashSet<Connector> _referencedConnectors = new HashSet<Connector>();

        /// <summary>
        /// Guards changes to _chart.Data in UpdateFromEngine, AddSimulatedParameter and
        /// addSerieToChart.
        /// </summary>
        public Lock _modifyLock = new Lock();

        /// <summary>
        /// The pool is rebuilt from _simul and _addedSeries on every RegisterListeners call; _simul
        /// holds listeners for slices made by AddSimulatedParameter, _addedSeries those from
        /// AddSerie.
        /// </summary>
        IVariablesListenersCollection _simulatedListeners = new ListenersPool();
        Dictionary<PieData, IVariablesListener> _simul = new Dictionary<PieData, IVariablesListener>();
        Dictionary<PieData, IVariablesListener> _addedSeries = new Dictionary<PieData, IVariablesListener>();

        /// <summary>
        /// Slices hit by the latest right-click; the delete and jump-to-unit menu items act on this
        /// list.
        /// </summary>
        List<PieData> _selected = new List<PieData>();



        /// <summary>
        /// Returns a fresh list of names, so callers cannot change the dictionary through it.
        /// </summary>
        public List<string> MeasuredSeries
        {
            get
            {
                return (from s in _measuredSeries.Keys select s).ToList();
            }
        }

        /// <summary>
        /// Set by listeners when new values arrive, cleared by StopUpdate after repainting.
        /// </summary>
        public bool Redraw { get; set; }

        public PieChart Chart { get { return _chart; } }

        public bool IsRegistered
        {
            get { return _simulatedListeners.IsRegistered; }
        }

        /// <summary>
        /// Redraw starts true so the first StopUpdate paints. The unit-system handler registered
        /// here is removed again in Dispose.
        /// </summary>
        public PieChartContainer(BasicProject project)
        {
            this.InitializeComponent();
            this.DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            _project = project;
            Redraw = true;

            // Provide a method to change unit systems
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(MasterInstance_CurrentUnitSystemChanged);
        }

        private void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            Refresh();
        }


        /// <summary>
        /// CloneTo copies chart settings and data, so the copied data is cleared and every slice is
        /// rebuilt through the Add methods; this gives the clone its own PieData objects and
        /// listeners. Colors come from the clone's own Styler. Slices without a Reference whose
        /// names are not in _measuredSeries are not carried over.
        /// </summary>
        public virtual object Clone()
        {
            PieChartContainer cont = new PieChartContainer(_project);
            _chart.CloneTo(cont.Chart);
            cont._chart.Data.Clear();
            foreach (PieData s in _chart.Data)
            {
                if (s.Reference != null)
                    cont.AddSimulatedParameter(s.Reference, s.ArrayIndex, s.Value);

            }

            foreach (string s in _measuredSeries.Keys)
            {
                cont.AddMeasuredParameter(s, _measuredSeries[s].Value);
            }
            return cont;
        }



        /// <summary>
        /// Refreshes each referenced variable from the engine and rebuilds its names; a FullName X
        /// with ArrayIndex 2 becomes X(2), while an index of -1 leaves X.
        /// </summary>
        public virtual void UpdateFromEngine(ProtoEngine engine)
        {

            _modifyLock.Protect(new Action(() =>
            {
                foreach (var s in _chart.Data)
                {
                    if (s.Reference != null)
                    {
                        // Update the maybe, data value changed objects
                        s.Reference.UpdateFromEngine(engine);
                        s.Name = s.Reference.FullName;
                        if (s.ArrayIndex >= 0)
                            s.Name += "(" + s.ArrayIndex.ToString() + ")";
                        s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);
                    }
                }
            }));
        }


        /// <summary>
        /// Subclasses can override this to attach a different listener to each simulated slice.
        /// </summary>
        protected virtual IVariablesListener GetNewVariableListener(PieData tl)
        {
            return new PieDataListener(this, tl);
        }


        /// <summary>
        /// Builds the slice, assigns the next style color and creates its listener, but does not
        /// add the listener to the pool; that happens in RegisterListeners. A negative arrayIndex
        /// means the whole variable, with no suffix on the name.
        /// </summary>
        public PieData AddSimulatedParameter(VariableItem reference, int arrayIndex, double initvalue = 0)
        {
            return _modifyLock.Protect<PieData>(new Func<PieData>(() =>
            {

                PieData pdata = new PieData();
                pdata.Parent = _chart;
                pdata.Reference = reference;
                pdata.Name = reference.FullName;
                if (arrayIndex >= 0)
                    pdata.Name += "(" + arrayIndex.ToString() + ")";
                pdata.FormattedName = pdata.Reference.ComputeFormattedName(arrayIndex);
                pdata.ArrayIndex = arrayIndex;
                pdata.Color = Styler.GetNextStyle();
                _simul[pdata] = GetNewVariableListener(pdata);
                pdata.Value = initvalue;
                addSerieToChart(pdata);

                // The HashSet would ignore a duplicate anyway; the Contains check only skips the
                // call.
                if (reference.OwnerUnit != null && !_referencedUnits.Contains(reference.OwnerUnit))
                {
                    _referencedUnits.Add(reference.OwnerUnit);
                }
                if (reference.OwnerConnector != null && !_referencedConnectors.Contains(reference.OwnerConnector))
                {
                    _referencedConnectors.Add(reference.OwnerConnector);
                }

                return pdata;
            }));
        }

        /// <summary>
        /// Rebuilds names for slices whose variable belongs to the connector that raised the event.
        /// </summary>
        private void OwnerConnector_NameChanged(object sender, EventArgs e)
        {
            foreach (var s in _chart.Data)
            {
                if (s.Reference != null && s.Reference.OwnerConnector == sender)
                {
                    s.Name = s.Reference.FullName;
                    if (s.ArrayIndex >= 0)
                        s.Name += "(" + s.ArrayIndex.ToString() + ")";
                    s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);

                }

            }
        }
        /// <summary>
        /// Same rebuild for slices owned by the unit that raised the event.
        /// </summary>
        private void OwnerUnit_NameChanged(object sender, EventArgs e)
        {
            foreach (var s in _chart.Data)
            {
                if (s.Reference != null && s.Reference.OwnerUnit == sender)
                {
                    s.Name = s.Reference.FullName;
                    if (s.ArrayIndex >= 0)
                        s.Name += "(" + s.ArrayIndex.ToString() + ")";
                    s.FormattedName = s.Reference.ComputeFormattedName(s.ArrayIndex);

                }

            }
        }



        /// <summary>
        /// The add happens under the lock, while Refresh runs after it is released; Refresh paints
        /// synchronously and Paint reads the data list.
        /// </summary>
        private void addSerieToChart(PieData s)
        {
            _modifyLock.Protect(new Action(() =>
            {
                _chart.Data.Add(s);
                s.Parent = _chart;
            }));
            Refresh();
        }

        /// <summary>
        /// Measured slices have no Reference, so ObjectXML writes them as measured_serie. A
        /// duplicate name throws from Dictionary.Add before the slice reaches the chart.
        /// </summary>
        protected PieData AddMeasuredParameter(string name, double value)
        {
            PieData pdata = new PieData();
            pdata.Parent = _chart;
            pdata.Name = name;
            pdata.Value = value;

            _measuredSeries.Add(name, pdata);

            addSerieToChart(pdata);
            return pdata;
        }



        public void Clear()
        {
            Chart.Data.Clear();
            _measuredSeries.Clear();
        }


        /// <summary>
        /// Names are matched by ContainsParameter; unknown names are ignored.
        /// </summary>
        public void SetParameterColor(string name, Color color)
        {
            PieData d = ContainsParameter(name);
            if (d != null)
                d.Color = color;
        }



        /// <summary>
        /// The time argument is accepted for interface symmetry but only the value is stored.
        /// </summary>
        public void SetParameterSimulatedData(string name, double time, double value)
        {
            doSetParameterData(name, time, value);
        }

        private void doSetParameterData(string name, double time, double value)
        {
            PieData d = ContainsParameter(name);
            if (d != null)
                d.Value = value;
        }



        /// <summary>
        /// Linear scan returning the first slice whose Name matches exactly, including any
        /// "(index)" suffix, or null when none does.
        /// </summary>
        public PieData ContainsParameter(string name)
        {
            foreach (PieData d in _chart.Data)
            {
                if (d.Name == name)
                    return d;
            }

            return null;
        }


        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            // Pointing returns tooltip text for the slice under the cursor, or an empty string
            // when there is none.
            string tt = _chart.Pointing(e.X, e.Y);
            if (!string.IsNullOrEmpty(tt))
            {
                if (GUI.Basic.ToolTips.ToolTipWindow.IsVisible)
                {
                    GUI.Basic.ToolTips.ToolTipWindow.UpdateToolTip("", tt);
                    // The tooltip hot area is a 10×10 box centred on the cursor.
                    GUI.Basic.ToolTips.ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }
                else
                {
                    GUI.Basic.ToolTips.ToolTipWindow.ShowToolTip("", tt, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }

            }
            else
            {
                if (GUI.Basic.ToolTips.ToolTipWindow.IsVisible)
                    GUI.Basic.ToolTips.ToolTipWindow.HideToolTip();
            }
            // Repaints on every mouse move.
            Refresh();
        }

        /// <summary>
        /// Left double-click behaves like a left click: first the legend open/close box, then the
        /// first slice whose legend checkbox contains the point.
        /// </summary>
        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
                {
                    _chart.Legend.Open = !_chart.Legend.Open;
                    return;
                }

                foreach (PieData d in _chart.Data)
                {
                    if (d.LegendCheckbox.Contains(e.Location))
                    {
                        d.Visible = !d.Visible;
                        Refresh();
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the pool from the current chart data. A simulated slice is listened to only if
        /// the engine currently knows its variable; array slices are keyed as FullName(index), e.g.
        /// V(3). Slices from AddSerie are keyed by their Name. The pool is registered only after
        /// all listeners are added.
        /// </summary>
        public void RegisterListeners()
        {
            _simulatedListeners.Clear();
            foreach (PieData p in _chart.Data)
            {
                if (_simul.ContainsKey(p) && p.Reference != null && _project.Engine.Core.Variables.ContainsKey(p.Reference.FullName))
                {
                    Variable v = _project.Engine.Core.Variables[p.Reference.FullName];
                    if (p.ArrayIndex < 0)
                    {
                        _simulatedListeners.AddListener(v.FullName, _simul[p]);
                    }
                    else
                    {
                        _simulatedListeners.AddListener(string.Format("{0}({1})", v.FullName, p.ArrayIndex), _simul[p]);

                    }
                }
                else if (_addedSeries.ContainsKey(p))
                {
                    _simulatedListeners.AddListener(p.Name, _addedSeries[p]);
                }
            }
            _simulatedListeners.RegisterListeners();
        }

        public void UnregisterListeners()
        {
            _simulatedListeners.UnregisterListeners();
        }


        /// <summary>
        /// Adds each slice in order through AddSerie.
        /// </summary>
        public void AddSeries(List<PieData> series)
        {

            foreach (PieData s in series)
                AddSerie(s);
        }

        /// <summary>
        /// The listener joins the pool at once, keyed by the slice Name; a later RegisterListeners
        /// adds it again from _addedSeries.
        /// </summary>
        public void AddSerie(PieData serie)
        {
            _addedSeries[serie] = new PieDataListener(this, serie);
            _simulatedListeners.AddListener(serie.Name, _addedSeries[serie]);
            addSerieToChart(serie);
        }
        public void StartUpdate()
        {
        }

        /// <summary>
        /// Repaints at most once per update batch, and only when a listener has flagged new data.
        /// The flag is cleared even when the control is hidden, so hidden updates do not trigger a
        /// later paint.
        /// </summary>
        public void StopUpdate()
        {
            if (Redraw)
            {
                Redraw = false;
                if (Visible) Refresh();
            }
        }



        /// <summary>
        /// Writes one element per slice, with the element name chosen by whether the slice has a
        /// Reference. A slice without a unit conversion gets the unit "?".
        /// </summary>
        public virtual void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<piechart title=\"\">\n");
            foreach (PieData s in _chart.Data)
            {
                string n = null;
                if (s.Reference != null)
                    n = "simulated_serie";
                else
                    n = "measured_serie";
                sbuilder.Append(tab + "  <" + n);
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", s.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", s.ArrayIndex.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "color", s.Color.Name);
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", s.Value.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "unit", s.UnitConversion == null ? "?" : s.UnitConversion.NativeUnit);
                if (s.Reference != null)
                    ProjectXmlHelper.AddXmlParam(sbuilder, "sumopath", s.Reference.FullName);
                sbuilder.Append(">\n");
                sbuilder.Append(tab + "  </" + n + ">");
            }
            sbuilder.Append(tab + "</piechart>\n");
        }

        /// <summary>
        /// Reads only autoscale and the slice elements; unknown child elements are ignored.
        /// </summary>
        public virtual void FromXML(XmlNode node)
        {

            _chart.AutoScale = ProjectXmlHelper.ReadParamBool(node, "autoscale", _chart.AutoScale);
            foreach (XmlNode n in node.ChildNodes)
            {
                string pname = null;
                int arrayindex = -1;
                switch (n.Name)
                {
                    case "simulated_serie":
                        pname = ProjectXmlHelper.ReadParamString(n, "name", string.Empty);
                        string vname = pname;
                        arrayindex = ProjectXmlHelper.ReadParamInt(n, "arrayindex", -1);
                        // The saved name carries any "(index)" suffix, so it is cut off to find
                        // the variable, e.g. A.B(3) becomes A.B; the index itself comes from the
                        // arrayindex attribute.
                        int index = pname.IndexOf('(');
                        if (index >= 0)
                            vname = pname.Substring(0, index);
                        VariableItem item = VariableItem.Create(null, _project.Plant, vname, 0, null);
                        // A variable the plant no longer defines produces a warning naming the
                        // parent node's name attribute, or "(null)", and the slice name; the slice
                        // is then skipped.
                        if (item.Type == VariableType.Undefined)
                        {
                            _project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING", new string[]{node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value,
                                n.Attributes["name"].Value }), LanguageSupport.Instance().Translate("@PROJECTISSUES_TIMELINEMISSING_SUGGESTION"), 0);
                            continue;
                        }

                        PieData pdata = AddSimulatedParameter(item, arrayindex, ProjectXmlHelper.ReadParamDouble(n, "value", 0));
                        // Converts from the saved unit to the current system default.
                        pdata.UnitConversion = UnitConverter.MasterInstance.GetConversion(ProjectXmlHelper.ReadParamString(n, "unit", "?"), "!!SystemDefault!!");
                        break;
                    case "measured_serie":
                        pname = ProjectXmlHelper.ReadParamString(n, "name", string.Empty);
                        AddMeasuredParameter(pname, ProjectXmlHelper.ReadParamDouble(n, "value", 0));
                        break;
                    default:
                        break;
                }
            }


        }





        /// <summary>
        /// The pie is offset by 15% of the free area, which is the width minus a 150-pixel legend
        /// strip; at 511×298 the pie starts at about (54, 45) and, sized by Resize, is about
        /// 253×209. The legend is painted flush with the right edge. Exceptions are logged so a
        /// failed paint does not propagate.
        /// </summary>
        private void TimeChart_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                _chart.Paint(g, (Width - 150) * 0.15f, Height * 0.15f);
                _chart.Legend.PaintFromRight(g, this.Width, 0);
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
            }

        }

        /// <summary>
        /// The chart gets 70% of the area left of the legend strip, matching the 15% margins used
        /// in Paint.
        /// </summary>
        private void TimeChart_Resize(object sender, EventArgs e)
        {
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: piechart");
                if (_chart != null)
                {
                    _chart.Width = (Width - 150) * 0.7f;
                    _chart.Height = Height * 0.7f;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@chartvendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Runs the resize logic once so the chart has a size before its first paint.
        /// </summary>
        private void TimeChart_Load(object sender, EventArgs e)
        {
            TimeChart_Resize(sender, e);
        }

        private void TimeChart_VisibleChanged(object sender, EventArgs e)
        {
         

        }

        public delegate void ParameterActionPossible(object myObject, List<int> myArgs);

        /// <summary>
        /// Right-click first looks for a legend entry containing the point; a hit selects only that
        /// slice. Otherwise the pie segment under the point is selected, if any. A miss leaves
        /// _selected empty and shows no menu. Left-click toggles the legend or a slice's
        /// visibility, as on double-click.
        /// </summary>
        private void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _selected.Clear();
                foreach (PieData s in _chart.Data)
                {
                    if (s.LegendPosition.Left <= e.X)
                        if (s.LegendPosition.Top <= e.Y)
                            if (s.LegendPosition.Right >= e.X)
                                if (s.LegendPosition.Bottom >= e.Y)
                                {
                                    _selected.Add(s);
                                    mi_settings.Enabled = true;
                                    cm_timeline.Show(Cursor.Position);
                                    return;
                                }
                }
                var pd = _chart.GetPieDataFromPoint(e.X, e.Y);
                if (pd != null)
                    _selected.Add(pd);
                if (_selected.Count > 0)
                {
                    mi_settings.Enabled = _selected.Count == 1;
                    cm_timeline.Show(Cursor.Position);
                    return;
                }

            }
            else if (e.Button == MouseButtons.Left)
            {
                if (_chart.Legend.OpenClose.Contains(e.X, e.Y))
                {
                    _chart.Legend.Open = !_chart.Legend.Open;
                    return;
                }

                foreach (PieData d in _chart.Data)
                {
                    if (d.LegendCheckbox.Contains(e.Location))
                    {
                        d.Visible = !d.Visible;
                        Refresh();
                        return;
                    }
                }
            }
        }

        private void mi_settings_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs through the undo manager so the removal can be undone; the command receives the
        /// _selected list itself.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new CommandRemovePieChartParameters(_project, this, _selected));
        }

        /// <summary>
        /// Uses only the first selected slice and requires its variable to have an owner unit;
        /// otherwise an information box is shown.
        /// </summary>
        private void mi_jumptounit_Click(object sender, EventArgs e)
        {
            if (_selected.Count == 0 || _selected[0].Reference == null || _selected[0].Reference.OwnerUnit == null)
            {
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_PIECHART_NOUNITASSOCIATEDWITHLINE"),
                    LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The selection is set, cleared, refilled and announced before jumping, so the plant
            // view's selection state matches the unit it jumps to.
            _project.Environment.DrawingBoard.PlantView.Selected =  _selected[0].Reference.OwnerUnit;
            _project.Environment.DrawingBoard.PlantView.ClearUnitSelection();
            _project.Environment.DrawingBoard.PlantView.AddUnitToSelection(_project.Environment.DrawingBoard.PlantView.Selected);
            _project.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();
            _project.Environment.DrawingBoard.JumpToUnit(_project.Environment.DrawingBoard.PlantView.Selected);

        }

        /// <summary>
        /// The handler is unregistered first so the shared UnitConverter no longer refers to this
        /// control; the chart is disposed whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(MasterInstance_CurrentUnitSystemChanged);
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            _chart.Dispose();
            base.Dispose(disposing);
        }
    }
}
