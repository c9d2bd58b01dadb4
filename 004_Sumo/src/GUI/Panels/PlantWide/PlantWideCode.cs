/*
 * Hosts the plant-wide equation editor as four panes: a button column that creates equation tabs
 * from named schemes, a drawing board of the plant, the variable list of the selected tab, and the
 * strip of equation tabs. Creating, renaming and deleting tabs runs through UndoManager commands.
 * Controller and calculation buttons also add a unit to the working table and link it to its tab
 * through PlantwideOwner, inside one group command so that a single undo reverts both. Init must
 * run before tabs are created or loaded, because those paths read _table.Project, and
 * FillControllers builds the button rows from the UnitPalette. Splitter fractions live on the
 * project, and ObjectXML and FromXML save and restore the tabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Panels.PlantWide.Commands;

namespace Sumo.GUI.Panels.PlantWide
{
  internal partial class PlantWideCode : SumoTabPanel
  {
    /// <summary>
    /// Set by Init and read by nearly every handler through _table.Project, so those handlers
    /// assume Init has already run.
    /// </summary>
    private WorkingTable _table;
    /// <summary>
    /// Bound to the first non-null board passed to ConnectBDBToPanel, and later calls keep this
    /// one.
    /// </summary>
    private BasicDrawingBoard pn;
    /// <summary>
    /// The tab whose chart ChoicesInvalidated event this panel is subscribed to, kept so
    /// tc_TabSelected can unsubscribe it before switching tabs.
    /// </summary>
    private GeneralEquationTab _lastSelected;
    /// <summary>
    /// The controller or calculation unit added most recently, under which the next one is stacked.
    /// For example, a last unit at Y=100 with height 40 and a new unit of height 20 put the new one
    /// at Y = 100 + (40+20)/2 = 130.
    /// </summary>
    private ProcUnit _lastPlacedController;
    /// <summary>
    /// Visibility toggles for the controller and calculation button groups, flipped by the two
    /// header buttons.
    /// </summary>
    private bool _controllersShown;
    private bool _calcsShown;

    public BasicProject Project { get; set; }

    /// <summary>
    /// Returns a new list in tab order, so changing the list does not change tc. GetPages returns
    /// the same thing.
    /// </summary>
    public List<GeneralEquationTab> GetEquationPages()
    {
      List<GeneralEquationTab> result = new List<GeneralEquationTab>();
      foreach (GeneralEquationTab equationTab in tc.TabPages)
        result.Add(equationTab);

      return result;
    }

    /// <summary>
    /// Replaces every tab with the given list and keeps the selected index when it is still in
    /// range, otherwise selects the last tab. For example, index 3 with 2 new tabs selects index 1.
    /// With an empty list it passes -1, the value Init also uses to select nothing.
    /// </summary>
    public void SetEquationPages(List<GeneralEquationTab> tabs)
    {
      // -1 means no tab was selected, and it is treated as 0 so the first new tab gets selected.
      int lastSelectedIndex = tc.SelectedIndex;
      if (lastSelectedIndex == -1)
      {
        lastSelectedIndex = 0;
      }

      // Layout stays suspended while pages are cleared and re-added, so it runs once at
      // ResumeLayout and not once per page.
      tc.SuspendLayout();
      tc.TabPages.Clear();

      foreach (GeneralEquationTab equationTab in tabs)
        tc.TabPages.Add(equationTab);

      if (tabs.Count > lastSelectedIndex)
      {
        tc.SelectTab(lastSelectedIndex, true);
      }
      else
      {
        tc.SelectTab(tc.TabPages.Count - 1, true);
      }
      tc.ResumeLayout(true);
      tc.Refresh();
    }

    /// <summary>
    /// Buttons built by FillControllers and shown or hidden as a group by the header buttons'
    /// toggles.
    /// </summary>
    private List<SimulateButton> _controllerButtons = new List<SimulateButton>();
    private List<SimulateButton> _calcButtons = new List<SimulateButton>();
    /// <summary>
    /// Invoked if a tab is deleted.
    /// </summary>
    public Event<GeneralEquation> TabBeingDeleted = new Event<GeneralEquation>(true);

    /// <summary>
    /// Wires permanent handlers. The three UndoManager events all repaint tc, so tab titles follow
    /// an execute, undo or redo.
    /// </summary>
    public PlantWideCode()
    {
      InitializeComponent();

      fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);
      pn_table.Padding = new Padding(0, 0, 0, 0);

      HoverFocusHelper.RegisterBreaker(tb_renametab);
      tc.TabSelected.RegisterPermanent(new EventHandler<EventArgs>(tc_TabSelected));

      bt_sum.Icon = ImageCache.Sum;
      bt_ratio.Icon = ImageCache.Ratio;
      bt_openControllers.Icon = ImageCache.OpenControllers;
      bt_openCalcs.Icon = ImageCache.OpenStatistics;

      // An empty ContextMenu replaces the text box's default edit menu while a tab is being
      // renamed.
      tb_renametab.ContextMenu = new System.Windows.Forms.ContextMenu();
      UndoManager.Instance.Executed.RegisterPermanent(UndoManager_Executed);
      UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Executed);
      UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Executed);
    }

    /// <summary>
    /// Re-runs the selection handler (with null event args) so the variable list matches the
    /// current tab, then lays out the button column again.
    /// </summary>
    protected override void OnTabPanelEntered()
    {
      tc_TabSelected(this, null);
      pn_left.UpdateLayout();
    }

    protected override void OnTabPanelLeft()
    {
    }

    /// <summary>
    /// Undo events can arrive on another thread, so the handler calls itself again on the UI thread
    /// through Invoke before it touches tc.
    /// </summary>
    private void UndoManager_Executed(object sender, UndoableCommandEventArgs e)
    {
      if (InvokeRequired)
      {
        Invoke(new MethodInvoker(
                 () => UndoManager_Executed(sender, e)));
        return;
      }

      tc.Refresh();
    }

    /// <summary>
    /// Appends layout rows in a fixed order: srt, sum, ratio, flowdep, the controllers header and
    /// its unit buttons, the calculations header and its unit buttons, and plantwide last. Rows are
    /// added, not replaced. The three fixed icons come from palette entries looked up by key.
    /// </summary>
    public void FillControllers()
    {
      bt_srt.Icon = UnitPalette.Instance().Units["srticon"].Shared.Images[0].Image;
      bt_flowdep.Icon = UnitPalette.Instance().Units["flowdepicon"].Shared.Images[0].Image;
      bt_plantwide.Icon = UnitPalette.Instance().Units["plantfactory"].Shared.Images[0].Image;


      pn_left.Rows.Add(new DyLayoutRow(bt_srt, 40));
      pn_left.Rows.Add(new DyLayoutRow(bt_sum, 40));
      pn_left.Rows.Add(new DyLayoutRow(bt_ratio, 40));

      pn_left.Rows.Add(new DyLayoutRow(bt_flowdep, 40));

      pn_left.Rows.Add(new DyLayoutRow(bt_openControllers, 40));
      // A button is made only for plantwide units of category "Controllers" whose ValidModels does
      // not contain "!-none-!". Each starts hidden and carries its palette unit in Tag so
      // ControllerButton_Click can create an instance from it.
      foreach (ProcUnit pu in UnitPalette.Instance().Units.Values)
      {
        if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Plantwide
            && pu.Shared.MultiPU.Category == "Controllers"
            && !pu.Shared.ValidModels.Contains("!-none-!"))
        {
          SimulateButton b = new SimulateButton();
          b.Icon = pu.GetStandardImage();
          b.Tag = pu;
          LanguageSupport.Instance().AddControl(b, LanguageSupport.ControlTextPC, pu.Shared.CompName);
          b.Visible = false;
          b.Click += new EventHandler(ControllerButton_Click);
          pn_left.Controls.Add(b);
          pn_left.Rows.Add(new DyLayoutRow(b, 40, true, 20));
          _controllerButtons.Add(b);
        }
      }

      pn_left.Rows.Add(new DyLayoutRow(bt_openCalcs, 40));
      // Same selection for category "Statistics", and these buttons route to CalcButton_Click.
      foreach (ProcUnit pu in UnitPalette.Instance().Units.Values)
      {
        if (pu.Shared.MultiPU.ProcUnitType == ProcUnitType.Plantwide
            && pu.Shared.MultiPU.Category == "Statistics"
            && !pu.Shared.ValidModels.Contains("!-none-!"))
        {
          SimulateButton b = new SimulateButton();
          b.Icon = pu.GetStandardImage();
          b.Tag = pu;
          LanguageSupport.Instance().AddControl(b, LanguageSupport.ControlTextPC, pu.Shared.CompName);
          b.Visible = false;
          b.Click += new EventHandler(CalcButton_Click);
          pn_left.Controls.Add(b);
          pn_left.Rows.Add(new DyLayoutRow(b, 40, true, 20));
          _calcButtons.Add(b);
        }
      }

      pn_left.Rows.Add(new DyLayoutRow(bt_plantwide, 40));
    }

    /// <summary>
    /// Hides any open rename box, moves the ChoicesInvalidated subscription from the previous tab
    /// to the new one, and refills the variable panel from the new tab's chart. With no tab
    /// selected it empties the panel instead.
    /// </summary>
    void tc_TabSelected(object sender, EventArgs e)
    {
      tb_renametab.Visible = false;
      if (_lastSelected != null)
      {
        _lastSelected.Chart.ChoicesInvalidated.Unregister(Chart_ChoicesInvalidated);
      }

      _lastSelected = tc.SelectedTab as GeneralEquationTab;
      if (tc.SelectedTab == null)
      {
        pn_variables.Controls.Clear();
        pn_variables.UpdateScrollbar();
      }
      else
      {
        _lastSelected.Chart.PlaceVariableChoices(pn_variables);
        _lastSelected.Chart.ChoicesInvalidated.RegisterProject(Chart_ChoicesInvalidated);
      }
    }

    /// <summary>
    /// Rebuilds the variable list whenever the subscribed chart reports that its choices changed.
    /// </summary>
    private void Chart_ChoicesInvalidated(object sender, EventArgs e)
    {
       _lastSelected.Chart.PlaceVariableChoices(pn_variables);
    }

    /// <summary>
    /// Stores the table, registers translation keys for the fixed labels, clears all tabs, and
    /// restores the splitter fractions when a project is present.
    /// </summary>
    public void Init(WorkingTable table, MixedSettingsMgr settings)
    {
      _table = table;

      LanguageSupport lang = LanguageSupport.Instance();
      lang.AddControl(lb_variables, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_VARIABLES_LIST");
      lang.AddControl(bt_srt, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_SRT");
      lang.AddControl(bt_sum, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_SUM");
      lang.AddControl(bt_ratio, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_RATIO");
      lang.AddControl(bt_flowdep, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_FLOWDEP");
      lang.AddControl(bt_openControllers, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_CONTROLLERS");
      lang.AddControl(bt_openCalcs, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_CALS");
      lang.AddControl(bt_plantwide, LanguageSupport.ControlText, "@TR_PLANTWIDE_LABEL_BUTTON_XLSX");

      tc.TabPages.Clear();
      tc.SelectTab(-1, false);

      if (_table.Project != null)
      {
        fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
      }

      tc.AllowDrop = true;
    }

    /// <summary>
    /// Sets the board up for plant-wide use: units can be selected but not moved, controllers can
    /// be moved, and popups and plant modifiers are off. It then docks the board into pn_right
    /// using pn_right's scrollbars. It returns early when the board is null or already in pn_right,
    /// so MouseDown is not hooked twice.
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

      if (pn_right.Contains(pn))
      {
        return;
      }

      pn.AllowBasicUnitSelect = true;
      pn.WarnEmptyPorts = false;
      pn.AllowMoveElements = false;
      pn.AllowPopupPanels = false;
      pn.AllowRectangleUnitSelect = true;
      pn.EnablePlantModifiers(false);
      pn.AllowMoveControllers = true;
      pn.BackColor = Color.White;
      pn.Dock = DockStyle.Fill;
      pn.Location = new Point(0, 10);
      pn.Name = "pn";
      pn.Size = new Size(530, 28);
      pn.TabIndex = 1;
      pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
      pn.MouseDown += pn_MouseDown;
      pn_right.Controls.Add(pn);
      pn.BringToFront();
    }

    /// <summary>
    /// Only unhooks MouseDown. The board stays in pn_right and pn keeps its reference.
    /// </summary>
    public void DisconnectBDBFromPanel()
    {
      if (pn != null && pn_right.Contains(pn))
      {
        pn.MouseDown -= pn_MouseDown;
      }
    }

    /// <summary>
    /// A left press on a board that is not dragging starts a drag-drop of the clicked connector, or
    /// else of the multi-selection, or else of the single selected unit. These can then be dropped
    /// onto equation charts. A double-click goes to the board's own handler and starts no drag. The
    /// connector is tested first, so it wins where it overlaps a unit.
    /// </summary>
    private void pn_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;
      if (pn.DraggingState == DragEnum.None || pn.DraggingState == DragEnum.PrepareUnitMoveDisabled)
      {
        if (e.Clicks == 2)
        {
          pn.BasicDrawingBoard_MouseDoubleClick(sender, e);
          return;
        }

        // Converts control pixels to plant table coordinates before hit testing.
        PointF pt = pn.PlantView.TableCoords(e.X, e.Y);
        if (pn.PlantView.SelectConnector(pt.X, pt.Y) != null)
          pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedConn), DragDropEffects.All);
        else if ((pn.PlantView.SelectUnit(pt.X, pt.Y, false) != null))
        {
          if (pn.PlantView.SelectedUnits.Any())
            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.SelectedUnits), DragDropEffects.All);
          else if (pn.PlantView.Selected != null)
            pn.DoDragDrop(new DropDrawingboardObjectArgs(pn.PlantView.Selected), DragDropEffects.All);
        }
      }
    }

    /// <summary>
    /// Only after a successful load is each tab handed the project's engine.
    /// </summary>
    public void OnModelLoaded(object sender, ModelLoadedArgs e)
    {
      if (!e.Success)
        return;

      foreach (GeneralEquationTab ge in tc.TabPages)
      {
        ge.OnSuccessfulModelLoad(_table.Project.Engine);
      }
    }
     
    /// <summary>
    /// Re-reads the project's splitter fractions every time the panel becomes visible, and
    /// fp_SplitterMoved writes them back.
    /// </summary>
    private void Monitor_VisibleChanged(object sender, EventArgs e)
    {
      if (Visible && _table != null)
      {
        fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
      }
    }

    /// <summary>
    /// A right click on a header selects that tab first, so the menu's Delete and Rename act on it,
    /// then opens the menu at the cursor.
    /// </summary>
    private void tc_MouseClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        for (int i = 0; i < tc.TabCount; i++)
        {
          if (tc.GetTabRect(i).Contains(e.Location))
          {
            tc.SelectTab(i, false);
            tabsContextMenu.Show(tc, e.Location);
          }
        }
      }
    }

    /// <summary>
    /// Disposes each page's control before clearing the tabs and selects nothing, whereas
    /// ClearPages only removes the tabs.
    /// </summary>
    public void ClearControl()
    {
      foreach (ITCPage thp in tc.TabPages)
        thp.ITCPage_Control.Dispose();
      tc.TabPages.Clear();
      tc.SelectTab(-1, false);
    }

    /// <summary>
    /// Writes a PlantWide element around each tab's XML, indented two more spaces, in tab order.
    /// FromXML reads these children back.
    /// </summary>
    public void ObjectXML(IStringBuilder sbuilder, string tab)
    {
      sbuilder.Append(tab);
      ProjectXmlHelper.StartXmlTag(sbuilder, "PlantWide");
      sbuilder.Append(">\n");
      foreach (GeneralEquationTab et in tc.TabPages)
        et.ObjectXML(sbuilder, tab + "  ");
      ProjectXmlHelper.CloseXmlTag(sbuilder, "PlantWide");
    }

    /// <summary>
    /// Each "generalequation" child becomes a tab through its scheme, added with an undoable
    /// command, and then loads its own XML. Unknown elements add a project error, and loading goes
    /// on. An exception in one child removes that tab, records an error and logs it, then moves on
    /// to the next child.
    /// </summary>
    public void FromXML(XmlNode node)
    {
      foreach (XmlNode childNode in node.ChildNodes)
      {
        GeneralEquationTab tab = null;
        try
        {
          switch (childNode.Name)
          {
            case "generalequation":
              string scheme = ProjectXmlHelper.ReadParamString(childNode, "scheme", "");
              tab = CreateTabFromScheme(scheme, true);
              if (tab != null)
              {
                tab.FromXML(childNode);
              }

              // After loading, an SRT tab resets the upper operand of its root division to the
              // M_XTSSforSRT parameter.
              if (scheme == "SRT")
              {
                (tab.Chart.RootElement as EqDivision).Upper.SetParameters(new[] { "M_XTSSforSRT" });
              }
              else if (scheme == "CONTROLLER")
              {
                // A controller tab is kept only when it resolves to a target unit. The unit's
                // PlantwideOwner is then pointed back at the tab. Removal here edits tc.TabPages
                // directly, outside the undo manager.
                EqController c = tab.Chart.RootElement as EqController;
                if (c == null
                    || c.Controller == null || c.Controller.Target == null || c.Controller.Target.Unit == null)
                {
                  tc.TabPages.Remove(tab);
                }
                else
                {
                  c.Controller.Target.Unit.PlantwideOwner = tab;
                }
              }
              else if (scheme == "CALCULATION")
              {
                // Same rule as for controllers, applied to calculation tabs with an EqCalc root.
                EqCalc c = tab.Chart.RootElement as EqCalc;
                if (c == null
                    || c.Controller == null || c.Controller.Target == null || c.Controller.Target.Unit == null)
                {
                  tc.TabPages.Remove(tab);
                }
                else
                {
                  c.Controller.Target.Unit.PlantwideOwner = tab;
                }
              }
              break;

            default:
              _table.Project.ErrorManager.AddError(BasicErrorTypes.Error, LanguageSupport.Instance().
                  Translate("@PROJECTISSUES_UNKNOWNPLANTWIDE", childNode.Name),
                  LanguageSupport.Instance().Translate("@PROJECTISSUES_UNKNOWNPLANTWIDE_SUGGESTION"), Constants.IssuePriorities.PlantWide);
              break;
          }
        } catch (Exception exc)
        {
          // Generic title used in the error text when the failure came before any tab was created.
          string title = "a plantwide equation";
          if (tab != null)
          {
            title = tab.Title;
            tc.TabPages.Remove(tab);
          }
          _table.Project.ErrorManager.AddError(BasicErrorTypes.Error, string.Format("could not load {0} in plantwide", title), "",Constants.IssuePriorities.PlantWide);
          SumoLogger.LogException(exc);
        }
      }
    }

    /// <summary>
    /// Compares the visible Text, while ContainsTabWithSumoName compares the internal SumoName used
    /// to make tab names unique. Both cast every page to GeneralEquationTab.
    /// </summary>
    private bool ContainsTabWithTitle(string name)
    {
      foreach (ITCPage thp in tc.TabPages)
      {
        if (((GeneralEquationTab)thp).Text == name)
          return true;
      }
      return false;
    }

    private bool ContainsTabWithSumoName(string name)
    {
      foreach (ITCPage thp in tc.TabPages)
      {
        if (((GeneralEquationTab)thp).SumoName == name)
          return true;
      }
      return false;
    }

    public List<GeneralEquationTab> GetPages()
    {
      List<GeneralEquationTab> result = new List<GeneralEquationTab>();
      foreach (GeneralEquationTab equationTab in tc.TabPages)
        result.Add(equationTab);
      return result;
    }

    /// <summary>
    /// Removes tabs without disposing their controls or resetting the selection, unlike
    /// ClearControl.
    /// </summary>
    public void ClearPages()
    {
      tc.TabPages.Clear();
    }

    /// <summary>
    /// Lays the hidden text box exactly over the selected tab's header, fills it with the current
    /// title and selects it all. tb_renametab_KeyPress then commits or cancels.
    /// </summary>
    private void mi_rename_Click(object sender, EventArgs e)
    {
      if (tc.SelectedTab != null)
      {
        int i = tc.SelectedIndex;
        Rectangle r = tc.GetTabRect(i);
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

    private void tb_renametab_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Enter commits through an undoable rename when the text is not blank. Blank text just
      // closes the box and leaves the name unchanged. Handled stops the key from reaching the text
      // box, and refreshing pn_table repaints the header under the hidden box.
      if (e.KeyChar == '\r')
      {
        if (tc.SelectedTab != null
            && !string.IsNullOrWhiteSpace(tb_renametab.Text))
        {
          //rename the plantwide equation's internal name as well (needed for TC counting)
          UndoManager.Instance.Execute(new RenamePlantwideTabCommand(_table.Project, this,
                                          tc.SelectedTab as GeneralEquationTab, tb_renametab.Text));
        }
        e.Handled = true;
        tb_renametab.Visible = false;
        pn_table.Refresh();
      }
      else if (e.KeyChar == 27)
      {
        tb_renametab.Visible = false;
        e.Handled = true;
        pn_table.Refresh();
      }
    }

    /// <summary>
    /// For controller and calculation tabs, the owning unit is removed from the plant view and the
    /// method returns, so the tab is not deleted here. Other tabs are deleted inside a group
    /// command. Whatever TabBeingDeleted subscribers execute for references to the equation is then
    /// undone together with the deletion.
    /// </summary>
    private void mi_delete_Click(object sender, EventArgs e)
    {
      GeneralEquationTab equationTab = tc.SelectedTab as GeneralEquationTab;
      ProcUnit owningUnit = null;
      if (equationTab.Chart.Scheme == "CONTROLLER")
        owningUnit = (equationTab.Chart.RootElement as EqController).Controller.Target.Unit;
      else
      if (equationTab.Chart.Scheme == "CALCULATION")
        owningUnit = (equationTab.Chart.RootElement as EqCalc).Controller.Target.Unit;

      if (owningUnit != null)
      {
        equationTab.Project.Environment.DrawingBoard.PlantView.Remove(owningUnit);
        return;
      }
      // Since this removes the unit and the equations in both,
      // we need to execute this as group command to have both commands
      // undone at once.
      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      // fire for potential references to the equations
      TabBeingDeleted.Invoke(this, equationTab.Chart);
      // Create and execute Undoable Command
      UndoManager.Instance.Execute(new DeletePlantwideTabCommand(_table.Project,this, tc.SelectedTab as GeneralEquationTab));
      UndoManager.Instance.FinishGroupCommandExecution();
      tc.RefreshButtons();
    }

    /// <summary>
    /// A left double-click on a tab header, inside the strip's button x-range, selects that tab and
    /// starts renaming it just as the menu does.
    /// </summary>
    private void tc_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Left)
      {
        if (e.Location.X >= tc.UIButtonStartX)
        {
          if (e.Location.X <= tc.UIButtonEndX)
          {
            for (int i = 0; i < tc.TabCount; i++)
            {
              if (tc.GetTabRect(i).Contains(e.Location))
              {
                tc.SelectTab(i, false);
                mi_rename_Click(sender, e);
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Opens the project's plant-wide code file with the shell's default handler.
    /// </summary>
    internal void bt_plantwide_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start(_table.Project.GetPlantWideCodeFilePathInvariant());
    }

    /// <summary>
    /// Saves the current fractions on the project so Init and the visibility handler can restore
    /// them.
    /// </summary>
    private void fp_SplitterMoved(object sender, EventArgs e)
    {
      _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
      _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
    }

    /// <summary>
    /// Header height scales from 20 at 100 percent, so a DPIScale of 1.5 gives 30.
    /// </summary>
    public void DPIChanged(object sender, DPIChangedEventArgs e)
    {
      tc.ButtonHeight = (int)(Constants.DPI.DPIScale * 20);
      pn_left.UpdateLayout();
    }

    /// <summary>
    /// Returns null for an unknown scheme. Otherwise it picks the first unused numeric suffix: with
    /// "Sum1" and "Sum2" present it names the tab "Sum3". The check sees only tabs already in tc.
    /// With addIt false the caller can finish configuring the tab and add it later inside its own
    /// group command.
    /// </summary>
    private GeneralEquationTab CreateTabFromScheme(string schemeName, bool addIt = true)
    {
      IEqScheme scheme = SchemeStore.GetScheme(schemeName);

      if (scheme == null)
        return null;
      string baseName = scheme.Name;
      int t = 1;
      for (; ContainsTabWithSumoName(baseName + t); t++) ;

      GeneralEquationTab tab = scheme.CreateEq(_table.Project, baseName + t);
      tab.Chart.Scheme = schemeName;
      if (addIt)
      {
        UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, tc));
      }
      return tab;
    }

    private void bt_srt_Click(object sender, EventArgs e)
    {
      CreateTabFromScheme("SRT");
    }

    private void bt_sum_Click(object sender, EventArgs e)
    {
      CreateTabFromScheme("SUM");
    }

    private void bt_ratio_Click(object sender, EventArgs e)
    {
      CreateTabFromScheme("RATIO");
    }

    private void bt_flowdependence_Click(object sender, EventArgs e)
    {
      CreateTabFromScheme("FLOWDEPENDENCE");
    }

    /// <summary>
    /// In one group command: create the tab without adding it, add a unit from the palette
    /// prototype, link unit and tab through owner and title, and stack the unit below the last one
    /// placed. It then updates the unit code, binds the unit's "MV" parameter as the controller
    /// target, and only then adds the tab. One undo reverts all of it.
    /// </summary>
    private void ControllerButton_Click(object sender, EventArgs e)
    {
      ProcUnit shared = (sender as SimulateButton).Tag as ProcUnit;

      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      GeneralEquationTab tab = CreateTabFromScheme("CONTROLLER", false);

      ProcUnit newUnit = _table.AddUnit(shared, false);
      newUnit.PlantwideOwner = tab;
      tab.Title = newUnit.VisibleName;
      if (_lastPlacedController != null)
        newUnit.Location = new PointF(_lastPlacedController.Location.X, _lastPlacedController.Location.Y + (_lastPlacedController.Height + newUnit.Height) / 2);

      _lastPlacedController = newUnit;

      EqController controller = tab.Chart.RootElement as EqController;
      _table.Project.Environment.UnitExpander.UpdateUnitCode(_table, newUnit);
      EqUnitOrPort unitPort = new EqUnitOrPort(newUnit, controller.Controller, tab.Chart);
      unitPort.SetParameters(new[] { "MV" });
      UndoManager.Instance.Execute(new SetTargetEqDropAreaCommand(_table.Project, unitPort, controller.Controller, tab.Chart));

      UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, tc));
      UndoManager.Instance.FinishGroupCommandExecution();
      Refresh();
    }

    /// <summary>
    /// Same sequence as for controllers, except the unit code is updated before the tab is created
    /// and the target parameter is Constants.Equations.NoVariable.
    /// </summary>
    private void CalcButton_Click(object sender, EventArgs e)
    {
      ProcUnit shared = (sender as SimulateButton).Tag as ProcUnit;

      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      ProcUnit newUnit = _table.AddUnit(shared, false);
      _table.Project.Environment.UnitExpander.UpdateUnitCode(_table, newUnit);
      GeneralEquationTab tab = CreateTabFromScheme("CALCULATION", false);
      tab.Title = newUnit.VisibleName;
      newUnit.PlantwideOwner = tab;
      if (_lastPlacedController != null)
        newUnit.Location = new PointF(_lastPlacedController.Location.X, _lastPlacedController.Location.Y + (_lastPlacedController.Height + newUnit.Height) / 2);

      _lastPlacedController = newUnit;

      EqCalc controller = tab.Chart.RootElement as EqCalc;
      EqUnitOrPort unitPort = new EqUnitOrPort(newUnit, controller.Controller, tab.Chart);
      unitPort.SetParameters(new[] { Constants.Equations.NoVariable });
      UndoManager.Instance.Execute(new SetTargetEqDropAreaCommand(_table.Project, unitPort, controller.Controller, tab.Chart));

      UndoManager.Instance.Execute(new CommandAddEquationTab(_table.Project, tab, tc));
      UndoManager.Instance.FinishGroupCommandExecution();
      Refresh();
    }

    /// <summary>
    /// Flips the flag, applies it to every controller button, then lays out the column again.
    /// bt_openCalcs_MouseClick does the same for calculation buttons.
    /// </summary>
    private void bt_openControllers_MouseClick(object sender, MouseEventArgs e)
    {
      bool val = !_controllersShown;
      _controllersShown = val;
      foreach (SimulateButton b in _controllerButtons)
      {
        b.Visible = val;
      }

      pn_left.UpdateLayout();
    }

    private void bt_openCalcs_MouseClick(object sender, MouseEventArgs e)
    {
      bool val = !_calcsShown;
      _calcsShown = val;
      foreach (SimulateButton b in _calcButtons)
      {
        b.Visible = val;
      }

      pn_left.UpdateLayout();
    }

    /// <summary>
    /// Any resize of the button column lays its rows out again, and logs a debug line.
    /// </summary>
    private void pn_left_Resize(object sender, EventArgs e)
    {
      SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: plantwide code pn_left");
      pn_left.UpdateLayout();
    }
  }
}
