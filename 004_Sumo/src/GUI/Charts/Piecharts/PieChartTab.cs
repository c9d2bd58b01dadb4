/*
 * Hosts a pie chart container in an output tab and forwards engine updates, start and stop calls
 * and listener registration to it. Init subscribes to the plant's unit deletion event and to the
 * undo manager's executed, undone and redone events, and Dispose unsubscribes the same four
 * handlers. Deleting a unit removes its slices through an undoable command, and name-changing
 * commands refresh the labels of affected slices. CheckArrays rebuilds the slice list after array
 * variables change size, and ObjectXML and FromXML write and read the tab's name, colour and id
 * around the chart's own XML.
 */
using Sumo.Engine;
using Sumo.GUI.Charts.Piecharts.Commands;
using Sumo.GUI.Charts.Piecharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Charts.Piecharts
{
    internal class PieChartTab : OutputTab
    {
        public PieChartContainer Chart { get; private set; }

        public override bool IsRegistered => Chart.IsRegistered;

        public override Image ITCPage_Icon => ImageCache.PieChart;

        public PieChartTab(BasicProject project) : base(project)
        {
            // Only this constructor turns on double buffering; tabs built through the
            // three-argument constructor, including clones, do not.
            Init(LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_PIECHART_TITLE"), new PieChartContainer(project));
            DoubleBuffered = true;
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        public PieChartTab(BasicProject project, string name, PieChartContainer chart) : base(project)
        {
            // A null chart falls back to an empty container for the project, so Chart is set after
            // either branch.
            if (chart != null)
            {
                Init(name, chart);
            }
            else
            {
                Init(name, new PieChartContainer(project));
            }
        }

        public override object Clone()
        {
            // The new tab gets the same project and title and subscribes its own handlers through
            // Init.
            var cl = (PieChartContainer)Chart.Clone();
            return new PieChartTab(_project, Text, cl);
        }

        private void Init(string name, PieChartContainer chart)
        {
            // These handlers are registered per project and removed in Dispose.
            _project.Plant.UnitBeingDeleted.RegisterProject(UnitDeleted);
            Text = name;
            Chart = chart;
            Chart.Dock = DockStyle.Fill;
            Controls.Add(chart as Control);

            // One handler serves all three events, so slice labels are recomputed when a rename is
            // undone or redone as well as when it first runs.
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
        }

        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Every other command type is ignored here.
            if (e.Command is INameManipulatingCommand command)
            {
                RenameCommandHappened(e.Command as INameManipulatingCommand);
                return;
            }
        }

        public override void UpdateFromEngine(ProtoEngine engine)
        {
            Chart.UpdateFromEngine(engine);
        }

        public override void StartUpdate()
        {
            Chart.StartUpdate();
        }

        public override void StopUpdate()
        {
            Chart.StopUpdate();
        }

        public override void Reset()
        {
            // Only slices bound to a variable reference are zeroed; slices without a reference
            // keep their value.
            foreach (var d in Chart.Chart.Data)
            {
                if (d.Reference != null)
                {
                    d.Value = 0;
                }
            }

            // Reset can be reached from a thread other than the UI thread, so the repaint is
            // marshalled with a blocking Invoke.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { Refresh(); }));

            }
            else
            {
                Refresh();
            }
        }

        public override bool EnableDrop
        (DragEventArgs e)
        {
            // Only variable item payloads are accepted, so other drags show no drop target.
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
                return true;

            return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            var args = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
            // An empty drop adds nothing to the undo history.
            if (args.Variables.Count > 0)
            {
                UndoManager.Instance.Execute(new CommandAddPieChartParameters(_project, Chart, args.Variables));
                Refresh();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handlers are unregistered whatever the value of disposing.
            _project.Plant.UnitBeingDeleted.Unregister(UnitDeleted);
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            base.Dispose(disposing);
        }

        private void UnitDeleted(object sender, ProcUnitArgs e)
        {
            // Matching slices are collected first and removed by one command, so deleting a unit
            // is a single undo step. The command runs even when no slice matched.
            var cbdatatodelete = new System.Collections.Generic.List<PieData>();
            foreach (var cbdata in Chart.Chart.Data)
            {
                if (cbdata.Reference != null && cbdata.Reference.OwnerUnit == e.Unit)
                {
                    cbdatatodelete.Add(cbdata);
                }
            }
            var unitcommand = new CommandRemovePieChartParameters(_project, Chart, cbdatatodelete);
            UndoManager.Instance.Execute(unitcommand);
        }

        private void RenameCommandHappened(INameManipulatingCommand command)
        {

            var m1 = false;
            foreach (var d in Chart.Chart.Data)
            {
                // A slice counts as affected when its owner unit is among the command's affected
                // units or its owner connector is among the affected connectors.
                if (d.Reference != null &&
                    (
                        DConv.ContainsRef(command.AffectedUnits, d.Reference.OwnerUnit)
                        ||
                        DConv.ContainsRef(command.AffectedConnectors, d.Reference.OwnerConnector)
                    )
                )
                {
                    // The reference is rebuilt before the name is formatted, so the label picks up
                    // the new unit or connector name with the slice's array index.
                    d.Reference.Reconstruct();
                    d.FormattedName = d.Reference.ComputeFormattedName(d.ArrayIndex);
                    m1 = true;
                    continue;
                }
            }

            // Nothing is repainted unless at least one slice changed.
            if (m1)
            {
                Refresh();
            }
        }

        public override void RegisterListeners()
        {
            Chart.RegisterListeners();
        }

        public override void UnregisterListeners()
        {
            Chart.UnregisterListeners();
        }

        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // Produces <piecharttab name=".." color=".." id=".."> followed by the chart's own XML
            // at the same indent, then the closing tag.
            sbuilder.Append(tab + "<piecharttab");

            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(ITCPage_Color));
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());

            sbuilder.Append(">\n");

            Chart.ObjectXML(sbuilder, tab);

            sbuilder.Append(tab + "</piecharttab>\n");
        }

        public override void FromXML(XmlNode node)
        {
            // The name attribute must exist. A missing colour becomes FFFFFF, and a missing id
            // keeps the current Identifier.
            Text = node.Attributes["name"].Value;
            ITCPage_Color = DConv.HexToColor(ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            Identifier = ProjectXmlHelper.ReadParamInt(node, "id", Identifier);
            // The chart is read only when there is exactly one child node; otherwise the chart
            // stays as it is.
            if (node.ChildNodes.Count == 1)
            {
                var n = node.ChildNodes[0];
                Chart.FromXML(n);
            }
        }

        public override void CheckArrays(ProtoEngine engine)
        {
            // The lock is held while the chart is cleared and refilled. Each slice is re-added
            // with its old style, and slices with no reference or no referred variable are
            // dropped. For a resized real array only the first dimension counts: shrinking from 5
            // to 3 keeps indices 0 to 2, and growing from 3 to 5 appends indices 3 and 4 after
            // that variable's existing slices.
            Chart._modifyLock.Protect(() =>
            {
                var newData = new System.Collections.Generic.List<PieData>();
                var sizechangedvars = new System.Collections.Generic.HashSet<string>();
                newData.AddRange(Chart.Chart.Data);
                Chart.Clear();
                VariableItem sizevariable = null;
                Chart.Styler.Reset();
                foreach (var type in newData)
                {
                    // A pending growth is flushed when the current slice belongs to another
                    // variable or has none. This keeps the new elements next to their variable's
                    // run of slices.
                    if (sizevariable != null)
                    {
                        if (type.Reference == null || type.Reference.ReferredVariable != sizevariable.ReferredVariable)
                        {
                            var newsize = sizevariable.ReferredVariable.Sizes[0];
                            var oldsize = sizevariable.ReferredVariable.OldSizes[0];
                            // When the array has shrunk, the old size is not below the new one and
                            // this loop adds nothing. Appended slices get the default style
                            // because ApplyStyle is not called.
                            for (var i = oldsize; i < newsize; ++i)
                            {
                                Chart.AddSimulatedParameter(sizevariable, i, 0);
                            }
                            sizevariable = null;
                        }
                    }

                    if (type.Reference != null)
                    {
                        if (type.Reference.ReferredVariable != null)
                        {
                            if (type.Reference.ReferredVariable.Type == CType_e.REALARRAY)
                            {
                                var fullname = type.Reference.ReferredVariable.FullName;

                                if (type.Reference.ReferredVariable.GetSizeChanged())
                                {
                                    // Elements at or past the new size are dropped.
                                    if (type.ArrayIndex < type.Reference.ReferredVariable.Sizes[0])
                                    {
                                        Chart.AddSimulatedParameter(type.Reference, type.ArrayIndex, 0).ApplyStyle(type);
                                    }
                                    // Growth is scheduled once per variable full name, so several
                                    // slices of one array add the new elements only once.
                                    if (!sizechangedvars.Contains(fullname))
                                    {
                                        sizechangedvars.Add(fullname);
                                        sizevariable = type.Reference;
                                    }
                                }
                                else
                                {
                                    Chart.AddSimulatedParameter(type.Reference, type.ArrayIndex, 0).ApplyStyle(type);
                                }
                            }
                            else
                            {
                                Chart.AddSimulatedParameter(type.Reference, type.ArrayIndex, 0).ApplyStyle(type);
                            }
                        }
                    }
                }
                // This flushes a growth left pending when the last slices belonged to the resized
                // array.
                if (sizevariable != null)
                {
                    var newsize = sizevariable.ReferredVariable.Sizes[0];
                    var oldsize = sizevariable.ReferredVariable.OldSizes[0];
                    for (var i = oldsize; i < newsize; ++i)
                    {
                        Chart.AddSimulatedParameter(sizevariable, i, 0);
                    }
                    sizevariable = null;
                }
            });
        }
    }
}
