/*
 * Draws a working table's units, pipes and popups in a WinForms user control, and turns mouse,
 * wheel, keyboard, file-drop and context-menu input into changes to that table. Init binds the
 * control to a WorkingTable and a PlantView, and it must run before painting or mouse handling;
 * the PlantView converts between pixels and table coordinates and holds the selection. The mouse
 * handlers share a state machine kept in _dragging: MouseDown decides what was hit and sets a
 * state, MouseMove dispatches on that state, and MouseUp commits the action, mostly through
 * UndoManager commands or WorkingTable calls. Each paint also redraws a hidden bitmap in which
 * every pipe has its own ID colour, and the hover, click and popup code read pipes back from it by
 * pixel. Scrollbars, two timers, a search box, an inline rename box and XML save and load of
 * pinned popups all work through the same fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Undomanager;
using Sumo.GUI.Charts.Popups.Commands;
using Sumo.Support.Initialization;
using Sumo.GUI.Basic.InputFields;
using Sumo.Support.Conversion;
using ProcessCodeReader;
using Sumo.GUI.Basic.Drawingboards.Commands;
using Sumo.Support.Logging;
using Sumo.GUI.Basic.ToolTips;
using Sumo.GUI.Charts.Popups;
using Sumo.SumoExport;

namespace Sumo.GUI.Basic.Drawingboards
{
    /// <summary>
    /// Class used as a visual base for plant view in SUMO. Allows embedding to any input panel for instant plant preview.
    /// </summary>
    internal class BasicDrawingBoard : UserControl
    {
        #region Private vars

        /// <summary>
        /// Current interaction state. MouseDown sets it, MouseMove dispatches on it, and MouseUp,
        /// MouseLeave, a right click or CancelState return it to DragEnum.None.
        /// </summary>
        private DragEnum _dragging;
        /// <summary>
        /// Created in Init over _table. It converts between pixel and table coordinates and holds
        /// the selected unit, pipe, connector and multi-selection used throughout this class.
        /// </summary>
        private PlantView _plantview;
        /// <summary>
        /// Table being drawn. It is null until Init runs, and Paint, ForceBoundaryFix and Resize do
        /// nothing while it is null.
        /// </summary>
        private WorkingTable _table;

        /// <summary>
        /// Determines if the unit selection rectangle is drawn
        /// </summary>
        private bool _rectselect;

        /// <summary>
        /// Floating point table position of current mouse position
        /// </summary>
        private PointF _mpos;

        /// <summary>
        /// Floating point table position of start of rectangle selection
        /// </summary>
        private PointF _mposstart;

        /// <summary>
        /// Current mouse position in real pixels
        /// </summary>
        private Point _mrealpos;

        /// <summary>
        /// Horizontal scrollbar currently connected to this drawing board
        /// </summary>
        private DyScrollBar _hscrollbar;
        /// <summary>
        /// Vertical scrollbar currently connected to this drawing board
        /// </summary>
        private DyScrollBar _vscrollbar;

        /// <summary>
        /// Set to true if we have more refreshes than one in next Paint event and want to suppress draw events
        /// </summary>
        private bool _dontrefresh;

        /// <summary>
        /// When repositioning scrollbar, this parameter is set to true so to not start recursive positioning.
        /// </summary>
        private bool _ignorescroll;

        #region IO rename temp vars

        /// <summary>
        /// Local variable used to store unit to be renamed
        /// </summary>
        private ProcUnit _renamingunit;
        /// <summary>
        /// Local variable used to store pipe to be renamed
        /// </summary>
        private Pipe _renamingpipe;

        #endregion IO rename temp vars

        #region Popups

        /// <summary>
        /// Popup opened by hovering. It is painted in pixel space at the bottom-right corner and is
        /// not in _popups until it is dragged, which pins it.
        /// </summary>
        private Popup _currentpopup;
        /// <summary>
        /// Popup grabbed by MouseDown, either the hover popup or a pinned one; MsMove_PopupMove
        /// repositions it.
        /// </summary>
        private Popup _draggingpopup;
        /// <summary>
        /// Undo command created on the first move of a popup drag and executed in MsUp_CheckPopups
        /// on release, so one whole drag becomes one undo step.
        /// </summary>
        private ICommand _commandPending;
        #endregion

        #region Selecting unit from scrollable list

        /// <summary>
        /// Local bitmap of every Pipe (and Margin of PUnits for middle point selection) drawn in a unique color on pipe layer. Used to select pipe, port and portions of pipes from board.
        /// </summary>
        private Bitmap _pipebitmap;

        /// <summary>
        /// Currently selected search index
        /// </summary>
        private int _searchindex;

        /// <summary>
        /// True if combo board item is currently changed, so search is done automatically
        /// </summary>
        private bool _ignoresearch;

        /// <summary>
        /// Unit found when searching
        /// </summary>
        private ProcUnit _foundUnit;

        /// <summary>
        /// Pipe found when searching
        /// </summary>
        private Pipe _foundPipe;

        /// <summary>
        /// Wrapper styles used while painting. The found or selected pipe's own style is stored in
        /// Inner, swapped in for one Paint call and then put back.
        /// </summary>
        private RedPipeStyle _foundPipeStyle = new RedPipeStyle("RedPipeStyle");
        private SelectedPipeStyle _selectedPipeStyle = new SelectedPipeStyle("SelectedPipeStyle");

        /// <summary>
        /// Set to true if during the loop in MouseMove() input parameters are found so we want to refresh at the end / climb to last layer / etc.
        /// </summary>
        private bool _refreshAtEnd;
        #endregion
        #endregion

        #region -- IO flags --
        /// <summary>
        /// Flag set to true if moving of units is enabled
        /// </summary>
        private bool _allowPipeConnections;

        /// <summary>
        /// Flag set to true if renaming of units is enabled
        /// </summary>
        private bool _allowRenameUnits;

        /// <summary>
        /// Used when creating pipe - stores pipe connector that should be counted as starting point of the yet to be created pipe.
        /// </summary>
        private Connector _pipeCreateStartCon;

        /// <summary>
        /// Used when creating pipe - stores the point where the dragging band of the yet to be created pipe starts.
        /// </summary>
        private PointF _pipeCreateStartPoint = PointF.Empty;
        #endregion

        /// <summary>
        /// Items of the unit context menu that are always present.
        /// </summary>
        private List<ToolStripItem> _unitMenuPersistent = new List<ToolStripItem>();

        #region --- Properties ---

        /// <summary>
        /// Read-only view of the interaction state, so callers can tell whether a drag or rename is
        /// in progress.
        /// </summary>
        public DragEnum DraggingState
        {
            // Returns the raw state field; changes happen only inside this class.
            get { return _dragging; }
        }

        #region --- Static properties ---

        /// <summary>
        /// Floating number determining when two connectors snap together when dragging one close to another
        /// </summary>
        private static float _snapdistance = 10f;
        /// <summary>
        /// Number determining some magic used when starting to drag unit - the magical number is: n / 2 * SnapDistance
        /// </summary>
        public static float SnapDistance
        {
            get { return _snapdistance; }
            // NaN is ignored so the threshold stays a number; any other value, including a
            // negative one, is stored as given.
            set { if (!float.IsNaN(value))_snapdistance = value; }
        }

        /// <summary>
        /// Pixels added to or removed from a scrollbar value on each tm_scroller tick while
        /// dragging near an edge. Below 1, the timer stops itself on its next tick.
        /// </summary>
        private static float _drawingboardmovespeed = 30f;
        public static float DrawingBoardMoveSpeed
        {
            get { return _drawingboardmovespeed; }
            // NaN is rejected in the same way as for SnapDistance.
            set { if (!float.IsNaN(value))_drawingboardmovespeed = value; }
        }

        /// <summary>
        /// Width in pixels of the band along each board edge that triggers auto-scroll in
        /// tm_scroller_Tick.
        /// </summary>
        private static float _drawingboardmovemargin = 20f;
        public static float DrawingBoardMoveMargin
        {
            get { return _drawingboardmovemargin; }
            set { if (!float.IsNaN(value))_drawingboardmovemargin = value; }
        }

        #endregion

        /// <summary>
        /// If true, no redraw is done even if requested. Used when more complex operations are run at once to make the calculations smoother
        /// </summary>
        public bool DoNotRefresh
        {
            // While true, PleaseRefresh returns without repainting; several methods set and clear
            // it around batches of changes.
            set { _dontrefresh = value; }
            get { return _dontrefresh; }
        }

        /// <summary>
        /// Plantview interface of this working table
        /// </summary>
        public PlantView PlantView
        {
            get { return _plantview; }
        }

        /// <summary>
        /// List of all Popups visible on this drawing board.
        /// </summary>
        public List<Popup> Popups
        {
            get { return _popups; }
        }

        /// <summary>
        /// Current popup that is visible by hover.
        /// </summary>
        public Popup CurrentPopup
        {
            get { return _currentpopup; }
        }

        /// <summary>
        /// When true, Paint draws a large centred DEMO text over everything else.
        /// </summary>
        public bool DemoMessage { get; set; }

        public bool AllowBasicUnitSelect { get; set; }

        public bool AllowRectangleUnitSelect { get; set; }

        /// <summary>
        /// Turns the popup system on. When false, the popup timer is not started on enter, popup
        /// hit tests return false, and pinned popups are not painted.
        /// </summary>
        public bool AllowPopupPanels { get; set; }

        /// <summary>
        /// If true, unlocked units can be moved.
        /// </summary>
        public bool AllowMoveElements { get; set; }

        /// <summary>
        /// If true, unlocked manipulators can be moved and clicked.
        /// </summary>
        public bool AllowMoveControllers { get; set; }

        /// <summary>
        /// If true, draw warnings for ports with missing pipes
        /// </summary>
        public bool WarnEmptyPorts { get; set; }
        #endregion

        #region Exports

        /// <summary>
        /// Triggers when this control demands showing a warning message.
        /// </summary>
        public Event<StringEventArgs> Warning = new Event<StringEventArgs>(true);

        /// <summary>
        /// Triggers when some parameter of the plant cannot be modified, so board prompts to go to manipulators to change that setting.
        /// </summary>
        public Event<EventArgs> PlantModifyingBlink = new Event<EventArgs>(true);

        /// <summary>
        /// Triggers when a movement command cannot be executed because it is not allowed.
        /// </summary>
        public Event<EventArgs> ElementMovementBlink = new Event<EventArgs>(true);

        /// <summary>
        /// Triggers when a click command cannot be executed because it is not allowed.
        /// </summary>
        public Event<EventArgs> ElementClickBlink = new Event<EventArgs>(true);

        /// <summary>
        /// Call this when we want to support button clicking while doubleclicking.
        /// </summary>
        public Event<StringEventArgs> ButtonClicked = new Event<StringEventArgs>(true);
        /// <summary>
        /// Clickable icon areas in pixel coordinates. They are cleared and rebuilt on every Paint,
        /// and only the script icon is registered here.
        /// </summary>
        private List<RegisteredButton> _buttons = new List<RegisteredButton>();
        /// <summary>
        /// Ticks every 500 ms while running. It is started on MouseEnter, by MsMove_None when the
        /// pointer is off the hover popup, and by MouseLeave while a hover popup exists. Every
        /// mouse move stops it.
        /// </summary>
        private Timer _popupTimer = new Timer();

        /// <summary>
        /// Used when dragging unit - we dont want to break the unit but only to move it to a different position.
        /// </summary>
        private Vector2D _dragVec = Vector2D.UnitX;

        /// <summary>
        /// Pinned popups, positioned in table coordinates and painted in list order, so the last
        /// entry is drawn on top.
        /// </summary>
        private List<Popup> _popups = new List<Popup>();
        /// <summary>
        /// Tab name passed to each new hover popup; it is updated from the tab that popup actually
        /// selects.
        /// </summary>
        string _popuptabname = "";

        /// <summary>
        /// Call this to pass a sumo file into the application
        /// </summary>
        public Event<StringEventArgs> ReceivedSumoFile = new Event<StringEventArgs>(true);
        #endregion

        /// <summary>
        /// Sets default permissions, hooks wheel, leave, move, drag-drop, textbox and timer
        /// handlers, and records the unit menu's starting items so UpdateUnitContextMenu can
        /// rebuild the menu from them.
        /// </summary>
        public BasicDrawingBoard()
            : base()
        {
            InitializeComponent();
            // Defaults: basic and rectangle selection are on, while popups and empty-port warnings
            // are off. AllowMoveElements and AllowMoveControllers stay false until the host sets
            // them.
            AllowBasicUnitSelect = true;
            AllowRectangleUnitSelect = true;
            AllowPopupPanels = false;
            WarnEmptyPorts = false;
            // Double buffering keeps full repaints from flickering, since every refresh redraws
            // the whole board.
            DoubleBuffered = true;
            MouseWheel += BasicDrawingBoard_MouseWheel;
            MouseLeave += BasicDrawingBoard_MouseLeave;
            MouseMove += BasicDrawingBoard_MouseMove;
            // Enter in the rename box commits the edit through tb_KeyPress.
            tb_rolling.TBKeyPress.RegisterPermanent(tb_KeyPress);
            _popupTimer.Tick += _popupTimer_Tick;
            // Hover popups therefore appear 500 ms after the timer starts.
            _popupTimer.Interval = 500;
            Support.Conversion.HoverFocusHelper.RegisterBreaker(tb_rolling);
            DragEnter += BasicDrawingBoard_DragEnter;
            DragDrop += BasicDrawingBoard_DragDrop;
            DemoMessage = false;
            BackColor = SumoSettings.CommonColors.Col_Back;
            // Snapshot taken before any dynamic items exist. UpdateUnitContextMenu clears cm_unit
            // and re-adds these items first.
            foreach (var item in cm_unit.Items)
            {
                _unitMenuPersistent.Add(item as ToolStripItem);
            }
        }

        /// <summary>
        /// Accepts dropped files. Every path ending in "sumo" (case-insensitive) is reported
        /// through ReceivedSumoFile, one event per file; other drag data is ignored.
        /// </summary>
        private void BasicDrawingBoard_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FileNameW"))
            {
                foreach (string path in (string[])e.Data.GetData("FileNameW"))
                {
                    if (path.ToLowerInvariant().EndsWith("sumo"))
                    {
                        // Raised once per matching path, in the order the drag source supplies
                        // them.
                        ReceivedSumoFile.Invoke(this, new StringEventArgs(path));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Move effect as soon as one dropped path ends in "sumo". Otherwise Effect is
        /// left unchanged.
        /// </summary>
        private void BasicDrawingBoard_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FileNameW"))
            {
                foreach (string path in (string[])e.Data.GetData("FileNameW"))
                {
                    if (path.ToLowerInvariant().EndsWith("sumo"))
                    {
                        e.Effect = DragDropEffects.Move;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Link this drawingboard with appropriate WorkingTable and initialize all generalized subsystems
        /// </summary>
        /// <param name="table">WorkingTable we want to draw and manipulate</param>
        public void Init(WorkingTable table)
        {
            // Precondition for almost everything else, since most handlers use _table and
            // _plantview directly.
            _table = table;
            _plantview = new PlantView(_table);
            // Each context menu item is registered with a translation key, so its text follows the
            // current language.
            LanguageSupport lang = LanguageSupport.Instance();
            lang.AddControl(mi_deleteUnit, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_DELETE");
            lang.AddControl(mi_rotateAntiClockwise, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_ROTATEANTICLOCKWISE");
            lang.AddControl(mi_rotateClockwise, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_ROTATECLOCKWISE");
            lang.AddControl(mi_renameUnit, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_RENAME");
            lang.AddControl(mi_showname, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_SHOWNAME");
            lang.AddControl(mi_cut, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_CUT");
            lang.AddControl(mi_copy, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_COPY");
            lang.AddControl(mi_hdistribute, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_HDISTRIBUTE");
            lang.AddControl(mi_vdistribute, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_VDISTRIBUTE");
            lang.AddControl(mi_beautifulize, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_BEAUTIFULIZE");
            lang.AddControl(mi_paste, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_SPACE_PASTE");
            lang.AddControl(mi_disconnectPipe, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_DISCONNECT");
            lang.AddControl(mi_disconnectPipes, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_DISCONNECT");
            lang.AddControl(mi_disconnectall, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_DISCONNECT");
            lang.AddControl(mi_portCopySV, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_COPYSTATES");
            lang.AddControl(mi_unitPasteSV, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PORT_PASTESTATES");
            lang.AddControl(mi_changePipeName, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_RENAME");
            lang.AddControl(mi_showpipename, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_PIPE_SHOWNAME");
            lang.AddControl(mi_horizontalmirror, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_HORIZONTALMIRROR");
            lang.AddControl(mi_verticalmirror, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_VERTICALMIRROR");
            lang.AddControl(mi_opencode, LanguageSupport.MenuItemText, "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_OPENCODE");
            // Undo, redo and every executed command all go to the same handler, which repaints and
            // raises selection changed.
            UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Undone);
            UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Undone);
            UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Undone);
            // The pick bitmap has the control's pixel size so screen coordinates can index it
            // directly; Resize recreates it.
            _pipebitmap = new Bitmap(Width, Height);
            // Lets the board drop popups that belong to a unit that is being deleted.
            _table.UnitBeingDeleted.RegisterPermanent(_table_UnitDeleted);
            // Zoom changes from the plant view drive cache clearing, scrollbar sync and a repaint.
            _plantview.ZoomChanged.RegisterPermanent(_table_ZoomChanged);
        }

        /// <summary>
        /// Handles a zoom change on the UI thread, re-invoking itself there when raised from
        /// another thread.
        /// </summary>
        private void _table_ZoomChanged(object sender, FloatEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => _table_ZoomChanged(sender, e)));
                return;
            }

            // Cached bitmaps were sized for the old zoom, so they are discarded.
            ImageCache.ClearImageCache();
            #region Update scroll bars in case zoom has changed

            // This guard stops BasicDrawingBoard_Scroll from writing the scrollbar values back
            // into the plant view while they are being synchronised.
            _ignorescroll = true;
            if (_hscrollbar != null)
            {
                _hscrollbar.Value = _plantview.ScrollHorizontal;
                _hscrollbar.Refresh();
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.Value = _plantview.ScrollVertical;
                _vscrollbar.Refresh();
            }
            _ignorescroll = false;
            #endregion Update scroll bars in case zoom has changed

            // The search highlight is cleared because the ring is drawn at the board centre, where
            // the found item may no longer be.
            _foundUnit = null;
            _foundPipe = null;
            // The pointer's table position depends on zoom, so it is recomputed from the last
            // pixel position.
            _mpos = _plantview.TableCoords(_mrealpos.X, _mrealpos.Y);
            ForceBoundaryFix();
            PleaseRefresh();
        }

        /// <summary>
        /// Removes the hover popup and every pinned popup owned by the unit being deleted.
        /// </summary>
        private void _table_UnitDeleted(object sender, ProcUnitArgs e)
        {
            if (_currentpopup != null && _currentpopup.OwnerUnit == e.Unit.Identifier)
            {
                _currentpopup = null;
            }
            // The command is built before _popups is replaced and is executed only when at least
            // one popup was removed.
            ICommand command = new ClosedPopupCommand(_table.Project, this);
            List<Popup> newpopups = new List<Popup>();
            foreach (var item in _popups)
            {
                if (item.OwnerUnit != e.Unit.Identifier)
                    newpopups.Add(item);
            }
            // A different count means something was removed; only then is the new list swapped in
            // and an undo step recorded.
            if (newpopups.Count != _popups.Count)
            {
                _popups = newpopups;
                UndoManager.Instance.Execute(command);
            }
        }

        /// <summary>
        /// Clears all cached data...
        /// </summary>
        public void Reset()
        {
            // Only pinned popups are cleared; the hover popup, the selection and the search state
            // are kept.
            _popups.Clear();
        }

        /// <summary>
        /// Switches plant-changing menu items, pipe connecting and controller moving on or off
        /// together. Renaming units and pipes stays enabled either way.
        /// </summary>
        public void EnablePlantModifiers(bool enable)
        {
            mi_cut.Enabled = enable;
            mi_copy.Enabled = enable;
            mi_paste.Enabled = enable;
            mi_deleteUnit.Enabled = enable;
            mi_disconnectPipe.Enabled = enable;
            mi_disconnectPipes.Enabled = enable;
            mi_disconnectall.Enabled = enable;
            // This flag also gates pipe dragging in MsDown_None_Conn and auto-connect in
            // tm_connect_Tick.
            this._allowPipeConnections = enable;
            mi_changePipeName.Enabled = true; // true, because we do not allow any modification of the plant
            mi_renameUnit.Enabled = true; // true, because we do not allow any modification of the plant
            this._allowRenameUnits = true;
            // AllowMoveControllers follows the same switch; AllowMoveElements is left as it is.
            AllowMoveControllers = enable;
        }

        /// <summary>
        /// Used when popup timer expires - when mouse was turned of the unit for a small time, we spawn appropriate popup with values.
        /// </summary>
        private void _popupTimer_Tick(object sender, EventArgs e)
        {
            // Without a loaded model, nothing happens and the timer keeps running.
            if (!_table.Project.Engine.IsModelLoaded)
            {// units are unable to show themselves without model... the results would be always zero, that is the reason why we dont show anything without model.
                return;
            }
            // The hit tests below overwrite the plant view's selected unit, so it is saved here
            // and restored at the end.
            ProcUnit seltemp = _plantview.Selected;
            Boolean refresh = false;
            // The pointer has left the board, so the hover popup is dropped and the timer stops.
            if (!_mouseHere)
            {
                refresh = _currentpopup != null;
                _currentpopup = null;
                _popupTimer.Stop();
            }
            else if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                // A new popup is built only when the hovered connector differs from the one
                // already shown, so hovering in place keeps the current popup and its tab.
                if (_currentpopup == null || _currentpopup.OwnerUnit != _plantview.SelectedConn.Owner.Identifier || _currentpopup.OwnerConn != _plantview.SelectedConn.OriginalName)
                {
                    _currentpopup = new Popup(_table.Project.Engine, _plantview.SelectedConn.Owner, _plantview.SelectedConn, _popuptabname);
                    // Stores the tab the new popup actually selected, which the next popup
                    // receives.
                    _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                    refresh = true;
                }
            }
            else if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
            {
                // A unit popup has no connector. An existing connector popup on the same unit is
                // replaced by the unit popup.
                if (_currentpopup == null || _currentpopup.OwnerUnit != _plantview.Selected.Identifier || _currentpopup.OwnerConn != null)
                {
                    _currentpopup = new Popup(_table.Project.Engine, _plantview.Selected, null, _popuptabname);
                    _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                    refresh = true;
                }
            }
            else
            {
                // Neither a connector nor a unit is under the pointer, so the pick bitmap is read
                // at the pointer's pixel to find a pipe by its ID colour.
                PointF b = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                // Points outside the bitmap are skipped, because GetPixel throws there; in that
                // case the popup is left as it is.
                if (b.X >= 0 && b.X < _pipebitmap.Width && b.Y >= 0 && b.Y < _pipebitmap.Height)
                {
                    // The pixel colour decodes to a pipe identifier; a negative or unknown value
                    // means no pipe.
                    int index = DConv.IDFromColor(_pipebitmap.GetPixel((int)b.X, (int)b.Y));
                    if (index >= 0 && _table.Pipes.ContainsKey(index))
                    {
                        // A pipe popup is opened through the pipe's Output connector, so it
                        // follows the connector popup path.
                        _plantview.SelectedConn = _table.Pipes[index].Output;
                        if (_currentpopup == null || _currentpopup.OwnerUnit != _plantview.SelectedConn.Owner.Identifier || _currentpopup.OwnerConn != _plantview.SelectedConn.OriginalName)
                        {
                            _currentpopup = new Popup(_table.Project.Engine, _plantview.SelectedConn.Owner, _plantview.SelectedConn, _popuptabname);
                            _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                            refresh = true;
                        }
                    }
                    else
                    {
                        // Empty space clears the hover popup; a repaint is needed only if one was
                        // showing.
                        refresh = _currentpopup != null;
                        _currentpopup = null;
                    }
                }

            }
            // Restores the unit selection that SelectUnit may have changed above.
            _plantview.Selected = seltemp;
            if (refresh)
            {
                PleaseRefresh();
            }
        }

        /// <summary>
        /// Call to prevent current drawingboard from refreshing while we are doing multiple massive changes... CALL StopUpdate() TO REFRESH!
        /// </summary>
        public void StartUpdate()
        {
            // PleaseRefresh is suppressed until StopUpdate or another method clears the flag.
            _dontrefresh = true;
        }

        /// <summary>
        /// Call to finish
        /// </summary>
        /// <param name="refresh">True if you want to also refresh right away</param>
        public void StopUpdate(bool refresh)
        {
            _dontrefresh = false;
            // Refresh is optional, so a caller can finish a batch and repaint later.
            if (refresh) PleaseRefresh();
        }
        #region Scrollbar routines

        /// <summary>
        /// Connects this drawing board with two scrollbars so the drawingboard will react when using mouse for zooming and scrolling and scrollbars will be initialized appropriately.
        /// </summary>
        /// <param name="hscroll">Horizontal scrollbar to use. Can be null, but then no horizontal scrollbar will be used.</param>
        /// <param name="vscroll">Vertical scrollbar to use. Can be null, but then no horizontal scrollbar will be used.</param>
        public void SetScrollBars(DyScrollBar hscroll, DyScrollBar vscroll)
        {
            // The old scrollbars are detached first so they no longer drive this board.
            if (_hscrollbar != null)
            {
                _hscrollbar.AttachedToControl = null;
                _hscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.AttachedToControl = null;
                _vscrollbar.ValueChanged.Unregister(BasicDrawingBoard_Scroll);
            }

            _hscrollbar = hscroll;
            _vscrollbar = vscroll;
            if (_hscrollbar != null)
            {
                // Each new scrollbar gets a 20-pixel small step, is attached to this board, has
                // Bounded turned off and starts at the plant view's scroll offset. WheelShift is
                // true for the horizontal bar and false for the vertical one.
                _hscrollbar.SmallChange = 20f;
                _hscrollbar.AttachedToControl = this;
                _hscrollbar.Bounded = false;
                _hscrollbar.Value = _plantview.ScrollHorizontal;
                _hscrollbar.ValueChanged.RegisterPermanent(BasicDrawingBoard_Scroll);
                _hscrollbar.WheelShift = true;
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.SmallChange = 20f;
                _vscrollbar.AttachedToControl = this;
                _vscrollbar.Bounded = false;
                _vscrollbar.Value = _plantview.ScrollVertical;
                _vscrollbar.ValueChanged.RegisterPermanent(BasicDrawingBoard_Scroll);
                _vscrollbar.WheelShift = false;
            }

            // Sets the view area and preferred range from the current plant extent.
            ForceBoundaryFix();
        }

        /// <summary>
        /// Any wheel event clears the search highlight and rectangle selection and commits an open
        /// rename. Only with Ctrl held does it zoom.
        /// </summary>
        private void BasicDrawingBoard_MouseWheel(object sender, MouseEventArgs e)
        {
            _foundUnit = null;
            _foundPipe = null;
            _rectselect = false;
            // An open rename is committed before the view changes, because the box is positioned
            // in pixels.
            if (tb_rolling.Visible) EnterOnTextBox();
            if ((ModifierKeys & Keys.Control) != 0)
            {
                // The position is taken from the wheel event, so zooming uses the current pointer.
                _mrealpos = e.Location;
                _mpos = _plantview.TableCoords(e.X, e.Y);
                switch (SumoSettings.GUISettings.ZoomType)
                {
                    // Zooms about the table point under the pointer. The new zoom is the current
                    // zoom plus Delta × ZoomStep × MouseWheelMultiplier; for example, Delta 120,
                    // step 0.001 and multiplier 1 adds 0.12.
                    case ZoomType.MousePosition:
                        _plantview.ZoomAt(_mpos.X, _mpos.Y, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;

                    // Same zoom step, but anchored at the table origin.
                    case ZoomType.TopLeftCorner:
                        _plantview.ZoomAt(0, 0, _plantview.Zoom + e.Delta * SumoSettings.GUISettings.ZoomStep * SumoSettings.GUISettings.MouseWheelMultiplier);
                        break;
                }
            }
        }

        #endregion Scrollbar routines

        /// <summary>
        /// Leaving the board cancels any drag or rectangle selection. A left-button release is
        /// simulated to finish it, any command it produced is undone and removed from redo, and the
        /// previous selection is restored.
        /// </summary>
        private void BasicDrawingBoard_MouseLeave(object sender, EventArgs e)
        {
            _mouseHere = false;
            // While the rename box is open nothing is cancelled, and the popup timer is left as it
            // is.
            if (tb_rolling.Visible) return;
            if (_dragging != DragEnum.None || _rectselect)
            {
                // The last command is remembered so that a command added by the simulated release
                // can be detected.
                ICommand lastExecutedBefore = UndoManager.Instance.GetLastExecutedInContext(null);
                var selUnits = new List<ProcUnit>(_plantview.SelectedUnits);
                var sel = _plantview.Selected;
                // Synthetic left-button release at (0,0); whatever it commits is reverted below.
                MouseEventArgs mea = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                BasicDrawingBoard_MouseUp(this, mea);
                if (UndoManager.Instance.GetLastExecutedInContext(null) != lastExecutedBefore)
                {
                    // DropRedoCommand keeps the reverted step from being redone.
                    UndoManager.Instance.Undo(null);
                    UndoManager.Instance.DropRedoCommand(null);
                }
                // Rebuilds the selection saved before the simulated release, since both MouseUp
                // and Undo can change it.
                _plantview.ClearUnitSelection();
                foreach (var u in selUnits)
                {
                    _plantview.AddUnitToSelection(u);
                }

                _plantview.Selected = sel;
                _plantview.Ev_SelectionChanged();
                // Forced to idle even for states the left release does not handle, such as a
                // middle-button pan.
                _dragging = DragEnum.None;

                PleaseRefresh();
            }

            // Restarting the timer while a hover popup exists lets its next tick, seeing
            // _mouseHere false, remove the popup.
            _popupTimer.Stop();
            if (_currentpopup != null)
                _popupTimer.Start();
        }

        /// <summary>
        /// Shared handler for Undone, Redone and Executed. It moves to the UI thread, repaints and
        /// raises selection changed.
        /// </summary>
        private void UndoManager_Undone(object sender, UndoableCommandEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => UndoManager_Undone(sender, e)));
                return;
            }

            PleaseRefresh();
            _plantview.Ev_SelectionChanged();
        }

        /// <summary>
        /// Copies both scrollbar values into the plant view. Both scrollbars must be set, since
        /// both are read.
        /// </summary>
        private void BasicDrawingBoard_Scroll(object sender, EventArgs e)
        {
            // Skipped while the board itself is writing scrollbar values.
            if (_ignorescroll) return;
            if (tb_rolling.Visible) EnterOnTextBox();
            _plantview.ScrollHorizontal = _hscrollbar.Value;
            _plantview.ScrollVertical = _vscrollbar.Value;
            // Scrolling moves the table point under the pointer, so it is recomputed from the
            // stored pixel position.
            _mpos = _plantview.TableCoords(_mrealpos.X, _mrealpos.Y);
            _foundUnit = null;
            _foundPipe = null;
            ForceBoundaryFix();
            PleaseRefresh();
        }

        /// <summary>
        /// Splits on newlines only; HasCustomScript removes carriage returns before splitting.
        /// </summary>
        char[] _splitter = "\n".ToCharArray();
        /// <summary>
        /// True when the script has at least one line that is non-empty after trimming and does not
        /// start with "#". For example, "# note\r\n\r\nx=1" returns true on "x=1", while "#a\n#b"
        /// returns false.
        /// </summary>
        private bool HasCustomScript()
        {
            string text = _table.Project.Environment.ScriptForm.GetText();
            // No script text counts as no custom script.
            if (string.IsNullOrEmpty(text)) return false;
            text = text.Replace("\r", "");
            string[] lines = text.Split(_splitter, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; ++i)
            {
                lines[i] = DConv.SafeTrim(lines[i]);
                if (!string.IsNullOrEmpty(lines[i]) && !lines[i].StartsWith("#"))//check for commented lines
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drawn at the top left during Paint when it is non-empty.
        /// </summary>
        string _debugmessage = "";

        /// <summary>
        /// Callback used when drawingboard needs to refresh/repaint itself
        /// </summary>
        private void BasicDrawingBoard_Paint(object sender, PaintEventArgs e)
        {
            // Buttons are re-registered on every paint, so hit tests always use the positions from
            // the last frame.
            _buttons.Clear();
            if (_table != null)
            {
                // Icon height in pixels, scaled by DPI. edge is the running x position of the next
                // icon in the top-left row.
                float iconWidth = 30f * Constants.DPI.DPIScale;
                float edge = iconWidth * 0.2f;
                // Five special units are laid out as a fixed icon row. Each size is divided by
                // zoom so the icon stays iconWidth pixels high on screen, and its width keeps the
                // image aspect ratio. With iconWidth 30, zoom 2 and a 60x30 image, the table size
                // is 30x15, drawn as 60x30 pixels.
                _table.EnergyCenter.Size = new SizeF(iconWidth / _plantview.Zoom * _table.EnergyCenter.Image.Size.Width / _table.EnergyCenter.Image.Size.Height, iconWidth / _plantview.Zoom);

                // The pixel point (edge, 5) is converted to table coordinates, so the unit appears
                // there whatever the scroll and zoom.
                _table.EnergyCenter.TopLeftLocation = _plantview.TableCoords(edge, 5f);
                // Rotation and mirroring are reset every frame, so the row icons always appear
                // unrotated and unmirrored.
                _table.EnergyCenter.Rotates = 0;
                _table.EnergyCenter.HorizontalMirror = false;
                _table.EnergyCenter.VerticalMirror = false;

                // Advances edge by the icon's pixel width plus a gap of 0.2 × iconWidth; for
                // iconWidth 30 and a square image, edge moves by 36.
                edge += 0.2f * iconWidth + iconWidth * _table.EnergyCenter.Image.Size.Width / _table.EnergyCenter.Image.Size.Height;

                _table.CostCenter.Size = new SizeF(iconWidth / _plantview.Zoom * _table.CostCenter.Image.Size.Width / _table.CostCenter.Image.Size.Height, iconWidth / _plantview.Zoom);

                _table.CostCenter.TopLeftLocation = _plantview.TableCoords(edge, 5f);
                _table.CostCenter.Rotates = 0;
                _table.CostCenter.HorizontalMirror = false;
                _table.CostCenter.VerticalMirror = false;

                edge += 0.2f * iconWidth + iconWidth * _table.CostCenter.Image.Size.Width / _table.CostCenter.Image.Size.Height;

                _table.Plantwide.Size = new SizeF(iconWidth / _plantview.Zoom * _table.Plantwide.Image.Size.Width / _table.Plantwide.Image.Size.Height, iconWidth / _plantview.Zoom);

                _table.Plantwide.TopLeftLocation = _plantview.TableCoords(edge, 5f);
                _table.Plantwide.Rotates = 0;
                _table.Plantwide.HorizontalMirror = false;
                _table.Plantwide.VerticalMirror = false;
                // Changed is updated only when the unit carries it as an attribute.
                if (_table.Plantwide.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                {
                    // True when the project's plantwide MD5 differs from the template's.
                    _table.Plantwide.Attributes.PULevelAttributes["Changed"].Value = _table.Project.PlantwideMD5 != Constants.Versioning.PlantwideTemplateMD5;
                }

                edge += 0.2f * iconWidth + iconWidth * _table.Plantwide.Image.Size.Width / _table.Plantwide.Image.Size.Height;

                _table.SRTUnit.Size = new SizeF(iconWidth / _plantview.Zoom * _table.SRTUnit.Image.Size.Width / _table.SRTUnit.Image.Size.Height, iconWidth / _plantview.Zoom);
                _table.SRTUnit.TopLeftLocation = _plantview.TableCoords(edge, 5f);
                _table.SRTUnit.Rotates = 0;
                _table.SRTUnit.HorizontalMirror = false;
                _table.SRTUnit.VerticalMirror = false;
                if (_table.SRTUnit.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                {
                    // Counts as changed as soon as the unit has any parameter in
                    // ParameterBySymbol.
                    _table.SRTUnit.Attributes.PULevelAttributes["Changed"].Value = _table.SRTUnit.Parameters.ParameterBySymbol.Count > 0;
                }

                edge += 0.2f * iconWidth + iconWidth * _table.SRTUnit.Image.Size.Width / _table.SRTUnit.Image.Size.Height;

                _table.FlowDepUnit.Size = new SizeF(iconWidth / _plantview.Zoom * _table.FlowDepUnit.Image.Size.Width / _table.FlowDepUnit.Image.Size.Height, iconWidth / _plantview.Zoom);
                _table.FlowDepUnit.TopLeftLocation = _plantview.TableCoords(edge, 5f);
                _table.FlowDepUnit.Rotates = 0;
                _table.FlowDepUnit.HorizontalMirror = false;
                _table.FlowDepUnit.VerticalMirror = false;
                if (_table.FlowDepUnit.Attributes.IsAttributePresent("Changed") == AttributePresent.AsAttribute)
                {
                    _table.FlowDepUnit.Attributes.PULevelAttributes["Changed"].Value = _table.FlowDepUnit.Parameters.ParameterBySymbol.Count > 0;
                }

                edge += 0.2f * iconWidth + iconWidth * _table.FlowDepUnit.Image.Size.Width / _table.FlowDepUnit.Image.Size.Height;

                // Debug text is drawn in pixel space, just right of the first icon.
                if (!string.IsNullOrEmpty(_debugmessage))
                    e.Graphics.DrawString(_debugmessage, Font, SumoSettings.CommonColors.Br_Black, 10f + iconWidth, 10f);

                // Units and pipes change the transform while painting, so the state is saved and
                // restored; the script icon after it then draws in plain pixel space.
                GraphicsState orig = e.Graphics.Save();
                paintUnitsAndPipes(e.Graphics);
                e.Graphics.Restore(orig);
                orig = e.Graphics.Save();

                // The icon variant depends on whether the script has a non-comment line. Its
                // rectangle is registered as the "Script" button, which MouseClick reports through
                // ButtonClicked.
                if (HasCustomScript())
                {
                    float ratio = ImageCache.Script_Filled.Width / (float)ImageCache.Script_Filled.Height;
                    e.Graphics.DrawImage(ImageCache.GetBitmap("ScriptOnBDBoard_Filled", ImageCache.Script_Filled, (int)(iconWidth * ratio), (int)iconWidth), edge, 5f);
                }
                else
                {
                    float ratio = ImageCache.Script_Empty.Width / (float)ImageCache.Script_Empty.Height;
                    e.Graphics.DrawImage(ImageCache.GetBitmap("ScriptOnBDBoard_Empty", ImageCache.Script_Empty, (int)(iconWidth * ratio), (int)iconWidth), edge, 5f);
                }
                // The button rectangle is in pixels, matching e.Location in MouseClick and
                // MouseDown.
                _buttons.Add(new RegisteredButton("Script", edge, 5, iconWidth, iconWidth));
                edge += iconWidth;

                // From here, the rectangle and rubber band are drawn at table coordinates × zoom,
                // shifted by the scroll offsets.
                e.Graphics.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical); // and now transform the drawing coord system to match current view position

                #region Rectangle unit selection visualization
                //Rectangle unit selection (always on top layer)
                if (_rectselect)
                {
                    // Corners are normalised so width and height are never negative, whichever way
                    // the user dragged. Start (10,5) and pointer (4,8) at zoom 2 draw at (8,10)
                    // with size 12x6.
                    e.Graphics.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection
                                           , _mpos.X < _mposstart.X ? _mpos.X * _plantview.Zoom : _mposstart.X * _plantview.Zoom
                                           , _mpos.Y < _mposstart.Y ? _mpos.Y * _plantview.Zoom : _mposstart.Y * _plantview.Zoom
                                           , Math.Abs(_mpos.X - _mposstart.X) * _plantview.Zoom
                                           , Math.Abs(_mpos.Y - _mposstart.Y) * _plantview.Zoom);
                }
                #endregion

                #region Draggin band for creation of new pipes
                //Dragging band for connections (top layer)
                if (_dragging == DragEnum.CreatePipe || _dragging == DragEnum.PipeReconnectInput || _dragging == DragEnum.PipeReconnectOutput)
                {
                    // Rubber band from the pipe's start point to the pointer while a pipe is being
                    // created or reconnected.
                    e.Graphics.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection
                        , _mpos.X * _plantview.Zoom
                        , _mpos.Y * _plantview.Zoom
                        , _pipeCreateStartPoint.X * _plantview.Zoom
                        , _pipeCreateStartPoint.Y * _plantview.Zoom);
                }
                #endregion

                // Back to pixel space for the hover popup, search ring and demo text.
                e.Graphics.Restore(orig);

                #region Draw popups
                if (AllowPopupPanels)
                {
                    // Popups show engine values, so they are drawn only when a model is loaded.
                    if (_table.Project.Engine.IsModelLoaded)
                    {
                        if (_currentpopup != null)
                            _currentpopup.Paint(e.Graphics, Width - _currentpopup.Size.Width - 4, Height - _currentpopup.Size.Height - 4);

                        // While a tooltip is visible, it is re-checked against the current cursor
                        // on every paint.
                        if (ToolTipWindow.IsVisible)
                        {
                            var mPosClient = PointToClient(System.Windows.Forms.Cursor.Position);
                            MsMove_CheckPopups(mPosClient.X, mPosClient.Y);
                        }
                    }
                }
                #endregion

                #region Search Ellipse
                // Antialiasing applies to the search ring and the demo text.
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                if (_foundUnit != null)
                {
                    // Pen width grows with zoom, so the ring keeps a constant thickness relative
                    // to the plant.
                    SumoSettings.DrawingBoardColors.ResizablePen_Search.Width = 5 * PlantView.Zoom;
                    // The radius is 0.6 of the larger unit side in pixels, drawn around the board
                    // centre where JumpToUnit puts the unit's Location. A 50x30 unit at zoom 2
                    // gets radius 60.
                    float wbig = (_foundUnit.Width > _foundUnit.Height) ? _foundUnit.Width : _foundUnit.Height;
                    wbig *= 0.6f * PlantView.Zoom;
                    e.Graphics.DrawEllipse(SumoSettings.DrawingBoardColors.ResizablePen_Search, Width / 2 - wbig, Height / 2 - wbig, 2 * wbig, 2 * wbig);
                }
                #endregion
                #region Draw Demo text
                if (DemoMessage)
                {
                    // The StringFormat and the 100-point font are created on each paint and
                    // released by using.
                    using (StringFormat sf = new StringFormat())
                    {
                        using (Font font = new Font(Font.FontFamily, 100))
                        {
                            sf.Alignment = StringAlignment.Center;
                            sf.LineAlignment = StringAlignment.Center;
                            // The text is centred over the whole control rectangle.
                            e.Graphics.DrawString("DEMO", font, SumoSettings.DrawingBoardColors.Br_Demo, new Rectangle(0, 0, Width, Height), sf);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// A pipe belongs to the layer of its later endpoint in enum order: one end must be on this
        /// layer and the other on this layer or an earlier one.
        /// </summary>
        private bool IsPipeOnLayer(Pipe w, ProcUnitType layer)
        {
            return (w.Input.Owner.Shared.MultiPU.ProcUnitType == layer && w.Output.Owner.Shared.MultiPU.ProcUnitType <= layer)
                || (w.Input.Owner.Shared.MultiPU.ProcUnitType <= layer && w.Output.Owner.Shared.MultiPU.ProcUnitType == layer);
        }

        /// <summary>
        /// Paints all units on the specified layer and takes care about warning for empty ports.
        /// </summary>
        /// <param name="gr">Graphics that we are painting with</param>
        /// <param name="layer">Layer we are painting</param>
        /// <param name="energyMode">True if in energy mode</param>
        /// <param name="grmap">Pipemap graphics (pipes and margins are drawed in different colors in this separate bitmap).</param>
        /// <param name="zoom">Current zoom of table</param>
        private void paintLayer(Graphics gr, ProcUnitType layer, bool energyMode, Graphics grmap, float zoom, bool scaletext)
        {
            // First draws every non-pipe unit of this layer, then walks all pipes.
            foreach (var unit in _table.Units.Values)
            {
                // Pipe units are drawn through their Pipe objects in the loop below.
                if (UnitPalette.Instance().IsPipeUnit(unit)) continue;
                if (unit.Shared.MultiPU.ProcUnitType == layer)
                {
                    // Only the selected unit keeps a live rotation preview angle; the angle of
                    // every other unit is reset.
                    if (unit != _plantview.Selected) unit.SpecAngles = 0;

                    unit.Paint(gr, zoom, false);
                    if (WarnEmptyPorts)
                    {
                        foreach (Connector c in unit.Connectors)
                        {
                            // Ports flagged for energy mode are skipped when energy mode is off.
                            if (c.Rule_EnergyMode && !energyMode)
                            {
                                continue;
                            }
                            // Only ports with no pipe get a warning icon.
                            if (c.Pipes.Count == 0)
                            {//port with no pipe connected...
                                // The port's offset from the unit's location, normalised by unit
                                // size, picks the side for the warning, and the larger component
                                // wins. dx 0.5 and dy 0.1 put the icon on the +X side.
                                float dx = (c.AbsPos.X - unit.Location.X) / unit.Width;
                                float dy = (c.AbsPos.Y - unit.Location.Y) / unit.Height;
                                Vector2D vec = new Vector2D();
                                if (Math.Abs(dx) > Math.Abs(dy))
                                {
                                    vec = dx > 0 ? Vector2D.UnitX : (-1f * Vector2D.UnitX);
                                }
                                else
                                {
                                    vec = dy > 0 ? Vector2D.UnitY : (-1f * Vector2D.UnitY);
                                }
                                // The icon is placed 1.2 icon widths outward from the port,
                                // centred on that point.
                                float unitsize = ImageCache.DBoardWarning.Width;
                                // With scaletext set, the position and image size are multiplied
                                // by zoom. Otherwise the image is drawn at native size at the
                                // unscaled table position.
                                if (scaletext)
                                {
                                    vec = (unitsize * 1.2f * vec + c.AbsPos) * zoom;
                                    gr.DrawImage(ImageCache.DBoardWarning, vec.X - unitsize / 2 * zoom, vec.Y - unitsize / 2 * zoom, ImageCache.DBoardWarning.Width * zoom, ImageCache.DBoardWarning.Height * zoom);
                                }
                                else
                                {
                                    vec = unitsize * 1.2f * vec + c.AbsPos;
                                    gr.DrawImage(ImageCache.DBoardWarning, vec.X - unitsize / 2, vec.Y - unitsize / 2);
                                }
                            }
                        }
                    }
                }
            }

            // Walks all pipes on every layer pass. Highlighted pipes are drawn whatever their
            // layer, while plain pipes and their pick-bitmap IDs are drawn only on their own
            // layer.
            foreach (Pipe w in _table.Pipes.Values)
            {
                bool lined = IsPipeOnLayer(w, layer);
                if (w == _foundPipe)
                {
                    // Wraps the pipe's own style in the red style and puts the original back after
                    // painting, so the pipe keeps its style.
                    var temp = w.PipeStyle;
                    _foundPipeStyle.Inner = temp;
                    w.PipeStyle = _foundPipeStyle;
                    w.Paint(gr, zoom, true);
                    // Restored immediately so the highlight never carries into later paints.
                    w.PipeStyle = temp;
                }
                else if (_plantview.IsSelected(w.Identifier))
                {
                    var temp = w.PipeStyle;
                    _selectedPipeStyle.Inner = temp;
                    w.PipeStyle = _selectedPipeStyle;
                    w.Paint(gr, zoom, true);
                    w.PipeStyle = temp;
                }
                else if (w == _plantview.SelectedPipe)
                {
                    // The hovered pipe is drawn at double width but at least 2 pixels on screen.
                    // Width 0.5 at zoom 1 becomes 1, which is then raised to 2/1 = 2.
                    float tempw = w.PipeStyle.Width;
                    w.PipeStyle.Width *= 2f;
                    if (w.PipeStyle.Width * zoom < 2f)
                    {
                        w.PipeStyle.Width = 2f / zoom;
                    }
                    w.Paint(gr, zoom, true);
                    // The original width is restored after painting.
                    w.PipeStyle.Width = tempw;
                }
                else if (lined)
                {
                    // Plain pipes are painted only in the pass for their own layer.
                    w.Paint(gr, zoom, true);
                }

                if (lined)
                {
                    // Draws the pipe's ID colour into the pick bitmap, which SelectPipeWhole,
                    // GetPipeAtPos and the popup timer read back.
                    w.PipeStyle.DrawPipeID(grmap, zoom, w, 1.2f);
                }
            }
        }

        /// <summary>
        /// Function draws all units and pipes to current Graphics.
        /// </summary>
        /// <param name="gr">Graphics we are drawing in.</param>
        private void paintUnitsAndPipes(Graphics gr)
        {
            // The pick bitmap is cleared to its zero colour each frame, so IDs from the last frame
            // do not linger.
            Graphics grmap = Graphics.FromImage(_pipebitmap);
            grmap.FillRectangle(SumoSettings.DrawingBoardColors.Br_PipeBitmapZeroed, 0, 0, _pipebitmap.Width, _pipebitmap.Height); // fill pipemap with zeroes

            float zoom = 1;
            // Both graphics are shifted by the scroll offsets, so the pick bitmap stays
            // pixel-aligned with the screen.
            gr.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical); // and now transform the drawing coord system to match current view position
            grmap.TranslateTransform(-_plantview.ScrollHorizontal, -_plantview.ScrollVertical);

            // With ScaleText set, labels are drawn through a Graphics scale transform instead of
            // multiplying coordinates by zoom.
            bool scaletext = INIManager.Instance.GetBoolean("ScaleText");
            zoom = _plantview.Zoom;
            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // No antialiasing on the pick bitmap, so edge pixels keep exact ID colours instead of
            // blends.
            grmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // Energy mode is a global table attribute; it adds the Energy layer and allows its
            // names.
            bool energyMode = _table.GetGlobalAttributeValue("Energy");
            // Highest layer whose pipe names are drawn: Energy in energy mode, Plantwide
            // otherwise.
            ProcUnitType maxLayer = energyMode ? ProcUnitType.Energy : ProcUnitType.Plantwide;

            // Label height in pixels, used to widen the selection frame of named units.
            var screenLineHeight = Constants.DPI.DefaultFontHeight;

            #region Drawing of units
            //Drawing of Units

            paintLayer(gr, ProcUnitType.Regular, energyMode, grmap, zoom, scaletext);
            // Layers are painted Regular, Plantwide, Energy (only in energy mode), then Hidden, so
            // later layers cover earlier ones.
            paintLayer(gr, ProcUnitType.Plantwide, energyMode, grmap, zoom, scaletext);
            if (energyMode)
                paintLayer(gr, ProcUnitType.Energy, energyMode, grmap, zoom, scaletext);
            paintLayer(gr, ProcUnitType.Hidden, energyMode, grmap, zoom, scaletext);
            #endregion

            // here we should restore global resolution, we need to draw labels with it
            if (scaletext)
            {
                // From here zoom is 1 and the transform does the scaling, on both the screen and
                // pick-bitmap graphics.
                zoom = 1;
                gr.ScaleTransform(_plantview.Zoom, _plantview.Zoom);
                grmap.ScaleTransform(_plantview.Zoom, _plantview.Zoom);
            }

            #region Drawing of Names
            //Drawing of Names
            foreach (Pipe p in _table.Pipes.Values)
            {
                if (p.ShowName)
                {
                    // A pipe name is skipped when either end sits on a layer above maxLayer.
                    if (p.Input.Owner.Shared.MultiPU.ProcUnitType > maxLayer || p.Output.Owner.Shared.MultiPU.ProcUnitType > maxLayer)
                    {
                        continue;
                    }
                    // The zoom passed here is 1 under ScaleText and the real zoom otherwise.
                    p.PaintName(gr, zoom, null);
                }
            }

            foreach (ProcUnit pu in _table.Units.Values)
            {
                // Pipe units are named through their Pipe above.
                if (UnitPalette.Instance().IsPipeUnit(pu)) continue;
                if (pu.ShowName)
                {
                    // Energy-layer unit names appear only in energy mode.
                    if (!energyMode && pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Energy)
                    {
                        continue;
                    }
                    // The name box is passed scaled by zoom, which is 1 when the transform scales
                    // instead.
                    pu.PaintName(gr, pu.Location.X * zoom, pu.Location.Y * zoom, pu.Size.Width * zoom, pu.Size.Height * zoom, pu.Rotates);
                }
            }

            #endregion

            #region Selection visualization
            // Selection visualization
            foreach (ProcUnit u in _plantview.SelectedUnits)
            {
                // Pipe units in the selection are shown by the pipe highlight instead of a frame.
                if (UnitPalette.Instance().IsPipeUnit(u))
                {
                    continue;
                }
                // While rotating, the selected unit shows a circle of radius |_dragVec| around its
                // location and a small marker at the drag point.
                if (_dragging == DragEnum.UnitRotate && u == _plantview.Selected)
                {
                    float length = _dragVec.Length;
                    gr.DrawEllipse(SumoSettings.DrawingBoardColors.Pen_Selection, u.Location.X - length, u.Location.Y - length, length * 2, length * 2);
                    gr.DrawEllipse(SumoSettings.DrawingBoardColors.Pen_Selection, u.Location.X + _dragVec.X - 3, u.Location.Y + _dragVec.Y - 3, 5, 5);
                }
                else if (u.ShowName)
                {
                    // Named units get corner squares and edge lines pushed out by one label
                    // height, so the frame covers the name area above and below the unit.
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 8, u.Top * zoom - screenLineHeight - 4, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 3, u.Top * zoom - screenLineHeight - 4, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 8, u.Top * zoom + u.Height * zoom + screenLineHeight + 3, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 3, u.Top * zoom + u.Height * zoom + screenLineHeight + 3, 5, 5);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom, u.Top * zoom - screenLineHeight - 2, u.Left * zoom + u.Width * zoom, u.Top * zoom - screenLineHeight - 2);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 5, u.Top * zoom - screenLineHeight + 4, u.Left * zoom - 5, u.Top * zoom + u.Height * zoom + screenLineHeight);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom, u.Top * zoom + u.Height * zoom + 5 + screenLineHeight, u.Left * zoom + u.Width * zoom, u.Top * zoom + u.Height * zoom + 5 + screenLineHeight);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 5, u.Top * zoom - screenLineHeight + 4, u.Left * zoom + u.Width * zoom + 5, u.Top * zoom + u.Height * zoom + screenLineHeight);
                }
                else
                {
                    // Unnamed units get four 5-pixel corner squares and four edge lines just
                    // outside the unit bounds.
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 8, u.Top * zoom - 4, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 3, u.Top * zoom - 4, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 8, u.Top * zoom + u.Height * zoom + 3, 5, 5);
                    gr.DrawRectangle(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 3, u.Top * zoom + u.Height * zoom + 3, 5, 5);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom, u.Top * zoom - 2, u.Left * zoom + u.Width * zoom, u.Top * zoom - 2);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom - 5, u.Top * zoom + 4, u.Left * zoom - 5, u.Top * zoom + u.Height * zoom);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom, u.Top * zoom + u.Height * zoom + 5, u.Left * zoom + u.Width * zoom, u.Top * zoom + u.Height * zoom + 5);
                    gr.DrawLine(SumoSettings.DrawingBoardColors.Pen_Selection, u.Left * zoom + u.Width * zoom + 5, u.Top * zoom + 4, u.Left * zoom + u.Width * zoom + 5, u.Top * zoom + u.Height * zoom);
                }
            }
            #endregion Selection visualization

            // Pinned popups are painted last, while the table transform is still active, at their
            // stored X and Y.
            if (AllowPopupPanels)
            {
                foreach (Popup p in _popups)
                {
                    p.Paint(gr, p.X, p.Y);
                }
            }
            // Only the Graphics is disposed; the bitmap stays for hit tests until the next paint
            // or resize.
            grmap.Dispose();
        }
        /// <summary>
        /// Set by MouseEnter and cleared by MouseLeave; the popup timer reads it.
        /// </summary>
        bool _mouseHere;
        /// <summary>
        /// Combo text captured in KeyDown and compared in KeyUp to detect a real text change.
        /// </summary>
        string _searchtext = "";

        #region MOUSE CALLBACKS //and subroutines
        /// <summary>
        /// Updates both stored pointer positions, then runs the handler for the current state and
        /// repaints once at the end if needed.
        /// </summary>
        private void BasicDrawingBoard_MouseMove(object sender, MouseEventArgs e)
        {
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);
            // Any movement stops hover timing; MsMove_None may start it again.
            _popupTimer.Stop();
            // The first move after a press on a movable unit turns the press into a move. Without
            // movement, MouseUp treats it as a click.
            if (_dragging == DragEnum.PrepareUnitMove)
                _dragging = DragEnum.UnitMove;
            // Handlers set this flag instead of repainting themselves.
            _refreshAtEnd = false;
            switch (_dragging)
            {
                case DragEnum.CreatePipe:
                case DragEnum.PipeReconnectInput:
                case DragEnum.PipeReconnectOutput:
                    MsMove_Pipe(e.X, e.Y);
                    break;
                case DragEnum.None:
                    MsMove_None(e.X, e.Y);
                    break;
                case DragEnum.UnitMove:
                    MsMove_UnitMove();
                    break;
                case DragEnum.PipePointDrag:
                    MsMove_PipeDragPoint();
                    break;
                case DragEnum.PopupMove:
                case DragEnum.PreparePopupMove:
                    MsMove_PopupMove();
                    break;
                case DragEnum.DragBoard:
                    MsMove_DragBoard(e.Location);
                    break;
                case DragEnum.UnitRotate:
                    MsMove_UnitRotate();
                    break;
                // Unit creation follows the pointer exactly like a move.
                case DragEnum.CreateUnit:
                    MsMove_UnitMove();
                    break;
                case DragEnum.PrepareUnitMoveDisabled:
                    // Dragging a unit that may not be moved only signals the host, and the drag is
                    // dropped.
                    ElementMovementBlink?.Invoke(this, EventArgs.Empty);
                    _dragging = DragEnum.None;
                    break;
            }
            // Rectangle selection repaints on every move so the frame follows the pointer.
            if (_rectselect || _refreshAtEnd)
                PleaseRefresh();
        }

        /// <summary>
        /// Moves the grabbed popup by the grab offset. A hover popup is pinned on its first move.
        /// </summary>
        private void MsMove_PopupMove()
        {
            if (_draggingpopup == null) return;
            // The undo command is created once per drag and executed on release.
            if (_commandPending == null)
            {
                _commandPending = new DraggedPopupCommand(_table.Project, this, _draggingpopup);
            }
            // Pinning: the hover popup joins _popups and stops being the hover popup.
            if (!_draggingpopup.Attached)
            {
                _draggingpopup.Attached = true;
                _popups.Add(_draggingpopup);
                _currentpopup = null;
            }
            // Position is the pointer's table point minus the offset stored at the press.
            _draggingpopup.X = _mpos.X - _dragVec.X;
            _draggingpopup.Y = _mpos.Y - _dragVec.Y;
            // On the first move, the popup is moved to the end of the list so it paints on top.
            if (_dragging == DragEnum.PreparePopupMove) //first drag - move on top
            {
                Popup temp = _draggingpopup;
                _popups.Remove(_draggingpopup);
                _popups.Add(temp);
            }
            _dragging = DragEnum.PopupMove;
            PleaseRefresh();
        }

        /// <summary>
        /// Shows or updates a tooltip for the popup entry under the pointer. Returns false only
        /// when the pointer is on the hover popup or one of its buttons; pinned popups still get
        /// tooltips but leave the result true.
        /// </summary>
        private bool MsMove_CheckPopups(float curx, float cury)
        {
            bool none = true;
            PointF mpos = new PointF(curx, cury);
            if (_currentpopup != null) //if there is a current pop up (hovering)
            {
                // Hover popup bounds are in pixels and are tested against the pixel point.
                RectangleF r = _currentpopup.LastBoundaries;
                if (r.Contains(mpos)) //if the mouse is over a popup checking whether the mouse is also over an item with a tool tip
                {
                    foreach (PopupEntry pe in _currentpopup.FullValues)
                    {
                        // Entries are matched by vertical position only, and the first row
                        // containing the pointer wins.
                        if (cury > pe.Top && cury < pe.Bottom)
                        {//Y is fine
                            // An open tooltip is updated in place instead of being shown again.
                            if (ToolTipWindow.IsVisible)
                            {
                                ToolTipWindow.UpdateToolTip($"{pe.Name} ({pe.Unit})", pe.FullValue);
                                r = _currentpopup.LastBoundaries;
                                ToolTipWindow.UpdateToolTipPosition((int)r.Left, (int)pe.Top, (int)r.Right, (int)pe.Bottom, (int)curx, (int)cury);
                            }
                            else
                            {
                                r = _currentpopup.LastBoundaries;
                                ToolTipWindow.ShowToolTip($"{pe.Name} ({pe.Unit})", pe.FullValue, (int)r.Left, (int)pe.Top, (int)r.Right, (int)pe.Bottom, (int)curx, (int)cury);
                            }
                            break;
                        }
                    }
                    none = false;
                }
                else // if it is not over the popup, see if it is over a button on the popup
                {
                    // Outside the popup body, its tab buttons also count as being on the popup.
                    foreach (RectangleF brec in _currentpopup.LastButtonBoundaries)
                    {
                        if (brec.Contains(mpos))
                        {
                            none = false;
                            break;
                        }
                    }
                }
            }
            if (!none) return false;
            // Pinned popups hold table coordinates, so the pointer is converted before testing.
            PointF tpos = _plantview.TableCoords(curx, cury); //getting the mouse's position on the table
            foreach (Popup p in Popups) //finding the popup that the mouse is over
            {

                RectangleF r = p.LastBoundaries;
                if (r.Contains(tpos))
                {
                    foreach (PopupEntry pe in p.FullValues)
                    {
                        if (tpos.Y > pe.Top && tpos.Y < pe.Bottom)
                        {
                            //Y is fine
                            if (ToolTipWindow.IsVisible)
                            {
                                ToolTipWindow.UpdateToolTip($"{pe.Name} ({pe.Unit})", pe.FullValue);
                                r = p.LastBoundaries;
                                ToolTipWindow.UpdateToolTipPosition((int)r.Left, (int)pe.Top, (int)r.Right, (int)pe.Bottom, (int)curx, (int)cury);
                            }
                            else
                            {
                                r = p.LastBoundaries;
                                ToolTipWindow.ShowToolTip($"{pe.Name} ({pe.Unit})", pe.FullValue, (int)(r.Left * _plantview.Zoom), (int)(pe.Top * _plantview.Zoom), (int)(r.Right * _plantview.Zoom), (int)(pe.Bottom * _plantview.Zoom), (int)(tpos.X * _plantview.Zoom), (int)(cury * _plantview.Zoom));
                            }
                            break;
                        }
                    }
                    // Only the first pinned popup containing the point is examined, in list order.
                    break;
                }
            }
            return none;
        }

        /// <summary>
        /// While a pipe end is being dragged, tracks the connector under the pointer. Its name
        /// appears as a tooltip when it changes, and the band repaints on every move.
        /// </summary>
        private void MsMove_Pipe(float curx, float cury)
        {
            _refreshAtEnd = true;
            // The previous connector is kept so the tooltip is shown only when the hovered
            // connector changes.
            Connector temp = _plantview.SelectedConn;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (temp != _plantview.SelectedConn)
                {
                    temp = _plantview.SelectedConn;
                    PointF realm = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                    // The tooltip hot area is a square of the connector radius around its pixel
                    // position, which is table position × zoom minus scroll.
                    float unitsize = temp.Owner.Shared.ConnectorRadius * _plantview.Zoom;
                    float scrx = _plantview.ScrollHorizontal;
                    float scry = _plantview.ScrollVertical;
                    float mposx = temp.AbsPos.X * _plantview.Zoom;
                    float mposy = temp.AbsPos.Y * _plantview.Zoom;
                    if (!AllowPopupPanels)
                    {
                        ToolTipWindow.ShowToolTip("", temp.TranslatedName, (int)(mposx - unitsize - scrx), (int)(mposy - unitsize - scry), (int)(mposx + unitsize - scrx), (int)(mposy + unitsize - scry), (int)realm.X, (int)realm.Y);
                    }
                }
            }
            else
            {
                // Off any connector, the hovered connector is cleared.
                _plantview.SelectedConn = null;
            }
        }

        /// <summary>
        /// True when popups are enabled and the point is on the hover popup (compared after
        /// conversion to pixels) or on any pinned popup (compared in table space). It keeps unit
        /// tooltips from showing behind popups.
        /// </summary>
        bool HiddenByPopup(PointF point)
        {
            if (!AllowPopupPanels) return false;

            if (_currentpopup != null)
            {
                PointF mpos = _plantview.PictureBoxCoords(point.X, point.Y);
                if (_currentpopup.LastBoundaries.Contains(mpos))
                {
                    return true;
                }
            }
            foreach (Popup p in _popups)
            {
                if (p.LastBoundaries.Contains(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Idle hover. It sets the cursor, tracks the hovered pipe and connector, shows tooltips
        /// for connectors, toolbar buttons, unit mark strips and unit bodies, and may start the
        /// popup timer.
        /// </summary>
        private void MsMove_None(float curx, float cury)
        {
            Connector temp = _plantview.SelectedConn;
            Pipe pp = _plantview.SelectedPipe;
            // Toolbar buttons are looked up with pixel coordinates.
            var button = GetRegisteredButtonAtPoint(new PointF(curx, cury));
            // A cross cursor shows over a pipe anywhere except its midpoint.
            if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null && _plantview.SelectedPipePart != PipeSelection.MidPoint)
            {
                Cursor = System.Windows.Forms.Cursors.Cross;
            }
            else if (SelectPUMargin(_mpos) != null || button != null)
            {
                // A hand cursor shows on a selected unit's rotation margin or on a toolbar button.
                Cursor = System.Windows.Forms.Cursors.Hand;
                if (button != null)
                {
                    ToolTipWindow.ShowToolTip("", button.Name, (int)button.Rec.Left, (int)button.Rec.Top, (int)button.Rec.Right, (int)button.Rec.Bottom, (int)curx, (int)cury);
                }
            }
            else
                Cursor = System.Windows.Forms.Cursors.Arrow;

            // When no pipe is hit geometrically, the pick bitmap supplies one from the pixel under
            // the pointer.
            if (_plantview.SelectedPipe == null)
            {
                _plantview.SelectedPipe = SelectPipeWhole(_mrealpos.X, _mrealpos.Y);
            }
            // A repaint is needed only when the hovered pipe changed, to add or remove its
            // highlight.
            if (pp != _plantview.SelectedPipe)
            {
                _refreshAtEnd = true;
            }

            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (temp != _plantview.SelectedConn)
                {
                    temp = _plantview.SelectedConn;
                    PointF realm = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                    float unitsize = temp.Owner.Shared.ConnectorRadius * _plantview.Zoom;
                    float scrx = _plantview.ScrollHorizontal;
                    float scry = _plantview.ScrollVertical;
                    float mposx = temp.AbsPos.X * _plantview.Zoom;
                    float mposy = temp.AbsPos.Y * _plantview.Zoom;
                    if (!AllowPopupPanels)
                    {
                        ToolTipWindow.ShowToolTip("", temp.TranslatedName, (int)(mposx - unitsize - scrx), (int)(mposy - unitsize - scry), (int)(mposx + unitsize - scrx), (int)(mposy + unitsize - scry), (int)realm.X, (int)realm.Y);
                    }
                }
            }
            else
            {
                _plantview.SelectedConn = null;
            }
            if (_plantview.SelectedConn == null)
            {// hovering over unit shows tooltip
                // With no connector under the pointer, every shown unit whose horizontal span
                // contains the pointer is checked.
                foreach (ProcUnit p in _table.Units.Values)
                {
                    if (_table.IsUnitShown(p) && _mpos.X >= p.Left && _mpos.X <= p.Left + p.Width)
                    {
                        // Control ownership decides which manipulated mark, if any, is listed.
                        var oc = p.ControlData.IsControlled();
                        // The strip 20 table units below the unit holds its marks.
                        if (_mpos.Y >= p.Top + p.Height && _mpos.Y <= p.Top + p.Height + 20f)
                        {
                            // The marks tooltip is shown only when the unit has at least one mark.
                            if (p.CustomParameters.Count > 0 || p.ShowManualMark || p.InputData.Count > 0 || oc != ControlOwnership.Unique || (p.PlantwideOwner != null && !_table.GetGlobalAttributeValue("Energy") && p.PlantwideOwner.Chart.RootElement.RequiresEnergy()))
                            {
                                // Each mark is added as ", " plus its text, and Substring(2)
                                // removes the leading separator; marks A and B build ", A, B" and
                                // show "A, B".
                                string tooltiptitle = "";
                                if (p.ShowManualMark)
                                {
                                    tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANUAL");
                                }

                                if (p.InputData.Count > 0)
                                {
                                    // Dynamic input counts as enabled if any entry is enabled.
                                    bool hasenabled = false;
                                    foreach (var id in p.InputData)
                                    {
                                        if (id.Enabled)
                                        {
                                            hasenabled = true;
                                            break;
                                        }
                                    }
                                    if (hasenabled) tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_DYNAMICINPUT");
                                    else tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_DYNAMICINPUT_DISABLED");
                                }
                                if (p.CustomParameters.Count > 0)
                                {
                                    tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_LOCALMODELPARAMS");
                                }
                                if (oc == ControlOwnership.Active)
                                {
                                    tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANIPULATED");
                                }
                                else if (oc == ControlOwnership.Owned)
                                {
                                    tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_MANIPULATED_OFF");
                                }
                                if (p.PlantwideOwner != null && !_table.GetGlobalAttributeValue("Energy") && p.PlantwideOwner.Chart.RootElement.RequiresEnergy())
                                {
                                    tooltiptitle += ", " + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MARK_ENERGYREQUIRED");
                                }
                                PointF realm = _plantview.PictureBoxCoords(_mpos.X, _mpos.Y);
                                ToolTipWindow.ShowToolTip("Marks", tooltiptitle.Substring(2), (int)(p.Left * _plantview.Zoom), (int)((p.Top + p.Height) * _plantview.Zoom), (int)((p.Left + p.Width) * _plantview.Zoom), (int)((p.Top + p.Height + 20f) * _plantview.Zoom), (int)realm.X, (int)realm.Y);
                                // Once the marks tooltip is shown, the body tooltip check for this
                                // unit is skipped.
                                continue;
                            }
                        }
                        // The body tooltip shows the unit's current tip, translated with the tip
                        // itself as fallback, unless a popup covers the point.
                        if (_mpos.Y >= p.Top && _mpos.Y <= p.Top + p.Height && !HiddenByPopup(_mpos))
                        {
                            string tip = p.GetCurrentTooltip();
                            if (!string.IsNullOrEmpty(tip))
                            {
                                ToolTipWindow.ShowToolTip(p.VisibleName, LanguageSupport.Instance().TranslateEntryWithDefault(tip, tip), -5, -5, 5, 5, 0, 0);
                            }
                        }
                    }
                }
            }

            if (AllowPopupPanels)
            {
                // The hover timer starts only when the pointer is off the hover popup and its
                // buttons.
                if (MsMove_CheckPopups(curx, cury))
                {
                    _popupTimer.Start();
                }
            }
        }

        /// <summary>
        /// Middle-button pan. Each move shifts the scrollbars by the table distance from the drag
        /// start, converted to pixels, then re-reads the pointer position.
        /// </summary>
        private void MsMove_DragBoard(Point realmousepos)
        {
            // Scrollbar changes raise BasicDrawingBoard_Scroll, so refreshing is held off and done
            // once at the end.
            _dontrefresh = true;
            if (_hscrollbar != null)
            {
                // With a drag start at x 100 and the pointer at x 110 at zoom 2, the value drops
                // by 20.
                _hscrollbar.Value -= (int)((_mpos.X - _mposstart.X) * _plantview.Zoom);
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.Value -= (int)((_mpos.Y - _mposstart.Y) * _plantview.Zoom);
            }
            // Scrolling changed the table point under the unchanged pixel position, so it is
            // re-read.
            _mpos = _plantview.TableCoords(realmousepos.X, realmousepos.Y);
            _dontrefresh = false;
            PleaseRefresh();
        }

        /// <summary>
        /// Starts or continues placing the selected unit. The board enters CreateUnit state with
        /// the grab point at the unit's centre and moves the unit to the given table point. A
        /// repeat call with the same point while already creating does nothing.
        /// </summary>
        public void MsCreate_UnitMove(PointF mousepos)
        {
            if (_plantview.Selected == null) return;
            if (_dragging != DragEnum.CreateUnit || _mpos != mousepos)
            {
                _mpos = mousepos;
                _dragging = DragEnum.CreateUnit;
                _dragVec.X = _plantview.Selected.Width / 2f;
                // Grabbing at half width and height centres the unit on the pointer.
                _dragVec.Y = _plantview.Selected.Height / 2f;
                cb_search.Hide();
                MsMove_UnitMove();
            }
        }

        /// <summary>
        /// Ends unit creation. It passes 0 to StopMoveSelectedUnits, where the end of a normal move
        /// passes 1.
        /// </summary>
        public void MsCreate_UnitDropped()
        {
            _dragging = DragEnum.None;
            _plantview.StopMoveSelectedUnits(0);
        }

        /// <summary>
        /// Updates the rotation preview. The angle between the previous drag vector and the new
        /// pointer vector is converted to degrees and subtracted from SpecAngles, and the new
        /// vector becomes the reference.
        /// </summary>
        private void MsMove_UnitRotate()
        {
            // Without move permission or a selected unit, nothing rotates.
            if (!AllowMoveElements || _plantview.Selected == null) return;

            Vector2D mvec = (Vector2D)_mpos - (Vector2D)_plantview.Selected.Location;
            // The new vector keeps the old length, so only the direction changes and the circle in
            // Paint keeps its radius.
            mvec.SetLength(_dragVec.Length);
            float angle = _dragVec.Angle(mvec);

            _plantview.Selected.SpecAngles -= angle * 180f / (float)Math.PI;
            _dragVec = mvec;
            PleaseRefresh();
        }

        /// <summary>
        /// Moves all selected units so the grab point of the selected unit follows the pointer,
        /// with snapping to pipe partners. tm_connect restarts afterwards, so auto-connect is tried
        /// once the pointer rests for its interval.
        /// </summary>
        private void MsMove_UnitMove()
        {
            // Either permission is enough here; MsDown_None_Unit already decided whether this
            // selection may move.
            if (!AllowMoveElements && !AllowMoveControllers) return;
            tm_connect.Stop();
            if (_plantview.Selected != null)
            {
                // sdx and sdy are how far the units shift left and up. Left 100, pointer x 130 and
                // grab offset 20 give newleft 110 and sdx -10, moving the units 10 to the right.
                float newleft = _mpos.X - _dragVec.X;
                float newtop = _mpos.Y - _dragVec.Y;
                float sdx = _plantview.Selected.Left - newleft;
                float sdy = _plantview.Selected.Top - newtop;

                foreach (Connector c in _plantview.Selected.Connectors)
                {
                    // Only ports with exactly one pipe snap. When the moved drag point comes
                    // within SnapDistance of the far end's drag point on an axis, the shift is set
                    // so the two align exactly.
                    if (c.Pipes.Count == 1)
                    {
                        Connector p = c.Pipes[0].OtherConnector(c);
                        // Pipes between two selected units move at both ends and need no snapping.
                        if (_plantview.SelectedUnits.Contains(p.Owner)) continue;
                        PointF pd = c.Pipes[0].GetDragPoint(c);
                        PointF od = c.Pipes[0].GetDragPoint(p);
                        // dx and dy are the port's drag point after the tentative shift.
                        float dx = pd.X - sdx;
                        float dy = pd.Y - sdy;
                        if (Math.Abs(dx - od.X) < SnapDistance)
                            sdx = pd.X - od.X;
                        if (Math.Abs(dy - od.Y) < SnapDistance)
                            sdy = pd.Y - od.Y;
                    }
                }
                // Every selected unit moves by the same offset, so the group keeps its layout.
                foreach (ProcUnit u in _plantview.SelectedUnits)
                {
                    u.Left = u.Left - sdx;
                    u.Top = u.Top - sdy;
                }
                // Marks the move as in progress in the plant view; StopMoveSelectedUnits ends it
                // on release.
                _plantview.StartMoveSelectedUnits();
                PleaseRefresh();
                tm_connect.Start();
            }
        }

        /// <summary>
        /// Drags the selected pipe's input or output point. Each axis snaps to the opposite point
        /// when it is within SnapDistance, so the pipe can be made straight.
        /// </summary>
        private void MsMove_PipeDragPoint()
        {
            // Tells the plant view which end is moving before the point changes.
            _plantview.StartPipePointMove(_plantview.SelectedPipe, _plantview.SelectedPipePart);
            if (_plantview.SelectedPipePart == PipeSelection.InputPoint)
            {
                PointF newpoint = _mpos;
                // With SnapDistance 10, an output point at x 200 and the pointer at x 195, x
                // becomes 200.
                if (Math.Abs(newpoint.X - _plantview.SelectedPipe.OutputPoint.X) < SnapDistance)
                {
                    newpoint.X = _plantview.SelectedPipe.OutputPoint.X;
                }
                if (Math.Abs(newpoint.Y - _plantview.SelectedPipe.OutputPoint.Y) < SnapDistance)
                {
                    newpoint.Y = _plantview.SelectedPipe.OutputPoint.Y;
                }

                _plantview.SelectedPipe.MoveInputPoint(newpoint);
            }
            else if (_plantview.SelectedPipePart == PipeSelection.OutputPoint)
            {
                PointF newpoint = _mpos;
                if (Math.Abs(newpoint.X - _plantview.SelectedPipe.InputPoint.X) < SnapDistance)
                {
                    newpoint.X = _plantview.SelectedPipe.InputPoint.X;
                }
                if (Math.Abs(newpoint.Y - _plantview.SelectedPipe.InputPoint.Y) < SnapDistance)
                {
                    newpoint.Y = _plantview.SelectedPipe.InputPoint.Y;
                }

                _plantview.SelectedPipe.MoveOutputPoint(newpoint);
            }
            PleaseRefresh();
        }

        /// <summary>
        /// Chooses the context menu for the selected unit. The plantwide and energy-center units
        /// get their own menus, units with identifier &gt;= 0 get the rebuilt unit menu, and any
        /// other unit gets null.
        /// </summary>
        public ContextMenuStrip UpdateUnitContextMenu()
        {
            if (_plantview.Selected == _table.Plantwide)
            {
                return cm_plantwide;
            }
            if (_plantview.Selected == _table.EnergyCenter)
            {
                // The toggle text reflects the current energy mode.
                mi_energyOnOff.Text = LanguageSupport.Instance().Translate(_table.GetGlobalAttributeValue("Energy") ? "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNENERGYOFF" : "@TR_DRAWINGBOARD_CONTEXTMENU_UNIT_TURNENERGYON");
                return cm_energy;
            }
            if (_plantview.Selected.Identifier >= 0)
            {
                // Distributing needs at least three selected units; tidying pipes needs at least
                // two.
                mi_hdistribute.Enabled = (_plantview.SelectedUnits.ToArray().Length >= 3);
                mi_vdistribute.Enabled = (_plantview.SelectedUnits.ToArray().Length >= 3);
                mi_beautifulize.Enabled = (_plantview.SelectedUnits.ToArray().Length >= 2);

                // Pasting states is offered only when the clipboard holds a copiedparams document,
                // as written by mi_portCopySV_Click.
                mi_unitPasteSV.Enabled = ClipboardWrapper.GetText(false).StartsWith("<copiedparams");
                // The menu is rebuilt on every open: the persistent items, then one submenu per
                // controlled symbol.
                cm_unit.Items.Clear();
                foreach (var item in _unitMenuPersistent)
                    cm_unit.Items.Add(item);

                foreach (var dat in _plantview.Selected.ControlData.Data)
                {
                    string symb = dat.Key;
                    // In name mode, the C++ symbol is mapped to the parameter name when known and
                    // then translated; otherwise the raw key is shown.
                    if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Name)
                    {
                        if (_plantview.Selected.Parameters.ParameterByCppSymbol.ContainsKey(dat.Key))
                        {
                            symb = _plantview.Selected.Parameters.ParameterByCppSymbol[symb].Name;
                        }
                        symb = LanguageSupport.Instance().TranslateEntryWithDefault(symb, symb);
                    }
                    var mi_all = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MANIPULATED_ITEM", symb));
                    cm_unit.Items.Add(mi_all);
                    // The "none" entry starts checked and is unchecked if any controller is
                    // active. It is added only when the symbol is not uniquely controlled.
                    var mi_none = new ToolStripMenuItem(LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_MANIPULATED_NONE"));
                    mi_none.Checked = true;
                    if (_plantview.Selected.ControlData.Owned(dat.Key) != ControlOwnership.Unique)
                    {
                        mi_none.Tag = new KeyValuePair<string, IEqMarkOwner>(dat.Key, null);
                        mi_none.Click += mi_mark_Click;
                        mi_all.DropDownItems.Add(mi_none);
                    }

                    foreach (var item in dat.Value)
                    {
                        // One entry per controller of this symbol; clicking one runs
                        // SetActiveController.
                        var m = new ToolStripMenuItem(item.GetBlameName());
                        m.Tag = new KeyValuePair<string, IEqMarkOwner>(dat.Key, item);
                        m.Click += mi_mark_Click;
                        mi_all.DropDownItems.Add(m);
                        // The active controller is checked and "none" is unchecked.
                        if (item.GetActive())
                        {
                            m.Checked = true;
                            mi_none.Checked = false;
                        }
                    }
                }

                return cm_unit;
            }

            return null;
        }

        /// <summary>
        /// Makes the chosen controller active for the symbol through an undoable command.
        /// </summary>
        void mi_mark_Click(object sender, EventArgs e)
        {
            // The tag holds the symbol and the controller to activate, which is null for "none".
            KeyValuePair<string, IEqMarkOwner> kvp = (KeyValuePair<string, IEqMarkOwner>)((ToolStripMenuItem)sender).Tag;
            UndoManager.Instance.Execute(new SetActiveController(_table.Project, _plantview.Selected, kvp.Key, kvp.Value));
        }

        /// <summary>
        /// Clickable area, registered in pixel coordinates during Paint.
        /// </summary>
        private class RegisteredButton
        {
            public string Name { get; private set; }
            public RectangleF Rec { get; private set; }
            public RegisteredButton(string name, float x, float y, float w, float h)
            {
                Rec = new RectangleF(x, y, w, h);
                Name = name;
            }
        }

        //finding the button with which the mouse has an intersection
        private RegisteredButton GetRegisteredButtonAtPoint(PointF point)
        {
            // Returns the first button containing the point. During rectangle selection, the
            // rectangle's start must also lie on that button.
            foreach (RegisteredButton r in _buttons)
            {
                if (r.Rec.Contains(point))
                {
                    if (_rectselect)
                    {//if we have an active selection, we only return the button if both points are within it.
                        PointF mstart = _plantview.PictureBoxCoords(_mposstart.X, _mposstart.Y);
                        if (!r.Rec.Contains(mstart))
                        {
                            continue;
                        }
                    }
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// A left click on a toolbar button raises ButtonClicked with its name. A right click with
        /// no interaction under way opens the menu for what is under the pointer, checking pipe,
        /// connector, unit, the pick bitmap and then empty space; during an interaction it cancels
        /// it the way MouseLeave does.
        /// </summary>
        private void BasicDrawingBoard_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (_dragging == DragEnum.None)
                {
                    // A button click also ends any rectangle selection.
                    RegisteredButton rb = GetRegisteredButtonAtPoint(e.Location);
                    if (rb != null)
                    {
                        _rectselect = false;
                        ButtonClicked.Invoke(this, new StringEventArgs(rb.Name));
                        return;
                    }
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                if (_dragging == DragEnum.None && !_rectselect)
                {
                    if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
                    {
                        cm_pipe.Show(System.Windows.Forms.Cursor.Position);
                    }
                    else if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
                    {
                        // Copying states reads from the engine, so it needs a loaded model.
                        mi_portCopySV.Enabled = _table.Project.Engine.IsModelLoaded;
                        // Disconnecting is offered only when pipe disconnecting is enabled and the
                        // port has pipes.
                        mi_disconnectPipes.Enabled = mi_disconnectPipe.Enabled && _plantview.SelectedConn.Pipes.Any();
                        cm_conn.Show(System.Windows.Forms.Cursor.Position);
                        PleaseRefresh();
                    }
                    else if (_plantview.SelectUnit(_mpos.X, _mpos.Y, true) != null)
                    {
                        // Right-clicking an unselected unit replaces the selection with it; a
                        // selected unit keeps the group, so menu actions apply to all.
                        if (!_plantview.SelectedUnits.Contains(_plantview.Selected))
                        {
                            _plantview.ClearSelectedIfNeeded();
                            _plantview.AddUnitToSelection(_plantview.Selected);
                        }
                        ContextMenuStrip cm = UpdateUnitContextMenu();
                        if (cm != null) cm.Show(System.Windows.Forms.Cursor.Position);
                        _dragging = DragEnum.None;
                        PleaseRefresh();
                    }
                    else
                    {
                        // Falls back to the pick bitmap for pipes the geometric test missed.
                        Pipe p = SelectPipeWhole(e.X, e.Y);
                        if (p != null)
                        {
                            _plantview.SelectedPipe = p;
                            cm_pipe.Show(System.Windows.Forms.Cursor.Position);
                            PleaseRefresh();
                        }
                        else if (mi_paste.Enabled)
                        {
                            // Stores the click point so mi_paste_Click can place pasted units
                            // there.
                            cm_space.Show(System.Windows.Forms.Cursor.Position);
                            _mposstart = _mpos;
                            _plantview.ClearSelectedIfNeeded();
                            PleaseRefresh();
                        }
                        else
                        {
                            // Plant editing is disabled, so the host is asked to signal it.
                            PlantModifyingBlink?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    //this is a bit tricky - we want right click to behave as if it was just left-click on the current mouse position to deselect groups and stop current interaction
                    ICommand lastExecutedBefore = UndoManager.Instance.GetLastExecutedInContext(null);
                    var selUnits = new List<ProcUnit>(_plantview.SelectedUnits);
                    var sel = _plantview.Selected;
                    // The right click is replayed as a left release at the same spot to end the
                    // interaction, and whatever that commits is reverted below.
                    MouseEventArgs mea = new MouseEventArgs(MouseButtons.Left, e.Clicks, e.X, e.Y, e.Delta);

                    BasicDrawingBoard_MouseUp(this, mea);

                    if (UndoManager.Instance.GetLastExecutedInContext(null) != lastExecutedBefore)
                    {
                        UndoManager.Instance.Undo(null);
                        UndoManager.Instance.DropRedoCommand(null);
                    }
                    _plantview.ClearUnitSelection();
                    foreach (var u in selUnits)
                    {
                        _plantview.AddUnitToSelection(u);
                    }

                    _plantview.Selected = sel;
                    _plantview.Ev_SelectionChanged();
                }
            }
        }

        /// <summary>
        /// Selects pipe (from pipemap) which is on the mouse position, returns null otherwise
        /// </summary>
        /// <returns></returns>
        public Pipe SelectPipeWhole(int x, int y)
        {
            // Points outside the bitmap return null, because GetPixel would throw.
            if (x >= _pipebitmap.Width || x < 0 || y >= _pipebitmap.Height || y < 0) return null;
            // The pixel colour decodes to a pipe identifier; a negative or unknown value means no
            // pipe.
            int index = DConv.IDFromColor(_pipebitmap.GetPixel(x, y));
            if (index >= 0 && _table.Pipes.ContainsKey(index))
            {
                return _table.Pipes[index];
            }
            return null;
        }

        /// <summary>
        /// A double click on a unit label or pipe opens the inline rename box. On the plantwide or
        /// energy unit, it raises ButtonClicked instead.
        /// </summary>
        internal void BasicDrawingBoard_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _plantview.TableCoords(e.X, e.Y);
                if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
                {//clicked on unit
                    if (_plantview.Selected == _table.Plantwide)
                    {//clicked on plantview unit
                        ButtonClicked.Invoke(this, new StringEventArgs("Plantwide"));
                        return;
                    }
                    if (_plantview.Selected == _table.EnergyCenter)
                    {//clicked on plantview unit
                        ButtonClicked.Invoke(this, new StringEventArgs("EnergyMode"));
                        return;
                    }
                    // Labels are drawn above units, so a hit above the unit's Top counts as a
                    // label hit.
                    if (_mpos.Y < _plantview.Selected.Top)//we had to hit the label as we clicked on a point above the unit
                    {
                        _dragging = DragEnum.UnitRename;
                        _renamingunit = _plantview.Selected;
                        // The box holds name and label. The third argument selects the label when
                        // labels are visible and the name otherwise.
                        ShowTextbox(_plantview.Selected.Left, _plantview.Selected.Top - tb_rolling.Height, SumoSettings.WorkingTableSettings.UnitLabelVisible ? 1 : 0, _plantview.Selected.Name, _plantview.Selected.Label);
                    }
                }
                else if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
                {//clicked on pipe
                    _dragging = DragEnum.PipeRename;
                    _renamingpipe = _plantview.SelectedPipe;
                    // The pipe rename box appears at the pipe's midpoint.
                    ShowTextbox(_plantview.SelectedPipe.MidPoint.X, _plantview.SelectedPipe.MidPoint.Y, SumoSettings.WorkingTableSettings.PipeLabelVisible ? 1 : 0, _renamingpipe.Name, _renamingpipe.Label);
                }
                PleaseRefresh();
            }
        }

        private void BasicDrawingBoard_MouseEnter(object sender, EventArgs e)
        {
            // Hover popups are timed only when popups are enabled.
            _mouseHere = true;
            if (AllowPopupPanels)
                _popupTimer.Start();
        }

        /// <summary>
        /// A left press resolves what was hit in this order: toolbar button, popup, pipe,
        /// connector, rotation margin of a selected unit, unit body. A press on empty space clears
        /// the selection and may begin a rectangle selection; a middle press starts panning.
        /// </summary>
        private void BasicDrawingBoard_MouseDown(object sender, MouseEventArgs e)
        {
            // Any press closes the search box and highlight and commits an open rename.
            cb_search.Hide();
            _foundUnit = null;
            _foundPipe = null;
            _mrealpos = e.Location;
            _mpos = _plantview.TableCoords(e.X, e.Y);
            ProcUnit origSel = _plantview.Selected;
            Pipe origPipeSel = _plantview.SelectedPipe;
            if (tb_rolling.Visible) EnterOnTextBox();

            if (e.Button == MouseButtons.Left)
            {
                Boolean enterMouseEvent = false;
                if (GetRegisteredButtonAtPoint(e.Location) != null)
                {
                    // Button presses are handled in MouseClick; returning here keeps them from
                    // starting a selection.
                    return;
                }
                if (MsDown_CheckPopups(e.Location))
                {
                    enterMouseEvent = true;
                }
                else
                {
                    // || stops at the first handler that claims the press, so the order of the
                    // calls sets the priority.
                    if (!(MsDown_None_Pipe() || MsDown_None_Conn() || MsDown_None_Selected() || MsDown_None_Unit()))
                    {
                        // Empty space: the selection is cleared if needed and the press point is
                        // stored.
                        _plantview.ClearSelectedIfNeeded();
                        if (tb_rolling.Visible)
                        {
                            if (origSel != null) EnterOnTextBox(origSel);
                            else if (origPipeSel != null) EnterOnTextBox(origPipeSel);
                        }
                        _mposstart = _mpos;
                        _plantview.Ev_SelectionChanged();
                        PleaseRefresh();
                    }
                    else
                    {
                        // A hit on a pipe, connector, margin or unit raises selection changed and
                        // blocks rectangle selection.
                        _plantview.Ev_SelectionChanged();
                        enterMouseEvent = true;
                    }
                }
                // Rectangle selection starts only on a press that started no other interaction.
                if (AllowRectangleUnitSelect && !_rectselect)
                {
                    if (_dragging == DragEnum.None && !enterMouseEvent)
                    {
                        _mposstart = _plantview.TableCoords(e.X, e.Y);
                        _rectselect = true;
                    }
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                if (_dragging == DragEnum.None)
                {
                    // The pan anchor is the table point under the pointer.
                    _dragging = DragEnum.DragBoard;
                    _mposstart = _mpos;
                }
            }
        }

        /// <summary>
        /// Returns true when the press lands on a popup or one of its tab buttons; on a popup body
        /// it also prepares a drag with the grab offset. The hover popup is tested in pixels,
        /// pinned popups in table coordinates from top to bottom.
        /// </summary>
        private bool MsDown_CheckPopups(Point mouse)
        {
            if (!AllowPopupPanels) return false;

            if (_currentpopup != null)
            {
                RectangleF r = _currentpopup.LastBoundaries;
                if (r.Contains(mouse))
                {//hit current popup
                    _dragging = DragEnum.PreparePopupMove;
                    // For the hover popup, the grab offset is taken from pixel values.
                    _dragVec.X = mouse.X - _currentpopup.X;
                    _dragVec.Y = mouse.Y - _currentpopup.Y;
                    _draggingpopup = _currentpopup;
                    return true;
                }
                foreach (RectangleF brec in _currentpopup.LastButtonBoundaries)
                {
                    if (brec.Contains(mouse))
                    {
                        return true;
                    }
                }
            }
            _mpos = _plantview.TableCoords(mouse.X, mouse.Y);
            // Reverse order tests the top-most pinned popup first, matching the paint order.
            for (int i = _popups.Count - 1; i >= 0; --i)
            {
                RectangleF r = _popups[i].LastBoundaries;
                if (r.Contains(_mpos))
                {//hit popup
                    _dragging = DragEnum.PreparePopupMove;
                    _dragVec.X = _mpos.X - _popups[i].X;
                    _dragVec.Y = _mpos.Y - _popups[i].Y;
                    _draggingpopup = _popups[i];
                    // Grabbing a pinned popup hides the hover popup.
                    _currentpopup = null;
                    return true;
                }
                foreach (RectangleF brec in _popups[i].LastButtonBoundaries)
                {
                    if (brec.Contains(_mpos))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On a connector, starts pipe work if connections are allowed. A free output starts a new
        /// pipe, a connected output reconnects that pipe's output end, and an input with one pipe
        /// reconnects its input end. Any connector hit returns true, so later handlers do not run.
        /// </summary>
        private bool MsDown_None_Conn()
        {
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                if (tb_rolling.Visible) EnterOnTextBox();
                if (_allowPipeConnections)
                {
                    // Pipe work starts with no units selected.
                    _plantview.ClearUnitSelection();
                    if (_plantview.SelectedConn.CType == ConIO.Outp)
                    {
                        if (_plantview.SelectedConn.Pipes.Count == 0)
                        {
                            _pipeCreateStartPoint = _plantview.SelectedPoint;
                            _pipeCreateStartCon = _plantview.SelectedConn;
                            _dragging = DragEnum.CreatePipe;
                        }
                        else
                        {
                            _dragging = DragEnum.PipeReconnectOutput;
                            _plantview.SelectedPipe = _plantview.SelectedConn.Pipes[0];
                            // The pipe being reconnected is hidden until release, and the band
                            // runs from the end that stays.
                            _plantview.SelectedPipe.Visible = false;
                            _plantview.SelectedPoint = new PointF(_plantview.SelectedPipe.Input.AbsPos.X, _plantview.SelectedPipe.Input.AbsPos.Y);
                            _pipeCreateStartPoint = _plantview.SelectedPoint;
                            _pipeCreateStartCon = _plantview.SelectedConn;
                        }
                    }
                    else if (_plantview.SelectedConn.Pipes.Count == 1)
                    {
                        // Inputs take part only with exactly one pipe; other inputs start nothing
                        // but still claim the press.
                        _dragging = DragEnum.PipeReconnectInput;
                        _plantview.SelectedPipe = _plantview.SelectedConn.Pipes[0];
                        _plantview.SelectedPoint = new PointF(_plantview.SelectedPipe.Output.AbsPos.X, _plantview.SelectedPipe.Output.AbsPos.Y);
                        _plantview.SelectedPipe.Visible = false;
                        _pipeCreateStartPoint = _plantview.SelectedPoint;
                        _pipeCreateStartCon = _plantview.SelectedConn;
                    }
                    PleaseRefresh();
                }

                return true;
            }
            return false;
        }
        /// <summary>
        /// On a unit body, selects the unit (keeping an existing group that contains it) and
        /// prepares a move, with the grab offset measured from the unit's top-left corner.
        /// </summary>
        private bool MsDown_None_Unit()
        {
            ProcUnit op = _plantview.Selected;
            if (_plantview.SelectUnit(_mpos.X, _mpos.Y, false) != null)
            {//clicked on unit body
                // A rename of the previously selected unit is committed first.
                if (tb_rolling.Visible)
                    EnterOnTextBox(op);
                if (!_plantview.SelectedUnits.Contains(_plantview.Selected))
                {
                    _plantview.ClearSelectedIfNeeded();
                    _plantview.AddUnitToSelection(_plantview.Selected);
                }
                _dragVec.X = _mpos.X - _plantview.Selected.Left;
                _dragVec.Y = _mpos.Y - _plantview.Selected.Top;

                // Moving is allowed whenever AllowMoveElements is set, or with
                // AllowMoveControllers and Ctrl held when every selected unit is on the plantwide
                // layer. Otherwise the press can only lead to a blink.
                if (AllowMoveElements || (AllowMoveControllers && ((ModifierKeys & Keys.Control) != 0) && _plantview.SelectedUnits.All(p => p.Shared.MultiPU.ProcUnitType == ProcUnitType.Plantwide)))
                {
                    _dragging = DragEnum.PrepareUnitMove;
                }
                else
                {
                    _dragging = DragEnum.PrepareUnitMoveDisabled;
                }
                PleaseRefresh();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Selects a pipe hit geometrically or found in the pick bitmap and makes its pipe unit the
        /// only selected unit; returns true whenever a pipe is selected afterwards. Pressing an end
        /// point also prepares an end-point drag.
        /// </summary>
        private bool MsDown_None_Pipe()
        {
            Pipe pp = _plantview.SelectedPipe;
            if (_plantview.SelectPipe(_mpos.X, _mpos.Y) != null)
            {
                if (tb_rolling.Visible)
                    EnterOnTextBox(pp);
                // Only end points start a drag; presses on other parts just select.
                if (_plantview.SelectedPipePart == PipeSelection.InputPoint || _plantview.SelectedPipePart == PipeSelection.OutputPoint)
                {
                    _dragging = DragEnum.PipePointDrag;
                }
            }
            else if (_plantview.SelectedPipe == null)
            {
                _plantview.SelectedPipe = SelectPipeWhole(_mrealpos.X, _mrealpos.Y);
            }
            if (_plantview.SelectedPipe != null)
            {
                _plantview.ClearUnitSelection();
                _plantview.AddUnitToSelection(_plantview.SelectedPipe.Identifier);
                // Pipe units share their identifier with their Pipe, so the unit is looked up by
                // the pipe's identifier.
                _plantview.Selected = _table.Units[_plantview.SelectedPipe.Identifier];
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first shown selected unit whose margin contains the point; the margin
        /// reaches 20 table units past the box, plus a label height vertically. The point must also
        /// be far enough from the unit's location (see below), and the offset is stored in _dragVec
        /// for rotating.
        /// </summary>
        private ProcUnit SelectPUMargin(PointF mpos)
        {
            foreach (ProcUnit p in _plantview.SelectedUnits)
            {
                if (_table.IsUnitShown(p) && mpos.X > p.Left - 20 && mpos.Y > p.Top - Constants.DPI.DefaultFontHeight - 20 && mpos.X < p.Left + p.Width + 20 && mpos.Y < p.Top + Constants.DPI.DefaultFontHeight + p.Height + 20)
                {//szelect selected pu's margin for rotation
                    _dragVec = (Vector2D)mpos - (Vector2D)p.Location;
                    // Compares four times the squared distance against a value built from width,
                    // height and label height, so points close to the location are rejected and
                    // only the outer band counts.
                    if (_dragVec.Length * _dragVec.Length * 4 > p.Width * p.Width + (p.Height + Constants.DPI.DefaultFontHeight) * p.Height + Constants.DPI.DefaultFontHeight)
                    {
                        return p;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A press on the margin of a selected unit with a non-negative identifier starts rotation.
        /// </summary>
        private bool MsDown_None_Selected()
        {
            ProcUnit pu = SelectPUMargin(_mpos);
            if (pu != null)
            {
                // Negative identifiers do not rotate, and the press falls through to unit
                // selection.
                if (pu.Identifier < 0)
                {
                    return false;
                }
                _dragging = DragEnum.UnitRotate;
                _plantview.Selected = pu;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finishes the current interaction according to its state. States without a case set
        /// superendmouse, which skips the boundary update. A pending rectangle selection is applied
        /// after any state.
        /// </summary>
        private void BasicDrawingBoard_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                bool superendmouse = false;
                switch (_dragging)
                {
                    case DragEnum.CreatePipe:
                        MsUp_PipeCreate();
                        break;
                    case DragEnum.PipeReconnectInput:
                        MsUp_PipeReconnectInput();
                        break;
                    case DragEnum.PipeReconnectOutput:
                        MsUp_PipeReconnectOutput();
                        break;
                    // Press and release without movement is a click: the selection is cleared if
                    // needed, and the clicked unit is selected again if nothing remains.
                    case DragEnum.PrepareUnitMove:
                        _plantview.ClearSelectedIfNeeded();
                        if (_plantview.Selected != null && _plantview.SelectedUnits.Count() == 0)
                        {
                            _plantview.AddUnitToSelection(_plantview.Selected);
                        }
                        _dragging = DragEnum.None;
                        break;
                    // The final position is applied once more at the release point before the move
                    // is committed.
                    case DragEnum.UnitMove:
                        _dragging = DragEnum.None;
                        _mrealpos = e.Location;
                        _mpos = _plantview.TableCoords(e.X, e.Y);
                        MsMove_UnitMove();
                        // Passes 1 here, where unit creation passes 0.
                        _plantview.StopMoveSelectedUnits(1);
                        break;
                    case DragEnum.PipePointDrag:
                        MsUp_PipePointDragEnd();
                        break;
                    case DragEnum.PopupMove:
                    case DragEnum.PreparePopupMove:
                        // The popup release logic also executes the pending move command.
                        MsUp_CheckPopups(e.Location);
                        _dragging = DragEnum.None;
                        break;
                    case DragEnum.UnitRotate:
                        MsUp_UnitRotate();
                        break;
                    case DragEnum.PrepareUnitMoveDisabled:
                        // A click on a unit that may not move only signals the host.
                        ElementClickBlink?.Invoke(this, EventArgs.Empty);
                        _dragging = DragEnum.None;
                        break;
                    case DragEnum.None:
                        MsUp_CheckPopups(e.Location);
                        break;
                    default:
                        superendmouse = true;
                        break;
                }

                if (_rectselect)
                {
                    // Selects the units inside the rectangle from the press point to the release
                    // point.
                    _plantview.SelectRectangle(_mpos, _mposstart);
                    _rectselect = false;
                }

                if (!superendmouse)
                {
                    ForceBoundaryFix();
                }
            }
            else if (e.Button == MouseButtons.Middle)
            {
                if (_dragging == DragEnum.DragBoard)
                {
                    _dragging = DragEnum.None;
                }
                // The end of a pan updates the scroll limits.
                ForceBoundaryFix();
            }
            // Repaints after every button release.
            PleaseRefresh();
        }

        #endregion

        /// <summary>
        /// Scrolls the drawing board so the whole plant is visible without any scaling.
        /// </summary>
        public void ZoomToPlantView()
        {
            // Refresh is held off so zooming and centring show up as one repaint.
            _dontrefresh = true;
            _foundUnit = null;
            _foundPipe = null;
            RectangleF rec = _table.GetPlantBoundaries();
            // The zoom is the smaller of the width and height ratios, so the plant fits both ways;
            // a 400x200 board and an 800x200 plant give min(0.5, 1) = 0.5.
            float dif1 = Width / rec.Width;
            float dif2 = Height / rec.Height;
            float difper = dif2 < dif1 ? dif2 : dif1;
            // Zooms about the table origin before centring.
            _plantview.ZoomAt(0, 0, difper);
            // The centre of the plant's extent becomes the board's centre.
            PointF center = new PointF(rec.Left + rec.Width * 0.5f, rec.Top + rec.Height * 0.5f);
            JumpToPoint(center);
            _dontrefresh = false;
            PleaseRefresh();
        }

        /// <summary>
        /// Recalculates viewport extents of scrollbars.
        /// </summary>
        public void ForceBoundaryFix()
        {
            if (!Visible) return;    // otherwise it crashes during startup because it's too soon

            if (_table == null)
            {
                return;
            }
            // The preferred scroll range is the plant extent padded by 10% on each side, in
            // pixels. A plant spanning 0 to 1000 at zoom 1 on a 400-pixel board gives a minimum of
            // -100 and a maximum of 1100 - 400 = 700.
            RectangleF reg = _table.GetPlantBoundaries();
            float newtop = reg.Top - reg.Height * 0.1f;
            float newleft = reg.Left - reg.Width * 0.1f;
            float newbottom = reg.Bottom + reg.Height * 0.1f;
            float newright = reg.Right + reg.Width * 0.1f;
            if (_hscrollbar != null)
            {
                // The view area is the board size times zoom.
                _hscrollbar.ViewArea = this.Width * _plantview.Zoom;
                _hscrollbar.PreferredMinimum = newleft * _plantview.Zoom;
                _hscrollbar.PreferredMaximum = newright * _plantview.Zoom - this.Width;
                _hscrollbar.Refresh();
            }
            if (_vscrollbar != null)
            {
                _vscrollbar.ViewArea = Height * _plantview.Zoom;
                _vscrollbar.PreferredMinimum = newtop * _plantview.Zoom;
                _vscrollbar.PreferredMaximum = newbottom * _plantview.Zoom - this.Height;
                _vscrollbar.Refresh();
            }
        }

        /// <summary>
        /// Handles a release over popups. It executes a pending drag command, closes a popup whose
        /// 16-pixel top-right corner was hit, switches tabs when a tab button was hit, and moves a
        /// clicked pinned popup to the top, each through an undoable command where one is used.
        /// </summary>
        private void MsUp_CheckPopups(Point mouse)
        {
            if (!AllowPopupPanels) return;
            // The pending move command runs first, so a drag is recorded even when the release
            // also hits something.
            if (_commandPending != null)
            {
                UndoManager.Instance.Execute(_commandPending); //popup moved!
                _commandPending = null;
            }

            if (_currentpopup != null)
            {
                RectangleF r = _currentpopup.LastBoundaries;
                if (r.Contains(mouse))
                {//hit current popup
                    // The close area is the 16x16 corner at the popup's top right; closing the
                    // hover popup records no undo step.
                    if (mouse.X > r.Right - 16 && mouse.Y < r.Top + 16)
                    {//hit close button on popup
                        _currentpopup = null;
                        return;
                    }
                }
                // Tab buttons on the hover popup switch tabs directly, without an undo step, and
                // the tab name is kept for later popups.
                int ind = 0;
                foreach (RectangleF brec in _currentpopup.LastButtonBoundaries)
                {
                    if (brec.Contains(mouse))
                    {
                        _currentpopup.SelectedTab = ind;
                        _popuptabname = _currentpopup.Tabs.Root.Children[_currentpopup.SelectedTab].FormattedName;
                        return;
                    }
                    ind++;
                }
            }
            _mrealpos = mouse;
            _mpos = _plantview.TableCoords(mouse.X, mouse.Y);
            // Pinned popups are tested from the top down, and only the first hit is handled.
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                bool okpop = false;

                // history marks that a group command was opened and must be finished below.
                bool history = false;
                RectangleF r = _popups[i].LastBoundaries;
                if (r.Contains(_mpos))
                {//hit popup
                    okpop = true;
                    if (_mpos.X > r.Right - 16 && _mpos.Y < r.Top + 16)
                    {//hit close button on popup
                        // The command is built before the popup is removed and executed after.
                        ICommand command = new ClosedPopupCommand(_table.Project, this);
                        _popups.RemoveAt(i);
                        UndoManager.Instance.Execute(command);
                        return;
                    }
                }
                int ind = 0;
                foreach (RectangleF brec in _popups[i].LastButtonBoundaries)
                {
                    if (brec.Contains(_mpos))
                    {
                        // A tab switch and a possible reorder are grouped into one undo step.
                        var groupc = new GroupCommand();
                        groupc.SetMessage("@TR_GUI_UNDO_SELECTPOPUPTAB");
                        UndoManager.Instance.BeginGroupCommandExecution(groupc);
                        UndoManager.Instance.Execute(new SelectPopupTabCommand(_table.Project, this, _popups[i], ind));
                        okpop = true;
                        history = true;
                        break;
                    }
                    ind++;
                }
                if (okpop)
                {
                    // Reordering is skipped after a real drag, since the first move already put
                    // the popup on top.
                    if (_dragging == DragEnum.PreparePopupMove || _dragging == DragEnum.None)
                    {
                        // A hit popup that is not already last moves to the end so it draws on
                        // top.
                        if (i < _popups.Count - 1)
                        {
                            var pop = _popups[i];
                            ICommand command = new ClosedPopupCommand(_table.Project, this);
                            _popups.RemoveAt(i);
                            _popups.Add(pop);
                            UndoManager.Instance.Execute(command);
                        }
                    }
                    if (history)
                    {
                        UndoManager.Instance.FinishGroupCommandExecution();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Commits a rotation. The preview angle is rounded to quarter turns: 100 degrees gives 1
        /// and 170 gives 2, while exactly 45 gives 0 because Math.Round rounds halves to even.
        /// Multiples of four record nothing, and the preview angle is reset either way.
        /// </summary>
        private void MsUp_UnitRotate()
        {
            if (_plantview.Selected == null)
            {
                return;
            }
            _dragging = DragEnum.None;
            int rot = (int)Math.Round(_plantview.Selected.SpecAngles / 90.0f);
            if (rot % 4 != 0)
            {
                UndoManager.Instance.Execute(new RotateUnitCommand(_table.Project, _plantview.Selected, rot));
            }
            _plantview.Selected.SpecAngles = 0;
        }

        /// <summary>
        /// Connects the start connector, which is always an output here, to the connector under the
        /// release point. A release elsewhere creates nothing.
        /// </summary>
        private void MsUp_PipeCreate()
        {
            _dragging = DragEnum.None;

            Connector c = _pipeCreateStartCon;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                _table.Connect(c, _plantview.SelectedConn, null);
            }
        }

        /// <summary>
        /// A release on a connector moves the pipe's input end there; a release elsewhere
        /// disconnects the pipe. The pipe is made visible again in both cases.
        /// </summary>
        private void MsUp_PipeReconnectInput()
        {
            _dragging = DragEnum.None;
            Connector c = _pipeCreateStartCon;
            _plantview.SelectedPipe.Visible = true;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                // c is the input connector the drag started from, so c.Pipes[0] is the pipe being
                // moved.
                _table.ChangePipeInput(c.Pipes[0], _plantview.SelectedConn);
            }
            else
            {
                // A release away from every connector removes the pipe.
                _table.Disconnect(_plantview.SelectedPipe);
                _plantview.SelectedPipe = null;
            }
        }
        /// <summary>
        /// Same as the input case, but for the pipe's output end.
        /// </summary>
        private void MsUp_PipeReconnectOutput()
        {
            _dragging = DragEnum.None;
            Connector c = _pipeCreateStartCon;
            _plantview.SelectedPipe.Visible = true;
            if (_plantview.SelectConnector(_mpos.X, _mpos.Y) != null)
            {
                _table.ChangePipeOutput(c.Pipes[0], _plantview.SelectedConn);
            }
            else
            {
                _table.Disconnect(_plantview.SelectedPipe);
                _plantview.SelectedPipe = null;
            }
        }

        /// <summary>
        /// Commits the end-point drag at the pipe's snapped point rather than the raw pointer, so
        /// the result matches what was shown.
        /// </summary>
        private void MsUp_PipePointDragEnd()
        {
            _mpos = _plantview.SelectedPipePart == PipeSelection.InputPoint ? _plantview.SelectedPipe.InputPoint : _plantview.SelectedPipe.OutputPoint;
            _plantview.StopPipePointMove(_mpos);
            _dragging = DragEnum.None;
        }

        #region Context menu

#pragma warning disable IDE1006

        /// <summary>
        /// Deletes the selection through the plant view and repaints.
        /// </summary>
        private void mi_deleteUnit_Click(object sender, EventArgs e)
        {
            _plantview.RemoveSelected();
            PleaseRefresh();
        }

        /// <summary>
        /// Builds a mirror command for each selected unit and then executes them all inside one
        /// group, so one undo reverts the whole selection. This handler passes false; the vertical
        /// variant passes true.
        /// </summary>
        public void mi_horizontalmirror_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> commands = new List<ICommand>();
            foreach (var unit in _plantview.SelectedUnits)
            {
                commands.Add(new MirrorUnitCommand(_table.Project, unit, false));
            }
            foreach (var cm in commands)
            {
                UndoManager.Instance.Execute(cm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }
        public void mi_verticalmirror_Click(object sender, EventArgs e)
        {
            // An empty selection does nothing.
            if (_plantview.SelectedUnits.Count() == 0)
                return;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> commands = new List<ICommand>();
            foreach (var unit in _plantview.SelectedUnits)
            {
                commands.Add(new MirrorUnitCommand(_table.Project, unit, true));
            }
            foreach (var cm in commands)
            {
                UndoManager.Instance.Execute(cm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Rotates each selected unit one step, passing -1 (the clockwise handler passes 1), as one
        /// undo group.
        /// </summary>
        public void mi_rotateAntiClockwise_Click(object sender, EventArgs e)
        {
            if (_plantview.SelectedUnits.Count() == 0)
                return;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> commands = new List<ICommand>();
            foreach (var unit in _plantview.SelectedUnits)
            {
                commands.Add(new RotateUnitCommand(_table.Project, unit, -1));
            }
            foreach (var cm in commands)
            {
                UndoManager.Instance.Execute(cm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Same grouping as the anticlockwise handler, with a step of 1.
        /// </summary>
        public void mi_rotateClockwise_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> commands = new List<ICommand>();
            foreach (var unit in _plantview.SelectedUnits)
            {
                commands.Add(new RotateUnitCommand(_table.Project, unit, 1));
            }
            foreach (var cm in commands)
            {
                UndoManager.Instance.Execute(cm);
            }

            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Opens the rename box at the pipe midpoint; SelectedPipe must be set.
        /// </summary>
        private void mi_changePipeName_Click(object sender, EventArgs e)
        {
            _dragging = DragEnum.PipeRename;
            _renamingpipe = _plantview.SelectedPipe;
            ShowTextbox(_plantview.SelectedPipe.MidPoint.X, _plantview.SelectedPipe.MidPoint.Y, SumoSettings.WorkingTableSettings.PipeLabelVisible ? 1 : 0, _renamingpipe.Name, _renamingpipe.Label);
        }

        private void mi_disconnectPipe_Click(object sender, EventArgs e)
        {
            _table.Disconnect(_plantview.SelectedPipe);
            PleaseRefresh();
        }

        /// <summary>
        /// Disconnects every pipe on the selected connector.
        /// </summary>
        private void mi_disconnectPipes_Click(object sender, EventArgs e)
        {
            _table.DisconnectAll(_plantview.SelectedConn);
            PleaseRefresh();
        }

        /// <summary>
        /// Rename entry point. It falls back to the first selected unit, ignores negative
        /// identifiers, and renames a pipe unit through its Pipe.
        /// </summary>
        public void mi_renameUnit_Click(object sender, EventArgs e)
        {
            if (!_allowRenameUnits)
            {
                return;
            }
            // With no primary unit but a selection, the first selected unit is renamed.
            if (_plantview.Selected == null && _plantview.SelectedUnits.Count() > 0)
            {
                _plantview.Selected = _plantview.SelectedUnits.First();
            }
            if (_plantview.Selected != null)
            {
                if (_plantview.Selected.Identifier < 0)
                {
                    return;
                }
                if (UnitPalette.Instance().IsPipeUnit(_plantview.Selected))
                {
                    // Pipe units share their identifier with their Pipe, which is then renamed.
                    _plantview.SelectedPipe = _table.Pipes[_plantview.Selected.Identifier];
                    mi_changePipeName_Click(sender, e);
                }
                else
                {
                    _dragging = DragEnum.UnitRename;
                    _renamingunit = _plantview.Selected;
                    ShowTextbox(_plantview.Selected.Left, _plantview.Selected.Top - tb_rolling.Height, SumoSettings.WorkingTableSettings.UnitLabelVisible ? 1 : 0, _plantview.Selected.Name, _plantview.Selected.Label);
                }
            }
        }

        /// <summary>
        /// Commits the open rename box to whatever is being renamed, chosen by the current state.
        /// </summary>
        public void EnterOnTextBox()
        {
            // Does nothing when no rename box is open.
            if (!tb_rolling.Visible) return;

            if (_dragging == DragEnum.UnitRename)
            {
                EnterOnTextBox(_renamingunit);
            }
            else if (_dragging == DragEnum.PipeRename)
            {
                EnterOnTextBox(_renamingpipe);
            }
            else
            {
                // Any other state shows a message, and the box is simply hidden.
                SumoMessageBox.Show("Crash-Crash-Booom! Please report to support@vendor.example how you managed to get this error so we can fix it.");
                tb_rolling.Visible = false;
            }
            PleaseRefresh();
        }

        /// <summary>
        /// Validates the name with the table. A valid name is applied through an undoable command,
        /// an unchanged name is ignored silently, and any other result raises Warning with a
        /// message key built from the result's name in upper case.
        /// </summary>
        public void ChangeUnitName(ProcUnit unit, string newname)
        {
            var resp = _table.AllowedName(newname, unit);
            if (resp == AllowedNameResult.Valid)
            {
                UndoManager.Instance.Execute(new ChangeUnitNameCommand(_table.Project, unit, newname));
            }
            else if (resp != AllowedNameResult.SameAsPrev)
            {
                Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + resp.ToString().ToUpperInvariant(), newname)));
            }

        }

        /// <summary>
        /// Applies the label (text 1) and then the name (text 0) when they differ from the unit's.
        /// It then hides the box, returns to idle and takes focus back.
        /// </summary>
        private void EnterOnTextBox(ProcUnit unit)
        {
            if (_dragging == DragEnum.UnitRename)
            {
                if (unit.Label != tb_rolling.GetText(1))
                {//label change
                    // An invalid label is reported and not applied; the name is still checked
                    // afterwards.
                    var resp = _table.AllowedLabel(tb_rolling.GetText(1), unit.Identifier);
                    if (resp == AllowedNameResult.Valid)
                    {
                        UndoManager.Instance.Execute(new ChangeUnitLabelCommand(_table.Project, unit, tb_rolling.GetText(1)));
                    }
                    else
                    {
                        Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + resp.ToString().ToUpperInvariant(), tb_rolling.GetText(1))));
                    }
                }
                if (unit.Name != tb_rolling.Texts[0])
                {
                    ChangeUnitName(unit, tb_rolling.Texts[0]);
                }
            }
            // The box closes and focus returns to the board whether or not anything was applied.
            tb_rolling.Visible = false;
            _dragging = DragEnum.None;
            PleaseRefresh();
            Select();
        }

        /// <summary>
        /// Same rules as ChangeUnitName; the command also receives the table's global model.
        /// </summary>
        public void ChangePipeName(Pipe pipe, string newname)
        {
            var resp = _table.AllowedName(newname, pipe);
            if (resp == AllowedNameResult.Valid)
            {
                UndoManager.Instance.Execute(new ChangePipeNameCommand(_table.Project, pipe, newname, _table.GlobalModel));
            }
            else if (resp != AllowedNameResult.SameAsPrev)
            {
                Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + resp.ToString().ToUpperInvariant(), newname)));
            }

        }
        /// <summary>
        /// Same steps as the unit version, applied to a pipe.
        /// </summary>
        private void EnterOnTextBox(Pipe pipe)
        {
            if (_dragging == DragEnum.PipeRename)
            {
                if (pipe.Label != tb_rolling.GetText(1))
                {
                    var resp = _table.AllowedLabel(tb_rolling.GetText(1), pipe.Identifier);
                    if (resp == AllowedNameResult.Valid)
                    {
                        UndoManager.Instance.Execute(new ChangePipeLabelCommand(_table.Project, pipe, tb_rolling.GetText(1)));
                    }
                    else
                    {
                        Warning.Invoke(this, new StringEventArgs(LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_INVALIDNAME_" + resp.ToString().ToUpperInvariant(), tb_rolling.GetText(1))));
                    }
                }
                if (pipe.Name != tb_rolling.Texts[0])
                {
                    ChangePipeName(pipe, tb_rolling.Texts[0]);
                }
            }
            tb_rolling.Visible = false;
            _dragging = DragEnum.None;
            PleaseRefresh();
            Select();
        }
        #endregion

        #region 2cent treks
        /// <summary>
        /// Places the rename box at the given table point converted to pixels, offset by the
        /// board's own Left and Top, then fills it with the texts. Does nothing while renaming is
        /// disabled.
        /// </summary>
        private void ShowTextbox(float x, float y, int curr, params string[] str)
        {
            if (_allowRenameUnits)
            {

                var tp = _plantview.PictureBoxCoords((int)x, (int)y);
                tb_rolling.Left = this.Left + (int)(tp.X);
                tb_rolling.Top = this.Top + (int)tp.Y;
                for (int i = 0; i < str.Length; ++i)
                {
                    if (string.IsNullOrEmpty(str[i]))
                        str[i] = "%¨!" + LanguageSupport.Instance().Translate("@TR_DRAWINGBOARD_GRAYINPUT_" + _dragging.ToString().ToUpperInvariant() + "_" + i);
                }
                // curr picks which text the box edits first.
                tb_rolling.ShowTexts(curr, str);
                PleaseRefresh();
            }
        }

        private void tb_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A carriage return is the Enter key; the key is marked handled after committing.
            if (e.KeyChar == '\r')
            {
                EnterOnTextBox();
                e.Handled = true;
            }
        }
        #endregion

        #region Unit Onscreen view methods
        /// <summary>
        /// Toggles visibility of units label in drawingboard.
        /// </summary>
        public void mi_showname_Click(object sender, EventArgs e)
        {
            // Toggles name visibility for the whole selection; it does nothing without a
            // selection.
            if (!_plantview.SelectedUnits.Any())
            {
                return;
            }
            // The new visibility is the opposite of the primary unit's (or the first selected
            // unit's). Units that already match get no command.
            var newvis = (_plantview.Selected == null) ? !_plantview.SelectedUnits.First().ShowName : !_plantview.Selected.ShowName;
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            List<ICommand> commands = new List<ICommand>();
            foreach (var item in _plantview.SelectedUnits)
            {
                if (item.ShowName != newvis)
                    commands.Add(new ShowUnitNameCommand(_table.Project, item, newvis));
            }
            foreach (var cm in commands)
            {
                UndoManager.Instance.Execute(cm);
            }
            UndoManager.Instance.FinishGroupCommandExecution();
            PleaseRefresh();
        }

        /// <summary>
        /// Cut is a copy followed by removal of the selection.
        /// </summary>
        private void mi_cut_Click(object sender, EventArgs e)
        {
            _plantview.ClipboardCopyUnits();
            _plantview.RemoveSelected();
            PleaseRefresh();
        }

        private void mi_copy_Click(object sender, EventArgs e)
        {
            _plantview.ClipboardCopyUnits();
        }

        /// <summary>
        /// Pastes the clipboard units and shifts them so the top-left corner of their bounding box
        /// lands on the point saved by the right click. Units whose least left is 50 and top is 20,
        /// pasted at (200,100), move by (150,80).
        /// </summary>
        private void mi_paste_Click(object sender, EventArgs e)
        {
            // Refresh is held off while units are shifted, so only the final layout is painted.
            _dontrefresh = true;
            _plantview.ClipboardPasteUnits();
            float minx = float.MaxValue;
            float miny = float.MaxValue;
            foreach (var unit in _plantview.SelectedUnits)
            {
                if (unit.Left < minx) minx = unit.Left;
                if (unit.Top < miny) miny = unit.Top;
            }
            minx = _mposstart.X - minx;
            miny = _mposstart.Y - miny;
            foreach (var unit in _plantview.SelectedUnits)
            {
                unit.Left += minx;
                unit.Top += miny;
            }
            _dontrefresh = false;

            PleaseRefresh();
        }

        #endregion

        /// <summary>
        /// Central repaint. It is skipped while _dontrefresh is set, moved to the UI thread when
        /// needed, and done synchronously.
        /// </summary>
        public void PleaseRefresh()
        {
            if (!_dontrefresh)
            {
                // Invoke blocks until the repaint on the UI thread finishes.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(() => PleaseRefresh()));
                    return;
                }

                // Refresh repaints immediately instead of only invalidating.
                Refresh();
            }
        }

        /// <summary>
        /// Auto-connect after a unit move pauses. The first pair of free ports found, one on the
        /// moving unit and one on another unit, of opposite types and within 10 pixels, is
        /// connected output to input. The 10 pixels come from a squared table distance of at most
        /// 100/zoom².
        /// </summary>
        private void tm_connect_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stops on its first tick, and only one pipe is made per pause.
            tm_connect.Stop();
            if (_dragging == DragEnum.UnitMove || _dragging == DragEnum.CreateUnit)
            {
                if (_plantview.Selected != null)
                {
                    foreach (ProcUnit p in _table.Units.Values)
                    {
                        if (p != _plantview.Selected)
                        {
                            foreach (Connector cp in p.Connectors)
                            {
                                foreach (Connector ct in _plantview.Selected.Connectors)
                                {
                                    if (cp.Pipes.Count == 0 && ct.Pipes.Count == 0 && ct.CType != cp.CType && DConv.DistanceSquared((PointF)cp.AbsPos, (PointF)ct.AbsPos) <= 100f / _plantview.Zoom / _plantview.Zoom)
                                    {
                                        // With connections disabled, the host is signalled and
                                        // nothing is connected.
                                        if (!_allowPipeConnections)
                                        {
                                            PlantModifyingBlink?.Invoke(this, EventArgs.Empty);
                                            return;
                                        }
                                        // The output port is always passed first.
                                        if (ct.CType == ConIO.Outp)
                                        {
                                            _table.Connect(ct, cp, null);
                                        }
                                        else
                                        {
                                            _table.Connect(cp, ct, null);
                                        }
                                        PleaseRefresh();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Comes here when someone clears the selection of the object, should stop text input at least, maybe do something more.
        /// </summary>
        public void SelectionCleared()
        {
            // Discards an open rename box without applying its text.
            if (tb_rolling.Visible)
            {
                tb_rolling.Visible = false;
                _dragging = DragEnum.None;
            }
        }

        /// <summary>
        /// Distributes horizontally (true) or vertically (false) as one undoable command.
        /// </summary>
        public void mi_hdistribute_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new DistributeProcUnits(_table.Project, _plantview.SelectedUnits, true));
            PleaseRefresh();
        }
        public void mi_vdistribute_Click(object sender, EventArgs e)
        {
            UndoManager.Instance.Execute(new DistributeProcUnits(_table.Project, _plantview.SelectedUnits, false));
            PleaseRefresh();
        }

        /* Timer that causes board to scroll when we are near the border.
         * Useful when working with big plant drawings when you dont want to constantly change zoom.
         */
        private void tm_scroller_Tick(object sender, EventArgs e)
        {
            // Auto-scrolls while dragging near an edge, then moves the dragged item to the new
            // table point under the pointer.
            bool modified = false;
            Point real = PointToClient(System.Windows.Forms.Cursor.Position);
            // A speed below 1 stops the timer, and nothing in this class starts it again.
            if (DrawingBoardMoveSpeed < 1)
            {
                tm_scroller.Stop();
                return;
            }
            // Auto-scroll happens only during drags and rectangle selection.
            if (_dragging == DragEnum.UnitMove || _dragging == DragEnum.CreateUnit || _dragging == DragEnum.PopupMove || _dragging == DragEnum.CreatePipe
                || _dragging == DragEnum.PipePointDrag || _dragging == DragEnum.PipeReconnectInput || _dragging == DragEnum.PipeReconnectOutput || _rectselect)
            {//only if we are dragging an unit or a popup or creating a new pipe
                // The edge bands are computed as table points. A pointer beyond the inner
                // rectangle scrolls by DrawingBoardMoveSpeed per tick; with margin 20 on a
                // 400-wide board, x above 380 scrolls right.
                PointF c1 = _plantview.TableCoords(DrawingBoardMoveMargin, DrawingBoardMoveMargin);
                PointF c2 = _plantview.TableCoords(Width - DrawingBoardMoveMargin, Height - DrawingBoardMoveMargin);
                PointF realc = _plantview.TableCoords(real.X, real.Y);
                // Scrollbar changes refresh through BasicDrawingBoard_Scroll, so refreshing is
                // held until the end.
                _dontrefresh = true;
                if (realc.X > c2.X)
                {
                    // Both scrollbars are used directly here, so both must be attached.
                    _hscrollbar.Value += (int)DrawingBoardMoveSpeed;
                    modified = true;
                }
                if (realc.Y > c2.Y)
                {
                    _vscrollbar.Value += (int)DrawingBoardMoveSpeed;
                    modified = true;
                }
                if (realc.X < c1.X)
                {
                    _hscrollbar.Value -= (int)DrawingBoardMoveSpeed;
                    modified = true;
                }
                if (realc.Y < c1.Y)
                {
                    _vscrollbar.Value -= (int)DrawingBoardMoveSpeed;
                    modified = true;
                }
                if (modified)
                {
                    _mrealpos = real;
                    _mpos = _plantview.TableCoords(real.X, real.Y);
                    // The dragged item follows the new table point; pipe creation and rectangle
                    // selection only repaint.
                    switch (_dragging)
                    {
                        case DragEnum.UnitMove:
                        case DragEnum.CreateUnit:
                            MsMove_UnitMove();
                            break;
                        case DragEnum.PipePointDrag:
                            MsMove_PipeDragPoint();
                            break;
                        case DragEnum.PopupMove:
                            MsMove_PopupMove();
                            break;
                    }
                    if (_hscrollbar != null) _hscrollbar.Refresh();
                    if (_vscrollbar != null) _vscrollbar.Refresh();
                }

                _dontrefresh = false;
            }
            if (modified)
            {
                PleaseRefresh();
            }
        }

        /// <summary>
        /// Serializes drawingboard as a XML Node into xml string.
        /// </summary>
        /// <param name="sbuilder">StringBuilder to append serialized xml node</param>
        /// <param name="tab">XML node indent</param>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            // Writes a basicdrawingboard element with one popup child per pinned popup: owning
            // unit id, connector name or "Unit", selected tab, and table position.
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "basicdrawingboard");
            sbuilder.Append(">\n");
            foreach (Popup p in _popups)
            {
                sbuilder.Append(tab);
                sbuilder.Append(tab);
                ProjectXmlHelper.StartXmlTag(sbuilder, "popup");
                ProjectXmlHelper.AddXmlParam(sbuilder, "unitid", p.OwnerUnit.ToString());
                // "Unit" marks a popup without a connector.
                ProjectXmlHelper.AddXmlParam(sbuilder, "location", (String.IsNullOrEmpty(p.OwnerConn)) ? "Unit" : p.OwnerConn);
                ProjectXmlHelper.AddXmlParam(sbuilder, "page", p.SelectedTab.ToString());
                ProjectXmlHelper.AddXmlParam(sbuilder, "top", SumoConverter.ToString(p.Y));
                ProjectXmlHelper.AddXmlParam(sbuilder, "left", SumoConverter.ToString(p.X));
                sbuilder.Append("/>\n");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "basicdrawingboard");
        }
        /// <summary>
        /// (Re)Creates popups from xml node.
        /// </summary>
        /// <param name="node">XML node describing drawingboards.</param>
        public void FromXML(XmlNode node)
        {
            // Replaces the pinned popups with those in the node. Unknown child names are skipped,
            // and a popup that throws while loading, for example for an unknown unit id, is
            // dropped without a message.
            _popups.Clear();
            foreach (XmlNode n in node.ChildNodes)
            {
                switch (n.Name)
                {
                    case "popup":
                        try
                        {
                            // A missing unitid reads as -1.
                            ProcUnit pu = _table.Units[ProjectXmlHelper.ReadParamInt(n, "unitid", -1)];
                            Connector c = pu.GetConnector(ProjectXmlHelper.ReadParamString(n, "location", "Unit"));
                            Popup p = new Popup(_table.Project.Engine, pu, c, "");
                            p.SelectedTab = ProjectXmlHelper.ReadParamInt(n, "page", 0);
                            p.Y = (float)ProjectXmlHelper.ReadParamDouble(n, "top", 0);
                            p.X = (float)ProjectXmlHelper.ReadParamDouble(n, "left", 0);
                            _popups.Add(p);
                        }
                        catch (Exception)
                        { }
                        break;
                }
            }
        }

        /// <summary>
        /// After a successful model load, each pinned popup refreshes its values from the engine;
        /// after a failed load, they are left as they are.
        /// </summary>
        public void OnModelLoaded(object sender, ModelLoadedArgs e)
        {
            if (!e.Success) return;
            foreach (Popup p in _popups)
            {
                p.UpdateFromEngine();
            }
            PleaseRefresh();
        }

        /// <summary>
        /// Recreates the pick bitmap at the new size so pixel lookups stay aligned, then updates
        /// the scroll limits. Zero sizes and an uninitialised board are skipped, and any exception
        /// is logged and reported in a message box.
        /// </summary>
        private void BasicDrawingBoard_Resize(object sender, EventArgs e)
        {
            try
            {
                if (this.Width <= 0 || this.Height <= 0 || _table == null)
                {
                    return;
                }
                if (_pipebitmap != null)
                {
                    // The old bitmap is disposed before it is replaced.
                    _pipebitmap.Dispose();
                }
                _pipebitmap = new Bitmap(this.Width, this.Height);
                ForceBoundaryFix();
                PleaseRefresh();
            }
            catch (Exception ex)
            {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@vendor.example (logs are found at View->Directories->Logs)");
            }
        }

        //toggles pipename
        private void mi_showpipename_Click(object sender, EventArgs e)
        {
            // Toggles the name directly, without an undo command.
            _plantview.SelectedPipe.ShowName = !_plantview.SelectedPipe.ShowName;
            PleaseRefresh();
        }

        /// <summary>
        /// Like SelectPipeWhole but without the bounds check, so the caller must pass a point
        /// inside the bitmap.
        /// </summary>
        public Pipe GetPipeAtPos(int x, int y)
        {
            int index = DConv.IDFromColor(_pipebitmap.GetPixel(x, y));
            if (index >= 0 && _table.Pipes.ContainsKey(index))
            {
                return _table.Pipes[index];
            }
            return null;
        }

        /// <summary>
        /// Cancels current state without changing it.
        /// </summary>
        public void CancelState()
        {
            // Drops the state without the MouseUp logic, so nothing is committed or reverted.
            _rectselect = false;
            _dragging = DragEnum.None;
        }

        /// <summary>
        /// Moves the viewport to current units position.
        /// </summary>
        /// <param name="pu">ProcUnit we want to jump to.</param>
        public void JumpToUnit(ProcUnit pu)
        {
            JumpToPoint(pu.Location);
            PleaseRefresh();
        }

        /// <summary>
        /// Moves the viewport to current pipe position.
        /// </summary>
        /// <param name="p">Pipe we want to jump to</param>
        public void JumpToPipe(Pipe p)
        {
            // Pipes are centred on their midpoint, units on their Location.
            JumpToPoint(p.MidPoint);
            PleaseRefresh();
        }

        /// <summary>
        /// Moves the viewport to the specified point.
        /// </summary>
        protected void JumpToPoint(PointF center)
        {
            // Scrolls so that center lands at the board's middle. The table distance from the
            // current middle is converted to pixels and subtracted from the offsets: middle x 300,
            // target 200 at zoom 2 lowers the horizontal offset by 200. Both scrollbars are then
            // set under _ignorescroll, so both must exist.
            PointF mp = _plantview.TableCoords(Width * 0.5f, Height * 0.5f);
            _plantview.ScrollHorizontal -= (int)((mp.X - center.X) * _plantview.Zoom);
            _plantview.ScrollVertical -= (int)((mp.Y - center.Y) * _plantview.Zoom);
            _ignorescroll = true;
            _hscrollbar.Value = _plantview.ScrollHorizontal;
            _vscrollbar.Value = _plantview.ScrollVertical;
            _ignorescroll = false;
            // Also clears _dontrefresh, so an earlier StartUpdate ends here.
            _dontrefresh = false;
        }

        #region Search button

        #region Openable search box
        /// <summary>
        /// The first click opens the search box with every name listed; later clicks jump to the
        /// next listed entry.
        /// </summary>
        private void pb_seach_MouseClick(object sender, MouseEventArgs e)
        {
            if (cb_search.Visible)
            {
                SearchNext();
            }
            else
            {
                _foundUnit = null;
                _foundPipe = null;
                cb_search.Text = "";
                SearchFilter("");
                cb_search.Visible = true;
                cb_search.Focus();
            }
        }
        #endregion Openable search box

        /// <summary>
        /// Opens the search box with every name listed, as the first icon click does.
        /// </summary>
        public void ActivateSearchField()
        {
            _foundUnit = null;
            _foundPipe = null;
            cb_search.Text = "";
            SearchFilter("");
            cb_search.Visible = true;
            cb_search.Focus();
        }

        /// <summary>
        /// Searches for visible name in drawingboard units and pipes and tries to focus it in the middle
        /// </summary>
        /// <param name="text">Text to search by</param>
        private void SearchFor(string text)
        {
            // Case-insensitive exact match on visible names. Units are searched before pipes,
            // including pipe units, and the first match is highlighted and centred.
            string search = text.ToLowerInvariant();
            _foundUnit = null;
            _foundPipe = null;
            foreach (var pu in _table.Units.Values)
            {
                if (pu.VisibleName.ToLowerInvariant() == search)
                {
                    _foundUnit = pu;
                    JumpToUnit(pu);
                    return;
                }
            }
            foreach (var pi in _table.Pipes.Values)
            {
                if (pi.VisibleName.ToLowerInvariant() == search)
                {
                    _foundPipe = pi;
                    JumpToPipe(pi);
                    return;
                }
            }
        }
        /// <summary>
        /// Search for visible name in units and pipes from the current search index.
        /// </summary>
        private void SearchNext()
        {
            // Jumps to the entry at _searchindex in the list, wrapping to 0 past the end, and
            // advances the index after a match. The entry text is matched exactly against non-pipe
            // unit names first, then pipe names.
            _foundUnit = null;
            _foundPipe = null;
            // An empty list shows a message and leaves nothing highlighted.
            if (cb_search.Items.Count < 1)
            {
                SumoMessageBox.Show("no unit with this name");
                return;
            }
            if (_searchindex >= cb_search.Items.Count)
            {
                _searchindex = 0;
            }
            string search = cb_search.Items[_searchindex].ToString().ToLowerInvariant();
            foreach (ProcUnit pu in _table.Units.Values)
            {

                if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.VisibleName.ToLowerInvariant() == search)
                {
                    _foundUnit = pu;
                    JumpToUnit(pu);
                    _searchindex++;
                    return;
                }
            }
            foreach (var pi in _table.Pipes.Values)
            {
                if (pi.VisibleName.ToLowerInvariant() == search)
                {
                    _foundPipe = pi;
                    JumpToPipe(pi);
                    _searchindex++;
                    return;
                }
            }
        }
        /// <summary>
        /// Updates the internal box with all matching visible names from pipes and units.
        /// </summary>
        /// <param name="text">Pattern to search for.</param>
        private void SearchFilter(string text)
        {
            // Rebuilds the list: every name when the text is empty, otherwise names containing the
            // text, case-insensitively. The index resets, and because cb_search is sorted the list
            // is alphabetical.
            _searchindex = 0;
            cb_search.Items.Clear();
            if (string.IsNullOrEmpty(text))
            {
                foreach (var pu in _table.Units.Values)
                {
                    if (!UnitPalette.Instance().IsPipeUnit(pu))
                    {
                        // Pipe units are left out here because their pipes are listed below.
                        cb_search.Items.Add(pu.VisibleName);
                    }
                }
                foreach (Pipe pi in _table.Pipes.Values)
                {
                    cb_search.Items.Add(pi.VisibleName);
                }
            }
            else
            {
                text = text.ToLowerInvariant();
                foreach (ProcUnit pu in _table.Units.Values)
                {
                    if (!UnitPalette.Instance().IsPipeUnit(pu) && pu.VisibleName.ToLowerInvariant().Contains(text))
                    {
                        cb_search.Items.Add(pu.VisibleName);
                    }
                }
                foreach (var pi in _table.Pipes.Values)
                {
                    if (pi.VisibleName.ToLowerInvariant().Contains(text))
                    {
                        cb_search.Items.Add(pi.VisibleName);
                    }
                }
            }
        }

        /// <summary>
        /// Picking a list entry jumps to it. _ignoresearch blocks re-entry and the index changes
        /// KeyUp and DropDown make themselves.
        /// </summary>
        private void cb_search_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ignoresearch) return;
            // Index -1 from clearing is ignored.
            if (cb_search.SelectedIndex >= 0)
            {
                _ignoresearch = true;
                SearchFor(cb_search.Text);
                _ignoresearch = false;
            }
        }

        /// <summary>
        /// When typing changed the text, the list is filtered again. Text, caret and selection are
        /// restored, because clearing the items and the index would otherwise change them.
        /// </summary>
        private void cb_search_KeyUp(object sender, KeyEventArgs e)
        {
            if (_searchtext != cb_search.Text)
            {
                _ignoresearch = true;
                cb_search.DroppedDown = false;
                string trst = cb_search.Text;
                int begin = cb_search.SelectionStart;
                int len = cb_search.SelectionLength;
                SearchFilter(cb_search.Text);
                // No entry stays selected while typing.
                cb_search.SelectedIndex = -1;
                cb_search.Text = trst;
                cb_search.SelectionStart = begin;
                cb_search.SelectionLength = len;
                _ignoresearch = false;
            }
        }

        /// <summary>
        /// Opening the list clears the selected index, so picking the same entry again still raises
        /// SelectedIndexChanged.
        /// </summary>
        private void cb_search_DropDown(object sender, EventArgs e)
        {
            _ignoresearch = true;
            cb_search.SelectedIndex = -1;
            _ignoresearch = false;
        }
        #endregion

        /// <summary>
        /// Copies the state variable values of the selected port to the clipboard as a copiedparams
        /// XML document. Each symbol expanded from "SV" is mapped to its engine name for this port
        /// and included only if the engine knows it with Type 0.
        /// </summary>
        private void mi_portCopySV_Click(object sender, EventArgs e)
        {
            if (!_table.Project.Engine.IsModelLoaded)
            {
                return;
            }
            Connector c = _plantview.SelectedConn;
            string script = "SV";
            var stateVariables = _table.Project.Environment.UnitExpander.ExpandExpression(script, _table, null);
            IStringBuilder sbuilder = new StringBuilderWrap();
            ProjectXmlHelper.StartXmlTag(sbuilder, "copiedparams");
            sbuilder.Append(">\n");
            foreach (var scode in stateVariables)
            {
                string par = scode.GetProperty("Symbol");
                // par keeps the port-independent symbol written to the XML, so pasting can apply
                // it to other units.
                string symb = HumanToAsciiConversion.SumoName(c, par, false);

                if (_table.Project.Engine.Variables.ContainsKey(symb) && _table.Project.Engine.Variables[symb].Type == 0)
                {
                    // The value is read from the engine core as a string and copied into the XML
                    // unchanged.
                    string val = _table.Project.Engine.Core.CSumo_Var_Get(symb);
                    ProjectXmlHelper.StartXmlTag("  ", sbuilder, "parameter");
                    ProjectXmlHelper.AddXmlParam(sbuilder, "symbol", par);
                    ProjectXmlHelper.AddXmlParam(sbuilder, "value", val);
                    sbuilder.Append("/>\n");
                }
            }
            ProjectXmlHelper.CloseXmlTag(sbuilder, "copiedparams");
            ClipboardWrapper.SetText(sbuilder.ToString());
        }

        /// <summary>
        /// Reads copiedparams XML from the clipboard and sets each value on every selected unit
        /// that has the symbol, or the symbol with "_0" appended, skipping array parameters. All
        /// changes form one undo group, and after a parse error the commands collected so far are
        /// still applied.
        /// </summary>
        private void mi_unitPasteSV_Click(object sender, EventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            // No resolver is set, so loading the clipboard XML does not fetch external resources.
            doc.XmlResolver = null;
            string str = ClipboardWrapper.GetText(true);
            // Any clipboard text not starting with the copiedparams tag is ignored.
            if (!str.StartsWith("<copiedparams"))
            {
                return;
            }
            List<ICommand> commands = new List<ICommand>();
            try
            {
                #region Obtain values from clipboard
                doc.LoadXml(str);
                foreach (XmlNode n in doc.ChildNodes[0].ChildNodes)
                {
                    string symb = ProjectXmlHelper.ReadParamString(n, "symbol", "");
                    // A missing value defaults to NaN and is skipped.
                    double val = ProjectXmlHelper.ReadParamDouble(n, "value", double.NaN);
                    if (!double.IsNaN(val))
                    {
                        foreach (ProcUnit selu in _plantview.SelectedUnits)
                        {
                            Parameter param = null;
                            if (selu.Parameters.ParameterBySymbol.ContainsKey(symb))
                            {
                                param = selu.Parameters.ParameterBySymbol[symb];
                            }
                            else if (selu.Parameters.ParameterBySymbol.ContainsKey(symb + "_0"))
                            {
                                param = selu.Parameters.ParameterBySymbol[symb + "_0"];
                            }
                            if (param != null)
                            {
                                // Only parameters without array rules are changed.
                                if (param.Rule_Array.Count == 0)
                                {
                                    commands.Add(new ChangeSetParameterValueCommand(_table.Project, param, val,_table.Project.Environment.InputConstants.stv_parameters,_table.Project.Engine));
                                }
                            }
                        }
                    }
                }
                #endregion
            } catch (Exception ex)
            {
                SumoLogger.LogException(ex);
            }

            if (commands.Count > 0)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (ICommand cm in commands)
                {
                    UndoManager.Instance.Execute(cm);
                }
                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }

        /// <summary>
        /// Disconnects every pipe of every selected unit, calling DisconnectAll on each port until
        /// no pipes remain, then executes a NameManipulatingGroupCommand.
        /// </summary>
        private void mi_disconnectall_Click(object sender, EventArgs e)
        {
            GroupCommand command = new NameManipulatingGroupCommand();
            foreach (ProcUnit u in _plantview.SelectedUnits)
            {
                foreach (Connector c in u.Connectors)
                {
                    while (c.Pipes.Count > 0)
                    {
                        _table.DisconnectAll(c);
                    }
                }
            }
            UndoManager.Instance.Execute(command);
        }

        internal void mi_beautifulize_Click(object sender, EventArgs e)
        {
            _plantview.BeautifulizePipes();
            PleaseRefresh();
        }

        /// <summary>
        /// Only the plantwide unit reacts; it is reported as "Plantwide" through ButtonClicked.
        /// </summary>
        private void mi_opencode_Click(object sender, EventArgs e)
        {
            if (_plantview.Selected == _table.Plantwide)
            {
                ButtonClicked.Invoke(this, new StringEventArgs("Plantwide"));
            }
        }

        /// <summary>
        /// Only the energy center reacts; it is reported as "EnergyMode" through ButtonClicked.
        /// </summary>
        private void mi_energyOnOff_Click(object sender, EventArgs e)
        {
            if (_plantview.Selected == _table.EnergyCenter)
            {
                ButtonClicked.Invoke(this, new StringEventArgs("EnergyMode"));
            }
        }

        /// <summary>
        /// Enter jumps to the next match and Escape closes the box. The text is saved first so
        /// KeyUp can tell whether it changed.
        /// </summary>
        private void cb_search_KeyDown(object sender, KeyEventArgs e)
        {
            _searchtext = cb_search.Text;
            if (e.KeyCode == Keys.Enter)
            {
                // Enter is marked handled so the combo box does not act on it as well.
                e.Handled = true;
                SearchNext();
                cb_search.DroppedDown = false;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                cb_search.DroppedDown = false;
                cb_search.Hide();
                e.Handled = true;
            }
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.ContextMenuStrip cm_conn;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectPipes;
        internal System.Windows.Forms.ContextMenuStrip cm_pipe;
        private System.Windows.Forms.ToolStripMenuItem mi_changePipeName;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectPipe;
        internal System.Windows.Forms.ContextMenuStrip cm_unit;
        private System.Windows.Forms.ToolStripMenuItem mi_deleteUnit;
        private System.Windows.Forms.ToolStripMenuItem mi_rotateAntiClockwise;
        private System.Windows.Forms.ToolStripMenuItem mi_rotateClockwise;
        private System.Windows.Forms.ToolStripMenuItem mi_renameUnit;
        private System.Windows.Forms.ToolStripMenuItem mi_horizontalmirror;
        private System.Windows.Forms.ToolStripMenuItem mi_verticalmirror;
        private System.Windows.Forms.ToolStripMenuItem mi_showname;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mi_cut;
        private System.Windows.Forms.ToolStripMenuItem mi_copy;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        internal System.Windows.Forms.ContextMenuStrip cm_space;
        private System.Windows.Forms.ToolStripMenuItem mi_paste;
        private System.Windows.Forms.Timer tm_connect;
        /// <summary>
        /// Inline editor holding name and label; visible only during a rename.
        /// </summary>
        private RollingTextBox tb_rolling;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mi_hdistribute;
        private System.Windows.Forms.ToolStripMenuItem mi_vdistribute;
        private System.Windows.Forms.Timer tm_scroller;
        private System.Windows.Forms.ToolStripMenuItem mi_showpipename;
        private System.Windows.Forms.PictureBox pb_seach;
        private System.Windows.Forms.ComboBox cb_search;
        private System.Windows.Forms.ToolStripMenuItem mi_portCopySV;
        private System.Windows.Forms.ToolStripMenuItem mi_unitPasteSV;
        private System.Windows.Forms.ToolStripMenuItem mi_disconnectall;
        private System.Windows.Forms.ToolStripMenuItem mi_beautifulize;
        private System.Windows.Forms.ContextMenuStrip cm_plantwide;
        private System.Windows.Forms.ToolStripMenuItem mi_opencode;
        private System.Windows.Forms.ContextMenuStrip cm_energy;
        private System.Windows.Forms.ToolStripMenuItem mi_energyOnOff;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (_pipebitmap != null)
            {
                _pipebitmap.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds six context menus, the connect timer (200 ms) and the scroller timer (50 ms,
        /// enabled from the start), the search icon and box, and the rename box. It also wires
        /// their events and the board's paint, mouse and resize handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cm_conn = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_portCopySV = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectPipes = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_pipe = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_changePipeName = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectPipe = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showpipename = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_cut = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_copy = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_renameUnit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_showname = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_deleteUnit = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_disconnectall = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_rotateAntiClockwise = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_rotateClockwise = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_horizontalmirror = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_verticalmirror = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_hdistribute = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_vdistribute = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_beautifulize = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_unitPasteSV = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_space = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_paste = new System.Windows.Forms.ToolStripMenuItem();
            this.tm_connect = new System.Windows.Forms.Timer(this.components);
            this.tm_scroller = new System.Windows.Forms.Timer(this.components);
            this.pb_seach = new System.Windows.Forms.PictureBox();
            this.cb_search = new System.Windows.Forms.ComboBox();
            this.tb_rolling = new RollingTextBox();
            this.cm_plantwide = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_opencode = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_energy = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_energyOnOff = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.cm_conn.SuspendLayout();
            this.cm_pipe.SuspendLayout();
            this.cm_unit.SuspendLayout();
            this.cm_space.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_seach)).BeginInit();
            this.cm_plantwide.SuspendLayout();
            this.cm_energy.SuspendLayout();
            this.SuspendLayout();
            // 
            // cm_conn
            // 
            this.cm_conn.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_conn.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_portCopySV,
            this.mi_disconnectPipes});
            this.cm_conn.Name = "cm_conn";
            this.cm_conn.Size = new System.Drawing.Size(239, 52);
            // 
            // mi_portCopySV
            // 
            this.mi_portCopySV.Name = "mi_portCopySV";
            this.mi_portCopySV.Size = new System.Drawing.Size(238, 24);
            this.mi_portCopySV.Text = "copy states to clipboard";
            this.mi_portCopySV.Click += new System.EventHandler(this.mi_portCopySV_Click);
            // 
            // mi_disconnectPipes
            // 
            this.mi_disconnectPipes.Name = "mi_disconnectPipes";
            this.mi_disconnectPipes.Size = new System.Drawing.Size(238, 24);
            this.mi_disconnectPipes.Text = "disconnect pipes";
            this.mi_disconnectPipes.Click += new System.EventHandler(this.mi_disconnectPipes_Click);
            // 
            // cm_pipe
            // 
            this.cm_pipe.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_pipe.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_changePipeName,
            this.mi_disconnectPipe,
            this.mi_showpipename});
            this.cm_pipe.Name = "cm_pipe";
            this.cm_pipe.Size = new System.Drawing.Size(226, 76);
            // 
            // mi_changePipeName
            // 
            this.mi_changePipeName.Name = "mi_changePipeName";
            this.mi_changePipeName.ShortcutKeyDisplayString = "F2";
            this.mi_changePipeName.Size = new System.Drawing.Size(225, 24);
            this.mi_changePipeName.Text = "change pipe name";
            this.mi_changePipeName.Click += new System.EventHandler(this.mi_changePipeName_Click);
            // 
            // mi_disconnectPipe
            // 
            this.mi_disconnectPipe.Name = "mi_disconnectPipe";
            this.mi_disconnectPipe.Size = new System.Drawing.Size(225, 24);
            this.mi_disconnectPipe.Text = "disconnect pipe";
            this.mi_disconnectPipe.Click += new System.EventHandler(this.mi_disconnectPipe_Click);
            // 
            // mi_showpipename
            // 
            this.mi_showpipename.Name = "mi_showpipename";
            this.mi_showpipename.Size = new System.Drawing.Size(225, 24);
            this.mi_showpipename.Text = "show/hide name";
            this.mi_showpipename.Click += new System.EventHandler(this.mi_showpipename_Click);
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_cut,
            this.mi_copy,
            this.toolStripMenuItem3,
            this.mi_renameUnit,
            this.mi_showname,
            this.toolStripMenuItem1,
            this.mi_deleteUnit,
            this.mi_disconnectall,
            this.toolStripMenuItem2,
            this.mi_rotateAntiClockwise,
            this.mi_rotateClockwise,
            this.mi_horizontalmirror,
            this.mi_verticalmirror,
            this.toolStripMenuItem4,
            this.mi_hdistribute,
            this.mi_vdistribute,
            this.mi_beautifulize,
            this.toolStripMenuItem5,
            this.mi_unitPasteSV});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(261, 398);
            // 
            // mi_cut
            // 
            this.mi_cut.Name = "mi_cut";
            this.mi_cut.Size = new System.Drawing.Size(260, 24);
            this.mi_cut.Text = "cut";
            this.mi_cut.Click += new System.EventHandler(this.mi_cut_Click);
            // 
            // mi_copy
            // 
            this.mi_copy.Name = "mi_copy";
            this.mi_copy.Size = new System.Drawing.Size(260, 24);
            this.mi_copy.Text = "copy";
            this.mi_copy.Click += new System.EventHandler(this.mi_copy_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_renameUnit
            // 
            this.mi_renameUnit.Name = "mi_renameUnit";
            this.mi_renameUnit.ShortcutKeyDisplayString = "F2";
            this.mi_renameUnit.Size = new System.Drawing.Size(260, 24);
            this.mi_renameUnit.Text = "rename unit";
            this.mi_renameUnit.Click += new System.EventHandler(this.mi_renameUnit_Click);
            // 
            // mi_showname
            // 
            this.mi_showname.Name = "mi_showname";
            this.mi_showname.Size = new System.Drawing.Size(260, 24);
            this.mi_showname.Text = "show/hide name";
            this.mi_showname.Click += new System.EventHandler(this.mi_showname_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_deleteUnit
            // 
            this.mi_deleteUnit.Name = "mi_deleteUnit";
            this.mi_deleteUnit.Size = new System.Drawing.Size(260, 24);
            this.mi_deleteUnit.Text = "deleteunit";
            this.mi_deleteUnit.Click += new System.EventHandler(this.mi_deleteUnit_Click);
            // 
            // mi_disconnectall
            // 
            this.mi_disconnectall.Name = "mi_disconnectall";
            this.mi_disconnectall.Size = new System.Drawing.Size(260, 24);
            this.mi_disconnectall.Text = "disconnect all pipes";
            this.mi_disconnectall.Click += new System.EventHandler(this.mi_disconnectall_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_rotateAntiClockwise
            // 
            this.mi_rotateAntiClockwise.Name = "mi_rotateAntiClockwise";
            this.mi_rotateAntiClockwise.ShortcutKeyDisplayString = "";
            this.mi_rotateAntiClockwise.Size = new System.Drawing.Size(260, 24);
            this.mi_rotateAntiClockwise.Text = "rotateanticlockwise";
            this.mi_rotateAntiClockwise.Click += new System.EventHandler(this.mi_rotateAntiClockwise_Click);
            // 
            // mi_rotateClockwise
            // 
            this.mi_rotateClockwise.Name = "mi_rotateClockwise";
            this.mi_rotateClockwise.ShortcutKeyDisplayString = "";
            this.mi_rotateClockwise.Size = new System.Drawing.Size(260, 24);
            this.mi_rotateClockwise.Text = "rotateclockwise";
            this.mi_rotateClockwise.Click += new System.EventHandler(this.mi_rotateClockwise_Click);
            // 
            // mi_horizontalmirror
            // 
            this.mi_horizontalmirror.Name = "mi_horizontalmirror";
            this.mi_horizontalmirror.ShortcutKeyDisplayString = "F7";
            this.mi_horizontalmirror.Size = new System.Drawing.Size(260, 24);
            this.mi_horizontalmirror.Text = "horizontal mirror";
            this.mi_horizontalmirror.Click += new System.EventHandler(this.mi_horizontalmirror_Click);
            // 
            // mi_verticalmirror
            // 
            this.mi_verticalmirror.Name = "mi_verticalmirror";
            this.mi_verticalmirror.ShortcutKeyDisplayString = "F8";
            this.mi_verticalmirror.Size = new System.Drawing.Size(260, 24);
            this.mi_verticalmirror.Text = "vertical mirror";
            this.mi_verticalmirror.Click += new System.EventHandler(this.mi_verticalmirror_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(257, 6);
            // 
            // mi_hdistribute
            // 
            this.mi_hdistribute.Name = "mi_hdistribute";
            this.mi_hdistribute.Size = new System.Drawing.Size(260, 24);
            this.mi_hdistribute.Text = "distribute horizontaly";
            this.mi_hdistribute.Click += new System.EventHandler(this.mi_hdistribute_Click);
            // 
            // mi_vdistribute
            // 
            this.mi_vdistribute.Name = "mi_vdistribute";
            this.mi_vdistribute.Size = new System.Drawing.Size(260, 24);
            this.mi_vdistribute.Text = "distrubute vertically";
            this.mi_vdistribute.Click += new System.EventHandler(this.mi_vdistribute_Click);
            // 
            // mi_beautifulize
            // 
            this.mi_beautifulize.Name = "mi_beautifulize";
            this.mi_beautifulize.ShortcutKeyDisplayString = "F9";
            this.mi_beautifulize.Size = new System.Drawing.Size(260, 24);
            this.mi_beautifulize.Text = "beautifulize";
            this.mi_beautifulize.Click += new System.EventHandler(this.mi_beautifulize_Click);
            // 
            // mi_unitPasteSV
            // 
            this.mi_unitPasteSV.Name = "mi_unitPasteSV";
            this.mi_unitPasteSV.Size = new System.Drawing.Size(260, 24);
            this.mi_unitPasteSV.Text = "paste states from clipboard";
            this.mi_unitPasteSV.Click += new System.EventHandler(this.mi_unitPasteSV_Click);
            // 
            // cm_space
            // 
            this.cm_space.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_space.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_paste});
            this.cm_space.Name = "cm_space";
            this.cm_space.Size = new System.Drawing.Size(115, 28);
            // 
            // mi_paste
            // 
            this.mi_paste.Name = "mi_paste";
            this.mi_paste.Size = new System.Drawing.Size(114, 24);
            this.mi_paste.Text = "paste";
            this.mi_paste.Click += new System.EventHandler(this.mi_paste_Click);
            // 
            // tm_connect
            // 
            this.tm_connect.Interval = 200;
            this.tm_connect.Tick += new System.EventHandler(this.tm_connect_Tick);
            // 
            // tm_scroller
            // 
            this.tm_scroller.Enabled = true;
            this.tm_scroller.Interval = 50;
            this.tm_scroller.Tick += new System.EventHandler(this.tm_scroller_Tick);
            // 
            // pb_seach
            // 
            this.pb_seach.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pb_seach.BackgroundImage = global::Sumo.Properties.Resources.search;
            this.pb_seach.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pb_seach.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pb_seach.Location = new System.Drawing.Point(379, 0);
            this.pb_seach.Name = "pb_seach";
            this.pb_seach.Size = new System.Drawing.Size(30, 30);
            this.pb_seach.TabIndex = 7;
            this.pb_seach.TabStop = false;
            this.pb_seach.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pb_seach_MouseClick);
            // 
            // cb_search
            // 
            this.cb_search.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cb_search.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cb_search.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.cb_search.Font = new System.Drawing.Font("Calibri", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.cb_search.Location = new System.Drawing.Point(252, 1);
            this.cb_search.Name = "cb_search";
            this.cb_search.Size = new System.Drawing.Size(121, 29);
            this.cb_search.Sorted = true;
            this.cb_search.TabIndex = 8;
            this.cb_search.Visible = false;
            this.cb_search.DropDown += new System.EventHandler(this.cb_search_DropDown);
            this.cb_search.SelectedIndexChanged += new System.EventHandler(this.cb_search_SelectedIndexChanged);
            this.cb_search.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cb_search_KeyDown);
            this.cb_search.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cb_search_KeyUp);
            // 
            // tb_rolling
            // 
            this.tb_rolling.Current = 0;
            this.tb_rolling.Location = new System.Drawing.Point(197, 135);
            this.tb_rolling.Margin = new System.Windows.Forms.Padding(4);
            this.tb_rolling.Name = "tb_rolling";
            this.tb_rolling.Size = new System.Drawing.Size(150, 20);
            this.tb_rolling.TabIndex = 6;
            this.tb_rolling.Visible = false;
            // 
            // cm_plantwide
            // 
            this.cm_plantwide.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_plantwide.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_opencode});
            this.cm_plantwide.Name = "cm_plantwide";
            this.cm_plantwide.Size = new System.Drawing.Size(150, 28);
            // 
            // mi_opencode
            // 
            this.mi_opencode.Name = "mi_opencode";
            this.mi_opencode.Size = new System.Drawing.Size(149, 24);
            this.mi_opencode.Text = "open code";
            this.mi_opencode.Click += new System.EventHandler(this.mi_opencode_Click);
            // 
            // cm_energy
            // 
            this.cm_energy.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_energy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_energyOnOff});
            this.cm_energy.Name = "cm_plantwide";
            this.cm_energy.Size = new System.Drawing.Size(215, 28);
            // 
            // mi_energyOnOff
            // 
            this.mi_energyOnOff.Name = "mi_energyOnOff";
            this.mi_energyOnOff.Size = new System.Drawing.Size(214, 24);
            this.mi_energyOnOff.Text = "toggle energy mode";
            this.mi_energyOnOff.Click += new System.EventHandler(this.mi_energyOnOff_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(257, 6);
            // 
            // BasicDrawingBoard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cb_search);
            this.Controls.Add(this.pb_seach);
            this.Controls.Add(this.tb_rolling);
            this.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Underline);
            this.Name = "BasicDrawingBoard";
            this.Size = new System.Drawing.Size(409, 271);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BasicDrawingBoard_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseClick);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseDown);
            this.MouseEnter += new System.EventHandler(this.BasicDrawingBoard_MouseEnter);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BasicDrawingBoard_MouseUp);
            this.Resize += new System.EventHandler(this.BasicDrawingBoard_Resize);
            this.cm_conn.ResumeLayout(false);
            this.cm_pipe.ResumeLayout(false);
            this.cm_unit.ResumeLayout(false);
            this.cm_space.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_seach)).EndInit();
            this.cm_plantwide.ResumeLayout(false);
            this.cm_energy.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
