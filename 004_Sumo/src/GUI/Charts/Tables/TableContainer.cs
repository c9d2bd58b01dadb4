/*
 * Hosts an interactive grid of engine variables: rows are variables or measured symbols, columns
 * are unit or connector namespaces, and each cell is fed by a listener registered against the
 * engine under the name namespace plus symbol. Structural edits to columns and rows run inside
 * _modifyLock, and every layout change goes through CalculateSizes and the two scroll bar
 * calculations. Mouse input drives a TableState machine. MouseDown picks a state from a hit test,
 * MouseMove extends selections or moves drag markers, and MouseUp commits reorders and resizes as
 * undoable commands. Handlers only set Redraw, and PleaseRefresh repaints once per event.
 * ObjectXML writes the table, and FromXML rebuilds it, columns before rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Sumo.Engine;
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.DecimalControls;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using Sumo.GUI.Charts.Tables.Commands;
using Sumo.GUI.Charts.Tables.CustomCharts;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Charts.Tables
{
  /// <summary>
  /// Wraps a TableChart (stv), which does the measuring, hit testing and painting, and adds input
  /// handling, scrolling and overlay controls on top of it. As an IVariablesListenersContainer it
  /// owns the listener pool that the engine uses to push values into cells.
  /// </summary>
  internal class TableContainer : UserControl, IVariablesListenersContainer
  {
    // *********************************** Fields ****************************************
    private bool _getunits;
    /// <summary>
    /// Holds one TableChartVariableListener per bound cell. RegisterListeners rebuilds it from
    /// scratch, so it always reflects the current columns and rows.
    /// </summary>
    private IVariablesListenersCollection _listeners = new ListenersPool();
    private ProtoEngine _engine;

    /// <summary>
    /// _colindex and _rowindex are the selection anchor and the cell that context menu, decimal and
    /// unit handlers act on. _lastcolindex and _lastrowindex are the moving corner reached by mouse
    /// or keys. Column -1 is the name column and Columns.Count is the unit column; row -1 is the
    /// header row.
    /// </summary>
    private int _colindex; private int _rowindex; private int _lastrowindex; private int _lastcolindex;

    private TableChart stv;
    private BasicProject _project;
    /// <summary>
    /// Current mouse interaction. Keyboard commands run only while it is None, and the auto-scroll
    /// timer works only while it is not None.
    /// </summary>
    private TableState _state;

    /// <summary>
    /// Shared by every instance. Painters set the colour and width before drawing and restore the
    /// pen width to 1 afterwards, so no paint method may rely on a value left over from another.
    /// </summary>
    static SolidBrush _br = new SolidBrush(Color.White);
    static Pen _pn = new Pen(Color.Black);

    /// <summary>
    /// _dragFirst and _dragLast are the dragged block's edges relative to the mouse at drag start.
    /// _dragMid is the insertion marker or the border being dragged, in client pixels. _dragIndex
    /// is the list position a reorder will insert at.
    /// </summary>
    float _dragFirst, _dragLast, _dragMid;
    int _dragIndex;
    /// <summary>
    /// Last mouse position. The drag painters add it to _dragFirst and _dragLast so the outlined
    /// block follows the cursor.
    /// </summary>
    Point _mpos;
    /// <summary>
    /// True while the down-arrow cursor is shown over the top third of a column header. That zone
    /// selects columns instead of starting a drag.
    /// </summary>
    bool _customCursor;
    /// <summary>
    /// Set by a left double-click and cleared at the end of every MouseUp. It turns a border-drag
    /// release into an autosize.
    /// </summary>
    bool _doubleclicked;
    /// <summary>
    /// Suppresses cb_unit_SelectedIndexChanged while the combo's item list is being rebuilt, so
    /// filling it does not issue unit-change commands.
    /// </summary>
    bool _unitfilling;

    /// <summary>
    /// Guards all changes to Columns and DataSource. Protect runs the delegate and passes its
    /// return value through, which is why methods return _modifyLock.Protect(...).
    /// </summary>
    public Lock _modifyLock = new Lock();

    private System.ComponentModel.IContainer components;
    private ContextMenuStrip cm_column;
    private ToolStripMenuItem mi_delcol;
    private ContextMenuStrip cm_row;
    private ToolStripMenuItem mi_delrow;
    private Timer tm_scroller;
    private DecimalControl dc_decimals;
    private ToolStripMenuItem jumpToUnitToolStripMenuItem;
    private ContextMenuStrip cm_cell;
    private ToolStripMenuItem mi_copy;
    private ToolStripMenuItem mi_copy_column;
    private ToolStripMenuItem mi_copy_row;
    private ComboBox cb_unit;
    private DyScrollBar hscroll;
    private DyScrollBar vscroll;

    /// <summary>
    /// Return the chart's own lists, so anything added, removed or reordered through them changes
    /// what is drawn.
    /// </summary>
    public List<ColumnDescriptor> Columns { get { return stv.Columns; } }
    public List<OutputRow> Rows { get { return stv.DataSource; } }

    /// <summary>
    /// Dirty flag set by the mouse handlers. PleaseRefresh repaints only when it is set and then
    /// clears it.
    /// </summary>
    public bool Redraw { get; set; }
    // *********************************** Properties *************************************
    public TableChart Chart { get { return stv; } }
    // *********************************** Constructor ************************************
    public TableContainer(BasicProject project)
    {
      // Every cell is painted in TableContainer_Paint, so double buffering keeps resizing and
      // dragging from flickering.
      DoubleBuffered = true;
      _project = project;
      _engine = project.Engine;
      // Created before InitializeComponent, because setting Size there raises Resize and
      // ClientSizeChanged, and their handlers use stv.
      stv = new TableChart(project);

      this.InitializeComponent();

      // Wired after InitializeComponent, since the scroll bars and the decimal control are created
      // there.
      this.hscroll.ValueChanged.RegisterProject(hscroll_Scroll);
      this.dc_decimals.MoreDecimals.RegisterProject(dc_decimals_MoreDecimals);
      this.dc_decimals.LessDecimals.RegisterProject(dc_decimals_LessDecimals);
      this.vscroll.ValueChanged.RegisterProject(vscroll_Scroll);

      // Detached in Dispose, together with the LanguageChanged handler, so the engine stops
      // calling into a disposed control.
      _engine.SystemStateLoaded.RegisterProject(Engine_SystemStateLoaded);
      // These menu texts are replaced by translations looked up under the given keys.
      LanguageSupport.Instance().AddControl(this.mi_delcol, LanguageSupport.MenuItemText, "@TR_TABLEVIEW_DELETECOLUMN");
      LanguageSupport.Instance().AddControl(this.mi_delrow, LanguageSupport.MenuItemText, "@TR_TABLEVIEW_DELETEROW");
      LanguageSupport.Instance().AddControl(this.mi_copy, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY");
      LanguageSupport.Instance().LanguageChanged.RegisterProject(TableContainer_LanguageChanged);

      this.hscroll.AttachedToControl = this;
      this.vscroll.AttachedToControl = this;
      HoverFocusHelper.RegisterControl(this, null);
    }

    /// <summary>
    /// Translated titles can change text widths, so a language switch re-measures the whole layout
    /// instead of only repainting.
    /// </summary>
    private void TableContainer_LanguageChanged(object sender, EventArgs e)
    {
      this.RefreshColumns();
    }
    /// <summary>
    /// May be called from non-UI threads, such as engine events and listeners. Invoke blocks the
    /// caller until the UI thread has repainted.
    /// </summary>
    public void RefreshData()
    {
      if (this.InvokeRequired)
      {
        this.Invoke((MethodInvoker)(() => { this.Refresh(); }));
        return;
      }
      this.Refresh();
    }

    /// <summary>
    /// Shows the horizontal bar only when the data columns are wider than their visible space. When
    /// the bar newly appears (ovisible false), the chart is shortened by the bar's height and
    /// re-measured so the last row is not hidden under it. The offset is then clamped to the
    /// scrollable range. Example: ContentWidth 900 and ContentHSpace 600 clamp the offset to at
    /// most 300, with PreferredMaximum 301 and ViewArea 600.
    /// </summary>
    bool CalcHorizontalScrollBar(bool ovisible)
    {
      if (stv.ContentWidth <= stv.ContentHSpace)
      {
        this.hscroll.Hide();
        // With everything fitting, a leftover offset would shift columns out of view, so it is
        // reset to 0.
        stv.HorizontalOffset = 0;
      }
      else
      {
        if (!ovisible)
        {
          stv.Height = this.ClientRectangle.Height - hscroll.Height - 1;
          var gr = CreateGraphics();
          stv.CalculateSizes(gr);
          gr.Dispose();
        }

        this.hscroll.Show();
        this.hscroll.Left = (int)(stv.CalculatedNameWidth);
        this.hscroll.Width = (int)(stv.UnitColumnXStart);
        this.hscroll.Top = this.ClientRectangle.Height - hscroll.Height;

        // Keeps the view from scrolling past the last column after columns were removed or the
        // control widened.
        if (stv.HorizontalOffset > stv.ContentWidth - stv.ContentHSpace)
          stv.HorizontalOffset = (int)(stv.ContentWidth - stv.ContentHSpace);

        this.hscroll.PreferredMaximum = stv.ContentWidth - stv.ContentHSpace + 1;
        this.hscroll.ViewArea = stv.ContentHSpace;
        this.hscroll.Value = stv.HorizontalOffset;
        this.hscroll.Refresh();
      }

      return hscroll.Visible != this.Visible;
    }
    /// <summary>
    /// Returns false and resets the offset when all rows fit. Otherwise the chart is narrowed by
    /// the bar's width and re-measured, and the bar is placed below the header row (top at
    /// ItemHeight) so the header never scrolls. Returning true tells callers that the width changed
    /// and the horizontal check must run again.
    /// </summary>
    bool CalcVerticalScrollBar()
    {
      if (stv.ContentHeight <= stv.ContentVSpace)
      {
        this.vscroll.Hide();
        stv.VerticalOffset = 0;
        return false;
      }
      else
      {
        stv.Width = this.ClientRectangle.Width - vscroll.Width - 1;
        var gr = CreateGraphics();
        stv.CalculateSizes(gr);
        gr.Dispose();

        this.vscroll.Left = this.ClientRectangle.Width - vscroll.Width;
        this.vscroll.Top = (int)(stv.ItemHeight);
        this.vscroll.Height = (stv.Height - vscroll.Top);

        // Same clamp as the horizontal case. Example: ContentHeight 500 and ContentVSpace 300
        // limit VerticalOffset to 200.
        if (stv.VerticalOffset > stv.ContentHeight - stv.ContentVSpace)
          stv.VerticalOffset = (int)(stv.ContentHeight - stv.ContentVSpace);

        this.vscroll.PreferredMaximum = stv.ContentHeight - stv.ContentVSpace + 1;
        this.vscroll.ViewArea = stv.ContentVSpace;
        this.vscroll.Value = stv.VerticalOffset;
        this.vscroll.Show();
        this.vscroll.Refresh();
      }

      return true;
    }
    /// <summary>
    /// The chart is first reset to the full client size, so a bar that is no longer needed gives
    /// back its space before measuring. The same steps then run directly or, off the UI thread,
    /// through Invoke.
    /// </summary>
    public void RefreshColumns()
    {
      stv.Width = this.ClientRectangle.Width;
      stv.Height = this.ClientRectangle.Height;
      if (this.InvokeRequired)
      {
        this.Invoke((MethodInvoker)(() =>
        {
          var gr = CreateGraphics();
          stv.CalculateSizes(gr);
          gr.Dispose();
          CalcHorizontalScrollBar(false);
          // Two-pass layout. A visible vertical bar narrows the chart, which may make a horizontal
          // bar necessary, and that shortens the chart, so the vertical bar is computed once more.
          // Passing hscroll.Visible keeps an already shown bar from shrinking the height twice.
          if (CalcVerticalScrollBar())
            if (CalcHorizontalScrollBar(hscroll.Visible))
              CalcVerticalScrollBar();
          this.Refresh();
        }));
        return;
      }
      var gr1 = CreateGraphics();
      stv.CalculateSizes(gr1);
      gr1.Dispose();
      CalcHorizontalScrollBar(false);
      if (CalcVerticalScrollBar())
        if (CalcHorizontalScrollBar(hscroll.Visible))
          CalcVerticalScrollBar();
      this.Refresh();
    }
    /// <summary>
    /// Several handlers may set Redraw during one mouse event; this collapses them into a single
    /// repaint.
    /// </summary>
    public void PleaseRefresh()
    {
      if (Redraw)
      {
        RefreshData();
        Redraw = false;
      }
    }
    /// <summary>
    /// Rebinds column references and row variables to the given engine, then repaints outside the
    /// lock. A row whose full name no longer exists is rebuilt from its symbol with each column's
    /// namespace in turn until the engine knows the result. Example: symbol T with column
    /// namespaces A__ and B__ tries A__T, then B__T.
    /// </summary>
    public void UpdateFromEngine(ProtoEngine engine)
    {
      _modifyLock.Protect(() =>
      {
        foreach (var col in stv.Columns)
          if (col.Reference != null)
            col.Reference.UpdateFromEngine(engine);

        foreach (var r in stv.DataSource)
        {
          if (r.Variable != null)
          {
            r.Variable.UpdateFromEngine(engine);

            // Replace variables that can no longer be found in engine. The problem is that variable full names may change if the unit containing them is renamed.
            // Both columns and rows may be affected, but we do not care - after renaming, the table is in an indefinite state anyway.
            string symbol = r.Variable.Symbol;
            if (!engine.Core.Variables.ContainsKey(r.Variable.FullName))
            {
              foreach (var col in stv.Columns)
              {
                if (col.Reference != null)
                {
                  // If no column's namespace produces a known name, the row keeps the variable
                  // built from the last column tried.
                  r.Variable = VariableItem.Create(engine, _project.Plant, col.Reference.NameSpace + symbol);
                  if (engine.Core.Variables.ContainsKey(r.Variable.FullName))
                    break;
                }
              }
            }
          }
        }
      });
      RefreshData();
    }

    /// <summary>
    /// Does nothing until a model is loaded. With live listeners, a full re-register picks up
    /// changed variables and the poll pulls current values. Without them, a one-off registration
    /// with _getunits forced refreshes every row's native unit, the poll fills the cells once, and
    /// the listeners are removed again so the table stays passive.
    /// </summary>
    public void Engine_SystemStateLoaded(object sender, StringEventArgs e)
    {
      if (!_engine.IsModelLoaded) return;
      if (IsRegistered)
      {
        this.UnregisterListeners();
        this.RegisterListeners();
        _engine.PollListenerValues();
      }
      else
      {
        _getunits = true;
        this.RegisterListeners();
        _getunits = false;
        _engine.PollListenerValues();
        this.UnregisterListeners();
      }
      RefreshData();
    }
    /// <summary>
    /// Titles act as column keys. AddColumn refuses duplicates, and cells saved by ObjectXML refer
    /// to their column by title.
    /// </summary>
    public bool ContainsColumn(string title)
    {
      foreach (var col in stv.Columns)
        if (col.Title == title)
          return true;
      return false;
    }
    /// <summary>
    /// Returns the first row whose formatted name or variable symbol equals symbol and whose native
    /// unit converts to unit. Within each row the formatted name is checked first. Returns null if
    /// no row matches.
    /// </summary>
    public OutputRow GetRowAnyIdentifier(string symbol, string unit)
    {
      foreach (var r in stv.DataSource)
      {
        if (r.FormattedName == symbol &&
            UnitConverter.MasterInstance.CanConvert(r.NativeUnit, unit)) return r;
        if (r.Variable != null && r.Variable.Symbol == symbol &&
            UnitConverter.MasterInstance.CanConvert(r.NativeUnit, unit)) return r;
      }
      return null;
    }
    /// <summary>
    /// Only rows backed by a variable count, so measured rows made by CreateMeasuredRow never
    /// match.
    /// </summary>
    public bool ContainsRow(string symbol)
    {
      foreach (var r in stv.DataSource)
      {
        if (r.Variable != null && r.Variable.Symbol == symbol)
          return true;
      }
      return false;
    }
    /// <summary>
    /// A scalar or unresolved variable gets one column with array index -1. A real array gets one
    /// column per element of its first dimension at its current size; for example, size 3 gives
    /// columns for indices 0, 1 and 2. addCell adds the row only once, because later calls find the
    /// symbol already present.
    /// </summary>
    public void AddParameter(VariableItem v)
    {
      _modifyLock.Protect(() =>
      {
        if (v.ReferredVariable == null || v.ReferredVariable.Type != CType_e.REALARRAY)
        {
          string columnName = v.ComputeColumnName(-1);
          addCell(columnName, v, v.Symbol, v.FullName, -1);
        }
        else
        {
          for (int i = 0; i < v.ReferredVariable.GetCurrentSize(0); i++)
          {
            string columnName = v.ComputeColumnName(i);
            addCell(columnName, v, v.Symbol, v.FullName, i);
          }
        }
      });
    }
    /// <summary>
    /// Adds a new set of columns corresponding to a unit to the table.
    /// </summary>
    /// <param name="unit">unit owning the selected connector.</param>
    /// <param name="con">Connector to add to the table. If null, only the unit itself (plus other variables defined by parameters) is added.</param>
    public bool AddUnit(ProcUnit unit, Connector con)
    {
      // Builds a placeholder VariableItem only to obtain the namespace of the unit or connector,
      // then sizes the new columns from the rows already present. There is one scalar column if
      // any row resolves to a scalar or no array is found, plus one column per element up to the
      // largest array. Example: rows T (scalar) and P (array of 2) give columns for indices -1, 0
      // and 1.
      return _modifyLock.Protect(() =>
      {
        VariableItem dummy = null;
        // There are three cases. No connector uses the unit's own namespace. No unit takes the
        // connector's owner. With both given, the connector is passed through as the variable's
        // context.
        if (con == null)
        {
          dummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(unit) + "__dummyvariable");
        }
        else if (unit == null)
        {
          unit = con.Owner;
          dummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__dummy");
        }
        else
        {
          dummy = VariableItem.Create(null, unit.Parent, HumanToAsciiConversion.SumoName(con) + "__dummy", 0, con);
        }
        int maxSize = 0;
        bool containsScalar = false;
        // Without an initialized engine no sizes can be read, so maxSize stays 0 and only the
        // single scalar column is added.
        if (_engine.Initialized)
        {
          foreach (OutputRow r in this.Chart.DataSource)
          {
            if (r.Variable != null)
            {
              string fn = dummy.NameSpace + r.Variable.Symbol;

              if (_project.Engine.Variables.ContainsKey(fn))
              {
                var v = _project.Engine.Variables[fn];
                if (v.Type == CType_e.REALARRAY)
                {
                  int size = v.GetCurrentSize(0);
                  if (size > maxSize) maxSize = size;
                }
                else containsScalar = true;
              }
            }
          }
        }

        // AddColumn returns the existing column when the title is taken, so mut reports that a
        // column was added or found, not that the table grew.
        bool mut = false;
        if (containsScalar || maxSize == 0)
          mut |= this.AddColumn(dummy.ComputeColumnName(-1), dummy, -1) != null;

        for (int i = 0; i < maxSize; i++)
          mut |= this.AddColumn(dummy.ComputeColumnName(i), dummy, i) != null;

        return mut;
      });
    }

    /// <summary>
    /// Puts a descriptor back at its recorded ColumnIndex, appending when that index is at or past
    /// the end. Unlike the other overload, it creates no cells in the rows.
    /// </summary>
    public void AddColumn(ColumnDescriptor column)
    {
      _modifyLock.Protect(() =>
      {
        if (stv.Columns.Count <= column.ColumnIndex)
        {
          stv.Columns.Add(column);
        }
        else
        {
          stv.Columns.Insert(column.ColumnIndex, column);
        }
      });
    }


    /// <summary>
    /// Idempotent by title. A new column is appended with ColumnIndex equal to the old count, and
    /// every existing row gets an empty cell for it. An existing title returns that descriptor
    /// unchanged, so a different reference or array index passed in is ignored.
    /// </summary>
    public ColumnDescriptor AddColumn(string columnName, VariableItem reference, int arrayindex)
    {
      return _modifyLock.Protect(() =>
      {
        string cname = columnName;
        if (!this.ContainsColumn(cname))
        {
          ColumnDescriptor desc = new ColumnDescriptor(cname, reference, stv.Columns.Count, arrayindex);
          stv.Columns.Add(desc);
          foreach (var row in stv.DataSource)
          {
            row.Cells[desc] = new OutputCell();
          }
          return desc;
        }
        else
        {
          foreach (var ec in stv.Columns)
          {
            if (ec.Title == cname)
              return ec;
          }
          return null;
        }
      });
    }

    /// <summary>
    /// Creats a new output row, set formatted name to the symbol, sets measurement unit,
    /// links all existing columns with this row by creating an empty cell.
    /// </summary>
    /// <param name="symbol">Symbol of which to make the output row.</param>
    /// <param name="unit">Measurement unit of the variable.</param>
    /// <returns>New row which is already bound.</returns>
    public OutputRow CreateMeasuredRow(string symbol, string unit)
    {
      // The row is returned unattached, and the caller adds it to DataSource. It has no variable,
      // so RegisterListeners never binds it and its cells keep whatever values are assigned to
      // them.
      return _modifyLock.Protect(() =>
      {
        OutputRow row = new OutputRow();
        row.CurrentUnit = unit;
        row.NativeUnit = unit;
        row.FormattedName = symbol;
        foreach (var col in stv.Columns)
        {
          row.Cells[col] = new OutputCell();
        }
        return row;
      });
    }
    /// <summary>
    /// Marks the native unit as unknown ("?") so the next RegisterListeners fetches it from the
    /// engine. The current unit is set to the system-default marker. The row is not added to
    /// DataSource here.
    /// </summary>
    private OutputRow CreateRow(VariableItem var)
    {
      return _modifyLock.Protect(() =>
      {
        OutputRow row = new OutputRow(var);
        row.CurrentUnit = "!!SystemDefault!!";
        row.NativeUnit = "?";
        foreach (var col in stv.Columns)
        {
          row.Cells[col] = new OutputCell();
        }
        return row;
      });
    }
    /// <summary>
    /// Ensures the column exists, then adds a row only if no row with that symbol exists yet. Its
    /// native unit is taken from the engine by full name; when the name is unknown, a descriptive
    /// text is stored as the unit instead.
    /// </summary>
    private void addCell(string columnName, VariableItem reference, string rowName, string fullname, int arrayindex)
    {
      _modifyLock.Protect(() =>
      {
        this.AddColumn(columnName, reference, arrayindex);

        if (!ContainsRow(rowName))
        {
          var row = this.CreateRow(reference);
          if (_engine.Core.Variables.ContainsKey(fullname))
            row.NativeUnit = _engine.Core.Variables[fullname].Unit;
          else row.NativeUnit = "bad thing: variable not found in engine";

          stv.DataSource.Add(row);
        }
      });
    }

    /// <summary>
    /// Uses the file's index convention: -1 returns the name column's override width and
    /// Columns.Count or more returns the unit column's override width.
    /// </summary>
    public float GetColumnWidth(int colix)
    {
      if (colix < 0) return Chart.NameWidthOverride;
      if (colix >= Chart.Columns.Count) return Chart.UnitWidthOverride;
      return Chart.Columns[colix].ColumnWidth;
    }
    /// <summary>
    /// Returns the widest formatted value of the column over all rows, but at least
    /// AutoSizeColumnMinWidth. The title widens the column only when it is under 1.5 times that
    /// value or 1.5 times the current width. Example: values 40 and title 55 give 55; values 40,
    /// title 80 and current width 50 give 40. The name and unit columns return 0.
    /// </summary>
    public float GetColumnAutosizeWidth(Graphics gr, int colix)
    {
      if (colix < 0) return 0;
      if (colix >= Chart.Columns.Count) return 0;
      ColumnDescriptor c = Columns[colix];
      float maxw = 0, w;
      SizeF sz;
      foreach (OutputRow rw in Rows)
      {
        sz = gr.MeasureString(c.GetStringValue(rw, rw.Formatter, UnitConverter.MasterInstance), Chart.Font);
        w = sz.Width;
        if (w > maxw) maxw = w;
      }
      if (maxw < c.AutoSizeColumnMinWidth) maxw = c.AutoSizeColumnMinWidth;
      sz = gr.MeasureString(c.Title, Chart.Font);
      if (sz.Width > maxw)
        if (sz.Width < maxw * 1.5f || sz.Width < this.GetColumnWidth(colix) * 1.5f)
          maxw = sz.Width;
      return maxw;
    }
    /// <summary>
    /// The name column starts at 0 and the unit column at UnitColumnXStart, matching the indices
    /// GetColumnWidth accepts.
    /// </summary>
    public float GetColumnStartX(int colix)
    {
      if (colix < 0) return 0;
      if (colix >= Chart.Columns.Count) return Chart.UnitColumnXStart;
      return Chart.Columns[colix].StartX;
    }

    /// <summary>
    /// Writes the chart's override width for the name column (-1) and the unit column (Count or
    /// more); data columns store their width on the descriptor.
    /// </summary>
    public void SetColumnWidth(int colix, float value)
    {
      if (colix < 0) { Chart.NameWidthOverride = value; return; }
      if (colix >= Chart.Columns.Count) { Chart.UnitWidthOverride = value; return; }
      Chart.Columns[colix].ColumnWidth = value;
    }
    #region OutputVariable Listeners
    /// <summary>
    /// Register listeners of columns and set measurement units of rows.
    /// </summary>
    public void RegisterListeners()
    {
      // Cleared first, so repeated calls replace the listeners instead of piling them up.
      _listeners.Clear();

      foreach (ColumnDescriptor col in this.stv.Columns)
      {
        if (col.Reference != null)
        {
          // A cell's engine name is the column's namespace plus the row's symbol. For example,
          // namespace U1__ and symbol T give U1__T.
          string prefix = col.Reference.NameSpace;
          foreach (var mvd in this.stv.DataSource)
          {
            bool segregatedArray = false;
            if (mvd.Variable != null)
            {
              string s = prefix + mvd.Variable.Symbol;
              if (_engine.Core.Variables.ContainsKey(s))
              {
                Variable v = _engine.Core.Variables[s];
                s = v.FullName;
                segregatedArray = v.Type == CType_e.REALARRAY;
                // Units are refreshed only when forced or when still unknown. A current unit that
                // the new native unit cannot convert to falls back to the system default, and a
                // convertible choice is kept.
                if (_getunits || mvd.NativeUnit == "?" || mvd.CurrentUnit == "?")
                {
                  if (_engine.Core.Variables.ContainsKey(s))
                  {
                    mvd.NativeUnit = _engine.Core.Variables[s].Unit;
                    if (!UnitConverter.MasterInstance.CanConvert(mvd.NativeUnit, mvd.CurrentUnit))  //!!Saves user data CRS-94 TR-456
                      mvd.CurrentUnit = "!!SystemDefault!!";
                  }
                }
                mvd.Cells[col].Type = v.Type;
                // Array variables bind per element, as FullName(i), and only when the column's
                // index lies within the first dimension. Scalars bind only to columns with index
                // -1. Any mismatch marks the cell NumOfTypes. Example: index 2 on an array of size
                // 3 listens to X(2), while index 3 is marked.
                if (col.ArrayIndex >= 0 & segregatedArray && col.ArrayIndex < v.Sizes[0])
                {
                  s = v.FullName + "(" + col.ArrayIndex + ")";
                  _listeners.AddListener(s, new TableChartVariableListener(this, mvd, col));
                }
                else if (!segregatedArray && col.ArrayIndex < 0) _listeners.AddListener(s, new TableChartVariableListener(this, mvd, col));
                else mvd.Cells[col].Type = CType_e.NumOfTypes;
              }
              else
                mvd.Cells[col].Type = CType_e.NumOfTypes;
            }
          }
        }
      }
      // No listener reaches the engine until this call, after the pool is fully built.
      _listeners.RegisterListeners();
    }
    /// <summary>
    /// Unregister all involved listeners
    /// </summary>
    public void UnregisterListeners()
    {
      _listeners.UnregisterListeners();
    }

    #endregion
    #region ObjectXML & FromXML
    /// <summary>
    /// Columns are written before rows because FromXML gives each row cells only for columns that
    /// already exist, and then fills cell values by column title.
    /// </summary>
    public void ObjectXML(IStringBuilder sbuilder, string tab)
    {
      sbuilder.Append(tab + "<table>\n");
      foreach (ColumnDescriptor c in stv.Columns)
      {
        sbuilder.Append(tab + "  <column");
        ProjectXmlHelper.AddXmlParam(sbuilder, "name", c.Title);
        ProjectXmlHelper.AddXmlParam(sbuilder, "reference", c.Reference == null ? "(null)" : c.Reference.FullName);
        ProjectXmlHelper.AddXmlParam(sbuilder, "arrayindex", c.ArrayIndex.ToString());
        ProjectXmlHelper.AddXmlParam(sbuilder, "width", SumoConverter.ToString(c.ColumnWidth));

        if (c.Reference != null)
        {
          //Writes contextual propert to the output. It will be used later, as foolproof ID for variable.
          Connector con = c.Reference.Context as Connector;
          if (con != null)
          {
            // The owner unit's identifier and the connector's name let FromXML re-attach the
            // connector as the column reference's context.
            ProjectXmlHelper.AddXmlParam(sbuilder, "contextunit", con.Owner.Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "contextcon", con.OriginalName);
          }
        }
        sbuilder.Append("/>\n");
      }
      foreach (OutputRow row in stv.DataSource)
      {
        sbuilder.Append(tab + "  <row");
        VariableItem v = row.Variable;
        // Rows without a variable save their formatted name and the symbol "(null)", which FromXML
        // reads back as a measured row.
        ProjectXmlHelper.AddXmlParam(sbuilder, "name", (v == null) ? row.FormattedName : v.Symbol);
        ProjectXmlHelper.AddXmlParam(sbuilder, "symbol", (v == null) ? "(null)" : v.Symbol);
        ProjectXmlHelper.AddXmlParam(sbuilder, "currentunit", row.CurrentUnit);
        if (row.Coloring != null)
          ProjectXmlHelper.AddXmlParam(sbuilder, "coloring", row.Coloring.GetString());
        sbuilder.Append(">\n");
        foreach (ColumnDescriptor c in stv.Columns)
        {
          ProjectXmlHelper.StartXmlTag(sbuilder, "cell");
          ProjectXmlHelper.AddXmlParam(sbuilder, "column", c.Title);
          // Strings are saved as text and other types as numbers. Unbound NumOfTypes cells get no
          // value attribute, so on load they read as NaN and become NONEXISTING.
          if (row.Cells[c].Type == CType_e.STRING)
          {
            ProjectXmlHelper.AddXmlParam(sbuilder, "value", row.Cells[c].StringValue);
          }
          else if (row.Cells[c].Type != CType_e.NumOfTypes)
          {
            ProjectXmlHelper.AddXmlParam(sbuilder, "value", SumoConverter.ToString(row.Cells[c].Value));
          }
          sbuilder.Append("/>\n");
        }
        sbuilder.Append("</row>");
      }
      sbuilder.Append(tab + "</table>\n");
    }
    public void FromXML(XmlNode node, WorkingTable table)
    {
      // Reads child nodes in order, so columns must precede the rows that refer to them. Each
      // column's position is numbered as it is read, and the column list is rebuilt in that order
      // at the end. A faulty column is skipped instead of aborting the load.
      _modifyLock.Protect(() =>
      {
        int index = 0;

        Dictionary<int, ColumnDescriptor> cols = new Dictionary<int, ColumnDescriptor>();

        foreach (XmlNode n in node.ChildNodes)
        {
          // Any child without a name attribute is ignored, whatever its kind.
          if (n.Attributes["name"] == null) continue;
          string name = n.Name;
          switch (name)
          {
            case "column":
              if (n.Attributes["name"] == null) continue;
              try
              {
                VariableItem v = null;
                if (ProjectXmlHelper.ReadParamString(n, "reference", "(null)") != "(null)")
                {
                  v = VariableItem.Create(null, table, n.Attributes["reference"].Value);
                  // A referenced variable that cannot be resolved is reported as a warning and the
                  // column is dropped. Cells that refer to it later find no column and are
                  // skipped.
                  if (v.Type == VariableType.Undefined)
                  {
                    table.Project.ErrorManager.AddError(BasicErrorTypes.Warning, LanguageSupport.Instance().Translate("@PROJECTISSUES_TABLECOLUMNMISSING", node.ParentNode.Attributes["name"] == null ? "(null)" : node.ParentNode.Attributes["name"].Value, n.Attributes["name"].Value),
                      LanguageSupport.Instance().Translate("@PROJECTISSUES_TABLECOLUMNMISSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                    continue;
                  }
                  int cunit = ProjectXmlHelper.ReadParamInt(n, "contextunit", -1);
                  string ccon = ProjectXmlHelper.ReadParamString(n, "contextcon", "");
                  // The connector context is restored only when the saved unit identifier exists
                  // in the table and that unit still has the named connector.
                  if (cunit >= 0 && table.Units.ContainsKey(cunit))
                  {
                    Connector con = table.Units[cunit].GetConnector(ccon);
                    if (con != null)
                    {
                      v.Context = con;
                    }
                  }
                }

                string name2 = n.Attributes["name"].Value;

                // Convert.ToInt32 throws when arrayindex is missing or not a number, and the catch
                // below drops just that column.
                int arri = Convert.ToInt32(n.Attributes["arrayindex"].Value);
                float w = (float)ProjectXmlHelper.ReadParamDouble(n, "width", -1);
                ColumnDescriptor c = AddColumn(name2, v, arri);
                if (w > 0) c.ColumnWidth = w;
                // The counter is pre-incremented, so the first column read gets position 1. This
                // replaces the index AddColumn assigned.
                c.ColumnIndex = ++index;
                cols[c.ColumnIndex] = c;
              }
              catch (Exception)
              {
                continue;
              }
              break;
            case "row":
              string sname = n.Attributes["name"].Value.ToString();
              string unit = n.Attributes["currentunit"].Value.ToString();
              string sym = n.Attributes["symbol"].Value;
              OutputRow row = null;
              if (sym == "(null)") //Legacy: Old projects could have no "symbol" - the formatted name was used as name.
              {
                row = this.CreateMeasuredRow(sname, unit);
                stv.DataSource.Add(row);
              }
              else
              {
                // A symbol saved with the plant prefix is parsed to its bare symbol first, so the
                // prefix added below is not doubled.
                if (sym.StartsWith("Sumo__Plant__"))
                {
                  VariableItem tmpv = VariableItem.Create(null, table, sym);
                  if (tmpv != null) sym = tmpv.Symbol;
                }
                //New non-legacy way: Variables are saved with their namespaces.
                VariableItem var = VariableItem.Create(null, table, "Sumo__Plant__" + sym);
                if (var != null)
                {
                  row = this.CreateRow(var);
                  // An unknown native unit makes the next RegisterListeners fetch it from the
                  // engine. The saved current unit stays unless it cannot be converted.
                  row.NativeUnit = "?";
                  row.CurrentUnit = unit;
                  stv.DataSource.Add(row);
                }
                else
                {
                  table.Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().Translate("@ERROR_TABLE_LOAD_VARIABLEPARSING",
                    n.Attributes["symbol"].Value == null ? "(null)" : n.Attributes["symbol"].Value), LanguageSupport.Instance().Translate("@ERROR_TABLE_LOAD_VARIABLEPARSING_SUGGESTION"), Constants.IssuePriorities.Chart);
                }
              }

              if (row != null)
              {
                string cdef = ProjectXmlHelper.ReadParamString(n, "coloring", "");
                if (!string.IsNullOrEmpty(cdef))
                  row.Coloring = CellColorConfig.FromString(cdef);

                foreach (XmlNode n2 in n.ChildNodes)
                {
                  if (n2.Name == "cell")
                  {
                    string cname = ProjectXmlHelper.ReadParamString(n2, "column", "");
                    // A missing value yields the NaN default, which marks the cell NONEXISTING;
                    // otherwise the cell is REAL. The raw text is kept as StringValue in both
                    // cases.
                    double val = ProjectXmlHelper.ReadParamDouble(n2, "value", double.NaN);
                    string sv = ProjectXmlHelper.ReadParamString(n2, "value", "");
                    // Only columns that existed when the row was created are keys here, which is
                    // why columns must come first in the XML.
                    foreach (ColumnDescriptor cd in row.Cells.Keys)
                    {
                      if (cd.Title == cname)
                      {
                        row.Cells[cd].Value = val;
                        row.Cells[cd].StringValue = sv;
                        row.Cells[cd].Type = double.IsNaN(val) ? CType_e.NONEXISTING : CType_e.REAL;
                        break;
                      }
                    }
                  }
                }
              }
              break;
          }
        }
        // Only columns read from this node survive. Positions start at 1, so k = 0 is a harmless
        // miss. Example: positions 1, 2 and 3 are added in order, and the loop stops once all
        // three are placed.
        stv.Columns.Clear();
        int count = 0;
        int k = 0; //Fixing the original order of Columns, fixing CRS-162S
        while (count < cols.Count)
        {
          if (cols.ContainsKey(k))
          {
            stv.Columns.Add(cols[k]);
            count++;
          }
          k++;
        }
      });
      // Called after the lock is released, because it measures, lays out the scroll bars and
      // repaints.
      RefreshColumns();
    }
    #endregion
    private void TableContainer_ClientSizeChanged(object sender, EventArgs e)
    {
      // This handler can fire while the control is still being built, so it only relayouts once
      // the chart exists.
      if (stv != null)
        RefreshColumns();
    }
    private void mi_delrow_Click(object sender, EventArgs e)
    {
      // Removes the selected row range [Top, Bottom) as an undoable command. The second callback
      // also re-runs Engine_SystemStateLoaded, rebinding listeners and units for the rows now
      // present.
      ListModifierCommand<OutputRow> rmc = ListModifierCommand<OutputRow>.Remove(_project, Rows, stv.Selection.Top,
        stv.Selection.Bottom, () => { RefreshColumns(); }, () => { RefreshColumns(); Engine_SystemStateLoaded(this, new StringEventArgs("addparameter")); }, "@TR_MONITOR_LABEL_COMMAND_REMOVE_ROWS_FROM_TABLE");
      UndoManager.Instance.Execute(rmc);
    }
    private void mi_delcol_Click(object sender, System.EventArgs e)
    {
      // Removes the selected column range [Left, Right) through an undoable command that is given
      // this container.
      CommandRemoveTableColumn crtc = new CommandRemoveTableColumn(_project, this, stv.Selection.Left, stv.Selection.Right);
      UndoManager.Instance.Execute(crtc);
    }

    private void hscroll_Scroll(object sender, System.EventArgs e)
    {
      // The scroll bars drive the chart's offsets directly; only a repaint is needed, not a
      // relayout.
      stv.HorizontalOffset = (int)hscroll.Value;
      RefreshData();
    }
    private void vscroll_Scroll(object sender, System.EventArgs e)
    {
      stv.VerticalOffset = (int)vscroll.Value;
      RefreshData();
    }
    private void Paint_ColumnDrag(PaintEventArgs e)
    {
      // Draws the dragged block's two edges moving with the mouse (_mpos.X plus the stored
      // offsets) and a double line six pixels apart at the insertion point.
      _pn.Color = stv.ForeColor;
      _pn.Width = 3;

      e.Graphics.DrawLine(_pn, _mpos.X + _dragFirst, 0, _mpos.X + _dragFirst, Height);
      e.Graphics.DrawLine(_pn, _mpos.X + _dragLast, 0, _mpos.X + _dragLast, Height);

      e.Graphics.DrawLine(_pn, _dragMid - 3, 0, _dragMid - 3, Height);
      e.Graphics.DrawLine(_pn, _dragMid + 3, 0, _dragMid + 3, Height);

      _pn.Width = 1;
    }
    private void Paint_ColumnLineDrag(PaintEventArgs e)
    {
      // Draws one thick line where the column border will land on release.
      _pn.Color = stv.ForeColor;
      _pn.Width = 3;

      e.Graphics.DrawLine(_pn, _dragMid, 0, _dragMid, Height);

      _pn.Width = 1;
    }
    private void Paint_HeaderRowLineDrag(PaintEventArgs e)
    {
      // Draws a horizontal line at the header height being dragged.
      _pn.Color = stv.ForeColor;
      _pn.Width = 3;

      e.Graphics.DrawLine(_pn, 0, _dragMid, Width, _dragMid);

      _pn.Width = 1;
    }
    private void Paint_RowDrag(PaintEventArgs e)
    {
      // Vertical analogue of Paint_ColumnDrag: the block edges follow _mpos.Y and the double line
      // marks where the rows will be inserted.
      _pn.Color = stv.ForeColor;
      _pn.Width = 3;

      e.Graphics.DrawLine(_pn, 0, _mpos.Y + _dragFirst, Width, _mpos.Y + _dragFirst);
      e.Graphics.DrawLine(_pn, 0, _mpos.Y + _dragLast, Width, _mpos.Y + _dragLast);

      e.Graphics.DrawLine(_pn, 0, _dragMid - 3, Width, _dragMid - 3);
      e.Graphics.DrawLine(_pn, 0, _dragMid + 3, Width, _dragMid + 3);

      _pn.Width = 1;
    }
    private void TableContainer_Paint(object sender, PaintEventArgs e)
    {
      // Hides the decimal control during any drag or selection so it does not cover the cells
      // being selected.
      if (this._state != TableState.None)
        dc_decimals.Visible = false;

      // The chart is painted first. The scroll bar strips are then filled with the background, and
      // the drag overlays are drawn last so they stay on top.
      stv.Paint(e.Graphics);

      #region Paint scrollbar "corners"
      if (hscroll.Visible)
      {
        // Repositioned on every paint so the bar spans exactly the data columns, from the end of
        // the name column to the start of the unit column.
        hscroll.Left = (int)stv.CalculatedNameWidth;
        hscroll.Width = (int)(stv.UnitColumnXStart - stv.CalculatedNameWidth);
        _br.Color = stv.BackColor;
        e.Graphics.FillRectangle(_br, 0, hscroll.Top, Width, hscroll.Height);
      }
      if (vscroll.Visible)
      {
        vscroll.Top = (int)stv.ItemHeight;
        vscroll.Height = (int)(stv.Height - stv.ItemHeight);
        _br.Color = stv.BackColor;
        e.Graphics.FillRectangle(_br, stv.Width, 0, hscroll.Width, Height);
      }
      #endregion
      switch (_state)
      {
        case TableState.ColumnDrag:
          Paint_ColumnDrag(e);
          break;
        case TableState.ColumnLineDrag:
        case TableState.NameColumnLineDrag:
        case TableState.UnitColumnLineDrag:
          Paint_ColumnLineDrag(e);
          break;
        case TableState.RowDrag:
          Paint_RowDrag(e);
          break;
        case TableState.HeaderRowLineDrag:
          Paint_HeaderRowLineDrag(e);
          break;
      }
    }
    private void TableContainer_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        // A right-click opens the menu matching the area hit. It records _colindex and _rowindex,
        // which the jump-to-unit and unit handlers read later. MouseDown has already updated the
        // selection by then.
        TableChartHitTestResult hittest = stv.HitTest(e.Location);
        switch (hittest.Type)
        {
          case TableChartHitEnum.ColumnHeader:
            _colindex = hittest.ColumnIndex;
            cm_column.Show(Cursor.Position);
            break;
          case TableChartHitEnum.NameColumn:
            _rowindex = hittest.RowIndex;
            cm_row.Show(Cursor.Position);
            break;
          case TableChartHitEnum.Cell:
          case TableChartHitEnum.UnitColumn:
            _colindex = hittest.ColumnIndex;
            _rowindex = hittest.RowIndex;
            cm_cell.Show(Cursor.Position);
            break;
        }
      }
    }
    /// <summary>
    /// A full-column selection has Top -1 and Height equal to rows + 1 (header plus every row). A
    /// press inside such a selection keeps it so it can be dragged; otherwise the selection becomes
    /// just this column. Example: Left 2, Right 4 and a click on column 3 keep the selection.
    /// </summary>
    private void MsDown_ColumnHeader(TableChartHitTestResult hittest, MouseEventArgs e)
    {
      bool extendFromLastSelection = false;
      if ((hittest.ColumnIndex >= stv.Selection.Left) && (hittest.ColumnIndex < stv.Selection.Right) && (stv.Selection.Top == -1) && (stv.Selection.Height == stv.DataSource.Count + 1))
        extendFromLastSelection = true;
      else stv.Selection = new Rectangle(hittest.ColumnIndex, -1, 1, stv.DataSource.Count + 1);

      _lastcolindex = _colindex = hittest.ColumnIndex;
      _lastrowindex = -1;

      // The top third of a header, the name or unit header, and non-left buttons start a column
      // selection. Elsewhere a left press starts a column drag, matching the cursor MsMove_None
      // shows.
      if ((e.Y < stv.ItemHeight / 3) || (hittest.Type != TableChartHitEnum.ColumnHeader) || (e.Button != MouseButtons.Left))
        _state = TableState.ColumnHeaderSelect;
      else
      {
        if (extendFromLastSelection)
        {
          int l = stv.Selection.Left; int r = stv.Selection.Right;
          // Drags are clipped to data columns, because the selection may include the name (-1) or
          // unit (Count) column. If nothing remains, the method returns and the state is left as
          // it was.
          if (l < 0) l = 0; if (r > stv.Columns.Count) r = stv.Columns.Count;
          if ((r - l) < 1) return;
          stv.Selection = new Rectangle(l, -1, r - l, stv.DataSource.Count);
        }
        _state = TableState.ColumnDrag;

        // Edges are stored relative to the mouse X so Paint_ColumnDrag can draw the block moving
        // with the cursor.
        _dragFirst = stv.Columns[stv.Selection.Left].StartX;
        _dragLast = stv.Columns[stv.Selection.Right - 1].EndX;
        _dragFirst -= e.X;
        _dragLast -= e.X;
        _dragMid = _dragFirst;
        _dragIndex = stv.Selection.Left;
      }
      Redraw = true;
    }
    /// <summary>
    /// Sets up a border drag. For -1 it starts at the name width, for Count at the unit column's
    /// end, otherwise at the data column's right edge. _lastcolindex -2 matches no real column.
    /// </summary>
    private void MsDown_ColumnLine(TableChartHitTestResult hittest, MouseEventArgs e)
    {
      _colindex = hittest.ColumnIndex;
      _lastcolindex = -2;
      _lastrowindex = -1;
      if (hittest.ColumnIndex < 0)
      {
        _dragMid = stv.NameWidth;
        _state = TableState.NameColumnLineDrag;
      }
      else if (hittest.ColumnIndex >= this.Columns.Count)
      {
        _dragMid = stv.UnitColumnXEnd;
        _state = TableState.UnitColumnLineDrag;
      }
      else
      {
        _dragMid = Columns[_colindex].EndX;
        _state = TableState.ColumnLineDrag;
      }
      Redraw = true;
    }
    private void MsDown_HeaderRowLine(TableChartHitTestResult hittest, MouseEventArgs e)
    {
      _colindex = hittest.ColumnIndex;
      _rowindex = hittest.RowIndex;
      _lastcolindex = -2;
      _lastrowindex = -1;
      // The header row's lower border drag starts at the current title height.
      _dragMid = stv.TitleHeight;
      _state = TableState.HeaderRowLineDrag;
      Redraw = true;
    }
    private void MsDown_Cell(TableChartHitTestResult hittest, MouseEventArgs e)
    {
      // A right-click inside the current selection keeps it, so the context menu's copy covers the
      // whole selection. Any other press selects the single cell and makes it the anchor.
      if (e.Button == MouseButtons.Right)
      {
        if (!(hittest.RowIndex >= this.stv.Selection.Top && hittest.RowIndex < this.stv.Selection.Bottom && hittest.ColumnIndex >= this.stv.Selection.Left && hittest.ColumnIndex < this.stv.Selection.Right))
        {
          _lastcolindex = _colindex = hittest.ColumnIndex;
          _lastrowindex = _rowindex = hittest.RowIndex;
          stv.Selection = new Rectangle(_colindex, _rowindex, 1, 1);
          _state = TableState.CellSelect;
          Redraw = true;
        }
      }
      else
      {
        _lastcolindex = _colindex = hittest.ColumnIndex;
        _lastrowindex = _rowindex = hittest.RowIndex;
        stv.Selection = new Rectangle(_colindex, _rowindex, 1, 1);
        _state = TableState.CellSelect;
        Redraw = true;
      }
    }
    private void MsDown_NameColumn(TableChartHitTestResult hittest, MouseEventArgs e)
    {
      // A full-row selection has Left -1 and Width Count + 2 (name, data and unit columns). A
      // press inside such a selection keeps it; otherwise the selection becomes just this row.
      if ((hittest.RowIndex < stv.Selection.Top) || (hittest.RowIndex >= (stv.Selection.Bottom)) || (stv.Selection.Left != -1) || (stv.Selection.Width != Columns.Count + 2))
        stv.Selection = new Rectangle(-1, hittest.RowIndex, stv.Columns.Count + 2, 1);
      _lastrowindex = _rowindex = hittest.RowIndex;
      _lastcolindex = -1;
      _state = TableState.RowHeaderSelect;
      Redraw = true;
    }
    private void TableContainer_MouseDown(object sender, MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      // Unhandled areas reset the state, so a following MouseMove only gives hover feedback.
      switch (hittest.Type)
      {
        default:
          _state = TableState.None;
          break;
        case TableChartHitEnum.ColumnHeader:
        case TableChartHitEnum.NameHeader:
        case TableChartHitEnum.UnitHeader:
          MsDown_ColumnHeader(hittest, e);
          break;
        case TableChartHitEnum.ColumnLine:
          MsDown_ColumnLine(hittest, e);
          break;
        case TableChartHitEnum.Cell:
        case TableChartHitEnum.UnitColumn:
          MsDown_Cell(hittest, e);
          break;
        case TableChartHitEnum.NameColumn:
          MsDown_NameColumn(hittest, e);
          break;
        case TableChartHitEnum.HeaderRowLine:
          MsDown_HeaderRowLine(hittest, e);
          break;
      }
      PleaseRefresh();
    }
    /// <summary>
    /// Extends a column selection between the anchor and the hovered header, touching the selection
    /// only when the hovered column changes. Moving down into cells switches to cell selection from
    /// the header row through the hovered row. Example: anchor 1 with the hover at column 3, row 4
    /// gives Rect(1, -1, 3, 6).
    /// </summary>
    private void MsMove_ColumnHeaderSelect(MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      switch (hittest.Type)
      {
        default:
          return;
        case TableChartHitEnum.ColumnHeader:
        case TableChartHitEnum.NameHeader:
        case TableChartHitEnum.UnitHeader:
          Redraw = true;
          if (hittest.ColumnIndex == _lastcolindex)
          {
            Redraw = false;
            return;
          }
          _lastcolindex = hittest.ColumnIndex;
          if (hittest.ColumnIndex < _colindex)
            stv.Selection = new Rectangle(hittest.ColumnIndex, -1, _colindex - hittest.ColumnIndex + 1, stv.DataSource.Count + 1);
          else
            stv.Selection = new Rectangle(_colindex, -1, hittest.ColumnIndex - _colindex + 1, stv.DataSource.Count + 1);
          break;
        case TableChartHitEnum.NameColumn:
        case TableChartHitEnum.UnitColumn:
        case TableChartHitEnum.Cell:
          // Setting the anchor row to -1 lets later CellSelect moves keep the header row inside
          // the rectangle.
          _rowindex = -1;
          _state = TableState.CellSelect;
          if (hittest.ColumnIndex < _colindex)
            stv.Selection = new Rectangle(hittest.ColumnIndex, -1, _colindex - hittest.ColumnIndex + 1, hittest.RowIndex + 2);
          else
            stv.Selection = new Rectangle(_colindex, -1, hittest.ColumnIndex - _colindex + 1, hittest.RowIndex + 2);

          Redraw = true;
          break;
      }
    }
    /// <summary>
    /// Snaps the insertion point to the nearer edge of the hovered column. Example: StartX 100,
    /// EndX 160 and mouse at 140 give 20 &lt; 40, so the insertion goes after the column, at index
    /// + 1.
    /// </summary>
    private void MsMove_ColumnDrag(MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      if (hittest.Type == TableChartHitEnum.ColumnHeader || hittest.Type == TableChartHitEnum.Cell)
      {
        float left = stv.Columns[hittest.ColumnIndex].StartX;
        float right = stv.Columns[hittest.ColumnIndex].EndX;
        if (right - e.X < e.X - left)
        {
          _dragMid = right;
          _dragIndex = hittest.ColumnIndex + 1;
        }
        else
        {
          _dragMid = left;
          _dragIndex = hittest.ColumnIndex;
        }
      }
      Redraw = true;
    }
    private void MsMove_ColumnLineDrag(MouseEventArgs e)
    {
      float l = 0;
      switch (_state)
      {
        case TableState.NameColumnLineDrag:
          l = 0;
          break;
        case TableState.UnitColumnLineDrag:
          l = stv.UnitColumnXStart;
          break;
        case TableState.ColumnLineDrag:
          l = Columns[_colindex].StartX;
          break;
      }
      // Clamps the border at the column's left edge plus MinColumnWidth, so a release can never
      // produce a narrower column.
      if (e.X > l + Constants.TableChart.MinColumnWidth) _dragMid = e.X; else _dragMid = l + Constants.TableChart.MinColumnWidth;
      Redraw = true;
    }
    private void MsMove_HeaderRowLineDrag(MouseEventArgs e)
    {
      // The header row cannot be dragged shorter than ItemHeight.
      if (e.Y > stv.ItemHeight) _dragMid = e.Y; else _dragMid = stv.ItemHeight;
      Redraw = true;
    }
    private void MsMove_CellSelect(MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      // Skips work while the pointer stays in the same cell, so the selection is rebuilt only when
      // the moving corner changes.
      if (hittest.ColumnIndex == _lastcolindex && hittest.RowIndex == _lastrowindex) return;
      if (hittest.Type != TableChartHitEnum.None)
      {
        _lastcolindex = hittest.ColumnIndex; _lastrowindex = hittest.RowIndex;
        stv.Selection = DConv.FixRectangle(_colindex, _rowindex, hittest.ColumnIndex - _colindex, hittest.RowIndex - _rowindex, 1, 1);
        Redraw = true;
      }
    }
    /// <summary>
    /// Row-header selection turns into a row drag only when the pointer's X is negative and the
    /// selection lies entirely within data rows. Otherwise the row selection is extended between
    /// the anchor row and the hovered row. Moving into cells switches to cell selection anchored at
    /// the name column.
    /// </summary>
    private void MsMove_RowHeaderSelect(MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      switch (hittest.Type)
      {
        default:
          return;
        case TableChartHitEnum.NameColumn:
        case TableChartHitEnum.NameHeader:
          Redraw = true;
          if (e.X < 0 && stv.Selection.Top >= 0 && stv.Selection.Top < stv.DataSource.Count && stv.Selection.Bottom > 0 && stv.Selection.Bottom <= stv.DataSource.Count)
          {
            _state = TableState.RowDrag;

            _dragFirst = stv.DataSource[stv.Selection.Top].StartY;
            _dragLast = stv.DataSource[stv.Selection.Bottom - 1].EndY;
            _dragFirst -= e.Y;
            _dragLast -= e.Y;
            _dragMid = _dragFirst;
            _dragIndex = stv.Selection.Top;
          }
          else
          {
            if (hittest.RowIndex == _lastrowindex)
            {
              Redraw = false;
              return;
            }
            _lastrowindex = hittest.RowIndex;
            stv.Selection = DConv.FixRectangle(-1, _lastrowindex, Columns.Count, _rowindex - _lastrowindex, 2, 1);
          }
          break;
        case TableChartHitEnum.UnitColumn:
        case TableChartHitEnum.ColumnHeader:
        case TableChartHitEnum.Cell:
          _colindex = -1;
          _state = TableState.CellSelect;
          stv.Selection = DConv.FixRectangle(-1, hittest.RowIndex, hittest.ColumnIndex + 1, _rowindex - hittest.RowIndex, 1, 1);
          Redraw = true;
          break;
      }
    }
    /// <summary>
    /// Vertical analogue of MsMove_ColumnDrag: the insertion point snaps to the nearer edge of the
    /// hovered row.
    /// </summary>
    private void MsMove_RowDrag(MouseEventArgs e)
    {
      TableChartHitTestResult hittest = stv.HitTest(e.Location);
      if (hittest.Type == TableChartHitEnum.NameColumn || hittest.Type == TableChartHitEnum.Cell)
      {
        float left = stv.DataSource[hittest.RowIndex].StartY;
        float right = stv.DataSource[hittest.RowIndex].EndY;
        if (right - e.Y < e.Y - left)
        {
          _dragMid = right;
          _dragIndex = hittest.RowIndex + 1;
        }
        else
        {
          _dragIndex = hittest.RowIndex;
          _dragMid = left;
        }
      }
      Redraw = true;
    }
    /// <summary>
    /// Gives hover feedback while idle: split cursors over borders and a down arrow in the header's
    /// top third. It shows the decimal control at the hovered cell's right edge and the unit combo
    /// over the unit column. _rowindex records the hovered row for those controls' handlers.
    /// </summary>
    private void MsMove_None(MouseEventArgs e)
    {
      var hittest = stv.HitTest(e.Location);
      if (hittest.Type == TableChartHitEnum.ColumnLine) this.Cursor = Cursors.VSplit;
      else if (hittest.Type == TableChartHitEnum.HeaderRowLine) this.Cursor = Cursors.HSplit;
      else if (_customCursor && hittest.Type == TableChartHitEnum.ColumnHeader)
      {
        if (e.Y >= stv.ItemHeight / 3)
        {
          _customCursor = false;
          this.Cursor = Cursors.Arrow;
        }
      }
      else if (hittest.Type == TableChartHitEnum.ColumnHeader)
      {
        if (e.Y < stv.ItemHeight / 3)
        {
          this.Cursor = ImageCache.ArrowDownCursor;
          _customCursor = true;
        }
        else
          this.Cursor = Cursors.Arrow;
      }
      else
      {
        _customCursor = false;
        this.Cursor = Cursors.Arrow;
      }
      if (hittest.Type == TableChartHitEnum.Cell)
      {
        dc_decimals.Top = (int)(stv.DataSource[hittest.RowIndex].StartY) + 1;
        dc_decimals.SetHeightPreserveRato((int)(stv.DataSource[hittest.RowIndex].EndY - stv.DataSource[hittest.RowIndex].StartY - 1));
        dc_decimals.Left = (int)(stv.Columns[hittest.ColumnIndex].EndX) - dc_decimals.Width;
        dc_decimals.Visible = true;
        _rowindex = hittest.RowIndex;
      }
      else
      {
        dc_decimals.Visible = false;
      }

      if (hittest.Type == TableChartHitEnum.UnitColumn)
      {
        try
        {
          var conversions = new List<string>();
          foreach (var conv in UnitConverter.MasterInstance.GetAvailableConversions(stv.DataSource[hittest.RowIndex].NativeUnit))
            conversions.Add(LanguageSupport.Instance().TranslateEntryWithDefault(conv, conv));

          // The combo appears only when there is a real choice. Index 0 is always the
          // system-default entry, which cb_unit_SelectedIndexChanged maps to the default marker.
          // The other entries are translated names that the handler maps back by comparing
          // translations.
          if (conversions.Count > 1)
          {
            _unitfilling = true;
            cb_unit.Items.Clear();
            cb_unit.Items.Add(LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            foreach (var conv in conversions) cb_unit.Items.Add(conv);
            if (string.IsNullOrEmpty(stv.DataSource[hittest.RowIndex].CurrentUnit))
              cb_unit.SelectedIndex = 0;
            else
              cb_unit.Text = LanguageSupport.Instance().TranslateEntryWithDefault(stv.DataSource[hittest.RowIndex].CurrentUnit, stv.DataSource[hittest.RowIndex].CurrentUnit);
            cb_unit.Top = (int)(stv.DataSource[hittest.RowIndex].StartY);
            cb_unit.Left = (int)(stv.UnitColumnXStart);
            cb_unit.Width = (int)(stv.UnitColumnXEnd - stv.UnitColumnXStart);
            cb_unit.Height = (int)(stv.DataSource[hittest.RowIndex].EndY - stv.DataSource[hittest.RowIndex].StartY);
            _rowindex = hittest.RowIndex;

            cb_unit.Visible = true;
          }
          else cb_unit.Visible = false;
        }
        catch (Exception)
        {
          cb_unit.Visible = false;
        }
        finally
        {
          _unitfilling = false;
        }
      }
      else
      {
        cb_unit.Visible = false;
      }
    }
    private void TableContainer_MouseMove(object sender, MouseEventArgs e)
    {
      // Stored before dispatch so the drag painters and the auto-scroll timer see the newest
      // position.
      _mpos = e.Location;
      switch (_state)
      {
        case TableState.ColumnHeaderSelect:
          MsMove_ColumnHeaderSelect(e);
          break;
        case TableState.ColumnDrag:
          MsMove_ColumnDrag(e);
          break;
        case TableState.ColumnLineDrag:
        case TableState.NameColumnLineDrag:
        case TableState.UnitColumnLineDrag:
          MsMove_ColumnLineDrag(e);
          break;
        case TableState.HeaderRowLineDrag:
          MsMove_HeaderRowLineDrag(e);
          break;
        case TableState.CellSelect:
          MsMove_CellSelect(e);
          break;
        case TableState.RowHeaderSelect:
          MsMove_RowHeaderSelect(e);
          break;
        case TableState.RowDrag:
          MsMove_RowDrag(e);
          break;
        case TableState.None:
          MsMove_None(e);
          break;
      }
      PleaseRefresh();
    }

    /// <summary>
    /// Dropping inside or at either edge of the selection changes nothing. Otherwise the list is
    /// rebuilt by swapping two segments: [0,begin) + [mid,end) + [begin,mid) + [end,n). Example
    /// with 5 columns: selection [3,5) dropped at 1 gives order 0,3,4,1,2, and selection [0,2)
    /// dropped at 4 gives 2,3,0,1,4.
    /// </summary>
    private void MsUp_ColumnDrag(MouseEventArgs e)
    {
      this._state = TableState.None;
      Redraw = true;
      int dix = _dragIndex;
      if (dix >= stv.Selection.Left && dix <= stv.Selection.Right) return;
      var c = new ColumnsReorderedCommand(_project, this);
      List<ColumnDescriptor> oldlist = new List<ColumnDescriptor>(Columns);
      Columns.Clear();
      int begin = dix, mid = stv.Selection.Left, end = stv.Selection.Right;
      if (dix > stv.Selection.Left)
      {
        begin = stv.Selection.Left;
        mid = stv.Selection.Right;
        end = dix;
      }
      for (int i = 0; i < begin; i++)
        Columns.Add(oldlist[i]);
      for (int i = mid; i < end; i++)
        Columns.Add(oldlist[i]);
      for (int i = begin; i < mid; i++)
        Columns.Add(oldlist[i]);
      for (int i = end; i < oldlist.Count; i++)
        Columns.Add(oldlist[i]);

      UndoManager.Instance.Execute(c);
      stv.ClearSelection();
      RefreshColumns();
      Redraw = false;
    }
    private void MsUp_ColumnLineDrag(MouseEventArgs e)
    {
      // Applies the release position first, so the final width uses the clamped border position.
      MsMove_ColumnLineDrag(e);
      _state = TableState.None;
      // When the dragged column lies inside a full-column selection, all selected columns are
      // resized as one undo group. A double-click autosizes each; otherwise the width is the
      // distance from the selection's start divided by the columns up to the dragged one. Example:
      // start 100, line at 400, third column gives 300 / 3 = 100 each.
      if (stv.Selection.Top == -1 && stv.Selection.Left <= _colindex && stv.Selection.Right > _colindex)
      {
        if (_doubleclicked)
        {
          Graphics gr = this.CreateGraphics();
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          for (int i = stv.Selection.Left; i < stv.Selection.Right; i++)
          {
            float width = GetColumnAutosizeWidth(gr, i);
            UndoManager.Instance.Execute(new ColumnResizeCommand(_project, this, i, width));
          }
          UndoManager.Instance.FinishGroupCommandExecution();
          gr.Dispose();
        }
        else
        {
          var nw = _dragMid - GetColumnStartX(stv.Selection.Left);
          nw = nw / (_colindex - stv.Selection.Left + 1f);
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          for (int i = stv.Selection.Left; i < stv.Selection.Right; i++)
            UndoManager.Instance.Execute(new ColumnResizeCommand(_project, this, i, nw));
          UndoManager.Instance.FinishGroupCommandExecution();
        }
      }
      else
      {
        float nw;
        if (_doubleclicked)
        {
          var gr = this.CreateGraphics();
          nw = GetColumnAutosizeWidth(gr, _colindex);
          gr.Dispose();
        }
        else
          nw = (_dragMid - GetColumnStartX(_colindex));
        Redraw = true;
        // A single-column resize issues a command only when the width actually changes, so a plain
        // click on a border adds no undo step.
        if (nw != GetColumnWidth(_colindex)) UndoManager.Instance.Execute(new ColumnResizeCommand(_project, this, _colindex, nw));
      }
      RefreshColumns();
      Redraw = false;
    }
    private void MsUp_HeaderRowLineDrag(MouseEventArgs e)
    {
      MsMove_HeaderRowLineDrag(e);
      _state = TableState.None;
      float nw;
      // A double-click stores 0 as the header height override; a drag stores the dragged position.
      if (_doubleclicked)
        nw = 0;
      else
        nw = _dragMid;
      Redraw = true;
      if (nw != stv.TitleHeightOverride) stv.TitleHeightOverride = nw;
      RefreshColumns();
      Redraw = false;
    }
    /// <summary>
    /// Same segment swap as MsUp_ColumnDrag, applied to rows between Top and Bottom.
    /// </summary>
    private void MsUp_RowDrag(MouseEventArgs e)
    {
      _state = TableState.None;
      Redraw = true;
      int dix = _dragIndex;
      if (dix >= stv.Selection.Top && dix <= stv.Selection.Bottom) return;
      var c = new RowsReorderedCommand(_project, this);
      List<OutputRow> oldlist = new List<OutputRow>(Rows);
      Rows.Clear();
      int begin = dix, mid = stv.Selection.Top, end = stv.Selection.Bottom;
      if (dix > stv.Selection.Top)
      {
        begin = stv.Selection.Top;
        mid = stv.Selection.Bottom;
        end = dix;
      }
      for (int i = 0; i < begin; i++)
        Rows.Add(oldlist[i]);
      for (int i = mid; i < end; i++)
        Rows.Add(oldlist[i]);
      for (int i = begin; i < mid; i++)
        Rows.Add(oldlist[i]);
      for (int i = end; i < oldlist.Count; i++)
        Rows.Add(oldlist[i]);
      UndoManager.Instance.Execute(c);
      stv.ClearSelection();
      RefreshColumns();
      Redraw = false;
    }
    private void TableContainer_MouseUp(object sender, MouseEventArgs e)
    {
      switch (_state)
      {
        case TableState.ColumnLineDrag:
        case TableState.NameColumnLineDrag:
        case TableState.UnitColumnLineDrag:
          MsUp_ColumnLineDrag(e);
          break;
        case TableState.HeaderRowLineDrag:
          MsUp_HeaderRowLineDrag(e);
          break;
        case TableState.ColumnDrag:
          MsUp_ColumnDrag(e);
          break;
        case TableState.RowDrag:
          MsUp_RowDrag(e);
          break;
        default:
          _state = TableState.None;
          break;
      }
      // MouseDoubleClick fires before the second button release, so the flag is set when that
      // release is handled here and cleared right after.
      _doubleclicked = false;
      PleaseRefresh();
    }

    /// <summary>
    /// Runs every 50 ms while the pointer is over the control. During an interaction, a pointer
    /// within MoveMargin of an edge scrolls by MoveSpeed, stopping at the bar's limits. A synthetic
    /// MouseMove then lets the selection or drag marker follow the new scroll position. A MoveSpeed
    /// below 1 stops the timer until the next MouseEnter.
    /// </summary>
    private void tm_scroller_Tick(object sender, EventArgs e)
    {
      var p = PointToClient(Cursor.Position);
      if (Constants.TableChart.MoveSpeed < 1) { tm_scroller.Stop(); return; }
      if (_state == TableState.None) return;

      var s = new PointF(Constants.TableChart.MoveMargin, Constants.TableChart.MoveMargin);
      var e2 = new PointF(Width - Constants.TableChart.MoveMargin, Height - Constants.TableChart.MoveMargin);

      if (p.X > e2.X)
      {
        if (hscroll.Maximum - Constants.TableChart.MoveSpeed > hscroll.Value)
          hscroll.Value += Constants.TableChart.MoveSpeed;
        else hscroll.Value = hscroll.Maximum;
        stv.HorizontalOffset = (int)hscroll.Value;
        Redraw = true;
      }
      if (p.X < s.X)
      {
        if (hscroll.Minimum + Constants.TableChart.MoveSpeed < hscroll.Value)
          hscroll.Value -= Constants.TableChart.MoveSpeed;
        else hscroll.Value = hscroll.Minimum;
        stv.HorizontalOffset = (int)hscroll.Value;
        Redraw = true;
      }
      if (p.Y > e2.Y)
      {
        if (vscroll.Maximum - Constants.TableChart.MoveSpeed > vscroll.Value)
          vscroll.Value += Constants.TableChart.MoveSpeed;
        else vscroll.Value = vscroll.Maximum;
        stv.VerticalOffset = (int)vscroll.Value;
        Redraw = true;
      }
      if (p.Y < s.Y)
      {
        if (vscroll.Minimum + Constants.TableChart.MoveSpeed < vscroll.Value)
          vscroll.Value -= Constants.TableChart.MoveSpeed;
        else vscroll.Value = hscroll.Minimum;
        stv.VerticalOffset = (int)vscroll.Value;
        Redraw = true;
      }
      TableContainer_MouseMove(this, new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
    }
    private void TableContainer_MouseEnter(object sender, EventArgs e)
    {
      tm_scroller.Start();
    }
    private void TableContainer_MouseLeave(object sender, EventArgs e)
    {
      // Auto-scroll stops once the pointer leaves. Entering the decimal control also raises
      // MouseLeave, so that control stays visible while the pointer is inside it.
      tm_scroller.Stop();
      var p = PointToClient(Cursor.Position);
      if (p.X < dc_decimals.Left || p.Y < dc_decimals.Top || p.X >= dc_decimals.Right || p.Y >= dc_decimals.Bottom)
      {
        dc_decimals.Visible = false;
      }
    }
    /// <summary>
    /// Applies keyboard navigation, where _lastcolindex and _lastrowindex hold the moved cursor.
    /// With Shift the selection spans from the anchor to the cursor; without it the anchor moves to
    /// the cursor. The view then scrolls the cursor cell into the data area when the new offset is
    /// within the bar's range. Example: StartX 80, name width 120 and offset 200 give 160.
    /// </summary>
    private void Reselect()
    {
      if (ModifierKeys.HasFlag(Keys.Shift))
        stv.Selection = DConv.FixRectangle(_lastcolindex, _lastrowindex, _colindex - _lastcolindex, _rowindex - _lastrowindex, 1, 1);
      else
      {
        _colindex = _lastcolindex;
        _rowindex = _lastrowindex;
        stv.Selection = new Rectangle(_lastcolindex, _lastrowindex, 1, 1);
      }

      if (_lastcolindex >= 0 && _lastcolindex < Columns.Count)
      {
        if (Columns[_lastcolindex].StartX < stv.CalculatedNameWidth)
        {
          float off = stv.HorizontalOffset - stv.CalculatedNameWidth + Columns[_lastcolindex].StartX;
          if (off >= hscroll.Minimum && off <= hscroll.Maximum) hscroll.Value = stv.HorizontalOffset = (int)off;
        }
        else if (Columns[_lastcolindex].EndX > stv.UnitColumnXStart)
        {
          float off = stv.HorizontalOffset - stv.UnitColumnXStart + Columns[_lastcolindex].EndX;
          if (off >= hscroll.Minimum && off <= hscroll.Maximum) hscroll.Value = stv.HorizontalOffset = (int)off;
        }
      }
      if (_lastrowindex >= 0 && _lastrowindex < Rows.Count)
      {
        if (Rows[_lastrowindex].StartY < stv.ItemHeight)
        {
          float off = stv.VerticalOffset - stv.ItemHeight + Rows[_lastrowindex].StartY;
          if (off >= vscroll.Minimum && off <= vscroll.Maximum) vscroll.Value = stv.VerticalOffset = (int)off;
        }
        else if (Rows[_lastrowindex].EndY > stv.Height)
        {
          float off = stv.VerticalOffset - stv.Height + Rows[_lastrowindex].EndY;
          if (off >= vscroll.Minimum && off <= vscroll.Maximum) vscroll.Value = stv.VerticalOffset = (int)off;
        }
      }
      RefreshData();
    }
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Keys are handled only while idle, so they cannot disturb a drag. Returning true consumes
      // the key.
      if (_state == TableState.None)
      {
        if (ModifierKeys.HasFlag(Keys.Control))
        {
          // Copies the selection as tab-separated text with one line per row. The rectangle may
          // include the header row and the name and unit columns, whose content GetCellContent
          // supplies.
          if ((ushort)(int)msg.WParam == 'C' && stv.SomethingSelected())
          {
            StringBuilder sb = new StringBuilder();
            for (int row = stv.Selection.Top; row < stv.Selection.Bottom; row++)
            {
              for (int col = stv.Selection.Left; col < stv.Selection.Right; col++)
              {
                sb.Append(stv.GetCellContent(col, row));
                if (col < stv.Selection.Right - 1) sb.Append('\t');
                else sb.Append('\n');
              }
            }
            ClipboardWrapper.SetText(sb.ToString());
            return true;
          }
          if ((ushort)(int)msg.WParam == 'A')
          {
            // Selects everything, including the header row and the name and unit columns.
            stv.Selection = new Rectangle(-1, -1, Columns.Count + 2, Rows.Count + 1);
            RefreshData();
            return true;
          }
        }
        // The column cursor is clamped to -1 through Count, so it can reach the name and unit
        // columns. The row cursor below is clamped to -1 through Rows.Count - 1.
        if ((int)msg.WParam == (char)Keys.Left)
        {
          _lastcolindex--;
          if (_lastcolindex < -1) _lastcolindex = -1;
          Reselect();
          return true;
        }
        if ((int)msg.WParam == (char)Keys.Right)
        {
          _lastcolindex++;
          if (_lastcolindex > Columns.Count) _lastcolindex = Columns.Count;
          Reselect();
          return true;
        }
        if ((int)msg.WParam == (char)Keys.Up)
        {
          _lastrowindex--;
          if (_lastrowindex < -1) _lastrowindex = -1;
          Reselect();
          return true;
        }
        if ((int)msg.WParam == (char)Keys.Down)
        {
          _lastrowindex++;
          if (_lastrowindex >= Rows.Count) _lastrowindex = Rows.Count - 1;
          Reselect();
          return true;
        }
        if ((int)msg.WParam == (char)Keys.Escape)
        {
          stv.ClearSelection();
          RefreshData();
          return true;
        }
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

    private void dc_decimals_MoreDecimals(object sender, EventArgs e)
    {
      // Acts on the row last hovered in MsMove_None. The formatter belongs to the row, so every
      // cell in that row changes its number of decimals.
      var formatter = stv.DataSource[_rowindex].Formatter;
      formatter.Decimals = formatter.Decimals + 1;
      Refresh();
    }

    private void dc_decimals_LessDecimals(object sender, EventArgs e)
    {
      var formatter = stv.DataSource[_rowindex].Formatter;
      formatter.Decimals = formatter.Decimals - 1;
      Refresh();
    }

    public override string ToString()
    {
      // Returns the hosting parent's text, so it needs a parent.
      return this.Parent.Text;
    }
    /// <summary>
    /// Builds a new list of titles in display order; changing the list does not affect the table.
    /// </summary>
    public List<string> ColumnNames
    {
      get
      {
        List<string> ret = new List<string>();
        foreach (IColumnDescriptor<OutputRow> desc in this.stv.Columns)
        {
          ret.Add(desc.Title);
        }
        return ret;
      }
    }

    private void jumpToUnitToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Uses the column recorded by the right-click. The owner unit is made the plant view's only
      // selection and the change is announced before the board jumps to it.
      if (stv.Columns[_colindex].Reference == null || stv.Columns[_colindex].Reference.OwnerUnit == null)
      {
        SumoMessageBox.Show(LanguageSupport.Instance().Translate("@TR_TABLEVIEW_NOUNITASSOCIATEDWITHCOLUMN"),
          LanguageSupport.Instance().Translate("@TR_GUI_INFO_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }
      _project.Environment.DrawingBoard.PlantView.Selected = stv.Columns[_colindex].Reference.OwnerUnit;
      _project.Environment.DrawingBoard.PlantView.ClearUnitSelection();
      _project.Environment.DrawingBoard.PlantView.AddUnitToSelection(_project.Environment.DrawingBoard.PlantView.Selected);
      _project.Environment.DrawingBoard.PlantView.Ev_SelectionChanged();
      _project.Environment.DrawingBoard.JumpToUnit(_project.Environment.DrawingBoard.PlantView.Selected);
    }


    /// <summary>
    /// Engine_SystemStateLoaded uses this to choose between a full re-register and a one-off value
    /// poll.
    /// </summary>
    public bool IsRegistered { get { return _listeners.IsRegistered; } }

    private void TableContainer_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left) _doubleclicked = true;
    }

    /// <summary>
    /// Sends a Ctrl+C keystroke, so menu copying goes through the same ProcessCmdKey path as the
    /// keyboard and copies the current selection.
    /// </summary>
    private void mi_copy_Click(object sender, EventArgs e)
    {
      //Cut, Copy, and Paste on context menu items. CMS-167 TR-397
      SendKeys.SendWait("^C");
    }

    private void cb_unit_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Index 0 stands for the system default. Other entries are matched back from their
      // translated text to a conversion identifier, and the raw text is kept if no translation
      // matches. The change becomes an undoable command only when the unit differs. The combo is
      // always hidden and a repaint requested afterwards.
      if (_unitfilling) return;
      string val = "!!SystemDefault!!";
      if (cb_unit.SelectedIndex > 0)
      {
        val = cb_unit.Text;
        foreach (var conv in UnitConverter.MasterInstance.GetAvailableConversions(stv.DataSource[_rowindex].NativeUnit))
          if (LanguageSupport.Instance().TranslateEntryWithDefault(conv, conv) == val)
          {
            val = conv;
            break;
          }
      }
      try
      {
        if (stv.DataSource[_rowindex].CurrentUnit != val)
          UndoManager.Instance.Execute(new ChangeUnitCommand(_project, stv.DataSource[_rowindex], val));
      }
      catch (Exception) { }
      finally { cb_unit.Visible = false; Redraw = true; PleaseRefresh(); }
    }

    private void TableContainer_Resize(object sender, EventArgs e)
    {
      // Same two-pass layout as RefreshColumns, without re-measuring first. Any error is logged
      // and shown to the user instead of propagating out of the resize event.
      try
      {
        SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: tablechart");
        CalcHorizontalScrollBar(false);
        if (CalcVerticalScrollBar())
          if (CalcHorizontalScrollBar(hscroll.Visible))
            CalcVerticalScrollBar();
      }
      catch (Exception ex)
      {
        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
        SumoLogger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
      }
    }

    /// <summary>
    /// Detaches from the engine and the language singleton before the designer components are
    /// disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      _engine.SystemStateLoaded.Unregister(Engine_SystemStateLoaded);
      LanguageSupport.Instance().LanguageChanged.Unregister(TableContainer_LanguageChanged);
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    /// <summary>
    /// Designer layout. All three copy menu items share mi_copy_Click. The scroll timer is
    /// configured here but only runs between MouseEnter and MouseLeave, and the unit combo and
    /// decimal control start hidden.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.cm_column = new ContextMenuStrip(this.components);
      this.mi_delcol = new ToolStripMenuItem();
      this.jumpToUnitToolStripMenuItem = new ToolStripMenuItem();
      this.mi_copy_column = new ToolStripMenuItem();
      this.cm_row = new ContextMenuStrip(this.components);
      this.mi_delrow = new ToolStripMenuItem();
      this.mi_copy_row = new ToolStripMenuItem();
      this.tm_scroller = new Timer(this.components);
      this.cm_cell = new ContextMenuStrip(this.components);
      this.mi_copy = new ToolStripMenuItem();
      this.cb_unit = new ComboBox();
      this.vscroll = new DyScrollBar();
      this.hscroll = new DyScrollBar();
      this.dc_decimals = new DecimalControl();
      this.cm_column.SuspendLayout();
      this.cm_row.SuspendLayout();
      this.cm_cell.SuspendLayout();
      this.SuspendLayout();
      // 
      // cm_column
      // 
      this.cm_column.ImageScalingSize = new Size(20, 20);
      this.cm_column.Items.AddRange(new ToolStripItem[] { this.mi_delcol, this.jumpToUnitToolStripMenuItem, this.mi_copy_column });
      this.cm_column.Name = "cm_column";
      this.cm_column.Size = new Size(174, 76);
      // 
      // mi_delcol
      // 
      this.mi_delcol.Name = "mi_delcol";
      this.mi_delcol.Size = new Size(173, 24);
      this.mi_delcol.Text = "delete column";
      this.mi_delcol.Click += new EventHandler(this.mi_delcol_Click);
      // 
      // jumpToUnitToolStripMenuItem
      // 
      this.jumpToUnitToolStripMenuItem.Name = "jumpToUnitToolStripMenuItem";
      this.jumpToUnitToolStripMenuItem.Size = new Size(173, 24);
      this.jumpToUnitToolStripMenuItem.Text = "jump to unit";
      this.jumpToUnitToolStripMenuItem.Click += new EventHandler(this.jumpToUnitToolStripMenuItem_Click);
      // 
      // mi_copy_column
      // 
      this.mi_copy_column.Name = "mi_copy_column";
      this.mi_copy_column.Size = new Size(173, 24);
      this.mi_copy_column.Text = "copy";
      this.mi_copy_column.Click += new EventHandler(this.mi_copy_Click);
      // 
      // cm_row
      // 
      this.cm_row.ImageScalingSize = new Size(20, 20);
      this.cm_row.Items.AddRange(new ToolStripItem[] { this.mi_delrow, this.mi_copy_row });
      this.cm_row.Name = "cm_row";
      this.cm_row.Size = new Size(150, 52);
      // 
      // mi_delrow
      // 
      this.mi_delrow.Name = "mi_delrow";
      this.mi_delrow.Size = new Size(149, 24);
      this.mi_delrow.Text = "delete row";
      this.mi_delrow.Click += new EventHandler(this.mi_delrow_Click);
      // 
      // mi_copy_row
      // 
      this.mi_copy_row.Name = "mi_copy_row";
      this.mi_copy_row.Size = new Size(149, 24);
      this.mi_copy_row.Text = "copy";
      this.mi_copy_row.Click += new EventHandler(this.mi_copy_Click);
      // 
      // tm_scroller
      // 
      this.tm_scroller.Interval = 50;
      this.tm_scroller.Tick += new EventHandler(this.tm_scroller_Tick);
      // 
      // cm_cell
      // 
      this.cm_cell.ImageScalingSize = new Size(20, 20);
      this.cm_cell.Items.AddRange(new ToolStripItem[] { this.mi_copy });
      this.cm_cell.Name = "cm_cell";
      this.cm_cell.Size = new Size(111, 28);
      // 
      // mi_copy
      // 
      this.mi_copy.Name = "mi_copy";
      this.mi_copy.Size = new Size(110, 24);
      this.mi_copy.Text = "copy";
      this.mi_copy.Click += new EventHandler(this.mi_copy_Click);
      // 
      // cb_unit
      // 
      this.cb_unit.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cb_unit.FormattingEnabled = true;
      this.cb_unit.Location = new Point(227, 4);
      this.cb_unit.Name = "cb_unit";
      this.cb_unit.Size = new Size(121, 24);
      this.cb_unit.TabIndex = 5;
      this.cb_unit.Visible = false;
      this.cb_unit.SelectedIndexChanged += new EventHandler(this.cb_unit_SelectedIndexChanged);
      // 
      // vscroll
      // 
      this.vscroll.AttachedToControl = null;
      this.vscroll.Bounded = true;
      this.vscroll.ButtonArea = 20F;
      this.vscroll.LargeViewProportion = 0.5F;
      this.vscroll.Location = new Point(495, 15);
      this.vscroll.Name = "vscroll";
      this.vscroll.PreferredMaximum = 100F;
      this.vscroll.PreferredMinimum = 0F;
      this.vscroll.Size = new Size(20, 459);
      this.vscroll.SmallChange = 1F;
      this.vscroll.TabIndex = 7;
      this.vscroll.Value = 0F;
      this.vscroll.Vertical = true;
      this.vscroll.ViewArea = 20F;
      this.vscroll.WheelShift = false;
      this.vscroll.WheelViewProportion = 0.000833F;
      // 
      // hscroll
      // 
      this.hscroll.AttachedToControl = null;
      this.hscroll.Bounded = true;
      this.hscroll.ButtonArea = 20F;
      this.hscroll.LargeViewProportion = 0.5F;
      this.hscroll.Location = new Point(30, 162);
      this.hscroll.Name = "hscroll";
      this.hscroll.PreferredMaximum = 100F;
      this.hscroll.PreferredMinimum = 0F;
      this.hscroll.Size = new Size(459, 20);
      this.hscroll.SmallChange = 1F;
      this.hscroll.TabIndex = 6;
      this.hscroll.Value = 0F;
      this.hscroll.Vertical = false;
      this.hscroll.ViewArea = 20F;
      this.hscroll.WheelShift = true;
      this.hscroll.WheelViewProportion = 0.000833F;
      // 
      // dc_decimals
      // 
      this.dc_decimals.Location = new Point(188, 70);
      this.dc_decimals.Margin = new Padding(5);
      this.dc_decimals.Name = "dc_decimals";
      this.dc_decimals.Size = new Size(53, 25);
      this.dc_decimals.TabIndex = 4;
      this.dc_decimals.Visible = false;
      // 
      // TableContainer
      // 
      this.AutoScaleDimensions = new SizeF(8F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.vscroll);
      this.Controls.Add(this.hscroll);
      this.Controls.Add(this.cb_unit);
      this.Controls.Add(this.dc_decimals);
      this.Margin = new Padding(4);
      this.Name = "TableContainer";
      this.Size = new Size(568, 185);
      this.ClientSizeChanged += new EventHandler(this.TableContainer_ClientSizeChanged);
      this.Paint += new PaintEventHandler(this.TableContainer_Paint);
      this.MouseClick += new MouseEventHandler(this.TableContainer_MouseClick);
      this.MouseDoubleClick += new MouseEventHandler(this.TableContainer_MouseDoubleClick);
      this.MouseDown += new MouseEventHandler(this.TableContainer_MouseDown);
      this.MouseEnter += new EventHandler(this.TableContainer_MouseEnter);
      this.MouseLeave += new EventHandler(this.TableContainer_MouseLeave);
      this.MouseMove += new MouseEventHandler(this.TableContainer_MouseMove);
      this.MouseUp += new MouseEventHandler(this.TableContainer_MouseUp);
      this.Resize += new EventHandler(this.TableContainer_Resize);
      this.cm_column.ResumeLayout(false);
      this.cm_row.ResumeLayout(false);
      this.cm_cell.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
