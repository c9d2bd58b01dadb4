/*
 * Shows a list of row objects of type P in a grid, with one grid column for each column
 * descriptor; each descriptor reads, formats and writes one aspect of a row. Setting DataSource or
 * Columns runs Reconstruct, which builds a hidden index column, creates a formatter for each row
 * and fills every row through FillRowData. Edits go back through CellValueChanged to SetCellValue,
 * which hands the cell text to the descriptor and raises events according to the flags it returns.
 * All of these paths share the _filling flag, so values the control writes itself are not taken as
 * user edits. On top of the grid the control places expansion buttons over extendable cells and a
 * hover control for decimals, and it handles clipboard copy and paste, row dragging and a context
 * menu.
 */
using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Main;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// P is the row type. The value passed to the constructor is stored in _null and sent as the
    /// row when an expansion is closed.
    /// </summary>
    internal class SumoTableView<P> : UserControl, ISumoTableView<P>
    {
        private List<P> _datasource = null;
        private List<IColumnDescriptor<P>> _columns = null;
        /// <summary>
        /// True while the control writes cells itself. CellValueChanged, dirty-state, width and
        /// decimals handlers check it and do nothing while it is set.
        /// </summary>
        private bool _filling = false;

        /// <summary>
        /// Holds one formatter per DataSource entry. It is indexed by the row's position in
        /// _datasource, read from hidden column 0, not by the grid row index.
        /// </summary>
        private IFormatter[] _formatters;

        /// <summary>
        /// Cloned for each row when ParameterDescriptor is missing or returns null. The
        /// FormatExponential properties read and write this template.
        /// </summary>
        private DecimalFormatter _defaultFormatter = new DecimalFormatter();

        private IContainer components;
        protected DoubleBufferedDGV dgv;
        private ContextMenuStrip cm;
        private ToolStripMenuItem mi_delete;
        private DecimalControl dc_decimals;
        private ToolStripMenuItem mi_copy;
        protected Button bt_extend;
        private DragState _dragState;


        public Event<EventArgsExpansionClicked<P>> ExpansionClicked { get; private set; } = new Event<EventArgsExpansionClicked<P>>(true);
        public Event<EventArgsTableParameterArgs<P>> ValueChanged { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);
        public Event<EventArgsFormatChanged<P>> FormatChanged { get; private set; } = new Event<EventArgsFormatChanged<P>>(true);
        public Event<EventArgsTableParameterArgs<P>> UnitChanged { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);
        public Event<EventArgsTableGeneralArgs<P>> CellChanged { get; private set; } = new Event<EventArgsTableGeneralArgs<P>>(true);
        public Event<DataGridViewColumnEventArgs> ColumnsReordered { get; private set; } = new Event<DataGridViewColumnEventArgs>(true);
        public Event<EventArgsTableParameterArgs<P>> RowDeleted { get; private set; } = new Event<EventArgsTableParameterArgs<P>>(true);



        /// <summary>
        /// When true, bt_extend refers to the button whose expansion is open.
        /// </summary>
        private bool _expansionopen = false;
        private IColumnDescriptor<P> _selectedcolumn = null;
        /// <summary>
        /// This map and the next translate between descriptors and grid columns in both directions.
        /// Reconstruct clears and rebuilds them.
        /// </summary>
        private Dictionary<IColumnDescriptor<P>, DataGridViewColumn> _columnassigment = new Dictionary<IColumnDescriptor<P>, DataGridViewColumn>();
        private Dictionary<DataGridViewColumn, IColumnDescriptor<P>> _gridcassigment = new Dictionary<DataGridViewColumn, IColumnDescriptor<P>>();
        /// <summary>
        /// Grid row where the decimals control was last shown by hover. The More/Less handlers act
        /// on this row; it is -1 until the first hover.
        /// </summary>
        private int _dc_decimalsrow = -1;

        private IUnitConverter _unitconverter = null;
        private P _null;

        private Font _boldfont;
        /// <summary>
        /// This map and the next link each row object to its expansion button in both directions.
        /// Because they are keyed by P, equal row objects share one button.
        /// </summary>
        private Dictionary<Button, P> _expansions = new Dictionary<Button, P>();
        private Dictionary<P, Button> _expansionp = new Dictionary<P, Button>();

        public SumoTableView(P nullvalue)
        {
            InitializeComponent();

            // The decimals control's plus and minus events change the formatter of the hovered
            // row.
            dc_decimals.MoreDecimals.RegisterProject(dc_decimals_MoreDecimals);
            dc_decimals.LessDecimals.RegisterProject(dc_decimals_LessDecimals);
            _boldfont = new Font(this.Font, FontStyle.Bold);
            dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            // A language change refills every row, so translated texts are rewritten.
            LanguageSupport.Instance().LanguageChanged.RegisterProject(SumoTableView_LanguageChanged);
            _null = nullvalue;

            DragRows = false;

            LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_MODELSETUP_BUTTON_REMOVEROW");
        }

        private void SumoTableView_LanguageChanged(object sender, EventArgs e)
        {
            RefreshData();
        }

        public bool ExpansionOpen { get { return _expansionopen; } }
        public bool AllowRemoveColumns { get; set; }
        public bool AllowRemoveRows { get; set; }
        public bool DragRows { get; set; }

        /// <summary>
        /// The setter moves the unit-system subscription to the new converter, so only the current
        /// converter triggers RefreshData. Setting it does not rebuild the grid; Reconstruct
        /// returns early while it is null, so set it before DataSource or Columns.
        /// </summary>
        public IUnitConverter UnitConverter
        {
            get
            {
                return _unitconverter;
            }
            set
            {
                if (_unitconverter != null)
                {
                    _unitconverter.CurrentUnitSystemChanged.Unregister(UnitConverter_CurrentSystemChanged);
                }

                _unitconverter = value;

                if (_unitconverter != null)
                {
                    _unitconverter.CurrentUnitSystemChanged.RegisterProject(UnitConverter_CurrentSystemChanged);
                }
            }
        }

        public double FormatExponentialMaxLimit { get { return _defaultFormatter.ExponentialMaxLimit; } set { _defaultFormatter.ExponentialMaxLimit = value; } }
        public double FormatExponentialMinLimit { get { return _defaultFormatter.ExponentialMinLimit; } set { _defaultFormatter.ExponentialMinLimit = value; } }

        /// <summary>
        /// Assigning a list rebuilds the whole grid at once. Changing the list in place does not.
        /// </summary>
        public List<P> DataSource
        {
            get
            {
                return _datasource;
            }
            set
            {
                _datasource = value;
                Reconstruct();
            }
        }

        public List<IColumnDescriptor<P>> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
                Reconstruct();
            }
        }

        public IParameterDescriptor<P> ParameterDescriptor { get; set; }

        public DataGridView DataGridView { get { return dgv; } }

        /// <summary>
        /// Removes all buttons, mappings, rows and columns, then rebuilds everything from _columns
        /// and _datasource.
        /// </summary>
        public void Reconstruct()
        {
            // Expansion buttons are children of this control, not of the grid, so they must be
            // removed and disposed by hand.
            foreach (KeyValuePair<Button, P> km in _expansions)
            {
                Controls.Remove(km.Key);
                km.Key.Dispose();
            }

            _expansions.Clear();
            _expansionp.Clear();
            _columnassigment.Clear();
            _gridcassigment.Clear();
            
            // The pending edit is cancelled before the rows are cleared.
            dgv.CancelEdit();
            dgv.Rows.Clear();

            CloseExpansion();

            // Column headers are unregistered from language support before the columns are
            // discarded.
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                LanguageSupport.Instance().RemoveControl(col);
            }

            dgv.Columns.Clear();

            // All three inputs are required. If any is null the grid stays empty, with no columns
            // at all.
            if (_columns == null || _datasource == null || UnitConverter == null)
            {
                return;
            }

            // Blocks the cell-change and width handlers while the rows and columns are being
            // created.
            _filling = true;



            // Hidden column 0 holds each row's position in _datasource. Every descriptor column is
            // therefore shifted by one: grid column i belongs to _columns[i - 1], so the third
            // descriptor sits in grid column 3.
            DataGridViewTextBoxColumn dgvithc = new DataGridViewTextBoxColumn();
            dgvithc.Name = "RowIndeces";
            dgvithc.ReadOnly = true;
            dgvithc.Visible = false;
            dgv.Columns.Add(dgvithc);

            foreach (IColumnDescriptor<P> desc in _columns)
            {
                DataGridViewColumn dgvc;

                switch (desc.ColumnType)
                {
                    case ColumnType.CheckBox:
                        {
                            dgvc = new DataGridViewCheckBoxColumn();
                            break;
                        }
                    case ColumnType.ComboBox:
                        {
                            dgvc = new DataGridViewComboBoxColumn() { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing, ValueType = typeof(string) };
                            break;
                        }
                    case ColumnType.PictureColumn:
                        {
                            dgvc = new DataGridViewImageColumn();
                            break;
                        }
                    case ColumnType.Text:
                    default:
                        {
                            dgvc = new DataGridViewTextBoxColumn();
                            break;
                        }
                }
                _columnassigment[desc] = dgvc;
                _gridcassigment[dgvc] = desc;


                dgvc.Name = desc.Title;
                // Combo box columns stay writable even when the descriptor is not editable, so
                // their dropdown still opens. Cells with a single option are locked one by one
                // further down.
                dgvc.ReadOnly = !desc.Editable && !(desc.ColumnType == ColumnType.ComboBox);
                LanguageSupport.Instance().AddControl(dgvc, LanguageSupport.DataGridViewColumnHeaderText, desc.Title);
                // The stored width is in unscaled units. For example, 100 at a DPI scale of 1.5
                // becomes 150 pixels; dgv_ColumnWidthChanged divides by the scale again.
                dgvc.Width = (int)(desc.ColumnWidth * DPI.DPIScale);

                dgvc.SortMode = DataGridViewColumnSortMode.NotSortable;

                dgv.Columns.Add(dgvc);
            }

            // The formatter array is reallocated on every rebuild to match the current row count.
            _formatters = new IFormatter[_datasource.Count];
            int rowcount = 0;
            foreach (P row in _datasource)
            {
                dgv.Rows.Add();
                DataGridViewRow dgvr = dgv.Rows[dgv.Rows.Count - 1];
                // Each row's data source position is stored so that lookups still work if the
                // displayed row order differs.
                dgvr.Cells[0].Value = rowcount;

                if (ParameterDescriptor != null)
                {
                    _formatters[rowcount] = ParameterDescriptor.Format(row);
                }

                if (_formatters[rowcount] == null)
                {
                    _formatters[rowcount] = _defaultFormatter.Clone();
                }

                int colcount = 1;

                foreach (IColumnDescriptor<P> col in _columns)
                {
                    // Each combo cell gets its own item list built from the row. FillRowData fills
                    // the list again on every refresh.
                    if (col.ColumnType == ColumnType.ComboBox)
                    {
                        DataGridViewComboBoxCell comboboxc = (DataGridViewComboBoxCell)dgvr.Cells[colcount];
                        comboboxc.Items.Clear();
                        List<string> dynamicexpansionlist = col.GetComboBox(row, UnitConverter);
                        foreach (string dy in dynamicexpansionlist)
                        {
                            comboboxc.Items.Add(dy);
                        }

                        // A combo cell with only one option is made read-only because there is
                        // nothing to choose.
                        if (dynamicexpansionlist.Count == 1)
                        {
                            comboboxc.ReadOnly = true;
                        }
                    }
                    colcount++;
                }


                FillRowData(dgvr, row, rowcount);
                rowcount++;
            }

            // Runs after all rows exist, because it also repositions the expansion buttons over
            // the filled cells.
            AutoSizeColumns();

            _filling = false;
        }

        /// <summary>
        /// Needs ParameterDescriptor and throws InvalidOperationException without it. Each row is
        /// reset through the engine core of the current project and its grid row is refilled. The
        /// code assumes that grid row n still shows data row n.
        /// </summary>
        public void Reset()
        {
            CloseExpansion();

            if (ParameterDescriptor == null)
            {
                throw new InvalidOperationException("You need to set the SumoTableView.ParameterDescriptor to call Reset()");
            }

            int rowcount = 0;
            foreach (P row in _datasource)
            {
                ParameterDescriptor.Reset(MainForm.CurrentProject.Engine.Core, row);
                _filling = true;
                FillRowData(dgv.Rows[rowcount], row, rowcount);
                _filling = false;
                rowcount++;
            }

            // Refills every row once more through UpdateRowValue after all rows have been reset.
            RefreshData();
        }

        /// <summary>
        /// The refresh last queued from another thread. It is awaited before the next one is
        /// queued, so at most one is pending.
        /// </summary>
        IAsyncResult _asyncRes;
        /// <summary>
        /// When called off the UI thread, it waits for any earlier queued refresh with EndInvoke,
        /// queues itself with BeginInvoke and returns at once. On the UI thread it refills each
        /// row.
        /// </summary>
        public void RefreshData()
        {
            if (this.InvokeRequired)
            {
                if (_asyncRes != null)
                {
                    EndInvoke(_asyncRes);
                }

                _asyncRes = BeginInvoke(new MethodInvoker(RefreshData));
                return;
            }

            for (int rowc = 0; rowc < dgv.Rows.Count; rowc++)
            {
                UpdateRowValue(rowc);
            }
        }

        /// <summary>
        /// Copies the bounding rectangle of the selected cells as tab-separated lines. Cells inside
        /// the rectangle that are not selected stay empty. For example, selecting (column 1, row 0)
        /// and (column 3, row 1) gives two lines of three fields each, with only two fields filled.
        /// </summary>
        public void CopyToClipboard()
        {
            // The minimums start at 200000 and the maximums at 0, so the first selected cell sets
            // all four bounds.
            int minc = 200000;
            int minr = 200000;
            int maxc = 0;
            int maxr = 0;

            Dictionary<string, string> contents = new Dictionary<string, string>();

            // Text comes from the descriptor with an EmptyFormatter, not with the row's formatter
            // from _formatters.
            IFormatter fm = new EmptyFormatter();

            foreach (DataGridViewCell cell in dgv.SelectedCells)
            {
                if (cell.ColumnIndex < minc)
                {
                    minc = cell.ColumnIndex;
                }

                if (cell.ColumnIndex > maxc)
                {
                    maxc = cell.ColumnIndex;
                }

                if (cell.RowIndex < minr)
                {
                    minr = cell.RowIndex;
                }

                if (cell.RowIndex > maxr)
                {
                    maxr = cell.RowIndex;
                }

                // Keys have the form "column;row". The grid row index is used directly as the
                // DataSource index.
                contents[string.Format("{0};{1}", cell.ColumnIndex, cell.RowIndex)] = GridColumnToDescriptor(dgv.Columns[cell.ColumnIndex]).GetStringValue(DataSource[cell.RowIndex], fm, UnitConverter);
            }

            StringBuilder sb = new StringBuilder();

            for (int r = minr; r <= maxr; r++)
            {
                for (int c = minc; c <= maxc; c++)
                {
                    string key = string.Format("{0};{1}", c, r);
                    // A tab goes before every field except the first of a line, so each line has
                    // the same number of fields.
                    if (c != minc)
                    {
                        sb.Append('\t');
                    }

                    if (contents.ContainsKey(key))
                    {
                        sb.Append(contents[key]);
                    }
                }
                // Every line ends with '\n', including the last one.
                sb.Append('\n');
            }

            ClipboardWrapper.SetText(sb.ToString());
        }

        /// <summary>
        /// Works only when exactly one cell is selected, which becomes the top-left anchor. Lines
        /// are split on '\n' after removing '\r', and fields are split on tabs. Setting Value
        /// raises CellValueChanged, so each pasted value goes through SetCellValue and its
        /// descriptor.
        /// </summary>
        public void PasteFromClipboard()
        {
            if (dgv.SelectedCells.Count != 1)
            {
                return;
            }

            if (!ClipboardWrapper.ContainsText())
            {
                return;
            }

            int minc = dgv.SelectedCells[0].ColumnIndex;
            int minr = dgv.SelectedCells[0].RowIndex;

            int c = minc;
            int r = minr;

            foreach (string line in ClipboardWrapper.GetText(true).Replace("\r", "").Split(new char[] { '\n' }))
            {
                // Empty lines are skipped without moving to the next grid row.
                if (!string.IsNullOrEmpty(line))
                {
                    // Stops at the first line that falls below the last row. Lines already pasted
                    // stay applied.
                    if (r >= dgv.Rows.Count)
                    {
                        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_TABLEVIEW_PASTE_TOMANYROWS"), LanguageSupport.Instance().Translate("WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    c = minc;

                    string[] line_values = line.Split(new char[] { '\t' });

                    bool warned = false;
                    foreach (string value in line_values)
                    {
                        // A line with more fields than the grid has columns shows the warning and
                        // drops its remaining fields. Since warned is reset for each line, every
                        // overlong line can show the warning again.
                        if (c >= dgv.Rows[r].Cells.Count)
                        {
                            if (warned)
                            {
                                break;
                            }

                            warned = true;
                            SumoMessageBox.Show(LanguageSupport.Instance().Translate("@WARNING_TABLEVIEW_PASTE_TOMANYCOLUMNS"), LanguageSupport.Instance().Translate("WARNING_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            break;
                        }

                        // Empty fields leave the cell unchanged but still move to the next column.
                        // Read-only columns are skipped the same way.
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (dgv.Columns.Count > c)
                            {
                                if (!dgv.Columns[c].ReadOnly)
                                {
                                    dgv.Rows[r].Cells[c].Value = value;
                                }
                            }
                        }

                        c++;
                    }

                    r++;
                }
            }
        }

        /// <summary>
        /// Returns null for a column that has no descriptor, such as the hidden index column 0.
        /// </summary>
        public IColumnDescriptor<P> GridColumnToDescriptor(DataGridViewColumn col)
        {
            if (!_gridcassigment.ContainsKey(col))
            {
                return null;
            }

            return _gridcassigment[col];
        }

        /// <summary>
        /// Returns null for a descriptor that is not in the current Columns list.
        /// </summary>
        public DataGridViewColumn DescriptorToGridColumn(IColumnDescriptor<P> col)
        {
            if (!_columnassigment.ContainsKey(col))
            {
                return null;
            }

            return _columnassigment[col];
        }

        private void UnitConverter_CurrentSystemChanged(object sender, EventArgs args)
        {
            RefreshData();
        }

        /// <summary>
        /// Combo box selections are committed at once, so choosing an item raises CellValueChanged
        /// immediately instead of when the cell is left.
        /// </summary>
        private void dgv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (_filling)
            {
                return;
            }

            if (_columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
            {
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            SetCellValue(e.ColumnIndex, e.RowIndex);
        }

        /// <summary>
        /// Grid data errors, such as a value that is not in a combo box's items, are cancelled
        /// silently instead of raising an exception.
        /// </summary>
        private void dgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
            e.Cancel = true;
        }



        /// <summary>
        /// Only descriptors with CustomSort take over the comparison. Both rows are mapped to data
        /// objects through hidden column 0 and compared by their sorting values.
        /// </summary>
        private void dgv_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            IColumnDescriptor<P> coldes = _columns[e.Column.Index - 1];

            if (!coldes.CustomSort)
            {
                return;
            }

            P param1 = _datasource[(int)dgv.Rows[e.RowIndex1].Cells[0].Value];
            P param2 = _datasource[(int)dgv.Rows[e.RowIndex2].Cells[0].Value];

            e.SortResult = coldes.GetSortingValue(param1, UnitConverter).CompareTo(coldes.GetSortingValue(param2, UnitConverter));
            e.Handled = true;
        }

        /// <summary>
        /// Sends a close notification with the _null row, then resets the state and the button
        /// text.
        /// </summary>
        public void CloseExpansion()
        {
            if (ExpansionOpen)
            {
                ExpansionClicked.Invoke(this, new EventArgsExpansionClicked<P>(_null, false));
                _expansionopen = false;
                bt_extend.Text = "+";
                bt_extend = null;
            }
        }

        /// <summary>
        /// Places each existing button over the first extendable descriptor's cell in its row. The
        /// row's position in DataSource is used as the grid row index.
        /// </summary>
        private void RepositionExpansionButtons()
        {
            int c = 0;

            if (DataSource == null)
            {
                return;
            }

            foreach (P p in DataSource)
            {
                if (_expansionp.ContainsKey(p))
                {
                    foreach (IColumnDescriptor<P> dcol in _columns)
                    {
                        if (dcol.Extendable(p))
                        {
                            ResizeButton(DescriptorToGridColumn(dcol).Index, c, _expansionp[p]);
                            break;
                        }
                    }
                }

                c++;
            }
        }

        /// <summary>
        /// Writes the new width back into the descriptor in unscaled units; for example, 150 pixels
        /// at a scale of 1.5 stores 100. Width changes made while filling, including those during
        /// Reconstruct, are ignored. Setting _filling here also stops this handler from running
        /// again inside itself.
        /// </summary>
        private void dgv_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (_filling)
            {
                return;
            }

            _filling = true;

            _columns[e.Column.Index - 1].ColumnWidth = (int)(e.Column.Width / DPI.DPIScale);
            // The decimals control's position was taken from the old cell rectangle, so it is
            // hidden instead of left in the wrong place.
            if (dc_decimals.Visible)
            {
                dc_decimals.Visible = false;
            }

            RepositionExpansionButtons();

            _filling = false;
        }

        private void dgv_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // The hidden column 0 is not excluded here, so ColumnIndex 0 indexes _columns with -1.
            // This check stops after the last descriptor column.
            if (e.ColumnIndex > _columns.Count)
            {
                return;
            }

            IColumnDescriptor<P> thiscol = _columns[e.ColumnIndex - 1];

            // The decimals control is shown only when no cell is being edited and no expansion is
            // open. It is docked to the right edge of a formatable data cell, and the row is
            // remembered for the More/Less handlers.
            if (!dgv.IsCurrentCellInEditMode)
            {
                if (!ExpansionOpen)
                {
                    if (e.RowIndex >= 0)
                    {
                        if (thiscol.Formatable)
                        {
                            Rectangle r = dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                            dc_decimals.Left = r.Right - dc_decimals.Width - 1;
                            dc_decimals.Top = r.Top;
                            dc_decimals.Height = r.Height - 1;
                            dc_decimals.Visible = true;
                            _dc_decimalsrow = e.RowIndex;

                        }
                        else
                        {
                            dc_decimals.Visible = false;
                        }
                    }
                    else
                    {
                        dc_decimals.Visible = false;
                    }
                }
            }

            // Leaving a multi-item combo box that is being edited cancels the edit and clears the
            // current cell.
            if (dgv.IsCurrentCellInEditMode)
            {
                if (_columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
                {
                    if (((DataGridViewComboBoxCell)dgv.CurrentCell).Items.Count > 1)
                    {
                        dgv.CancelEdit();
                        dgv.CurrentCell = null;
                    }
                }
            }

            // Hovering over a combo cell with more than one item puts it into edit mode, so its
            // dropdown is one click away. This does not happen while a non-combo cell is being
            // edited, so text entry is not interrupted.
            if (e.RowIndex >= 0)
            {
                if (thiscol.ColumnType == ColumnType.ComboBox)
                {
                    if (((DataGridViewComboBoxCell)dgv.Rows[e.RowIndex].Cells[e.ColumnIndex]).Items.Count > 1)
                    {
                        if (!dgv.IsCurrentCellInEditMode || _columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
                        {
                            dgv.CurrentCell = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex];
                            dgv.BeginEdit(false);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Creates a button for a row object the first time it is needed, records it in both maps
        /// and adds it to this control so it lies over the grid. Later calls return the same
        /// button.
        /// </summary>
        private Button GiveMeButton(P param)
        {
            if (_expansionp.ContainsKey(param))
            {
                return _expansionp[param];
            }

            _expansionp[param] = new Button();
            _expansionp[param].Text = "+";
            _expansionp[param].Click += bt_extend_Click;
            _expansions[_expansionp[param]] = param;

            Controls.Add(_expansionp[param]);

            return _expansionp[param];
        }

        /// <summary>
        /// GetCellDisplayRectangle returns an empty rectangle for a cell that is not displayed, so
        /// the button of a row scrolled out of view shrinks to zero size.
        /// </summary>
        private void ResizeButton(int col, int row, Button b)
        {
            Rectangle r = dgv.GetCellDisplayRectangle(col, row, true);
            b.Width = r.Width;
            b.Top = r.Top;
            b.Left = r.Left;
            b.Height = r.Height;
            b.Show();
            b.BringToFront();
        }

        /// <summary>
        /// Sets the style, value, expansion button and tooltip for each descriptor cell of one grid
        /// row. sid indexes _formatters and is also used as the grid row for placing the button.
        /// </summary>
        private void FillRowData(DataGridViewRow row, P param, int sid)
        {
            int colix = 1;
            foreach (IColumnDescriptor<P> desc in _columns)
            {
                // The column index is looked up in the descriptor map, which replaces the starting
                // value of 1.
                colix = _columnassigment[desc].Index;

                // Styles are cloned so that later bold or red changes to one cell do not change
                // the shared settings style.
                switch (desc.ColorScheme(param))
                {
                    case STVColorScheme.Controlled:
                        row.Cells[colix].Style = SumoSettings.TableColors.Style_Controlled.Clone();
                        break;
                    case STVColorScheme.Disabled:
                        {
                            row.Cells[colix].Style = SumoSettings.TableColors.Style_Disabled.Clone();
                            break;
                        }
                    default:
                        {
                            // With the default scheme, a cell that is not editable still looks
                            // disabled.
                            if (!desc.Editable)
                            {
                                row.Cells[colix].Style = SumoSettings.TableColors.Style_Disabled.Clone();
                            }
                            else
                            {
                                row.Cells[colix].Style = SumoSettings.TableColors.Style_Normal.Clone();
                            }
                            break;
                        }
                }

                // Font and colour overrides are applied after the base style, so they sit on top
                // of any scheme.
                if (desc.Highlighted(param))
                {
                    row.Cells[colix].Style.Font = _boldfont;
                }

                if (desc.Errorous(param))
                {
                    row.Cells[colix].Style.ForeColor = Color.Red;
                    row.Cells[colix].Style.SelectionForeColor = Color.Red;
                }

                if (desc.ColumnType == ColumnType.PictureColumn)
                {
                    row.Cells[colix].Value = desc.GetImage(param);
                }
                else if (desc.ColumnType == ColumnType.CheckBox)
                {
                    // The descriptor's text is converted to bool for the check box cell.
                    row.Cells[colix].Value = SumoConverter.ToBool(desc.GetStringValue(param, _formatters[sid], UnitConverter));
                }
                else if (desc.ColumnType == ColumnType.ComboBox)
                {
                    DataGridViewComboBoxCell comboboxc = (DataGridViewComboBoxCell)row.Cells[colix];
                    comboboxc.Items.Clear();
                    List<string> dynamicexpansionlist = desc.GetComboBox(param, UnitConverter);
                    foreach (string dy in dynamicexpansionlist)
                    {
                        comboboxc.Items.Add(dy);
                    }

                    if (dynamicexpansionlist.Count == 1)
                    {
                        comboboxc.ReadOnly = true;
                    }

                    // Items are refilled before Value is set, so the value can match an entry in
                    // the new list.
                    row.Cells[colix].Value = desc.GetStringValue(param, _formatters[sid], UnitConverter);
                }
                else
                {
                    row.Cells[colix].Value = desc.GetStringValue(param, _formatters[sid], UnitConverter);
                }

                if (desc.Extendable(param))
                {
                    Button eb = GiveMeButton(param);
                    // Only the button of the open expansion shows "-".
                    eb.Text = (eb == bt_extend) ? "-" : "+";
                    eb.BringToFront();
                    ResizeButton(colix, sid, eb);
                }

                row.Cells[colix].ToolTipText = desc.GetToolTip(param);
            }
        }

        /// <summary>
        /// Uses each descriptor's minimum width as its fill weight. Because the grid uses Fill
        /// mode, weights of 50 and 150 split the free width 1:3.
        /// </summary>
        private void AutoSizeColumns()
        {
            int c = 1;
            foreach (IColumnDescriptor<P> desc in Columns)
            {
                dgv.Columns[c].FillWeight = desc.AutoSizeColumnMinWidth;

                c++;
            }

            RepositionExpansionButtons();
        }

        /// <summary>
        /// Called when a cell value changes. It hands the cell's text to the descriptor and turns
        /// the returned SetEvent flags into events.
        /// </summary>
        private void SetCellValue(int colix, int rowix)
        {
            // Values written by the control itself, header cells and hidden column 0 are ignored.
            if (_filling || rowix < 0 || colix <= 0)
            {
                return;
            }

            IColumnDescriptor<P> desc = _columns[colix - 1];
            // The grid row is mapped to its data row and formatter through hidden column 0.
            int rowindex = (int)dgv.Rows[rowix].Cells[0].Value;
            P param = _datasource[rowindex];

            // Convert.ToString turns a check box's bool into text before the descriptor parses it.
            SetEvent setresult = desc.SetStringValue(param, _formatters[rowindex], UnitConverter, Convert.ToString(dgv.Rows[rowix].Cells[colix].Value));
            if (setresult.HasFlag(SetEvent.ValueChanged))
            {
                ValueChanged.Invoke(this, new EventArgsTableParameterArgs<P>(param));
            }

            if (setresult.HasFlag(SetEvent.UnitChanged))
            {
                UnitChanged.Invoke(this, new EventArgsTableParameterArgs<P>(param));
            }

            if (setresult.HasFlag(SetEvent.FormatChanged))
            {
                FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[rowindex]));

                if (_dc_decimalsrow == rowindex)
                {
                    _filling = true;
                    _filling = false;
                }
            }

            // CellChanged fires for every result except Failed, even when no flag is set.
            if (setresult != SetEvent.Failed)
            {
                CellChanged.Invoke(this, new EventArgsTableGeneralArgs<P>(param, desc));
            }

            // Rewrites the row from the descriptors, so the cell shows what the descriptor now
            // returns rather than the raw text typed.
            UpdateRowValue(rowix);
        }

        /// <summary>
        /// Refills one grid row. It does nothing while another fill is running, and it holds
        /// _filling so the values it writes are not parsed back.
        /// </summary>
        private void UpdateRowValue(int rowix)
        {
            if (_filling)
            {
                return;
            }

            _filling = true;
            int rowindex = (int)dgv.Rows[rowix].Cells[0].Value;
            P param = _datasource[rowindex];
            DataGridViewRow row = dgv.Rows[rowix];
            FillRowData(row, param, rowindex);

            _filling = false;
        }

        private void dgv_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            ColumnsReordered.Invoke(this, e);
        }

        /// <summary>
        /// Clicking a different button while an expansion is open first closes the old one; that
        /// makes ExpansionOpen false, so the new button asks to open. Clicking the open button
        /// again asks to close. Handlers may change args.Open, and the stored state follows
        /// whatever they leave in it.
        /// </summary>
        private void bt_extend_Click(object sender, EventArgs e)
        {
            if (ExpansionOpen)
            {
                if (sender != bt_extend)
                {
                    CloseExpansion();
                }
            }

            bt_extend = sender as Button;

            EventArgsExpansionClicked<P> args = new EventArgsExpansionClicked<P>(_expansions[bt_extend], !ExpansionOpen);

            ExpansionClicked.Invoke(this, args);

            _expansionopen = args.Open;

            bt_extend.Text = _expansionopen ? "-" : "+";

            // Focus goes back to the grid so keyboard handling continues there.
            dgv.Focus();
        }



        /// <summary>
        /// Starting any cell edit closes an open expansion.
        /// </summary>
        private void dgv_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            CloseExpansion();
        }

        /// <summary>
        /// Uses the row and column recorded on the last right mouse down.
        /// </summary>
        private void mi_copy_Click(object sender, EventArgs e)
        {
            ClipboardWrapper.SetText(_selectedcolumn.GetCopyContent(DataSource[_dragRowIndex], _formatters[_dragRowIndex], UnitConverter));
        }

        /// <summary>
        /// Only raises RowDeleted; the control does not change DataSource itself.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e)
        {
            if (AllowRemoveRows)
            {
                RowDeleted.Invoke(this, new EventArgsTableParameterArgs<P>(DataSource[_dragRowIndex]));
            }

            _dragState = DragState.None;
        }

        /// <summary>
        /// Repositioning runs on a new thread that marshals back with Invoke. It therefore runs on
        /// the UI thread after this scroll handler has returned. The new thread's culture is set to
        /// invariant.
        /// </summary>
        private void dgv_Scroll(object sender, ScrollEventArgs e)
        {
            Thread t2 = new Thread(dgv_Scroll2);
            Thread t = t2;
            t.CurrentCulture = t.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            t2.Start();
        }

        private void dgv_Scroll2()
        {
            System.Threading.Thread.Sleep(0);
            Invoke((MethodInvoker)delegate
            {

                RepositionExpansionButtons();


            });
        }

        private void dgv_SizeChanged(object sender, EventArgs e)
        {
            RepositionExpansionButtons();
        }

        /// <summary>
        /// Leaving a multi-item combo box that is being edited cancels the edit and clears the
        /// current cell.
        /// </summary>
        private void dgv_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (dgv.IsCurrentCellInEditMode)
            {
                if (_columns[dgv.CurrentCell.ColumnIndex - 1].ColumnType == ColumnType.ComboBox)
                {
                    if (((DataGridViewComboBoxCell)dgv.CurrentCell).Items.Count > 1)
                    {
                        dgv.CancelEdit();
                        dgv.CurrentCell = null;
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+V pastes and Ctrl+C copies. When AllowRemoveRows is set, Delete raises RowDeleted
        /// for the row of the first selected cell.
        /// </summary>
        private void dgv_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.V)
            {
                PasteFromClipboard();
                e.Handled = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.C)
            {
                CopyToClipboard();
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.Delete && AllowRemoveRows)
            {
                if (dgv.SelectedCells.Count > 0 && dgv.SelectedCells[0].RowIndex >= 0)
                {
                    RowDeleted.Invoke(this, new EventArgsTableParameterArgs<P>(DataSource[dgv.SelectedCells[0].RowIndex]));
                }
            }
        }





        /// <summary>
        /// Adds one decimal to the formatter of the row last hovered, raises FormatChanged with
        /// that formatter and refills the row. _filling keeps the refill from being parsed back as
        /// an edit.
        /// </summary>
        private void dc_decimals_MoreDecimals(object sender, EventArgs e)
        {
            if (_filling)
            {
                return;
            }
            _filling = true;

            int rowix = (int)dgv.Rows[_dc_decimalsrow].Cells[0].Value;
            P param = _datasource[rowix];
            IFormatter format = _formatters[rowix];
            format.Decimals++;


            FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[rowix]));

            DataGridViewRow row = dgv.Rows[_dc_decimalsrow];
            FillRowData(row, param, rowix);

            _filling = false;
        }

        /// <summary>
        /// Same as MoreDecimals but removes one decimal. Any lower limit is left to the formatter.
        /// </summary>
        private void dc_decimals_LessDecimals(object sender, EventArgs e)
        {
            if (_filling)
            {
                return;
            }
            _filling = true;
            int rowix = (int)dgv.Rows[_dc_decimalsrow].Cells[0].Value;
            P param = _datasource[rowix];

            IFormatter format = _formatters[rowix];
            format.Decimals--;

            FormatChanged.Invoke(this, new EventArgsFormatChanged<P>(param, _formatters[rowix]));

            DataGridViewRow row = dgv.Rows[_dc_decimalsrow];
            FillRowData(row, param, rowix);

            _filling = false;
        }

        /// <summary>
        /// Commits a check box click at once so CellValueChanged reaches SetCellValue without
        /// leaving the cell.
        /// </summary>
        private void dgv_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (_filling)
            {
                return;
            }

            if (e.RowIndex < 0 || e.ColumnIndex <= 0)
            {
                return;
            }

            if (_columns[e.ColumnIndex - 1].ColumnType == ColumnType.CheckBox)
            {
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// ContexMenu marks that the context menu is open, so mouse moves do not start a drag.
        /// </summary>
        private enum DragState
        {
            None,
            Dragging,
            ContexMenu
        }

        /// <summary>
        /// Row of the last mouse down on a data row. The drag, copy and delete handlers read it.
        /// </summary>
        int _dragRowIndex = -1;
        // Drag n' Drop
        private void dgv_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right click opens the context menu. Copy is shown only when the clicked descriptor
            // gives a copy title, and Delete only when AllowRemoveRows is set. A left click only
            // arms a possible drag.
            if (e.RowIndex >= 0 && e.RowIndex < dgv.Rows.Count)
            {
                _dragRowIndex = e.RowIndex;

                if (e.Button == MouseButtons.Right)
                {
                    mi_delete.Visible = AllowRemoveRows;

                    if (e.ColumnIndex > 0)
                    {
                        _selectedcolumn = _columns[e.ColumnIndex - 1];
                        string copytitle = _selectedcolumn.CopyTitle();

                        if (!string.IsNullOrEmpty(copytitle))
                        {
                            mi_copy.Text = copytitle;
                            mi_copy.Visible = true;
                        }
                        else
                        {
                            mi_copy.Visible = false;
                        }
                    }
                    else
                    {
                        mi_copy.Visible = false;
                    }

                    cm.Show(System.Windows.Forms.Cursor.Position);
                    _dragState = DragState.ContexMenu;
                }
                else
                {
                    _dragState = DragState.Dragging; // dgv_MouseMove führt dragging durch
                }
            }
        }

        /// <summary>
        /// The first mouse move after an armed mouse down starts the drag with the row object as
        /// data. DoDragDrop returns only after the drop, and then the state is cleared.
        /// </summary>
        private void dgv_MouseMove(object sender, MouseEventArgs e)
        {
            if (DragRows && _dragRowIndex >= 0 && _dragState == DragState.Dragging)
            {
                DoDragDrop(DataSource[_dragRowIndex], DragDropEffects.All);
                _dragState = DragState.None;
                _dragRowIndex = -1;
            }
        }

        /// <summary>
        /// Releasing the mouse without moving disarms the drag.
        /// </summary>
        private void dgv_MouseUp(object sender, MouseEventArgs e)
        {
            if (_dragState == DragState.Dragging)
            {
                _dragRowIndex = -1;
                _dragState = DragState.None;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns the context menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls and wires all grid events. dc_decimals is added before dgv, so
        /// it lies above the docked grid.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            cm = new ContextMenuStrip(components);
            mi_copy = new ToolStripMenuItem();
            mi_delete = new ToolStripMenuItem();
            dc_decimals = new DecimalControl();
            dgv = new DoubleBufferedDGV();
            cm.SuspendLayout();
            ((ISupportInitialize)dgv).BeginInit();
            SuspendLayout();

            cm.ImageScalingSize = new Size(20, 20);
            cm.Items.AddRange(new ToolStripItem[] { mi_copy, mi_delete });
            cm.Name = "cm";
            cm.Size = new Size(176, 80);

            mi_copy.Name = "mi_copy";
            mi_copy.Size = new Size(175, 24);
            mi_copy.Text = "copy";
            mi_copy.Click += mi_copy_Click;

            mi_delete.Name = "mi_delete";
            mi_delete.Size = new Size(175, 24);
            mi_delete.Text = "delete";
            mi_delete.Click += mi_delete_Click;

            dc_decimals.Location = new Point(227, 146);
            dc_decimals.Margin = new Padding(5);
            dc_decimals.Name = "dc_decimals";
            dc_decimals.Size = new Size(53, 25);
            dc_decimals.TabIndex = 4;
            dc_decimals.Visible = false;

            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToResizeRows = false;
            dgv.BackgroundColor = SystemColors.Window;
            dgv.BorderStyle = BorderStyle.None;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.Dock = DockStyle.Fill;
            dgv.Location = new Point(0, 0);
            dgv.Margin = new Padding(0);
            dgv.Name = "dgv";
            dgv.RowHeadersVisible = false;
            dgv.Size = new Size(537, 432);
            dgv.TabIndex = 3;
            dgv.CellBeginEdit += dgv_CellBeginEdit;
            dgv.CellContentClick += dgv_CellContentClick;
            dgv.CellMouseDown += dgv_CellMouseDown;
            dgv.CellMouseEnter += dgv_CellMouseEnter;
            dgv.CellMouseLeave += dgv_CellMouseLeave;
            dgv.CellValueChanged += dgv_CellValueChanged;
            dgv.ColumnDisplayIndexChanged += dgv_ColumnDisplayIndexChanged;
            dgv.ColumnWidthChanged += dgv_ColumnWidthChanged;
            dgv.CurrentCellDirtyStateChanged += dgv_CurrentCellDirtyStateChanged;
            dgv.DataError += dgv_DataError;
            dgv.Scroll += dgv_Scroll;
            dgv.SizeChanged += dgv_SizeChanged;
            dgv.KeyUp += dgv_KeyUp;
            dgv.MouseMove += dgv_MouseMove;
            dgv.MouseUp += dgv_MouseUp;

            AutoScaleDimensions = new SizeF(8f, 16f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dc_decimals);
            Controls.Add(dgv);
            Margin = new Padding(4);
            Name = "SumoTableView";
            Size = new Size(537, 432);
            cm.ResumeLayout(false);
            ((ISupportInitialize)dgv).EndInit();
            ResumeLayout(false);
        }
    }
}
