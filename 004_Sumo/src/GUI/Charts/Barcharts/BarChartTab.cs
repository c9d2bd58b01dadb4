/*
 * Hosts a bar chart whose rows and columns are bound to variable references, and keeps it in step
 * with the project, the engine and the undo history. Init subscribes to the table's unit-deletion
 * event and to the undo manager's executed, undone and redone events, and Dispose removes those
 * same subscriptions. Drops and unit deletions change the chart through undoable commands, while
 * rename commands only recompute column names. UpdateFromEngine and CheckArrays run under the
 * chart's modify lock; they refresh references and rebuild array columns when array sizes change.
 * Serialization writes a barcharttab element around the chart's own XML, and Clone copies a tab
 * through that XML.
 */
using Sumo.GUI.Charts.Barcharts.Commands;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Engine;
using Sumo.Support;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.Barcharts
{
    internal class BarChartTab : OutputTab
    {
        /// <summary>
        /// Supplies the project for the add commands and the unit-deletion event, and is kept so
        /// Dispose can unregister from that event.
        /// </summary>
        private WorkingTable _table;
        private BarChartContainer _chart;

        public BarChartContainer Chart
        {
            get { return _chart; }
        }

        public override bool IsRegistered => _chart.IsRegistered;

        public override Image ITCPage_Icon => ImageCache.BarChart;

        /// <summary>
        /// Builds a new container for the engine and table and uses the translated bar chart title
        /// as the tab text.
        /// </summary>
        public BarChartTab(WorkingTable table, ProtoEngine engine) : base(table.Project)
        {
            Init(table, LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_BARCHART_TITLE"), new BarChartContainer(engine, table));
        }

        /// <summary>
        /// Wraps a container that already exists under the given name instead of building a new
        /// one.
        /// </summary>
        public BarChartTab(WorkingTable table, string name, BarChartContainer chart) : base(table.Project)
        {
            Init(table, name, chart);
        }

        /// <summary>
        /// Builds a fresh tab for the project's plant and engine, loads this tab's XML into it,
        /// then copies the cell values across. The copy's identifier is saved first because FromXML
        /// reads the id attribute and would give the copy this tab's id. The cell loop pairs
        /// columns and rows by position, so it relies on the loaded copy listing them in the same
        /// order.
        /// </summary>
        public override object Clone()
        {
            BarChartTab ret = new BarChartTab(_project.Plant, _project.Engine);
            IStringBuilder builder = new StringBuilderWrap();
            int id = ret.Identifier;
            ObjectXML(builder, "");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(builder.ToString());
            // The parsed document's first child is the barcharttab element written by ObjectXML.
            ret.FromXML(doc.ChildNodes[0]);
            for (int i = 0; i < _chart.Chart.Columns.Count; i++)
            {
                for (int j = 0; j < _chart.Chart.Rows.Count; j++)
                {
                    ret._chart.Chart.Rows[j].Cells[ret._chart.Chart.Columns[i]] = _chart.Chart.Rows[j].Cells[_chart.Chart.Columns[i]];
                }
            }
            // Restores the copy's own identifier after FromXML overwrote it.
            ret.Identifier = id;
            return ret;
        }
        
        /// <summary>
        /// Docks the chart to fill the tab. One handler serves all three undo manager events, so
        /// column names are recomputed whether a naming command runs, is undone or is redone.
        /// </summary>
        private void Init(WorkingTable table, string name, BarChartContainer chart)
        {
            table.UnitBeingDeleted.RegisterProject(UnitDeleted);
            _table = table;
            this.Text = name;
            _chart = chart;
            _chart.Dock = DockStyle.Fill;
            this.Controls.Add(chart);

            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
        }

        /// <summary>
        /// Commands that do not manipulate names are ignored.
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if (e.Command is INameManipulatingCommand)
            {
                RenameCommandHappened(e.Command as INameManipulatingCommand);
            }
        }

        /// <summary>
        /// Sets to zero only those cells whose row and column both have a reference; any other cell
        /// keeps its value. The refresh is marshalled onto the control's thread when Reset is
        /// called from another thread.
        /// </summary>
        public override void Reset()
        {
            foreach (HistoRow row in Chart.Rows.Values)
            {
                // The keys are copied first because assigning into row.Cells while enumerating its
                // Keys collection would invalidate the enumerator.
                List<HistoColumn> temp = new List<HistoColumn>();
                temp.AddRange(row.Cells.Keys);
                foreach (HistoColumn column in temp)
                {
                    if (row.Reference != null && column.Reference != null)
                    {
                        row.Cells[column] = 0;
                    }
                }
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => this.Refresh()));
            }
            else
            {
                this.Refresh();
            }
        }
        
        /// <summary>
        /// Accepts a drop only if it carries variable items or a drawing-board object; ExecuteDrop
        /// handles the same two kinds.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))
                || e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each kind of drop runs as an undoable command. A variable drop with an empty list does
        /// nothing, not even a refresh, and only a non-empty one switches Fast off.
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs item = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                if (item.Variables.Count > 0)
                {
                    UndoManager.Instance.Execute(new CommandAddBarChartParameters(_table.Project, _chart, item.Variables));
                    Chart.Chart.Fast = false;
                    this.Refresh();
                    return;
                }
            }
            else if(e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                DropDrawingboardObjectArgs arg = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                UndoManager.Instance.Execute(new CommandAddBarChartUnits(_table.Project, _chart, arg));
                this.Refresh();
            }
        }

        
        /// <summary>
        /// Gathers every column whose reference belongs to the deleted unit and removes them all in
        /// one command, so a single undo restores them together. When no column matches, nothing is
        /// executed and nothing goes on the undo stack.
        /// </summary>
        private void UnitDeleted(object sender, ProcUnitArgs e)
        {
            List<HistoColumn> c = new List<HistoColumn>();
            foreach (HistoColumn column in _chart.Chart.Columns)
            {
                if (column.Reference != null && column.Reference.OwnerUnit == e.Unit)
                {
                    c.Add(column);
                }
            }
            if (c.Count > 0)
            {
                UndoManager.Instance.Execute(new CommandRemoveBarChartColumn(_project, _chart, c));
            }
        }

        /// <summary>
        /// A referenced column is affected when its owner unit or owner connector is among the
        /// command's affected objects. Its reference is reconstructed and its name is recomputed
        /// from its array index. The tab refreshes once at the end, and only if some name changed.
        /// </summary>
        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool refresh = false;
            foreach (HistoColumn col in _chart.Chart.Columns)
            {
                if (col.Reference == null)
                {
                    continue;
                }
                if (DConv.ContainsRef(command.AffectedUnits, col.Reference.OwnerUnit) || DConv.ContainsRef(command.AffectedConnectors, col.Reference.OwnerConnector))
                {
                    col.Reference.Reconstruct();
                    string name = col.Reference.ComputeColumnName(col.ArrayIndex);
                    col.Name = name;
                    refresh = true;
                }
            }
            if (refresh)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Under the modify lock, updates every referenced column and renames it from its
        /// reference, then updates the row references. Rows are renamed after this step.
        /// </summary>
        public override void UpdateFromEngine(ProtoEngine engine)
        {
            Chart._modifyLock.Protect(() =>
            {
                foreach (HistoColumn column in _chart.Chart.Columns)
                {
                    if (column.Reference != null)
                    {
                        column.Reference.UpdateFromEngine(engine);
                        column.Name = column.Reference.ComputeColumnName(column.ArrayIndex);
                    }
                }
                foreach (HistoRow row in _chart.Chart.Rows)
                {
                    if (row.Reference != null)
                    {
                        row.Reference.UpdateFromEngine(engine);
                        string rowSymbol = row.Reference.Symbol;
                        // If the row's full name is not an engine variable, the row symbol is
                        // tried in each referenced column's namespace in turn, and the first one
                        // that exists is kept. Example: with columns in namespaces N1 and N2 it
                        // tries N1 plus the symbol, then N2 plus the symbol. If neither exists,
                        // the row keeps the last candidate tried. If no column has a reference,
                        // the row is left unchanged.
                        if (!engine.Core.Variables.ContainsKey(row.Reference.FullName))
                        {
                            foreach (HistoColumn column in _chart.Chart.Columns)
                            {
                                if (column.Reference != null)
                                {
                                    row.Reference = VariableItem.Create(engine, _project.Plant, column.Reference.NameSpace + rowSymbol);
                                    if (engine.Core.Variables.ContainsKey(row.Reference.FullName))
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    // Rows without a reference keep their current name.
                    if (row.Reference != null)
                    {
                        // Rows are named by the bare symbol, not by the namespaced full name.
                        row.Name = row.Reference.Symbol;
                    }
                }
                // The refresh runs inside the lock and is marshalled onto the control's thread
                // when needed.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => this.Refresh()));
                }
                else
                {
                    this.Refresh();
                }
            });
                
        }

        public override void RegisterListeners()
        {
            _chart.RegisterListeners();
        }

        public override void UnregisterListeners()
        {
            _chart.UnregisterListeners();
        }

        /// <summary>
        /// Writes name, id and color as attributes, then nests the chart's XML at the same indent;
        /// FromXML reads these same attributes back.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<barcharttab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(ITCPage_Color));
            sbuilder.Append(">\n");
            _chart.ObjectXML(sbuilder, tab);
            sbuilder.Append(tab + "</barcharttab>\n");
        }

        /// <summary>
        /// The name attribute must be present. Color falls back to FFFFFF and id falls back to the
        /// current identifier. The chart is loaded only when the element has exactly one child;
        /// otherwise it keeps its current state.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            Text = node.Attributes["name"].Value;
            ITCPage_Color = DConv.HexToColor(ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            Identifier = ProjectXmlHelper.ReadParamInt(node, "id", Identifier);
            if (node.ChildNodes.Count == 1)
            {
                XmlNode child = node.ChildNodes[0];
                _chart.FromXML(child);
            }
        }

        public override void StartUpdate()
        {
        }

        /// <summary>
        /// Asks the chart for a refresh only when redrawing is enabled and the chart is visible.
        /// </summary>
        public override void StopUpdate()
        {
            if (_chart.Redraw && _chart.Visible)
            {
                _chart.PleaseRefresh();
            }
        }

        /// <summary>
        /// Takes a copy of the columns, clears the chart's list and re-adds the columns in their
        /// original order, resizing array columns to match the engine. A first pass records, for
        /// each reference, the largest first-dimension size among REALARRAY row variables in its
        /// namespace, and the index ranges that grew. A second pass drops array columns at or past
        /// that size and appends new columns after each reference's last surviving column. Example:
        /// an array shrinking from 5 to 3 keeps indices 0 to 2 and drops 3 and 4.
        /// </summary>
        public override void CheckArrays(ProtoEngine engine)
        {
            Chart._modifyLock.Protect(() =>
            {
                List<HistoColumn> cols = new List<HistoColumn>();
                cols.AddRange(_chart.Chart.Columns);
                _chart.Chart.Columns.Clear();

                Dictionary<VariableItem, KeyValuePair<int, int>> requestedColumns = new Dictionary<VariableItem, KeyValuePair<int, int>>();
                Dictionary<VariableItem, int> maxIndices = new Dictionary<VariableItem, int>();

                // Merges repeated requests for one reference into the widest range, since every
                // column and row of that reference can report the same change. Example: requests
                // (2, 4) then (3, 6) leave (2, 6).
                void RequestColumns(VariableItem reference, int min, int max)
                {
                    if (!requestedColumns.ContainsKey(reference))
                    {
                        requestedColumns.Add(reference, new KeyValuePair<int, int>(min, max));
                        return;
                    }
                    KeyValuePair<int, int> old = requestedColumns[reference];
                    requestedColumns[reference] = new KeyValuePair<int, int>(Math.Min(min, old.Key), Math.Max(max, old.Value));
                }

                void AddPendingColumns(VariableItem reference, int lastIndex)
                {
                    // The loop starts at the larger of the index after the highest one already seen
                    // and the old size, so no existing index is added twice. Example: pendingIndex 2
                    // with range [3, 5) adds indices 3 and 4.
                    for (int i = Math.Max(lastIndex + 1, requestedColumns[reference].Key); i < requestedColumns[reference].Value; i++)
                    {
                        // New columns get names computed from the reference and their index.
                        Chart.AddColumn(reference.ComputeColumnName(i), reference, i);
                    }
                    // The request is removed so it cannot be flushed a second time.
                    requestedColumns.Remove(reference);
                }

                foreach (HistoColumn column in cols)
                {
                    if (column.Reference != null)
                    {
                        int maxIndex = 0;
                        string ns = column.Reference.NameSpace;
                        if (column.ArrayIndex >= 0)
                        {
                            foreach (HistoRow row in _chart.Chart.Rows)
                            {
                                if (row.Reference != null)
                                {
                                    string symbol = ns + row.Reference.Symbol;
                                    if (engine.Core.Variables.ContainsKey(symbol))
                                    {
                                        Variable v = engine.Core.Variables[symbol];
                                        if (v.Type == CType_e.REALARRAY)
                                        {
                                            if (v.GetSizeChanged())
                                            {
                                                RequestColumns(column.Reference, v.OldSizes[0], v.Sizes[0]);
                                            }
                                            maxIndex = Math.Max(maxIndex, v.Sizes[0]);
                                        }
                                    }
                                }
                            }
                        }
                        // Columns with a negative array index keep 0 here, so the index test in
                        // the second pass still re-adds them.
                        maxIndices[column.Reference] = maxIndex;
                    }
                }

                VariableItem pending = null;
                string pendingName = "";
                int pendingIndex = 0;

                foreach (HistoColumn column in cols)
                {
                    // The pending run is flushed when the next column is not an array column or
                    // its base name, computed with index -1, differs from the pending one.
                    if (pending != null && pending != column.Reference)
                    {
                        if (column.ArrayIndex < 0 || pendingName != column.Reference.ComputeColumnName(-1))
                        {
                            AddPendingColumns(pending, pendingIndex);
                            pending = null;
                        }
                    }

                    if (column.Reference == null)
                    {
                        Chart.AddColumn(column);
                    }
                    else
                    {
                        if (column.ArrayIndex >= 0 && requestedColumns.ContainsKey(column.Reference))
                        {
                            // pendingIndex starts over for each new reference and only grows
                            // within that reference's run.
                            pendingIndex = pending == column.Reference ? Math.Max(pendingIndex, column.ArrayIndex) : column.ArrayIndex;
                            pending = column.Reference;
                            pendingName = column.Reference.ComputeColumnName(-1);
                        }

                        if (column.ArrayIndex < maxIndices[column.Reference])
                        {
                            Chart.AddColumn(column);
                        }
                        else
                        {
                            // Columns past the new size are not re-added, and their cells are
                            // removed from every row.
                            foreach (HistoRow row in _chart.Chart.Rows)
                            {
                                row.Cells.Remove(column);
                            }
                        }
                    }
                }

                // The last run has no following column to trigger a flush, so it is flushed here.
                if (pending != null)
                {
                    AddPendingColumns(pending, pendingIndex);
                }
            });
        }
        /// <summary>
        /// Rebuilds the column list in a simpler way. When any row variable of an array column has
        /// changed size, the first such column of that reference is replaced by a fresh run of
        /// indices 0 to maxIndex - 1. The set hs, keyed by full name, makes the run be added only
        /// once. Every old column of that reference is then dropped and its cells removed. Columns
        /// with no size change, and columns without a reference, are re-added unchanged.
        /// </summary>
        public void CheckArraysO(ProtoEngine engine)
        {
            Chart._modifyLock.Protect(() =>
            {
                HashSet<string> hs = new HashSet<string>();

                List<HistoColumn> cols = new List<HistoColumn>();
                cols.AddRange(_chart.Chart.Columns);
                _chart.Chart.Columns.Clear();
                foreach (HistoColumn column in cols)
                {
                    if (column.Reference != null)
                    {
                        string ns = column.Reference.NameSpace;
                        if (column.ArrayIndex >= 0)
                        {
                            bool changedArray = false;
                            int maxIndex = 0;
                            foreach (HistoRow row in _chart.Chart.Rows)
                            {
                                if (row.Reference != null)
                                {
                                    string symbol = ns + row.Reference.Symbol;
                                    if (engine.Core.Variables.ContainsKey(symbol))
                                    {
                                        Variable v = engine.Core.Variables[symbol];
                                        if (v.Type == CType_e.REALARRAY)
                                        {
                                            changedArray |= v.GetSizeChanged();
                                            if (maxIndex < v.Sizes[0])
                                            {
                                                maxIndex = v.Sizes[0];
                                            }
                                        }
                                    }
                                }
                            }
                            if (changedArray)
                            {
                                if (!hs.Contains(column.Reference.FullName))
                                {
                                    hs.Add(column.Reference.FullName);
                                    for (int i = 0; i < maxIndex; i++)
                                    {
                                        _chart.AddColumn(column.Reference.ComputeColumnName(i), column.Reference, i);
                                    }
                                }
                                foreach (HistoRow row in _chart.Chart.Rows)
                                {
                                    row.Cells.Remove(column);
                                }
                                continue;
                            }
                        }
                        _chart.AddColumn(column);
                    }
                    else
                    {
                        _chart.AddColumn(column);
                    }
                }
            });
        }

        /// <summary>
        /// Removes the four subscriptions made in Init before the base class disposes the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            _table.UnitBeingDeleted.Unregister(UnitDeleted);
            base.Dispose(disposing);
        }
    }
}
