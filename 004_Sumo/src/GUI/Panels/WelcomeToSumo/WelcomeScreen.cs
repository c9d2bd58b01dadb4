/*
 * Builds a start page that a four-pane splitter divides into project actions and manuals, support
 * and update notices, recent projects, and examples, each shown as tile buttons. The constructor
 * registers an ordered list of groups. The public Set and Fill methods add tile buttons to those
 * groups and their panes, then ask for a relayout. Every relayout goes through fpc_SplitterMoved,
 * which stores the splitter positions on the project given to Init and calls PlaceWelcome to flow
 * the groups left to right, wrapping rows per pane. Clicks never act directly: they raise the
 * public events, carrying a file path or nothing, for the host to handle.
 */
using Sumo.GUI.Basic.Buttons;
using Sumo.GUI.Basic.Panels;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Properties;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Examples;
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.WelcomeToSumo
{
  internal class WelcomeScreen : UserControl
  {
    private WelcomeClass _examples;
    private WelcomeClass _recentprojects;
    private Label lb_projectmanagement;
    private PictureButton bt_new;
    private PictureButton bt_open;
    private Label lb_examples;
    private Label lb_documentation;
    private Label lb_support;
    private Label lb_licenseinfo;
    private PictureButton bt_web;
    private Label lb_recent;
    private WelcomeClass _documents;
    /// <summary>
    /// Maps each recent-project tile button to the full project path it opens. FillRecentProjects
    /// rebuilds it, and lb_name_Click reads it to resolve which tile was clicked.
    /// </summary>
    private Dictionary<Control, string> _recentprojectstrings = new Dictionary<Control, string>();
    private FourPanelControl fpc;
    private DyScrollArea pn_newp;
    private DyScrollArea pn_recent;
    private DyScrollArea pn_license;
    private DyScrollArea pn_examples;
    /// <summary>
    /// Layout order for PlaceWelcome. Groups sharing a parent pane must stay adjacent, because
    /// returning to a pane after another one resets its cursor to the top and overlaps the tiles
    /// already placed there.
    /// </summary>
    private List<WelcomeClass> _groups = new List<WelcomeClass>();
    private WelcomeClass _support;
    private const int _nopicdy = 30;
    /// <summary>
    /// Set while a batch of tiles is being added, so the relayout handler does nothing until the
    /// batch ends with one explicit layout pass.
    /// </summary>
    private bool _dontresizetrigger;
    private WorkingTable _table;
    private Label lb_updates;
    private WelcomeClass _updates;
    public Event<StringEventArgs> WE_RecentProject = new Event<StringEventArgs>(true);
    public Event WE_NewProject = new Event(true);
    public Event WE_OpenProject = new Event(true);
    public Event<StringEventArgs> WE_ManualClicked = new Event<StringEventArgs>(true);
    private System.ComponentModel.IContainer components;
    public Event WE_LicenseExtend = new Event(true);

    public WelcomeScreen()
    {
      this.InitializeComponent();
      // Splitter drags relayout the tiles; the designer also wires Resize to the same handler.
      this.fpc.SplitterMoved.RegisterPermanent(new EventHandler<EventArgs>(this.fpc_SplitterMoved));
      // Stays hidden until SetUpdateInfo decides to announce a version; the updates group is empty
      // until then, so PlaceWelcome skips it.
      this.lb_updates.Hide();


      // Groups are added in layout order: the two top-left groups, then the two bottom-left ones,
      // then recent projects and examples, each in its own pane. Scale 0.5 gives half-size tiles,
      // e.g. 75 by 107 pixels at a DPI scale of 1.
      this._groups.Add(new WelcomeClass(this.lb_projectmanagement, 0.5f, 0.5f, this.bt_new, this.bt_open));
      this._documents = new WelcomeClass(this.lb_documentation, 0.5f, 0.5f, new Control[0]);
      this._groups.Add(this._documents);
      this._support = new WelcomeClass(this.lb_support, 0.5f, 0.5f, this.bt_web, this.lb_licenseinfo);
      this._groups.Add(this._support);
      // This group has no label, so PlaceWelcome keeps using the pane of the preceding support
      // group, where lb_updates lives. ScaleX 1.13 widens its tile to 169 pixels at scale 1.
      this._updates = new WelcomeClass(null, 1.13f, 0.5f);
      this._groups.Add(_updates);
      this._examples = new WelcomeClass(this.lb_examples, 1, 0.5f, new Control[0]);
      this._recentprojects = new WelcomeClass(this.lb_recent, 1, 0.5f, new Control[0]);
      // Forces the recent-projects row to start at the left margin whatever the running x position
      // is.
      this._recentprojects.StartNewLine = true;
      this._groups.Add(this._recentprojects);
      this._groups.Add(this._examples);


      this.bt_new.SetPicture(ImageCache.SumoNewProject);
      this.bt_open.SetPicture(ImageCache.SumoOpen);
      this.bt_web.SetPicture(Resources.zenlaniaweb);
      // Gives both info labels their resting background up front, the same colour the mouse-leave
      // handler restores.
      this.lb_licenseinfo_MouseLeave(this.lb_licenseinfo, EventArgs.Empty);
      this.lb_licenseinfo_MouseLeave(this.lb_updates, EventArgs.Empty);

      LanguageSupport.Instance().AddControl(this.lb_projectmanagement, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_PROJECTMANAGEMENT");
      LanguageSupport.Instance().AddControl(this.lb_support, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_SUPPORT");
      LanguageSupport.Instance().AddControl(this.lb_examples, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_EXAMPLES");
      LanguageSupport.Instance().AddControl(this.lb_documentation, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_DOCUMENTATION");
      LanguageSupport.Instance().AddControl(this.lb_recent, LanguageSupport.ControlText, "@TR_WELCOME_LABEL_RECENT");
      LanguageSupport.Instance().AddControl(this.bt_new, PictureButton.PictureButtonText, "@TR_WELCOME_LABEL_NEWPROJECT");
      LanguageSupport.Instance().AddControl(this.bt_open, PictureButton.PictureButtonText, "@TR_WELCOME_LABEL_OPENPROJECT");
      // Translated text changes label widths, which PlaceWelcome uses for wrapping, so a language
      // switch triggers a relayout.
      LanguageSupport.Instance().LanguageChanged.RegisterPermanent(this.fpc_SplitterMoved);

      HoverFocusHelper.RegisterControl(this.lb_recent,null);

      // Project files dropped on the recent pane open through the same event as clicking a recent
      // tile.
      pn_recent.AllowDrop = true;
      pn_recent.DragEnter += pn_recent_DragEnter;
      pn_recent.DragDrop += pn_recent_DragDrop;
    }

    /// <summary>
    /// Raises WE_RecentProject once per dropped file whose lower-cased name ends in "sumo". Other
    /// files are ignored, and a drop without file names does nothing.
    /// </summary>
    private void pn_recent_DragDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent("FileNameW"))
      {
        foreach (string file in (string[])e.Data.GetData("FileNameW"))
        {
          if (file.ToLowerInvariant().EndsWith("sumo"))
          {
            WE_RecentProject.Invoke(this, new StringEventArgs(file));
          }
        }
      }
    }

    /// <summary>
    /// Accepts the drag as a move as soon as one listed file ends in "sumo", ignoring case;
    /// otherwise Effect is not set here.
    /// </summary>
    private void pn_recent_DragEnter(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent("FileNameW"))
      {
        foreach (string file in (string[])e.Data.GetData("FileNameW"))
        {
          if (file.ToLowerInvariant().EndsWith("sumo"))
          {
            e.Effect = DragDropEffects.Move;
            return;
          }
        }
      }
    }



    /// <summary>
    /// Adds one tile per example, tagged with the Example so example_Click can open its FullPath,
    /// then loads the manual tiles. Resizing is suppressed during the batch and a single layout
    /// runs at the end. Tiles are appended to the group, not replacing earlier ones.
    /// </summary>
    public void SetExamples(ExampleCollection examples)
    {
      _dontresizetrigger = true;
      foreach (Example example in examples.Examples.Values)
      {
        PictureButton newbutton = new PictureButton();
        newbutton.ButtonText = example.Name;
        newbutton.Image = example.Image;
        newbutton.Size = this.bt_new.Size;
        this.pn_examples.Controls.Add(newbutton);
        newbutton.Tag = example;
        newbutton.Visible = true;
        // Placeholder position; PlaceWelcome assigns the real one.
        newbutton.Location = new Point(0, 0);
        newbutton.Click += example_Click;
        this._examples.BoxWidgets.Add(newbutton);
      }

      this.SetManuals();

      _dontresizetrigger = false;
      fpc_SplitterMoved(this, EventArgs.Empty);
    }
    /// <summary>
    /// Creates a tile for each PDF in the Documents folder under the install path, skipping files
    /// that SumoFileHandler.IgnoreFile rejects, and returns silently if the folder is missing.
    /// Tiles join the documents group in the top-left pane, with the full PDF path in Tag for
    /// bt_manual_Click.
    /// </summary>
    public void SetManuals()
    {
      string base_folder = Path.Combine(GlobalSumo.Settings.ProgramSettings.InstallPath, "Documents");
      if (!Directory.Exists(base_folder))
        return;

      DirectoryInfo dir_info = new DirectoryInfo(base_folder);
      var files = dir_info.GetFiles("*.pdf");
      foreach (FileInfo item in files)
      {

        if (SumoFileHandler.IgnoreFile(item))
          continue;
        // Optional preview: a PNG with the same base name beside the PDF, e.g. Guide.pdf pairs
        // with Guide.png. Without it no picture is set here.
        string image_path = Path.Combine(Path.GetDirectoryName(item.FullName), Path.GetFileNameWithoutExtension(item.Name) + ".png");
        PictureButton newbutton = new PictureButton();
        newbutton.Tag = item.FullName;
        newbutton.ButtonText = Path.GetFileNameWithoutExtension(item.Name);


        if (File.Exists(image_path))
          newbutton.SetPicture(new Bitmap(image_path));
        newbutton.Click += bt_manual_Click;
        newbutton.Visible = true;
        newbutton.Size = this.bt_new.Size;
        this._documents.BoxWidgets.Add(newbutton);
        this.pn_newp.Controls.Add(newbutton);

      }
    }
    /// <summary>
    /// Translates the resource key with the format arguments into the license tile; this method
    /// does not relayout.
    /// </summary>
    public void SetLicenseInfo(string str, params string[] args)
    {
      this.lb_licenseinfo.Text = LanguageSupport.Instance().Translate(str, args);
    }

    /// <summary>
    /// Returns without showing anything when the latest version is blank or equals the fixed
    /// version string compared here. Otherwise it adds lb_updates to the updates group, shows it,
    /// styles it and picks one of three texts.
    /// </summary>
    public void SetUpdateInfo(string latestReleasedVersion, string latestReleasedVersionThisSeries)
    {

      if (string.IsNullOrWhiteSpace(latestReleasedVersion))
        return;

      if (latestReleasedVersion == "21.0.2")
      {
        return;
      }

      this._updates.BoxWidgets.Add(this.lb_updates);
      this.lb_updates.Show();
      // Uses the heading colour and a font 1.2 times the license label's size, e.g. 10pt becomes
      // 12pt.
      this.lb_updates.ForeColor = this.lb_projectmanagement.ForeColor;
      this.lb_updates.Font = new Font(this.lb_licenseinfo.Font.FontFamily, this.lb_licenseinfo.Font.Size * 1.2f);

      // Three cases: the series version equals the fixed string gives only a release line; both
      // versions equal gives only an update line; otherwise both lines, e.g. series X and latest Y
      // give an update to X and a release of Y.
      if (latestReleasedVersionThisSeries == "21.0.2")
      {
        this.lb_updates.Text = "New Sumo is released:\nSumo" + latestReleasedVersion;
      }
      else if (latestReleasedVersionThisSeries == latestReleasedVersion)
      {
        this.lb_updates.Text = "Update available:\nSumo" + latestReleasedVersion;
      }
      else
      {
        this.lb_updates.Text = "Update available:\nSumo" + latestReleasedVersionThisSeries + "\n\nNew Sumo is released:\nSumo" + latestReleasedVersion;
      }
      // Relayout so the now non-empty updates group gets a position; the handler does not read its
      // EventArgs, so null is accepted.
      this.fpc_SplitterMoved(this, null);
    }

    /// <summary>
    /// Keeps the table whose project stores the splitter fractions and applies them. Before this
    /// call, fpc_SplitterMoved lays out without saving anything.
    /// </summary>
    public void Init(WorkingTable table)
    {
      this._table = table;
      this.fpc.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
      this.fpc.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;

    }


    /// <summary>
    /// Returns the map this screen owns, not a copy; FillRecentProjects later disposes and clears
    /// its keys.
    /// </summary>
    public Dictionary<Control, string> GetRecentProject()
    {
      return this._recentprojectstrings;
    }
    /// <summary>
    /// Replaces all recent-project tiles: disposes the old buttons, clears the map and group, then
    /// adds a tile for each listed project that still exists, in list order. A null list broadcasts
    /// a translated warning and returns without relayout. A project that throws while loading is
    /// logged and skipped, so the rest still load.
    /// </summary>
    public void FillRecentProjects(List<string> projects)
    {
      foreach (var item in this._recentprojectstrings.Keys)
      {
        item.Dispose();
      }
      this._recentprojectstrings.Clear();
      this._recentprojects.BoxWidgets.Clear();
      if (projects == null)
      {
        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
          LanguageSupport.Instance().Translate("@WARNING_WELCOME_CANTLOADRECENT"),
          LanguageSupport.Instance().Translate("@WARNING_WELCOME_CANTLOADRECENT_SUGGESTION"),
          Sumo.Logic.Projects.BasicErrorTypes.Warning));
        return;
      }
      foreach (string project in projects)
      {
        try
        {

          if (!SumoFileHandler.Exists(project))
            continue;

          // path receives the bare file name used as the caption, e.g. C:\p\demo.sumo gives demo.
          string path = Path.GetFileNameWithoutExtension(project);
          string name = Path.GetDirectoryName(project);
          if (name.EndsWith(@"\"))
            name = name.Substring(0, name.Length - 1);

          var img = BasicProjectPackager.GetProjectImage(project);

          PictureButton bt = new PictureButton();
          // Keyed by the button so lb_name_Click can look up the path from the sender.
          this._recentprojectstrings[bt] = project;
          bt.Click += lb_name_Click;
          bt.Width = this.bt_new.Size.Width;
          bt.Height = this.bt_new.Size.Height;
          bt.Image = img;
          bt.ButtonText = path;
          this._recentprojects.BoxWidgets.Add(bt);
          this.pn_recent.Controls.Add(bt);
        }
        catch (Exception ex)
        {
          SumoLogger.LogException(ex);
        }
      }
      // One relayout after all tiles are added.
      this.fpc_SplitterMoved(this, EventArgs.Empty);
    }

    private void lb_path_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start(_recentprojectstrings[sender as Label]);
    }


    /// <summary>
    /// Looks up the clicked tile in the map and reports its project path to the host.
    /// </summary>
    private void lb_name_Click(object sender, EventArgs e)
    {
      WE_RecentProject.Invoke(this, new StringEventArgs(_recentprojectstrings[sender as Control]));
    }

    /// <summary>
    /// Examples open through the recent-project event, using the Example that SetExamples stored in
    /// Tag.
    /// </summary>
    private void example_Click(object sender, EventArgs e)
    {
      this.WE_RecentProject.Invoke(this, new StringEventArgs((((sender as PictureButton).Tag as Example).FullPath)));
    }
    private void bt_new_Click(object sender, EventArgs e)
    {
      this.WE_NewProject.Invoke(this, e);
    }

    private void bt_open_Click(object sender, EventArgs e)
    {
      this.WE_OpenProject.Invoke(this, e);
    }
    private void bt_manual_Click(object sender, EventArgs e)
    {
      // Forwards the PDF path held in Tag, passing "" as the fallback to DConv.ToSafeString.
      this.WE_ManualClicked.Invoke(this, new StringEventArgs(DConv.ToSafeString((sender as Control).Tag, "")));
    }

    /// <summary>
    /// Flows every non-empty group as rows of equal tiles inside its label's parent pane. A running
    /// cursor (lastx, lasty) moves right per tile and wraps to the left margin one row lower when a
    /// group or tile would pass the pane width minus the margin. Each group's label sits just above
    /// its first row. All spacing arguments are first scaled by the DPI factor.
    /// </summary>
    private void PlaceWelcome(int margin, int itemmargin, int groupmargin, int labelspace, int starty)
    {

      margin = (int)(margin * Constants.DPI.DPIScale);
      itemmargin = (int)(itemmargin * Constants.DPI.DPIScale);
      groupmargin = (int)(groupmargin * Constants.DPI.DPIScale);
      labelspace = (int)(labelspace * Constants.DPI.DPIScale);
      starty = (int)(starty * Constants.DPI.DPIScale);

      // The base tile is 150 wide and 150/0.7 tall, e.g. 150 by 214 at scale 1, before each
      // group's ScaleX and ScaleY.
      int ww = (int)(150 * Constants.DPI.DPIScale);
      int wh = (int)(ww / 0.7);
      Control control = null;

      int lastx = 0;
      // Starting one group margin above starty means the first wrap, which adds groupmargin plus a
      // zero row height, lands exactly on starty.
      int lasty = starty - groupmargin;
      int controlw = 10;
      int lasth = 0;

      foreach (WelcomeClass group in this._groups)
      {
        // Empty groups take no space and hide their heading.
        if (group.BoxWidgets.Count == 0)
        {
          if(group.Label != null)
          group.Label.Hide();
          continue;
        }
        if (group.Label != null)
        {
          group.Label.Show();
          // Entering a new pane resets the cursor. lastx is set to the full pane width, so the
          // first group there always wraps to a fresh row, and the pane scrolls back to the top.
          if (control != group.Label.Parent)
          {
            control = group.Label.Parent;
            lastx = control.Width;
            controlw = control.Width - margin;
            lasty = starty - groupmargin;
            lasth = 0;
            if (control is DyScrollArea)
              ((DyScrollArea)(object)control).VerticalScrollBar.Value = 0;
          }
        }

        // Example at scale 1 with ScaleX 0.5 and ScaleY 0.5: width 75, height 107.
        int width = (int)(ww * group.ScaleX);
        int height = (int)(wh * group.ScaleY);

        int labelstart = group.Label == null ? 0 : group.Label.Width;
        // Width the whole group would need on one row, e.g. two 75-wide tiles with an item margin
        // of 20 need 190.
        int boxstart = group.BoxWidgets.Count * (width + itemmargin);

        // Wraps when either the tiles or the label would overflow, or when the group demands a new
        // line. The new row sits below the previous tile height plus the group margin.
        if (lastx + boxstart > controlw || lastx + labelstart > controlw || group.StartNewLine)
        {
          lastx = margin;
          lasty += groupmargin + lasth;
        }
        if (group.Label != null)
        {
          // The label's bottom sits labelspace above the row: with lasty 50, a 31-high label and
          // labelspace 10, Top is 9.
          group.Label.Top = lasty - group.Label.Height - labelspace;
          group.Label.Left = lastx;
        }
        var dealt = false;
        foreach (Control item in group.BoxWidgets)
        {
          item.Width = width;
          item.Height = height;

          // A group wider than the pane wraps inside itself onto further rows.
          if (lastx + item.Width > controlw)
          {
            lasty += item.Height + itemmargin;

            lastx = margin;
            dealt = true;
          }

          item.Top = lasty;
          item.Left = lastx;
          lastx += item.Width + itemmargin;
          lasth = item.Height;
        }
        // After a wrap inside the group, the next group is forced onto a new row.
        if (dealt)
        {
          lastx = control.Width;
        }
        else
        {

          // When the heading is wider than the tiles, lastx skips ahead by whole tile steps so the
          // next group starts past the label. Example: label 226, two tiles of 75 with margin 20
          // give boxstart 190 and step 95; ceil(36/95) is 1, so lastx advances 95.
          if (boxstart < labelstart)
          {
            int goodStep = width + itemmargin;
            lastx += (((labelstart - boxstart) + goodStep - 1) / goodStep) * goodStep;
          }
        }

      }
      // Scrollbars are refreshed once every tile has its final position.
      this.pn_examples.UpdateScrollbar();
      this.pn_license.UpdateScrollbar();
      this.pn_newp.UpdateScrollbar();
      this.pn_recent.UpdateScrollbar();
    }

    /// <summary>
    /// The license tile's click raises WE_LicenseExtend for the host.
    /// </summary>
    private void bt_extendlicense_Click(object sender, EventArgs e)
    {
      this.WE_LicenseExtend.Invoke(this, e);
    }

    /// <summary>
    /// Opens the web address through Process.Start; the update tile's click is wired here as well.
    /// </summary>
    private void bt_web_Click(object sender, EventArgs e)
    {
      System.Diagnostics.Process.Start("http://www.zenlania.com");
    }

    /// <summary>
    /// Single relayout entry point for resize, splitter moves, language changes and the Set and
    /// Fill methods. Once Init has run, it saves the splitter fractions to the project, then calls
    /// PlaceWelcome with margin 10, item margin 20, group margin 70, label space 10 and top 50, all
    /// before DPI scaling. Any layout exception is logged and shown in a message box instead of
    /// propagating.
    /// </summary>
    private void fpc_SplitterMoved(object sender, EventArgs e)
    {
      try
      {
        if (!_dontresizetrigger)
        {
          if (_table != null)
          {

            _table.Project.VerticalSplitterPercentagle = fpc.VerticalSplit;
            _table.Project.HorizontalSplitterPercentagle = fpc.HorizontalSplit;
          }
          this.PlaceWelcome(10, 20, 70, 10, 50);
        }
      }
      catch (Exception ex)
      {
        SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
        SumoLogger.LogException(ex);
        SumoMessageBox.Show("Resize error occured. Please send the log to zenlania@support.com (logs are found at View->Directories->Logs)");
      }
    }

    /// <summary>
    /// Whenever the splitter control is shown or hidden, reapplies the stored splitter fractions,
    /// provided Init has supplied a table.
    /// </summary>
    private void fpc_VisibleChanged(object sender, EventArgs e)
    {
      if (_table != null)
      {
        fpc.VerticalSplit = _table.Project.VerticalSplitterPercentagle;
        fpc.HorizontalSplit = _table.Project.HorizontalSplitterPercentagle;

      }
    }

    /// <summary>
    /// Hover highlight shared by the license and update tiles.
    /// </summary>
    private void lb_licenseinfo_MouseEnter(object sender, EventArgs e)
    {
      (sender as Label).BackColor = Color.LightBlue;
    }

    /// <summary>
    /// Resting colour: DConv.ColorBetween of white and light blue with 80.
    /// </summary>
    private void lb_licenseinfo_MouseLeave(object sender, EventArgs e)
    {
      (sender as Label).BackColor = DConv.ColorBetween(Color.White, Color.LightBlue, 80);
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeScreen));
      this.fpc = new Sumo.GUI.Basic.Panels.FourPanelControl();
      this.pn_license = new Sumo.GUI.Basic.Panels.DyScrollArea();
      this.lb_updates = new System.Windows.Forms.Label();
      this.lb_licenseinfo = new System.Windows.Forms.Label();
      this.lb_support = new System.Windows.Forms.Label();
      this.bt_web = new Sumo.GUI.Basic.Buttons.PictureButton();
      this.pn_examples = new Sumo.GUI.Basic.Panels.DyScrollArea();
      this.lb_examples = new System.Windows.Forms.Label();
      this.pn_newp = new Sumo.GUI.Basic.Panels.DyScrollArea();
      this.lb_projectmanagement = new System.Windows.Forms.Label();
      this.lb_documentation = new System.Windows.Forms.Label();
      this.bt_new = new Sumo.GUI.Basic.Buttons.PictureButton();
      this.bt_open = new Sumo.GUI.Basic.Buttons.PictureButton();
      this.pn_recent = new Sumo.GUI.Basic.Panels.DyScrollArea();
      this.lb_recent = new System.Windows.Forms.Label();
      this.fpc.SuspendLayout();
      this.pn_license.SuspendLayout();
      this.pn_examples.SuspendLayout();
      this.pn_newp.SuspendLayout();
      this.pn_recent.SuspendLayout();
      this.SuspendLayout();
      // 
      // fpc
      // 
      this.fpc.BackColor = System.Drawing.Color.White;
      this.fpc.BottomLeft = this.pn_license;
      this.fpc.BottomRight = this.pn_examples;
      this.fpc.Controls.Add(this.pn_license);
      this.fpc.Controls.Add(this.pn_examples);
      this.fpc.Controls.Add(this.pn_newp);
      this.fpc.Controls.Add(this.pn_recent);
      this.fpc.Dock = System.Windows.Forms.DockStyle.Fill;
      this.fpc.HorizontalSplit = 0.5F;
      this.fpc.Location = new System.Drawing.Point(0, 0);
      this.fpc.Margin = new System.Windows.Forms.Padding(4);
      this.fpc.MinSize = 50;
      this.fpc.Name = "fpc";
      this.fpc.Size = new System.Drawing.Size(909, 583);
      this.fpc.TabIndex = 14;
      this.fpc.TopLeft = this.pn_newp;
      this.fpc.TopRight = this.pn_recent;
      this.fpc.VerticalSplit = 0.5F;
      this.fpc.VisibleChanged += new System.EventHandler(this.fpc_VisibleChanged);
      this.fpc.Resize += new System.EventHandler(this.fpc_SplitterMoved);
      // 
      // pn_license
      // 
      this.pn_license.AutoHorizontal = false;
      this.pn_license.AutoHorizontalVal = 0;
      this.pn_license.AutoVertical = true;
      this.pn_license.AutoVerticalVal = 0;
      this.pn_license.Controls.Add(this.lb_updates);
      this.pn_license.Controls.Add(this.lb_licenseinfo);
      this.pn_license.Controls.Add(this.lb_support);
      this.pn_license.Controls.Add(this.bt_web);
      this.pn_license.ITCPage_Color = System.Drawing.Color.White;
      this.pn_license.Location = new System.Drawing.Point(10, 296);
      this.pn_license.Name = "pn_license";
      this.pn_license.ShowScrollbars = false;
      this.pn_license.Size = new System.Drawing.Size(439, 277);
      this.pn_license.TabIndex = 15;
      // 
      // lb_updates
      // 
      this.lb_updates.BackColor = System.Drawing.Color.LightBlue;
      this.lb_updates.ForeColor = System.Drawing.Color.Black;
      this.lb_updates.Location = new System.Drawing.Point(90, 112);

      this.lb_updates.Name = "lb_updates";
      this.lb_updates.Size = new System.Drawing.Size(150, 150);
      this.lb_updates.TabIndex = 12;
      this.lb_updates.Text = "no updates";
      this.lb_updates.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.lb_updates.Click += new System.EventHandler(this.bt_web_Click);
      this.lb_updates.MouseEnter += new System.EventHandler(this.lb_licenseinfo_MouseEnter);
      this.lb_updates.MouseLeave += new System.EventHandler(this.lb_licenseinfo_MouseLeave);
      // 
      // lb_licenseinfo
      // 
      this.lb_licenseinfo.BackColor = System.Drawing.Color.LightBlue;
      this.lb_licenseinfo.ForeColor = System.Drawing.Color.Black;
      this.lb_licenseinfo.Location = new System.Drawing.Point(238, 53);
      this.lb_licenseinfo.Name = "lb_licenseinfo";
      this.lb_licenseinfo.Size = new System.Drawing.Size(150, 150);
      this.lb_licenseinfo.TabIndex = 0;
      this.lb_licenseinfo.Text = "no license";
      this.lb_licenseinfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.lb_licenseinfo.Click += new System.EventHandler(this.bt_extendlicense_Click);
      this.lb_licenseinfo.MouseEnter += new System.EventHandler(this.lb_licenseinfo_MouseEnter);
      this.lb_licenseinfo.MouseLeave += new System.EventHandler(this.lb_licenseinfo_MouseLeave);
      // 
      // lb_support
      // 
      this.lb_support.AutoSize = true;
      this.lb_support.Font = new System.Drawing.Font("Calibri", 15F);
      this.lb_support.ForeColor = System.Drawing.Color.Navy;
      this.lb_support.Location = new System.Drawing.Point(80, 10);
      this.lb_support.Name = "lb_support";
      this.lb_support.Size = new System.Drawing.Size(93, 31);
      this.lb_support.TabIndex = 9;
      this.lb_support.Text = "support";
      // 
      // bt_web
      // 
      this.bt_web.BackColor = System.Drawing.Color.LightBlue;
      this.bt_web.ButtonText = "zenlania.com";
      this.bt_web.ForeColor = System.Drawing.Color.Black;
      this.bt_web.Image = ((System.Drawing.Image)(resources.GetObject("bt_web.Image")));
      this.bt_web.Location = new System.Drawing.Point(52, 53);
      this.bt_web.Name = "bt_web";
      this.bt_web.Size = new System.Drawing.Size(150, 150);
      this.bt_web.TabIndex = 11;
      this.bt_web.Click += new System.EventHandler(this.bt_web_Click);
      // 
      // pn_examples
      // 
      this.pn_examples.AutoHorizontal = false;
      this.pn_examples.AutoHorizontalVal = 0;
      this.pn_examples.AutoVertical = true;
      this.pn_examples.AutoVerticalVal = 0;
      this.pn_examples.Controls.Add(this.lb_examples);
      this.pn_examples.ITCPage_Color = System.Drawing.Color.White;
      this.pn_examples.Location = new System.Drawing.Point(459, 296);
      this.pn_examples.Name = "pn_examples";
      this.pn_examples.ShowScrollbars = false;
      this.pn_examples.Size = new System.Drawing.Size(440, 277);
      this.pn_examples.TabIndex = 15;
      // 
      // lb_examples
      // 
      this.lb_examples.AutoSize = true;
      this.lb_examples.Font = new System.Drawing.Font("Calibri", 15F);
      this.lb_examples.ForeColor = System.Drawing.Color.Navy;
      this.lb_examples.Location = new System.Drawing.Point(0, 0);
      this.lb_examples.Name = "lb_examples";
      this.lb_examples.Size = new System.Drawing.Size(110, 31);
      this.lb_examples.TabIndex = 8;
      this.lb_examples.Text = "examples";
      // 
      // pn_newp
      // 
      this.pn_newp.AutoHorizontal = false;
      this.pn_newp.AutoHorizontalVal = 0;
      this.pn_newp.AutoVertical = true;
      this.pn_newp.AutoVerticalVal = 0;
      this.pn_newp.Controls.Add(this.lb_projectmanagement);
      this.pn_newp.Controls.Add(this.lb_documentation);
      this.pn_newp.Controls.Add(this.bt_new);
      this.pn_newp.Controls.Add(this.bt_open);
      this.pn_newp.ITCPage_Color = System.Drawing.Color.White;
      this.pn_newp.Location = new System.Drawing.Point(10, 10);
      this.pn_newp.Name = "pn_newp";
      this.pn_newp.ShowScrollbars = false;
      this.pn_newp.Size = new System.Drawing.Size(439, 276);
      this.pn_newp.TabIndex = 15;
      // 
      // lb_projectmanagement
      // 
      this.lb_projectmanagement.AutoSize = true;
      this.lb_projectmanagement.Font = new System.Drawing.Font("Calibri", 15F);
      this.lb_projectmanagement.ForeColor = System.Drawing.Color.Navy;
      this.lb_projectmanagement.Location = new System.Drawing.Point(14, 10);
      this.lb_projectmanagement.Name = "lb_projectmanagement";
      this.lb_projectmanagement.Size = new System.Drawing.Size(226, 31);
      this.lb_projectmanagement.TabIndex = 5;
      this.lb_projectmanagement.Text = "project management";
     // 
      // lb_documentation
      // 
      this.lb_documentation.AutoSize = true;
      this.lb_documentation.Font = new System.Drawing.Font("Calibri", 15F);
      this.lb_documentation.ForeColor = System.Drawing.Color.Navy;
      this.lb_documentation.Location = new System.Drawing.Point(0, 0);
      this.lb_documentation.Name = "lb_documentation";
      this.lb_documentation.Size = new System.Drawing.Size(169, 31);
      this.lb_documentation.TabIndex = 6;
      this.lb_documentation.Text = "documentation";
      // 
      // bt_new
      // 
      this.bt_new.BackColor = System.Drawing.Color.White;
      this.bt_new.ButtonText = "new project";
      this.bt_new.ForeColor = System.Drawing.Color.Black;
      this.bt_new.Image = ((System.Drawing.Image)(resources.GetObject("bt_new.Image")));
      this.bt_new.Location = new System.Drawing.Point(23, 52);
      this.bt_new.Name = "bt_new";
      this.bt_new.Size = new System.Drawing.Size(150, 150);
      this.bt_new.TabIndex = 1;
      this.bt_new.Click += new System.EventHandler(this.bt_new_Click);
      // 
      // bt_open
      // 
      this.bt_open.BackColor = System.Drawing.Color.LightBlue;
      this.bt_open.ButtonText = "open project";
      this.bt_open.ForeColor = System.Drawing.Color.Black;
      this.bt_open.Image = ((System.Drawing.Image)(resources.GetObject("bt_open.Image")));
      this.bt_open.Location = new System.Drawing.Point(223, 63);
      this.bt_open.Name = "bt_open";
      this.bt_open.Size = new System.Drawing.Size(150, 150);
      this.bt_open.TabIndex = 2;
      this.bt_open.Click += new System.EventHandler(this.bt_open_Click);
      // 
      // pn_recent
      // 
      this.pn_recent.AutoHorizontal = false;
      this.pn_recent.AutoHorizontalVal = 0;
      this.pn_recent.AutoVertical = true;
      this.pn_recent.AutoVerticalVal = 0;
      this.pn_recent.BackColor = System.Drawing.Color.White;
      this.pn_recent.Controls.Add(this.lb_recent);
      this.pn_recent.ITCPage_Color = System.Drawing.Color.White;
      this.pn_recent.Location = new System.Drawing.Point(459, 10);
      this.pn_recent.Name = "pn_recent";
      this.pn_recent.ShowScrollbars = false;
      this.pn_recent.Size = new System.Drawing.Size(440, 276);
      this.pn_recent.TabIndex = 15;
      // 
      // lb_recent
      // 
      this.lb_recent.AutoSize = true;
      this.lb_recent.Font = new System.Drawing.Font("Calibri", 15F);
      this.lb_recent.ForeColor = System.Drawing.Color.Navy;
      this.lb_recent.Location = new System.Drawing.Point(0, 0);
      this.lb_recent.Name = "lb_recent";
      this.lb_recent.Size = new System.Drawing.Size(167, 31);
      this.lb_recent.TabIndex = 13;
      this.lb_recent.Text = "recent projects";
      // 
      // WelcomeScreen
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.fpc);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "WelcomeScreen";
      this.Size = new System.Drawing.Size(909, 583);
      this.fpc.ResumeLayout(false);
      this.pn_license.ResumeLayout(false);
      this.pn_license.PerformLayout();
      this.pn_examples.ResumeLayout(false);
      this.pn_examples.PerformLayout();
      this.pn_newp.ResumeLayout(false);
      this.pn_newp.PerformLayout();
      this.pn_recent.ResumeLayout(false);
      this.pn_recent.PerformLayout();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
