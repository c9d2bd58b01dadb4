namespace Sumo.GUI.Basic.Drawingboards
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Sumo.Logic.Plants;
    using System.Drawing;
    using Support.EventArguments;
    using Support.DataManipulation;
    using System.Windows.Forms;
    using Sumo.Support.Conversion;
    using Sumo.Support.Logging;
    using Sumo.Support.Undomanager;
    using Sumo.Logic.Plants.Commands;
    using System.Xml;
    using Sumo.SumoExport;

    /// <summary>
    /// The plant drawing canvas
    /// </summary>
    internal class PlantView
    {
        /// <summary>
        /// Denote no unit is selected
        /// </summary>
        private const int NoneSelected = -999;

        /// <summary>
        /// The plant to view
        /// </summary>
        private WorkingTable _table;

        /// <summary>
        /// The currently selected unit's identifier, or -999 if no unit is selected
        /// </summary>
        private int _selected = NoneSelected;

        /// <summary>
        /// The currently selected units
        /// </summary>
        private HashSet<int> _selectedunits = new HashSet<int>();

        /// <summary>
        /// The selected connector
        /// </summary>
        private Connector _selcon;

        /// <summary>
        /// The selected pipe
        /// </summary>
        private Pipe _selpipe;

        /// <summary>
        /// The selected pipe's section
        /// </summary>
        private PointF _selpoint;

        /// <summary>
        /// The start positions of the currently dragged units
        /// </summary>
        private PointF[] _movestart;

        /// <summary>
        /// Initializes a new instance of the PlantView class.
        /// </summary>
        /// <param name="table">The plant to view</param>
        public PlantView(WorkingTable table)
        {
            this._table = table;
            this.Zoom = 1F;
            this.DisableEvents = false;
        }

        /// <summary>
        /// Fires when the selection has changed
        /// </summary>
        public Event<EventArgs> SelectionChanged = new Event<EventArgs>(true);

        /// <summary>
        /// Gets the currently selected procunit
        /// </summary>
        public ProcUnit Selected
        {
            get
            {
                if (this._table.Units.ContainsKey(this._selected))
                {
                    return this._table.Units[this._selected];
                }
                return null;
            }

            set
            {
                this._selected = value == null ? NoneSelected : value.Identifier;
            }
        }

        /// <summary>
        /// Gets the currently selected procunits
        /// </summary>
        public IEnumerable<ProcUnit> SelectedUnits
        {
            get
            {
                List<ProcUnit> lst = new List<ProcUnit>();
                foreach (int id in this._selectedunits)
                {
                    if (this._table.Units.ContainsKey(id))
                    {
                        lst.Add(this._table.Units[id]);
                    }
                }
                return lst;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a non-database unit is selected
        /// </summary>
        private bool _floatingSelected = false;
        public bool FloatingSelected
        {
            get { return _floatingSelected; }
        }


        /// <summary>
        /// Gets or sets the selected connector
        /// </summary>
        public Connector SelectedConn
        {
            get
            {
                return this._selcon;
            }

            set
            {
                this._selcon = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected pipe
        /// </summary>
        public Pipe SelectedPipe
        {
            get
            {
                return this._selpipe;
            }

            set
            {
                this._selpipe = value;
            }
        }

        /// <summary>
        /// Gets or sets the selected part of a selected pipe
        /// </summary>
        public PipeSelection SelectedPipePart { get; set; }

        /// <summary>
        /// Gets or sets the point where selected procunit or pipe was last clicked
        /// </summary>
        public PointF SelectedPoint
        {
            get
            {
                return this._selpoint;
            }

            set
            {
                this._selpoint = value;
            }
        }

        /// <summary>
        /// Gets or sets the radius of connector circles divided by how zoomed in we are
        /// </summary>
        public float ConnCirclesRadiusDivider { get; set; }

        /// <summary>
        /// Gets or sets the horizontal scroll bar position
        /// </summary>
        public float ScrollHorizontal { get; set; }

        /// <summary>
        /// Gets or sets the vertical scroll bar position
        /// </summary>
        public float ScrollVertical { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to disable all events due to changing the selection
        /// </summary>
        public bool DisableEvents { get; set; }

        /// <summary>
        /// Gets or sets the zoom level. 1 is normal
        /// </summary>
        public float Zoom { get; set; }

        /// <summary>
        /// Fires when zooming by control-scrollwheel
        /// </summary>
        public Event<FloatEventArgs> ZoomChanged = new Event<FloatEventArgs>(true);

        /// <summary>
        /// Selection state when last event emitted
        /// </summary>
        private HashSet<ProcUnit> _oldselected = new HashSet<ProcUnit>();

        /// <summary>
        /// Fires the SelectionChanged event
        /// </summary>
        public void Ev_SelectionChanged()
        {
            if (!this.DisableEvents && this.SelectionChanged != null)
            {
                HashSet<ProcUnit> newsel = new HashSet<ProcUnit>();
                HashSet<ProcUnit> intersection = new HashSet<ProcUnit>();
                // Identifiers no longer in the table are dropped here. A deleted unit therefore
                // counts as a change in the selection.
                foreach (int id in this._selectedunits)
                {
                    if (this._table.Units.ContainsKey(id))
                    {
                        newsel.Add(this._table.Units[id]);
                        intersection.Add(this._table.Units[id]);
                    }
                }
                // The event fires only when the set of selected units differs from the last one
                // reported. Equal counts with a full intersection mean the same set, so a reorder
                // or a repeated call stays silent.
                if (newsel.Count == this._oldselected.Count)
                {
                    intersection.IntersectWith(this._oldselected);
                    if (intersection.Count != this._oldselected.Count)
                    {
                        this.SelectionChanged.Invoke(this, EventArgs.Empty);
                        this._oldselected = newsel;
                    }
                }
                else
                {
                    this.SelectionChanged.Invoke(this, EventArgs.Empty);
                    this._oldselected = newsel;
                }
            }
        }

        /// <summary>
        /// Selects the unit which has the given coordinate pair in its bounds
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="expandedDown">If the unit wants to fit a runtime info box below it, let it</param>
        /// <returns>The selected procunit or null if none found</returns>
        public ProcUnit SelectUnit(float x, float y, bool expandedDown = false)
        {
            bool none = true;
            // The 20 extra units make room for the runtime info box below the unit.
            int extra = expandedDown ? 20 : 0;

            foreach (ProcUnit pu in this._table.Units.Values)
            {
                // The hit area reaches 12 units above Top, and below the bottom by "extra" when
                // expandedDown is set. The right and bottom edges are exclusive.
                if (!UnitPalette.Instance().IsPipeUnit(pu) && this._table.IsUnitShown(pu) && x >= pu.Left && x < pu.Left + pu.Width && y > pu.Top - 12F && y < pu.Top + pu.Height + extra)
                {
                    this._selpoint.X = x;
                    this._selpoint.Y = y;
                    this.Selected = pu;
                    none = false;
                    // Later matches overwrite Selected. A match that is already in the
                    // multi-selection returns at once, so clicking where units overlap keeps the
                    // selected one.
                    if (this._selectedunits.Contains(pu.Identifier))
                    {
                        return pu;
                    }
                }
            }
            // Selected is cleared only when no unit was hit at all.
            if (none)
            {
                this.Selected = null;
            }
            return this.Selected;
        }

        /// <summary>
        /// Removes the selected units
        /// </summary>
        public void RemoveSelected()
        {
            GroupCommand group = new GroupCommand();
            List<ICommand> commands = new List<ICommand>();
            List<ProcUnit> lst = new List<ProcUnit>();
            // A pipe between two selected units reaches this loop through both owners. This set
            // makes sure it is disconnected only once.
            HashSet<int> disconned = new HashSet<int>();
            foreach (ProcUnit pu in this.SelectedUnits)
            {
                // Units with negative identifiers are not removed here; only units with
                // non-negative identifiers are.
                if (pu.Identifier >= 0)
                {
                    lst.Add(pu);
                }
            }
            // The group is opened before any disconnect. Everything executed up to
            // FinishGroupCommandExecution then forms a single undo step.
            UndoManager.Instance.BeginGroupCommandExecution(group);
            foreach (ProcUnit pu in lst)
            {
                if (UnitPalette.Instance().IsPipeUnit(pu))
                {
                    this._table.Disconnect(this._table.Pipes[pu.Identifier]);
                }
                else
                {
                    foreach (Connector con in pu.Connectors)
                    {
                        // Pipes are collected first and disconnected afterwards, so con.Pipes is
                        // not enumerated while Disconnect runs.
                        List<Pipe> pipes = new List<Pipe>();
                        foreach (Pipe p in con.Pipes)
                        {
                            if (!disconned.Contains(p.Identifier))
                            {
                                disconned.Add(p.Identifier);
                                pipes.Add(p);
                            }
                        }
                        foreach (Pipe p in pipes)
                        {
                            this._table.Disconnect(p);
                        }
                    }
                    commands.Add(new RemoveUnitCommand(this._table.Project, this._table, pu));
                }
            }
            // The selection is cleared before the deletion notices and the remove commands, so no
            // listener sees a removed unit as still selected.
            this.ClearUnitSelection();
            foreach (ProcUnit pu in lst)
            {
                this._table.EV_UnitBeingDeleted(pu);
            }
            foreach (ICommand c in commands)
            {
                UndoManager.Instance.Execute(c);
            }
            UndoManager.Instance.FinishGroupCommandExecution();
            // Fires only if the set actually changed, per the comparison in Ev_SelectionChanged.
            this.Ev_SelectionChanged();
        }

        /// <summary>
        /// Removes the selected unit
        /// </summary>
        /// <param name="pu">The unit to remove</param>
        public void Remove(ProcUnit pu)
        {
            GroupCommand group = new GroupCommand();
            List<ICommand> commands = new List<ICommand>();
            List<ProcUnit> lst = new List<ProcUnit>();
            HashSet<int> disconned = new HashSet<int>();
            lst.Add(pu);
            // Same sequence as RemoveSelected, for a single unit. The negative-identifier filter
            // is not applied here.
            UndoManager.Instance.BeginGroupCommandExecution(group);
            foreach (ProcUnit u in lst)
            {
                if (UnitPalette.Instance().IsPipeUnit(u))
                {
                    this._table.Disconnect(this._table.Pipes[u.Identifier]);
                }
                else
                {
                    foreach (Connector con in u.Connectors)
                    {
                        List<Pipe> pipes = new List<Pipe>();
                        foreach (Pipe p in con.Pipes)
                        {
                            if (!disconned.Contains(p.Identifier))
                            {
                                disconned.Add(p.Identifier);
                                pipes.Add(p);
                            }
                        }
                        foreach (Pipe p in pipes)
                        {
                            this._table.Disconnect(p);
                        }
                    }
                    commands.Add(new RemoveUnitCommand(this._table.Project, this._table, u));
                }
            }
            // Only this unit is dropped from the selection; other selected units stay selected.
            if (this.Selected == pu)
            {
                this.Selected = null;
            }
            if (this._selectedunits.Contains(pu.Identifier))
            {
                this._selectedunits.Remove(pu.Identifier);
            }
            this._table.EV_UnitBeingDeleted(pu);
            foreach (ICommand c in commands)
            {
                UndoManager.Instance.Execute(c);
            }
            UndoManager.Instance.FinishGroupCommandExecution();
            this.Ev_SelectionChanged();
        }

        /// <summary>
        /// Select all non-pipe procunits
        /// </summary>
        public void SelectAll()
        {
            this.ClearUnitSelection();
            foreach (ProcUnit pu in this._table.Units.Values)
            {
                // Floating units, pipe units and hidden units are left out.
                if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu) && this._table.IsUnitShown(pu))
                {
                    this.AddUnitToSelection(pu);
                }
            }
            this.Ev_SelectionChanged();
        }

        /// <summary>
        /// Select all procunits, that are within 2 points
        /// </summary>
        /// <param name="p1">The first point</param>
        /// <param name="p2">The second point</param>
        public void SelectRectangle(PointF p1, PointF p2)
        {
            float temp;
            // The corners are normalised so the drag can go in any direction. The test after this
            // is strict: a unit must lie fully inside, and touching an edge does not count.
            if (p1.X > p2.X)
            {
                temp = p1.X;
                p1.X = p2.X;
                p2.X = temp;
            }
            if (p1.Y > p2.Y)
            {
                temp = p1.Y;
                p1.Y = p2.Y;
                p2.Y = temp;
            }
            this.ClearUnitSelection();
            foreach (ProcUnit pu in this._table.Units.Values)
            {
                if (pu.Identifier >= 0 && !UnitPalette.Instance().IsPipeUnit(pu) && this._table.IsUnitShown(pu) && pu.Left > p1.X && pu.Top > p1.Y && pu.Left + pu.Width < p2.X && pu.Top + pu.Height < p2.Y)
                {
                    this.AddUnitToSelection(pu);
                }
            }
            if (_selectedunits.Count > 0)
            {
                // The first element of the hash set becomes the primary selection, and its order
                // is not defined.
                _selected = _selectedunits.First();
            }
            else
            {
                _selected = NoneSelected;
            }
            this.Ev_SelectionChanged();
        }

        /// <summary>
        /// Starts moving selected units
        /// </summary>
        public void StartMoveSelectedUnits()
        {
            // A drag already in progress keeps its original start positions, so repeated calls do
            // nothing until Stop.
            if (this._movestart != null)
            {
                return;
            }
            // Start positions are stored by position in the SelectedUnits enumeration.
            // StopMoveSelectedUnits pairs them up again in that same order.
            this._movestart = new PointF[this._selectedunits.Count];
            int i = 0;
            foreach (ProcUnit pu in this.SelectedUnits)
            {
                this._movestart[i] = pu.TopLeftLocation;
                i++;
            }
        }

        /// <summary>
        /// Stops moving the selected units
        /// </summary>
        /// <param name="executecommand">Do we execute the command?</param>
        /// <returns>True if the unit was moved, false otherwise</returns>
        public bool StopMoveSelectedUnits(int executecommand = 1)
        {
            bool was_moved = false;
            if (this._movestart != null)
            {
                // If the selection size changed during the drag, the start positions no longer
                // match, so no command is recorded. The drag state is also left set in that case.
                if (this.SelectedUnits.Count() == this._movestart.Length)
                {
                    if (executecommand > 0)
                    {
                        int i = 0;
                        // Only the first unit is checked for movement. A value of 2 forces the
                        // command even when that unit ends where it started.
                        if (executecommand > 1 || this.SelectedUnits.First().Left != this._movestart[0].X || this.SelectedUnits.First().Top != this._movestart[0].Y)
                        {
                            GroupCommand cmd = new GroupCommand();
                            foreach (ProcUnit unit in this.SelectedUnits)
                            {
                                // The units already sit at their end positions, so this command
                                // only records the old and new locations for undo.
                                cmd.AddCommand(new MoveUnitCommand(this._table.Project, unit, this._movestart[i], unit.TopLeftLocation));
                                i++;
                            }
                            UndoManager.Instance.Execute(cmd);
                        }
                    }
                    this._movestart = null;
                }
            }
            return was_moved;
        }

        public void StartPipePointMove(Pipe p, PipeSelection sel)
        {
            if (this._movestart != null)
            {
                return;
            }
            // Only the two end points can be dragged; any other part throws.
            if (sel != PipeSelection.InputPoint && sel != PipeSelection.OutputPoint)
            {
                throw new InvalidOperationException("Cannot drag " + sel.ToString());
            }
            this._selpipe = p;
            this.SelectedPipePart = sel;
            this._movestart = new PointF[1];
            if (sel == PipeSelection.InputPoint)
            {
                this._movestart[0] = new PointF(p.InputPoint.X, p.InputPoint.Y);
            }
            else
            {
                this._movestart[0] = new PointF(p.OutputPoint.X, p.OutputPoint.Y);
            }
        }

        public void StopPipePointMove(PointF pos)
        {
            // This runs only after StartPipePointMove, which stores exactly one start point.
            if (this._movestart == null || this._movestart.Length != 1)
            {
                return;
            }
            // The drop position is truncated to whole units. For example, 12.9 becomes 12.
            UndoManager.Instance.Execute(new DragPipePointCommand(this._table.Project, this._selpipe, this.SelectedPipePart, this._movestart[0], new Point((int)pos.X, (int)pos.Y)));
            this._movestart = null;
        }

        /// <summary>
        /// Selects the pipe which has the given coordinate pair at its middle or its connector point
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <returns>The selected procunit or null if none found</returns>
        public Pipe SelectPipe(float x, float y)
        {
            this.SelectedPipe = null;
            foreach (Pipe p in this._table.Pipes.Values)
            {
                if (this._table.IsUnitShown(p.Output.Owner) && this._table.IsUnitShown(p.Input.Owner))
                {
                    // The name label is tested before the end points and only counts when the name
                    // is shown. A click on the label wins over a nearby end point.
                    if (p.ShowName && x >= p.MidPoint.X && x <= p.MidPoint.X + p.MidSize.Width && y >= p.MidPoint.Y && y <= p.MidPoint.Y + p.MidSize.Height)
                    {
                        this._selpoint.X = x;
                        this._selpoint.Y = y;
                        this.SelectedPipePart = PipeSelection.MidPoint;
                        this._selcon = null;
                        this.SelectedPipe = p;
                        return p;
                    }
                    else if ((x - p.InputPoint.X) * (x - p.InputPoint.X) + (y - p.InputPoint.Y) * (y - p.InputPoint.Y) < 25)
                    {
                        this._selpoint.X = x;
                        this._selpoint.Y = y;
                        this.SelectedPipePart = PipeSelection.InputPoint;
                        this._selcon = p.Input;
                        this.SelectedPipe = p;
                        return p;
                    }
                    else if ((x - p.OutputPoint.X) * (x - p.OutputPoint.X) + (y - p.OutputPoint.Y) * (y - p.OutputPoint.Y) < 25)
                    {
                        this._selpoint.X = x;
                        this._selpoint.Y = y;
                        this.SelectedPipePart = PipeSelection.OutputPoint;
                        this._selcon = p.Output;
                        this.SelectedPipe = p;
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the connector which has the given coordinate pair in its bounds
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <returns>The selected connector or null if none found</returns>
        public Connector SelectConnector(float x, float y)
        {
            float cx, cy;
            foreach (ProcUnit pu in this._table.Units.Values)
            {
                if (this._table.IsUnitShown(pu))
                {
                    foreach (Connector c in pu.Connectors)
                    {
                        // Energy-mode connectors can be hit only when the Energy attribute is on
                        // or when a pipe is already attached.
                        if (!c.Rule_EnergyMode || this._table.GetGlobalAttributeValue("Energy") || c.Pipes.Count != 0)
                        {
                            cx = c.AbsPos.X;
                            cy = c.AbsPos.Y;
                            // The hit radius is the unit's ConnectorRadius, and its edge is
                            // inclusive. The selected point snaps to the connector centre, not to
                            // the click.
                            if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= pu.Shared.ConnectorRadius * pu.Shared.ConnectorRadius)
                            {
                                this._selcon = c;
                                this._selpoint.X = cx;
                                this._selpoint.Y = cy;
                                return c;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Zooms to new zoom level with a given zoom origin
        /// We use this method to keep the mouse cursor over the same spot on the plant while zooming
        /// </summary>
        /// <param name="x">The x coordinate of the zoom origin</param>
        /// <param name="y">The y coordinate of the zoom origin</param>
        /// <param name="newzoom">The new zoom level</param>
        public void ZoomAt(float x, float y, float newzoom)
        {
            // The zoom is clamped to the range 0.05 to 8.
            if (newzoom < 0.05F)
            {
                newzoom = 0.05F;
            }
            else if (newzoom > 8)
            {
                newzoom = 8;
            }
            // Here x and y are table coordinates. Shifting the scroll by x*(new-old) keeps that
            // point under the same screen pixel. For example, zooming from 1 to 2 with x=100 and
            // scroll 0 gives scroll 100, and 100*2-100 is still pixel 100.
            this.ScrollHorizontal += x * (newzoom - this.Zoom);
            this.ScrollVertical += y * (newzoom - this.Zoom);
            this.Zoom = newzoom;
            this.ZoomChanged.Invoke(this, new FloatEventArgs(this.Zoom));
        }

        /// <summary>
        /// Translates picture box coordinates to table coordinates
        /// </summary>
        /// <param name="px">X coordinate</param>
        /// <param name="py">Y coordinate</param>
        /// <returns>Table coordinate</returns>
        public PointF TableCoords(float px, float py)
        {
            // This is the inverse of PictureBoxCoords. For example, pixel 50 with scroll 100 and
            // zoom 2 gives table 75.
            return new PointF((px + this.ScrollHorizontal) / this.Zoom, (py + this.ScrollVertical) / this.Zoom);
        }

        /// <summary>
        /// Translates table coordinates to picture box coordinates
        /// </summary>
        /// <param name="dx">X coordinate</param>
        /// <param name="dy">Y coordinate</param>
        /// <returns>Picture box coordinate</returns>
        public PointF PictureBoxCoords(float dx, float dy)
        {
            return new PointF(dx * this.Zoom - this.ScrollHorizontal, dy * this.Zoom - this.ScrollVertical);
        }

        /// <summary>
        /// Clears unit selection if Shift and Ctrl are not down
        /// </summary>
        public void ClearSelectedIfNeeded()
        {
            // Holding Shift or Ctrl keeps the current units so a click can extend the selection.
            if ((Control.ModifierKeys & Keys.Shift) == 0 && (Control.ModifierKeys & Keys.Control) == 0)
            {
                this._selectedunits.Clear();
            }
        }

        /// <summary>
        /// How much to right and down we paste selected units?
        /// </summary>
        private int _pasteDiff = 10;

        /// <summary>
        /// Copy selected units to clipboard
        /// </summary>
        public void ClipboardCopyUnits()
        {
            // A fresh copy resets the paste offset, so the first paste lands 10 units right and
            // down of the originals.
            this._pasteDiff = 10;
            IStringBuilder data = new StringBuilderWrap();
            data.Append("<sumoguiclipboard>\n");
            foreach (ProcUnit pu in this.SelectedUnits)
            {
                // Floating units are never copied.
                if (pu.Identifier >= 0)
                {
                    pu.ObjectXML(data, "  ", this._table.Project.ProjectDataPath);
                    foreach (Connector inp in pu.Connectors)
                    {
                        // Pipes are written only from output connectors, so each pipe appears
                        // once. Only pipes whose other end is also selected are included, so every
                        // copied pipe has both ends in the clipboard.
                        if (inp.CType == ConIO.Outp)
                        {
                            foreach (Pipe p in inp.Pipes)
                            {
                                if (this._selectedunits.Contains(p.Input.Owner.Identifier))
                                {
                                    p.ObjectXML(data, "  ");
                                }
                            }
                        }
                    }
                }
            }
            data.Append("</sumoguiclipboard>\n");
            ClipboardWrapper.SetText(data.ToString());
        }

        /// <summary>
        /// Pastes units from clipboard into the table
        /// </summary>
        public void ClipboardPasteUnits()
        {
            if (!ClipboardWrapper.ContainsText())
            {
                return;
            }
            string s = ClipboardWrapper.GetText(true);
            XmlDocument doc = new XmlDocument();
            Dictionary<int, ProcUnit> idmap = new Dictionary<int, ProcUnit>();
            this._selectedunits.Clear();
            // All loads and renames go into one undo group, so a paste is undone in one step.
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand("@TR_GUI_UNDO_PASTE"));
            try
            {
                doc.LoadXml(s);
                foreach (XmlNode node in doc.SelectNodes("/sumoguiclipboard/procunit"))
                {
                    int s_id;
                    // s_id is the identifier the unit had when copied. The map lets pipes
                    // reconnect to the new copies instead of the originals.
                    ProcUnit u = this._table.LoadProcUnitXMLNode(node, WorkingTable.LoadUnit.DontLoadId, out s_id);
                    if (u != null)
                    {
                        // A node that fails to load leaves no map entry.
                        idmap.Add(s_id, u);
                    }
                }
                foreach (XmlNode node in doc.SelectNodes("/sumoguiclipboard/pipe"))
                {
                    this._table.LoadPipeFromNode(idmap, node, false);
                }
                // After a successful paste, only the pasted units are selected.
                this._selectedunits.Clear();
                foreach (ProcUnit pu in idmap.Values)
                {
                    int ctr = 1;
                    string resName = pu.Name;
                    // The name is set temporarily to a plain form of the component name, so
                    // AllowedName does not compare the old name against the unit itself. That
                    // plain form is also the fallback base when the copied name is not acceptable.
                    pu.Name = HumanToAsciiConversion.Translate(pu.Shared.CompName, "");
                    AllowedNameResult r = this._table.AllowedName(resName, pu);
                    if (!(r == AllowedNameResult.Valid || r == AllowedNameResult.SameAsPrev || r == AllowedNameResult.ProcUnitName || r == AllowedNameResult.PipeName))
                    {
                        resName = pu.Name;
                    }
                    // The suffix counts up from 1 until it is free. A copied "pump" becomes
                    // "pump_1", or "pump_2" if "pump_1" is taken. A suffix is always added, even
                    // when the bare name would be allowed.
                    while (this._table.AllowedName(resName + "_" + ctr.ToString(), pu) != AllowedNameResult.Valid)
                    {
                        ctr++;
                    }
                    pu.Name = resName + "_" + ctr.ToString();
                    pu.Left += this._pasteDiff;
                    pu.Top += this._pasteDiff;
                    foreach (Connector c in pu.Connectors)
                    {
                        // Pipes are renamed through input connectors only, so each pasted pipe is
                        // renamed once.
                        if (c.CType == ConIO.Inp)
                        {
                            foreach (Pipe p in c.Pipes)
                            {
                                ctr = 1;
                                resName = p.Name;
                                p.Name = "pipe";
                                r = this._table.AllowedName(resName, p);
                                if (!(r == AllowedNameResult.Valid || r == AllowedNameResult.SameAsPrev || r == AllowedNameResult.ProcUnitName || r == AllowedNameResult.PipeName))
                                {
                                    resName = p.Name;
                                }
                                while (this._table.AllowedName(resName + "_" + ctr.ToString(), p) != AllowedNameResult.Valid)
                                {
                                    ctr++;
                                }
                                p.Name = resName + "_" + ctr.ToString();
                            }
                        }
                    }
                    this._selectedunits.Add(pu.Identifier);
                }
            }
            catch (Exception e)
            {
                // Any failure closes the group and undoes it, then drops the redo entry. A partial
                // paste leaves nothing behind and cannot be redone.
                UndoManager.Instance.FinishGroupCommandExecution();
                UndoManager.Instance.Undo(null);
                UndoManager.Instance.DropRedoCommand(null);
                SumoLogger.LogException(e);
                return;
            }
            // Each successful paste moves the next one 10 units further, giving offsets of 10, 20,
            // 30 and so on until the next copy.
            this._pasteDiff += 10;
            UndoManager.Instance.FinishGroupCommandExecution();
        }

        /// <summary>
        /// Clears unit selection only
        /// </summary>
        public void ClearUnitSelection()
        {
            this._selectedunits.Clear();
        }

        public void AddUnitToSelection(int id)
        {
            // A negative identifier marks a floating unit. It always replaces the whole selection,
            // so it is selected alone.
            if (id < 0)
            {
                _selectedunits.Clear();
                _floatingSelected = true;
            }
            else if (_floatingSelected)
            {
                _selectedunits.Clear();
                _floatingSelected = false;
            }
            this._selectedunits.Add(id);
        }

        /// <summary>
        /// Adds a unit to the selection
        /// </summary>
        /// <param name="pu">The new unit to add</param>
        public void AddUnitToSelection(ProcUnit pu)
        {
          AddUnitToSelection(pu.Identifier);
        }

        /// <summary>
        /// Add a range of units to the selection
        /// </summary>
        /// <param name="lst"></param>
        public void AddRangeToSelection(IEnumerable<ProcUnit> lst)
        {
            // This bypasses the floating-unit rule of AddUnitToSelection and adds the identifiers
            // as given.
            foreach (ProcUnit pu in lst)
            {
                this._selectedunits.Add(pu.Identifier);
            }
        }

        /// <summary>
        /// Does this procunit belong to the function?
        /// </summary>
        /// <param name="id">Identifier of the procunit</param>
        /// <returns>True iff the unit on this id is selected</returns>
        public bool IsSelected(int id)
        {
            return this._selectedunits.Contains(id);
        }

        /// <summary>
        /// Determines whether the given pipe is the first of the given pipes entering
        /// the unit with the same input direction orientation.
        /// </summary>
        private bool IsFirstInput(ProcUnit pu, IEnumerable<Pipe> pipes, Pipe test)
        {
            // Inputs are scanned in connector order. The test pipe counts as first only if no
            // earlier pipe from the set has the same orientation, horizontal or vertical.
            foreach (Connector c in pu.Connectors)
            {
                if (c.CType != ConIO.Outp)
                {
                    foreach (Pipe p in c.Pipes)
                    {
                        if (pipes.Contains(p))
                        {
                            if (p == test)
                            {
                                return true; // p is the first one
                            }
                            // This compares orientations only: whether X or Y dominates the input
                            // direction.
                            if (Math.Abs(p.InputDir.X) > Math.Abs(p.InputDir.Y) == Math.Abs(test.InputDir.X) > Math.Abs(test.InputDir.Y))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private Vector2D GetConnectorPos(Connector con)
        {
            // The position is computed from the owner's current location, size, rotation and
            // mirroring. This reflects units that have moved during the loop below.
            return con.GetAbsolutePosition(
                con.Owner.Location.X,
                con.Owner.Location.Y,
                con.Owner.Size.Width,
                con.Owner.Size.Height,
                con.Owner.Rotates,
                con.Owner.HorizontalMirror,
                con.Owner.VerticalMirror
            );
        }

        /// <summary>
        /// Makes the pipes look nicer
        /// </summary>
        public void BeautifulizePipes()
        {
            // Aligning needs at least two selected units, since both ends of a pipe must be
            // selected.
            if (this._selectedunits.Count < 2)
            {
                return;
            }
            // Start positions are taken before anything moves, so the whole alignment becomes one
            // undoable move.
            this.StartMoveSelectedUnits();
            Dictionary<Pipe, Pipe> beaut = new Dictionary<Pipe, Pipe>();
            foreach (Pipe p in this._table.Pipes.Values)
            {
                // Only pipes whose input and output directions are nearly opposite are candidates.
                // Their owner units must also not be placed against the input direction, and both
                // owners must be selected.
                if (Vector2D.Null.CloseEnough(p.InputDir + p.OutputDir, 0.1F))
                {
                    if (p.InputDir.X * (p.Input.Owner.Location.X - p.Output.Owner.Location.X) <= 0)
                    {
                        if (p.InputDir.Y * (p.Input.Owner.Location.Y - p.Output.Owner.Location.Y) <= 0)
                        {
                            if (this._selectedunits.Contains(p.Input.Owner.Identifier) && this._selectedunits.Contains(p.Output.Owner.Identifier))
                            {
                                beaut.Add(p, null);
                            }
                        }
                    }
                }
            }
            List<Pipe> lst = new List<Pipe>();
            foreach(Pipe p in beaut.Keys)
            {
                // Only one candidate pipe per unit and orientation is kept. Otherwise two pipes
                // could pull the same unit to different positions.
                if (this.IsFirstInput(p.Input.Owner, beaut.Keys, p))
                {
                    lst.Add(p);
                }
            }
            int moves = 1, iter = 0;
            // Moving one unit can misalign another pipe, so passes repeat until nothing moves. The
            // cap of 500 passes stops oscillation.
            while (moves > 0 && iter < 500)
            {
                moves = 0;
                foreach (Pipe p in lst)
                {
                    // A mostly horizontal pipe is straightened by moving its input owner
                    // vertically; a vertical pipe is straightened by moving it horizontally.
                    if (Math.Abs(p.InputDir.X) > Math.Abs(p.InputDir.Y))
                    {
                        float dy = this.GetConnectorPos(p.Output).Y - this.GetConnectorPos(p.Input).Y;
                        // Offsets that are NaN, infinite or not above 0.001 are ignored. This
                        // keeps passes from counting tiny float noise as moves.
                        if (!float.IsNaN(dy) && !float.IsInfinity(dy) && Math.Abs(dy) > 0.001)
                        {
                            p.Input.Owner.Location += new Vector2D(0, dy);
                            moves++;
                        }
                    }
                    else
                    {
                        float dx = this.GetConnectorPos(p.Output).X - this.GetConnectorPos(p.Input).X;
                        if (!float.IsNaN(dx) && !float.IsInfinity(dx) && Math.Abs(dx) > 0.001)
                        {
                            p.Input.Owner.Location += new Vector2D(dx, 0);
                            moves++;
                        }
                    }
                }
                iter++;
            }
            // More than one pass means something moved in the first pass. The value 2 forces the
            // command, because the first unit may not have moved.
            this.StopMoveSelectedUnits(iter > 1 ? 2 : 1);
        }

        /// <summary>
        /// Resets the selection of procunits and pipes
        /// </summary>
        public void Reset()
        {
            // This clears all selection and drag state, so a pending drag records nothing.
            this._selcon = null;
            this.Selected = null;
            this._selectedunits.Clear();
            this._selpipe = null;
            this._movestart = null;
        }
    }
}
