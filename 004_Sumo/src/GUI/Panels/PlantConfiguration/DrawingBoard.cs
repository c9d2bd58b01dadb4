/*
 * Hosts the plant-configuration tab: a toolbox of unit prototypes on the left, the shared drawing
 * board on the right, unit option pages at bottom left and a notes editor at bottom right. Init
 * must receive the working table, and ConnectBDBToPanel the drawing board, before the handlers
 * that read _table and pn run. A toolbox click starts a drag whose enter, over, drop and leave
 * handlers create, move, commit or roll back one unit inside a single undo group. Option clicks
 * from pn_puselect become undoable commands over every matching selected unit, after which the
 * option pages are rebuilt. Notes are read from and written to the project data folder, and
 * splitter ratios are stored in the project.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.InputFields;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.SumoExport;
using Sumo.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.GUI.Panels.PlantConfiguration.Commands;
using DPI = Sumo.Support.DataManipulation.Constants.DPI;

#endregion

namespace Sumo.GUI.Panels.PlantConfiguration
{
    internal partial class DrawingBoard : SumoTabPanel
    {
		#region Variable definitions

        /// <summary>
        /// Translation source for label texts and error messages; AddControl registrations in Init
        /// tie controls to translation keys.
        /// </summary>
        private LanguageSupport _lang = LanguageSupport.Instance();
        /// <summary>
        /// The drawing board shown in pn_right; null until ConnectBDBToPanel receives a non-null
        /// board, and dereferenced without checks by the selection, tab and attribute handlers.
        /// </summary>
        private BasicDrawingBoard pn;
        private WorkingTable _table;
        /// <summary>
        /// The unit whose options are shown in the option pages; null when nothing is selected or
        /// the selection is a pipe unit hidden while "Energy" is off.
        /// </summary>
        private ProcUnit _elementinfoshown;
        /// <summary>
        /// Open or closed state per toolbox category name, so that rebuilding the toolbox in
        /// FillCategoryViewer keeps the categories the user collapsed.
        /// </summary>
        private Dictionary<string, bool> _categoryClosed = new Dictionary<string, bool>();
        /// <summary>
        /// Static, so it holds the plant view of the last DrawingBoard whose tab was entered.
        /// </summary>
        public static PlantView _debug_test;
        /// <summary>
        /// Non-null only while a drag from the toolbox is over the board. It first holds the
        /// dragged prototype and then the unit created from it.
        /// </summary>
        private ProcUnit _unitDraggedOntoTheBoard;

		#endregion

		#region Constructor

        /// <summary>
        /// Wires events that InitializeComponent does not: splitter, tab, option-click, scrollbar
        /// and toolbox events.
        /// </summary>
        public DrawingBoard()
        {
            InitializeComponent();            
            // RegisterPermanent is used for every hookup in this constructor; nothing here
            // unregisters them.
            fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
            tc_puoptions.TabSelected.RegisterPermanent(tc_puoptions_TabSelected);
            pn_puselect.AttributeClicked.RegisterPermanent(pn_puselect_AttributeClicked);
            //Vertical ScrollBar
            pn_left.VerticalScrollBar.Show();
            // Bringing the label and then the toolbox to the front decides their docking order
            // inside pn_left, so the label stays at the top and the toolbox fills the space below
            // it.
            lb_elementlist.BringToFront();
            cv_toolbox.BringToFront();
            // Scrolling the left panel's bar moves the toolbox through VerticalScrollBar_Scroll,
            // which copies the bar value into cv_toolbox.ScrollUp.
            pn_left.VerticalScrollBar.ValueChanged.RegisterPermanent(this.VerticalScrollBar_Scroll);
            pn_left.VerticalScrollBar.AttachedToControl = cv_toolbox;
            // A scroll step of 20 moves the toolbox by half of its 40-unit designer grid.
            pn_left.VerticalScrollBar.SmallChange = 20;

            //Unit selected from element list
            cv_toolbox.ObjectClick.RegisterPermanent(UnitSelected);
            // Rerunning pn_left_Resize when the toolbox content height changes recomputes the
            // scroll range, for example after FillCategoryViewer adds items.
            cv_toolbox.EstimatedHeightChanged.RegisterPermanent(pn_left_Resize);
            // Page order sets the indexes used elsewhere: pn_locals is tab 0 and pn_puselect is
            // tab 1.
            tc_puoptions.TabPages.Add(pn_locals);
            tc_puoptions.TabPages.Add(pn_puselect);
            //Register controls for FocusHover
            HoverFocusHelper.RegisterControl(cv_toolbox, null);
            HoverFocusHelper.RegisterControl(pn_puselect, null);
            // Registered as a breaker, so the notes editor is handled apart from the two
            // hover-focus controls above.
            HoverFocusHelper.RegisterBreaker(rtb_notes);

            // Attached here and not in the designer; the handler reads _table, so the notes box
            // should only lose focus after Init has run.
            rtb_notes.LostFocus += rtb_notes_LostFocus;
        }

        /// <summary>
        /// Copies the edited RTF into the project's note form each time the notes box loses focus,
        /// keeping both views of the notes in step.
        /// </summary>
        private void rtb_notes_LostFocus(object sender, EventArgs e)
        {
            _table.Project.Environment.NoteForm.SetText(rtb_notes.Rtf, true);
        }

		#endregion

		#region Methods

		#region Drawing board connection

        /// <summary>
        /// Places the board into pn_right and enables editing and drag and drop. A null board is
        /// ignored. Only the first non-null board is kept in pn, and later calls reattach that same
        /// board.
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

            // When the board is already in pn_right the method ends here, so calling it twice does
            // not subscribe the drag handlers a second time.
            if (pn_right.Contains(pn))
            {
                return;
            }

            pn.AllowBasicUnitSelect = true;
            pn.WarnEmptyPorts = true;

            pn.AllowMoveElements = true;
            pn.AllowPopupPanels = false;

            pn.EnablePlantModifiers(true);

            pn.TabIndex = 4;

            // The board is scrolled by pn_right's own bars instead of bars of its own.
            pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
            pn_right.Controls.Add(pn);

            pn.BringToFront();
            pn.Focus();

            // Must follow the Controls.Add above; the drag handlers it attaches are removed again
            // by DisconnectBDBFromPanel, so each connect and disconnect pair leaves one
            // subscription per event.
            pn_ActivateDragDrop();
        }

        /// <summary>
        /// Undoes ConnectBDBToPanel: unhooks the four drag handlers and removes the board from
        /// pn_right. Does nothing when no board is attached, and pn keeps its reference for a later
        /// reconnect.
        /// </summary>
        public void DisconnectBDBFromPanel()
        {
            if (pn != null && pn_right.Contains(pn))
            {
                pn.DragEnter -= pn_DragEnter;
                pn.DragDrop -= pn_DragDrop;
                pn.DragOver -= pn_DragOver;
                pn.DragLeave -= pn_DragLeave;
                pn_right.Controls.Remove(pn);
            }
        }

        private void pn_ActivateDragDrop()
        {
            if (pn != null)
            {
                pn.AllowDrop = true;
                pn.DragEnter += pn_DragEnter;
                pn.DragDrop += pn_DragDrop;
                pn.DragOver += pn_DragOver;
                pn.DragLeave += pn_DragLeave;
            }
        }

		#endregion

		#region Table panel drag operations

        /// <summary>
        /// Runs repeatedly while the dragged unit moves over the board: the screen point is turned
        /// into board client coordinates and then into table coordinates, the new unit is selected
        /// and moved there, and the board is redrawn.
        /// </summary>
        private void pn_DragOver(object sender, DragEventArgs e)
        {
            if (_unitDraggedOntoTheBoard != null)
            {
                Point clientPoint = pn.PointToClient(new Point(e.X, e.Y));
                PointF tableCoord = pn.PlantView.TableCoords(clientPoint.X, clientPoint.Y);
                pn.PlantView.Selected = _unitDraggedOntoTheBoard;
                pn.MsCreate_UnitMove(tableCoord);
                pn.Refresh();
            }
        }

        /// <summary>
        /// Rolls back a drag that leaves the board. CancelAddingUnit runs first, then the open undo
        /// group is closed and undone, and the redo entry is dropped so the aborted add cannot be
        /// redone. The cursor hidden in pn_DragEnter is shown again in every case.
        /// </summary>
        private void pn_DragLeave(object sender, EventArgs e)
        {
            if (_unitDraggedOntoTheBoard != null)
            {
                _table.CancelAddingUnit(_unitDraggedOntoTheBoard);
                UndoManager.Instance.FinishGroupCommandExecution();
                UndoManager.Instance.Undo(null);

                UndoManager.Instance.DropRedoCommand(null);
            }
            Cursor.Show();
            pn.MsCreate_UnitDropped();
            _unitDraggedOntoTheBoard = null;
        }

        /// <summary>
        /// Toolbox click handler. It makes sure the unit palette has loaded the clicked prototype;
        /// if not, an error box is shown and no drag starts. Otherwise the toolbox selection is
        /// dragged onto the board, which leads into pn_DragEnter.
        /// </summary>
        private void UnitSelected(object sender, ObjectSelectedEventArgs e)
        {
            if (!_table.UnitPalette.EnsureLoad((ProcUnit) e.Object))
            {
                SumoMessageBox.Show(_lang.Translate("@ERROR_DRAWINGBOARD_IO_CANNOTLOADUNIT"),
                    _lang.Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // DoDragDrop blocks until the drop or the cancel is done, so the enter, over, drop and
            // leave handlers all run inside this call.
            if (pn != null) pn.DoDragDrop(cv_toolbox.Selected, DragDropEffects.Move);
        }

        /// <summary>
        /// Starts adding a unit when toolbox data enters the board. A second enter while a unit is
        /// already being dragged is ignored, so leaving and re-entering does not create a second
        /// unit until pn_DragLeave has cleared the field.
        /// </summary>
        private void pn_DragEnter(object sender, DragEventArgs e)
        {
            if (_unitDraggedOntoTheBoard != null)
            {
                return;
            }

            // Only drag data of type ObjectSelectedEventArgs is accepted; any other payload leaves
            // the effect unset and nothing is created.
            var obj = e.Data.GetData(typeof (ObjectSelectedEventArgs)) as ObjectSelectedEventArgs;

            if (obj != null)
            {
                // The undo group opens before the unit is added, so the add and all the moves
                // during the drag undo as one step.
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                _unitDraggedOntoTheBoard = (ProcUnit) obj.Object;
                e.Effect = DragDropEffects.Move;
                Cursor.Hide();

                // The field must hold the prototype at this point because CreateUnit reads it as
                // the source; the result then replaces the prototype.
                _unitDraggedOntoTheBoard = CreateUnit(new Point(e.X, e.Y));
                // When no unit could be created the group is closed at once and the null field
                // leaves later drag events with nothing to do.
                if (_unitDraggedOntoTheBoard == null)
                {
                    UndoManager.Instance.FinishGroupCommandExecution();
                }
                pn.Focus();
            }
        }

        /// <summary>
        /// Commits the drag: closing the undo group turns the add and its moves into one undo step.
        /// Drops without a dragged unit still end the board's create mode and show the cursor
        /// again.
        /// </summary>
        private void pn_DragDrop(object sender, DragEventArgs e)
        {
            if (_unitDraggedOntoTheBoard != null)
            {
                //This way the grouped undo operations are reduced to a single undo.
                if (UndoManager.Instance.FinishGroupCommandExecution() == false)
                {
                    // notify drawing board so it can cancel selected connections
                    pn.PlantView.Selected = null;
                }

                _unitDraggedOntoTheBoard = null;
                pn.Focus();
            }

            pn.MsCreate_UnitDropped();
            Cursor.Show();
        }

        /// <summary>
        /// Adds a copy of the dragged prototype to the table and centres it under the cursor.
        /// Example: a drop at table point (100, 60) for a unit 40 wide and 20 high gives Left 80
        /// and Top 50. Returns null when there is no board or the table returns no unit.
        /// </summary>
        private ProcUnit CreateUnit(Point p)
        {
            if (pn != null)
            {
                Point clientPoint = pn.PointToClient(p);
                PointF tableCoord = pn.PlantView.TableCoords(clientPoint.X, clientPoint.Y);
                var p2 = _table.AddUnit(_unitDraggedOntoTheBoard, true);
                pn.PlantView.Selected = p2;
                pn.PlantView.ClearUnitSelection();
                // The new unit becomes both the focused selection and the only member of the
                // multi-selection.
                pn.PlantView.AddUnitToSelection(p2);
                if (p2 == null)
                {
                    return null;
                }           
                p2.Left = tableCoord.X - p2.Width/2;
                p2.Top = tableCoord.Y - p2.Height/2;
                pn.Refresh();
                // The option pages are refreshed at once instead of waiting for a selection event.
                table_SelectionChanged(this, EventArgs.Empty);
                return p2;
            }
            return null;
        }

		#endregion
        
		#region Initialization

        /// <summary>
        /// Stores the working table, registers translated label and tab texts, and restores the
        /// splitter ratios saved in the project when there is a project.
        /// </summary>
        public void Init(WorkingTable table)
        {
            _table = table;

            _lang.AddControl(lb_elementlist, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_LABEL_ELEMENTLIST");
            _lang.AddControl(lb_notes, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_LABEL_NOTES");
            _lang.AddControl(pn_locals, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_BUTTON_AUTO");
            _lang.AddControl(pn_puselect, LanguageSupport.ControlText, "@TR_DRAWINGBOARD_BUTTON_MANUAL");

            if (_table.Project != null)
            {
                fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
                fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
            }

            // Resets the remembered category states, leaving "Bioreactors" recorded as open for
            // the next toolbox fill.
            _categoryClosed.Clear();
            _categoryClosed["Bioreactors"] = false;
        }
        
        /// <summary>
        /// Rebuilds the toolbox with the default prototype of every multi-unit whose type is one of
        /// the given types. Category open states are saved before Clear and applied again after
        /// Sort. With no arguments the toolbox ends up empty.
        /// </summary>
        public void FillCategoryViewer(params ProcUnitType[] args)
        {            
            foreach (var kv in cv_toolbox.Categories)
            {
                _categoryClosed[kv.Key] = kv.Value.Closed;
            }
            
            cv_toolbox.Clear();
                        
            foreach (var pu in args)
            {
                foreach (var mpu in UnitPalette.Instance().MultiPUs.Values)
                {
                    var p = mpu.DefaultPrototype;
                    if (p != null && p.Shared.MultiPU.ProcUnitType == pu)
                    {
                        // Each icon is drawn at the prototype's own width and height, with the
                        // fractional part cut off by the int casts.
                        var bmp = new Bitmap((int)p.Width, (int)p.Height);
                        var g = Graphics.FromImage(bmp);

                        // The image list is swapped for just its last entry while the icon is
                        // painted, then restored in full below, so the palette prototype keeps all
                        // its images.
                        var hiresimages = p.Shared.Images.ToList();
                        p.Shared.Images.Clear();
                        p.Shared.Images.Add(hiresimages[hiresimages.Count - 1]);

                        var ppo = ProcUnit.PUPaintOptions.Envless;
                        // A prototype whose file proxy is marked "_FAILED_" is painted in the
                        // error style so it stands out in the toolbox.
                        if (p.Shared.ProxyForFile == "_FAILED_")
                        {
                            ppo |= ProcUnit.PUPaintOptions.Errorous;
                        }

                        // Painting is centred in the bitmap at scale 1 without environment
                        // decorations.
                        p.PaintRec(g, bmp.Width/2, bmp.Height/2, bmp.Width, bmp.Height, 1, ppo);
                        g.Dispose();

                        p.Shared.Images.Clear();
                        p.Shared.Images.AddRange(hiresimages);

                        cv_toolbox.AddObject(p, bmp, p.Shared.MultiPU.CompName, p.Shared.Category);
                    }
                }
            }

            cv_toolbox.Sort();

            // Only categories that were recorded before get their state back; new ones keep the
            // state AddObject gave them.
            foreach (var kv in cv_toolbox.Categories)
            {
                if (_categoryClosed.ContainsKey(kv.Key))
                {
                    kv.Value.Closed = _categoryClosed[kv.Key];
                }
            }
        }

        /// <summary>
        /// Updates the option pages for the board's current selection. The option scroll is reset
        /// only when the selection differs from the unit shown before.
        /// </summary>
        internal void table_SelectionChanged(object sender, EventArgs e)
        {
            if (_elementinfoshown != pn.PlantView.Selected)
            {
                pn_puselect.VerticalScrollBar.Value = 0;
            }
            _elementinfoshown = pn.PlantView.Selected;

            // While the global "Energy" attribute is off, pipe units are treated as no selection
            // and their options are not shown.
            if (_elementinfoshown != null && !_table.GetGlobalAttributeValue("Energy") && UnitPalette.Instance().IsPipeUnit(_elementinfoshown))
            {
                _elementinfoshown = null;
            }

            if (_elementinfoshown != null)
            {
                // When AutoChosenPU is false tab 1 is chosen, otherwise tab 0. A unit whose
                // multi-unit has no GUI groups always gets tab 1 with the locals page disabled.
                var automatic = !pn.PlantView.Selected.AutoChosenPU;
                bool autoonly = false;
                if (pn.PlantView.Selected != null && pn.PlantView.Selected.Shared.MultiPU.ModelBased.GUIGroups.Count == 0)
                {
                    autoonly = true;
                    automatic = true;
                }
                tc_puoptions.SelectTab(automatic ? 1 : 0, true);
                pn_locals.Enabled = !autoonly;
            }
            else
            {
                // With nothing to show the option list is emptied and the locals page enabled
                // again.
                pn_puselect.Clear();
                pn_locals.Enabled = true;
            }

            tc_puoptions.RefreshButtons();
            pn.Focus();
        }

        /// <summary>
        /// Starts listening to board selection changes while this tab is active and fills the
        /// option pages once for the current selection; OnTabPanelLeft removes that listener.
        /// </summary>
        protected override void OnTabPanelEntered()
        {
            _debug_test = pn.PlantView;
            pn.PlantView.SelectionChanged.RegisterPermanent(this.table_SelectionChanged);
            table_SelectionChanged(this, EventArgs.Empty);
        }
        
        protected override void OnTabPanelLeft()
        {
            pn.PlantView.SelectionChanged.Unregister(table_SelectionChanged);
        }

		#endregion
        
		#region Panel XML methods

        public void ClearControl()
        {}
        
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {}

        /// <summary>
        /// Pass the node to the plant-wide settings when it holds an srtdefinition element
        /// </summary>
        /// <param name="node"></param>
        public void FromXML(XmlNode node)
        {
            // Each child named "srtdefinition" leads to one call that receives the whole node
            // passed in, not just that child.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "srtdefinition")
                {
                    _table.Project.Environment.PlantWide.FromXML(node);
                }
            }
        }
        
        /// <summary>
        /// Save the notes into the data folder of the project
        /// </summary>
        /// <param name="project">The project to save the notes for</param>
        /// <param name="filename">The file the notes are saved under</param>
        /// <param name="rtf">if true, notes is stored in RTF format</param>
        public void SaveNote(BasicProject project, string filename, bool rtf)
        {
            // Notes are written to the given file name inside the project data folder, as RTF or
            // as plain text.
            try
            {
                string name = System.IO.Path.Combine(project.ProjectDataPath, filename);

                if (rtf)
                {
                    // The RichTextBox must be used on the thread that created it, so a call from
                    // another thread is marshalled with Invoke.
                    if (this.InvokeRequired)
                    {
                        this.Invoke((MethodInvoker)(() => 
                        {
                            rtb_notes.SaveFile(name);
                        }));
                    }
                    else
                    {
                        rtb_notes.SaveFile(name);
                    }
                }
                else
                {
                    using (var sw = new System.IO.StreamWriter(name))
                    {
                        sw.Write(rtb_notes.Text);
                    }
                }
            }
            catch (Exception exc)
            {
                // On failure the text is copied to the clipboard so the user's notes are not lost,
                // then an error box is shown.
                SumoLogger.LogException(exc);
                ClipboardWrapper.SetText(rtb_notes.Text);
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_NOTES_UNABLETOSAVENOTES"),
                    LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Load the notes from the data folder of the project
        /// </summary>
        /// <param name="project"></param>
        /// <param name="filename">The file the notes are saved under</param>
        /// <param name="rtf">if true, notes is loaded as RTF</param>
        public bool LoadNote(BasicProject project, string filename, bool rtf)
        {
            // Returns true only when the file exists and was read and applied. A missing file
            // returns false without any message; a read error also returns false after logging and
            // adding a warning to the project's error list.
            try
            {
                var name = System.IO.Path.Combine(project.ProjectDataPath, filename);
                if (SumoFileHandler.Exists(name))
                {
                    using (var sr = new System.IO.StreamReader(name))
                    {
                        var contents = sr.ReadToEnd();
                        // The file is read on the calling thread, and only the assignment to the
                        // notes box is run on the main form's thread.
                        project.Environment.MainForm.Invoke((MethodInvoker)(() =>
                        {
                            if (rtf)
                            {
                                rtb_notes.Rtf = contents;
                            }
                            else
                            {
                                rtb_notes.Text = contents;
                            }
                        }));
                    }
                    return true;
                }
            }
            catch (Exception exc)
            {
                SumoLogger.LogException(exc);
                project.ErrorManager.AddError(BasicErrorTypes.Warning,
                    LanguageSupport.Instance().
                        Translate("@PROJECTISSUE_UNABLETOLOADNOTES"),
                    LanguageSupport.Instance().
                        Translate("@PROJECTISSUE_UNABLETOLOADNOTES_SUGGESTION"), 0);
            }
            
            return false;
        }

		#endregion

        #region Events

        /// <summary>
        /// Stores the new splitter ratios in the project; Init and DrawingBoard_VisibleChanged read
        /// them back into fp.
        /// </summary>
        private void fp_SplitterMoved(object sender, EventArgs e)
        {
            _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
            _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
        }

        /// <summary>
        /// Rescales toolbox spacing, the tab button height and the formatter bar height by the DPI
        /// factor. Example: a scale of 1.5 gives CategorySpace and ItemSize 45, GridSize 52.5,
        /// ButtonHeight 30 and a formatter height of 30.
        /// </summary>
        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            cv_toolbox.CategorySpace = 30*DPI.DPIScale;
            cv_toolbox.ItemSize = 30*DPI.DPIScale;
            cv_toolbox.GridSize = 35*DPI.DPIScale;
            tc_puoptions.ButtonHeight = (int)(20 * DPI.DPIScale);
            rtb_formatter.Height = (int)(20 * DPI.DPIScale);
        }

        /// <summary>
        /// Switches every selected unit of the same multi-unit to the unit named in Msg2; units of
        /// another multi-unit, or already using that unit, are skipped. All changes run in one undo
        /// group, and none is opened when nothing changes.
        /// </summary>
        private void AttributeClicked_Manual(DoubleStringEventArgs e)
        {
            var newpu = UnitPalette.Instance().Units[e.Msg2];

            var commands = new List<ICommand>();
            foreach (var unit in pn.PlantView.SelectedUnits)
            {
                if (unit.Shared.MultiPU == newpu.Shared.MultiPU && unit.Shared.CompName != newpu.Shared.CompName)
                {
                    commands.Add(new ChangeProcessUnitCommand(_table.Project, unit, newpu, false, null));
                }
            }   

            if (commands.Count > 0)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (var command in commands)
                {
                    UndoManager.Instance.Execute(command);
                }

                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }
        
        /// <summary>
        /// Toggles the attribute named in Msg2. The new value is the opposite of the focused unit's
        /// value and is applied to every selected unit that has that attribute and does not already
        /// hold the value. Example: focused unit true gives false, and only selected units now true
        /// get a command.
        /// </summary>
        private void AttributeClicked_Attribute(DoubleStringEventArgs e)
        {
            var commands = new List<ICommand>();
            bool newValue = !pn.PlantView.Selected.Attributes.PULevelAttributes[e.Msg2].Value;

            foreach (var unit in pn.PlantView.SelectedUnits)
            {
                if (unit.Attributes.PULevelAttributes.ContainsKey(e.Msg2) && unit.Attributes.PULevelAttributes[e.Msg2].Value != newValue)
                {
                    commands.Add(new ChangeAttribute(unit, e.Msg2, newValue));
                }
            }

            if (commands.Count > 0)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (var command in commands)
                {
                    UndoManager.Instance.Execute(command);
                }

                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }
        
        /// <summary>
        /// Sets option group Msg1 to symbol Msg2 on every selected unit with the same component
        /// name as the focused unit, skipping units where that symbol is already chosen.
        /// </summary>
        private void AttributeClicked_GUIGroup(DoubleStringEventArgs e)
        {
            var commands = new List<ICommand>();
            foreach (var unit in pn.PlantView.SelectedUnits)
            {
                if (unit.Shared.CompName == pn.PlantView.Selected.Shared.CompName
                    && unit.ModelBased.GUIGroups[e.Msg1].Selected.Symbol != e.Msg2)
                {
                    commands.Add(new ChangePUOption(_table.Project, unit, e));
                }
            }
            if (commands.Count > 0)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (var command in commands)
                {
                    UndoManager.Instance.Execute(command);
                }

                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }

        private void AttributeClicked_AttributeGroup(DoubleStringEventArgs e)
        {
            // Strips the three-character "__/" prefix that pn_puselect_AttributeClicked used to
            // route here, so "__/x" names group "x".
            string attributegroup = e.Msg1.Substring(3);

            var commands = new List<ICommand>();
            foreach (var unit in pn.PlantView.SelectedUnits)
            {
                if (unit.Shared.CompName == pn.PlantView.Selected.Shared.CompName
                    && unit.Attributes.AttributeGroups[attributegroup].Selected.Symbol != e.Msg2)
                {
                    // Each command also receives the AutoChosenPU flag of the unit shown in the
                    // option pages.
                    commands.Add(new ChangeAttributeGroupSelection(unit, attributegroup, e.Msg2, _elementinfoshown.AutoChosenPU));
                }
            }

            if (commands.Count > 0)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                foreach (var command in commands)
                {
                    UndoManager.Instance.Execute(command);
                }

                UndoManager.Instance.FinishGroupCommandExecution();
            }
        }

        /// <summary>
        /// Routes an option click by its Msg1 tag: "__Manual" for a unit swap, "__Attributes" for
        /// an attribute toggle, a "__/" prefix for an attribute group, and anything else for a GUI
        /// option group. The option pages and the board are refreshed afterwards in every case.
        /// </summary>
        private void pn_puselect_AttributeClicked(object sender, DoubleStringEventArgs e)
        {
            if (e.Msg1 == "__Manual")
            {
                AttributeClicked_Manual(e);

            }
            else if (e.Msg1 == "__Attributes")
            {
                AttributeClicked_Attribute(e);
            }
            else if (e.Msg1.StartsWith("__/"))
            {
                AttributeClicked_AttributeGroup(e);
            }
            else
            {
                AttributeClicked_GUIGroup(e);
            }
            table_SelectionChanged(this, EventArgs.Empty);
            pn.PleaseRefresh();
        }

        /// <summary>
        /// Reacts to the option tab switch. Ignored while no unit is shown.
        /// </summary>
        private void tc_puoptions_TabSelected(object sender, EventArgs e)
        {
            if (_elementinfoshown == null)
            {
                return;
            }

            if (tc_puoptions.SelectedIndex == 0) //Locals
            {
                if (pn.PlantView.Selected != null)
                {
                    _elementinfoshown = pn.PlantView.Selected;
                    if (!pn.PlantView.Selected.AutoChosenPU)
                    {
                        // When the focused unit's AutoChosenPU is false, a prototype is chosen
                        // from the table and swapped in through an undoable command before the
                        // option list is rebuilt.
                        var modReplacements = new Dictionary<string, Attribute<string>>();

                        ProcUnit p2 = _elementinfoshown.ModelBased.ChoosePrototype(_table, out modReplacements);
                        UndoManager.Instance.Execute(new ChangeProcessUnitCommand(_table.Project, _elementinfoshown, p2, true, modReplacements));
                        
                    }
                }
                // The scroll offset is read before SelectPU and written back after it, so the list
                // stays at the same place.
                float scroll = pn_puselect.VerticalScrollBar.Value;
                pn_puselect.SelectPU(pn.PlantView.Selected, pn.PlantView.SelectedUnits, false);
                // The option list control is put into the locals page for this tab.
                pn_locals.Controls.Add(pn_puselect);
                pn_puselect.VerticalScrollBar.Value = scroll;
            }
            else //Manual
            {
                float scroll = pn_puselect.VerticalScrollBar.Value;
                pn_puselect.SelectPU(pn.PlantView.Selected, pn.PlantView.SelectedUnits, true);
                pn_puselect.VerticalScrollBar.Value = scroll;
            }

            pn.PleaseRefresh();
        }

        /// <summary>
        /// Set by every text change of the notes box; nothing in this class sets it back to false.
        /// </summary>
        public bool NotesChanged { get; set; }

        private void rtb_notes_TextChanged(object sender, EventArgs e)
        {
            NotesChanged = true;
        }

        /// <summary>
        /// GetNoteRtf and SetNoteRtf read and replace the notes box's full RTF content.
        /// </summary>
        public string GetNoteRtf()
        {
            return rtb_notes.Rtf;
        }
        public void SetNoteRtf(string rtf)
        {
            rtb_notes.Rtf = rtf;
        }

        #endregion Events

		#endregion
    }
}
