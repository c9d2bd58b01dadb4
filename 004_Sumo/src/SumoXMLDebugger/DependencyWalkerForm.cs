/*
 * Shows a draggable graph of chosen variables from a loaded SumoXML and the dependencies between
 * them. Variables picked from the namespace tree become nodes at the centre of the canvas.
 * UpdateNodes reduces each node's dependency chain, through variables not on the canvas, to direct
 * edges between the nodes shown, considering only equations in checked sections. A Ctrl+click
 * traces a path between two nodes and sends its equations to MainForm. Init must run before any
 * selection, because edge searches read the variables and section map it fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace SumoXMLDebugger
{
    /// <summary>
    /// One variable drawn on the canvas, with edges to the other drawn nodes it reaches. Nodes are
    /// painted one after another, so the shared brush and pens below are recoloured per node and
    /// set back to black before the next.
    /// </summary>
    class DependencyNode
    {
        /// <summary>
        /// Static drawing tools shared by every node, so each colour change must be undone in Paint
        /// or it would spill into the next node drawn.
        /// </summary>
        static SolidBrush _br = new SolidBrush(Color.Black);
        static Pen _pn = new Pen(Color.Black);
        static Pen _edgepn = new Pen(Color.Black,3);
        public SumoVariable Variable;
        public List<DependencyNode> DependsOn = new List<DependencyNode>();
        /// <summary>
        /// A mutable struct field, so the form can set Pos.X and Pos.Y in place; as a property
        /// those assignments would not compile.
        /// </summary>
        public Point Pos = new Point(0,0);
        /// <summary>
        /// Shared by painting and by the form's hit test, so changing it resizes both the circles
        /// and the clickable area.
        /// </summary>
        public static int Radius = 10;
        public int Tag;

        public DependencyNode()
        {
            // Sets the arrow cap on the one static edge pen; repeating this for each new node is
            // harmless.
            _edgepn.EndCap = LineCap.ArrowAnchor;
        }

        public void Paint(Graphics gr)
        {
            // Filled darker when the variable is aliased to another.
            _br.Color = Variable.AliasedTo == null
                ? Color.LightBlue
                : Color.Blue;
            gr.FillEllipse(_br, Pos.X - Radius, Pos.Y - Radius, 2 * Radius, 2 * Radius);
            gr.DrawEllipse(_pn, Pos.X - Radius, Pos.Y - Radius, 2 * Radius, 2 * Radius);
            _br.Color = Color.Black;
            gr.DrawString(Variable.FullName, SystemFonts.DefaultFont, _br, Pos);
            foreach (var depson in DependsOn)
            {
                if (depson != this)
                {
                    Point thispoint = Pos;
                    Point tothisone = depson.Pos;
                    // Both ends are pulled in by Radius so the arrow runs rim to rim instead of
                    // centre to centre.
                    MoveCloser(ref thispoint, tothisone, Radius);
                    MoveCloser(ref tothisone, thispoint, Radius);
                    // The edge to the alias target is blue; any other edge from an aliased
                    // variable is red, and edges from unaliased variables stay black.
                    if (depson.Variable == Variable.AliasedTo)
                        _edgepn.Color = Color.Blue;
                    else if (Variable.AliasedTo != null)
                        _edgepn.Color = Color.Red;
                    gr.DrawLine(_edgepn, thispoint, tothisone);
                    _edgepn.Color = Color.Black;
                }
                else
                {
                    // A node listed as depending on itself is drawn as a loop just above and to
                    // the right of its circle.
                    gr.DrawEllipse(_edgepn, Pos.X, Pos.Y - 2 * Radius, 2 * Radius, 2 * Radius);
                }
            }
        }

        /// <summary>
        /// Moves thispoint howmuch pixels toward tothisone by linear interpolation. For example,
        /// from (0,0) toward (30,40) the distance is 50, so the point becomes (0·40/50 + 10/50·30,
        /// 0·40/50 + 10/50·40) = (6,8).
        /// </summary>
        static void MoveCloser(ref Point thispoint, Point tothisone, int howmuch)
        {
            double dist = Math.Sqrt((double)((tothisone.X - thispoint.X) * (tothisone.X - thispoint.X) +
                                    (tothisone.Y - thispoint.Y) * (tothisone.Y - thispoint.Y)));
            // Clamping keeps points closer than howmuch from overshooting and avoids dividing by
            // zero when both points coincide, provided howmuch is not zero.
            if (dist < howmuch) dist = howmuch;
            thispoint.X = (int)(thispoint.X * (dist - howmuch) / dist + howmuch / dist * tothisone.X);
            thispoint.Y = (int)(thispoint.Y * (dist - howmuch) / dist + howmuch / dist * tothisone.Y);
        }
    }


    

    internal class DependencyWalkerForm : Form
    {
        /// <summary>
        /// Maps each section to its checkbox node; edge searches look up every equation's section
        /// here, so the section tree must be built first.
        /// </summary>
        Dictionary<SumoSection, TreeNode> _sections = new Dictionary<SumoSection, TreeNode>();
        /// <summary>
        /// The variables on the canvas, at most one node each.
        /// </summary>
        Dictionary<SumoVariable, DependencyNode> _nodes = new Dictionary<SumoVariable, DependencyNode>();
        SumoXML sumoxml;
        DependencyNode _selected;
        bool _dragging;
        static Pen _pn = new Pen(Color.Red,3);

        private IContainer components = null;
        private SplitContainer sc_main;
        private SplitContainer sc_left;
        private SplitContainer sc_var;
        private TreeView tv_blocks;
        private TreeView tv_ns;
        private VariableListControl vlc;
        private PictureBox pb;
        private MenuStrip menu;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem deleteSelectedNodeToolStripMenuItem;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem mainFormToolStripMenuItem;
        private TextBox tb_varname;

        public XmlDebuggerForm MainForm { get; set; }
        public DependencyWalkerForm()
        {
            InitializeComponent();
            Icon = ImageCache.Icon;
            vlc.VariableList.SelectedValueChanged += VariableList_SelectedValueChanged;
        }

        void VariableList_SelectedValueChanged(object sender, EventArgs e)
        {
            // Selecting a variable that already has a node does nothing; a new one starts at the
            // canvas centre and becomes selected.
            if (vlc.VariableList.SelectedItem == null) return;
            var sel = (SumoVariable)vlc.VariableList.SelectedItem;
            if (!_nodes.ContainsKey(sel))
            {
                _nodes[sel] = new DependencyNode();
                _nodes[sel].Variable = sel;
                _nodes[sel].Pos.X = pb.Width / 2;
                _nodes[sel].Pos.Y = pb.Height / 2;
                _selected = _nodes[sel];
                UpdateNodes();
            }
        }

        /// <summary>
        /// Breadth-first search from dependent's variable along Dependent links to dependson's
        /// variable, using Tag as the visited mark. predecessors records the equation that first
        /// reached each variable, so walking it back from the target yields one shortest path,
        /// whose equations are shown on MainForm. If the target is not reached, nothing is added,
        /// but history is still recorded.
        /// </summary>
        void TrackToMain(DependencyNode dependent, DependencyNode dependson)
        {
            MainForm.ClearShownEquations();
            var predecessors = new Dictionary<SumoVariable,SumoDependency>();
            foreach (var var in sumoxml.Variables.Values)
            {
                var.Tag = 0;
            }
            Queue<SumoVariable> queue = new Queue<SumoVariable>();

            queue.Enqueue(dependent.Variable);
            dependent.Variable.Tag = 1;

            while (queue.Count > 0)
            {
                var next = queue.Dequeue();
                if (dependson.Variable == next)
                {
                    // The walk stops at the start variable, which has no predecessor entry.
                    while (predecessors.ContainsKey(next))
                    {
                        SumoDependency dep = predecessors[next];
                        MainForm.AddShownEquation(dep.Equation, dep.DependsOn, true);
                        next = dep.Dependent;
                    }
                    break;
                }
                foreach (var dep in next.Dependent)
                {
                    if (_sections[dep.Equation.Section].Checked && dep.DependsOn.Tag == 0)
                    {
                        dep.DependsOn.Tag = 1;
                        predecessors[dep.DependsOn] = dep;
                        queue.Enqueue(dep.DependsOn);
                    }
                }
            }
            MainForm.AddCurrentToHistory();
            MainForm.Refresh();


        }

        /// <summary>
        /// Rebuilds every node's edges. For each node a search follows dependencies in checked
        /// sections, stopping at each variable that has a node and expanding through those that do
        /// not. For example, if A depends on B and B on C, with only A and C drawn, A gets an edge
        /// to C.
        /// </summary>
        void UpdateNodes()
        {
            var queue = new List<SumoVariable>();
            foreach (var var in sumoxml.Variables.Values)
            {
                var.Tag = 0;
            }
            // Each node's search uses a fresh tag, so Tag < tag means not yet seen in this search,
            // without resetting all variables between searches.
            int tag = 1;
            foreach (var var in _nodes.Values)
            {
                var.DependsOn.Clear();
                queue.Clear();
                var.Variable.Tag = tag;
                foreach (var dep in var.Variable.Dependent)
                    if (_sections[dep.Equation.Section].Checked && dep.DependsOn.Tag < tag)
                    {
                        dep.DependsOn.Tag = tag;
                        queue.Add(dep.DependsOn);
                    }
                // The alias target is queued without tagging, so it is reached even when no
                // equation leads to it.
                if (var.Variable.AliasedTo != null)
                    queue.Add(var.Variable.AliasedTo);
                while (queue.Count > 0)
                {
                    SumoVariable next = queue[0];
                    queue.RemoveAt(0);
                    if (_nodes.ContainsKey(next))
                    {
                        var.DependsOn.Add(_nodes[next]);
                    }
                    else
                        foreach (var dep in next.Dependent)
                            if (_sections[dep.Equation.Section].Checked && dep.DependsOn.Tag < tag)
                            {
                                dep.DependsOn.Tag = tag;
                                queue.Add(dep.DependsOn);
                            }
                }
                tag++;
            }
            pb.Refresh();
        }


        private void DependencyWalkerForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Passing null clears both trees. _nodes and the selection are emptied in either case.
        /// </summary>
        public void Init(SumoXML xml)
        {
            sumoxml = xml;
            vlc.SumoXML = xml;
            _nodes.Clear();
            _selected = null;
            if (xml != null)
            {
                ShowBlockSectionTree();
                ShowNamespaceTree();
            }
            else
            {
                tv_blocks.Nodes.Clear();
                tv_ns.Nodes.Clear();
            }
        }

        /// <summary>
        /// Lists the clicked namespace's variables; each tree node's Tag holds the SumoNamespace
        /// set when the tree was built.
        /// </summary>
        private void tv_ns_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            vlc.VariableList.Items.Clear();
            foreach (var var in ((SumoNamespace)e.Node.Tag).Variables)
            {
                vlc.VariableList.Items.Add(var);
            }
        }

        void ExtendNamespace(SumoNamespace nspace, TreeNode node)
        {
            foreach (var ns in nspace.Children)
            {
                var tn = new TreeNode(ns.Name);
                tn.Tag = ns;
                node.Nodes.Add(tn);
                ExtendNamespace(ns, tn);
            }
        }

        void ShowNamespaceTree()
        {
            tv_ns.Nodes.Clear();
            foreach (var nspace in sumoxml.Root.Children)
            {
                var node = new TreeNode(nspace.Name);
                node.Tag = nspace;
                tv_ns.Nodes.Add(node);
                ExtendNamespace(nspace, node);
            }
        }

        /// <summary>
        /// Registers the section before its children so every nested section can be found in
        /// _sections; all start checked.
        /// </summary>
        void ExtendSection(SumoSection section, TreeNode node)
        {
            _sections[section] = node;
            foreach (var sec in section.InnerSections)
            {
                var tn = new TreeNode(sec.Name);
                tn.Tag = sec;
                tn.Checked = true;
                node.Nodes.Add(tn);
                ExtendSection(sec, tn);
            }
        }

        /// <summary>
        /// Each block and its sections start checked, so every equation counts until the user
        /// unchecks something.
        /// </summary>
        void ShowBlockSectionTree()
        {
            tv_blocks.Nodes.Clear();
            foreach (var block in sumoxml.Blocks)
            {
                var node = new TreeNode(block.Name);
                node.Checked = true;
                node.Tag = block;
                tv_blocks.Nodes.Add(node);
                foreach (var section in block.Sections)
                {
                    var tn = new TreeNode(section.Name);
                    tn.Tag = section;
                    tn.Checked = true;
                    node.Nodes.Add(tn);
                    ExtendSection(section, tn);
                }

            }

        }

        /// <summary>
        /// Runs before the node's own state flips, so !Checked is the new state. Setting each child
        /// that differs raises this handler again, so the subtree follows the parent.
        /// </summary>
        private void tv_blocks_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            bool isChecked = !e.Node.Checked;
            foreach (TreeNode node in e.Node.Nodes)
            {
                if (node.Checked != isChecked)
                    node.Checked = isChecked;
            }
        }

        /// <summary>
        /// Draws every node, then a red ring over the selected one so it shows above the node's
        /// fill.
        /// </summary>
        private void pb_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            foreach (DependencyNode node in _nodes.Values)
            {
                node.Paint(e.Graphics);
            }
            if (_selected != null)
            {
                e.Graphics.DrawEllipse(_pn, _selected.Pos.X - DependencyNode.Radius, _selected.Pos.Y - DependencyNode.Radius, 2 * DependencyNode.Radius, 2 * DependencyNode.Radius);
            }
        }
        /// <summary>
        /// Picks the node closest to (x,y) whose centre lies strictly within Radius; the selection
        /// becomes null if none does. With Radius 10, a click offset by (6,8) has squared distance
        /// 100, which is not under 100, so it misses.
        /// </summary>
        void SelectNode(int x, int y)
        {
            int mindist = DependencyNode.Radius * DependencyNode.Radius;
            _selected = null;
            foreach (var node in _nodes.Values)
            {
                int dist = (node.Pos.X - x) * (node.Pos.X - x) + (node.Pos.Y - y) * (node.Pos.Y - y);
                if (dist < mindist)
                {
                    mindist = dist;
                    _selected = node;
                }
            }

        }
        private void pb_MouseDown(object sender, MouseEventArgs e)
        {
            if (!_dragging)
            {
                // Ctrl alone, not combined with other modifiers: the earlier selection is the
                // start, the clicked node the target, and the earlier selection is restored
                // afterwards.
                if (ModifierKeys == Keys.Control)
                {
                    DependencyNode previous = _selected;
                    SelectNode(e.X, e.Y);
                    if (_selected != null && previous != null)
                    {
                        TrackToMain(previous, _selected);
                    }
                    _selected = previous;
                    return;
                }
                SelectNode(e.X, e.Y);
                if (_selected != null)
                {
                    _dragging = true;
                    tb_varname.Text = _selected.Variable.FullName;
                }
                // Repaints even on a miss so the red ring of the old selection disappears.
                pb.Refresh();
            }
        }

        private void pb_MouseLeave(object sender, EventArgs e)
        {
            _dragging = false;
        }

        private void pb_MouseUp(object sender, MouseEventArgs e)
        {
            _dragging = false;
        }

        private void pb_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging && _selected != null)
            {
                // Only the position changes; edges are redrawn from positions at paint time, so no
                // UpdateNodes is needed.
                _selected.Pos.X = e.X;
                _selected.Pos.Y = e.Y;
                pb.Refresh();
            }
        }

        private void deleteSelectedNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_selected == null) return;
            _nodes.Remove(_selected.Variable);
            _selected = null;
            // Recomputing lets nodes that pointed at the removed one reconnect to the drawn nodes
            // beyond it.
            UpdateNodes();
        }

        /// <summary>
        /// Runs for every node whose check changes, including those cascaded from a parent, so one
        /// click can rebuild the edges several times.
        /// </summary>
        private void tv_blocks_AfterCheck(object sender, TreeViewEventArgs e)
        {
            UpdateNodes();
        }

        private void DependencyWalkerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by the user hides instead, so the form and its graph are kept and can be shown again.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            e.Cancel = true;
            Hide();
        }

        private void mainFormToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Brings the main form forward; the menu item's shortcut is Ctrl+Space.
            MainForm.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the block tree at the top left, the namespace tree and variable list below it,
        /// the canvas with a name box on the right, and wires the mouse, check and menu events used
        /// above; Delete triggers node removal.
        /// </summary>
        private void InitializeComponent()
        {
            this.sc_main = new SplitContainer();
            this.sc_left = new SplitContainer();
            this.tv_blocks = new TreeView();
            this.sc_var = new SplitContainer();
            this.tv_ns = new TreeView();
            this.pb = new PictureBox();
            this.menu = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.mainFormToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.deleteSelectedNodeToolStripMenuItem = new ToolStripMenuItem();
            this.vlc = new VariableListControl();
            this.tb_varname = new TextBox();
            ((ISupportInitialize)(this.sc_main)).BeginInit();
            this.sc_main.Panel1.SuspendLayout();
            this.sc_main.Panel2.SuspendLayout();
            this.sc_main.SuspendLayout();
            ((ISupportInitialize)(this.sc_left)).BeginInit();
            this.sc_left.Panel1.SuspendLayout();
            this.sc_left.Panel2.SuspendLayout();
            this.sc_left.SuspendLayout();
            ((ISupportInitialize)(this.sc_var)).BeginInit();
            this.sc_var.Panel1.SuspendLayout();
            this.sc_var.Panel2.SuspendLayout();
            this.sc_var.SuspendLayout();
            ((ISupportInitialize)(this.pb)).BeginInit();
            this.menu.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc_main
            // 
            this.sc_main.Dock = DockStyle.Fill;
            this.sc_main.Location = new Point(0, 24);
            this.sc_main.Name = "sc_main";
            this.sc_main.Panel1.Controls.Add(this.sc_left);
            this.sc_main.Panel2.Controls.Add(this.pb);
            this.sc_main.Panel2.Controls.Add(this.tb_varname);
            this.sc_main.Size = new Size(713, 394);
            this.sc_main.SplitterDistance = 237;
            this.sc_main.TabIndex = 0;
            // 
            // sc_left
            // 
            this.sc_left.Dock = DockStyle.Fill;
            this.sc_left.Location = new Point(0, 0);
            this.sc_left.Name = "sc_left";
            this.sc_left.Orientation = Orientation.Horizontal;
            this.sc_left.Panel1.Controls.Add(this.tv_blocks);
            this.sc_left.Panel2.Controls.Add(this.sc_var);
            this.sc_left.Size = new Size(237, 394);
            this.sc_left.SplitterDistance = 74;
            this.sc_left.TabIndex = 0;
            // 
            // tv_blocks
            // 
            this.tv_blocks.CheckBoxes = true;
            this.tv_blocks.Dock = DockStyle.Fill;
            this.tv_blocks.Location = new Point(0, 0);
            this.tv_blocks.Name = "tv_blocks";
            this.tv_blocks.Size = new Size(237, 74);
            this.tv_blocks.TabIndex = 0;
            this.tv_blocks.BeforeCheck += new TreeViewCancelEventHandler(this.tv_blocks_BeforeCheck);
            this.tv_blocks.AfterCheck += new TreeViewEventHandler(this.tv_blocks_AfterCheck);
            // 
            // sc_var
            // 
            this.sc_var.Dock = DockStyle.Fill;
            this.sc_var.Location = new Point(0, 0);
            this.sc_var.Name = "sc_var";
            this.sc_var.Orientation = Orientation.Horizontal;
            this.sc_var.Panel1.Controls.Add(this.tv_ns);
            this.sc_var.Panel2.Controls.Add(this.vlc);
            this.sc_var.Size = new Size(237, 316);
            this.sc_var.SplitterDistance = 141;
            this.sc_var.TabIndex = 0;
            // 
            // tv_ns
            // 
            this.tv_ns.Dock = DockStyle.Fill;
            this.tv_ns.Location = new Point(0, 0);
            this.tv_ns.Name = "tv_ns";
            this.tv_ns.Size = new Size(237, 141);
            this.tv_ns.TabIndex = 0;
            this.tv_ns.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.tv_ns_NodeMouseClick);
            // 
            // pb
            // 
            this.pb.Dock = DockStyle.Fill;
            this.pb.Location = new Point(0, 20);
            this.pb.Name = "pb";
            this.pb.Size = new Size(472, 374);
            this.pb.TabIndex = 0;
            this.pb.TabStop = false;
            this.pb.Paint += new PaintEventHandler(this.pb_Paint);
            this.pb.MouseDown += new MouseEventHandler(this.pb_MouseDown);
            this.pb.MouseLeave += new EventHandler(this.pb_MouseLeave);
            this.pb.MouseMove += new MouseEventHandler(this.pb_MouseMove);
            this.pb.MouseUp += new MouseEventHandler(this.pb_MouseUp);
            // 
            // menu
            // 
            this.menu.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem});
            this.menu.Location = new Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Size = new Size(713, 24);
            this.menu.TabIndex = 1;
            this.menu.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.mainFormToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // mainFormToolStripMenuItem
            // 
            this.mainFormToolStripMenuItem.Name = "mainFormToolStripMenuItem";
            this.mainFormToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.Space)));
            this.mainFormToolStripMenuItem.Size = new Size(197, 22);
            this.mainFormToolStripMenuItem.Text = "Main Form";
            this.mainFormToolStripMenuItem.Click += new EventHandler(this.mainFormToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.deleteSelectedNodeToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // deleteSelectedNodeToolStripMenuItem
            // 
            this.deleteSelectedNodeToolStripMenuItem.Name = "deleteSelectedNodeToolStripMenuItem";
            this.deleteSelectedNodeToolStripMenuItem.ShortcutKeys = Keys.Delete;
            this.deleteSelectedNodeToolStripMenuItem.Size = new Size(207, 22);
            this.deleteSelectedNodeToolStripMenuItem.Text = "Delete selected node";
            this.deleteSelectedNodeToolStripMenuItem.Click += new EventHandler(this.deleteSelectedNodeToolStripMenuItem_Click);
            // 
            // vlc
            // 
            this.vlc.Dock = DockStyle.Fill;
            this.vlc.Location = new Point(0, 0);
            this.vlc.Name = "vlc";
            this.vlc.Size = new Size(237, 171);
            this.vlc.SumoXML = null;
            this.vlc.TabIndex = 0;
            // 
            // tb_varname
            // 
            this.tb_varname.Dock = DockStyle.Top;
            this.tb_varname.Location = new Point(0, 0);
            this.tb_varname.Name = "tb_varname";
            this.tb_varname.Size = new Size(472, 20);
            this.tb_varname.TabIndex = 1;
            // 
            // DependencyWalkerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(713, 418);
            this.Controls.Add(this.sc_main);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.Name = "DependencyWalkerForm";
            this.Text = "Dependency Walker";
            this.FormClosing += new FormClosingEventHandler(this.DependencyWalkerForm_FormClosing);
            this.Load += new EventHandler(this.DependencyWalkerForm_Load);
            this.sc_main.Panel1.ResumeLayout(false);
            this.sc_main.Panel2.ResumeLayout(false);
            this.sc_main.Panel2.PerformLayout();
            ((ISupportInitialize)(this.sc_main)).EndInit();
            this.sc_main.ResumeLayout(false);
            this.sc_left.Panel1.ResumeLayout(false);
            this.sc_left.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.sc_left)).EndInit();
            this.sc_left.ResumeLayout(false);
            this.sc_var.Panel1.ResumeLayout(false);
            this.sc_var.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.sc_var)).EndInit();
            this.sc_var.ResumeLayout(false);
            ((ISupportInitialize)(this.pb)).EndInit();
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
