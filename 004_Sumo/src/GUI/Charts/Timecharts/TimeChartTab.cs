/*
 * Hosts a TimeChart inside an output tab and keeps its plotted lines in step with the project. The
 * constructors subscribe to unit deletion on the plant, and Init subscribes to the undo manager's
 * executed, undone and redone events. Those handlers drop lines of deleted units and refresh the
 * names of renamed ones. Engine updates, scaling, listener registration and measured data are
 * forwarded to the chart. Dropped variables are added through undoable commands. XML save and load
 * wrap the chart's own serialization. CheckArrays rebuilds the line list after array variables
 * change size, and Dispose removes the handlers the constructors and Init registered.
 */
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Charts.Timecharts.Commands;
using Sumo.GUI.Charts.Timecharts.CustomCharts;


namespace Sumo.GUI.Charts.Timecharts
{
	internal class TimeChartTab : OutputTab
	{
        private TimeChart _chart;

        public TimeChart Chart { get { return _chart; } }
        public override bool IsRegistered { get { return _chart.IsRegistered; } }

        /// <summary>
        /// Returns the timeline Tab image
        /// </summary>        
        public override Image ITCPage_Icon { get { return ImageCache.TimeChart; } }
		//---------------------------------------------------------------------
		public TimeChartTab(BasicProject project, double stoptime): base(project)
		{
            // Registered before Init so that lines of a unit being deleted are removed from this
            // chart through an undoable command.
            project.Plant.UnitBeingDeleted.RegisterProject(UnitDeleted);

			Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_TIMECHART_TITLE"), new TimeChart(project, stoptime));
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }
		//---------------------------------------------------------------------
		public TimeChartTab(BasicProject project, string name, TimeChart chart, double stoptime) : base(project)
		{
            project.Plant.UnitBeingDeleted.RegisterProject(UnitDeleted);
			// A null chart falls back to a new empty TimeChart that runs up to the given stop
			// time.
			if (chart != null)
				Init(name, chart);
			else
				Init(name, new TimeChart(project, stoptime));

		}

		public override object Clone()
		{
            TimeChart tmp = (TimeChart)_chart.Clone();
            // The copied chart takes this tab's Identifier, so the clone carries the same
            // Identifier, and its stop time is read back from the chart's MaxX.
            tmp.Identifier = this.Identifier;
			return new TimeChartTab(_project, Text, tmp, tmp.Chart.MaxX);
		}

        //---------------------------------------------------------------------
        private void Init(string name, TimeChart chart)
        {
            // The same handler listens to execute, undo and redo, so a rename and its reversal
            // both update the formatted line names.
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
			
			Text = name;
			_chart = chart;
            // The chart shares the tab's Identifier so the two can be matched to each other.
            chart.Identifier = this.Identifier;

            _chart.Dock = DockStyle.Fill;
			Controls.Add(chart);

		}



        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Only commands that change names matter here; all other commands are ignored.
            if (e.Command is INameManipulatingCommand)
            {
                RenameCommandHappened(e.Command as INameManipulatingCommand);
            }
        }

        public override void UpdateFromEngine(Engine.ProtoEngine engine)
        {
            _chart.UpdateFromEngine(engine);
        }
        public override void StartUpdate()
        {
            _chart.StartUpdate();
        }
        public override void StopUpdate()
        {
            _chart.StopUpdate();
        }
        //---------------------------------------------------------------------
        public void Scale(double stopTime, string mode)
		{
			_chart.Scale(stopTime, mode);
		}
		//---------------------------------------------------------------------
		public void AddMeasuredData(InputDataTable table)
		{
			_chart.AddMeasuredData(table);
        }
        /// <summary>
        /// Resets all the curve points created via simulation.
        /// </summary>
        public override void Reset() 
        {
            // Only lines with a Reference come from simulation; lines without one hold measured
            // data and keep their points.
            foreach (var item in Chart.Chart.TimeLines) {
                if (item.Reference != null) {
                    item.Points.Clear();
                }

            }
            // Fast is cleared before repainting after the points change, as RenameCommandHappened
            // also does.
            Chart.Chart.Fast = false;

            // Reset may be called off the UI thread, so the repaint is marshalled through Invoke
            // and the method returns without a second Refresh.
            if (InvokeRequired) {
                this.Invoke(new MethodInvoker(() => {
                    this.Refresh();
                }));
                return;
            } 
            this.Refresh();
        }

        /// <summary>
        /// Returns if a DragEventArgs can be accepted to this object. Used for drag and drop.
        /// 
        /// </summary>
        /// <param name="e">The drag event</param>
        /// <returns>Is valid</returns>
        public override bool EnableDrop(DragEventArgs e)
        {
            // Only a VariableItemsArgs payload is accepted; any other drag data is refused.
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Executes the drop
        /// </summary>
        /// <param name="e">The drag event</param>
        public override void ExecuteDrop(DragEventArgs e)
        {
            VariableItemsArgs array = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));

            // An empty selection issues no command, so nothing empty is pushed onto the undo
            // stack.
            if (array.Variables.Count > 0)
            {
                UndoManager.Instance.Execute(new CommandAddTimeChartParameters(_project, _chart, array.Variables));
            }
        }

        /// <summary>
        /// If a unit is about to be deleted, check if it's not being plot in this timechart. If it is, automatically remove it from this one.
        /// </summary>
        private void UnitDeleted(object sender, ProcUnitArgs e)
        {
            // Matching lines are gathered first and removed by one command, so the chart's
            // TimeLines is not changed while it is being enumerated.
            List<TimeLine> removelist = new List<TimeLine>();
            foreach (TimeLine tmp in _chart.Chart.TimeLines)
            {
                // Measured lines have no Reference and are never removed by a unit deletion.
                if (tmp.Reference != null && tmp.Reference.OwnerUnit == e.Unit)
                {
                    removelist.Add(tmp);
                }
            }
            CommandRemoveTimeChartParameters command = new CommandRemoveTimeChartParameters(_project, _chart, removelist);
            UndoManager.Instance.Execute(command);
        }

        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool refresh = false;
            foreach (TimeLine tmp in _chart.Chart.TimeLines) {
                if (tmp.Reference != null) {
                    // A line is affected if the command names either its owning unit or its owning
                    // connector.
                    if (command.AffectedUnits.ContainsRef(tmp.Reference.OwnerUnit)
                        || command.AffectedConnectors.ContainsRef(tmp.Reference.OwnerConnector)) {
                        // The reference is rebuilt before the name is computed, so the new name
                        // uses the changed unit or connector name.
                        tmp.Reference.Reconstruct();
                        tmp.FormattedName = tmp.Reference.ComputeFormattedName(tmp.ArrayIndex);
                        refresh = true;
                    }
                }
            }
            if (refresh) {
                _chart.Chart.Fast = false;
                this.Refresh();
            }
        }


        /// <summary>
        /// Registers listeners needed by this tab.
        /// </summary>
        public override void RegisterListeners()
        {
            _chart.RegisterListeners();
        }

        /// <summary>
        /// Clears the listeners requested by this tab.
        /// </summary>
        public override void UnregisterListeners()
        {
            _chart.UnregisterListeners();  
        }

		public override void ObjectXML(IStringBuilder sbuilder, string tab)
		{
			sbuilder.Append(tab + "<timecharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", this.Identifier.ToString());
			// The tab colour is stored as hex and read back by FromXML, which defaults to FFFFFF.
			ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(ITCPage_Color));

            sbuilder.Append(">\n");
            // The chart writes its own XML inside the tab element, using the project's saving
            // path.
            _chart.ObjectXML(sbuilder, tab, _project.GetSavingPath());
			
            sbuilder.Append(tab + "</timecharttab>\n");		
		}
		//---------------------------------------------------------------------
		public override void FromXML(XmlNode node)
		{
            // The name attribute is read directly, so it must be present.
            Text = node.Attributes["name"].Value;

            ITCPage_Color = DConv.HexToColor(
                ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            // The current Identifier is the default when the file has no id attribute.
            Identifier = ProjectXmlHelper.ReadParamInt(node, "id", Identifier);

            // The chart is loaded only when the element has exactly one child node; otherwise the
            // chart is left as it was.
            if (node.ChildNodes.Count == 1) {
				XmlNode child = node.ChildNodes[0];
				_chart.FromXML(child);
			}
        }


        public override void CheckArrays(ProtoEngine engine) 
        {
            // The whole rebuild runs under the chart's modify lock, because the line list is
            // cleared and refilled.
            Chart._modifyLock.Protect(() => {
                //Copy the current parameters.
                List<TimeLine> resolved = new List<TimeLine>();
                HashSet<string> dealtwith = new HashSet<string>();
                resolved.AddRange(_chart.Chart.TimeLines);

                //Clear the chart...
                _chart.Clear();

                // Holds the array variable whose extra indices still need lines, until a line for
                // a different variable is reached.
                VariableItem handlesizechange = null;

                foreach (TimeLine time in resolved) {
                    // Example: array A grows from 3 to 5 with lines at indices 0, 1 and 2,
                    // followed by a line for B. The A lines are re-added, and on reaching B the
                    // loop adds indices 3 and 4 before B is processed.
                    if (handlesizechange != null) {
                        if (time.Reference == null || time.Reference.ReferredVariable != handlesizechange.ReferredVariable) {
                            // Only the first dimension is used; when the array shrinks, newsize is
                            // at most oldsize and this loop adds nothing.
                            int oldsize = handlesizechange.ReferredVariable.OldSizes[0];
                            int newsize = handlesizechange.ReferredVariable.Sizes[0];
                            for (int i = oldsize; i < newsize; i++) {
                                // Lines added for new indices get no ApplyStyle call, so they do
                                // not copy the style of an existing line.
                                _chart.AddSimulatedParameter(handlesizechange, i);
                            }
                            handlesizechange = null;
                        }
                    }

                    if (time.Reference != null && time.Reference.ReferredVariable != null) {
                        if (time.Reference.ReferredVariable.Type == CType_e.REALARRAY) {
                            string fullname = time.Reference.ReferredVariable.FullName;
                            if (time.Reference.ReferredVariable.GetSizeChanged()) {
                                // Lines whose index is beyond the new size are not added back,
                                // which drops them when an array shrinks.
                                if (time.ArrayIndex < time.Reference.ReferredVariable.Sizes[0]) {
                                    _chart.AddSimulatedParameter(time.Reference, time.ArrayIndex).ApplyStyle(time);
                                }
                                    // The fullname set ensures each variable's growth is handled
                                    // once, even if its lines are not next to each other.
                                    if (!dealtwith.Contains(fullname))
                                    {
                                    dealtwith.Add(fullname);
                                    handlesizechange = time.Reference;
                                }
                            } else {
                                _chart.AddSimulatedParameter(time.Reference, time.ArrayIndex).ApplyStyle(time);
                            }
                        } else {
                            _chart.AddSimulatedParameter(time.Reference, time.ArrayIndex).ApplyStyle(time);
                        }
                    } else {
                        // A line with no reference or no referred variable is put back as a
                        // measured line.
                        _chart.AddMeasuredLine(time);
                    }
                }

                // Handles a resized array whose lines come last, where no later line triggers the
                // flush above.
                if (handlesizechange != null) {
                    int oldsize = handlesizechange.ReferredVariable.OldSizes[0];
                    int newsize = handlesizechange.ReferredVariable.Sizes[0];
                    for (int i = oldsize; i < newsize; i++) {
                        _chart.AddSimulatedParameter(handlesizechange, i);
                    }
                    handlesizechange = null;
                }
            });
            
        }

        /// <summary>
        /// Unregisters the four handlers added by the constructors and Init, so the undo manager
        /// and plant no longer call back into a disposed tab.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UndoManager.Instance.Undone.Unregister(this.Instance_Executed);
            UndoManager.Instance.Redone.Unregister(this.Instance_Executed);
            UndoManager.Instance.Executed.Unregister(this.Instance_Executed);
            _project.Plant.UnitBeingDeleted.Unregister(this.UnitDeleted);
            base.Dispose(disposing);
        }


	}


}
