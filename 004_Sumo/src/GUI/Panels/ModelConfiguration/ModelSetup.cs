/*
 * Drives the model setup tab: a four-panel layout with the model options or the model library at
 * the top left, the plant drawing board at the top right, the list of a model's parameter tables
 * at the bottom left, and a global grid beside a local grid for the selected units at the bottom
 * right. Init wires in the working table, engine and option collection, and most handlers read
 * _table afterwards. Clicking a model goes through ModelClick, which raises ModelChanged and calls
 * ShowModel. ShowModel fills the table list, and selecting a table builds the global rows and,
 * through UpdateLocalTable, merged local rows for the selected units. Grid edits become undoable
 * commands, and local edits for several units are wrapped in one GroupCommand so a single undo
 * reverts them together. Undo, redo, language, selection and resize notifications re-run this same
 * rebuild path.
 */
using Sumo.GUI.Basic.CategoryViewers;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.GUI.Basic.Panels;
using Sumo.GUI.Basic.TableViews;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Basic.TableViews.ParameterDescriptors;
using Sumo.GUI.Panels.InputConfiguration;
using Sumo.GUI.Panels.InputConfiguration.Commands;
using Sumo.GUI.Panels.ModelConfiguration.Commands;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.SystemCodes;
using Sumo.SumoExport;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Sumo.GUI.Panels.ModelConfiguration
{
  /// <summary>
  /// This class handles the GUI in the model setup tab
  /// </summary>
  internal class ModelSetup : SumoTabPanel
  {
    /// <summary>
    /// This event is launched, when the user selcts a new model
    /// </summary>
    public Event<ModelChangedArgs> ModelChanged = new Event<ModelChangedArgs>(true);

    #region "Variables"
    /// <summary>
    /// The drawingboard, which is shown on the model setup tab
    /// </summary>
    private BasicDrawingBoard pn = null;
    /// <summary>
    /// The Working Table Reference
    /// </summary>
    private WorkingTable _table;
    /// <summary>
    /// The model being shown at the moment
    /// </summary>
    private Model _modelshown;
    /// <summary>
    /// The Engine associated with this Panel
    /// </summary>
    private Engine.ProtoEngine _engine;
    /// <summary>
    /// The Advanced label from options (which gives access to more models)
    /// </summary>
    private ModelOptionParameter _advancedmop;
    /// <summary>
    /// The Model Option Row
    /// </summary>
    private ModelOptionTableCollection _modeloptions;
    /// <summary>
    /// Should advancedparameters be shown?
    /// </summary>
    private bool _showadvancedparameters = false;
    #endregion

    #region "Properties"
    /// <summary>
    /// right now the current project
    /// </summary>
    public BasicProject Project { get; set; }
    /// <summary>
    /// Should advanced parameters be shown?
    /// </summary>
    public bool ShowAdvancedParameters
    {
      get
      {
        return _showadvancedparameters;
      }
      set
      {
        // Changing the flag rebuilds the parameter-table list for the global model, so tables
        // marked advanced appear or disappear at once; before Init, _table is null and only the
        // flag is stored.
        _showadvancedparameters = value;
        if (_table != null)
          ShowModel(_table.GlobalModel);
      }
    }

    /// <summary>
    /// The advanced model option parameter
    /// </summary>
    public ModelOptionParameter AdvancedMOP
    {
      get { return _advancedmop; }
    }

    /// <summary>
    /// Returns the modeloptions
    /// </summary>
    public ModelOptionTableCollection ModelOptions
    {
      get { return _modeloptions; }
    }

    /// <summary>
    /// Overriden to paint the child controls composited (reduces flickering)
    /// </summary>
    protected override CreateParams CreateParams
    {
      get
      {
        CreateParams p = base.CreateParams;
        // The same value is cleared in Style but set in ExStyle, which are separate flag sets; the
        // extended-style bit is the one that requests the composited painting described above.
        p.Style = p.Style & ~0x02000000;
        p.ExStyle |= 0x02000000;
        return p;
      }
    }
    #endregion

    #region "Setup"
    /// <summary>
    /// Constructor
    /// </summary>
    public ModelSetup()
    {
      // InitializeComponent must run first, because the subscriptions below use the controls it
      // creates.
      InitializeComponent();

      fp.SplitterMoved.RegisterPermanent(fp_SplitterMoved);

      pn_advanced.VerticalScrollBar.Show();
      lb_modellibrary.BringToFront();
      ml_chooser.BringToFront();

      pn_advanced.VerticalScrollBar.ValueChanged.RegisterPermanent(VerticalScrollBar_Scroll);
      // The panel's vertical bar is tied to the library viewer, and VerticalScrollBar_Scroll
      // copies the bar value into ml_chooser.ScrollUp.
      pn_advanced.VerticalScrollBar.AttachedToControl = ml_chooser;

      // When the library content's estimated height changes, pn_left_Resize recomputes the scroll
      // range.
      ml_chooser.EstimatedHeightChanged.RegisterPermanent(pn_left_Resize);
      // Asks, item by item, whether a parameter table in the list should be drawn bold.
      lb_partable.IsBoldItem.RegisterPermanent(lb_partable_IsBoldItem);

      // Models reaching the palette are added to the chooser one at a time; once all are loaded,
      // the full plant category is opened.
      ModelPalette.Instance().ModelLoaded.RegisterPermanent(ModelLoaded);
      ModelPalette.Instance().AllModelsLoaded.RegisterPermanent(ModelPalette_AllModelsLoaded);
      // Undo and redo share one handler, because either can leave the shown grids or the chosen
      // model out of date.
      UndoManager.Instance.Undone.RegisterPermanent(UndoManager_Undone);
      UndoManager.Instance.Redone.RegisterPermanent(UndoManager_Undone);

      ml_chooser.ObjectClick.RegisterPermanent(ModelClick);

      // Draws a drag hint over the local grid while it is empty.
      stv_localparameters.DataGridView.Paint += stv_localparameters_Paint;

      // make the grid auto fit
      stv_globalParameters.DataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      // Register focus callbacks on controls in this panel
      HoverFocusHelper.RegisterControl(ml_chooser, null);
      HoverFocusHelper.RegisterControl(lb_partable, null);
      HoverFocusHelper.RegisterControl(pn_advanced, null);
      HoverFocusHelper.RegisterControl(pn_optionlabels, null);
      HoverFocusHelper.RegisterControl(stv_globalParameters.DataGridView, null);
      HoverFocusHelper.RegisterControl(stv_localparameters.DataGridView, null);
    }

    /// <summary>
    /// Forces a global model
    /// </summary>
    /// <param name="modelname">the name of the model to use</param>
    public void ForceGlobalModel(string modelname)
    {
      // Goes through the same path as an option-table message of the form 'model <name>', so the
      // chooser selection and ModelClick run as for a user choice.
      modeloptions_SpecialValue(this, new StringEventArgs("model " + modelname));
      UndoManager.Instance.DropUndoCommand(null);
    }

    /// <summary>
    /// Connect the drawingboard to the panel
    /// </summary>
    /// <param name="drawingBoard">The drawingboard to connect</param>
    public void ConnectBDBToPanel(BasicDrawingBoard drawingBoard)
    {
      // A null board is ignored and the current one, if any, stays connected.
      if (drawingBoard == null)
        return;

      // A different board passed later replaces the current one.
      if (pn != drawingBoard)
      {
        // The old board is removed from pn_right and its selection handler unregistered before the
        // field is replaced, so it no longer drives this panel's grids.
        DisconnectBDBFromPanel();
        pn = drawingBoard;
      }

      // Scroll bars are rebound on every call, even when the board is already a child of pn_right
      // and the setup below is skipped.
      pn.SetScrollBars(pn_right.HorizontalScrollBar, pn_right.VerticalScrollBar);
      // Already added? then return
      if (pn_right.Contains(pn))
        return;

      // The setup below runs only when the board is added to pn_right, so the selection handler is
      // registered once per add and removed again in DisconnectBDBFromPanel.
      pn.AllowBasicUnitSelect = true;
      pn.WarnEmptyPorts = true;
      pn.AllowMoveElements = true;
      pn.AllowPopupPanels = false;
      pn.AllowRectangleUnitSelect = true;
      pn.EnablePlantModifiers(false);
      pn.TabIndex = 1;

      pn.PlantView.SelectionChanged.RegisterPermanent(pn_SelectionChanged);

      pn_right.Controls.Add(pn);
      pn.BringToFront();
      pn.Focus();
    }

    /// <summary>
    /// Disconnects the BasicDrawingBoard from this panel
    /// </summary>
    public void DisconnectBDBFromPanel()
    {
      // Nothing happens if the board is not a child of pn_right; the pn field keeps pointing to
      // the board either way.
      if (pn != null && pn_right.Contains(pn))
      {
        pn.PlantView.SelectionChanged.Unregister(pn_SelectionChanged);
        pn_right.Controls.Remove(pn);
      }
    }

    /// <summary>
    /// Initializes the Panel
    /// </summary>
    /// <param name="table">The table world must give, so the model setup can interact correctly
    /// with e.g. the plants</param>
    /// <param name="engine">The Engine</param>
    /// <param name="modeloptions">The addition model options, which should be shown</param>
    public void Init(WorkingTable table, Engine.ProtoEngine engine, ModelOptionTableCollection modeloptions)
    {
      // _table and _engine are stored first, because the model-change handler called at the end of
      // Init and the command-building handlers read them.
      _table = table;
      _engine = engine;
      LanguageSupport translate = LanguageSupport.Instance();
      translate.AddControl(lb_modelinfo, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELPARAMETERS");
      translate.AddControl(lb_modellibrary, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELLIBRARY");
      translate.AddControl(lb_modeloptions, LanguageSupport.ControlText, "@TR_MODELSETUP_LABEL_MODELOPTIONS");

      translate.AddControl(bt_advanced, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_ADVANCED");
      translate.AddControl(bt_backtomodeloptions, LanguageSupport.ControlText, "@TR_MODELOPTION_BUTTON_BACK");
      translate.AddControl(bt_resetglobal, LanguageSupport.ControlText, "@TR_INPUTSETUP_BUTTON_RESETTODEFAULT");
      // The toggle button names the action it will perform: while all parameters are shown it
      // offers the important ones, otherwise all.
      translate.AddControl(bt_modelparams, LanguageSupport.ControlText,
          ShowAdvancedParameters ? "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");

      translate.LanguageChanged.RegisterPermanent(lang_LanguageChanged);

      _table.GlobalModelChanged.RegisterProject(_table_GlobalModelChanged);
      // Recreate the columns of the table Global
      List<IColumnDescriptor<TableViewParameter>> cols = new List<IColumnDescriptor<TableViewParameter>>();
      // The global grid shows name, default, value, unit, AOST and comment columns; the local grid
      // below has the same columns without default.
      cols.Add(NameDescriptor.Instance);
      cols.Add(DefaultDescriptor.Instance);
      cols.Add(ValueDescriptor.Instance);
      cols.Add(UnitDescriptor.Instance);
      cols.Add(AOSTDescriptor.Instance);
      cols.Add(CommentDescriptor.Instance);
      stv_globalParameters.ParameterDescriptor = ParameterDescriptor.Instance;
      stv_globalParameters.Columns = cols;

      // recreate the columns of the table Local
      cols = new List<IColumnDescriptor<TableViewParameter>>();
      cols.Add(NameDescriptor.Instance);
      cols.Add(ValueDescriptor.Instance);
      cols.Add(UnitDescriptor.Instance);
      cols.Add(AOSTDescriptor.Instance);
      cols.Add(CommentDescriptor.Instance);
      stv_localparameters.Columns = cols;
      stv_localparameters.ParameterDescriptor = ParameterDescriptor.Instance;
      stv_localparameters.AllowDrop = true;

      // give the needed helpers to make unit conversion in the table
      stv_globalParameters.UnitConverter = UnitConverter.MasterInstance;
      stv_localparameters.UnitConverter = UnitConverter.MasterInstance;

      // give at least an empty list to the local table
      stv_localparameters.DataSource = new List<TableViewParameter>();

      // Value and cell edits from both grids are turned into undo commands by the handlers
      // registered here; format changes are listened to on the global grid only.
      stv_globalParameters.ValueChanged.RegisterPermanent(stv_tableView_ValueChanged);
      stv_globalParameters.FormatChanged.RegisterPermanent(stv_tableView_FormatChanged);

      stv_globalParameters.CellChanged.RegisterPermanent(stv_tableView_CellChanged);
      stv_localparameters.CellChanged.RegisterPermanent(stv_tableView_CellChanged);

      stv_localparameters.ValueChanged.RegisterPermanent(stv_tableView_ValueChanged);
      // Row removal is enabled on the local grid only, where deleting a row removes the matching
      // unit overrides in stv_localparameters_RowDeleted.
      stv_localparameters.AllowRemoveRows = true;
      stv_localparameters.RowDeleted.RegisterPermanent(stv_localparameters_RowDeleted);

      // create the pn_model options table
      pn_modeloptions.Dock = DockStyle.Fill;
      pn_modeloptions.BackColor = Color.White;
      if (modeloptions != null)
      {
        // i is the running top position of the next label in pn_optionlabels: a 10 px margin, 16
        // px per label and a 10 px gap after each table.
        int i = 10;
        _modeloptions = modeloptions;
        modeloptions.SpecialValue.RegisterPermanent(modeloptions_SpecialValue);
        // Example: a table starting at i = 10 with two visible rows puts its name at 10, the rows
        // at 26 and 42 indented to 15, and the next table starts at 68.
        foreach (ModelOptionTable mot in modeloptions.List)
        {
          pn_optionlabels.Controls.Add(mot.NameLabel);
          mot.NameLabel.Top = i;
          mot.NameLabel.Left = 5;
          mot.NameLabel.AutoSize = true;
          i += 16;
          int rowscount = 0;
          foreach (ModelOptionParameter mop in mot.Rows)
          {
            // show only non-hidden rows
            if (!mop.Rule_Hidden)
            {
              pn_optionlabels.Controls.Add(mop.Label);
              mop.Label.Top = i;
              mop.Label.Left = 15;
              mop.Label.AutoSize = true;
              i += 16;
              rowscount++;
            }
            // The row whose value is 'advancedmodel' in any case is kept as _advancedmop, even
            // when hidden; if several match, the last one wins, and _table_GlobalModelChanged
            // later searches its table.
            if (mop.Value.ToLowerInvariant() == "advancedmodel")
            {
              _advancedmop = mop;
            }
          }
          // A table with no visible rows hides its name and gives back the 16 px that name took,
          // so only the 10 px gap remains.
          if (rowscount == 0)
          {
            mot.NameLabel.Hide();
            i -= 16;
          }

          i += 10;
        }
      }
      // The option panel starts in the top-left slot; pn_advanced takes its place when the
      // advanced view is requested.
      fp.TopLeft = pn_modeloptions;

      // Init the Splitter for the modelparams
      if (_table.Project != null)
      {
        // Splitter positions are restored from the project, and fp_SplitterMoved writes them back.
        fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
        fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
      }

      // The global and local grids start at half the split container's width each.
      sc_table.SplitterDistance = sc_table.Width / 2;

      // Runs the model-change handler once so the chooser and the option tables reflect the model
      // already in the working table.
      _table_GlobalModelChanged(this, EventArgs.Empty);
      SumoSettings.GUISettings.VariableIdentifierChanged.RegisterPermanent(VariableIdentifierChanged);
    }

    /// <summary>
    /// Notified when the language was newly translated
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lang_LanguageChanged(object sender, EventArgs e)
    {
      // Update the texts in the bottom panels (when they exist)
      if (_table != null && _table.GlobalModel != null)
      {
        // Both labels are rebuilt from translation keys, with the model name or the unit names as
        // the argument, because a language switch replaces their text.
        lb_global.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_GLOBAL", _table.GlobalModel.Name);
        StringBuilder sb = new StringBuilder();
        // Update the Local parameters
        if (pn.PlantView.SelectedUnits.Any() && !pn.PlantView.FloatingSelected)
        {
          // Update the title accordingly
          foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
          {
            sb.Append(", ");
            sb.Append(pu.VisibleName);
          }
          // Names are joined with a leading ', ' that Substring(2) strips: units A and B give ',
          // A, B' and then 'A, B'.
          lb_local.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_LOCAL", sb.ToString().Substring(2));
        }
      }
    }

    /// <summary>
    /// Called when a cell in the table is changed
    /// </summary>
    /// <param name="sender">the scource tableview</param>
    /// <param name="e"></param>
    private void stv_tableView_CellChanged(object sender, EventArgsTableGeneralArgs<TableViewParameter> e)
    {
      // Only AOST and comment edits are handled here; value edits arrive through
      // stv_tableView_ValueChanged.
      if (e.Column == AOSTDescriptor.Instance)
      { // changed AOST
        if (sender == stv_globalParameters)
        { // .. in global
          // A global change is a single command on the global model's parameter.
          UndoManager.Instance.Execute(new ChangeParameterAOSTCommand(Project, _table.GlobalModel, null, e.Parameter.Tag, e.Parameter.AOST, stv_globalParameters));
        }
        else
        { // .. in local
          // Local rows are built from a unit's custom copy, so ClonedFrom leads back to the global
          // parameter that keys each unit's CustomParameters.
          Parameter param = e.Parameter.Tag.ClonedFrom;
          // Check which selected Units need Command
          List<ICommand> cl = new List<ICommand>();
          bool isAost = e.Parameter.AOST;
          foreach (ProcUnit selunit in pn.PlantView.SelectedUnits)
          {
            // Units without an override, or whose override already has the new flag, get no
            // command.
            if (selunit.CustomParameters.ContainsKey(param) && selunit.CustomParameters[param].AvailableOnSimulateTab != isAost)
            {
              cl.Add(new ChangeParameterAOSTCommand(Project, _table.GlobalModel, selunit, selunit.CustomParameters[param], isAost, stv_localparameters));
            }
          }
          if (cl.Count > 0)
          {
            // Wrapping the commands in one group lets a single undo revert the change on all units
            // it touched.
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            foreach (ICommand c in cl)
              UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
          }
        }
      }
      else if (e.Column == CommentDescriptor.Instance)
      { // changed Comment
        String newcomment = e.Parameter.Comment;

        if (sender == stv_globalParameters)
        { // .. in global
          UndoManager.Instance.Execute(new ChangeParameterCommentCommand(Project, e.Parameter.Tag, newcomment, stv_globalParameters));
        }
        else
        { // ... in local
          Parameter param = e.Parameter.Tag.ClonedFrom;
          // Check which selected Units need Command
          List<ICommand> cl = new List<ICommand>();
          foreach (ProcUnit selunit in pn.PlantView.SelectedUnits)
          {
            // As for AOST, only units whose override exists and holds a different comment get a
            // command.
            if (selunit.CustomParameters.ContainsKey(param) && selunit.CustomParameters[param].Comment != newcomment)
            {
              cl.Add(new ChangeParameterCommentCommand(Project, selunit.CustomParameters[param], newcomment, stv_localparameters));
            }
          }
          if (cl.Count > 0)
          {
            UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
            foreach (ICommand c in cl)
              UndoManager.Instance.Execute(c);
            UndoManager.Instance.FinishGroupCommandExecution();
          }
        }
      }
      // The board is repainted after any cell change, including edits in other columns that
      // produced no command.
      pn.Refresh();
      // Else nothing has changed one could notice from the shown table
    }

    /// <summary>
    /// Calculates all the visibility of the MOP rows
    /// </summary>
    public void CalculateMOPs()
    {
      // Each option table makes its own choice; _modeloptions is set only when Init received a
      // non-null collection.
      foreach (ModelOptionTable tab in _modeloptions.List)
      {
        tab.MakeYourChoice();
      }
    }

    /// <summary>
    /// Called when the observed WorkingTable changed the model
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _table_GlobalModelChanged(object sender, EventArgs e)
    {
      // Invoke if not invoked
      if (InvokeRequired)
      {
        // When called off the UI thread, the handler re-enters itself through Invoke and returns,
        // so the controls below are touched only on the UI thread.
        Invoke(new MethodInvoker(() =>
        {
          _table_GlobalModelChanged(sender, e);
        }));
        return;
      }

      // Without a global model nothing is synchronized.
      if (_table.GlobalModel == null) return;
      // The chooser is moved only when it shows a different model, so the same entry is not
      // selected again.
      if (ml_chooser.Selected == null || ml_chooser.Selected.Description != _table.GlobalModel.Name)
        ml_chooser.SelectDescription(_table.GlobalModel.Name);

      // Change the model options again
      ModelOptionParameter mop = _advancedmop;
      // Example: global model 'ASM1' gives 'model asm1', which is compared case-insensitively with
      // each row value in the advanced option's table; with no match, mop stays _advancedmop
      // itself.
      string name = ("model " + _table.GlobalModel.Name).ToLowerInvariant();
      foreach (ModelOptionParameter sopr in _advancedmop.Table.Rows)
      {
        if (name == sopr.Value.ToLowerInvariant())
        {
          mop = sopr;
          break;
        }
      }
      // The selection, its label colour and the owner notification change only when another row
      // becomes selected.
      if (mop.Table.Selected != mop)
      {
        mop.Table.Selected = mop;
        mop.Label.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
        mop.Table.Owner.SelectionChanged();
      }


      // Both grids stay hidden until a parameter table is selected again, which shows them in
      // lb_partable_SelectedIndexChanged.
      stv_globalParameters.Hide();
      stv_localparameters.Hide();

    }

    /// <summary>
    /// Called when the model-option panel has been scrolled
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void pn_optionlabels_Scroll(object sender, ScrollEventArgs e)
    {
      pn_modeloptions.Refresh();
    }

    /// <summary>
    /// Called when one of the modele options triggered a special event,
    /// which means, that this panel maybe needs to reconfigure itself
    /// </summary>
    /// <param name="sender">the ModelOptiontable</param>
    /// <param name="e"></param>
    private void modeloptions_SpecialValue(object sender, StringEventArgs e)
    {
      // A message starting with 'model ' in any case names a model; Substring(6) drops that prefix
      // from the original text, so 'model ASM1' selects 'ASM1' and the chooser's selection is
      // passed on to ModelClick.
      if (e.Message.ToLowerInvariant().StartsWith("model "))
      {
        ml_chooser.SelectDescription(e.Message.Substring(6));
        ModelClick(this, ml_chooser.Selected);
      }
      else
        switch (e.Message.ToLowerInvariant())
        {
          // 'advancedmodel' swaps the option panel for the model library.
          case "advancedmodel":
            // change the model option buttons
            fp.TopLeft = pn_advanced;
            pn_advanced.Show();
            break;
        }
    }

    /// <summary>
    /// Called when all models are loaded; opens the category of the full plant models
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ModelPalette_AllModelsLoaded(object sender, EventArgs e)
    {
      // The category key is matched exactly; without it nothing changes.
      if (ml_chooser.Categories.ContainsKey("Full plant models"))
        ml_chooser.Categories["Full plant models"].Closed = false;
    }

    /// <summary>
    /// This is called, when the Panel is actually shown
    /// </summary>
    protected override void OnTabPanelEntered()
    {
      // Entering the tab re-runs the selection handler so the grids match the board's current
      // selection.
      pn_SelectionChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// This is called, when the panel is shown
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ModelSetup_VisibleChanged(object sender, EventArgs e)
    {
      // Each time the panel becomes visible after Init, the scroll range is recomputed, splitters
      // are reapplied from the project and the global model is redrawn.
      if (Visible && _table != null)
      {
        pn_left_Resize(sender, e);
        fp.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;
        fp.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        ShowModel(_table.GlobalModel);
      }
    }

    /// <summary>
    /// called when a model is loaded which is now in the model palette and therefore can be viewed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ModelLoaded(object sender, ModelEventArgs e)
    {
      // The model is added under its own name and category.
      ml_chooser.AddObject(e.Model, e.Model.Name, e.Model.Category);
    }

    /// <summary>
    /// Called when the Selection of ActiveUnits changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void pn_SelectionChanged(object sender, EventArgs e)
    {
      if (_table != null)
      {
        // If units are selected but none is the primary selection, the first becomes primary
        // before the grids are rebuilt.
        if (pn.PlantView.SelectedUnits.Any() && pn.PlantView.Selected == null)
        {
          pn.PlantView.Selected = pn.PlantView.SelectedUnits.First();
        }
        SelectUnitForWatching();
      }
      else
      {
        // Before Init there is nothing to show, so the grids are hidden and the unit preview
        // repainted.
        stv_globalParameters.Hide();
        stv_localparameters.Hide();
        pb_elemshow.Refresh();
      }
    }
    #endregion

    /// <summary>
    /// Called when the model library panel or its content changed its size
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void pn_left_Resize(object sender, EventArgs e)
    {
      try
      {
        SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: model setup pn_left");

        // The scroll range is the part of the library taller than its view: an estimated height of
        // 500 and a view of 182 give 318, and a library that fits gives 0.
        float estimatedheight = ml_chooser.EstimatedHeight - ml_chooser.Height;
        if (estimatedheight < 0) estimatedheight = 0;

        // If the content shrank below the current scroll offset, the offset is pulled back to the
        // new maximum so the view does not sit past the end.
        if (estimatedheight < pn_advanced.VerticalScrollBar.Value)
        {
          pn_advanced.VerticalScrollBar.Value = estimatedheight;
          ml_chooser.ScrollUp = estimatedheight;
        }

        pn_advanced.VerticalScrollBar.PreferredMaximum = estimatedheight;
        pn_advanced.VerticalScrollBar.ViewArea = ml_chooser.Height;
        pn_advanced.VerticalScrollBar.Refresh();
      }
      catch (Exception ex)
      {
        // Errors are logged and reported to the user instead of escaping the resize event.
        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
        SumoLogger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
      }
    }

    /// <summary>
    /// This method is called when the selectable table has changed
    /// </summary>
    /// <param name="sender">The selectable table box</param>
    /// <param name="e">The eventargs</param>
    private void lb_partable_SelectedIndexChanged(object sender, EventArgs e)
    {
      // With no model shown, the list selection is cleared and the grids are left as they are.
      if (_modelshown == null)
      {
        lb_partable.SelectedIndex = -1;
        return;
      }
      if (lb_partable.SelectedIndex >= 0)
      {
        // Each parameter of the chosen table becomes one row, and the row's Tag is what later
        // handlers treat as the global parameter.
        ParameterTable selctedtable = ((ParameterTableEntry)lb_partable.SelectedItem).Table;

        // Create the Visual parameter
        List<TableViewParameter> visualParams = new List<TableViewParameter>();

        foreach (Parameter param in selctedtable.Table.Values)
        {
          visualParams.Add(TableViewParameter.FromParameter(param));
        }

        // show the table
        stv_globalParameters.DataSource = visualParams;
        // The local grid is derived from the global rows just set, so it is rebuilt afterwards.
        UpdateLocalTable();

        // Show the Panels with the tables
        stv_globalParameters.Show();
        stv_globalParameters.BringToFront();
        stv_localparameters.Show();
        stv_localparameters.BringToFront();

      }
    }

    /// <summary>
    /// Updates the local table, by comparing all the table entries from the global table
    /// with the custom parameters
    /// </summary>
    private void UpdateLocalTable()
    {
      // Relies on the local DataSource list created in Init.
      stv_localparameters.DataSource.Clear();
      if (stv_globalParameters.DataSource != null)
      {
        // One local row is produced for each global row that at least one selected unit overrides.
        foreach (TableViewParameter visparam in stv_globalParameters.DataSource)
        {
          Parameter param = null;
          bool switched = false;
          // value ends as the shared override value, or NaN when units disagree or one lacks an
          // override; units A=2 and B=2 give 2, A=2 and B=3 give NaN, and A without override with
          // B=2 gives NaN and an empty comment.
          double value = double.NaN;
          string Comment = "";
          foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
          {
            // Get the same parameter on the unit
            Parameter globalparam = visparam.Tag;
            if (pu.CustomParameters.ContainsKey(globalparam))
            {
              param = pu.CustomParameters[globalparam];
              // First one, Then init it
              if (switched == false)
              {
                value = SumoConverter.ToDouble(param.Value);
                Comment = param.Comment;
                switched = true;
              }
              else
                if (value != SumoConverter.ToDouble(param.Value))
              {
                value = double.NaN;
              }
            }
            else
            {
              // If one unit does not have this parameter, value is NaN
              switched = true;
              value = double.NaN;
            }
          }
          // The row is built from the last override found, then given the merged value and
          // comment.
          if (param != null)
          {
            //Update or add to current table
            TableViewParameter newvisparam = TableViewParameter.FromParameter(param);
            newvisparam.Value = value;
            newvisparam.Comment = Comment;
            stv_localparameters.DataSource.Add(newvisparam);
          }
        }
      }
      // Reconstruct refreshes the grid after its list was changed in place.
      stv_localparameters.Reconstruct();
    }

    /// <summary>
    /// This function updates all labels in the UI
    /// </summary>
    private void SelectUnitForWatching()
    {
      // Without a connected board, the board of the project's environment is used.
      if (pn == null)
        pn = _table.Project.Environment.DrawingBoard;
      // With no unit selected or a floating selection, the global grid, reset button and label
      // move into pn_table and the split container hides; adding a control to another Controls
      // collection takes it from its old parent.
      if (pn.PlantView.SelectedUnits.Any() == false || pn.PlantView.FloatingSelected)
      {
        sc_table.Hide();
        pn_table.Controls.Add(stv_globalParameters);
        pn_table.Controls.Add(bt_resetglobal);
        pn_table.Controls.Add(lb_global);
        stv_globalParameters.DragRows = false;
        return;
      }



      // With units selected, the same controls move back into the left half of the split so the
      // local grid shows beside them, and global rows can be dragged across.
      sc_table.Panel1.Controls.Add(stv_globalParameters);
      sc_table.Panel1.Controls.Add(bt_resetglobal);
      sc_table.Panel1.Controls.Add(lb_global);
      stv_globalParameters.DragRows = true;
      sc_table.Show();

      StringBuilder sb = new StringBuilder();
      foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
      {
        sb.Append(", ");
        sb.Append(pu.VisibleName);
      }
      lb_local.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_LOCAL", sb.ToString().Substring(2));
      // The preview box is 20 px wider than the first selected unit, matching the 10 px offset
      // used in pb_elemshow_Paint.
      pb_elemshow.Width = (int)(pn.PlantView.SelectedUnits.First().Width + 20);
      pb_elemshow.Refresh();
      UpdateLocalTable();
    }

    #region "Visual Changes"

    /// <summary>
    /// This is called when a tab should determine if it is bold or not (because some
    /// changes happened)
    /// </summary>
    /// <param name="sender">The panel on the right, which shows the table</param>
    /// <param name="e">the parameter tells, which tab is asked for</param>
    void lb_partable_IsBoldItem(object sender, BoldItemEventArgs e)
    {
      // A table is bold when any of its parameters is overridden on a selected unit or differs
      // from its default; the first match ends the search.
      if (_table == null || _modelshown == null) return;
      // Here, we check, if a tabtheme should be bold
      // = if there are at least one custom parameter, we should
      foreach (Parameter p in ((ParameterTableEntry)lb_partable.Items[e.Index]).Table.Table.Values)
      {
        foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
        {
          if (pu.CustomParameters.ContainsKey(p))
          {
            e.Bold = true;
            return;
          }
        }
        if (p.DefaultValue != p.Value)
        {
          e.Bold = true;
          return;
        }
      }
    }
    #endregion

    #region "Local actions"

    /// <summary>
    /// This is called when one of the tableviews (maybe also the local ones)
    /// were changed (by a parameter entry)
    /// </summary>
    /// <param name="sender">the sending tableview</param>
    /// <param name="e"></param>
    private void stv_tableView_ValueChanged(object sender, EventArgsTableParameterArgs<TableViewParameter> e)
    {
      // The row's error flag is copied to the parameter before the value is applied.
      if (e.Parameter != null && e.Parameter.Tag != null)
      {
        Parameter param = e.Parameter.Tag;
        if (param != null)
        {
          param.Errorous = e.Parameter.Errorous;
        }
      }
      // The new value is compared as text, using the same converter as the stored values.
      string newValue = SumoConverter.ToString(e.Parameter.Value);
      if (sender == stv_globalParameters)
      { // .. in global
        // A global edit becomes one command, which also receives the engine.
        UndoManager.Instance.Execute(new ChangeGlobalParameterCommand(Project, _table.GlobalModel, e.Parameter.Tag, e.Parameter.Value, stv_globalParameters, _engine));
      }
      else
      { // .. in local
        Parameter param = e.Parameter.Tag.ClonedFrom;
        // Check which selected Units need Command
        List<ICommand> cl = new List<ICommand>();
        foreach (ProcUnit selunit in pn.PlantView.SelectedUnits)
        {
          // Units without an override get a new one; units whose override already holds this text
          // are skipped.
          if (!selunit.CustomParameters.ContainsKey(param) || selunit.CustomParameters[param].Value != newValue)
          {
            cl.Add(new ChangeLocalParameterCommand(Project, selunit, param, e.Parameter.Value, stv_localparameters, _engine));
          }
        }

        if (cl.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand c in cl)
            UndoManager.Instance.Execute(c);
          UndoManager.Instance.FinishGroupCommandExecution();
        }
      }
      // The table list is redrawn so its bold marks follow the new overrides or defaults.
      lb_partable.Refresh();
    }

    /// <summary>
    /// Called when the format of a cell changed
    /// </summary>
    /// <param name="sender">the source tableview</param>
    /// <param name="e"></param>
    private void stv_tableView_FormatChanged(object sender, EventArgsFormatChanged<TableViewParameter> e)
    {
      // The new decimal count is written to both the grid row and the parameter behind it.
      e.Parameter.Tag.Decimals = e.Parameter.Decimals = e.Format.Decimals;
    }

    /// <summary>
    /// Paints the model, which is currently watched
    /// </summary>
    /// <param name="sender">The Picturebox</param>
    /// <param name="e">eventarguments</param>
    private void pb_elemshow_Paint(object sender, PaintEventArgs e)
    {
      // Only the first selected unit is previewed, and a unit that is not working is drawn with
      // the error style.
      if (pn.PlantView.SelectedUnits.Count() > 0)
      {
        ProcUnit unit = pn.PlantView.SelectedUnits.First();
        ProcUnit.PUPaintOptions options = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless | ProcUnit.PUPaintOptions.ShowMarks;
        if (!unit.IsWorking())
        {
          options |= ProcUnit.PUPaintOptions.Errorous;
        }
        // The position arguments are half the unit size plus 10 and 20 px, and the scale is 1.
        unit.PaintRec(e.Graphics, unit.Size.Width / 2 + 10, unit.Size.Height / 2 + 20, unit.Size.Width, unit.Size.Height, 1, options);
      }
    }
    #endregion

    #region "Functions"

    /// <summary>
    /// Clears the Working Table reference
    /// </summary>
    public void ClearControl()
    {
      // Clear models and model shown
      lb_partable.Items.Clear();
      // Both grids stay hidden until a parameter table is selected again.
      stv_globalParameters.Hide();
      stv_localparameters.Hide();
      // Do not clear controls here.  This will be done be the 
      // plantview
    }

    /// <summary>
    /// XMLize the object
    /// </summary>
    /// <param name="sbuilder">the stringbuilder, which we should use</param>
    /// <param name="tab">the tab we should use</param>
    public void ObjectXML(IStringBuilder sbuilder, string tab)
    {
    }

    /// <summary>
    /// Fill the Object with the XMLNode
    /// </summary>
    /// <param name="node">the xmlnode, from which we should fill</param>
    public void FromXML(XmlNode node)
    {
    }
    #endregion

    #region "Event handling"

    private void VariableIdentifierChanged(object sender, EventArgs e)
    {
      // Rebuilds the selected table's rows when the variable identifier setting changes; with no
      // table selected nothing happens.
      if (lb_partable.SelectedIndex >= 0)
      {
        lb_partable_SelectedIndexChanged(sender, e);
      }
    }

    /// <summary>
    /// A Button to change back to the model options
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bt_backtomodeloptions_Click(object sender, EventArgs e)
    {
      // Puts the option panel back into fp's top-left slot in place of the library.
      fp.TopLeft = pn_modeloptions;
    }

    /// <summary>
    /// A Button to change to the advanced model options
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bt_advanced_Click(object sender, EventArgs e)
    {
      // Puts the model library into fp's top-left slot in place of the options.
      fp.TopLeft = pn_advanced;
    }

    /// <summary>
    /// Toggles the model parameters list
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void bt_modelparams_Click(object sender, EventArgs e)
    {
      // The setter rebuilds the table list; the button text is then registered again so later
      // language switches keep the matching text.
      ShowAdvancedParameters = !ShowAdvancedParameters;
      LanguageSupport.Instance().AddControl(bt_modelparams, LanguageSupport.ControlText,
          ShowAdvancedParameters ? "@TR_MODELSETUP_PARAMETERS_SHOWIMPORTANT" : "@TR_MODELSETUP_PARAMETERS_SHOWALL");

    }

    /// <summary>
    /// One of the splitters changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void fp_SplitterMoved(object sender, EventArgs e)
    {
      // Store the splitter distances
      _table.Project.VerticalSplitterPercentagle = fp.VerticalSplit;
      // The percentages are kept in the project, from which Init and ModelSetup_VisibleChanged
      // restore them.
      _table.Project.HorizontalSplitterPercentagle = fp.HorizontalSplit;
    }

    #region "Drag and Drop"
    /// <summary>
    /// Called, when another form asks, if the mouse pointer drops information at this position
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void stv_localparameters_DragEnter(object sender, DragEventArgs e)
    {
      // Only dragged parameter rows are accepted, as a move.
      if (e.Data.GetDataPresent(typeof(TableViewParameter)))
      {
        e.Effect = DragDropEffects.Move;
      }
    }

    /// <summary>
    /// Called when another form sends information, which should be dropped here
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void stv_localparameters_DragDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(TableViewParameter)))
      {
        // The dragged row's Tag is the parameter to override, and each new override starts from
        // its current view value.
        Parameter tp = (e.Data.GetData(typeof(TableViewParameter)) as TableViewParameter).Tag;
        // Check which selected Units need Command
        List<ICommand> cl = new List<ICommand>();
        foreach (ProcUnit unit in pn.PlantView.SelectedUnits)
        {
          // Units that already override the parameter keep their own value.
          if (!unit.CustomParameters.ContainsKey(tp))
          {
            cl.Add(new ChangeLocalParameterCommand(_table.Project, unit, tp, tp.View.Value, stv_localparameters, _engine));
          }
        }
        if (cl.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand c in cl)
            UndoManager.Instance.Execute(c);
          UndoManager.Instance.FinishGroupCommandExecution();
        }
        // Rebuilds the layout and the local grid so the new rows appear.
        stv_localparameters.Focus();
        SelectUnitForWatching();
      }
    }
    #endregion


    /// <summary>
    /// Called when a row of a local table was deleted
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void stv_localparameters_RowDeleted(object sender, EventArgsTableParameterArgs<TableViewParameter> e)
    {
      // The local row leads back to its source, and the global parameter is then looked up by
      // symbol in the current global model.
      Parameter param = e.Parameter.Tag.ClonedFrom;
      // search this parameter inside the global table
      if (_table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(param.Symbol))
      {
        Parameter pgl = _table.GlobalModel.Parameters.ParameterBySymbol[param.Symbol];
        // Check which selected Units need Command
        List<ICommand> cl = new List<ICommand>();
        foreach (ProcUnit selunit in pn.PlantView.SelectedUnits)
        {
          if (selunit.CustomParameters.ContainsKey(pgl))
          {
            cl.Add(new RemoveLocalParameterCommand(_table.Project, selunit, pgl, stv_localparameters, _engine));
          }
        }
        // The local grid is rebuilt only when at least one override was removed.
        if (cl.Count > 0)
        {
          UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
          foreach (ICommand c in cl)
            UndoManager.Instance.Execute(c);
          UndoManager.Instance.FinishGroupCommandExecution();
          UpdateLocalTable();
        }

      }
    }

    private void pn_locals_Resize(object sender, EventArgs e)
    {
      try
      {
        SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: model setup pn_locals");

        // Update Model Params
        if (_table != null && _table.GlobalModel != null)
        {
          // Resizing the parameter panel redraws the global model, including the table list and
          // both grids.
          ShowModel(_table.GlobalModel);
        }
      }
      catch (Exception ex)
      {
        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
        SumoLogger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to support@helpdesk.example (logs are found at View->Directories->Logs)");
      }
    }

    /// <summary>
    /// Called when the size of the text changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void DPIChanged(object sender, DPIChangedEventArgs e)
    {
      // Label tops scale by the DPI ratio: going from 96 to 144 gives 1.5, so a label at 26 moves
      // to 39; item heights instead apply the global DPI scale to the base values 20 and 24.
      float scale = ((float)e.NewDPI) / ((float)e.OldDPI);
      foreach (Control cc in pn_optionlabels.Controls)
      {
        cc.Top = (int)(cc.Top * scale);
      }
      // Update Modelchooser
      lb_partable.ItemHeight = (int)(20 * Constants.DPI.DPIScale);
      ml_chooser.ItemHeight = (int)(20 * Constants.DPI.DPIScale);
      ml_chooser.CategorySpace = (int)(24 * Constants.DPI.DPIScale);
    }
    #endregion

    private void ModelClick(object sender, ObjectSelectedEventArgs e)
    {
      // The clicked object is cast to Model and must be loaded through the palette before its
      // parameters are read.
      Model m = (Model)e.Object;
      if (!_table.ModelPalette.EnsureLoad(m))
      {
        SumoLogger.LogError(LogCategory.SETUP, "Unable to load model: " + m.Name);
        SumoMessageBox.Show("Sumo was unable to load model " + m.Name);
        return;
      }
      // ModelChanged is raised only for a different model, with the table, the old and the new
      // model; this method does not itself replace the global model.
      if (m != _table.GlobalModel)
        ModelChanged.Invoke(this, new ModelChangedArgs(_table, _table.GlobalModel, m));

      // The clicked model is shown even when it already is the global one.
      ShowModel(m);
    }

    private void ShowModel(Model model)
    {
      // The previous index is restored only if the new list is long enough: index 3 with two
      // tables left stays unselected.
      int sel = lb_partable.SelectedIndex;
      lb_partable.Items.Clear();
      foreach (ParameterTable pt in model.Parameters.Tables)
      {
        // Tables marked advanced are listed only while all parameters are shown.
        if (ShowAdvancedParameters || !pt.MarkedAdvanced)
        {
          lb_partable.Items.Add(new ParameterTableEntry(pt));
        }
      }
      if (sel < lb_partable.Items.Count)
      {
        lb_partable.SelectedIndex = sel;
      }
      _modelshown = model;
      // Called directly after _modelshown is set, so the grids are rebuilt for this model even
      // when the index did not change.
      lb_partable_SelectedIndexChanged(this, EventArgs.Empty);
      // The label names the working table's global model, not necessarily the model passed in.
      lb_global.Text = LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_GLOBAL", _table.GlobalModel.Name);
      SelectUnitForWatching();
    }

    private void UndoManager_Undone(object sender, UndoableCommandEventArgs e)
    {
      if (Visible)
      {
        // After a group command, while a model is shown with its grid visible, the grids are
        // rebuilt; after a global model change the chooser moves back to the model now in the
        // table.
        if (_modelshown != null && stv_globalParameters.Visible && e.Command is GroupCommand)
        {
          lb_partable_SelectedIndexChanged(sender, e);
        }
        else if (e.Command is ChangeGlobalModelCommand)
        {
          ml_chooser.SelectObject(_table.GlobalModel);
          ml_chooser.Refresh();
        }
      }
    }

    private void VerticalScrollBar_Scroll(object sender, EventArgs e)
    {
      // The bar's float value is truncated to whole pixels.
      ml_chooser.ScrollUp = (int)pn_advanced.VerticalScrollBar.Value;
      ml_chooser.Refresh();
    }

    private void stv_localparameters_Paint(object sender, PaintEventArgs e)
    {
      // An empty local grid shows a centred hint asking to drag parameters here.
      if (stv_localparameters.DataSource.Count == 0)
      {
        RectangleF rect = (sender as Control).ClientRectangle;
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;

        e.Graphics.DrawString(LanguageSupport.Instance().Translate("@TR_MODELSETUP_LABEL_DRAGPARAMETERSHERE"),
            this.Font, new SolidBrush(Color.Black), rect, sf);
      }
    }

    private void bt_resetglobal_Click(object sender, EventArgs e)
    {
      // The group is opened before any check, so the reset and all removals form one undo step; it
      // is closed even when no table is shown.
      UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
      this.SuspendLayout();
      if (stv_globalParameters.Visible && lb_partable.SelectedIndex >= 0)
      {
        stv_globalParameters.Reset();

        // Now reset all local parameters, which are equal to global ones
        List<ICommand> cl = new List<ICommand>();
        // Every override on a selected unit for any row of the selected table is removed.
        ParameterTable selectedtable = ((ParameterTableEntry)lb_partable.SelectedItem).Table;
        foreach (ProcUnit pu in pn.PlantView.SelectedUnits)
        {
          foreach (Parameter p in selectedtable.Rows)
            if (pu.CustomParameters.ContainsKey(p))
              cl.Add(new RemoveLocalParameterCommand(_table.Project, pu, p, stv_localparameters, _engine));
        }
        foreach (ICommand c in cl)
          UndoManager.Instance.Execute(c);
      }
      this.ResumeLayout();
      UndoManager.Instance.FinishGroupCommandExecution();
    }

    protected override void Dispose(bool disposing)
    {
      // Designer components are released before the base control is disposed.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region "Designer"
    /// <summary>
    /// Designer-created controls; pn_advanced holds the library chooser and shares fp's top-left
    /// slot with pn_modeloptions.
    /// </summary>
    private IContainer components = null;
    private DyPanel pn_advanced;
    private Label lb_modellibrary;
    private DyPanel pn_right;
    private DyPanel pn_locals;
    private Label lb_modelinfo;
    private DyPanel pn_table;
    private ModelLibraryViewer ml_chooser;
    private DyListBox lb_partable;
    private SplitContainer sc_table;
    private PictureBox pb_elemshow;
    private SumoFinalTableView stv_globalParameters;
    private DyPanel pn_modeloptions;
    private Label lb_modeloptions;
    private DyScrollArea pn_optionlabels;
    private Button bt_backtomodeloptions;
    private Button bt_advanced;
    private Button bt_modelparams;
    private FourPanelControl fp;
    private Label lb_global;
    private Label lb_local;
    private SumoFinalTableView stv_localparameters;
    private Button bt_resetglobal;

    /// <summary>
    /// Builds the controls: fp holds the options or library top left, pn_right for the board top
    /// right, the table list bottom left and the global and local split bottom right.
    /// </summary>
    private void InitializeComponent()
    {
      this.pn_advanced = new DyPanel();
      this.ml_chooser = new ModelLibraryViewer();
      this.lb_modellibrary = new Label();
      this.bt_backtomodeloptions = new Button();
      this.pn_right = new DyPanel();
      this.pn_modeloptions = new DyPanel();
      this.pn_optionlabels = new DyScrollArea();
      this.bt_advanced = new Button();
      this.lb_modeloptions = new Label();
      this.pn_locals = new DyPanel();
      this.lb_partable = new DyListBox();
      this.lb_modelinfo = new Label();
      this.bt_modelparams = new Button();
      this.pn_table = new DyPanel();
      this.sc_table = new SplitContainer();
      this.stv_globalParameters = new SumoFinalTableView();
      this.lb_global = new Label();
      this.bt_resetglobal = new Button();
      this.stv_localparameters = new SumoFinalTableView();
      this.lb_local = new Label();
      this.pb_elemshow = new PictureBox();
      this.fp = new FourPanelControl();
      this.pn_advanced.SuspendLayout();
      this.pn_modeloptions.SuspendLayout();
      this.pn_locals.SuspendLayout();
      this.pn_table.SuspendLayout();
      ((ISupportInitialize)(this.sc_table)).BeginInit();
      this.sc_table.Panel1.SuspendLayout();
      this.sc_table.Panel2.SuspendLayout();
      this.sc_table.SuspendLayout();
      ((ISupportInitialize)(this.pb_elemshow)).BeginInit();
      this.fp.SuspendLayout();
      this.SuspendLayout();
      // 
      // pn_advanced
      // 
      this.pn_advanced.AutoVertical = false;
      this.pn_advanced.BackColor = Color.White;
      this.pn_advanced.Controls.Add(this.ml_chooser);
      this.pn_advanced.Controls.Add(this.lb_modellibrary);
      this.pn_advanced.Controls.Add(this.bt_backtomodeloptions);
      this.pn_advanced.ITCPage_Color = Color.White;
      this.pn_advanced.Location = new Point(10, 10);
      this.pn_advanced.Margin = new Padding(4);
      this.pn_advanced.Name = "pn_advanced";
      this.pn_advanced.ShowScrollbars = false;
      this.pn_advanced.Size = new Size(451, 231);
      this.pn_advanced.TabIndex = 0;
      this.pn_advanced.Resize += new EventHandler(this.pn_left_Resize);
      // 
      // ml_chooser
      // 
      this.ml_chooser.BackColor = Color.White;
      this.ml_chooser.CategorySpace = 24F;
      this.ml_chooser.Dock = DockStyle.Fill;
      this.ml_chooser.ItemHeight = 20F;
      this.ml_chooser.LanguageComponent = "MODELSETUP";
      this.ml_chooser.Location = new Point(0, 21);
      this.ml_chooser.Margin = new Padding(5);
      this.ml_chooser.Name = "ml_chooser";
      this.ml_chooser.ScrollUp = 0F;
      this.ml_chooser.Selected = null;
      this.ml_chooser.ShowModelOpen = true;
      this.ml_chooser.Size = new Size(451, 182);
      this.ml_chooser.TabIndex = 4;
      // 
      // lb_modellibrary
      // 
      this.lb_modellibrary.AutoSize = true;
      this.lb_modellibrary.BackColor = Color.White;
      this.lb_modellibrary.Dock = DockStyle.Top;
      this.lb_modellibrary.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modellibrary.ForeColor = Color.Navy;
      this.lb_modellibrary.Location = new Point(0, 0);
      this.lb_modellibrary.Margin = new Padding(4, 0, 4, 0);
      this.lb_modellibrary.Name = "lb_modellibrary";
      this.lb_modellibrary.Size = new Size(103, 21);
      this.lb_modellibrary.TabIndex = 3;
      this.lb_modellibrary.Text = "model library";
      // 
      // bt_backtomodeloptions
      // 
      this.bt_backtomodeloptions.Dock = DockStyle.Bottom;
      this.bt_backtomodeloptions.Location = new Point(0, 203);
      this.bt_backtomodeloptions.Margin = new Padding(4);
      this.bt_backtomodeloptions.Name = "bt_backtomodeloptions";
      this.bt_backtomodeloptions.Size = new Size(451, 28);
      this.bt_backtomodeloptions.TabIndex = 5;
      this.bt_backtomodeloptions.Text = "back";
      this.bt_backtomodeloptions.UseVisualStyleBackColor = true;
      this.bt_backtomodeloptions.Click += new EventHandler(this.bt_backtomodeloptions_Click);
      // 
      // pn_right
      // 
      this.pn_right.AutoVertical = false;
      this.pn_right.BackColor = Color.White;
      this.pn_right.ITCPage_Color = Color.White;
      this.pn_right.Location = new Point(238, 10);
      this.pn_right.Margin = new Padding(4);
      this.pn_right.Name = "pn_right";
      this.pn_right.ShowScrollbars = true;
      this.pn_right.Size = new Size(685, 231);
      this.pn_right.TabIndex = 0;
      // 
      // pn_modeloptions
      // 
      this.pn_modeloptions.AutoVertical = false;
      this.pn_modeloptions.BackColor = Color.Gray;
      this.pn_modeloptions.Controls.Add(this.pn_optionlabels);
      this.pn_modeloptions.Controls.Add(this.bt_advanced);
      this.pn_modeloptions.Controls.Add(this.lb_modeloptions);
      this.pn_modeloptions.ITCPage_Color = Color.White;
      this.pn_modeloptions.Location = new Point(10, 10);
      this.pn_modeloptions.Margin = new Padding(4);
      this.pn_modeloptions.Name = "pn_modeloptions";
      this.pn_modeloptions.ShowScrollbars = false;
      this.pn_modeloptions.Size = new Size(218, 231);
      this.pn_modeloptions.TabIndex = 1;
      // 
      // pn_optionlabels
      // 
      this.pn_optionlabels.AutoHorizontal = true;
      this.pn_optionlabels.AutoHorizontalVal = 0;
      this.pn_optionlabels.AutoVertical = true;
      this.pn_optionlabels.AutoVerticalVal = 0;
      this.pn_optionlabels.BackColor = Color.FromArgb(0, 0, 0, 0);
      this.pn_optionlabels.Dock = DockStyle.Fill;
      this.pn_optionlabels.ITCPage_Color = Color.White;
      this.pn_optionlabels.Location = new Point(0, 21);
      this.pn_optionlabels.Margin = new Padding(4);
      this.pn_optionlabels.Name = "pn_optionlabels";
      this.pn_optionlabels.ShowScrollbars = true;
      this.pn_optionlabels.Size = new Size(218, 182);
      this.pn_optionlabels.TabIndex = 5;
      // 
      // bt_advanced
      // 
      this.bt_advanced.Dock = DockStyle.Bottom;
      this.bt_advanced.Location = new Point(0, 203);
      this.bt_advanced.Margin = new Padding(4);
      this.bt_advanced.Name = "bt_advanced";
      this.bt_advanced.Size = new Size(218, 28);
      this.bt_advanced.TabIndex = 6;
      this.bt_advanced.Text = "advanced";
      this.bt_advanced.UseVisualStyleBackColor = true;
      this.bt_advanced.Click += new EventHandler(this.bt_advanced_Click);
      // 
      // lb_modeloptions
      // 
      this.lb_modeloptions.AutoSize = true;
      this.lb_modeloptions.BackColor = Color.White;
      this.lb_modeloptions.Dock = DockStyle.Top;
      this.lb_modeloptions.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modeloptions.ForeColor = Color.Navy;
      this.lb_modeloptions.Location = new Point(0, 0);
      this.lb_modeloptions.Margin = new Padding(4, 0, 4, 0);
      this.lb_modeloptions.Name = "lb_modeloptions";
      this.lb_modeloptions.Size = new Size(110, 21);
      this.lb_modeloptions.TabIndex = 4;
      this.lb_modeloptions.Text = "model options";
      // 
      // pn_locals
      // 
      this.pn_locals.AutoVertical = false;
      this.pn_locals.BackColor = Color.White;
      this.pn_locals.Controls.Add(this.lb_partable);
      this.pn_locals.Controls.Add(this.lb_modelinfo);
      this.pn_locals.Controls.Add(this.bt_modelparams);
      this.pn_locals.ITCPage_Color = Color.White;
      this.pn_locals.Location = new Point(10, 251);
      this.pn_locals.Margin = new Padding(4);
      this.pn_locals.Name = "pn_locals";
      this.pn_locals.ShowScrollbars = false;
      this.pn_locals.Size = new Size(218, 231);
      this.pn_locals.TabIndex = 0;
      this.pn_locals.Resize += new EventHandler(this.pn_locals_Resize);
      // 
      // lb_partable
      // 
      this.lb_partable.BorderStyle = BorderStyle.None;
      this.lb_partable.Dock = DockStyle.Fill;
      this.lb_partable.DrawMode = DrawMode.OwnerDrawFixed;
      this.lb_partable.FormattingEnabled = true;
      this.lb_partable.Location = new Point(0, 21);
      this.lb_partable.Margin = new Padding(4);
      this.lb_partable.Name = "lb_partable";
      this.lb_partable.Size = new Size(218, 182);
      this.lb_partable.TabIndex = 2;
      this.lb_partable.SelectedIndexChanged += new EventHandler(this.lb_partable_SelectedIndexChanged);
      // 
      // lb_modelinfo
      // 
      this.lb_modelinfo.AutoSize = true;
      this.lb_modelinfo.BackColor = Color.White;
      this.lb_modelinfo.Dock = DockStyle.Top;
      this.lb_modelinfo.Font = new Font("Calibri", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
      this.lb_modelinfo.ForeColor = Color.Navy;
      this.lb_modelinfo.Location = new Point(0, 0);
      this.lb_modelinfo.Margin = new Padding(4, 0, 4, 0);
      this.lb_modelinfo.Name = "lb_modelinfo";
      this.lb_modelinfo.Size = new Size(138, 21);
      this.lb_modelinfo.TabIndex = 4;
      this.lb_modelinfo.Text = "model parameters";
      // 
      // bt_modelparams
      // 
      this.bt_modelparams.Dock = DockStyle.Bottom;
      this.bt_modelparams.Location = new Point(0, 203);
      this.bt_modelparams.Margin = new Padding(4);
      this.bt_modelparams.Name = "bt_modelparams";
      this.bt_modelparams.Size = new Size(218, 28);
      this.bt_modelparams.TabIndex = 6;
      this.bt_modelparams.Text = "advanced";
      this.bt_modelparams.UseVisualStyleBackColor = true;
      this.bt_modelparams.Click += new EventHandler(this.bt_modelparams_Click);
      // 
      // pn_table
      // 
      this.pn_table.AutoVertical = false;
      this.pn_table.BackColor = Color.White;
      this.pn_table.Controls.Add(this.sc_table);
      this.pn_table.ITCPage_Color = Color.White;
      this.pn_table.Location = new Point(238, 251);
      this.pn_table.Margin = new Padding(4);
      this.pn_table.Name = "pn_table";
      this.pn_table.ShowScrollbars = false;
      this.pn_table.Size = new Size(685, 231);
      this.pn_table.TabIndex = 0;
      // 
      // sc_table
      // 
      this.sc_table.Dock = DockStyle.Fill;
      this.sc_table.Location = new Point(0, 0);
      this.sc_table.Margin = new Padding(4);
      this.sc_table.Name = "sc_table";
      // 
      // sc_table.Panel1
      // 
      this.sc_table.Panel1.Controls.Add(this.stv_globalParameters);
      this.sc_table.Panel1.Controls.Add(this.lb_global);
      this.sc_table.Panel1.Controls.Add(this.bt_resetglobal);
      // 
      // sc_table.Panel2
      // 
      this.sc_table.Panel2.Controls.Add(this.stv_localparameters);
      this.sc_table.Panel2.Controls.Add(this.lb_local);
      this.sc_table.Panel2.Controls.Add(this.pb_elemshow);
      this.sc_table.Size = new Size(685, 231);
      this.sc_table.SplitterDistance = 342;
      this.sc_table.SplitterWidth = 5;
      this.sc_table.TabIndex = 2;
      // 
      // stv_globalParameters
      // 
      this.stv_globalParameters.AllowRemoveColumns = false;
      this.stv_globalParameters.AllowRemoveRows = false;
      this.stv_globalParameters.Columns = null;
      this.stv_globalParameters.DataSource = null;
      this.stv_globalParameters.Dock = DockStyle.Fill;
      this.stv_globalParameters.DragRows = false;
      this.stv_globalParameters.FormatExponentialMaxLimit = 1000000D;
      this.stv_globalParameters.FormatExponentialMinLimit = 9.99999974737875E-06D;
      this.stv_globalParameters.Location = new Point(0, 17);
      this.stv_globalParameters.Margin = new Padding(5);
      this.stv_globalParameters.Name = "stv_globalParameters";
      this.stv_globalParameters.Padding = new Padding(0, 5, 0, 5);
      this.stv_globalParameters.ParameterDescriptor = null;
      this.stv_globalParameters.Size = new Size(342, 186);
      this.stv_globalParameters.TabIndex = 0;
      this.stv_globalParameters.UnitConverter = null;
      // 
      // lb_global
      // 
      this.lb_global.Dock = DockStyle.Top;
      this.lb_global.Location = new Point(0, 0);
      this.lb_global.Name = "lb_global";
      this.lb_global.Size = new Size(342, 17);
      this.lb_global.TabIndex = 2;
      this.lb_global.Text = "Global Model Parameters";
      this.lb_global.TextAlign = ContentAlignment.TopCenter;
      // 
      // bt_resetglobal
      // 
      this.bt_resetglobal.Dock = DockStyle.Bottom;
      this.bt_resetglobal.Location = new Point(0, 203);
      this.bt_resetglobal.Name = "bt_resetglobal";
      this.bt_resetglobal.Size = new Size(342, 28);
      this.bt_resetglobal.TabIndex = 3;
      this.bt_resetglobal.Text = "reset to default";
      this.bt_resetglobal.UseVisualStyleBackColor = true;
      this.bt_resetglobal.Click += new EventHandler(this.bt_resetglobal_Click);
      // 
      // stv_localparameters
      // 
      this.stv_localparameters.AllowRemoveColumns = false;
      this.stv_localparameters.AllowRemoveRows = false;
      this.stv_localparameters.BackColor = Color.White;
      this.stv_localparameters.Columns = null;
      this.stv_localparameters.DataSource = null;
      this.stv_localparameters.Dock = DockStyle.Fill;
      this.stv_localparameters.DragRows = false;
      this.stv_localparameters.FormatExponentialMaxLimit = 1000000D;
      this.stv_localparameters.FormatExponentialMinLimit = 9.99999974737875E-06D;
      this.stv_localparameters.Location = new Point(176, 17);
      this.stv_localparameters.Margin = new Padding(5);
      this.stv_localparameters.Name = "stv_localparameters";
      this.stv_localparameters.ParameterDescriptor = null;
      this.stv_localparameters.Size = new Size(162, 214);
      this.stv_localparameters.TabIndex = 4;
      this.stv_localparameters.UnitConverter = null;
      this.stv_localparameters.DragDrop += new DragEventHandler(this.stv_localparameters_DragDrop);
      this.stv_localparameters.DragEnter += new DragEventHandler(this.stv_localparameters_DragEnter);
      // 
      // lb_local
      // 
      this.lb_local.Dock = DockStyle.Top;
      this.lb_local.Location = new Point(176, 0);
      this.lb_local.Name = "lb_local";
      this.lb_local.Size = new Size(162, 17);
      this.lb_local.TabIndex = 3;
      this.lb_local.Text = "Local Model Parameters";
      this.lb_local.TextAlign = ContentAlignment.TopCenter;
      // 
      // pb_elemshow
      // 
      this.pb_elemshow.Dock = DockStyle.Left;
      this.pb_elemshow.Location = new Point(0, 0);
      this.pb_elemshow.Margin = new Padding(4);
      this.pb_elemshow.Name = "pb_elemshow";
      this.pb_elemshow.Size = new Size(176, 231);
      this.pb_elemshow.TabIndex = 1;
      this.pb_elemshow.TabStop = false;
      this.pb_elemshow.Paint += new PaintEventHandler(this.pb_elemshow_Paint);
      // 
      // fp
      // 
      this.fp.BackColor = Color.White;
      this.fp.BottomLeft = this.pn_locals;
      this.fp.BottomRight = this.pn_table;
      this.fp.Controls.Add(this.pn_locals);
      this.fp.Controls.Add(this.pn_table);
      this.fp.Controls.Add(this.pn_modeloptions);
      this.fp.Controls.Add(this.pn_right);
      this.fp.Dock = DockStyle.Fill;
      this.fp.HorizontalSplit = 0.25F;
      this.fp.Location = new Point(0, 0);
      this.fp.Margin = new Padding(4);
      this.fp.MinSize = 50;
      this.fp.Name = "fp";
      this.fp.Size = new Size(933, 492);
      this.fp.TabIndex = 3;
      this.fp.TopLeft = this.pn_modeloptions;
      this.fp.TopRight = this.pn_right;
      this.fp.VerticalSplit = 0.5F;
      // 
      // ModelSetup
      // 
      this.AutoScaleDimensions = new SizeF(8F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.fp);
      this.Margin = new Padding(4);
      this.Name = "ModelSetup";
      this.Size = new Size(933, 492);
      this.VisibleChanged += new EventHandler(this.ModelSetup_VisibleChanged);
      this.pn_advanced.ResumeLayout(false);
      this.pn_advanced.PerformLayout();
      this.pn_modeloptions.ResumeLayout(false);
      this.pn_modeloptions.PerformLayout();
      this.pn_locals.ResumeLayout(false);
      this.pn_locals.PerformLayout();
      this.pn_table.ResumeLayout(false);
      this.sc_table.Panel1.ResumeLayout(false);
      this.sc_table.Panel2.ResumeLayout(false);
      ((ISupportInitialize)(this.sc_table)).EndInit();
      this.sc_table.ResumeLayout(false);
      ((ISupportInitialize)(this.pb_elemshow)).EndInit();
      this.fp.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
