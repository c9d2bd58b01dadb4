/*
 * Hosts a table chart as an output tab. It builds the TableContainer, saves and restores it as
 * XML, and turns dropped variables or drawing-board objects into undoable commands. Handlers
 * registered in Init on unit deletion and on undo-manager execute, undo and redo drop the columns
 * of deleted units and retitle columns after renames; Dispose removes the same handlers.
 * CheckArrays rebuilds the column list when array variables change size, adding or dropping
 * per-element columns. StopUpdate repaints only after a cell listener has flagged the container
 * for redraw.
 */
using System;
using System.Collections.Generic;
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using System.Xml;
using Sumo.Support;
using System.Windows.Forms;
using Sumo.GUI.Charts.Tables.Commands;
using Sumo.GUI;
using Sumo.SumoExport;

namespace Sumo.GUI.Charts.Tables
{
	internal class TableTab : OutputTab
	{
        private WorkingTable _table;
        private TableContainer _chart;

        public TableContainer Chart => _chart;
        private ProtoEngine _engine;
        public override bool IsRegistered { get { return _chart.IsRegistered; } }
        public override System.Drawing.Image ITCPage_Icon => ImageCache.Table;


        /// <summary>
        /// The tab title is the translated table label, and Init wires the model and undo events
        /// before the container is added.
        /// </summary>
        public TableTab(WorkingTable table, ProtoEngine engine)
            : base(table.Project)
		{
            _engine = engine;
            Init(table, LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_TABLE_TITLE"), new TableContainer(table.Project));
        }

        /// <summary>
        /// Copies by round-tripping through XML: this tab is serialized, parsed and loaded into a
        /// fresh tab on the same table and engine. The identifier is then set again, and the
        /// clone's chart receives a system-state-loaded notification.
        /// </summary>
        public override object Clone()
        {
            IStringBuilder builder = new StringBuilderWrap();
            TableTab clone = new TableTab(_table, _engine);
            int id = Identifier;

            ObjectXML(builder, "");
            XmlDocument document = new XmlDocument();
            document.LoadXml(builder.ToString());
            // ChildNodes[0] is the tabletab element written by ObjectXML.
            clone.FromXML(document.ChildNodes[0]);
            clone.Identifier = id;
            clone._chart.Engine_SystemStateLoaded(this, new StringEventArgs("tabletab clone"));
            return clone;
        }


        /// <summary>
        /// Every handler registered here is unregistered in Dispose, and the chart is docked to
        /// fill the tab.
        /// </summary>
        private void Init(WorkingTable table, string name, TableContainer chart)
        {
            table.UnitBeingDeleted.RegisterProject(UnitDeleted);
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
            _table = table;
            Text = name;
            _chart = chart;
            _chart.Dock = DockStyle.Fill;
            Controls.Add(chart);
        }


        /// <summary>
        /// Executed, undone and redone all route here, so a rename is reapplied in each direction.
        /// </summary>
        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if (e.Command is INameManipulatingCommand)
            {
                RenameCommandHappened(e.Command as INameManipulatingCommand);
            }
        }

        public override void UpdateFromEngine(ProtoEngine engine)
        {
            _chart.UpdateFromEngine(engine);
        }

        public override bool EnableDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)) || e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                return true;
            }
            return false;
        }

        public override void ExecuteDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs)))
            {
                VariableItemsArgs args = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                // An empty variable list adds nothing and puts no command through the undo
                // manager.
                if (args.Variables.Count > 0)
                {
                    UndoManager.Instance.Execute(new CommandAddTableParameters(_table.Project, this, args));
                }
            }
            else if (e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
            {
                DropDrawingboardObjectArgs args = (DropDrawingboardObjectArgs)e.Data.GetData(typeof(DropDrawingboardObjectArgs));
                // Units are added through the container itself, whereas parameters go through this
                // tab.
                UndoManager.Instance.Execute(new CommandAddTableUnits(_table.Project, _chart, args));
            }
        }

        /// <summary>
        /// Keeps every column that has no reference or whose reference belongs to another unit,
        /// then replaces the chart's columns with that list.
        /// </summary>
        private void UnitDeleted(object sender, ProcUnitArgs e)
        {
            List<ColumnDescriptor> tmp = new List<ColumnDescriptor>();
            //vyhledání odpovídajících sloupců
            ICommand cmd = new ColumnsReorderedCommand(_project, _chart);
            foreach (ColumnDescriptor col in _chart.Columns)
            {
                if (col.Reference == null || col.Reference.OwnerUnit != e.Unit)
                {
                    tmp.Add(col);
                }
            }
            _chart.Columns.Clear();
            _chart.Columns.AddRange(tmp);
            //nejprve ulez, jinak null zpusobi pad pri serializaci
            UndoManager.Instance.Execute(cmd);
            _chart.RefreshColumns();
        }

        /// <summary>
        /// A column is retitled when its owner unit or owner connector is among the command's
        /// affected items. The reference is rebuilt before the name is recomputed with the column's
        /// array index. The chart refreshes once, and only if something changed.
        /// </summary>
        private void RenameCommandHappened(INameManipulatingCommand command)
        {
            bool changed = false;
            foreach (ColumnDescriptor col in _chart.Columns)
            {
                if (col.Reference != null)
                {
                    if ((DConv.ContainsRef(command.AffectedUnits, col.Reference.OwnerUnit)) ||
                        (DConv.ContainsRef(command.AffectedConnectors, col.Reference.OwnerConnector)))
                    {
                        col.Reference.Reconstruct();
                        string newName = col.Reference.ComputeColumnName(col.ArrayIndex);
                        col.SetTitle(newName);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                _chart.RefreshColumns();
            }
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
        /// Writes a tabletab element with name, id and a colour converted by ColorToHex3, with the
        /// chart's XML nested inside.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab + "<tabletab");

            ProjectXmlHelper.AddXmlParam(sbuilder, "name", (Text));
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(ITCPage_Color));
            sbuilder.Append(">\n");

            _chart.ObjectXML(sbuilder, tab);

            sbuilder.Append(tab + "</tabletab>\n");
        }

        /// <summary>
        /// The name attribute must be present, id keeps its current value when missing, and colour
        /// falls back to FFFFFF. The chart is read only when the element has exactly one child.
        /// </summary>
        public override void FromXML(XmlNode node)
        {
            Text = node.Attributes["name"].Value;
            Identifier = ProjectXmlHelper.ReadParamInt(node, "id", Identifier);
            ITCPage_Color = DConv.HexToColor(ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            if (node.ChildNodes.Count == 1)
            {
                XmlNode child = node.ChildNodes[0];
                _chart.FromXML(child,_project.Plant);
            }
        }

        /// <summary>
        /// Redraw is set by TableChartVariableListener.DrawAllowedNow, and a hidden chart is not
        /// refreshed even when flagged.
        /// </summary>
        public override void StopUpdate()
        {
            if (_chart.Redraw && _chart.Visible)
            {                
                _chart.PleaseRefresh();
            }
        }

        public override void StartUpdate()
        {
        }

        /// <summary>
        /// Sets every referenced cell of each variable row to NumOfTypes, the same no-value type
        /// Empty uses, then repaints on the control's thread. Rows without a variable and
        /// unreferenced columns keep their contents.
        /// </summary>
        public override void Reset()
        {
            foreach (OutputRow row in Chart.Rows)
            {
                List<ColumnDescriptor> list = new List<ColumnDescriptor>();
                list.AddRange(row.Cells.Keys);
                foreach (ColumnDescriptor column in list)
                {
                    if (row.Variable != null && column.Reference != null)
                    {
                        row.Cells[column].Type = CType_e.NumOfTypes;
                    }
                }
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => this.Refresh()));
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the column list under the chart's modify lock. A first pass records, per column
        /// reference, the largest current size of the matching real-array variables across rows.
        /// For arrays whose size changed, it also records the merged old-to-new size range. A
        /// second pass re-adds columns in their old order and drops element columns whose index is
        /// no longer below that size. It also appends new element columns after each array's last
        /// kept column.
        /// </summary>
        public override void CheckArrays(ProtoEngine engine)
        {
            Chart._modifyLock.Protect(() =>
            {
                // A second request for the same variable widens the range to the smaller start and
                // larger end, e.g. (3,5) then (2,4) gives (2,5).
                void requestColumns(VariableItem v, int min, int max, Dictionary<VariableItem, KeyValuePair<int, int>> requested)
                {
                    if (!requested.ContainsKey(v))
                    {
                        requested.Add(v, new KeyValuePair<int, int>(min, max));
                    }
                    else
                    {
                        KeyValuePair<int, int> toUpdate = requested[v];
                        requested[v] = new KeyValuePair<int, int>(Math.Min(min, toUpdate.Key), Math.Max(max, toUpdate.Value));
                    }
                }

                List<ColumnDescriptor> columns = new List<ColumnDescriptor>();
                columns.AddRange(Chart.Columns);
                Chart.Columns.Clear();
                Dictionary<VariableItem, KeyValuePair<int, int>> requestedColumns = new Dictionary<VariableItem, KeyValuePair<int, int>>();
                //Preparation of warranted columns
                //Discover possible column sizes

                Dictionary<VariableItem, int> columnCounts = new Dictionary<VariableItem, int>();
                foreach (ColumnDescriptor column in columns)
                {
                    if (column.Reference != null)
                    {
                        //Discover maximal size in column variables
                        int maxSize = 0;
                        string ns = column.Reference.NameSpace;
                        // Non-element columns leave maxSize at 0. With ArrayIndex -1 they still
                        // pass the later index-below-count test and are kept.
                        if (column.ArrayIndex >= 0)
                        {
                            foreach (OutputRow output in _chart.Rows)
                            {
                                if (output.Variable != null)
                                {
                                    //Find appropriate variable
                                    string fn = ns + output.Variable.Symbol;
                                    if (engine.Core.Variables.ContainsKey(fn))
                                    {
                                        Variable v = engine.Core.Variables[fn];
                                        if (v.Type == CType_e.REALARRAY)
                                        {
                                            if (v.GetSizeChanged())
                                            {
                                                requestColumns(column.Reference, v.OldSizes[0], v.Sizes[0], requestedColumns);
                                            }
                                            maxSize = Math.Max(maxSize, v.Sizes[0]);
                                        }
                                    }
                                }
                            }
                        }
                        columnCounts[column.Reference] = maxSize;
                    }
                }
                //Fill existing columns, add new ones, empty remaining old ones
                VariableItem array = null;
                string columnName = "";
                int used = 0;
                foreach (ColumnDescriptor column in columns)
                {

                    // An array group ends when a column with another reference arrives that is
                    // either not an element column or has a different base name. The missing
                    // element columns are then inserted before that column.
                    if (array != null && array != column.Reference)
                    {
                        if (column.ArrayIndex < 0 || columnName != column.Reference.ComputeColumnName(-1))
                        {
                            // Example: old size 3, new size 5 and kept columns 0 to 2 give used 2
                            // and range (3,5), so min starts at 3 and columns 3 and 4 are added.
                            int min = Math.Max(used, requestedColumns[array].Key);
                            while (min < requestedColumns[array].Value)
                            {

                                Chart.AddColumn(array.ComputeColumnName(min), array, min);
                                min++;
                            }
                            requestedColumns.Remove(array);
                            array = null;
                            used = 0;
                        }
                    }
                    if (column.Reference == null)
                    {
                        column.ColumnIndex = Chart.Columns.Count;
                        Chart.AddColumn(column);
                    }
                    else
                    {

                        // Only arrays with a recorded size change open a group, and used tracks
                        // the highest element index kept.
                        if (column.ArrayIndex >= 0 && requestedColumns.ContainsKey(column.Reference))
                        {
                            array = column.Reference;
                            columnName = column.Reference.ComputeColumnName(-1);
                            used = Math.Max(used, column.ArrayIndex);
                        }
                        // On a shrink from 5 to 3, columns 3 and 4 fail this test and their cells
                        // are removed from every row. The range (5,3) then adds nothing.
                        if (column.ArrayIndex < columnCounts[column.Reference])
                        {
                            column.ColumnIndex = Chart.Columns.Count;
                            Chart.AddColumn(column);
                        }
                        else
                        {
                            foreach (OutputRow row in Chart.Rows)
                            {
                                row.Cells.Remove(column);
                            }
                        }
                    }
                }
                // The last array group has no following column to close it, so it is completed
                // here.
                if (array != null)
                {
                    int min = Math.Max(used, requestedColumns[array].Key);
                    while (min < requestedColumns[array].Value)
                    {

                        Chart.AddColumn(array.ComputeColumnName(min), array, min);
                        min++;
                    }
                    requestedColumns.Remove(array);
                    array = null;
                }
            });
        }

        /// <summary>
        /// Removes the handlers Init registered before the base disposal.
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
