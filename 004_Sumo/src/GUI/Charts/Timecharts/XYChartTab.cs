/*
 * A monitor tab that hosts an XYChart, where each series is plotted against a chosen x-axis
 * variable instead of time. Dropping variables at or below the x-axis line sets the x-axis, and
 * dropping them higher adds series through an undoable command. The tab listens for unit deletion
 * and for executed, undone and redone commands, removing series of a deleted unit and refreshing
 * names after rename commands. It writes itself to XML and reads itself back, and CheckArrays
 * rebuilds series when array sizes change. XYListener feeds values in, taking x from the engine's
 * current value of the x-axis variable.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using static Sumo.Support.Conversion.LanguageSupport;

#endregion

namespace Sumo.GUI.Charts.Timecharts
{
    internal class XYChartTab : OutputTab
    {
        public override bool IsRegistered { get { return Chart.IsRegistered; } }

        public override Image ITCPage_Icon => ImageCache.TimeChart;

        public XYChart Chart { get; private set; }

        public override void StartUpdate() { Chart.StartUpdate(); }

        public override void StopUpdate() { Chart.StopUpdate(); }

        public void Scale(double stopTime, string mode)
        {
            Chart.Scale(stopTime,mode);
        }

        public void BindData(OleDbDataReader reader, String column)
        {
            Chart.BindData(reader, column);
        }

        public void AddMeasuredData(InputDataTable table)
        {
            Chart.AddMeasuredData(table);
        }

        /// <summary>
        /// Only drags that carry a VariableItemsArgs payload are accepted.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                return true;
            }
            return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            VariableItemsArgs args = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
            if (args.Variables.Count <= 0)
                return;

            // Drop coordinates arrive in screen space and are converted to client space. A drop on
            // or below the XAxleY row sets the x-axis from the first variable only, and a drop
            // above it adds all variables as series.
            if (PointToClient(new Point(e.X, e.Y)).Y >= Chart.Chart.XAxleY)
            { 
                // Set xaxle
                Chart.SumoNameXAxle = args.Variables[0];
                // Axis values are converted from the variable's own unit to the system default
                // unit.
                Chart.Chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(Chart.SumoNameXAxle.ReferredVariable.Unit,"!!SystemDefault!!");
                Chart.Chart.Fast = false;
                Refresh();
            }
            else
            {
                // The addition goes through the undo manager, so it can be undone as one step.
                UndoManager.Instance.Execute(new CommandAddTimeChartParameters(_project, Chart, args.Variables));
            }
        }

        private void UnitDeleted(Object sender, ProcUnitArgs e)
        {
            // Matching lines are collected first and then removed by one command after the loop,
            // so the removal is a single undo step.
            List<TimeLine> rem = new List<TimeLine>();
            foreach (TimeLine tl in Chart.Chart.TimeLines)
            {
                // Lines with no Reference (measured data) are never removed by a unit deletion.
                if (tl.Reference != null && tl.Reference.OwnerUnit == e.Unit)
                {
                    rem.Add(tl);
                }
            }

            CommandRemoveTimeChartParameters clps = new CommandRemoveTimeChartParameters(_project,Chart, rem);
            UndoManager.Instance.Execute(clps);
        }

        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool refresh = false;
            foreach (TimeLine timeLine in Chart.Chart.TimeLines)
            {
                if (timeLine.Reference == null)
                    continue;

                // A series counts as renamed when its owner unit or owner connector is in the
                // command's affected lists.
                bool yaxle = DConv.ContainsRef(command.AffectedUnits, timeLine.Reference.OwnerUnit) 
                          || DConv.ContainsRef(command.AffectedConnectors, timeLine.Reference.OwnerConnector);

                if (yaxle)
                {
                    // The reference is rebuilt before the display name is recomputed with the
                    // line's array index.
                    timeLine.Reference.Reconstruct();
                    timeLine.FormattedName = timeLine.Reference.ComputeFormattedName(timeLine.ArrayIndex);
                    refresh = true;
                }
            }

            // The x-axis label is recomputed with index -1, but a change here alone does not set
            // refresh.
            if (DConv.ContainsRef(command.AffectedUnits, Chart.SumoNameXAxle.OwnerUnit)   
             || DConv.ContainsRef(command.AffectedConnectors, Chart.SumoNameXAxle.OwnerConnector))
            {
                Chart.SumoNameXAxle.Reconstruct();
                Chart.Chart.XAxle = Chart.SumoNameXAxle.ComputeFormattedName(-1);
            }
            if (refresh)
            {
                Chart.Chart.Fast = false;
                Refresh();
            }
        }

        public override void Reset()
        {
            // Only simulated lines are cleared; measured lines, which have no Reference, keep
            // their data.
            foreach (TimeLine timeLine in Chart.Chart.TimeLines)
            {
                if (timeLine.Reference == null)
                    continue;
                timeLine.Points.Clear();
            }
            Chart.Chart.Fast = false;
            // Reset may run off the UI thread, so in that case Refresh is marshalled onto the
            // control's thread with Invoke.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    Refresh();
                }));
            }
            else
            {
                Refresh();
            }
        }

        public override void RegisterListeners() { Chart.RegisterListeners(); }

        public override void UnregisterListeners() { Chart.UnregisterListeners(); }

        /// <summary>
        /// Writes an xycharttab element with name, id and color attributes, and nests the chart's
        /// XML inside it along with the project's saving path.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<xycharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(ITCPage_Color));                                                          
            sbuilder.Append(">\n");
            Chart.ObjectXML(sbuilder, tab, _project.GetSavingPath());
            sbuilder.Append(tab + "</xycharttab>\n");
        }

        /// <summary>
        /// The name attribute must be present, while id keeps the current Identifier and color
        /// falls back to "FFFFFF" when missing. The chart is read only when the node has exactly
        /// one child.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            Text = node.Attributes["name"].Value;
            Identifier = ProjectXmlHelper.ReadParamInt(node, "id", Identifier);
            ITCPage_Color = DConv.HexToColor(ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            
            if (node.ChildNodes.Count == 1)
            {
                XmlNode cNode = node.ChildNodes[0];
                Chart.FromXML(cNode);
            }
        }

        public override void CheckArrays(ProtoEngine engine)
        {
            Chart._modifyLock.Protect(() =>
            {
                List<TimeLine> tls = new List<TimeLine>();
                HashSet<String> parsed = new HashSet<string>();
                tls.AddRange(Chart.Chart.TimeLines);
                Chart.Clear();
                VariableItem ar  = null;
                foreach (TimeLine tl in tls)
                {
                    // ar holds the resized array whose new indices are still pending. They are
                    // appended as soon as a line for a different variable, or a measured line,
                    // follows.
                    if (ar != null)
                    {
                        if (tl.Reference == null || tl.Reference.ReferredVariable != ar.ReferredVariable)
                        {
                            int cs = ar.ReferredVariable.Sizes[0], os = ar.ReferredVariable.OldSizes[0];
                            for (int i = os; i < cs; i++)
                            {
                                Chart.AddSimulatedParameter(ar, i);
                            }
                            ar = null;
                        }
                    }
                    if (tl.Reference != null && tl.Reference.ReferredVariable != null)
                    {
                        if (tl.Reference.ReferredVariable.Type == CType_e.REALARRAY)
                        {
                            String parsedn = tl.Reference.ReferredVariable.FullName;

                            if (tl.Reference.ReferredVariable.GetSizeChanged())
                            {
                                if (tl.ArrayIndex < tl.Reference.ReferredVariable.Sizes[0])
                                {
                                    Chart.AddSimulatedParameter(tl.Reference, tl.ArrayIndex).ApplyStyle(tl);
                                }
                                // parsed ensures each resized array is extended only once. For
                                // lines A0, B, A1, A is extended before B, and A1 does not queue
                                // it again.
                                if (!parsed.Contains(parsedn))
                                {
                                    parsed.Add(parsedn);
                                    ar = tl.Reference;
                                }
                            }
                            else
                            {
                                Chart.AddSimulatedParameter(tl.Reference,tl.ArrayIndex).ApplyStyle(tl);
                            }
                        }
                        else
                        {
                            Chart.AddSimulatedParameter(tl.Reference, tl.ArrayIndex).ApplyStyle(tl);
                        }
                    }
                    else
                    {
                        // Lines without a referred variable are treated as measured data and
                        // re-added unchanged.
                        Chart.AddMeasuredLine(tl);
                    }
                }

                // Appends the pending indices when the resized array's lines were the last in the
                // list.
                if (ar != null)
                {
                    int cs = ar.ReferredVariable.Sizes[0], os = ar.ReferredVariable.OldSizes[0];
                    for (int i = os; i < cs; i++)
                    {
                        Chart.AddSimulatedParameter(ar, i);
                    }
                    ar = null;
                }
            });
        }

        protected override void Dispose(bool disposing)
        {   
            // Removes the three handlers registered in Init and the unit-delete handler, so the
            // undo manager and plant stop calling into a disposed tab.
            _project.Plant.UnitBeingDeleted.Unregister(new EventHandler<ProcUnitArgs>(UnitDeleted));
            UndoManager.Instance.Undone.Unregister(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));
            UndoManager.Instance.Redone.Unregister(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));
            UndoManager.Instance.Executed.Unregister(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fresh chart titled from the translation table, with double buffering switched
        /// on.
        /// </summary>
        public XYChartTab(BasicProject project, double stoptime) : base(project)
        {
            
            project.Plant.UnitBeingDeleted.RegisterProject(new EventHandler<ProcUnitArgs>(UnitDeleted));
            Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_XYCHART_TITLE"),new XYChart(project,stoptime));

            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// A null chart falls back to a new XYChart sized by stoptime.
        /// </summary>
        public XYChartTab(BasicProject project, String name, XYChart chart, double stoptime) : base(project)
        {
            project.Plant.UnitBeingDeleted.RegisterProject(new EventHandler<ProcUnitArgs>(UnitDeleted));
            if (chart != null)
            {
                Init(name, chart);                
            } 
            else 
            {
                Init(name, new XYChart(project, stoptime));
            }
        }

        /// <summary>
        /// The clone wraps a cloned chart and passes that chart's MaxX as its stop time.
        /// </summary>
        public override object Clone()
        {
            XYChart chart = (XYChart)Chart.Clone();
            return new XYChartTab(_project, Text, chart, chart.Chart.MaxX);
        }

        /// <summary>
        /// All three undo-manager events route to Instance_Executed. The chart takes the tab's
        /// Identifier and fills the tab.
        /// </summary>
        private void Init(string name, XYChart chart)
        {
            UndoManager.Instance.Executed.RegisterProject(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));
            UndoManager.Instance.Undone.RegisterProject(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));
            UndoManager.Instance.Redone.RegisterProject(new EventHandler<UndoableCommandEventArgs>(Instance_Executed));

            chart.Identifier = Identifier;
            this.Text = name;
            Chart = chart;
            Chart.Dock = DockStyle.Fill;
            this.Controls.Add(chart);
        }

        

        public override void UpdateFromEngine(ProtoEngine engine)
        {
            Chart.UpdateFromEngine(engine);
        }

        private void Instance_Executed(Object sender, UndoableCommandEventArgs e)
        {
            // Only commands that change names need handling here.
            if (e.Command is INameManipulatingCommand) RenameCommandHappened(e.Command as INameManipulatingCommand);
        }

    }

    /// <summary>
    /// Feeds one y variable into a TimeLine of an XYChart. Each point pairs the engine's current
    /// value of the x-axis variable with the incoming value.
    /// </summary>
    internal class XYListener : IVariablesListener
    {
        
        XYChart chart;
        TimeLine serie;
        public TimeLine Serie { get { return serie; } }
        double time = -1;
        private IAsyncResult _endinvoke;
        private ProtoEngine _engine;

        public XYListener(XYChart chart, TimeLine tl,ProtoEngine engine)
        {
            this.serie = tl;
            this.chart = chart;
            _engine = engine;
        }

        public void LoadSystemStateValue(double value)
        {


        }

        public void Empty()
        {
            if (_endinvoke != null)
            {
                chart.EndInvoke(_endinvoke);
                _endinvoke = null;
            }
            // Clearing is marshalled to the chart's thread whenever the caller is on another
            // thread.
            if (chart.InvokeRequired)
            {
                chart.Invoke(new MethodInvoker(() => { doEmpty(); }));
            }
            else
            {
                doEmpty();
            }
        }

        public void SetVariable(double time, double value)
        {
            // In dynamic mode a repeat of the last time is skipped; in other modes every call is
            // handled.
            if (time != this.time || _engine.RunningMode != "dynamic")
            {
                // The point is skipped when the engine has no variable with the x-axis name. The
                // stored time still advances, so a later call at that same time is also skipped in
                // dynamic mode.
                if (_engine.Core.Variables.ContainsKey(chart.SumoNameXAxle.FullName))
                    serie.Parent.AddDataPoint(serie, new PointD(_engine.GetCurrentValue(chart.SumoNameXAxle.FullName), value), false);
                this.time = time;
            }
        }
        public void SetVariable(double time, String value) { }
        void doEmpty() { serie.Points.Clear(); chart.Chart.Fast = false; time = -1; }

        public void DrawAllowedNow()
        {
            chart.Redraw = true;                
        }


        public Boolean GetAlways()
        {
            return true;
        }
    }
}
