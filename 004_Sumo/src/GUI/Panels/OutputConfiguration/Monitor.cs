/*
 * Hosts the output setup screen: a four-way split with chart-creation buttons at top left, the
 * plant drawing board at top right, the variable tree at bottom left and a tab control of output
 * tabs at bottom right. Button clicks, context-menu actions and drops onto the tab strip create,
 * clone, rename or delete output tabs through undoable commands. After a drag-reorder, the tab
 * order is copied back into the project's output list. Init must run before the add buttons are
 * used, because the time and XY chart handlers dereference _engine. Model load, build and unload
 * events refill, disable or clear the variable tree and push engine results to every open tab.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Ionic.Zip;

using Sumo.Engine;
using Sumo.GUI;
using Sumo.GUI.Basic;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.VariableTrees;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Logic.Plants;
using Sumo.GUI.Charts;
using Sumo.GUI.Charts.Barcharts;
using Sumo.GUI.Charts.Piecharts;
using Sumo.GUI.Charts.SankeyCharts;
using Sumo.GUI.Charts.Tables;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Panels.OutputConfiguration.Commands;

using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.Logic.Projects.V1;
using Sumo.GUI.Charts.Popups;
using Sumo.GUI.Basic.TableViews;

namespace Sumo.GUI.Panels.OutputConfiguration
{
	/// <summary>
	/// Tab panel that owns the tab control of output tabs and borrows the shared drawing board for
	/// the duration of the monitor view.
	/// </summary>
	internal class Monitor : SumoTabPanel
	{
		private System.ComponentModel.IContainer components;
		private DyPanel pn_right;
		private DyPanel pn_locals;
		private Label lb_variables;
		private DyPanelTC tc;
		private ContextMenuStrip cm_unit;
		private ToolStripMenuItem addUnitToDiagramToolStripMenuItem;
		private ToolStripMenuItem removeUnitFromDiagramToolStripMenuItem;
		private ContextMenuStrip cm_tabs;
		private ToolStripMenuItem deleteMenuItem;
		private ToolStripMenuItem cloneMenuItem;
		private ToolStripMenuItem renameMenuItem;
		private ToolStripMenuItem mi_import;
		private Label lb_diagrams;
		/// <summary>
		/// Public so that code outside this panel can reach the variable tree; it is placed inside
		/// pn_locals by the constructor.
		/// </summary>
		public OutputSetupTree vtree;
		private TextBox tb_renametab;
		private FourPanelControl fp;

		/// <summary>
		/// Set by Init; used to build table and bar chart tabs, to create popup variables and to
		/// look up units and pipes during drag starts.
		/// </summary>
		private WorkingTable _table;
		/// <summary>
		/// The drawing board shown in pn_right; assigned by the first non-null ConnectBDBToPanel
		/// call, or by OnModelLoaded if none was connected.
		/// </summary>
		private BasicDrawingBoard pn;
		public BasicProject Project { get; set; }
		/// <summary>
		/// Created once and reused for every time-chart import and every DPI change.
		/// </summary>
		private ImportDataWindow _idw = new ImportDataWindow();
		/// <summary>
		/// True between a successful OnModelLoaded and the next OnModelUnloaded; OnTabPanelEntered
		/// only touches the board and tree while it is set.
		/// </summary>
		private bool _modelLoaded = false;

		public List<IParameter> _tablesParameters = new List<IParameter>();

		private ProtoEngine _engine;

        private SimulateButton bt_sankey;
        private SimulateButton bt_piechart;
        private SimulateButton bt_barchart;
        private SimulateButton bt_xychart;
        private SimulateButton bt_timechart;
        private SimulateButton bt_table;
        private DyVerticalLayout tlp_buttons;

        public Monitor()
		{
			InitializeComponent();

			// Splitter moves write the split percentages back to the project, and selecting a tab
			// hides any open rename box.
			fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
			tc.TabSelected.RegisterPermanent(tc_TabSelected);

			// The rename box lives inside tc so that the rectangles from tc.GetTabRect can be used
			// directly as its position; BringToFront keeps it drawn above the tab pages.
			this.tc.Controls.Add(tb_renametab);
			tb_renametab.BringToFront();
			// An empty ContextMenu replaces the text box's default right-click menu.
			tb_renametab.ContextMenu = new ContextMenu();

			pn_locals.Controls.Add(vtree);

            //disable hover focus
            HoverFocusHelper.RegisterBreaker(tb_renametab);
            HoverFocusHelper.RegisterControl(tlp_buttons);

            bt_timechart.Icon = ImageCache.TimeChart;
            bt_xychart.Icon = ImageCache.TimeChart;
            bt_piechart.Icon = ImageCache.PieChart;
            bt_barchart.Icon = ImageCache.BarChart;
            bt_table.Icon = ImageCache.Table;
            bt_sankey.Icon = ImageCache.Sankey;

            // Each button gets a 40-high row in the vertical layout, added in the order table,
            // time chart, XY chart, pie chart, bar chart, Sankey.
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_table, 40));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_timechart, 40));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_xychart, 40));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_piechart, 40));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_barchart, 40));
            tlp_buttons.Rows.Add(new DyLayoutRow(bt_sankey, 40));

            tc.PagesReordered.RegisterPermanent(tc_PagesReordered);
		}

		#region Layout and drawingboard communication

		/// <summary>
		/// Rebuilds Project.Results.Outputs from the visible tab order, so the project's list
		/// follows a drag-reorder; a page that is not an OutputTab is added as null by the 'as'
		/// cast.
		/// </summary>
		private void tc_PagesReordered(object sender, EventArgs e)
		{
			Project.Results.Outputs.Clear();

			foreach (ITCPage tp in tc.TabPages)
			{
				Project.Results.Outputs.Add(tp as OutputTab);
			}
		}

		private void Btn_AddSankey_Click(object sender, EventArgs e)
		{
			// Each add handler wraps the new tab in CommandAddOutputTab and runs it through
			// UndoManager, so the addition can be undone.
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new SankeyTab(Project), tc);
			UndoManager.Instance.Execute(cmd);
		}
		
		private void Btn_AddPiechart_Click(object sender, EventArgs e)
		{
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new PieChartTab(Project), tc);
			UndoManager.Instance.Execute(cmd);
		}

		private void Btn_AddTimechart_Click(object sender, EventArgs e)
		{
			// The engine stop time is passed to the new chart; a zero or negative value falls back
			// to 10 days, e.g. an engine reporting 0 gives a chart built with 10.0.
			double stop = _engine.GetStopTimeInDays();
			if (stop <= 0) stop = 10.0;
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new TimeChartTab(Project, stop), tc);
			UndoManager.Instance.Execute(cmd);
		}

		private void Btn_AddXYChart_Click(object sender, EventArgs e)
		{
			double stop = _engine.GetStopTimeInDays();
			if (stop <= 0) stop = 10.0;
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new XYChartTab(Project, stop), tc);
			UndoManager.Instance.Execute(cmd);
		}

		private void Btn_AddTable_Click(object sender, EventArgs e)
		{
			// Table and bar chart tabs are built from the working table and engine rather than
			// from the project.
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new TableTab(_table, _engine), tc);
			UndoManager.Instance.Execute(cmd);
		}

		private void Btn_AddBarchart_Click(object sender, EventArgs e)
		{
			CommandAddOutputTab cmd = new CommandAddOutputTab(Project, new BarChartTab(this._table, this._engine), tc);
			UndoManager.Instance.Execute(cmd);
		}

        /// <summary>
        /// Add chart to tab.
        /// </summary>
        public void AddChart(OutputTab chart)
        {
            // A null chart is ignored; otherwise the add command is executed directly, not through
            // UndoManager like the button handlers.
            if (chart != null)
            {
                var cmd = new CommandAddOutputTab(Project, chart, tc);
                cmd.Execute();
            }
        }

        /// <summary>
        /// Set charts.
        /// </summary>
        /// <param name="chartTabs">Tabs with charts.</param>
        public void SetCharts(DyPanelTC chartTabs)
        {
            // Replaces every page with the pages of another tab control and then selects the same
            // index that control had selected.
            this.tc.TabPages.Clear();
            this.tc.TabPages.AddRange(chartTabs.TabPages);
            this.tc.SelectTab(chartTabs.SelectedIndex, true);
        }

		#endregion

		#region Main operations: Init, Connect, Disconnect
		/// <summary>
		/// Stores the table and engine used by the handlers, registers the label and button texts
		/// for translation, empties the tab control and restores the project's splitter percentages
		/// when a project is present.
		/// </summary>
		public void Init(WorkingTable table, MixedSettingsMgr settings, ProtoEngine engine)
		{
			_table = table;
			_engine = engine;

			// Is automatically changed when the language is changed.
			LanguageSupport lang = LanguageSupport.Instance();
			lang.AddControl(lb_diagrams, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_DIAGRAMS_LIST");
			lang.AddControl(lb_variables, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_VARIABLES_LIST");
			lang.AddControl(bt_table, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_TABLE_BUTTON");
            lang.AddControl(bt_timechart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_TIMECHART_BUTTON");
            lang.AddControl(bt_barchart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_BARCHART_BUTTON");
			lang.AddControl(bt_piechart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_PIECHART_BUTTON");
            lang.AddControl(bt_xychart, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_XYCHART_BUTTON");
			lang.AddControl(bt_sankey, LanguageSupport.ControlText, "@TR_MONITOR_LABEL_ADD_SANKEY_BUTTON");

            tc.TabPages.Clear();
			// Index -1 leaves no tab selected after the pages were cleared.
			tc.SelectTab(-1);

			if (_table.Project != null)
			{
				fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
				fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
			}

			tc.AllowDrop = true;
		}

		/// <summary>
		/// Only the first non-null board is kept in pn: later calls with a different board still
		/// pass the null check but reuse the stored one.
		/// </summary>
		public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
		{
			if (drawingBoard == null) return;

			if (pn == null) pn = drawingBoard;

			// If already contained, only attach the handlers again
			if (pn_right.Contains(pn))
			{
				// Removing each handler before adding it keeps exactly one subscription, however
				// often Connect is called while the board is already in pn_right.
				pn.MouseDown -= new MouseEventHandler(pn_MouseDown);
				pn.DragEnter -= pn_DragEnter;
				pn.DragDrop -= pn_DragDrop;
				pn.MouseDown += new MouseEventHandler(pn_MouseDown);
				pn.DragEnter += pn_DragEnter;
				pn.DragDrop += pn_DragDrop;
				return;
			}

			// Puts the board in a read-only monitoring mode: elements cannot be moved and plant
			// modifiers are off, while popups and rectangle selection stay available.
			pn.AllowBasicUnitSelect = false;
			pn.WarnEmptyPorts = false;
			pn.AllowMoveElements = false;
			pn.AllowPopupPanels = true;
			pn.AllowRectangleUnitSelect = true;

			pn.EnablePlantModifiers(false);

			pn.BackColor = Color.White;
			pn.Dock = DockStyle.Fill;
			pn.Location = new Point(0, 10);
			pn.Name = "pn";
			pn.Size = new Size(530, 28);
			pn.TabIndex = 1;

			// The board scrolls with pn_right's scroll bars instead of its own.
			pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);

			pn.MouseDown += new MouseEventHandler(pn_MouseDown);
			pn_right.Controls.Add(pn);

			pn.DragEnter += pn_DragEnter;
			pn.DragDrop += pn_DragDrop;

			pn.BringToFront();
		}

		/// <summary>
		/// Only detaches the mouse and drag handlers; the board stays inside pn_right, so the next
		/// ConnectBDBToPanel call takes the reattach path.
		/// </summary>
		public void DisconnectBDBFromPanel()
		{

			if (pn != null && pn_right.Contains(pn))
			{
				pn.MouseDown -= new MouseEventHandler(pn_MouseDown);
				pn.DragEnter -= pn_DragEnter;
				pn.DragDrop -= pn_DragDrop;
			}
		}
		#endregion

		#region Button handlers
        /// <summary>
        /// Check if the current mousedown was on a popup entry.
        /// </summary>
        /// <param name="curx">The x-position of the mouse on click, scaled by the parent's scaling coefficient.</param>
        /// <param name="cury">The y-position of the mouse on click, scaled by the parent's scaling coefficient.</param>
        /// <returns>The variable of the hit popup entry or null if no entry was hit.</returns>
		private VariableItem MsDown_CheckPopups(float curx, float cury)
		{
			// The current popup is tested in the raw mouse coordinates, the other popups in plant
			// table coordinates from TableCoords. A hit inside the current popup's bounds ends the
			// search even if no entry matched, returning null. Entries match only strictly between
			// Top and Bottom, so a y exactly on an entry edge misses. Among the other popups, the
			// first whose bounds contain the point ends the loop.
			bool proceed = true;

			PointF previewmouse = new PointF(curx, cury);
			VariableItem di = null;

			// Check the current popup first
			if (pn.CurrentPopup != null)
			{
				var boundaries = pn.CurrentPopup.LastBoundaries;
				if (boundaries.Contains(previewmouse))
				{
					foreach (PopupEntry pe in pn.CurrentPopup.FullValues)
					{
						if (cury > pe.Top && cury < pe.Bottom)
						{
							di = VariableItem.Create(_engine, _table, pe.SumoName, pe.Decimals, pn.CurrentPopup.OwnerConn);
							break;
						}
					}
					proceed = false;
				}
			}

			if (!proceed) return di;

			// Check other popups
			var plantmouse = pn.PlantView.TableCoords(curx, cury);
			foreach (Popup popup in pn.Popups)
			{
				var boundaries = popup.LastBoundaries;
				if (boundaries.Contains(plantmouse))
				{
					foreach (PopupEntry pe in popup.FullValues)
					{
						if (plantmouse.Y > pe.Top && plantmouse.Y < pe.Bottom)
						{
							di = VariableItem.Create(_engine, _table, pe.SumoName, pe.Decimals, popup.OwnerConn);
							break;
						}
					}
					break;
				}
			}
			return di;
		}

		/// <summary>
		/// Returns the live tab control, not a copy of its pages.
		/// </summary>
		public DyPanelTC GetChartTabs()
		{
			return tc;
		}

		/// <summary>
		/// Reapplies the project's stored split percentages every time the panel becomes visible
		/// once Init has set _table.
		/// </summary>
		private void Monitor_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible)
				if (_table != null)
				{
					fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
					fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
				}
		}

		/// <summary>
		/// A right-click selects the tab under the cursor and opens the tab menu there; Import is
		/// enabled only for table and time chart tabs, the two kinds mi_import_Click handles.
		/// </summary>
		private void tc_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				for (int i = 0; i < tc.TabCount; i++)
					if (tc.GetTabRect(i).Contains(e.Location))
					{
						tc.SelectTab(i);
						mi_import.Enabled = tc.SelectedTab is TableTab || tc.SelectedTab is TimeChartTab;
						cm_tabs.Show(tc, e.Location);
					}
			}
		}

		/// <summary>
		/// Delete and Clone act on the selected tab through undoable commands and do nothing when
		/// no tab is selected.
		/// </summary>
		private void DeleteOutputTab(object sender, EventArgs e)
		{
			if (tc.SelectedTab != null)
			{
				UndoManager.Instance.Execute(new CommandDeleteOutputTab(Project, tc.SelectedTab as OutputTab, tc));
			}
		}

		private void CloneOutputTab(object sender, EventArgs e)
		{
			if (tc.SelectedTab != null)
			{
				UndoManager.Instance.Execute(new CommandCloneOutputTab(Project, tc.SelectedTab as OutputTab, tc));
			}
		}

		/// <summary>
		/// Overlays the rename box exactly on the selected tab's header with all text selected; the
		/// new name is committed in tb_renametab_KeyPress when Enter is pressed.
		/// </summary>
		private void RenameOutputTab(object sender, EventArgs e)
		{
			if (tc.SelectedTab != null)
			{
				int tabIndex = tc.SelectedIndex;
				Rectangle r = tc.GetTabRect(tabIndex);
                tb_renametab.Left = r.Left;
                tb_renametab.Top = r.Top;
                tb_renametab.Width = r.Width;
				tb_renametab.Height = r.Height;
				tb_renametab.Text = tc.SelectedTab.Text;
                tb_renametab.Visible = true;
                tb_renametab.Focus();
                tb_renametab.SelectionStart = 0;
                tb_renametab.SelectionLength = tb_renametab.Text.Length;
			}
		}
        #endregion

        #region Monitor "events"
        /// <summary>
        /// Creates a variable from a plant using the plant's label or sumoname
        /// </summary>
        /// <param name="header">The name to search for.</param>
        /// <returns>A VariableItem that can be used to generate a TimeTable, or null if the plant wasn't found.</returns>
        private VariableItem GetDummyVariableFromColumnHeader(string header)
        {
            foreach (ProcUnit pu in this._table.Units.Values)
            {
                if (pu.CalculatedSumoName == header || pu.Name == header || pu.Label == header)
                {
                    return VariableItem.Create(null, this._table, string.Format("{0}{1}__dummy", "Sumo__Plant__", pu.CalculatedSumoName), 0);
                }
            }

            foreach (Pipe pi in this._table.Pipes.Values)
            {
                if (pi.CalculatedSumoName == header || pi.Name == header || pi.Label == header)
                {
                    return VariableItem.Create(null, this._table, string.Format("{0}{1}__dummy", "Sumo__Plant__", pi.CalculatedSumoName), 0);
                }
            }

            return null;
        }

        /// <summary>
        /// Delegate for the output tabs to open the import data window, past them an empty data model and reads data
        /// back when the user manually created the data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The arguments for this action.</param>
        private void mi_import_Click(object sender,EventArgs e)
        {
            // Time chart tabs get data from the shared import window, where a null result ends the
            // import without changes; table tabs use a modal form. Errors from either path are
            // shown in a message box instead of being thrown.
            if (tc.SelectedTab != null)
            {
                if (tc.SelectedTab is TimeChartTab)
                {
                    try
                    {
                        var idt = this._idw.ImportTable(this._table);
                        if (idt != null)
                        {
                            var tctab = tc.SelectedTab as TimeChartTab;
                            tctab.AddMeasuredData(idt);
                        }
                    }
                    catch (Exception err)
                    {
                        SumoMessageBox.Show("Error occured:\n\n" + err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (tc.SelectedTab is TableTab)
                {
                    try
                    {
                        // The form supplies one header per imported column, one symbol and unit
                        // per row, and Cells indexed as [column, row].
                        ImportDataTableForm dt = new ImportDataTableForm();
                        if (dt.ShowDialog() == DialogResult.OK)
                        {
                            if (dt.Headers != null)
                            {
                                TableTab tableTab = tc.SelectedTab as TableTab;
                                ColumnDescriptor[] indices = new ColumnDescriptor[dt.Headers.Length];
                                //append (Measured) to all columns
                                for (int i = 0; i < dt.Headers.Length; i++)
                                {
                                    // Each header gets the " (Measured)" suffix and becomes a new
                                    // column with no variable; indices keeps the column created
                                    // for header i.
                                    dt.Headers[i] = dt.Headers[i] + " (Measured)";
                                    indices[i] = tableTab.Chart.AddColumn(dt.Headers[i], (VariableItem)null, -1);
                                }
                                //locate rows and units
                                for (int i = 0; i < dt.Symbols.Length; i++)
                                {
                                    // A row is found by its symbol first, then by "Measured " +
                                    // symbol, and only if both fail is a new measured row created
                                    // and appended, so repeated imports of one symbol reuse its
                                    // row.
                                    var row = tableTab.Chart.GetRowAnyIdentifier(dt.Symbols[i], dt.Units[i]);
                                    if (row == null) row = tableTab.Chart.GetRowAnyIdentifier("Measured " + dt.Symbols[i], dt.Units[i]);
                                    if (row == null)
                                    {
                                        row = tableTab.Chart.CreateMeasuredRow("Measured " + dt.Symbols[i], dt.Units[i]);
                                        tableTab.Chart.Rows.Add(row);
                                    }
                                    for (int j = 0; j < indices.Length; j++)
                                    {
                                        // Each value is converted from the imported unit to the
                                        // row's native unit; a NaN cell is marked Unknown_Empty
                                        // and any other value CalculatedValue.
                                        row.Cells[indices[j]].Value = UnitConverter.MasterInstance.ToNative(dt.Cells[j, i], dt.Units[i], row.NativeUnit);
                                        row.Cells[indices[j]].Type = double.IsNaN(dt.Cells[j, i]) ? CType_e.Unknown_Empty : CType_e.CalculatedValue;
                                    }
                                }
                                // Columns are refreshed once, after every row has been filled.
                                tableTab.Chart.RefreshColumns();

                            }
                        }
                        // The form is disposed after its data has been copied into the table.
                        dt.Dispose();
                    }
                    catch (Exception err)
                    {
                        SumoMessageBox.Show("Error occured:\n\n" + err.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        #endregion

        #region Monitor settings support
        /// <summary>
        /// Disposes each tab's control before clearing the page collection and the selection.
        /// </summary>
        public void ClearControl()
		{
			_tablesParameters.Clear();

			foreach (ITCPage tab in tc.TabPages)
			{
				tab.ITCPage_Control.Dispose();
			}

			tc.TabPages.Clear();
			tc.SelectTab(-1);
		}

		#endregion

		#region Event Handlers
        /// <summary>
        /// Called after the drawingboard has been moved into the panel, since the drawingboard already has autoscolling
        /// this function is there to give the drawingboard its popup capabilities while it is in the monitor tab.
        /// </summary>
		protected override void OnTabPanelEntered()
		{
			if (pn != null && _modelLoaded)
			{
				pn.AllowPopupPanels = true;

				if (pn.PlantView.Selected == null)
				{
					if (pn.PlantView.SelectedUnits.Any())
						pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();
				}

				if (pn.PlantView.Selected != null)
				{
					vtree.OnQuickJump(pn.PlantView.Selected);
				}
			}

			tlp_buttons.UpdateLayout();
		}

		protected override void OnTabPanelLeft()
		{

		}

        /// <summary>
        /// Called when the model has been loaded, updates the view of the outputs with the current engine.
        /// </summary>
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
		{
			if (!e.Success)
				return;

			DisplayParameterTree treeToUse = new DisplayParameterTree();
			treeToUse.DefineVariableNames = true;
			treeToUse.FillInfo(this._table, this._table.Project.Environment.SystemCode);
			treeToUse.Finalize(this._engine);
			DisplayParameterTree treeToUseRaw = new DisplayParameterTree();
			treeToUseRaw.DefineVariableNames = true;
			treeToUseRaw.FillRawInfo(this._engine, this._table);
			vtree.FillInfo(this._table, treeToUse, treeToUseRaw);

			// Falls back to the project's drawing board when ConnectBDBToPanel never supplied one.
			if (pn == null)
			{
				pn = this._table.Project.Environment.DrawingBoard;
			}
			if (this.Visible)
			{
				pn.AllowPopupPanels = true;
			}

            // The direct cast requires every page to be an OutputTab.
            MethodInvoker updateTabs = delegate
			{
				foreach (ITCPage otp in tc.TabPages)
				{
					((OutputTab) otp).UpdateFromEngine(this._table.Project.Engine);
				}
			};
            if (InvokeRequired)
                this.Invoke(updateTabs);
            else
                updateTabs();

			if (pn.PlantView.Selected == null)
			{
				if (pn.PlantView.SelectedUnits.Any())
					pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();
			}

			_modelLoaded = true;


            // Re-enables the tree that OnBuildStarted or OnModelUnloaded disabled, jumps it to the
            // selected unit and restores hover focus.
            MethodInvoker finishLoad = delegate
            {
				if (pn.PlantView.Selected != null)
				{
					vtree.OnQuickJump(pn.PlantView.Selected);
				}
				vtree.Enabled = true;
				HoverFocusHelper.RestoreFocus();
				Refresh();
			};
            if (InvokeRequired)
                this.Invoke(finishLoad);
            else
                finishLoad();
		}

		/// <summary>
		/// Clears and disables the tree while a build runs; finishLoad in OnModelLoaded enables it
		/// again.
		/// </summary>
		public void OnBuildStarted(object sender, EventArgs e)
		{
			vtree.Clear();
			vtree.Enabled = false;
		}

        /// <summary>
        /// Called when the model is unloaded, clears the tree view of all available outputs.
        /// </summary>
		public void OnModelUnloaded(object sender, EventArgs e)
		{
			// When called off the UI thread the method re-invokes itself there and returns.
			if (InvokeRequired)
			{
                this.Invoke((MethodInvoker)delegate
				{
					OnModelUnloaded(sender, e);
				});
				return;
			}

			vtree.Clear();
			vtree.Enabled = false;

			_modelLoaded = false;
		}

		/// <summary>
		/// Only the left button starts drags. In PreparePopupMove a hit on a popup entry cancels
		/// the popup move and drags that single variable instead. In the idle states a double-click
		/// is forwarded to the board; a single click tries a connector, then a unit, then a pipe,
		/// and drags the first hit as DropDrawingboardObjectArgs that tc_DragDrop accepts.
		/// </summary>
		private void pn_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;

            if (this.pn.DraggingState == DragEnum.PreparePopupMove)
            {
                //Checks for popups
                VariableItem di = MsDown_CheckPopups(e.X, e.Y);
                if (di != null)
                {
                    pn.CancelState(); // We are now moving Popup - undoes prepare to start move popup
                    List<VariableItem> vi = new List<VariableItem>();
                    vi.Add(di); // Popup contains only single value
                    pn.DoDragDrop(new VariableItemsArgs(vi), DragDropEffects.All);
                }
            }

            if (this.pn.DraggingState == DragEnum.None || pn.DraggingState == DragEnum.PrepareUnitMoveDisabled)
            {

                if (e.Clicks == 2)
                {
                    this.pn.BasicDrawingBoard_MouseDoubleClick(sender, e);
                }
                else
                {
                    PointF point = this.pn.PlantView.TableCoords(e.X, e.Y);
                    Connector con;

                    // Connectors are tested before units, so a click on a connector never selects
                    // a unit beneath it.
                    if ((con = this.pn.PlantView.SelectConnector(point.X, point.Y)) != null)
                    {
                        this.vtree.OnQuickJump(pn.PlantView.SelectedConn);
                        pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedConn), DragDropEffects.All);
                        return;
                    }

                    ProcUnit pu;
                    if ((pu = this.pn.PlantView.SelectUnit(point.X, point.Y, false)) != null)
                    {
                        this.vtree.OnQuickJump(pn.PlantView.Selected);
                        // A multi-unit selection is dragged as a group; otherwise only the single
                        // selected unit is dragged.
                        if (pn.PlantView.SelectedUnits.Any())
                        {
                            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedUnits), DragDropEffects.All);
                        }
                        else if (pn.PlantView.Selected != null)
                        {
                            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.Selected), DragDropEffects.All);
                        }
                    }
                    else
                    {
                        Pipe selectedPipe = this.pn.GetPipeAtPos(e.X, e.Y);
                        if (selectedPipe != null)
                        {
                            this.vtree.OnQuickJump(selectedPipe.Input);
                            this.pn.CancelState();
                            // A pipe whose Identifier is also a unit key drags that unit; any
                            // other pipe drags its Input.
                            if (this._table.Units.ContainsKey(selectedPipe.Identifier))
                            { //Links to vtree	
                                this.pn.DoDragDrop(new DropDrawingboardObjectArgs(this._table.Units[selectedPipe.Identifier]), DragDropEffects.All);
                            }
                            else
                            {
                                this.pn.DoDragDrop(new DropDrawingboardObjectArgs(selectedPipe.Input), DragDropEffects.All);
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// The board refuses every drop, so drags started on it can only land on the tab control or
		/// its tabs.
		/// </summary>
		private void pn_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
		}

		private void pn_DragDrop(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
		}

		public void OnModelChanged(object sender, ModelChangedArgs e)
		{
		}

		#endregion

		#region Settings support

		public void ObjectXML(IStringBuilder sbuilder, string tab)
		{

		}

		public void FromXML(XmlNode node)
		{
		}

		#endregion

		#region UI event handlers

		/// <summary>
		/// Enter commits a non-blank name through an undoable rename and merely closes the box on
		/// blank text; Esc closes it without renaming. Both set Handled so the key is not processed
		/// further.
		/// </summary>
		private void tb_renametab_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
                if (tc.SelectedTab != null)
                {
                    if (!string.IsNullOrWhiteSpace(tb_renametab.Text))
                    {
                        UndoManager.Instance.Execute(new CommandRenameOutputTab(Project, tc.SelectedTab as OutputTab, tc, tb_renametab.Text));
                    }
                }
				e.Handled = true;
				tb_renametab.Visible = false;
				this.Refresh();
			}

			else if (e.KeyChar == Constants.Keys.Esc)
			{
				tb_renametab.Visible = false;
				e.Handled = true;
				this.Refresh();
			}
		}

		/// <summary>
		/// Leaving the box discards the edit without renaming.
		/// </summary>
		private void tb_renametab_Leave(object sender, EventArgs e)
		{
			tb_renametab.Visible = false;
		}

		/// <summary>
		/// Only a left double-click inside the tab-button strip's x-range starts a rename, on the
		/// first tab whose rectangle contains the point.
		/// </summary>
		private void tc_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				if (e.Location.X >= tc.UIButtonStartX && e.Location.X <= tc.UIButtonEndX)
				{
					//loop through tabs and find out which one user has 
					//double clicked to rename
					for (int i = 0; i < tc.TabCount; i++)
						if (tc.GetTabRect(i).Contains(e.Location))
						{
							tc.SelectTab(i);
							RenameOutputTab(sender, e);
							break;
						}
				}
		}

		/// <summary>
		/// Also wired to DragOver, so the Move effect is set again throughout the drag for variable
		/// and drawing-board payloads.
		/// </summary>
		private void tc_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(VariableItemsArgs))
				|| e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
			{
				e.Effect = DragDropEffects.Move;
			}
		}

		/// <summary>
		/// A drop on the tab control first adds a new table tab through an undoable command and
		/// then hands the drop to that tab, so the dropped items fill it.
		/// </summary>
		private void tc_DragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(VariableItemsArgs))
				|| e.Data.GetDataPresent(typeof(DropDrawingboardObjectArgs)))
			{
				TableTab tlp = new TableTab(_table, _engine);
				CommandAddOutputTab cmd = new CommandAddOutputTab(Project, tlp, tc);
				UndoManager.Instance.Execute(cmd);
				tlp.ExecuteDrop(e);
			}
		}

		/// <summary>
		/// Saves the split percentages into the project so Init and Monitor_VisibleChanged can
		/// restore them.
		/// </summary>
		private void fp_SplitterMoved(object sender, EventArgs e)
		{
			_table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
			_table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
		}

		#endregion

		/// <summary>
		/// Tab button height is 20 scaled by the DPI factor, e.g. 1.5 gives 30; the change is also
		/// passed to the tree and the import window.
		/// </summary>
		public void DPIChanged(object sender, DPIChangedEventArgs e)
		{
            this.tc.ButtonHeight = (int)(Constants.DPI.DPIScale * 20.0f);
			vtree.DPIChanged(sender, e);
			_idw.DPIChanged(sender, e);

            this.tlp_buttons.UpdateLayout();
		}

		/// <summary>
		/// Relayouts the buttons on every resize of their container.
		/// </summary>
		private void tlp_buttons_Resize(object sender, EventArgs e)
		{
			SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: output setup tlp_buttons");
			tlp_buttons.UpdateLayout();
		}

		/// <summary>
		/// Switching tabs hides an open rename box without committing it.
		/// </summary>
		private void tc_TabSelected(object sender, EventArgs e)
		{
			tb_renametab.Visible = false;
		}

		/// <summary>
		/// Disposes the designer container, which holds the two context menus.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the designer layout; fp places the buttons top left, pn_right top right,
		/// pn_locals bottom left and tc bottom right. It must run before the constructor wires
		/// events to these controls.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addUnitToDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeUnitFromDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_tabs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_import = new System.Windows.Forms.ToolStripMenuItem();
            this.lb_diagrams = new System.Windows.Forms.Label();
            this.lb_variables = new System.Windows.Forms.Label();
            this.tb_renametab = new System.Windows.Forms.TextBox();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
            this.tc = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.tlp_buttons = new Sumo.GUI.Basic.Panels.DyVerticalLayout();
            this.bt_sankey = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_barchart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_piechart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_table = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_xychart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_timechart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.vtree = new Sumo.GUI.Basic.VariableTrees.OutputSetupTree();
            this.cm_unit.SuspendLayout();
            this.cm_tabs.SuspendLayout();
            this.fp.SuspendLayout();
            this.tlp_buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUnitToDiagramToolStripMenuItem,
            this.removeUnitFromDiagramToolStripMenuItem});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(70, 48);
            // 
            // addUnitToDiagramToolStripMenuItem
            // 
            this.addUnitToDiagramToolStripMenuItem.Name = "addUnitToDiagramToolStripMenuItem";
            this.addUnitToDiagramToolStripMenuItem.Size = new System.Drawing.Size(69, 22);
            // 
            // removeUnitFromDiagramToolStripMenuItem
            // 
            this.removeUnitFromDiagramToolStripMenuItem.Name = "removeUnitFromDiagramToolStripMenuItem";
            this.removeUnitFromDiagramToolStripMenuItem.Size = new System.Drawing.Size(69, 22);
            // 
            // cm_tabs
            // 
            this.cm_tabs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_tabs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteMenuItem,
            this.cloneMenuItem,
            this.renameMenuItem,
            this.mi_import});
            this.cm_tabs.Name = "tabsContextMenu";
            this.cm_tabs.Size = new System.Drawing.Size(158, 100);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            this.deleteMenuItem.Size = new System.Drawing.Size(157, 24);
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.Click += new System.EventHandler(this.DeleteOutputTab);
            // 
            // cloneMenuItem
            // 
            this.cloneMenuItem.Name = "cloneMenuItem";
            this.cloneMenuItem.Size = new System.Drawing.Size(157, 24);
            this.cloneMenuItem.Text = "Clone";
            this.cloneMenuItem.Click += new System.EventHandler(this.CloneOutputTab);
            // 
            // renameMenuItem
            // 
            this.renameMenuItem.Name = "renameMenuItem";
            this.renameMenuItem.Size = new System.Drawing.Size(157, 24);
            this.renameMenuItem.Text = "Rename";
            this.renameMenuItem.Click += new System.EventHandler(this.RenameOutputTab);
            // 
            // mi_import
            // 
            this.mi_import.Name = "mi_import";
            this.mi_import.Size = new System.Drawing.Size(157, 24);
            this.mi_import.Text = "Import data";
            this.mi_import.Click += new System.EventHandler(this.mi_import_Click);
            // 
            // lb_diagrams
            // 
            this.lb_diagrams.AutoSize = true;
            this.lb_diagrams.BackColor = System.Drawing.Color.White;
            this.lb_diagrams.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_diagrams.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_diagrams.ForeColor = System.Drawing.Color.Navy;
            this.lb_diagrams.Location = new System.Drawing.Point(0, 10);
            this.lb_diagrams.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_diagrams.Name = "lb_diagrams";
            this.lb_diagrams.Size = new System.Drawing.Size(74, 21);
            this.lb_diagrams.TabIndex = 3;
            this.lb_diagrams.Text = "diagrams";
            // 
            // lb_variables
            // 
            this.lb_variables.AutoSize = true;
            this.lb_variables.BackColor = System.Drawing.Color.White;
            this.lb_variables.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_variables.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_variables.ForeColor = System.Drawing.Color.Navy;
            this.lb_variables.Location = new System.Drawing.Point(0, 10);
            this.lb_variables.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_variables.Name = "lb_variables";
            this.lb_variables.Size = new System.Drawing.Size(72, 21);
            this.lb_variables.TabIndex = 4;
            this.lb_variables.Text = "variables";
            // 
            // tb_renametab
            // 
            this.tb_renametab.Location = new System.Drawing.Point(11, 22);
            this.tb_renametab.Margin = new System.Windows.Forms.Padding(4);
            this.tb_renametab.Name = "tb_renametab";
            this.tb_renametab.Size = new System.Drawing.Size(132, 22);
            this.tb_renametab.TabIndex = 0;
            this.tb_renametab.Visible = false;
            this.tb_renametab.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_renametab_KeyPress);
            this.tb_renametab.Leave += new System.EventHandler(this.tb_renametab_Leave);
            // 
            // fp
            // 
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.BottomLeft = this.pn_locals;
            this.fp.BottomRight = this.tc;
            this.fp.Controls.Add(this.pn_locals);
            this.fp.Controls.Add(this.tc);
            this.fp.Controls.Add(this.tlp_buttons);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(933, 738);
            this.fp.TabIndex = 4;
            this.fp.TopLeft = this.tlp_buttons;
            this.fp.TopRight = this.pn_right;
            this.fp.VerticalSplit = 0.5F;
            // 
            // pn_locals
            // 
            this.pn_locals.AutoVertical = false;
            this.pn_locals.BackColor = System.Drawing.Color.White;
            this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
            this.pn_locals.Location = new System.Drawing.Point(10, 374);
            this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
            this.pn_locals.Name = "pn_locals";
            this.pn_locals.ShowScrollbars = false;
            this.pn_locals.Size = new System.Drawing.Size(451, 354);
            this.pn_locals.TabIndex = 0;
            // 
            // tc
            // 
            this.tc.AllowDrop = true;
            this.tc.AllowReorder = true;
            this.tc.BackColor = System.Drawing.Color.White;
            this.tc.ButtonHeight = 20;
            this.tc.ButtonLineRightMargin = 20;
            this.tc.FirstButtonX = 0;
            this.tc.HoverFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold);
            this.tc.Location = new System.Drawing.Point(471, 374);
            this.tc.Margin = new System.Windows.Forms.Padding(4);
            this.tc.Name = "tc";
            this.tc.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc.Size = new System.Drawing.Size(452, 354);
            this.tc.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.tc.TabIndex = 1;
            this.tc.TitleMargin = 2F;
            this.tc.DragDrop += new System.Windows.Forms.DragEventHandler(this.tc_DragDrop);
            this.tc.DragEnter += new System.Windows.Forms.DragEventHandler(this.tc_DragEnter);
            this.tc.DragOver += new System.Windows.Forms.DragEventHandler(this.tc_DragEnter);
            this.tc.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseClick);
            this.tc.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            // 
            // tlp_buttons
            // 
            this.tlp_buttons.AutoHorizontal = false;
            this.tlp_buttons.AutoHorizontalVal = 0;
            this.tlp_buttons.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.tlp_buttons.AutoVertical = true;
            this.tlp_buttons.AutoVerticalVal = 0;
            this.tlp_buttons.Controls.Add(this.bt_sankey);
            this.tlp_buttons.Controls.Add(this.bt_barchart);
            this.tlp_buttons.Controls.Add(this.bt_piechart);
            this.tlp_buttons.Controls.Add(this.bt_table);
            this.tlp_buttons.Controls.Add(this.bt_xychart);
            this.tlp_buttons.Controls.Add(this.bt_timechart);
            this.tlp_buttons.ITCPage_Color = System.Drawing.Color.White;
            this.tlp_buttons.LayoutPaddingBetween = 5;
            this.tlp_buttons.LayoutPaddingLeft = 5;
            this.tlp_buttons.LayoutPaddingRight = 5;
            this.tlp_buttons.Location = new System.Drawing.Point(10, 10);
            this.tlp_buttons.Name = "tlp_buttons";
            this.tlp_buttons.ShowScrollbars = false;
            this.tlp_buttons.Size = new System.Drawing.Size(451, 354);
            this.tlp_buttons.TabIndex = 1;
            this.tlp_buttons.Resize += new System.EventHandler(this.tlp_buttons_Resize);
            // 
            // bt_sankey
            // 
            this.bt_sankey.AutoScroll = true;
            this.bt_sankey.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_sankey.Icon = null;
            this.bt_sankey.Location = new System.Drawing.Point(24, 200);
            this.bt_sankey.Margin = new System.Windows.Forms.Padding(1);
            this.bt_sankey.Name = "bt_sankey";
            this.bt_sankey.Size = new System.Drawing.Size(439, 48);
            this.bt_sankey.TabIndex = 5;
            this.bt_sankey.Text = "sankey";
            this.bt_sankey.Click += new System.EventHandler(this.Btn_AddSankey_Click);
            // 
            // bt_barchart
            // 
            this.bt_barchart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_barchart.Icon = null;
            this.bt_barchart.Location = new System.Drawing.Point(24, 128);
            this.bt_barchart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_barchart.Name = "bt_barchart";
            this.bt_barchart.Size = new System.Drawing.Size(439, 48);
            this.bt_barchart.TabIndex = 3;
            this.bt_barchart.Text = "barchart";
            this.bt_barchart.Click += new System.EventHandler(this.Btn_AddBarchart_Click);
            // 
            // bt_piechart
            // 
            this.bt_piechart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_piechart.Icon = null;
            this.bt_piechart.Location = new System.Drawing.Point(24, 164);
            this.bt_piechart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_piechart.Name = "bt_piechart";
            this.bt_piechart.Size = new System.Drawing.Size(439, 48);
            this.bt_piechart.TabIndex = 4;
            this.bt_piechart.Text = "piechart";
            this.bt_piechart.Click += new System.EventHandler(this.Btn_AddPiechart_Click);
            // 
            // bt_table
            // 
            this.bt_table.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_table.Icon = null;
            this.bt_table.Location = new System.Drawing.Point(24, 15);
            this.bt_table.Margin = new System.Windows.Forms.Padding(1);
            this.bt_table.Name = "bt_table";
            this.bt_table.Size = new System.Drawing.Size(439, 48);
            this.bt_table.TabIndex = 0;
            this.bt_table.Text = "table";
            this.bt_table.Click += new System.EventHandler(this.Btn_AddTable_Click);
            // 
            // bt_xychart
            // 
            this.bt_xychart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_xychart.Icon = null;
            this.bt_xychart.Location = new System.Drawing.Point(24, 93);
            this.bt_xychart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_xychart.Name = "bt_xychart";
            this.bt_xychart.Size = new System.Drawing.Size(439, 48);
            this.bt_xychart.TabIndex = 2;
            this.bt_xychart.Text = "xy chart";
            this.bt_xychart.Click += new System.EventHandler(this.Btn_AddXYChart_Click);
            // 
            // bt_timechart
            // 
            this.bt_timechart.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(242)))), ((int)(((byte)(247)))));
            this.bt_timechart.Icon = null;
            this.bt_timechart.Location = new System.Drawing.Point(24, 55);
            this.bt_timechart.Margin = new System.Windows.Forms.Padding(1);
            this.bt_timechart.Name = "bt_timechart";
            this.bt_timechart.Size = new System.Drawing.Size(439, 48);
            this.bt_timechart.TabIndex = 1;
            this.bt_timechart.Text = "timechart";
            this.bt_timechart.Click += new System.EventHandler(this.Btn_AddTimechart_Click);
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(471, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(452, 354);
            this.pn_right.TabIndex = 0;
            // 
            // vtree
            // 
            this.vtree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vtree.Location = new System.Drawing.Point(0, 31);
            this.vtree.Margin = new System.Windows.Forms.Padding(5);
            this.vtree.Name = "vtree";
            this.vtree.Size = new System.Drawing.Size(137, 422);
            this.vtree.TabIndex = 5;
            // 
            // Monitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Monitor";
            this.Size = new System.Drawing.Size(933, 738);
            this.VisibleChanged += new System.EventHandler(this.Monitor_VisibleChanged);
            this.cm_unit.ResumeLayout(false);
            this.cm_tabs.ResumeLayout(false);
            this.fp.ResumeLayout(false);
            this.tlp_buttons.ResumeLayout(false);
            this.ResumeLayout(false);

		}
	}
}
