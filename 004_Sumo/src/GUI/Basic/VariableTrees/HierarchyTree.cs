/*
 * Shows the core's variables as a namespace tree under a text filter. FillData splits every full
 * name on the core's namespace delimiter into a VariableNodeGUI hierarchy, then VariablePut turns
 * the nodes that pass the filter into TreeNodes, reusing each node's TreeNode across rebuilds.
 * Enter in the filter box rebuilds the tree when the text changed and steps through matching
 * nodes. Hovering shows tooltips from the core once a model is loaded, and double-click and drag
 * go to callbacks the owner sets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.VariableTrees
{
    /// <summary>
    /// A namespace when Variable is null, a variable otherwise; one node holds both when a
    /// variable's full name is also the path prefix of another variable.
    /// </summary>
    internal class VariableNode : IVariableNode, IComparable
    {
        private List<VariableNode> _children = new List<VariableNode>();

        public List<VariableNode> Children => _children;
        public IVariableNode Parent { get; set; }
        public Variable Variable { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Counts the variables whose path passes through or ends here; with delimiter '.',
        /// variables a.b.x and a.b.y give nodes a and a.b a count of 2.
        /// </summary>
        public int Leafs { get; set; }

        /// <summary>
        /// Puts nodes counting more than one variable before all others, then orders by Name; a
        /// namespace with Leafs 3 sorts before a variable named 'a'.
        /// </summary>
        public int CompareTo(object obj)
        {
            var v = (VariableNode)obj;
            if (v.Leafs > 1 && Leafs <= 1)
                return 1;
            if (v.Leafs <= 1 && Leafs > 1)
                return -1;
            return Name.CompareTo(v.Name);
        }
    }

    internal class VariableNodeGUI : VariableNode, IVariableNodeGUI
    {
        public TreeNode TreeNode { get; set; }
    }

    internal class SumoHierarchyTree : UserControl, IFillTreeView
    {
        private string _filter = "";
        private Font _boldfonttv;
        private SumoCore _core;
        private TreeNode tn_lastshown = null;
        private IVariableNode _variableroot = new VariableNodeGUI();
        private IVariableNode _selected;
        /// <summary>
        /// _filterIndex stays -1 and _searchResults null until Filter collects matches; both reset
        /// whenever the filter text or the data changes.
        /// </summary>
        private int _filterIndex = -1;
        private List<TreeNode> _searchResults;

        private System.ComponentModel.IContainer components = null;
        private TextBox tb_filter;
        private TreeView tv_vars;
        private ContextMenuStrip cm;
        private ToolStripMenuItem focusToolStripMenuItem;

        public Action<TreeNodeMouseClickEventArgs> DoubleClickCallback { get; set; }
        public Action<TreeNode> ItemDragCallback { get; set; }
        public SumoHierarchyTree()
        {
            InitializeComponent();
            tv_vars.HideSelection = false;
        }

        /// <summary>
        /// Returns whether this node went into the tree. A variable shows when '$' plus its full
        /// name contains the filter, so a leading '$' anchors the match at the name's start. A
        /// namespace whose full name the filter starts with is on the way: it stays hidden, and its
        /// children go to the top level. Otherwise a namespace shows when any child shows. With
        /// delimiter '.' and filter 'a.', a is hidden and a.b appears at top level if a variable
        /// below it matches.
        /// </summary>
        private bool VariablePut(IVariableNodeGUI v, TreeView tv, bool topmost)
        {
            bool show = false;
            bool onTheWay = false;

            if (v.Variable != null)
            {
                show = ("$" + v.FullName).Contains(_filter);
            }
            else if (_filter.StartsWith(v.FullName))
            {
                onTheWay = true;
            }
            if (v.TreeNode == null)
            {
                v.TreeNode = new TreeNode(v.Name);
                if (v.Variable == null) v.TreeNode.NodeFont = _boldfonttv;
                v.TreeNode.StateImageIndex = 0;
                v.TreeNode.ImageIndex = 0;
                v.TreeNode.Tag = v;
            }
            // Detaching old children before recursing lets them be re-added here or at the top
            // level, since a TreeNode belongs to only one collection at a time.
            v.TreeNode.Nodes.Clear();
            foreach (IVariableNodeGUI c in v.Children)
                show |= VariablePut(c, tv, onTheWay);
            show &= !onTheWay;
            if (show)
                if (topmost)
                    tv.Nodes.Add(v.TreeNode);
                else ((IVariableNodeGUI)v.Parent).TreeNode.Nodes.Add(v.TreeNode);

            return show;
        }
        /// <summary>
        /// Rebuilds the visible tree from scratch; top-level calls pass topmost true because the
        /// root never gets a TreeNode to add to.
        /// </summary>
        private void VariablesPut()
        {
            tv_vars.SuspendLayout();
            tv_vars.Nodes.Clear();
            foreach (IVariableNodeGUI v in _variableroot.Children)
                VariablePut(v, tv_vars, true);
            foreach (TreeNode tn in tv_vars.Nodes)
                if (((IVariableNode)tn.Tag).Variable == null)
                    tn.Text = tn.Text;
            tv_vars.ResumeLayout();
        }


        /// <summary>
        /// Must run before filtering or tooltips do anything. The root's children are cleared first
        /// because CreateTree only adds; with a null core or variable map the tree stays empty, yet
        /// the core is still stored.
        /// </summary>
        public void FillData(SumoCore core)
        {
            _boldfonttv = new System.Drawing.Font(this.tv_vars.Font, System.Drawing.FontStyle.Bold);
            _core = core;
            tv_vars.Nodes.Clear();
            _searchResults = null;
            _filterIndex = -1;
            _variableroot.Children.Clear();
            _variableroot.Leafs = 0;
            if (core == null || core.Variables == null)
                return;

            CreateTree();
            VariablesPut();
        }

        public IFillTreeView Init()
        {
            tv_vars.Nodes.Clear();
            return this;
        }

        void tv_vars_MouseLeave(object sender, EventArgs e)
        {
            tn_lastshown = null;
        }

        /// <summary>
        /// Refreshes the open tooltip only for a hovered variable node and only once the model
        /// status is at least Loaded.
        /// </summary>
        public void UpdateToolTip()
        {
            if (_core == null)
                return;
            if ((int)_core.ModelLoaded < (int)ModelLoadedStatus.Loaded)
                return;
            if (tn_lastshown == null)
                return;
            var v = (IVariableNode)tn_lastshown.Tag;
            if (v.Variable == null)
                return;
            ToolTipWindow.UpdateToolTip(v.FullName, _core.CSumo_Var_Get(v.FullName));
        }

        /// <summary>
        /// Repeating the same text keeps the tree and steps to the next match; new text rebuilds
        /// the tree and restarts the search. Matches are found on TreeNode.Text, the short name,
        /// while the tree is filtered on full names.
        /// </summary>
        public void Filter(string filter)
        {
            if (_filter != filter)
            {
                _searchResults = null;
                _filterIndex = -1;
                _filter = filter;
                if (_core != null)
                    VariablesPut();
            }

            if (tv_vars.Nodes.Count == 0)
                return;
            if (_searchResults == null)
            {
                tv_vars.SelectedNode = tv_vars.Nodes[0];
                _searchResults = new List<TreeNode>();
                find_matching_nodes_rec(tv_vars.Nodes[0]);
            }

            if (_searchResults.Count > 0)
            {
                move_next();
                tv_vars.SelectedNode = _searchResults[_filterIndex];
            }
        }

        void find_matching_nodes_rec(TreeNode current)
        {
            if (current.Text.Contains(_filter))
                _searchResults.Add(current);
            for (int i = 0; i < current.Nodes.Count; ++i)
                find_matching_nodes_rec(current.Nodes[i]);
        }
        /// <summary>
        /// Steps forward, or back with Shift held, wrapping at both ends; with three matches and
        /// index -1, Enter picks index 0 and Shift+Enter index 2.
        /// </summary>
        void move_next()
        {
            if (Control.ModifierKeys == Keys.Shift)
            {
                --_filterIndex;
                if (_filterIndex < 0)
                    _filterIndex = _searchResults.Count - 1;
            }
            else
            {
                ++_filterIndex;
                if (_filterIndex >= _searchResults.Count)
                    _filterIndex = 0;
            }
        }

        public void Clear()
        {
            tv_vars.Nodes.Clear();
        }

        /// <summary>
        /// Shows a tooltip once per node: a variable gets its value from the core, a namespace its
        /// Leafs count, within 5 pixels of the cursor each way.
        /// </summary>
        private void tv_vars_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
        {
            if (_core == null)
                return;
            if ((int)_core.ModelLoaded < (int)ModelLoadedStatus.Loaded)
                return;
            var node = e.Node;
            if (tn_lastshown != node && node.Tag != null)
            {
                var v = (IVariableNode)node.Tag;
                string txt = v.FullName;
                if (v.Variable != null)
                    ToolTipWindow.ShowToolTip(txt, _core.CSumo_Var_Get(txt),
                        Cursor.Position.X - 5, Cursor.Position.Y - 5, Cursor.Position.X + 5, Cursor.Position.Y + 5, Cursor.Position.X, Cursor.Position.Y);
                else
                    ToolTipWindow.ShowToolTip(txt + " (namespace)", v.Leafs.ToString() + " variables",
                        Cursor.Position.X - 5, Cursor.Position.Y - 5, Cursor.Position.X + 5, Cursor.Position.Y + 5, Cursor.Position.X, Cursor.Position.Y);
                tn_lastshown = node;
            }
        }

        private void tb_filter_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                Filter(tb_filter.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets the filter to the right-clicked namespace's full name plus the delimiter, which
        /// puts that namespace on the way, so its contents rise to the top level.
        /// </summary>
        private void focusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_core == null) return;
            tb_filter.Text = _selected.FullName + _core.NameSpaceDelimiter;
            Filter(tb_filter.Text);
        }

        public void ShowClick(IVariableNodeGUI node, bool show)
        {
        }

        /// <summary>
        /// Right-click on a namespace stores it for Focus and opens the menu. Left-click subtracts
        /// the indent and 1.5 item heights from X, then toggles the state image in the first band
        /// or the image in the second between 0 and 2; with ItemHeight 16, Indent 19, Level 1 and X
        /// 60, x is 17, inside 14 to 28, so the image toggles.
        /// </summary>
        private void tv_vars_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                var v = e.Node.Tag as IVariableNodeGUI;
                if (v != null && v.Variable == null)
                {
                    tv_vars.SelectedNode = null;
                    _selected = v;
                    cm.Show(tv_vars, e.Location);
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                int x = e.X;
                int iHeight = e.Node.TreeView.ItemHeight;
                x -= e.Node.Level * e.Node.TreeView.Indent;
                x -= (iHeight * 3 / 2);
                if (x > 0 && x < (iHeight - 2))
                {
                    e.Node.StateImageIndex = 2 - e.Node.StateImageIndex;
                }
                else if (x > (iHeight - 2) && x < (iHeight * 2 - 4))
                {
                    e.Node.ImageIndex = 2 - e.Node.ImageIndex;
                    e.Node.SelectedImageIndex = e.Node.ImageIndex;
                }
            }
        }
        /// <summary>
        /// Nodes without a Tag, such as ones made through Add, never reach the callback; ItemDrag
        /// applies the same rule.
        /// </summary>
        private void Tv_vars_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (DoubleClickCallback == null || e.Node.Tag == null)
                return;
            DoubleClickCallback(e);
        }

        private void tv_vars_AfterCheck(object sender, TreeViewEventArgs e) { }


        /// <summary>
        /// Sorts the children of each node in the dictionary; the root is not in it, so top-level
        /// nodes keep the order in which variables first created them.
        /// </summary>
        private void SortTree(Dictionary<string, VariableNodeGUI> vardict)
        {
            foreach (string rec in vardict.Keys)
            {
                vardict[rec].Children.Sort();
            }
        }

        /// <summary>
        /// Creates one node per new path prefix and counts the variable on every node it passes. A
        /// name without the delimiter is filed under '?', so with delimiter '.' 'z' becomes node
        /// '?.z'; empty segments are dropped, so 'a..b' lands at 'a.b'; a repeated full name
        /// overwrites the same node's variable.
        /// </summary>
        private void CreateTree()
        {
            _variableroot.FullName = "root";
            _variableroot.Name = "";
            _variableroot.Variable = null;
            var treedict = new Dictionary<string, VariableNodeGUI>();
            foreach (var v in _core.Variables.Values)
            {
                var fn = v.FullName;
                if (fn.IndexOf(_core.NameSpaceDelimiter) < 0)
                    fn = "?" + _core.NameSpaceDelimiter + fn;
                var splitname = fn.Split(new string[] { _core.NameSpaceDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                IVariableNode node = _variableroot;
                string path = "";
                foreach (string name in splitname)
                {
                    if (path != "")
                        path += _core.NameSpaceDelimiter;
                    path += name;
                    if (!treedict.ContainsKey(path))
                    {
                        var tn = new VariableNodeGUI();
                        tn.Variable = null;
                        tn.Name = name;
                        tn.FullName = path;
                        node.Children.Add(tn);
                        tn.Parent = node;
                        treedict[path] = tn;
                    }
                    node = treedict[path];
                    node.Leafs++;
                }
                node.Variable = v;
            }
            SortTree(treedict);
        }

        /// <summary>
        /// Ctrl+C copies the selected node's FullName, including any '?' prefix; the key is marked
        /// handled even when nothing is selected.
        /// </summary>
        private void tv_vars_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.C && ((Control.ModifierKeys & Keys.Control) == Keys.Control))
            {
                var n = tv_vars.SelectedNode?.Tag as IVariableNodeGUI;
                if (n != null)
                    Sumo.Support.Conversion.ClipboardWrapper.SetText(n.FullName);
                e.Handled = true;
            }
        }

        private void Tv_vars_ItemDrag(object sender, ItemDragEventArgs e)
        {
            var node = (TreeNode)e.Item;
            if (ItemDragCallback == null || node.Tag == null)
                return;
            ItemDragCallback(node);
        }

        public TreeNode[] Find(string key, bool searchAllChildren)
        {
            return tv_vars.Nodes.Find(key, searchAllChildren);
        }

        public TreeNode Add(string key, string text)
        {
            return tv_vars.Nodes.Add(key, text);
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
            if (_boldfonttv != null)
            {
                _boldfonttv.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the filter box in a fixed 24-pixel top row with the tree filling the rest, plus
        /// a context menu holding Focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tv_vars = new System.Windows.Forms.TreeView();
            this.tb_filter = new System.Windows.Forms.TextBox();
            this.cm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.focusToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            this.cm.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(this.tv_vars, 0, 1);
            tableLayoutPanel1.Controls.Add(this.tb_filter, 0, 0);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(200, 275);
            tableLayoutPanel1.TabIndex = 1;
            // 
            // tv_vars
            // 
            this.tv_vars.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tv_vars.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_vars.Location = new System.Drawing.Point(0, 24);
            this.tv_vars.Margin = new System.Windows.Forms.Padding(0);
            this.tv_vars.Name = "tv_vars";
            this.tv_vars.Size = new System.Drawing.Size(200, 251);
            this.tv_vars.TabIndex = 0;
            this.tv_vars.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_vars_AfterCheck);
            this.tv_vars.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.Tv_vars_ItemDrag);
            this.tv_vars.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.tv_vars_NodeMouseHover);
            this.tv_vars.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tv_vars_NodeMouseClick);
            this.tv_vars.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.Tv_vars_NodeMouseDoubleClick);
            this.tv_vars.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tv_vars_KeyUp);
            this.tv_vars.MouseLeave += new System.EventHandler(this.tv_vars_MouseLeave);
            // 
            // tb_filter
            // 
            this.tb_filter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tb_filter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_filter.Location = new System.Drawing.Point(0, 0);
            this.tb_filter.Margin = new System.Windows.Forms.Padding(0);
            this.tb_filter.Name = "tb_filter";
            this.tb_filter.Size = new System.Drawing.Size(200, 20);
            this.tb_filter.TabIndex = 0;
            this.tb_filter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_filter_KeyPress);
            // 
            // cm
            // 
            this.cm.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.focusToolStripMenuItem});
            this.cm.Name = "cm";
            this.cm.Size = new System.Drawing.Size(106, 26);
            // 
            // focusToolStripMenuItem
            // 
            this.focusToolStripMenuItem.Name = "focusToolStripMenuItem";
            this.focusToolStripMenuItem.Size = new System.Drawing.Size(105, 22);
            this.focusToolStripMenuItem.Text = "Focus";
            this.focusToolStripMenuItem.Click += new System.EventHandler(this.focusToolStripMenuItem_Click);
            // 
            // SumoHierarchyTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(tableLayoutPanel1);
            this.Name = "SumoHierarchyTree";
            this.Size = new System.Drawing.Size(200, 275);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            this.cm.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
