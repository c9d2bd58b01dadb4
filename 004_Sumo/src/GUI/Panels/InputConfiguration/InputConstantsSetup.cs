/*
 * Drives a WinForms tab panel that edits process-unit input parameters: a four-way split holds a
 * list of parameter tables, the plant drawing board, a picture of the selected unit with tool
 * buttons, and the grids that edit the chosen table. Selecting units on the board raises
 * Table_SelectionChanged, which refreshes the unit's parameters, fills lb_partable and selects an
 * entry; that selection makes lb_partable_SelectedIndexChanged load either a parameter grid or a
 * matrix grid. Edits in the grids come back through event handlers that build commands for every
 * selected unit holding the same parameter symbol and run them as one undo group. Init must run
 * before selection handling does anything, because most handlers need _table, and
 * ConnectBDBToPanel supplies the board that owns the selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using System.Drawing;
using System.Windows.Forms;

using Sumo.Support.DataManipulation;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using Sumo.SumoExport;
using Sumo.Logic.Projects;
using Sumo.Support.Conversion;
using Sumo.Support.Undomanager;
using Sumo.Support.Logging;
using Sumo.Engine;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Panels.InputConfiguration
{
    using Sumo.GUI.Basic.CategoryViewers;
    using Sumo.GUI.Basic.Panels;
    using Sumo.GUI.Basic.TableViews;
    using Sumo.GUI.Basic.TableViews.ArrayDescriptors;
    using Sumo.GUI.Basic.TableViews.Interfaces;
    using Sumo.GUI.Basic.TableViews.MatrixView;
    using Sumo.GUI.Basic.TableViews.ParameterDescriptors;

    internal partial class InputConstantsSetup : SumoTabPanel
    {
        /// <summary>
        /// Remembers, per unit class name (Shared.CompName), the last table name and grid cell, so
        /// reselecting any unit of that class reopens the same table at the same cell.
        /// </summary>
        Dictionary<string, StoredTableDate> _selectedTableForClass = new Dictionary<string, StoredTableDate>();
        /// <summary>
        /// Drawing board whose PlantView selection drives this panel; ConnectBDBToPanel sets it, or
        /// Table_SelectionChanged fetches it from the project environment when it is still null.
        /// </summary>
        BasicDrawingBoard pn;
        /// <summary>
        /// Set by Init; Table_SelectionChanged returns at once while it is null, and most other
        /// handlers use it without checking.
        /// </summary>
        WorkingTable _table;
        /// <summary>
        /// Unit whose tables are listed and drawn; null when nothing is selected, or when a pipe
        /// unit is selected while the "Energy" global attribute is off.
        /// </summary>
        ProcUnit _elementinfoshown;
        /// <summary>
        /// Pool of tool buttons that is reused across selections; it grows as needed and never
        /// shrinks, and unused buttons are only hidden.
        /// </summary>
        List<Button> _tools = new List<Button>();
        ProtoEngine _engine;
        bool _showadvancedparameters = false;
        /// <summary>
        /// Entry of _selectedTableForClass for the class shown now; DataGridView_CellEnter writes
        /// the current cell into it.
        /// </summary>
        StoredTableDate _current = null;
        /// <summary>
        /// True while lb_partable_SelectedIndexChanged is loading a grid, so that the CellEnter
        /// events caused by filling do not overwrite the stored cell.
        /// </summary>
        bool _filling = false;

        public Sumo.Logic.Projects.V1.BasicProject Project { get; set; }

        public bool ShowAdvancedParameters
        {
            get { return _showadvancedparameters; }
            // Setting this rebuilds the table list at once, because Table_SelectionChanged skips
            // tables marked advanced unless this is true.
            set
            {
                _showadvancedparameters = value;
                this.Table_SelectionChanged(this, EventArgs.Empty);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // WS_EX_COMPOSITED paints the window and all its descendants bottom to top with
                // double buffering, which reduces flicker when the overlaid grids repaint; it
                // needs WS_CLIPCHILDREN cleared.
                CreateParams cp = base.CreateParams;
                // WS_CLIPCHILDREN off, WS_EX_COMPOSITED on
                cp.Style &= ~0x02000000;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        public InputConstantsSetup()
        {
            this.InitializeComponent();

            // Leaving the array overlay closes the expansion in the parameter grid, the same as
            // pressing Escape in KeyPressed.
            this.stv_arrays.LostFocus += this.Stv_arrays_LostFocus;

            // The list draws an entry in bold when lb_partable_IsBoldItem finds a value that
            // differs from its default.
            this.lb_partable.IsBoldItem.RegisterPermanent(lb_partable_IsBoldItem);

            this.fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);

            // Brings the label and the library viewer to the front so that their docking order
            // puts the label at the top and fills the rest with the viewer.
            this.lb_unused.BringToFront();
            this.ml_chooser.BringToFront();

            // The left panel's scrollbar drives the library viewer's scroll offset through
            // VerticalScrollBar_Scroll.
            this.pn_left.VerticalScrollBar.ValueChanged.RegisterPermanent(VerticalScrollBar_Scroll);
            this.pn_left.VerticalScrollBar.AttachedToControl = this.ml_chooser;

            // No array is expanded at start, so stv_arrays_ValueChanged ignores edits until
            // ExpandArray sets this.
            this.ExpandedArray = null;
            // Both grids report cell entry to the same handler; only one of them is visible at a
            // time, so they can share one stored cell per class.
            this.stv_parameters.DataGridView.CellEnter += this.DataGridView_CellEnter;
            this.stv_matrix.DataGridView.CellEnter += this.DataGridView_CellEnter;

            // tableview 
            this.stv_parameters.UnitConverter = Sumo.Support.Conversion.UnitConverter.MasterInstance;
            this.stv_parameters.ValueChanged.RegisterPermanent(this.stv_parameters_ValueChanged);
            this.stv_parameters.FormatChanged.RegisterPermanent(this.stv_parameters_FormatChanged);
            this.stv_parameters.ExpansionClicked.RegisterPermanent(this.stv_parameters_ExpansionClicked);
            this.stv_parameters.CellChanged.RegisterPermanent(this.stv_parameters_CellChanged);

            // The array overlay's columns are fixed here, while the columns of the parameter grid
            // are set later in Init.
            List<IColumnDescriptor<ArrayRow>> columns = new List<IColumnDescriptor<ArrayRow>>();
            columns.Add(ArrayIndexDescriptor.Instance);
            columns.Add(ArrayDefaultDescriptor.Instance);
            columns.Add(ArrayValueDescriptor.Instance);
            columns.Add(ArrayUnitDescriptor.Instance);
            this.stv_arrays.Columns = columns;
            this.stv_arrays.ParameterDescriptor = Sumo.GUI.Basic.TableViews.ArrayDescriptors.ArrayDescriptor.Instance;
            this.stv_arrays.UnitConverter = Sumo.Support.Conversion.UnitConverter.MasterInstance;
            this.stv_arrays.ValueChanged.RegisterPermanent(this.stv_arrays_ValueChanged);

            this.stv_matrix.UnitConverter = Sumo.Support.Conversion.UnitConverter.MasterInstance;
            this.stv_matrix.ParameterDescriptor = Sumo.GUI.Basic.TableViews.MatrixView.MatrixDescriptor.Instance;
            this.stv_matrix.CellChanged.RegisterPermanent(this.stv_matrix_CellChanged);

            // These controls are registered with HoverFocusHelper, whose RestoreFocus is called at
            // the end of Table_SelectionChanged.
            HoverFocusHelper.RegisterControl(this.lb_partable);
            HoverFocusHelper.RegisterControl(this.stv_arrays.DataGridView);
            HoverFocusHelper.RegisterControl(this.stv_matrix.DataGridView);
            HoverFocusHelper.RegisterControl(this.stv_parameters.DataGridView);
        }

        private void InputConstantsSetup_VisibleChanged(object sender, EventArgs e)
        {
            // Runs only after Init has supplied _table; it reapplies the scroll range and the
            // project's splitter ratios, then rebuilds the view from the current board selection.
            if (this.Visible && this._table != null)
            {
                this.pn_left_Resize(sender, e);
                this.fp.VerticalSplit = this._table.Project.VerticalSplitterPercentagle;
                this.fp.HorizontalSplit = this._table.Project.HorizontalSplitterPercentagle;
                this.Table_SelectionChanged(null, null);
            }

            // The array overlay is hidden on every visibility change, shown or hidden, so an open
            // expansion never survives a tab switch.
            this.stv_arrays.Hide();
        }

        private void Stv_arrays_LostFocus(object sender, EventArgs e)
        {
            this.stv_parameters.CloseExpansion();
        }

        private void DataGridView_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Positions are recorded only when a class entry is active and no fill is in progress;
            // with e.g. row 2 and column 3 stored, the next Table_SelectionChanged for that class
            // reselects that cell.
            if (this._current != null && !this._filling)
            {
                this._current.Row = e.RowIndex;
                this._current.Column = e.ColumnIndex;
            }
        }

        /// <summary>
        /// Stores the table and engine that every later handler depends on, registers translated
        /// texts, and sets the six columns of the parameter grid.
        /// </summary>
        public void Init(WorkingTable table, ProtoEngine engine)
        {
            this._table = table;
            this._engine = engine;
            LanguageSupport lang = LanguageSupport.Instance();

            lang.AddControl(this.lb_inputtableslist, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_TABLES_LIST");
            lang.AddControl(this.lb_unused, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_UNUSED_PANEL");

            lang.AddControl(this.bt_resettodefault, LanguageSupport.ControlText, "@TR_INPUTSETUP_BUTTON_RESETTODEFAULT");
            // The key for the advanced button follows the current ShowAdvancedParameters state;
            // bt_puparams_Click registers a new key each time the state flips.
            lang.AddControl(this.bt_puparams, LanguageSupport.ControlText, this.ShowAdvancedParameters ? "@TR_INPUTSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_INPUTSETUP_PARAMETERS_SHOWALL");

            lang.LanguageChanged.RegisterPermanent(Lang_LanguageChanged);

            // table view
            List<IColumnDescriptor<TableViewParameter>> columns = new List<IColumnDescriptor<TableViewParameter>>();
            columns.Add(NameDescriptor.Instance);
            columns.Add(DefaultDescriptor.Instance);
            columns.Add(ValueDescriptor.Instance);
            columns.Add(UnitDescriptor.Instance);
            columns.Add(AOSTDescriptor.Instance);
            columns.Add(CommentDescriptor.Instance);

            this.stv_parameters.Columns = columns;
            this.stv_parameters.ParameterDescriptor = Sumo.GUI.Basic.TableViews.ParameterDescriptors.ParameterDescriptor.Instance;

            // Splitter ratios are restored only when the table already has a project; otherwise
            // the designer's 0.5 splits stay.
            if (this._table.Project != null)
            {
                this.fp.HorizontalSplit = this._table.Project.HorizontalSplitterPercentagle;
                this.fp.VerticalSplit = this._table.Project.VerticalSplitterPercentagle;
            }
            // A change of the variable identifier setting reloads the shown table through the same
            // handler that a list selection uses.
            SumoSettings.GUISettings.VariableIdentifierChanged.RegisterPermanent(this.lb_partable_SelectedIndexChanged);
        }
        void Lang_LanguageChanged(object sender, EventArgs e)
        {
            // Clears the cached View of each parameter of each unit, then ForceRefreshTable
            // rebuilds the grid so it is filled with the new language.
            foreach (ProcUnit tempPU in this._table.Units.Values)
            {
                foreach (Parameter tempParam in tempPU.Parameters.ParameterByKey.Values)
                {
                    tempParam.View = null;
                }
            }
            ForceRefreshTable();
        }

        /// <summary>
        /// Handles the stv parameters cell changed event
        /// </summary>
        /// <param name="obj">Event sender</param>
        private void stv_parameters_CellChanged(object obj, EventArgsTableGeneralArgs<TableViewParameter> e)
        {
            // AOST edits are copied to each selected unit that has a parameter with the same
            // symbol whose flag differs; e.g. with three units selected, two holding the symbol
            // and one of them already matching, a single command is created.
            if (e.Column == AOSTDescriptor.Instance)
            {
                Parameter param = e.Parameter.Tag as Parameter;

                List<ICommand> commands = new List<ICommand>();
                bool aost = e.Parameter.AOST;
                foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
                {
                    if (pu.Parameters.ParameterBySymbol.ContainsKey(param.Symbol)
                       && pu.Parameters.ParameterBySymbol[param.Symbol].AvailableOnSimulateTab != aost)
                    {
                        commands.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.ChangeParameterAOSTCommand(Project, null, pu, pu.Parameters.ParameterBySymbol[param.Symbol], aost, this.stv_parameters));
                    }
                }
                // The group is opened only when there is work, so one undo reverts the flag on all
                // affected units together.
                if (commands.Count > 0)
                {
                    UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                    foreach (ICommand command in commands)
                    {
                        UndoManager.Instance.Execute(command);
                    }
                    UndoManager.Instance.FinishGroupCommandExecution();
                }
            }
            // Comment edits go to each selected unit holding the symbol, or to the shown parameter
            // alone when no unit is selected; the undo group is opened even when no command
            // results.
            if (e.Column == CommentDescriptor.Instance)
            {
                if (e.Parameter != null && e.Parameter.Tag != null)
                {
                    Parameter par = e.Parameter.Tag as Parameter;
                    if (par != null)
                    {
                        UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                        List<ICommand> commands = new List<ICommand>();
                        if (this.pn.PlantView.SelectedUnits.Any())
                        {

                            foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
                            {
                                if (pu.Parameters.ParameterBySymbol.ContainsKey(par.Symbol))
                                {
                                    Parameter pa = pu.Parameters.ParameterBySymbol[par.Symbol];
                                    commands.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.ChangeParameterCommentCommand(this.Project, pa, e.Parameter.Comment, this.stv_parameters));
                                }
                            }
                        }
                        else
                        {
                            commands.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.ChangeParameterCommentCommand(this.Project, par, e.Parameter.Comment, this.stv_parameters));
                        }

                        foreach (ICommand command in commands)
                        {
                            UndoManager.Instance.Execute(command);
                        }
                        UndoManager.Instance.FinishGroupCommandExecution();
                        // Repaints the list so that the bold flags of lb_partable_IsBoldItem
                        // reflect the new state.
                        this.lb_partable.Refresh();
                    }
                }

                this.pn.Refresh();
            }
        }

        private void stv_matrix_CellChanged(object sender, EventArgsTableGeneralArgs<MatrixRow> e)
        {
            // Each matrix column wraps one parameter; the row's Index is 1-based, so row 3 edits
            // array element 2 of that column's parameter.
            MatrixColumn mc = e.Column as MatrixColumn;
            UndoManager.Instance.Execute(new Sumo.GUI.Panels.InputConfiguration.Commands.SetMatrixElementValueCommand(this.Project, mc.Parameter.Tag, mc.Parameter.ArrayValues[e.Parameter.Index - 1], this.stv_matrix, e.Parameter.Index, _engine));
            // Copies the new array values from the tagged parameter into the column's view before
            // the grid redraws.
            mc.Parameter.UpdateArrayValues(mc.Parameter.Tag);
            this.stv_matrix.RefreshData();
        }

        private void stv_arrays_ValueChanged(object obj, EventArgsTableParameterArgs<ArrayRow> e)
        {
            // Edits are handled only while ExpandArray has an array open; ExpansionClicked with
            // Open false clears this.
            if (this.ExpandedArray != null)
            {
                List<ICommand> commads = new List<ICommand>();
                foreach (ProcUnit pu in this._table.Project.Environment.DrawingBoard.PlantView.SelectedUnits)
                {
                    // Refreshes each selected unit's parameters first, so that the symbol lookup
                    // below sees the current parameter set.
                    this._table.Project.Environment.UnitExpander.UpdateUnitParameters(_table, pu);
                    if (pu.Parameters.ParameterBySymbol.ContainsKey(e.Parameter.Owner.Symbol))
                    {
                        Parameter pa = pu.Parameters.ParameterBySymbol[e.Parameter.Owner.Symbol];
                        // The row Index is 1-based, so the element exists only if the count is at
                        // least Index; e.g. Index 3 needs 3 or more values and writes element 2,
                        // and shorter arrays on other units are skipped.
                        if (pa.ArrayValues.Count >= e.Parameter.Index)
                        {
                            commads.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.SetArrayElementValueCommand(this.Project, pa, e.Parameter.Index - 1, e.Parameter.Value, this.stv_parameters, this, this._engine, e.Parameter));
                        }
                    }
                }

                // All the element writes form one undo group, so a single undo restores every
                // selected unit.
                if (commads.Count > 0)
                {
                    UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                    foreach (ICommand command in commads)
                    {
                        UndoManager.Instance.Execute(command);
                    }
                    UndoManager.Instance.FinishGroupCommandExecution();
                }

                // Updates the collapsed row of the parameter grid so that it shows the new element
                // values.
                if (e.Parameter.Owner.View != null)
                {
                    e.Parameter.Owner.View.UpdateArrayValues(e.Parameter.Owner);
                    this.stv_parameters.RefreshData();
                }
            }
        }

        public Parameter ExpandedArray { get; set; }

        /// <summary>
        /// Builds one ArrayRow per element with 1-based Index, the element default and the current
        /// value taken from the view, then lays the overlay grid over the parameter grid under the
        /// expanded row.
        /// </summary>
        public void ExpandArray(Parameter p, TableViewParameter tv)
        {
            this.ExpandedArray = p;
            List<ArrayRow> dt = new List<ArrayRow>();
            for (int i = 0; i < p.ArrayLength; i++)
            {
                ArrayRow ar = new ArrayRow();
                ar.Index = i + 1;
                ar.Owner = p;
                ar.Name = tv.Name;
                ar.NativeUnit = p.Unit;
                ar.CurrentUnit = "!!SystemDefault!!";
                ar.Default = SumoConverter.ToDouble(p.GetDefaultValueForArrayElementIndex(i));
                ar.Decimals = tv.Decimals;
                // Values come from the view's ArrayValues, while defaults come from the parameter
                // itself.
                ar.Value = tv.ArrayValues[i];
                dt.Add(ar);
            }
            this.stv_arrays.DataSource = dt;

            // The overlay is inset 20 pixels on both sides; with a parameter grid 271 wide it
            // starts 231 wide at x 20, before being narrowed to CalculatedWidth.
            int x = 20;
            int y = this.stv_parameters.ExpansionY;

            this.stv_arrays.Width = this.stv_parameters.Width - x - 20;
            this.stv_arrays.Left = x;
            // The height covers the header plus every row, so the overlay needs no scrollbar of
            // its own; the rows exist at this point because DataSource was set above.
            int h = this.stv_arrays.DataGridView.ColumnHeadersHeight + this.stv_arrays.DataGridView.Rows.Cast<DataGridViewRow>().Sum(r => r.Height);
            this.stv_arrays.Height = h;
            this.stv_arrays.Top = this.Height - h;
            this.stv_arrays.Top = y;

            this.stv_arrays.Show();
            this.stv_arrays.Focus();

            // Narrows the overlay to the width its columns need when that is less than the inset
            // width; it is never widened.
            int maxwidth = this.stv_arrays.CalculatedWidth;
            if (maxwidth < this.stv_arrays.Width)
            {
                this.stv_arrays.Width = maxwidth;
            }
        }

        /// <summary>
        /// Handles the stv parameters expansion clicked
        /// </summary>
        /// <param name="obj">Event sender</param>
        private void stv_parameters_ExpansionClicked(object obj, EventArgsExpansionClicked<TableViewParameter> e)
        {
            // Opening expands only parameters with at least one array rule; in every other case,
            // including null tags, the click does nothing.
            if (e.Open == true)
            {
                if (e.Parameter != null && e.Parameter.Tag != null)
                {
                    Parameter parameter = e.Parameter.Tag as Parameter;
                    if (parameter != null)
                    {
                        if (parameter.Rule_Array.Count > 0)
                        {
                            this.ExpandArray(parameter, parameter.View);
                            return;
                        }
                    }
                }
            }
            else
            {
                // Clearing ExpandedArray makes stv_arrays_ValueChanged ignore late edits from the
                // hidden overlay.
                this.ExpandedArray = null;
                this.stv_arrays.Hide();
            }
        }

        /// <summary>
        /// Handles the stv parameters value value changed event
        /// </summary>
        /// <param name="obj">Event sender</param>
        private void stv_parameters_ValueChanged(object obj, EventArgsTableParameterArgs<TableViewParameter> e)
        {
            // A value edit goes to each selected unit that holds the same symbol, or to the shown
            // parameter alone when nothing is selected, and all edits share one undo group.
            if (e.Parameter != null && e.Parameter.Tag != null)
            {
                Parameter par = e.Parameter.Tag as Parameter;
                if (par != null)
                {
                    UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                    List<ICommand> commands = new List<ICommand>();
                    if (this.pn.PlantView.SelectedUnits.Any())
                    {

                        foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
                        {
                            // Refreshes the unit's parameters before the lookup, and copies the
                            // grid's Errorous flag onto each target before its command runs.
                            this._table.Project.Environment.UnitExpander.UpdateUnitParameters(_table, pu);
                            if (pu.Parameters.ParameterBySymbol.ContainsKey(par.Symbol))
                            {
                                Parameter pa = pu.Parameters.ParameterBySymbol[par.Symbol];
                                pa.Errorous = e.Parameter.Errorous;
                                commands.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.ChangeSetParameterValueCommand(this.Project, pa, e.Parameter.Value, this.stv_parameters, this._engine));
                            }
                        }
                    }
                    else
                    {
                        par.Errorous = e.Parameter.Errorous;
                        commands.Add(new Sumo.GUI.Panels.InputConfiguration.Commands.ChangeSetParameterValueCommand(this.Project, par, e.Parameter.Value, this.stv_parameters, this._engine));
                    }
                    foreach (ICommand command in commands)
                    {
                        UndoManager.Instance.Execute(command);
                    }
                    UndoManager.Instance.FinishGroupCommandExecution();
                    this.lb_partable.Refresh();
                }
            }

            // The board is repainted even when the edit had no parameter tag, so the unit marks
            // stay current.
            this.pn.Refresh();
        }

        private void stv_parameters_FormatChanged(object obj, EventArgsFormatChanged<TableViewParameter> e)
        {
            // A format change sets Decimals on the matching parameter of each selected unit and on
            // the shown one; this does not go through the undo manager.
            foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
            {
                if (pu.Parameters.ParameterBySymbol.ContainsKey(e.Parameter.Symbol))
                {
                    pu.Parameters.ParameterBySymbol[e.Parameter.Symbol].Decimals = e.Format.Decimals;
                }
            }

            e.Parameter.Tag.Decimals = e.Parameter.Decimals = e.Format.Decimals;
        }

        /// <summary>
        /// Embeds the board in the top-right panel and configures it for selection only; pn keeps
        /// the first board it received, so later calls set up and re-add that board, not the
        /// argument.
        /// </summary>
        public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
        {
            if (drawingBoard == null)
            {
                return;
            }

            if (pn == null)
            {
                pn = drawingBoard;
            }

            // Returning here when the board is already embedded keeps SelectionChanged from being
            // registered twice.
            if (pn_right.Contains(pn))
            {
                return;
            }

            pn.AllowBasicUnitSelect = true;
            pn.WarnEmptyPorts = false;
            pn.AllowMoveElements = true;
            pn.AllowPopupPanels = false;
            pn.AllowRectangleUnitSelect = true;
            // Plant editing is turned off while the board sits on this panel; units can still be
            // selected and moved.
            pn.EnablePlantModifiers(false);
            pn.SetScrollBars(this.pn_right.HorizontalScrollBar, this.pn_right.VerticalScrollBar);
            pn_right.Controls.Add(pn);
            pn.PlantView.SelectionChanged.RegisterPermanent(this.Table_SelectionChanged);
            pn.BringToFront();

            // Focus goes to whichever grid is showing, and to the board only when neither grid is
            // visible.
            if (this.stv_parameters.Visible)
            {
                this.stv_parameters.Focus();
            }
            else if (this.stv_matrix.Visible)
            {
                this.stv_matrix.Focus();
            }
            else
            {
                pn.Focus();
            }
        }

        /// <summary>
        /// Undoes ConnectBDBToPanel, so that selection changes made elsewhere no longer rebuild
        /// this panel while it is detached.
        /// </summary>
        public void DisconnectBDBFromPanel()
        {
            if (!pn_right.Contains(pn))
            {
                return;
            }

            pn.PlantView.SelectionChanged.Unregister(this.Table_SelectionChanged);
            pn_right.Controls.Remove(pn);
        }

        /// <summary>
        /// Rebuilds the whole panel for the board's selection: it picks the unit, refreshes its
        /// parameters, lists its tables, restores the remembered table and cell for its class, and
        /// rebuilds the tool buttons and the picture column.
        /// </summary>
        private void Table_SelectionChanged(object sender, EventArgs e)
        {
            if (this._table == null)
            {
                return;
            }

            if (pn == null)
            {
                pn = _table.Project.Environment.DrawingBoard;
            }

            int active_column = 0;
            int active_row = 0;

            // With several units selected but no primary one, the first selected unit becomes
            // primary, so its tables are the ones listed.
            if (pn.PlantView.Selected == null && this.pn.PlantView.SelectedUnits.Any())
            {
                pn.PlantView.Selected = this.pn.PlantView.SelectedUnits.First();
            }

            this.lb_partable.Items.Clear();

            // Every pooled tool button is hidden first; only those for tools active on the new
            // unit are shown again below.
            foreach (Button bt in this._tools)
            {
                bt.Hide();
            }

            this._elementinfoshown = pn.PlantView.Selected;
            // Pipe units are shown only when the "Energy" global attribute is on; otherwise they
            // count as no selection.
            if (this._elementinfoshown != null && !this._table.GetGlobalAttributeValue("Energy")
                 && UnitPalette.Instance().IsPipeUnit(this._elementinfoshown))
            {
                this._elementinfoshown = null;
            }

            // Plantwide elements and ordinary units refresh their parameters in different ways;
            // with nothing to show, all views are hidden and the method stops.
            if (this._table.IsPlantwide(this._elementinfoshown))
            {
                this._table.Project.Environment.UnitExpander.UpdatePlantwideParameters(this._table);
            }
            else if (this._elementinfoshown != null)
            {
                this._table.Project.Environment.UnitExpander.UpdateUnitParameters(this._table, _elementinfoshown);
            }
            else
            {
                this.pb_elemshow.Visible = false;
                this.stv_arrays.Visible = false;
                this.stv_parameters.Visible = false;
                this.stv_matrix.Visible = false;
                return;
            }

            string selected = string.Empty;
            string classname = this._elementinfoshown.Shared.CompName;
            // With no stored entry for the class, the first visible table is selected and no cell
            // is restored.
            if (this._selectedTableForClass.ContainsKey(classname))
            {
                selected = this._selectedTableForClass[classname].Name;
                active_row = this._selectedTableForClass[classname].Row;
                active_column = this._selectedTableForClass[classname].Column;
            }


            this.pb_elemshow.Visible = true;

            int i = 0;
            int a = 0;
            // i counts only the visible tables, so a is a position in the list; e.g. tables A
            // (advanced), B and C with C remembered and advanced hidden give the list B, C and a =
            // 1.
            foreach (ParameterTable tempTable in this._elementinfoshown.Parameters.Tables)
            {
                if (this.ShowAdvancedParameters
                    || !tempTable.MarkedAdvanced)
                {
                    this.lb_partable.Items.Add(new ParameterTableEntry(tempTable));
                    if (selected == tempTable.Name)
                    {
                        a = i;
                    }

                    i++;
                }
            }

            if (this.lb_partable.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which loads the grid; the list
                // was cleared above, so the index always changes here.
                this.lb_partable.SelectedIndex = a;

                // A stored column of 0 means no cell was recorded, so a cell in the first column
                // is never restored; row and column are bounds-checked against the grid just
                // filled.
                if (active_column > 0 && active_row >= 0)
                {
                    if (this.stv_parameters.Visible && active_row < this.stv_parameters.DataGridView.Rows.Count && active_column < this.stv_parameters.Columns.Count)
                    {
                        this.stv_parameters.DataGridView.CurrentCell = this.stv_parameters.DataGridView.Rows[active_row].Cells[active_column];
                    }
                    else if (this.stv_matrix.Visible && active_row < this.stv_matrix.DataGridView.Rows.Count && active_column < this.stv_matrix.Columns.Count)
                    {
                        this.stv_matrix.DataGridView.CurrentCell = this.stv_matrix.DataGridView.Rows[active_row].Cells[active_column];
                    }
                }
            }
            else
            {
                this.stv_parameters.Hide();
                this.stv_arrays.Hide();
                this.stv_matrix.Hide();
            }

            // The picture column is as wide as the widest of the unit drawing, the unit's name,
            // the reset button text and every active tool name; the splitter is then placed 10
            // pixels beyond it.
            int width = (int)this._elementinfoshown.Size.Width;

            Size temp = TextRenderer.MeasureText(this.pn.PlantView.Selected.VisibleName, SystemFonts.DefaultFont);
            if (temp.Width > width)
            {
                width = temp.Width;
            }
            temp = TextRenderer.MeasureText(this.bt_resettodefault.Text, SystemFonts.DefaultFont);
            if (temp.Width > width)
            {
                width = temp.Width;
            }

            int j = 0;
            for (i = 0; i < (_elementinfoshown as ProcUnit).Shared.Tools.Count; i++)
            {
                if ((_elementinfoshown as ProcUnit).Shared.Tools[i].IsToolActiveForPU(this._elementinfoshown as ProcUnit))
                {
                    temp = TextRenderer.MeasureText((_elementinfoshown as ProcUnit).Shared.Tools[i].Name, SystemFonts.DefaultFont);
                    if (temp.Width > width)
                    {
                        width = temp.Width;
                    }

                    // Creates a new button only when the pool has fewer than j + 1 entries;
                    // sending the reset button to the back keeps it docked at the very bottom,
                    // under the tool buttons.
                    if (this._tools.Count <= j)
                    {
                        Button newbutton = new Button();
                        newbutton.Tag = i;
                        newbutton.Dock = DockStyle.Bottom;
                        this.sc_table.Panel1.Controls.Add(newbutton);
                        _tools.Add(newbutton);
                        this.bt_resettodefault.SendToBack();
                        newbutton.Click += this.ToolButton_Click;
                    }

                    // Tag holds the tool's index in Shared.Tools, not the button's position; e.g.
                    // with tools 0 and 2 active, button 0 gets Tag 0 and button 1 gets Tag 2.
                    this._tools[j].Tag = i;

                    LanguageSupport.Instance().AddControl(
                        this._tools[j],
                        LanguageSupport.ControlTextPC,
                        (_elementinfoshown as ProcUnit).Shared.Tools[i].Name);

                    this._tools[j].Height = this.bt_resettodefault.Height;
                    // A tool already present for the unit is shown with the hover colour; other
                    // tools take the reset button's colour.
                    this._tools[j].BackColor = (_elementinfoshown as ProcUnit).Shared.Tools[i].IsToolPresentForPU(_elementinfoshown as ProcUnit)
                        ? Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Hover
                        : this.bt_resettodefault.BackColor;

                    this._tools[j].FlatStyle = this.bt_resettodefault.FlatStyle;
                    this._tools[j].Show();
                    j++;
                }
            }

            this.pb_elemshow.Refresh();

            this.sc_table.SplitterDistance = width + 10;

            HoverFocusHelper.RestoreFocus();
        }

        /// <summary>
        /// Looks up the tool by the index stored in Tag, starts the process for the path or command
        /// that the tool returns for this unit, and marks the button with the same colour used for
        /// a present tool.
        /// </summary>
        private void ToolButton_Click(object sender, EventArgs e)
        {
            int index = (int)(sender as Button).Tag;
            Process.Start(
                (this._elementinfoshown as ProcUnit).Shared.Tools[index].GetPUSpecificTool(
                this._elementinfoshown as ProcUnit));

            (sender as Button).BackColor = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Hover;
        }

        protected override void OnTabPanelEntered() { }
        protected override void OnTabPanelLeft() { }

        /// <summary>
        /// Runs the clearing on the control's UI thread, waiting for it to finish when it is called
        /// from another thread.
        /// </summary>
        public void ClearControl()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => this.doClearControl()));
                return;
            }

            this.doClearControl();
        }

        /// <summary>
        /// Empties the list and hides the picture and all three grids, leaving the panel with
        /// nothing shown.
        /// </summary>
        private void doClearControl()
        {
            this.lb_partable.Items.Clear();
            this.pb_elemshow.Visible = false;
            this.stv_parameters.Hide();
            this.stv_matrix.Hide();
            this.stv_arrays.Hide();
        }

        public void ObjectXML(IStringBuilder sbuilder, string tab) { }

        public void FromXML(System.Xml.XmlNode node) { }

        /// <summary>
        /// Draws the shown unit with its name and marks, adding the error style when the unit is
        /// not working; the centre is offset by 10 and 20 pixels, so a 60 by 40 unit is centred at
        /// (40, 40).
        /// </summary>
        private void pb_elemshow_Paint(object sender, PaintEventArgs p)
        {
            if (this._elementinfoshown != null)
            {
                ProcUnit.PUPaintOptions pops = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
                if (!this._elementinfoshown.IsWorking())
                {
                    pops = pops | ProcUnit.PUPaintOptions.Errorous;
                }
                this._elementinfoshown.PaintRec(
                    p.Graphics,
                    this._elementinfoshown.Size.Width / 2f + 10f,
                    this._elementinfoshown.Size.Height / 2f + 20f,
                    this._elementinfoshown.Size.Width,
                    this._elementinfoshown.Size.Height,
                    1f,
                    pops);
            }
        }

        /// <summary>
        /// Loads the grid for the selected table; it also runs from ForceRefreshTable and from
        /// VariableIdentifierChanged, and does nothing when no list entry is selected.
        /// </summary>
        private void lb_partable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.lb_partable.SelectedIndex >= 0)
            {
                if (this.pn.PlantView.Selected != null)
                {
                    this._elementinfoshown = this.pn.PlantView.Selected;
                    this.bt_resettodefault.Show();

                    this.pb_elemshow.Visible = true;
                    this.pb_elemshow.Width = (int)this._elementinfoshown.Size.Width + 20;
                    this.stv_parameters.Left = this.pb_elemshow.Right;
                }

                ParameterTable mt = (this.lb_partable.SelectedItem as ParameterTableEntry).Table;
                string classname = this._elementinfoshown.Shared.CompName;

                // Creates the class entry on first use; the table name is stored right away, while
                // row and column are filled by CellEnter once _filling is false again.
                if (!this._selectedTableForClass.ContainsKey(classname))
                {
                    this._selectedTableForClass[classname] = new StoredTableDate();
                }
                this._filling = true;
                this._current = this._selectedTableForClass[classname];
                this._current.Name = mt.Name;
                // A matrix table gets one index column plus one column per non-constant parameter;
                // every such parameter must have array values and the same array length.
                if (mt.Rule_Matrix)
                {
                    this.stv_parameters.Hide();
                    this.stv_arrays.Hide();
                    this.bt_resettodefault.Hide();

                    if (this.stv_matrix.Columns != null)
                    {
                        this.stv_matrix.Columns.Clear();
                    }
                    else
                    {
                        this.stv_matrix.Columns = new List<IColumnDescriptor<MatrixRow>>();
                    }

                    this.stv_matrix.Columns.Add(IndexColumn.Instance);

                    List<MatrixRow> dt = new List<MatrixRow>();

                    int length = -1;
                    bool exitLoop = false;
                    foreach (Parameter item in mt.Rows)
                    {
                        if (!item.Rule_Constant)
                        {
                            this.stv_matrix.Columns.Add(new MatrixColumn(TableViewParameter.FromParameter(item)));
                            // An empty or missing array, or a length differing from the first
                            // column's (e.g. lengths 4, 4, 3 fail at the third), broadcasts an
                            // error, clears the columns and leaves the matrix hidden.
                            if (item.ArrayLength == 0 || item.ArrayValues == null)
                            {
                                string errortext = LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID", classname, mt.Name);
                                string suggestion = LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID_SUGGESTION");
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, errortext, suggestion, BasicErrorTypes.Error));
                                this.stv_matrix.Columns.Clear();
                                exitLoop = true;
                                break;
                            }

                            if (length < 0)
                            {
                                length = item.ArrayLength;
                            }
                            else if (length != item.ArrayLength)
                            {
                                string errortext = LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID", classname, mt.Name);
                                string suggestion = LanguageSupport.Instance().Translate("@ERROR_INPUTSETUP_GUIMATRIX_INVALID_SUGGESTION");
                                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization, errortext, suggestion, BasicErrorTypes.Error));
                                this.stv_matrix.Columns.Clear();
                                exitLoop = true;
                                break;
                            }
                        }
                    }

                    if (!exitLoop)
                    {
                        // Builds rows numbered 0 through length; stv_matrix_CellChanged reads
                        // array element Index minus one. If every row is constant, length stays -1
                        // and the matrix is shown with no rows.
                        for (int i = 0; i <= length; i++)
                        {
                            var mr = new MatrixRow();
                            mr.Index = i;
                            dt.Add(mr);
                        }
                        this.stv_matrix.DataSource = dt;
                        this.stv_matrix.Show();
                        this.stv_matrix.Focus();
                    }
                }
                else
                {
                    // A plain table shows one row per parameter, with the current cell placed on
                    // column index 3 of the first row when any rows exist.
                    List<TableViewParameter> dt = new List<TableViewParameter>();

                    this.stv_matrix.Hide();
                    this.bt_resettodefault.Show();

                    foreach (Parameter item in mt.Rows)
                    {
                        dt.Add(TableViewParameter.FromParameter(item));
                    }

                    this.stv_parameters.Show();
                    this.stv_parameters.DataSource = dt;

                    if (this.stv_parameters.DataGridView.Rows.Count > 0)
                    {
                        this.stv_parameters.DataGridView.CurrentCell = this.stv_parameters.DataGridView.Rows[0].Cells[3];
                    }

                    this.stv_parameters.Focus();
                }

                // Cell entries are recorded again only from here on, so the automatic cell
                // placement above is not stored.
                this._filling = false;

                this.Refresh();
            }
        }

        /// <summary>
        /// Resets whichever grid is visible inside one undo group, so a single undo brings back all
        /// the values it changed; layout is suspended while the grid updates.
        /// </summary>
        private void bt_resettodefault_Click(object sender, EventArgs e)
        {
            this.SuspendLayout();
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());

            if (this.stv_parameters.Visible)
            {
                this.stv_parameters.Reset();
            }
            if (this.stv_matrix.Visible)
            {
                this.stv_matrix.Reset();
            }

            UndoManager.Instance.FinishGroupCommandExecution();
            this.ResumeLayout();
        }

        /// <summary>
        /// Marks a list entry bold as soon as one parameter differs from its default: array
        /// parameters are compared element by element, and other parameters by comparing Value with
        /// DefaultValue.
        /// </summary>
        private void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
        {
            if (_elementinfoshown == null)
            {
                return;
            }

            foreach (Parameter temppa in ((ParameterTableEntry)this.lb_partable.Items[e.Index]).Table.Table.Values)
            {
                if (temppa.Rule_Array.Count > 0)
                {
                    int i = 0;
                    foreach (string s in temppa.ArrayValues)
                    {
                        if (s != temppa.GetDefaultValueForArrayElementIndex(i))
                        {
                            e.Bold = true;
                            return;
                        }

                        i++;
                    }

                    // Array parameters are fully decided by the element loop and skip the scalar
                    // comparison below.
                    continue;
                }

                if (temppa.DefaultValue != temppa.Value)
                {
                    e.Bold = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Reloads the current table and repaints the list, so that grid contents and bold flags
        /// follow changed data; it does nothing when no unit is shown.
        /// </summary>
        public void ForceRefreshTable()
        {
            if(_elementinfoshown != null)
            {
                lb_partable_SelectedIndexChanged(this, EventArgs.Empty);
                lb_partable.Refresh();
            }
        }

        private void VerticalScrollBar_Scroll(object sender, EventArgs e)
        {
            // The float scrollbar value is truncated to an integer offset before the viewer
            // redraws.
            this.ml_chooser.ScrollUp = (int)this.pn_left.VerticalScrollBar.Value;
            this.ml_chooser.Refresh();
        }

        private void bt_puparams_Click(object sender, EventArgs e)
        {
            this.ShowAdvancedParameters = !this.ShowAdvancedParameters;
            LanguageSupport.Instance().AddControl(this.bt_puparams, LanguageSupport.ControlText, this.ShowAdvancedParameters ? "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");
        }

        private void pn_left_Resize(object sender, EventArgs e)
        {
            try
            {
                Sumo.Support.Logging.SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: input constants");
                // The scroll range is the viewer's estimated content height minus its visible
                // height, clamped at 0; e.g. 500 and 210 give 290, and a current value of 350 is
                // pulled back to 290.
                float scrollRange = this.ml_chooser.EstimatedHeight - this.ml_chooser.Height;
                if (scrollRange < 0)
                {
                    scrollRange = 0;
                }

                if (scrollRange < this.pn_left.VerticalScrollBar.Value)
                {
                    this.pn_left.VerticalScrollBar.Value = scrollRange;
                    this.ml_chooser.ScrollUp = scrollRange;
                }

                this.pn_left.VerticalScrollBar.PreferredMaximum = scrollRange;
                this.pn_left.VerticalScrollBar.ViewArea = this.ml_chooser.Height;
                this.pn_left.VerticalScrollBar.Refresh();
            }
            catch (Exception exception)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(exception);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@software-vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Event handling when fourpanel splitter moves
        /// </summary>
        /// <param name="obj">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void fp_SplitterMoved(object sender, System.EventArgs e)
        {
            // Saves the split ratios in the project, where Init and
            // InputConstantsSetup_VisibleChanged read them back.
            this._table.Project.VerticalSplitterPercentagle = this.fp.VerticalSplit;
            this._table.Project.HorizontalSplitterPercentagle = this.fp.HorizontalSplit;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // Scales the base item height of 20 by the DPI factor; a factor of 1.5 gives 30.
            this.lb_partable.ItemHeight = (int)(20*Sumo.Support.DataManipulation.Constants.DPI.DPIScale);
        }

        public void engine_IsRunningChanged(object sender, EventArgs e)
        {
            // Reloads the grid data when the engine's running state changes.
            this.stv_parameters.RefreshData();
        }

        /// <summary>
        /// Escape closes an open array overlay; true tells the caller the key was handled here, and
        /// false leaves the key to other handlers.
        /// </summary>
        public bool KeyPressed(Keys c)
        {
            if (c == Keys.Escape && this.stv_arrays.Visible)
            {
                this.stv_parameters.CloseExpansion();
                return true;
            }
            return false;
        }
    }
}
