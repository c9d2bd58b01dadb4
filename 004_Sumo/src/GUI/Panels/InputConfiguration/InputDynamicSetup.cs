/*
 * Provides the tab panel where the dynamic input tables attached to process units are listed,
 * edited, enabled, disabled and deleted. A drawing board from the project is hosted in the
 * top-right pane, and clicks or selection changes on it flow into SelectUnitForWatching. That
 * method records the unit in _elementinfoshown, fills lb_partable with the unit's tables in order,
 * and shows the unit picture and the data form. Picking a list entry loads that table into
 * dif_data. Every change goes through UndoManager as a command, and any undo, redo or execute in
 * this panel's context re-selects the unit. Init must run before use, because most handlers
 * dereference _table and _engine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Panels.InputConfiguration
{
    /// <summary>
    /// Four-pane layout: model library (top left), drawing board (top right), table list (bottom
    /// left), and unit picture plus data form (bottom right).
    /// </summary>
    internal class InputDynamicSetup : SumoTabPanel
    {
        private IContainer components;
        private DyPanel pn_left;
        private Label lb_modellibrary;
        private DyPanel pn_right;
        private DyPanel pn_locals;
        private Label lb_modelinfo;
        private BasicDrawingBoard pn;
        private DyPanel pn_table;
        private ModelLibraryViewer ml_chooser;
        private WorkingTable _table;
        /// <summary>
        /// Unit whose tables are currently listed, or null when nothing is shown; list indices in
        /// lb_partable match positions in its InputData.
        /// </summary>
        private ProcUnit _elementinfoshown;
        private ProtoEngine _engine;
        private SplitContainer sc_table;
        private PictureBox pb_elemshow;
        private DataInputForm dif_data;
        private ContextMenuStrip cm_table;
        private ToolStripMenuItem mi_deletetable;
        private DyListBox lb_partable;
        private ToolStripMenuItem mi_disabletable;
        private FourPanelControl fp;
        private ToolStripMenuItem mi_disableAllTable;

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // -33554433 is the bitwise complement of 33554432, so this clears exactly the bit
                // that the next line sets in the extended style.
                createParams.Style &= -33554433;
                createParams.ExStyle |= 33554432;
                return createParams;
            }
        }

        /// <summary>
        /// Resets the shown state on entering the tab, then mirrors whatever is already selected on
        /// the board. If ConnectBDBToPanel has not supplied a board yet, the project's board is
        /// taken, without attaching handlers here.
        /// </summary>
        protected override void OnTabPanelEntered()
        {
            _elementinfoshown = null;
            lb_partable.Items.Clear();
            dif_data.Hide();
            if (pn == null)
            {
                pn = _table.Project.Environment.DrawingBoard;
            }

            SelectUnitForWatching(pn.PlantView.Selected, null);
        }

        

        /// <summary>
        /// Once the panel becomes visible and Init has run, recomputes the library scroll range and
        /// reapplies the split fractions that fp_SplitterMoved stores in the project.
        /// </summary>
        private void InputSetup_VisibleChanged(object sender, EventArgs e)
        {
            if ((Visible) && (_table != null))
            {
                pn_left_Resize(sender, e);
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
            }
        }

        private void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // The scrollbar value is used directly as the viewer's pixel offset, in the same units
            // as EstimatedHeight.
            ml_chooser.ScrollUp = (int)pn_left.VerticalScrollBar.Value;
            ml_chooser.Refresh();
        }

        private void pn_left_Resize(object sender, EventArgs e)
        {
            try
            {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: input dynamics");
                // Scroll range is content height minus visible height; e.g. EstimatedHeight 500
                // and Height 210 give 290, while content of 150 in 210 gives -60, clamped to 0
                // below.
                float estimatedHeight = ml_chooser.EstimatedHeight - ml_chooser.Height;
                if (estimatedHeight < 0)
                {
                    estimatedHeight = 0;
                }
                // If the current position lies past the new range (e.g. 300 with a range of 290),
                // both the bar and the viewer offset are pulled back to the end.
                if (estimatedHeight < pn_left.VerticalScrollBar.Value)
                {
                    pn_left.VerticalScrollBar.Value = estimatedHeight;
                    ml_chooser.ScrollUp = estimatedHeight;
                }
                pn_left.VerticalScrollBar.PreferredMaximum = estimatedHeight;
                pn_left.VerticalScrollBar.ViewArea = ml_chooser.Height;
                pn_left.VerticalScrollBar.Refresh();
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        /// <summary>
        /// Items exist only while a unit is shown, so a non-negative index refers to
        /// _elementinfoshown.InputData; an index past its end clears the form instead.
        /// </summary>
        private void lb_partable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lb_partable.SelectedIndex > -1)
            {
                if (lb_partable.SelectedIndex < _elementinfoshown.InputData.Count)
                {
                    dif_data.ShowTable(_elementinfoshown.InputData[lb_partable.SelectedIndex], _table);
                }
                else
                {
                    dif_data.ClearTable();
                }
            }
        }

        /// <summary>
        /// Wires the list's bold/colour callback, splitter persistence, form events and context
        /// menu items. The same handler is registered for undo, redo and execute, so every command
        /// run in this panel's context refreshes the view.
        /// </summary>
        public InputDynamicSetup()
        {
            InitializeComponent();
            lb_partable.IsBoldItem.RegisterPermanent(lb_partable_IsBoldItem);
            fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
            lb_modellibrary.BringToFront();
            ml_chooser.BringToFront();
            pn_left.VerticalScrollBar.Scroll += VerticalScrollBar_Scroll;
            dif_data.NewInputData.RegisterPermanent(dif_data_NewInputData);
            dif_data.InputNameChange.RegisterPermanent(dif_data_InputNameChange);
            lb_partable.MouseUp += lb_partable_MouseClick;
            mi_deletetable.Click += mi_deletetable_Click;
            mi_disabletable.Click += mi_disabletable_Click;
            mi_disableAllTable.Click += mi_disableAllTable_Click;
            UndoManager.Instance.Undone.RegisterPermanent(Instance_Undone);
            UndoManager.Instance.Redone.RegisterPermanent(Instance_Undone);
            UndoManager.Instance.Executed.RegisterPermanent(Instance_Undone);
        }

        /// <summary>
        /// Rebuilds the list for the shown unit and keeps the form's current table selected when it
        /// is still present (otherwise the first entry). Afterwards it warns if any parameter
        /// occurs in more than one dynamic table.
        /// </summary>
        private void Instance_Undone(object sender, UndoableCommandEventArgs e)
        {
            if (e.Command.InContext(this))
            {
                SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
                string warning = DynamicInputChecker.Check(_table);
                if (!string.IsNullOrEmpty(warning))
                {
                    MessageBox.Show(
                        string.Format("Some parameters appear in more than one dynamic table:\n{0}", warning),
                        "Sumo Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Only the first board ever passed is kept in pn; later calls reattach that stored board.
        /// The Contains check returns early while the board is already hosted, so handlers are
        /// never attached twice.
        /// </summary>
        public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
        {
            if (drawingBoard == null) return;
            if (pn == null) pn = drawingBoard;
            if (pn_right.Contains(pn)) return;
            // Configures the board for this tab: single-unit selection and moving are allowed;
            // popups, rectangle selection, plant modifiers and empty-port warnings are off.
            pn.AllowBasicUnitSelect = true;
            pn.WarnEmptyPorts = false;
            pn.AllowMoveElements = true;
            pn.AllowPopupPanels = false;
            pn.AllowRectangleUnitSelect = false;
            pn.EnablePlantModifiers(false);
            pn.BackColor = Color.White;
            pn.Dock = DockStyle.Fill;
            pn.Location = new Point(0, 10);
            pn.Name = "pn";
            pn.Size = new Size(530, 251);
            pn.TabIndex = 1;
            // The board scrolls through pn_right's own scrollbars rather than its own.
            pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
            pn.MouseClick += pn_MouseClick;
            pn.PlantView.SelectionChanged.RegisterPermanent(Table_SelectionChanged);
            pn_right.Controls.Add(pn);
            pn.BringToFront();
            pn.Focus();
        }

        /// <summary>
        /// pn stays referenced after removal, so a later ConnectBDBToPanel reuses the same board.
        /// </summary>
        public void DisconnectBDBFromPanel()
        {
            if (pn != null && pn_right.Contains(pn))
            {
                // The event handlers are detached and the board is removed from pn_right.
                pn.PlantView.SelectionChanged.Unregister(Table_SelectionChanged);
                pn.MouseClick -= pn_MouseClick;
                pn_right.Controls.Remove(pn);
            }
        }

        public void Table_SelectionChanged(object sender, EventArgs e)
        {
            SelectUnitForWatching(pn.PlantView.Selected, null);
        }

        private void mi_deletetable_Click(object sender, EventArgs e)
        {
            if (lb_partable.SelectedItem == null)
            {
                return;
            }

            // The command receives the list, form and engine so it can update them when run,
            // undone or redone.
            UndoManager.Instance.Execute(new CommandDeleteInputTable(_table.Project, _elementinfoshown, lb_partable, dif_data, _engine));
        }

        /// <summary>
        /// Resolves the list index against the tables of the unit selected on the board, or of the
        /// plant-wide unit when nothing is selected. Returns null for index -1 or an index past the
        /// end.
        /// </summary>
        private InputDataTable GetCurrentTable()
        {
            List<InputDataTable> tableList;
            if (pn.PlantView.Selected != null)
            {
                tableList = pn.PlantView.Selected.InputData;
            }
            else
            {
                tableList = _table.Plantwide.InputData;
            }

            int index = lb_partable.SelectedIndex;
            if (index >= 0 && index < tableList.Count) return tableList[index];
            return null;
        }

        private void mi_disabletable_Click(object sender, EventArgs e)
        {
            if (lb_partable.SelectedItem == null) return;
            InputDataTable selectedTable = GetCurrentTable();
            bool newState = !selectedTable.Enabled;
            // Flips the table's Enabled flag as an undoable command.
            UndoManager.Instance.Execute(new ToggleEnabledInputTableCommand(selectedTable, newState, _engine, _table.Project));

            //repaint to update input table colors
            lb_partable.Refresh();
        }

        /// <summary>
        /// On right-click, the item under the pointer is selected first so that the menu acts on
        /// it. A click below the last item sets the index to -1; GetCurrentTable then returns null
        /// and no menu appears.
        /// </summary>
        private void lb_partable_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                //select item regardless of active event
                lb_partable.SelectedIndex = lb_partable.IndexFromPoint(e.X, e.Y);
                InputDataTable selectedTable = GetCurrentTable();
                if (selectedTable == null) return;

                //adjust the appearance of the context menu depending on the currently selected table
                if (selectedTable.ModelError)
                {
                    // A table with a model error cannot be toggled, so both entries show the
                    // model-error text and are disabled.
                    LanguageSupport.Instance().AddControl(mi_disabletable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_MODELERROR");
                    mi_disabletable.Enabled = false;
                    LanguageSupport.Instance().AddControl(mi_disableAllTable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_MODELERROR");
                    mi_disableAllTable.Enabled = false;
                }
                else if (selectedTable.Enabled)
                {
                    LanguageSupport.Instance().AddControl(mi_disabletable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DISABLETABLE");
                    mi_disabletable.Enabled = true;

                    LanguageSupport.Instance().AddControl(mi_disableAllTable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DISABLE_ALL_TABLE");
                    mi_disableAllTable.Enabled = true;
                    // AccessibleName records which bulk action the second entry performs;
                    // mi_disableAllTable_Click reads it back to choose the new state.
                    mi_disableAllTable.AccessibleName = "desableAll";
                }
                else
                {
                    LanguageSupport.Instance().AddControl(mi_disabletable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_ENABLETABLE");
                    mi_disabletable.Enabled = true;

                    LanguageSupport.Instance().AddControl(mi_disableAllTable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_ENABLE_ALL_TABLE");
                    mi_disableAllTable.Enabled = true;
                    mi_disableAllTable.AccessibleName = "enableAll";
                }

                // The bulk entry is disabled if any unit holds the selected table among two or
                // more tables. This matches the bulk handler, which only changes units with
                // exactly one table.
                foreach (ProcUnit pu in _table.Units.Values)
                {
                    List<InputDataTable> listInputTable = pu.InputData;
                    if (listInputTable != null)
                    {
                        if (listInputTable.Contains(selectedTable) && listInputTable.Count >= 2)
                        {
                            mi_disableAllTable.Enabled = false;
                        }
                    }
                }

                cm_table.Show(lb_partable, e.Location);
            }
        }

        /// <summary>
        /// select again to force refresh of the input table
        /// </summary>
        public void ForceRefreshTable()
        {
            // Passing null as the table to watch leaves the first table of the unit selected.
            SelectUnitForWatching(_elementinfoshown, null);
        }

        /// <summary>
        /// Selects which half of the double tab button is drawn as selected: false for the
        /// constants half, true for the dynamics half.
        /// </summary>
        public bool Dynamics { get; set; }

        /// <summary>
        /// Draws this panel's tab title as a two-part button, only while this tab is selected. The
        /// half that is not selected is marked hovered when the pointer is over its vertical half.
        /// E.g. with a button height of 30 and Dynamics false, a hover at Y 20 (&gt; 15) highlights
        /// the dynamics half. At exactly Y 15, neither half is hovered.
        /// </summary>
        public void tc_CustomDraw(object sender, CustomDyTabPageTitleEventArgs e)
        {
            if (e.Index == MyTabIndex)
            {
                if (!(sender is DyTabControl)) return;
                var tablCtl = (DyTabControl) sender;
                if (tablCtl.SelectedTabIndex != MyTabIndex)
                {
                    return;
                }
                string s1 = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_TITLE_CONSTANTS");
                string s2 = LanguageSupport.Instance().Translate("@TR_INPUTSETUP_LABEL_TITLE_DYNAMICS");
                int t1;
                if (!Dynamics)
                    t1 = (int)DySelected.Selected;
                else
                    t1 = (tablCtl.HoveredTabIndex != e.Index || tablCtl.HoverPoint.Y >= e.ButtonPos.Height/2)
                        ? (int)DySelected.NotSelected
                        : (int)DySelected.Hovered;
                int t2;
                if (!Dynamics)
                    t2 = (tablCtl.HoveredTabIndex != e.Index || tablCtl.HoverPoint.Y <= e.ButtonPos.Height/2)
                        ? (int)DySelected.NotSelected
                        : (int)DySelected.Hovered;
                else
                    t2 = (int)DySelected.Selected;
                tablCtl.DrawDoubleButton(s1, s2, (DySelected)t1, (DySelected)t2, e);
                // Marks the title as drawn by this handler.
                e.CustomDraw = true;
            }
        }
        
        private void dif_data_InputNameChange(object sender, StringEventArgs e)
        {
            // Renames through an undoable command; re-selecting passes the same table so it stays
            // selected after the list rebuild.
            UndoManager.Instance.Execute(new ChangeDynamicDataNameCommand(dif_data.InputData, e.Message, _engine, _table.Project));
            //re-select table to refresh name in listview
            SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
        }

        private void dif_data_NewInputData(object sender, EventArgs e)
        {
            if (dif_data.InputData != null)
            {
                // The new table gets the project assigned before the add command runs; a null
                // InputData means the form created nothing.
                dif_data.InputData.Project = _table.Project;
                UndoManager.Instance.Execute(new AddDynamicDataTableCommand(dif_data.InputData, _elementinfoshown, _table.Project));
                SelectUnitForWatching(_elementinfoshown, dif_data.InputData);
            }
        }

        /// <summary>
        /// Stores the table and engine, registers translation keys for the labels and menu items,
        /// and restores the split fractions when a project exists. It also hands engine and table
        /// to the data form.
        /// </summary>
        public void Init(WorkingTable table, ProtoEngine engine)
        {
            _table = table;
            _engine = engine;
            LanguageSupport lS = LanguageSupport.Instance();
            lS.AddControl(lb_modellibrary, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_UNUSED_PANEL");
            lS.AddControl(lb_modelinfo, LanguageSupport.ControlText, "@TR_INPUTSETUP_LABEL_INPUT_TABLES_LIST");

            lS.AddControl(mi_deletetable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DELETETABLE");
            lS.AddControl(mi_disabletable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_DISABLETABLE");
            // The bulk entry starts with the enable text; lb_partable_MouseClick replaces it per
            // table on each right-click.
            lS.AddControl(mi_disableAllTable, LanguageSupport.MenuItemText, "@TR_INPUTSETUP_MENUITEM_ENABLE_ALL_TABLE");

            if (_table.Project != null)
            {
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
            }
            dif_data.Engine = engine;
            dif_data.WorkingTable = _table;
        }


        private void pb_elemshow_Paint(object sender, PaintEventArgs e)
        {
            if (_elementinfoshown != null)
            {
                // The unit is drawn with its name and without its surroundings, and flagged as
                // erroneous when IsWorking is false.
                ProcUnit.PUPaintOptions pO = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless;
                if (!_elementinfoshown.IsWorking())
                    pO |= ProcUnit.PUPaintOptions.Errorous;
                // Rotation is set to 0 only for this paint and then restored, so the picture is
                // unrotated while the board keeps its angle. For a 60x40 unit, the position
                // arguments are (40, 40).
                float angle = _elementinfoshown.SpecAngles;
                _elementinfoshown.SpecAngles = 0;
                _elementinfoshown.PaintRec(e.Graphics,
                    _elementinfoshown.Size.Width/2f + 10, _elementinfoshown.Size.Height/2f + 20,
                    _elementinfoshown.Size.Width, _elementinfoshown.Size.Height,
                    1, pO);
                _elementinfoshown.SpecAngles = angle;
            }
        }

        /// <summary>
        /// Picks the unit under the pointer in table coordinates, then clears the board selection
        /// and adds back only that unit, so at most one unit stays selected. A click on empty space
        /// clears the list and form.
        /// </summary>
        private void pn_MouseClick(object sender, MouseEventArgs e)
        {
            //only allow selection when there is no drag (except for prepare drag)
            if (pn.DraggingState == DragEnum.None || pn.DraggingState == DragEnum.PrepareUnitMove || pn.DraggingState == DragEnum.UnitMove || pn.DraggingState == DragEnum.PrepareUnitMoveDisabled)
            {
                PointF coords = pn.PlantView.TableCoords(e.X, e.Y);

                pn.PlantView.SelectUnit(coords.X, coords.Y, false);

                pn.PlantView.ClearUnitSelection();
                if (pn.PlantView.Selected != null)
                {
                    pn.PlantView.AddUnitToSelection(pn.PlantView.Selected);
                    SelectUnitForWatching(pn.PlantView.Selected, null);
                }
                else SelectUnitForWatching(null, null);
                pn.Refresh();
                // Returns keyboard focus to wherever HoverFocusHelper recorded it.
                HoverFocusHelper.RestoreFocus();
            }
        }

        /// <summary>
        /// Central refresh used by every selection path. A null unit hides the picture and form;
        /// otherwise the list is rebuilt in InputData order and the form is shown.
        /// </summary>
        private void SelectUnitForWatching(ProcUnit pu, InputDataTable watch)
        {
            _elementinfoshown = pu;
            if (pu == null)
            {
                lb_partable.Items.Clear();
                pb_elemshow.Visible = false;
                dif_data.Visible = false;
            }
            else
            {
                dif_data.OwnerProcUnit = pu.Identifier;
                lb_partable.Items.Clear();
                // The picture pane is as wide as the larger of the unit width and its name's text
                // width, plus 20; e.g. width 60 and name 95 give 115.
                int w = (int)_elementinfoshown.Size.Width;
                Size size = TextRenderer.MeasureText(_elementinfoshown.VisibleName, SystemFonts.DefaultFont);
                if (size.Width > w) w = size.Width;
                sc_table.SplitterDistance = w + 20;
                dif_data.Show();

                if (_elementinfoshown.InputData.Count > 0)
                    //if there are dynamic data tables, select as many list items
                {
                    int p = 0;
                    int i = 0;
                    // ReSharper disable once LoopCanBePartlyConvertedToQuery
                    foreach (InputDataTable d in _elementinfoshown.InputData)
                    {
                        lb_partable.Items.Add(d.Name);

                        // The watched table is matched by reference; without a match, or with
                        // null, p stays 0 and the first table is selected.
                        if (d == watch) p = i;
                        i++;
                    }
                    // The list was just cleared, so this assignment raises SelectedIndexChanged,
                    // which loads the table into dif_data.
                    lb_partable.SelectedIndex = p;
                }
                else
                {
                    // A unit without tables keeps the form visible but empty.
                    dif_data.ClearTable();
                }

                pb_elemshow.Visible = true;
                pb_elemshow.Refresh();
            }
        }

        /// <summary>
        /// Hides the list, picture and form, but leaves _elementinfoshown as it was.
        /// </summary>
        public void ClearControl()
        {
            lb_partable.Items.Clear();
            pb_elemshow.Visible = false;
            dif_data.Hide();
        }

        #region save/load stuff

        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
        }

        public void FromXML(XmlNode node)
        {
        }

        #endregion

        /// <summary>
        /// Owner-draw callback for lb_partable. Tables that are enabled and free of model errors
        /// are bold, all others gray. It uses the same unit choice as GetCurrentTable, and indices
        /// past the end keep default styling.
        /// </summary>
        private void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
        {
            if (_table == null) return;
            ProcUnit pu = pn.PlantView.Selected != null ? pn.PlantView.Selected : _table.Plantwide;
            if (pu.InputData.Count <= e.Index) return;
            if (!pu.InputData[e.Index].ModelError &&
                pu.InputData[e.Index].Enabled)
            {
                e.Bold = true;
                return;
            }
            e.Color = Color.Gray;
        }

        private void fp_SplitterMoved(object sender, EventArgs e)
        {
            // Persists the split fractions in the project so that Init and VisibleChanged can
            // restore them.
            _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
            _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            dif_data.DPIChanged(sender, e);
            // Item height scales from 20 pixels; e.g. a DPI scale of 1.5 gives 30.
            lb_partable.ItemHeight = (int)(20 * Constants.DPI.DPIScale);
        }

        /// <summary>
        /// Sets the sole table of every unit that has exactly one table to enabled (when the menu
        /// was prepared as "enableAll") or disabled. Each change is a separate undo command; units
        /// with zero or several tables are untouched.
        /// </summary>
        private void mi_disableAllTable_Click(object sender, EventArgs e)
        {
            Dictionary<int, ProcUnit>.ValueCollection puList = _table.Units.Values;
            if (puList != null)
            {
                foreach (ProcUnit pu in puList)
                {
                    List<InputDataTable> listInputTable = pu.InputData;

                    if (listInputTable != null && listInputTable.Count == 1) // disable For separates measures
                    {
                        bool newState = false;
                        if (mi_disableAllTable.AccessibleName == "enableAll")
                        {
                            newState = true;
                        }
                        UndoManager.Instance.Execute(new ToggleEnabledInputTableCommand(listInputTable[0], newState, _engine, _table.Project));
                    }
                }
            }


            // Repaints the list styling and the board after the bulk change.
            lb_partable.Refresh();
            pn_right.Refresh();
        }
        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            pn_right = new DyPanel();
            pn_locals = new DyPanel();
            lb_partable = new DyListBox();
            lb_modelinfo = new Label();
            pn_table = new DyPanel();
            sc_table = new SplitContainer();
            pb_elemshow = new PictureBox();
            dif_data = new DataInputForm();
            pn_left = new DyPanel();
            ml_chooser = new ModelLibraryViewer();
            mi_disableAllTable = new ToolStripMenuItem();
            lb_modellibrary = new Label();
            cm_table = new ContextMenuStrip(components);
            mi_disabletable = new ToolStripMenuItem();
            mi_deletetable = new ToolStripMenuItem();
            fp = new FourPanelControl();
            pn_locals.SuspendLayout();
            pn_table.SuspendLayout();
            ((ISupportInitialize)sc_table).BeginInit();
            sc_table.Panel1.SuspendLayout();
            sc_table.Panel2.SuspendLayout();
            sc_table.SuspendLayout();
            ((ISupportInitialize)pb_elemshow).BeginInit();
            pn_left.SuspendLayout();
            ml_chooser.SuspendLayout();
            cm_table.SuspendLayout();
            fp.SuspendLayout();
            SuspendLayout();
            // 
            // pn_right
            // 
            pn_right.AutoVertical = false;
            pn_right.BackColor = Color.White;
            pn_right.ITCPage_Color = Color.White;
            pn_right.Location = new Point(471, 10);
            pn_right.Margin = new Padding(4);
            pn_right.Name = "pn_right";
            pn_right.ShowScrollbars = true;
            pn_right.Size = new Size(452, 231);
            pn_right.TabIndex = 0;
            // 
            // pn_locals
            // 
            pn_locals.AutoVertical = false;
            pn_locals.BackColor = Color.White;
            pn_locals.Controls.Add(lb_partable);
            pn_locals.Controls.Add(lb_modelinfo);
            pn_locals.ITCPage_Color = Color.White;
            pn_locals.Location = new Point(10, 251);
            pn_locals.Margin = new Padding(4);
            pn_locals.Name = "pn_locals";
            pn_locals.ShowScrollbars = false;
            pn_locals.Size = new Size(451, 231);
            pn_locals.TabIndex = 0;
            // 
            // lb_partable
            // 
            lb_partable.BorderStyle = BorderStyle.None;
            lb_partable.Dock = DockStyle.Fill;
            lb_partable.DrawMode = DrawMode.OwnerDrawFixed;
            lb_partable.FormattingEnabled = true;
            lb_partable.Location = new Point(0, 21);
            lb_partable.Margin = new Padding(4);
            lb_partable.Name = "lb_partable";
            lb_partable.Size = new Size(451, 210);
            lb_partable.TabIndex = 5;
            lb_partable.MouseClick += lb_partable_MouseClick;
            lb_partable.SelectedIndexChanged += lb_partable_SelectedIndexChanged;
            // 
            // lb_modelinfo
            // 
            lb_modelinfo.AutoSize = true;
            lb_modelinfo.BackColor = Color.White;
            lb_modelinfo.Dock = DockStyle.Top;
            lb_modelinfo.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 238);
            lb_modelinfo.ForeColor = Color.Navy;
            lb_modelinfo.Location = new Point(0, 0);
            lb_modelinfo.Margin = new Padding(4, 0, 4, 0);
            lb_modelinfo.Name = "lb_modelinfo";
            lb_modelinfo.Size = new Size(138, 21);
            lb_modelinfo.TabIndex = 4;
            lb_modelinfo.Text = "model parameters";
            // 
            // pn_table
            // 
            pn_table.AutoVertical = false;
            pn_table.BackColor = Color.White;
            pn_table.Controls.Add(sc_table);
            pn_table.ITCPage_Color = Color.White;
            pn_table.Location = new Point(471, 251);
            pn_table.Margin = new Padding(4);
            pn_table.Name = "pn_table";
            pn_table.ShowScrollbars = false;
            pn_table.Size = new Size(452, 231);
            pn_table.TabIndex = 0;
            // 
            // sc_table
            // 
            sc_table.Dock = DockStyle.Fill;
            sc_table.FixedPanel = FixedPanel.Panel1;
            sc_table.IsSplitterFixed = true;
            sc_table.Location = new Point(0, 0);
            sc_table.Margin = new Padding(4);
            sc_table.Name = "sc_table";
            // 
            // sc_table.Panel1
            // 
            sc_table.Panel1.Controls.Add(pb_elemshow);
            // 
            // sc_table.Panel2
            // 
            sc_table.Panel2.Controls.Add(dif_data);
            sc_table.Size = new Size(452, 231);
            sc_table.SplitterDistance = 176;
            sc_table.SplitterWidth = 5;
            sc_table.TabIndex = 2;
            // 
            // pb_elemshow
            // 
            pb_elemshow.Dock = DockStyle.Fill;
            pb_elemshow.Location = new Point(0, 0);
            pb_elemshow.Margin = new Padding(4);
            pb_elemshow.Name = "pb_elemshow";
            pb_elemshow.Size = new Size(176, 231);
            pb_elemshow.TabIndex = 1;
            pb_elemshow.TabStop = false;
            pb_elemshow.Paint += pb_elemshow_Paint;
            // 
            // dif_data
            // 
            dif_data.Dock = DockStyle.Fill;
            dif_data.Engine = null;
            dif_data.InputData = null;
            dif_data.Location = new Point(0, 0);
            dif_data.Margin = new Padding(5);
            dif_data.Name = "dif_data";
            dif_data.OwnerProcUnit = 0;
            dif_data.Size = new Size(271, 231);
            dif_data.TabIndex = 0;
            dif_data.ValidateHeaders = true;
            dif_data.WorkingTable = null;
            // 
            // pn_left
            // 
            pn_left.AutoVertical = false;
            pn_left.BackColor = Color.White;
            pn_left.Controls.Add(ml_chooser);
            pn_left.Controls.Add(lb_modellibrary);
            pn_left.ITCPage_Color = Color.White;
            pn_left.Location = new Point(10, 10);
            pn_left.Margin = new Padding(4);
            pn_left.Name = "pn_left";
            pn_left.ShowScrollbars = false;
            pn_left.Size = new Size(451, 231);
            pn_left.TabIndex = 0;
            pn_left.Resize += pn_left_Resize;
            // 
            // ml_chooser
            // 
            ml_chooser.BackColor = Color.White;
            ml_chooser.CategorySpace = 24F;
            ml_chooser.Dock = DockStyle.Fill;
            ml_chooser.ItemHeight = 20F;
            ml_chooser.LanguageComponent = "MODELSETUP";
            ml_chooser.Location = new Point(0, 21);
            ml_chooser.Margin = new Padding(5);
            ml_chooser.Name = "ml_chooser";
            ml_chooser.ScrollUp = 0F;
            ml_chooser.Selected = null;
            ml_chooser.ShowModelOpen = false;
            ml_chooser.Size = new Size(451, 210);
            ml_chooser.TabIndex = 4;
            // 
            // mi_disableAllTable
            // 
            mi_disableAllTable.Name = "mi_disableAllTable";
            mi_disableAllTable.Size = new Size(177, 24);
            mi_disableAllTable.Text = "enable/disable";
            // 
            // lb_modellibrary
            // 
            lb_modellibrary.AutoSize = true;
            lb_modellibrary.BackColor = Color.White;
            lb_modellibrary.Dock = DockStyle.Top;
            lb_modellibrary.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 238);
            lb_modellibrary.ForeColor = Color.Navy;
            lb_modellibrary.Location = new Point(0, 0);
            lb_modellibrary.Margin = new Padding(4, 0, 4, 0);
            lb_modellibrary.Name = "lb_modellibrary";
            lb_modellibrary.Size = new Size(103, 21);
            lb_modellibrary.TabIndex = 3;
            lb_modellibrary.Text = "model library";
            // 
            // cm_table
            // 
            cm_table.ImageScalingSize = new Size(20, 20);
            cm_table.Items.AddRange(new ToolStripItem[]
            {
                mi_disabletable,
                mi_disableAllTable,
                mi_deletetable
            });
            cm_table.Name = "inputTableContextMenu";
            cm_table.Size = new Size(178, 52);
            // 
            // mi_disabletable
            // 
            mi_disabletable.Name = "mi_disabletable";
            mi_disabletable.Size = new Size(177, 24);
            mi_disabletable.Text = "enable/disable";
            // 
            // mi_deletetable
            // 
            mi_deletetable.Name = "mi_deletetable";
            mi_deletetable.Size = new Size(177, 24);
            mi_deletetable.Text = "delete table";
            // 
            // fp
            // 
            fp.BackColor = Color.White;
            fp.BottomLeft = pn_locals;
            fp.BottomRight = pn_table;
            fp.Controls.Add(pn_locals);
            fp.Controls.Add(pn_table);
            fp.Controls.Add(pn_left);
            fp.Controls.Add(pn_right);
            fp.Dock = DockStyle.Fill;
            fp.HorizontalSplit = 0.5F;
            fp.Location = new Point(0, 0);
            fp.Margin = new Padding(4);
            fp.MinSize = 50;
            fp.Name = "fp";
            fp.Size = new Size(933, 492);
            fp.TabIndex = 3;
            fp.TopLeft = pn_left;
            fp.TopRight = pn_right;
            fp.VerticalSplit = 0.5F;
            // 
            // InputDynamicSetup
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(fp);
            Margin = new Padding(4);
            Name = "InputDynamicSetup";
            Size = new Size(933, 492);
            VisibleChanged += InputSetup_VisibleChanged;
            pn_locals.ResumeLayout(false);
            pn_locals.PerformLayout();
            pn_table.ResumeLayout(false);
            sc_table.Panel1.ResumeLayout(false);
            sc_table.Panel2.ResumeLayout(false);
            ((ISupportInitialize)sc_table).EndInit();
            sc_table.ResumeLayout(false);
            ((ISupportInitialize)pb_elemshow).EndInit();
            pn_left.ResumeLayout(false);
            pn_left.PerformLayout();
            ml_chooser.ResumeLayout(false);
            cm_table.ResumeLayout(false);
            fp.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
