/*
 * Loads a SumoXML model, shows its namespaces and its blocks with nested sections as two trees,
 * and draws the equations tied to a chosen variable or section on the scrollable code panel.
 * LoadXML fills the shared model and rebuilds both trees; clicking a namespace fills the variable
 * list; picking a variable or section fills the one-row grid, rebuilds _equationsToShow, snapshots
 * it into _history and repaints pn_code. Each paint clears _sumoxml.Regs and hands the model to
 * every entry's Paint, and the mouse handlers hit-test those regions for tooltips, navigation and
 * copying names. Init must supply a project before the handlers that read _project run. The build
 * items swap TranslationOptions for the length of a translation, then load the generated file or
 * show the exception as a pseudo-equation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Logging;
using Sumo.Translation;
using Utl;
using Sumo.Support.Initialization;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using static Sumo.Support.DataManipulation.Constants;
using System.Drawing.Drawing2D;

namespace SumoXMLDebugger
{
    internal partial class XmlDebuggerForm : Form
    {
        /// <summary>
        /// One model instance for the form's lifetime; vlc and _dwf hold this same object, and
        /// LoadXML reloads into it rather than replacing it.
        /// </summary>
        private SumoXML _sumoxml = new SumoXML();

        /// <summary>
        /// Created once; LoadXML detaches it with Init(null) while loading and attaches the model
        /// again only after a load succeeds.
        /// </summary>
        private DependencyWalkerForm _dwf = new DependencyWalkerForm();
        /// <summary>
        /// Set only by Init and null until then; SelectVariable, the load and build menu items and
        /// the mouse-move tooltip all dereference it.
        /// </summary>
        private BasicProject _project;
        private TranslatorWrapper _translator = new TranslatorWrapper();

        /// <summary>
        /// Equations drawn by pn_code_Paint in list order, each paired with the variable handed to
        /// its entries' Paint; the variable is null when a section or an exception is shown.
        /// </summary>
        private List<KeyValuePair<SumoEquation, SumoVariable>> _equationsToShow = new List<KeyValuePair<SumoEquation, SumoVariable>>();
        /// <summary>
        /// Copies of _equationsToShow for the back and forward menu items, created with a capacity
        /// argument of 20.
        /// </summary>
        private StackWithHole<List<KeyValuePair<SumoEquation, SumoVariable>>> _history = new StackWithHole<List<KeyValuePair<SumoEquation, SumoVariable>>>(20);
        public XmlDebuggerForm()
        {
            InitializeComponent();

            // Status messages raised by the model are shown in the status bar label.
            _sumoxml.UpdateStatus.RegisterPermanent(sumoxml_UpdateStatus);

            // Both grids share the top pane of sc_right; docking both to fill lets Show and Hide
            // switch between the variable row and the section row.
            dgv_section.Dock = DockStyle.Fill;
            dgv_varattr.Dock = DockStyle.Fill;

            // Selecting an entry in the control's variable list leads to SelectVariable.
            vlc.SumoXML = _sumoxml;
            vlc.VariableList.SelectedValueChanged += lb_var_SelectedValueChanged;

            _dwf.Init(_sumoxml);
            _dwf.MainForm = this;

            Icon = ImageCache.Icon;
        }

        private void sumoxml_UpdateStatus(object sender, StringEventArgs e)
        {
            lb_status.Text = e.Message;
        }

        private void loadXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the current model and views untouched.
            if (ofd_xml.ShowDialog() != DialogResult.OK)
                return;

            LoadXML(ofd_xml.FileName);
        }


        /// <summary>
        /// Stores the project and starts the file dialog in its data folder; call this before using
        /// the load, build or variable views.
        /// </summary>
        public void Init(BasicProject project)
        {
            _project = project;

            ofd_xml.InitialDirectory = _project.ProjectDataPath;
        }

        /// <summary>
        /// History, trees and the dependency walker are reset before loading, and cleared again on
        /// failure because ShowNamespaceTree may already have added nodes before an exception.
        /// </summary>
        public void LoadXML(string filename)
        {
            _history.Clear();
            tv_ns.Nodes.Clear();
            tv_blocks.Nodes.Clear();
            _dwf.Init(null);

            try
            {
                _sumoxml.Load(filename);
                ShowNamespaceTree();
                ShowBlockSectionTree();
                _dwf.Init(_sumoxml);
            }
            catch (Exception ex)
            {
                SumoLogger.LogException(ex);
                tv_ns.Nodes.Clear();
                tv_blocks.Nodes.Clear();
                _dwf.Init(null);
                SumoMessageBox.Show("Can't load " + filename);
            }
        }

        /// <summary>
        /// Recursively adds each child namespace depth-first; every node's Tag holds its namespace
        /// object, which tv_ns_NodeMouseClick casts back.
        /// </summary>
        private void ExtendNamespace(SumoNamespace nspace, TreeNode node)
        {
            foreach (SumoNamespace child in nspace.Children)
            {
                TreeNode newnode = new TreeNode(child.Name);
                newnode.Tag = child;
                node.Nodes.Add(newnode);
                ExtendNamespace(child, newnode);
            }
        }

        /// <summary>
        /// The root namespace itself gets no node; its direct children become the top-level nodes.
        /// </summary>
        private void ShowNamespaceTree()
        {
            tv_ns.Nodes.Clear();

            foreach (SumoNamespace child in _sumoxml.Root.Children)
            {
                TreeNode newnode = new TreeNode(child.Name);
                newnode.Tag = child;
                tv_ns.Nodes.Add(newnode);
                ExtendNamespace(child, newnode);
            }
        }

        /// <summary>
        /// Same depth-first build as ExtendNamespace, but over inner sections, with each node's Tag
        /// holding its section.
        /// </summary>
        private void ExtendSection(SumoSection section, TreeNode node)
        {
            // Append inner sections of block
            foreach (SumoSection child in section.InnerSections)
            {
                TreeNode newnode = new TreeNode(child.Name);
                newnode.Tag = child;
                node.Nodes.Add(newnode);
                ExtendSection(child, newnode);
            }
        }

        private void ShowBlockSectionTree()
        {
            tv_blocks.Nodes.Clear();


            // Walk through collection of blocks
            foreach (SumoBlock block in _sumoxml.Blocks)
            {
                // Create node for block, and store reference to it's block object
                TreeNode blocknode = new TreeNode(block.Name);
                // Block nodes carry a SumoBlock, which tv_blocks_NodeMouseClick ignores; only
                // section nodes react to clicks.
                blocknode.Tag = block;
                tv_blocks.Nodes.Add(blocknode);

                // For each block, walk though all of it's top sections
                foreach (SumoSection section in block.Sections)
                {
                    // Add them as children to the block node
                    TreeNode sectionnode = new TreeNode(section.Name);
                    sectionnode.Tag = section;
                    blocknode.Nodes.Add(sectionnode);

                    // See if this section has child sections in it (sections created with {xxx{yyy}} syntax
                    ExtendSection(section, sectionnode);
                }
            }
        }

        /// <summary>
        /// Replaces the variable list with the clicked namespace's variables; the cast holds
        /// because ShowNamespaceTree tags every node with a SumoNamespace.
        /// </summary>
        private void tv_ns_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            vlc.VariableList.Items.Clear();
            foreach (SumoVariable sv in ((SumoNamespace)e.Node.Tag).Variables)
            {
                vlc.VariableList.Items.Add(sv);
            }
        }

        private void lb_var_SelectedValueChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when the list has just been cleared or nothing is picked.
            if (vlc.VariableList.SelectedItem == null)
                return;

            SelectVariable((SumoVariable)vlc.VariableList.SelectedItem);
        }

        public void ClearShownEquations()
        {
            _equationsToShow.Clear();
        }

        /// <summary>
        /// Appends the pair, and with recursive set also appends the equations of the inner section
        /// depth-first right after it; for A whose inner section holds B and C, where B has inner
        /// D, the order is A, B, D, C.
        /// </summary>
        public void AddShownEquation(SumoEquation se, SumoVariable selection, bool recursive)
        {
            _equationsToShow.Add(new KeyValuePair<SumoEquation, SumoVariable>(se, selection));
            if ((se.InnerSection != null) & recursive)
            {
                foreach (SumoEquation seinner in se.InnerSection.Equations)
                {
                    AddShownEquation(seinner, selection, recursive);
                }
            }
        }

        // Select variable from list, show it's attributes and generate formatted description about it
        private void SelectVariable(SumoVariable sv)
        {
            // The variable grid replaces the section grid in the shared pane.
            dgv_varattr.Show();
            dgv_section.Hide();

            dgv_varattr.Rows.Clear();
            dgv_varattr.Rows.Add();

            DataGridViewRow row = dgv_varattr.Rows[0];
            // Cells pair a value with its position, so a variable "p.x" at XmlPos 3 shows as "p.x
            // (#3)".
            row.Cells[0].Value = string.Format("{0} (#{1})", sv.FullName, sv.XmlPos);
            row.Cells[1].Value = string.Format("{0} (#{1})", sv.Role, sv.RolePos);
            row.Cells[2].Value = string.Format("{0} (#{1})", sv.DataType, sv.TypePos);
            // For an aliased variable, default value and aliases come from the alias target, not
            // the selected variable.
            row.Cells[3].Value = (sv.AliasedTo == null) ? sv.DefaultValue : sv.AliasedTo.DefaultValue;
            row.Cells[4].Value = (sv.AliasedTo == null) ? "none" : sv.AliasedTo.FullName;
            row.Cells[5].Value = (sv.AliasedTo == null) ? sv.Aliases : sv.AliasedTo.Aliases;
            // The current value cell is filled only while the engine has a model loaded; otherwise
            // it stays empty in the freshly added row.
            if (_project.Environment.Engine.IsModelLoaded)
                row.Cells[6].Value = _project.Environment.Engine.Core.CSumo_Var_Get(sv.FullName);

            // Equations come from the alias target, left-side ones first, yet sv stays the
            // selection passed to painting.
            SumoVariable subject = (sv.AliasedTo == null) ? sv : sv.AliasedTo;
            _equationsToShow.Clear();
            foreach (SumoEquation se in subject.OnLeftSide)
                AddShownEquation(se, sv, false);
            foreach (SumoEquation se in subject.OnRightSide)
                AddShownEquation(se, sv, false);

            // Snapshot first, then repaint the code panel with the new list.
            AddCurrentToHistory();
            pn_code.Refresh();
        }
        private void tv_blocks_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag is SumoSection)
                ShowSection((SumoSection)e.Node.Tag);
        }

        /// <summary>
        /// Fills the section row and lists, in order, the section's error equations, its caller
        /// equation if any, and all its equations with inner sections expanded.
        /// </summary>
        private void ShowSection(SumoSection sect)
        {
            dgv_section.Show();
            dgv_varattr.Hide();

            dgv_section.Rows.Clear();
            dgv_section.Rows.Add();

            DataGridViewRow row = dgv_section.Rows[0];
            row.Cells[0].Value = sect.Block.Name;
            row.Cells[1].Value = sect.Name;
            // A section with no caller shows "Core"; otherwise the cell reads "Block/Section line
            // N" for the calling equation.
            if (sect.Caller == null)
                row.Cells[2].Value = "Core";
            else
                row.Cells[2].Value = sect.Caller.Section.Block.Name + "/" + sect.Caller.Section.Name + " line " + sect.Caller.LineInSection;
            StringBuilder sb = new StringBuilder();
            // Each known section is prefixed with a space, so the cell text starts with a space
            // and is empty when there are none.
            foreach (SumoSection ss in sect.KnownSections)
                sb.Append(" " + ss.Block.Name + "/" + ss.Name);
            row.Cells[3].Value = sb.ToString();

            _equationsToShow.Clear();
            foreach (SumoEquation se in sect.Errors)
                AddShownEquation(se, null, false);
            if (sect.Caller != null)
                AddShownEquation(sect.Caller, null, false);
            foreach (SumoEquation se in sect.Equations)
                AddShownEquation(se, null, true);

            AddCurrentToHistory();
            pn_code.Refresh();
        }

        private void dependencyWalkerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _dwf.Show();
            _dwf.Focus();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads the model file at the path the project reports for its current model.
        /// </summary>
        private void mi_loadcurrent_Click(object sender, EventArgs e)
        {
            LoadXML(_project.ModelXmlPath);
        }

     
        /// <summary>
        /// Builds a fresh PlantwideInfo from every plant-wide page and points the translator at the
        /// output file and plant-wide code file; both build items call this before Translate.
        /// </summary>
        private PlantwideInfo PrepareBuild(string outputfile)
        {
            PlantwideInfo plantwideInfo = new PlantwideInfo();

            foreach (var page in _project.Environment.PlantWide.GetPages())
                page.CreatePlantWideCode(plantwideInfo);

            _translator.SetOutputFilePath(outputfile);
            _translator.SetPlantWideCodeFilePath(_project.GetPlantWideCodeFilePathInvariant());

            return plantwideInfo;
        }

        /// <summary>
        /// Clears trees, walker and equation list, then wraps the exception text and stack trace,
        /// plus GUIFriendlyException data when present, in a synthetic equation. Its made-up
        /// section "EXCEPTION" in block "SMT" exists because pn_code_Paint reads Section.Block.Name
        /// for every header.
        /// </summary>
        private void AddException(Exception ex)
        {
            tv_ns.Nodes.Clear();
            tv_blocks.Nodes.Clear();
            _dwf.Init(null);
            _equationsToShow.Clear();

            SumoEquation exequation = new SumoEquation();
            if (ex is GUIFriendlyException)
            {
                GUIFriendlyException gex = ex as GUIFriendlyException;
                exequation.Entries.Add(new SumoTextEntry(ex.Message + "\n" + gex.DataToString() + "\n" + ex.StackTrace, null));
            }
            else
                exequation.Entries.Add(new SumoTextEntry(ex.Message + "\n" + ex.StackTrace, null));

            exequation.Section = new SumoSection();
            exequation.Section.Name = "EXCEPTION";
            exequation.Section.Block = new SumoBlock();
            exequation.Section.Block.Name = "SMT";
            AddShownEquation(exequation, null, false);
        }

        private void mi_buildsorted_Click(object sender, EventArgs e)
        {
            // The sorted build writes debug_sorted.xml into the project data folder.
            string debugOutput = Path.Combine(_project.ProjectDataPath, "debug_sorted.xml");
            PlantwideInfo plantwideInfo = PrepareBuild(debugOutput);
            // The previous TranslationOptions value is restored on both the success and the
            // exception path, before loading or after building the exception view.
            string old = INIManager.Instance.Value("TranslationOptions");
            INIManager.Instance["TranslationOptions"] = "sa-";
            try
            {
                _translator.Translate(_project.Plant, plantwideInfo);
                INIManager.Instance["TranslationOptions"] = old;
                LoadXML(debugOutput);
            }
            catch (Exception ex)
            {
                AddException(ex);
                INIManager.Instance["TranslationOptions"] = old;
            }
        }

        private void mi_buildnonsorted_Click(object sender, EventArgs e)
        {

            // Same flow as the sorted build, writing debug_nonsorted.xml with a different
            // TranslationOptions value.
            string debugOutput = Path.Combine(_project.ProjectDataPath, "debug_nonsorted.xml");
            PlantwideInfo plantwideInfo = PrepareBuild(debugOutput);
            string old = INIManager.Instance.Value("TranslationOptions");
            INIManager.Instance["TranslationOptions"] = "-";
            try
            {
                _translator.Translate(_project.Plant, plantwideInfo);
                INIManager.Instance["TranslationOptions"] = old;
                LoadXML(debugOutput);
            }
            catch (Exception ex)
            {
                AddException(ex);
                INIManager.Instance["TranslationOptions"] = old;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by the user only hides the form, so this instance, its loaded model and its
            // history remain available when it is shown again.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                // Closes for other reasons, such as the application exiting, proceed normally.
                return;
            }
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// Lays out one row per equation: headers in a 200-pixel (DPI-scaled) gutter with a divider
        /// at 195, and entries from x 200 onward, each entry's Paint returning the next x. A row
        /// advances top by 1.5 times the last entry's height, and the panel is then resized to the
        /// widest row and total height so Panel2 can scroll.
        /// </summary>
        private void pn_code_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            _sumoxml.Regs.Clear();
            float top = 5;
            int maxwidth = sc_right.Panel2.Width;
            // The scrolled window bounds are passed into every entry's Paint.
            int visibletop = sc_right.Panel2.VerticalScroll.Value;
            int visiblebottom = visibletop + sc_right.Panel2.Height;

            float scale = DPI.DPIScale;
            

            StringFormat sf2 = new StringFormat();
            sf2.Alignment = StringAlignment.Far;

            using (var fontBrush = new SolidBrush(Color.Black))
            using (var normalFont = new Font(SystemFonts.DefaultFont, FontStyle.Bold))
            using (var splitterPen = new Pen(Color.Black, 2))
            {

                e.Graphics.DrawLine(splitterPen, 195 * scale, 0, 195 * scale, pn_code.Height);

                foreach (var kvp in _equationsToShow)
                {
                    float left = 200 * scale;
                    float height = 0;
                    foreach (SumoTextEntry ste in kvp.Key.Entries)
                    {
                        left = ste.Paint(e.Graphics, normalFont, fontBrush, left, top, _sumoxml, kvp.Value, visibletop, visiblebottom);
                        height = ste.Size.Height;
                    }

                    // Paint source code header
                    fontBrush.Color = Color.Black;
                    
                    // The shared brush is handed to every entry's Paint, so it is set back to
                    // black above; the gutter shows block name, section name, and the line number
                    // right-aligned.
                    e.Graphics.DrawString(kvp.Key.Section.Block.Name, normalFont, fontBrush, new RectangleF(5 * scale, top, 100 * scale, height * 1.5f));
                    e.Graphics.DrawString(kvp.Key.Section.Name, normalFont, fontBrush, new RectangleF(90 * scale, top, 60 * scale, height * 1.5f));
                    e.Graphics.DrawString(kvp.Key.LineInSection.ToString(), normalFont, fontBrush, new RectangleF(150 * scale, top, 40 * scale, height * 1.5f), sf2);

                    // maxwidth starts at the viewport width, so the panel is never narrower than
                    // the visible pane.
                    if (left > maxwidth)
                        maxwidth = (int)left;

                    // Bottom is what the gutter click tests; with top 5 and height 16, Bottom is
                    // 25 and the next row starts at 29.
                    kvp.Key.Bottom = top + height * 1.25f;
                    top += height * 1.5f;
                }
            }

            if (maxwidth != pn_code.Width)
                pn_code.Width = maxwidth;
            int newheight = (int)top;
            if (newheight != pn_code.Height)
                pn_code.Height = newheight;

        }

        /// <summary>
        /// The first hit region under the pointer gets a tooltip with the variable name and current
        /// value, or "N/A" when no model is loaded or the engine lacks that variable.
        /// </summary>
        private void pn_code_MouseMove(object sender, MouseEventArgs e)
        {
            foreach (KeyValuePair<RectangleF, SumoVariable> kvp in _sumoxml.Regs)
            {
                if (kvp.Key.Contains(e.Location))
                {
                    string currentValue = "N/A";
                    if (_project.Engine.IsModelLoaded && _project.Engine.Variables.ContainsKey(kvp.Value.FullName))
                    {
                        currentValue = _project.Engine.Core.CSumo_Var_Get(kvp.Value.FullName);
                        // Values containing semicolons are split onto numbered lines; "1;2"
                        // becomes "#0: 1" and "#1: 2", with Substring dropping the leading
                        // newline.
                        if (currentValue.Contains(";"))
                        {
                            string[] currentsplit = currentValue.Split(';');
                            StringBuilder sb = new StringBuilder();
                            for (int a = 0; a < currentsplit.Length; a++)
                                sb.Append(string.Format("\n#{0}: {1}", a, currentsplit[a]));
                            currentValue = sb.ToString().Substring(1);
                        }
                    }
                    ToolTipWindow.ShowToolTip(kvp.Value.FullName, currentValue, (int)kvp.Key.Left, (int)kvp.Key.Top, (int)kvp.Key.Right, (int)kvp.Key.Bottom, e.Location.X, e.Location.Y);
                    return;
                }
            }
        }

        private void pn_code_MouseClick(object sender, MouseEventArgs e)
        {
            // A gutter click opens the section of the first row whose Bottom lies below the click,
            // which works because rows are stored in drawing order; with Bottoms 25 and 49, a
            // click at y 30 picks the second row.
            if (e.X < 200 * DPI.DPIScale)
            {
                foreach (KeyValuePair<SumoEquation, SumoVariable> kvp in _equationsToShow)
                {
                    if (kvp.Key.Bottom > e.Y)
                    {
                        ShowSection(kvp.Key.Section);
                        return;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<RectangleF, SumoVariable> kvp in _sumoxml.Regs)
                {
                    if (kvp.Key.Contains(e.Location))
                    {
                        // Left click navigates to the variable; any other button copies its full
                        // name to the clipboard.
                        if (e.Button == MouseButtons.Left)
                            SelectVariable(kvp.Value);
                        else
                            ClipboardWrapper.SetText(kvp.Value.FullName);
                        return;
                    }
                }
            }
        }

        // Used for history
        public void AddCurrentToHistory()
        {
            // ToList stores a separate copy, so later Clear and refill of _equationsToShow do not
            // alter the saved entry.
            _history.Add(_equationsToShow.ToList());
        }

        private void mi_back_Click(object sender, EventArgs e)
        {
            // Restores the snapshot into the existing list and repaints; the top grid keeps
            // showing the last selection.
            if (!_history.CanBack())
                return;
            _equationsToShow.Clear();
            _equationsToShow.AddRange(_history.Back());
            Refresh();
        }

        private void mi_forward_Click(object sender, EventArgs e)
        {
            if (!_history.CanForward())
                return;
            _equationsToShow.Clear();
            _equationsToShow.AddRange(_history.Forward());
            Refresh();
        }

    }
}
