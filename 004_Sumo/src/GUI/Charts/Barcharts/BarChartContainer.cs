/*
 * Shows a Histogram bar chart in a WinForms control, where each column is a unit, a connector or
 * one element of an array, each row is a variable symbol, and each cell holds that variable's
 * value for that column. Rows live both in Chart.Rows and in the Rows dictionary keyed by symbol,
 * and structural changes run inside _modifyLock.Protect. RegisterListeners ties one
 * BarChartVariableListener to each row/column pair whose engine variable exists, and
 * Engine_SystemStateLoaded rebuilds these and polls values. Mouse handlers select, drag and
 * reorder columns and drive a context menu, and every user edit goes through UndoManager commands
 * whose events repaint the chart. ObjectXML and FromXML write and read the columns, rows and
 * stored cell values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Barcharts.CustomCharts;
using Sumo.GUI.Charts.Barcharts.Commands;
using Sumo.GUI.Charts.Styles;
using Sumo.Logic;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using System.Xml;

namespace Sumo.GUI.Charts.Barcharts
{
    /// <summary>
    /// Hosts the chart and acts as the IVariablesListenersContainer that creates and releases
    /// listeners for the chart's cells.
    /// </summary>
    internal class BarChartContainer : UserControl, IVariablesListenersContainer
    {
        /// <summary>
        /// Static, so one pen is shared by every instance; Paint sets its width to 3 for the drag
        /// markers and sets it back to 1 afterwards.
        /// </summary>
        private static Pen _pn = new Pen(Color.Black);
        private WorkingTable _table;
        private ProtoEngine _engine;
        /// <summary>
        /// Rebuilt from empty on every RegisterListeners call, so it only ever holds listeners for
        /// the current columns and rows.
        /// </summary>
        private IVariablesListenersCollection _listeners = new ListenersPool();
        /// <summary>
        /// Each CreateRow takes the next colour from here, including rows whose colour FromXML then
        /// overwrites.
        /// </summary>
        private SimpleDataStyleMgr _styler = new SimpleDataStyleMgr();

        /// <summary>
        /// Keyed by the row's UnifiedName (the variable symbol); addCell can find an entry here
        /// whose row is no longer in Chart.Rows and attaches it again.
        /// </summary>
        public Dictionary<string, HistoRow> Rows = new Dictionary<string, HistoRow>();

        /// <summary>
        /// Protect calls nest: addCell calls AddColumn and CreateRow, and each of them calls
        /// Protect again.
        /// </summary>
        public Lock _modifyLock = new Lock();

        /// <summary>
        /// Set by SelectCell or by a legend hit; the context menu and colour handlers act on it.
        /// </summary>
        private HistoRow _selectedRow;
        private HistoColumn _selectedColumn;

        public Histogram Chart { get; set; }
        public bool Redraw { get; set; }

        /// <summary>
        /// Moves None -&gt; ColumnSelected on a left press over a column, ColumnSelected -&gt;
        /// ColumnDrag on the first mouse move, and back to None on mouse up.
        /// </summary>
        private BarChartState_e _state = BarChartState_e.None;

        /// <summary>
        /// Offset from the mouse x to the pressed column's left edge, taken at mouse down (startX -
        /// e.X, so zero or negative).
        /// </summary>
        private float _dragStart;
        /// <summary>
        /// Current mouse x while dragging; the column outline is drawn at _dragX + _dragStart.
        /// </summary>
        private float _dragX;
        /// <summary>
        /// Column edge nearest the cursor, where the dragged column would drop, or -1 when the
        /// cursor is past every column's end.
        /// </summary>
        private float _dragMid;

        public bool IsRegistered {
            get { return _listeners.IsRegistered; }
        }

        public BarChartContainer(ProtoEngine engine, WorkingTable table)
        {
            _engine = engine;
            _table = table;

            // Creates the context menu and colour dialog and wires the mouse, paint and resize
            // handlers, so it must run before anything uses those members.
            InitializeComponent();

            VisibleChanged += TableContainer_VisibleChanged;

            // When a system state is loaded, Engine_SystemStateLoaded rebuilds the listeners and
            // pulls the current values into the cells.
            _engine.SystemStateLoaded.RegisterProject(Engine_SystemStateLoaded);

            DoubleBuffered = true;
            // Set up Object
            Chart = new Histogram();
            Chart.AutoScale = true;

            // Together with DoubleBuffered this paints off screen, so the frequent Refresh calls
            // during a drag do not flicker.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            Redraw = true;

            // All three undo events use the same handler, so undo and redo of a listed command
            // repaint just like running it; Dispose removes these subscriptions.
            UndoManager.Instance.Executed.RegisterProject(Instance_Executed);
            UndoManager.Instance.Undone.RegisterProject(Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(Instance_Executed);
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.RegisterProject(MasterInstance_CurrentUnitSystemChanged);
        }

        private void MasterInstance_CurrentUnitSystemChanged(object sender, EventArgs e)
        {
            // Unit system changes can be raised off the UI thread, so the call is re-sent through
            // Invoke before it touches the control.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { MasterInstance_CurrentUnitSystemChanged(sender, e); }));
            }
            else
            {
                // Clearing Fast makes the next paint a full redraw, so the values show in the new
                // unit system.
                Chart.Fast = false; // reset smoothining
                this.Refresh();
            }
        }

        private void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            // Undo events can arrive from another thread; the handler calls itself again on the UI
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => { Instance_Executed(sender, e); }));
            }
            else
            {
                // Repaints only for these three command types; any other command leaves the chart
                // as drawn until something else refreshes it.
                if (e.Command is CommandAddBarChartUnits ||
                    e.Command is CommandRemoveBarChartColumn ||
                    e.Command is Commands.CommandChangeColorBCRow)
                {
                    Chart.Fast = false; // reset smoothining
                    this.Refresh();
                }
            }
        }

        private void TableContainer_VisibleChanged(object sender, EventArgs e)
        {
            // Setting the flag first makes the following PleaseRefresh repaint once whenever the
            // visibility changes.
            Redraw = true;
            PleaseRefresh();
        }

        public void PleaseRefresh()
        {
            // Repaints only while Redraw is set and then clears it, so repeated calls between two
            // flag sets cost one repaint.
            if (Redraw)
            {
                Refresh();
                Redraw = false;
            }
        }

        public object Clone()
        {
            return null;
        }

        public bool ContainsUnit(ProcUnit unit)
        {
            // A unit counts as present when a column carries the unit's Name; the check is an
            // exact, case-sensitive string comparison.
            return ContainsColumn(unit.Name);
        }

        public bool ContainsColumn(string name)
        {
            // Linear scan over all columns; the first column with an equal Name ends the search.
            foreach (HistoColumn c in Chart.Columns)
            {
                if (c.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddParameter(VariableItem v)
        {
            // A scalar variable, or one with no referred engine variable, gives one column from
            // ComputeColumnName(-1). A REALARRAY gives one column per element of its first
            // dimension, so a current size of 3 adds indices 0, 1 and 2.
            _modifyLock.Protect(() =>
            {
                string containerName = v.FullName.Substring(0, v.FullName.Length - v.Symbol.Length);

                if (v.ReferredVariable == null || v.ReferredVariable.Type != CType_e.REALARRAY)
                {
                    string columnName = v.ComputeColumnName(-1);
                    // addCell also creates the row for the variable's symbol if it is missing and
                    // repaints after each cell.
                    addCell(columnName, v, v.Symbol, -1);
                }
                else
                {
                    for (int i = 0; i < v.ReferredVariable.GetCurrentSize(0); i++)
                    {
                        string columnName = v.ComputeColumnName(i);
                        addCell(columnName, v, v.Symbol, i);
                    }
                }
            });
        }

        private void cb_CheckedChanged(HistoRow cb)
        {
            // Forces a full redraw after a row's visibility changed.
            Chart.Fast = false;
            if (Chart.AutoScale)
            {
                // With auto scaling on, the Y range is reset to the empty interval (+infinity to
                // -infinity) so it is worked out again from the values that are now shown.
                Chart.MinY = double.PositiveInfinity;
                Chart.MaxY = double.NegativeInfinity;
            }
            Refresh();
        }

        /// <summary>
        /// Adds whole unit (in nonarray fashion)
        /// </summary>
        /// <param name="unit"></param>
        public bool AddUnit(ProcUnit unit, Connector con)
        {
            // Set to true as soon as any column is really added; stays false when every column
            // name already existed.
            bool ok = false;

            _modifyLock.Protect(() =>
            {
                VariableItem vdummy = null;

                // With no connector the dummy variable is named after the unit; with only a
                // connector, the connector's owner becomes the unit; with both, the connector is
                // also passed on to Create.
                if (con == null)
                {
                    vdummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(unit) + "__dummyvariable", 0);
                }
                else if (unit == null)
                {
                    unit = con.Owner;
                    vdummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__" + "dummy", 0);
                }
                else
                {
                    vdummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__" + "dummy", 0, con);
                }

                // arraysize becomes the largest current first-dimension size of any REALARRAY row
                // variable in the new column's namespace, and scalar records whether any row
                // resolves to a non-array variable.
                int arraysize = 0;
                bool scalar = false;

                //add columns as needed, based on the array size of the rows
                if (_engine.Initialized)
                {
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.Reference == null) { continue; }

                        // The lookup key is the new column's namespace followed by the row's
                        // symbol, the same way RegisterListeners builds its keys.
                        string key = $"{vdummy.NameSpace}{row.Reference.Symbol}";

                        if (_table.Project.Engine.Variables.ContainsKey(key))
                        {
                            //scalars and array variables
                            Variable v = _table.Project.Engine.Variables[key];
                            if (v.Type == CType_e.REALARRAY)
                            {
                                int s = v.GetCurrentSize(0);
                                if (s > arraysize) arraysize = s;
                            }
                            else { scalar = true; }
                        }
                    }
                }
                //noarrays or not a single variable with nonzero dimensions - add a column with value NaN now
                if (scalar || arraysize == 0)
                {
                    // AddColumn returns null when the name is already taken, so only a new column
                    // sets ok.
                    ok |= AddColumn(vdummy.ComputeColumnName(-1), vdummy, -1) != null;
                }

                //array variables - these will add as many columns as needed
                for (int i = 0; i < arraysize; i++)
                {
                    ok |= AddColumn(vdummy.ComputeColumnName(i), vdummy, i) != null;
                }
            });

            return ok;
        }

        /// <summary>
        /// Appends the column as given, with no duplicate name check and without filling cells in
        /// the existing rows.
        /// </summary>
        public void AddColumn(HistoColumn column)
        {
            _modifyLock.Protect(() =>
            {
                Chart.Columns.Add(column);
            });
        }

        /// <summary>
        /// Returns the new column, or null when a column of that name already exists, so callers
        /// can tell an addition from a duplicate.
        /// </summary>
        public HistoColumn AddColumn(string columnName, VariableItem reference, int arrayindex)
        {
            HistoColumn col = null;

            _modifyLock.Protect(
                () =>
                {
                    string colName = columnName;
                    if (!ContainsColumn(colName))
                    {
                        HistoColumn newc = new HistoColumn();
                        newc.Name = colName;
                        newc.Reference = reference;
                        newc.ArrayIndex = arrayindex;

                        Chart.Columns.Add(newc);
                        foreach (HistoRow row in Chart.Rows)
                        {
                            // Every existing row gets a 0.0 cell for the new column, so code that
                            // reads row.Cells[column] finds an entry.
                            row.Cells[newc] = 0.0;
                        }

                        col = newc;
                    }
                });

            return col;
        }

        public void AddRow(HistoRow row, int id)
        {
            _modifyLock.Protect(() =>
            {
                // Dictionary.Add throws if the symbol is already present. Insert places the row back
                // at position id, so the id must lie within 0..Chart.Rows.Count.
                Rows.Add(row.UnifiedName, row);
                Chart.Rows.Insert(id, row);
            });
        }

        public void RemoveParameter(VariableItem v)
        {
            // Works out the same column names as AddParameter, but removeCell removes the whole
            // row by symbol and leaves the columns, so for an array only the first call finds a
            // row to remove.
            if (v.ReferredVariable == null || v.ReferredVariable.Type != CType_e.REALARRAY)
            {
                string columnName = v.ComputeColumnName(-1);
                removeCell(columnName, v.Symbol);
            }
            else
            {
                for (int i = 0; i < v.ReferredVariable.GetCurrentSize(0); i++)
                {
                    string columnName = v.ComputeColumnName(i);
                    removeCell(columnName, v.Symbol);
                }
            }
        }

        private HistoRow CreateRow(VariableItem var)
        {
            // The row is built and returned even though it is filled inside the lock.
            HistoRow row = new HistoRow();

            _modifyLock.Protect(() =>
            {
                // Name keeps the variable's full name for display, while UnifiedName is the bare
                // symbol used for dictionary keys and listener keys.
                row.Name = var.FullName;
                row.UnifiedName = var.Symbol;
                row.Reference = var;
                Chart.Rows.Add(row);
                row.Color = _styler.GetNextStyle();
                // Overwrites any earlier entry under the same symbol, so the dictionary holds the
                // last row created for it.
                Rows[var.Symbol] = row;

                foreach (HistoColumn c in Chart.Columns)
                {
                    // Every column gets a 0.0 cell, which matches what AddColumn does for rows.
                    row.Cells[c] = 0.0;
                }
            });

            return row;
        }

        private void addCell(string columnName, VariableItem reference, string rowName, int arrayindex)
        {
            _modifyLock.Protect(
                () =>
                {
                    // Adding the column first makes sure a new row's cell loop includes it; the
                    // call does nothing if the column exists.
                    AddColumn(columnName, reference, arrayindex);

                    if (!Rows.ContainsKey(rowName))
                    {
                        CreateRow(reference);
                    }
                    else
                    {
                        // The row is known but was detached from the chart: attach it again and
                        // fill only the missing cells, so cell values it already had are kept.
                        if (!Chart.Rows.Contains(Rows[rowName]))
                        {
                            Chart.Rows.Add(Rows[rowName]);
                            foreach (HistoColumn c in Chart.Columns)
                            {
                                if (!Rows[rowName].Cells.ContainsKey(c))
                                {
                                    Rows[rowName].Cells[c] = 0.0;
                                }
                            }
                        }
                    }
                    // Repaints once per cell, so an array of N elements causes N repaints during
                    // AddParameter.
                    Refresh();
                });
        }

        private void removeCell(string columnName, string rowName)
        {
            _modifyLock.Protect(
                () =>
                {
                    // Removes the row from both the chart and the dictionary, and does nothing
                    // when the symbol is unknown; the columns and the other rows' cells stay.
                    if (Rows.ContainsKey(rowName))
                    {
                        Chart.Rows.Remove(Rows[rowName]);
                        Rows.Remove(rowName);
                        Refresh();
                    }
                });
        }

        #region Callbacks

        public void RegisterListeners()
        {
            // Starts from an empty pool so columns or rows removed since the last call leave no
            // listeners behind.
            _listeners.Clear();

            foreach (HistoColumn column in Chart.Columns)
            {
                // Columns without a reference hold stored values only and get no listeners.
                if (column.Reference != null)
                {
                    string key = column.Reference.NameSpace;

                    foreach (HistoRow r in Chart.Rows)
                    {
                        // The key is the column's namespace followed by the row symbol; when the
                        // variable exists, it is replaced by that variable's FullName.
                        string completekey = key + r.UnifiedName;

                        if (_table.Project.Engine.Core.Variables.ContainsKey(completekey))
                        {
                            completekey = _table.Project.Engine.Core.Variables[completekey].FullName;

                            // if array variable, append index
                            if (column.ArrayIndex >= 0)
                            {
                                completekey += "(" + column.ArrayIndex + ")";
                            }

                            // A conversion is looked up only when the row has none or its native
                            // or target unit is "?", so a conversion a row already has is kept.
                            if (r.UnitConversion == null || r.UnitConversion.NativeUnit == "?" ||
                                r.UnitConversion.UnitName == "?")
                            {
                                // For array columns this lookup uses the key with the bracketed
                                // index, so the conversion is set only when that exact key exists
                                // in the engine's variables.
                                if (_engine.Core.Variables.ContainsKey(completekey))
                                {
                                    r.UnitConversion = UnitConverter.MasterInstance.GetConversion(
                                        _engine.Core.Variables[completekey].Unit, "!!SystemDefault!!");
                                }
                            }

                            // One listener per row/column pair; it gets the row, the column and
                            // this container.
                            _listeners.AddListener(completekey,
                                new BarChartVariableListener(r, column, this));
                        }
                    }
                }
            }

            // The listeners are registered with the engine only after the whole set has been
            // built.
            _listeners.RegisterListeners();
        }

        public void UnregisterListeners()
        {
            _listeners.UnregisterListeners();
        }

        #endregion

        #region Serialization

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // Writes every column first and then every row, which is why FromXML reads in two
            // passes.
            ProjectXmlHelper.StartXmlTag(sbuilder, "barchart");
            sbuilder.Append(">\n");

            int i = 0;
            //save columns
            foreach (HistoColumn histoColumn in Chart.Columns)
            {
                sbuilder.Append(tab + "  <column");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", histoColumn.Name);
                // The index is the column's position at save time; FromXML does not read it and
                // keeps the document order.
                ProjectXmlHelper.AddXmlParam(sbuilder, "index", i.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "path",
                    histoColumn.Reference == null ? "(null)" : histoColumn.Reference.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", histoColumn.ArrayIndex.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "visible", histoColumn.Visible.ToString());

                // A column with a reference is written as a single self-closing tag, since its
                // values come from the engine again through listeners.
                if (histoColumn.Reference != null)                
                {
                    sbuilder.Append("/>\n");
                }
                else
                {
                    // A column without a reference keeps its values only in the chart, so each
                    // row's cell is written as a data child keyed by the row's symbol.
                    sbuilder.Append(">\n");

                    foreach (HistoRow row in Chart.Rows)
                    {
                        sbuilder.Append(tab + "    ");
                        ProjectXmlHelper.StartXmlTag(sbuilder, "data");
                        ProjectXmlHelper.AddXmlParam(sbuilder, "row",
                            row.Reference == null ? "(null)" : row.Reference.Symbol);
                        ProjectXmlHelper.AddXmlParam(sbuilder, "value",
                            SumoConverter.ToString(row.Cells[histoColumn]));
                        sbuilder.Append("/>\n");
                    }

                    ProjectXmlHelper.CloseXmlTag(sbuilder, "column");
                }

                i++;
            }

            //save Rows
            foreach (HistoRow row in Chart.Rows)
            {
                // The row's display name, symbol, path, native unit, colour as hex and visibility
                // are saved; the cell values are not.
                sbuilder.Append(tab + "  <row");
                ProjectXmlHelper.AddXmlParam(sbuilder, "name", row.FormattedName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "symbol", row.Reference.Symbol);
                ProjectXmlHelper.AddXmlParam(sbuilder, "path", row.Reference.FullName);
                ProjectXmlHelper.AddXmlParam(sbuilder, "unit",
                    row.UnitConversion == null ? "?" : row.UnitConversion.NativeUnit);
                ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(row.Color));
                ProjectXmlHelper.AddXmlParam(sbuilder, "visible", row.Visible.ToString());
                sbuilder.Append("/>\n");
            }

            sbuilder.Append(tab + "</barchart>\n");
        }

        public void FromXML(XmlNode node)
        {
            _modifyLock.Protect(() =>
            {
                // Columns are remembered with their XML nodes, and rows by symbol, so stored cell
                // values can be filled in once all rows exist.
                Dictionary<HistoColumn, XmlNode> colparams = new Dictionary<HistoColumn, XmlNode>();
                Dictionary<string, HistoRow> rowparams = new Dictionary<string, HistoRow>();

                foreach (XmlNode subnode in node.ChildNodes)
                {
                    // Child nodes without a name attribute are skipped whatever their element
                    // name.
                    if (subnode.Attributes["name"] != null)
                    {
                        switch (subnode.Name)
                        {
                            case "column":
                                // A column also needs path and arrayindex; without them it is
                                // skipped quietly.
                                if (subnode.Attributes["name"] == null || subnode.Attributes["path"] == null ||
                                    subnode.Attributes["arrayindex"] == null)
                                {
                                    continue;
                                }
                                string name = ProjectXmlHelper.ReadParamString(subnode, "name", String.Empty);
                                string path = ProjectXmlHelper.ReadParamString(subnode, "path", String.Empty);
                                int index = ProjectXmlHelper.ReadParamInt(subnode, "arrayindex", 0);
                                VariableItem referredVariable = null;

                                // "(none)" and "(null)" mean a column with no reference, the form
                                // ObjectXML writes for such columns.
                                if (path != "(none)" && path != "(null)")
                                {
                                    referredVariable = VariableItem.Create(null, _table, path, 0);
                                    // If the path no longer resolves, an error is reported with
                                    // the chart's and the column's names, and the column and its
                                    // stored data are skipped.
                                    if (referredVariable.Type == VariableType.Undefined)
                                    {
                                        _table.Project.ErrorManager.AddError(BasicErrorTypes.Error,
                                            LanguageSupport.Instance().Translate(
                                                "@PROJECTISSUES_BARCHARTCOLUMNMISSING", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, subnode.Attributes["name"].Value),
                                            LanguageSupport.Instance().Translate(
                                                "@PROJECTISSUES_BARCHARTCOLUMNMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                                        continue;
                                    }
                                }

                                // A null result means a column with this name already exists, so a
                                // warning is reported and this node's data is not read.
                                HistoColumn newc = AddColumn(name, referredVariable, index);
                                if (newc != null)
                                {
                                    colparams[newc] = subnode;
                                    newc.Visible = ProjectXmlHelper.ReadParamBool(subnode, "visible", true);
                                }
                                else
                                {
                                    _table.Project.ErrorManager.AddError(BasicErrorTypes.Warning,
                                        LanguageSupport.Instance().Translate(
                                            "@PROJECTISSUES_BARCHARTCOLUMNDUPLICATE", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, subnode.Attributes["name"].Value),
                                        LanguageSupport.Instance().Translate(
                                            "@PROJECTISSUES_BARCHARTCOLUMNDUPLICATE_SUGGESTION"), Constants.IssuePriorities.Chart);
                                }
                                break;

                            case "row":
                                string symbol = ProjectXmlHelper.ReadParamString(subnode, "symbol", "");
                                // Rows are keyed by sumosymbol, which falls back to symbol when
                                // the attribute is absent; column data children must use the same
                                // key.
                                string sumosymbol = ProjectXmlHelper.ReadParamString(subnode, "sumosymbol", symbol);
                                // The symbol is turned into a variable path by putting
                                // "Sumo__Plant__" in front of it.
                                string fullsymbol = "Sumo__Plant__" + symbol;
                                VariableItem rowvariable = VariableItem.Create(null, _table, fullsymbol, 0);


                                // CreateRow adds the row to the chart with the next default colour
                                // and a 0.0 cell for every column read so far.
                                HistoRow row = CreateRow(rowvariable);
                                // A missing nativeunit attribute gives the "?" unit, which
                                // RegisterListeners later replaces with the variable's own unit.
                                row.UnitConversion = UnitConverter.MasterInstance.GetConversion(
                                    ProjectXmlHelper.ReadParamString(subnode, "nativeunit", "?"),
                                    "!!SystemDefault!!");
                                row.Visible = ProjectXmlHelper.ReadParamBool(subnode, "visible", true);
                                rowparams[sumosymbol] = row;

                                string hexcode = ProjectXmlHelper.ReadParamString(subnode, "color", "");
                                // An empty or missing colour keeps the default colour given by
                                // CreateRow.
                                if (!String.IsNullOrEmpty(hexcode))
                                {
                                    row.Color = DConv.HexToColor(hexcode);
                                }
                                break;
                        }
                    }
                }

                // Second pass: every child of a kept column node is a stored cell, and a missing
                // value reads as NaN.
                foreach (KeyValuePair<HistoColumn, XmlNode> colpar in colparams)
                {
                    foreach (XmlNode subutil in colpar.Value.ChildNodes)
                    {
                        string rowname = ProjectXmlHelper.ReadParamString(subutil, "row", "");
                        double value = ProjectXmlHelper.ReadParamDouble(subutil, "value", Double.NaN);
                        // The Dictionary indexer throws KeyNotFoundException when no row was read
                        // under the given row key.
                        rowparams[rowname].Cells[colpar.Key] = value;
                    }
                }
            });
        }

        #endregion

        #region Listeners

        public void Engine_SystemStateLoaded(object sender, StringEventArgs e)
        {
            // A chart with active listeners rebuilds them for the new state and polls the values.
            if (IsRegistered)
            {
                UnregisterListeners();
                RegisterListeners();
                _engine.PollListenerValues();
            }
            else
            {
                // A chart without active listeners registers them just long enough to poll the
                // loaded values once, so it still shows them without staying subscribed.
                RegisterListeners();
                _engine.PollListenerValues();
                UnregisterListeners();
            }
        }

        #endregion

        #region Graphics and events handling
        private void BarChartContainer_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Anti-aliasing applies to the chart, the legend and the drag markers drawn below.
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Chart.Paint(g, 0, 0);
            // The legend is drawn from the control's right edge inward; Resize keeps the chart 100
            // pixels narrower than the control.
            Chart.Legend.PaintFromRight(g, this.Width, 0);

            //drag column
            if (_state == BarChartState_e.ColumnDrag && _selectedColumn != null)
            {
                _pn.Width = 3;
                _pn.Color = Color.Black;
                g.DrawLine(_pn, _dragX + _dragStart, 0, _dragX + _dragStart, this.Height);
                g.DrawLine(_pn, _dragX + _dragStart + _selectedColumn.endX - _selectedColumn.startX, 0, _dragX + _dragStart + _selectedColumn.endX - _selectedColumn.startX, this.Height);

                if (_dragMid >= 0)
                {
                    g.DrawLine(_pn, _dragMid - 3, 0, _dragMid - 3, this.Height);
                    g.DrawLine(_pn, _dragMid + 3, 0, _dragMid + 3, this.Height);
                }
                _pn.Width = 1;
            }
        }

        private void BarChartContainer_Resize(object sender, EventArgs e)
        {
            // Errors while resizing are logged and reported to the user instead of being thrown
            // out of the event handler.
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: barchart");
                if (Chart != null)
                {
                    // The chart gets the control's full height and 100 pixels less than its width.
                    Chart.Width = this.Width - 100;
                    Chart.Height = this.Height;
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                Support.Logging.SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        private void MsMove_None(MouseEventArgs e)
        {
            // Chart.Pointing returns the text for what is under the cursor, or an empty string
            // when there is nothing there.
            string text = Chart.Pointing(e.X, e.Y);

            if (!String.IsNullOrEmpty(text))
            {
                if (ToolTipWindow.IsVisible)
                {
                    ToolTipWindow.UpdateToolTip("", text);
                    // The hover box is a 10 by 10 pixel square centred on the cursor; while the
                    // tooltip is already shown, only its text and position change.
                    ToolTipWindow.UpdateToolTipPosition(e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }
                else
                {
                    ToolTipWindow.ShowToolTip("", text, e.X - 5, e.Y - 5, e.X + 5, e.Y + 5, e.X, e.Y);
                }
            }
            else
            {
                if (ToolTipWindow.IsVisible)
                {
                    ToolTipWindow.HideToolTip();
                }
            }
        }

        private void MsMove_ColumnDrag(MouseEventArgs e)
        {
            // The first move after a press turns ColumnSelected into ColumnDrag, so a press and
            // release without moving never starts a reorder.
            _state = BarChartState_e.ColumnDrag;
            _dragX = e.X;
            _dragMid = -1;
            // Picks the first column whose end is right of the cursor and takes whichever of its
            // edges is nearer: for a column 40 to 70, x 60 gives 70 (10 < 20) and x 45 gives 40.
            foreach (HistoColumn c in Chart.Columns)
            {
                if (c.endX > e.X)
                {
                    if ((c.endX - e.X) < (e.X - c.startX))
                    {
                        _dragMid = c.endX;
                        break;
                    }
                    else
                    {
                        _dragMid = c.startX;
                        break;
                    }
                }
            }            

            Refresh();
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            switch (_state)
            {
                // With no press in progress, moving only updates the tooltip; during a press or
                // drag it updates the drag markers.
                case BarChartState_e.None:
                    MsMove_None(e);
                    break;
                case BarChartState_e.ColumnSelected:
                case BarChartState_e.ColumnDrag:
                    MsMove_ColumnDrag(e);
                    break;
            }
        }

        /// <summary>
        /// Selects column/row at x,y. When only column is selected, selectedRow is null.
        /// When the coordinates are out of the chart or not a value, no object is selected.
        /// </summary>
        /// <param name="x">x coord</param>
        /// <param name="y">y coord</param>
        /// <returns>if some column is selected</returns>
        private bool SelectCell(float x, float y)
        {
            // Both fields are cleared first, so a miss leaves nothing selected.
            _selectedColumn = null;
            _selectedRow = null;
            foreach (HistoColumn column in Chart.Columns)
            {
                // Only visible columns can be hit, and x must lie strictly between the column's
                // start and end.
                if (column.Visible && x > column.startX && x < column.endX)
                {
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.Visible)
                        {
                            // Rows are tested only on x against their bar area; y is ignored, and
                            // the first visible row whose bar spans x is taken.
                            if (column.Areas[row].Left < x)
                            {
                                if (column.Areas[row].Right > x)
                                {
                                    _selectedColumn = column;
                                    _selectedRow = row;
                                    return true;
                                }
                            }
                        }
                    }
                    // Inside the column but on no bar: the column alone is selected and the method
                    // still returns true.
                    _selectedRow = null;
                    _selectedColumn = column;
                    return true;
                }
            }
            return false;
        }

        private void MouseClickHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right click on a column offers delete column and jump to unit, and the row
                // entries only when a bar was hit; the menu texts are translated again each time
                // with the current names.
                if (SelectCell(e.X, e.Y))
                {
                    mi_delcol.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETECOLUMN",_selectedColumn.Name);
                    mi_delcol.Visible = true;
                    mi_jumptounit.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_JUMPTOUNIT");
                    mi_jumptounit.Visible = true;
                    if (_selectedRow != null)
                    {
                        mi_delrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETEROW",_selectedRow.FormattedName);
                        mi_colorrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_COLORROW", _selectedRow.FormattedName);
                        mi_delrow.Visible = true;
                        mi_colorrow.Visible = true;
                    }
                    else
                    {
                        mi_delrow.Visible = false;
                        mi_colorrow.Visible = false;
                    }

                    cm_barchart.Show(Cursor.Position);
                }
                else
                {
                    // Outside every column, a right click on a legend entry offers only the row
                    // entries for that row.
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.LegendPosition.Contains(e.Location))
                        {
                            _selectedRow = row;
                            mi_delrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_DELETEROW", _selectedRow.FormattedName);
                            mi_colorrow.Text = LanguageSupport.Instance().Translate("@TR_BARCHART_CONTEXT_COLORROW", _selectedRow.FormattedName);
                            mi_delrow.Visible = true;
                            mi_delcol.Visible = false;
                            mi_jumptounit.Visible = false;
                            mi_colorrow.Visible = true;

                            cm_barchart.Show(Cursor.Position);

                            break;
                        }
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // A left click on the legend's open/close box toggles the legend; otherwise a
                // click on a row's legend checkbox toggles that row's visibility.
                if (Chart.Legend.OpenClose.Contains(e.X, e.Y))
                {
                    Chart.Legend.Open = !Chart.Legend.Open;
                    Refresh();
                }
                //check/uncheck rows
                else
                {
                    foreach (HistoRow row in Chart.Rows)
                    {
                        if (row.LegendCheckbox.Contains(e.Location))
                        {
                            row.Visible = !row.Visible;
                            cb_CheckedChanged(row);
                            break;
                        }
                    }
                }
            }
        }

        private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
        {
            // A double click on a legend checkbox toggles the row; anywhere else on the entry it
            // opens the colour dialog for that row.
            foreach (HistoRow row in Chart.Rows)
            {
                if (row.LegendPosition.Contains(e.X, e.Y))
                {
                    if (row.LegendCheckbox.Contains(e.X, e.Y))
                    {
                        row.Visible = !row.Visible;
                        cb_CheckedChanged(row);
                    }
                    else
                    {
                        _selectedRow = row;
                        mi_colorrow_Click(sender, e);
                    }
                    break;
                }
            }
        }

        private void mi_delrow_Click(object sender, EventArgs e)
        {
            List<HistoRow> list = new List<HistoRow>();
            // The command takes a list, so a single selected row is wrapped in one; running it
            // through UndoManager makes the removal undoable.
            list.Add(_selectedRow);
            UndoManager.Instance.Execute(new CommandRemoveBarChartRow(_table.Project, this, list));

        }

        private void mi_delcol_Click(object sender, EventArgs e)
        {
            List<HistoColumn> list = new List<HistoColumn>();
            list.Add(_selectedColumn);
            UndoManager.Instance.Execute(new CommandRemoveBarChartColumn(_table.Project, this, list));
        }

        private void mi_jumptounit_Click(object sender, EventArgs e)
        {
            // Columns without a reference, or whose variable has no owning unit, cannot be jumped
            // to, so an information box is shown instead.
            if (_selectedColumn == null || _selectedColumn.Reference == null || _selectedColumn.Reference.OwnerUnit == null)
            {
                Support.Logging.SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_BARCHART_NOUNITASSOCIATEDWITHCOLUMN"), LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The plant view selection is set, cleared, refilled with just that unit and announced
            // before the drawing board scrolls to it.
            _table.Project.Environment.DrawingBoard.PlantView.Selected = _selectedColumn.Reference.OwnerUnit;
            _table.Project.Environment.DrawingBoard.PlantView.ClearUnitSelection();
            _table.Project.Environment.DrawingBoard.PlantView.AddUnitToSelection(_table.Project.Environment.DrawingBoard.PlantView.Selected);
            _table.Project.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();
            _table.Project.Environment.DrawingBoard.JumpToUnit(_table.Project.Environment.DrawingBoard.PlantView.Selected);
        }

        private void mi_colorrow_Click(object sender, EventArgs e)
        {
            // The dialog opens on the row's current colour; cancelling changes nothing.
            cd_row.Color = _selectedRow.Color;
            DialogResult res = cd_row.ShowDialog();
            if (res != DialogResult.OK) return;

            // The colour change runs as an undoable command; CommandChangeColorBCRow is one of the
            // types whose events repaint the chart.
            UndoManager.Instance.Execute(new Commands.CommandChangeColorBCRow(_table.Project, this, _selectedRow, cd_row.Color));
        }

        private void BarChartContainer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // A drag can only start from a left press below Chart.XAxleY (a larger y is lower
                // on screen) that hits a visible column.
                if (e.Y > Chart.XAxleY)
                {
                    // column is pressed
                    if (SelectCell(e.X, e.Y))
                    {
                        _state = BarChartState_e.ColumnSelected;
                        // Keeping the offset from the press point to the column's left edge lets
                        // the outline follow the mouse without jumping.
                        _dragStart = _selectedColumn.startX - e.X;
                        _dragX = e.X;
                    }
                }
            }
        }

        private void MsUp_DragColumn(MouseEventArgs e)
        {
            // The state goes back to None first, so the drag ends even if no reorder follows.
            _state = BarChartState_e.None;

            int i = 0;
            int target = -1;
            int source = -1;

            // One pass finds the drop index (target) and the dragged column's index (source), and
            // stops early once both are known.
            foreach (HistoColumn column in Chart.Columns)
            {
                //find start of the dragged column based on the middle of the column
                if (column.endX > e.X && target < 0)
                {
                    //mid
                    if ((column.endX - e.X) < (e.X - column.startX))
                    {
                        // Nearer this column's end means dropping after it (i + 1); otherwise the
                        // drop goes before it (i).
                        target = i + 1;
                    }
                    //left
                    else
                    {
                        target = i;
                    }

                    if (source >= 0) { break; }
                }

                //find original index of the dragged column
                if (column == _selectedColumn)
                {
                    source = i;

                    if (target >= 0) { break; }
                }

                i++;
            }

            // Dropping past every column leaves target at -1, and dropping in the same spot gives
            // target == source; neither issues a command.
            if (source >= 0 && target >= 0 && target != source)
            {
                if (target > source)
                {
                    // Taking the source out shifts every later index left by one: dragging column
                    // 0 of three to after column 2 gives target 3, then 2.
                    target--;
                }

                UndoManager.Instance.Execute(new CommandReorderBarchartColumns(_table.Project, this, source, target));
            }

            Refresh();
        }

        private void BarChartContainer_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a real drag finishes with a reorder; a press released without moving just goes
            // back to None.
            if (_state == BarChartState_e.ColumnDrag)
            {
                MsUp_DragColumn(e);
                return;
            }
            if (_state == BarChartState_e.ColumnSelected)
            {
                _state = BarChartState_e.None;
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Removes all five subscriptions made in the constructor, so the undo manager, engine
            // and unit converter stop calling into this control; this runs whether or not
            // disposing is true.
            UndoManager.Instance.Undone.Unregister(Instance_Executed);
            UndoManager.Instance.Redone.Unregister(Instance_Executed);
            UndoManager.Instance.Executed.Unregister(Instance_Executed);
            _engine.SystemStateLoaded.Unregister(Engine_SystemStateLoaded);
            UnitConverter.MasterInstance.CurrentUnitSystemChanged.Unregister(MasterInstance_CurrentUnitSystemChanged);

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer-created members; InitializeComponent sets them up and connects the menu items
        /// and control events to the handlers above.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip cm_barchart;
        private System.Windows.Forms.ToolStripMenuItem mi_delrow;
        private System.Windows.Forms.ToolStripMenuItem mi_delcol;
        private System.Windows.Forms.ToolStripMenuItem mi_colorrow;
        private System.Windows.Forms.ColorDialog cd_row;
        private System.Windows.Forms.ToolStripMenuItem mi_jumptounit;

        /// <summary>
        /// The menu texts set here are placeholders that MouseClickHandler replaces with translated
        /// texts before showing the menu.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm_barchart = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_colorrow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delrow = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_delcol = new System.Windows.Forms.ToolStripMenuItem();
            this.cd_row = new System.Windows.Forms.ColorDialog();
            this.mi_jumptounit = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_barchart.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_barchart
            // 
            this.cm_barchart.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_colorrow,
            this.mi_delrow,
            this.mi_delcol,
            this.mi_jumptounit});
            this.cm_barchart.Name = "cm_barchart";
            this.cm_barchart.Size = new System.Drawing.Size(182, 128);
            // 
            // mi_colorrow
            // 
            this.mi_colorrow.Name = "mi_colorrow";
            this.mi_colorrow.Size = new System.Drawing.Size(181, 24);
            this.mi_colorrow.Text = "choose color";
            this.mi_colorrow.Click += new System.EventHandler(this.mi_colorrow_Click);
            // 
            // mi_delrow
            // 
            this.mi_delrow.Name = "mi_delrow";
            this.mi_delrow.Size = new System.Drawing.Size(181, 24);
            this.mi_delrow.Text = "remove row";
            this.mi_delrow.Click += new System.EventHandler(this.mi_delrow_Click);
            // 
            // mi_delcol
            // 
            this.mi_delcol.Name = "mi_delcol";
            this.mi_delcol.Size = new System.Drawing.Size(181, 24);
            this.mi_delcol.Text = "remove column";
            this.mi_delcol.Click += new System.EventHandler(this.mi_delcol_Click);
            // 
            // mi_jumptounit
            // 
            this.mi_jumptounit.Name = "mi_jumptounit";
            this.mi_jumptounit.Size = new System.Drawing.Size(181, 24);
            this.mi_jumptounit.Text = "jump to unit";
            this.mi_jumptounit.Click += new System.EventHandler(this.mi_jumptounit_Click);
            // 
            // BarChartContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "BarChartContainer";
            this.Size = new System.Drawing.Size(200, 185);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BarChartContainer_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseClickHandler);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.MouseDoubleClickHandler);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BarChartContainer_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.MouseMoveHandler);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BarChartContainer_MouseUp);
            this.Resize += new System.EventHandler(this.BarChartContainer_Resize);
            this.cm_barchart.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
