/*
 * Hosts a searchable browser over two display parameter trees: a main tree shown as a breadcrumb
 * panel plus an owner-drawn list, and a raw tree shown as a tree view. Four views share one index
 * scheme across the tree array, the view array and two node-mapping dictionaries. Typing in the
 * search box either switches back to a full view or starts a background thread that marks matching
 * DisplayTreeNodes Alive, collects the roots of the matching subtrees, and rebuilds the search
 * tree view through Invoke calls to the GUI thread. A second thread restarts the filter when the
 * text changes while a run is still going. Leaf variables, and minor categories through their
 * variables, are dragged out as VariableItemsArgs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TaldeDor.Windows.Controls;
using Sumo.Engine;
using Sumo.GUI.Basic.Buttons;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using TreeView = System.Windows.Forms.TreeView;

namespace Sumo.GUI.Basic.VariableTrees
{
    internal class OutputSetupTree : UserControl
    {
        /// <summary>
        /// View indices shared by _trees, _views, _DTNtoTN and _TNtoDTN; _NumTrees sizes all four
        /// arrays.
        /// </summary>
        private const int _FullView = 0;
        private const int _SearchTree = 1;
        private const int _FullRawTree = 2;
        private const int _SearchRawTree = 3;
        private const int _NumTrees = 4;
        /// <summary>
        /// One static black brush that DrawNode uses for the text of every list entry.
        /// </summary>
        private static SolidBrush _br = new SolidBrush(Color.Black);
        /// <summary>
        /// FillInfo stores the same main tree at _FullView and _SearchTree, and the same raw tree
        /// at _FullRawTree and _SearchRawTree, so filtering the search tree changes Alive flags on
        /// the nodes the full view also shows.
        /// </summary>
        private DisplayParameterTree[] _trees = new DisplayParameterTree[_NumTrees];
        /// <summary>
        /// Per-view lookup from a display node to the TreeNode built for it, and back in _TNtoDTN;
        /// FillTreeNodeWithDisplay keeps the two in step so each display node maps to its latest
        /// TreeNode.
        /// </summary>
        private Dictionary<DisplayTreeNode, TreeNode>[] _DTNtoTN = new Dictionary<DisplayTreeNode, TreeNode>[_NumTrees];
        private Dictionary<TreeNode, DisplayTreeNode>[] _TNtoDTN = new Dictionary<TreeNode, DisplayTreeNode>[_NumTrees];
        private Font _boldfonttv;
        private Sumo.Logic.Plants.WorkingTable _table;
        private Control[] _views = new Control[_NumTrees];
        private int _currentView;
        /// <summary>
        /// Node whose children the full view lists; it drives lb_entries drawing, clicks and
        /// dragging.
        /// </summary>
        private DisplayTreeNode _fullselected;

        /// <summary>
        /// The _tf_ fields are written on the GUI thread and read by the filter and restarter
        /// threads; _tf_canceled makes a running filter stop at its next check.
        /// </summary>
        private string _tf_filterfor = "";
        private TreeSearch _tf_lookfor = TreeSearch.Variable;
        private bool _tf_canceled = false;
        private Thread _tf_thread, _tf_restarter;
        /// <summary>
        /// Roots of the subtrees the last filter run found; thread_UpdateTree turns each one into a
        /// top-level node of the search view.
        /// </summary>
        private List<DisplayTreeNode> _tf_newroots = new List<DisplayTreeNode>();

        private IContainer components = null;
        private TextBox tb_search;
        private TaldeDor.Windows.Controls.TreeView tv_search;
        private TaldeDor.Windows.Controls.TreeView tv_fullraw;
        private TaldeDor.Windows.Controls.TreeView tv_searchraw;
        private ProgressBar pb;
        private Panel pn_full;
        private ListBox lb_entries;
        private ExplorerLikeTreePosition pn_buttons;
        private Button bt_symbol;
        private TableLayoutPanel pn_top;
        public ComboBox cb_search;

        public OutputSetupTree() {
            this.InitializeComponent();
            this.pn_buttons.NodeSelected.RegisterPermanent(this.pn_buttons_NodeSelected);
            this._boldfonttv = new Font(Font, FontStyle.Bold);
            LanguageSupport.Instance().LanguageChanged.RegisterPermanent(OutputSetupTree_LanguageChanged);
            // Setting the index raises SelectedIndexChanged, which runs the search handler; it
            // returns early because no tree is loaded yet, and the handler's null checks cover
            // _views, which is filled only below.
            this.cb_search.SelectedIndex = 1;

            this._views[_FullView] = pn_full;
            this._views[_SearchTree] = tv_search;
            this._views[_FullRawTree] = tv_fullraw;
            this._views[_SearchRawTree] = tv_searchraw;
            // Every view starts docked to fill and hidden, so only the view picked by _currentView
            // (0, the full view) is visible.
            for (int ln = 0; ln < _NumTrees; ln++) {
                this._DTNtoTN[ln] = new Dictionary<DisplayTreeNode, TreeNode>();
                this._TNtoDTN[ln] = new Dictionary<TreeNode, DisplayTreeNode>();
                this._views[ln].Dock = DockStyle.Fill;
                this._views[ln].Hide();
            }
            this._views[this._currentView].Show();

            this.pb.Dock = DockStyle.Fill;
            this.pb.Hide();

            this.lb_entries.AllowDrop = true;
            HoverFocusHelper.RegisterControl(this.pn_full);
            HoverFocusHelper.RegisterControl(this.tv_search);
            HoverFocusHelper.RegisterControl(this.tv_fullraw);
            HoverFocusHelper.RegisterControl(this.tv_searchraw);
            HoverFocusHelper.RegisterBreaker(this.tb_search);

            // Centres the text box on the combo box row: with a combo height of 24 and a vertical
            // margin of 8, TotalHeight is 32 and a 22-pixel text box gets top and bottom margins
            // of 5.
            int TotalHeight = this.cb_search.Height + this.cb_search.Margin.Vertical;
            this.tb_search.Margin = new Padding(this.tb_search.Margin.Left, (TotalHeight - this.tb_search.Height) / 2, this.tb_search.Margin.Right, (TotalHeight - this.tb_search.Height) / 2);
            this.pn_top.Height = TotalHeight + this.pn_top.Padding.Vertical;
            this.bt_symbol.Height = this.cb_search.Height + 1;
        }

        /// <summary>
        /// Rebuilds the search-mode items from translations, one per TreeSearch value from 0
        /// through Raw, and keys each by the upper-cased enum name; the selected index is saved
        /// first because clearing the items drops it.
        /// </summary>
        private void OutputSetupTree_LanguageChanged(object sender, EventArgs e) {
            int CurrentSelection = this.cb_search.SelectedIndex;
            this.cb_search.Items.Clear();
            int max = 20;
            for (TreeSearch ts = 0; ts < TreeSearch.Raw + 1; ts++) {
                String newitem = LanguageSupport.Instance().Translate("@TR_OUTPUTSETUPTREE_SEARCH_" + ts.ToString().ToUpperInvariant());
                this.cb_search.Items.Add(newitem);
                int wi = TextRenderer.MeasureText(newitem, this.cb_search.Font).Width;
                if (wi > max) {
                    max = wi;
                }
            }
            this.cb_search.SelectedIndex = CurrentSelection;
        }

        private void SwitchToView(int newView) {
            // Showing the full view again only repaints it, because its content depends on
            // _fullselected and not on the filter.
            if (this._currentView == _FullView && newView == _FullView) {
                this.Refresh();
                return;
            }

            // Indices outside 0.._NumTrees-1 are ignored, so exactly one view stays visible.
            if (newView != _currentView && newView >= 0 && newView < _NumTrees) {
                this._views[this._currentView].Hide();
                this._currentView = newView;
                this._views[this._currentView].Show();
            }
        }

        ///This method will instruct the GUI thread to set the beginupdate for the treeview
        private void tv_BeginUpdate(TreeView tv) {
            // Invoke blocks the filter thread until the GUI thread has run the call, so the steps
            // of a rebuild happen in order; Sleep(0) then yields the rest of the time slice.
            if (tv.InvokeRequired) {
                tv.Invoke(new MethodInvoker(() => { this.tv_BeginUpdate(tv); }));
                Thread.Sleep(0);
                return;
            }
            
            // The marquee progress bar takes the tree's place while nodes are added.
            this.pb.Show();
            tv.Hide();
            tv.BeginUpdate();
        }

        ///This method will instruct the GUI thread to execute the end update for the given treeview
        private void tv_EndUpdate(TreeView tv) {
            if (tv.InvokeRequired) {
                tv.Invoke(new MethodInvoker(() => { this.tv_EndUpdate(tv); }));
                Thread.Sleep(0);
                return;
            }
            
            tv.EndUpdate();
            // After a canceled run the tree stays hidden behind the progress bar, so its partial
            // content is not shown; the next run that finishes reveals it.
            if (!this._tf_canceled) {
                this.pb.Hide();
                tv.Show();
            }
        }

        ///This method will instruct the GUI thread to add a node to the given treeview
        private void tv_Nodes_Add(TreeView tv, TreeNode tn, bool expandtoo) {
            // Expanding or collapsing right after the add keeps the expansion state that the
            // search mode asks for.
            if (tv.InvokeRequired) {
                tv.Invoke(new MethodInvoker(() => { this.tv_Nodes_Add(tv, tn, expandtoo); }));
                Thread.Sleep(0);
                return;
            }

            tv.Nodes.Add(tn);
            if (expandtoo) {
                tn.Expand();
            } else {
                tn.Collapse(true);
            }
        }

        ///This method will instruct the GUI thread to add a node to the given node
        private void tn_Nodes_Add(TreeNode parent, TreeNode tn, bool expandtoo) {
            // Parent nodes have no Invoke of their own, so the search tree view is used to reach
            // the GUI thread.
            if (this.tv_search.InvokeRequired) {
                this.tv_search.Invoke(new MethodInvoker(() => { this.tn_Nodes_Add(parent, tn, expandtoo); }));
                Thread.Sleep(0);
                return;
            }
            parent.Nodes.Add(tn);
            if (expandtoo) {
                tn.Expand();
            } else {
                tn.Collapse(true);
            }
        }

        ///This method will instruct the GUI thread to clear the given treeview
        private void tv_Nodes_Clear(TreeView tv) {
            // The count is read before marshalling, so an empty view costs no round trip to the
            // GUI thread.
            if (tv.Nodes.Count == 0) { return; }
            if (tv.InvokeRequired) {
                tv.Invoke(new MethodInvoker(() => { this.tv_Nodes_Clear(tv); }));
                Thread.Sleep(0);
                return;
            }
            
            tv.Nodes.Clear();
        }

        ///Recursive - Add a node of a DisplayTreeNode to the treeview
        private void thread_UpdateTree_Rec(int searchtree, TreeNode tn, DisplayTreeNode dtn) {
            // Each child's subtree is built completely before the child is attached, so GUI-thread
            // adds mostly go into nodes that are not yet shown; dead children and everything below
            // them are left out.
            if (this._tf_canceled) { return; }
            foreach (DisplayTreeNode child in dtn.Children) {
                if (child.Alive) {
                    TreeNode newt = new TreeNode();
                    this.FillTreeNodeWithDisplay(newt, child, searchtree);
                    this.thread_UpdateTree_Rec(searchtree, newt, child);
                    // Process-unit searches add nodes collapsed, all other searches add them
                    // expanded.
                    tn_Nodes_Add(tn, newt, !(this._tf_lookfor == TreeSearch.ProcUnit));
                }
            }
        }

        ///This method adds all the nodes of a parameter tree to the given treeview
        private void thread_UpdateTree(int searchTree) {
            // The view is cleared inside BeginUpdate so that removing the old nodes and adding the
            // new ones is shown as one change.
            TreeView tv = this._views[searchTree] as TreeView;
            this.tv_BeginUpdate(tv);
            this.tv_Nodes_Clear(tv);

            foreach (DisplayTreeNode child in this._tf_newroots) {
                // Cancellation is checked once per root; a canceled run clears what it already
                // added and ends the update, so the view is left empty and hidden.
                if (this._tf_canceled) {
                    this.tv_Nodes_Clear(tv);
                    this.tv_EndUpdate(tv);
                    return;
                }
                TreeNode newt = new TreeNode();
                this.FillTreeNodeWithDisplay(newt, child, searchTree);
                this.thread_UpdateTree_Rec(searchTree, newt, child);
                tv_Nodes_Add(tv, newt, !(this._tf_lookfor == TreeSearch.ProcUnit));
            }
            this.tv_EndUpdate(tv);
        }

        ///Recursive - This method is used to filter with the given string if variables/ symbols are contained in the nodes
        ///Search with variable: VariableName (example condenser->temperature->degrees celsius)
        ///Search with symbol: Symbol (example condenser->temperature->degrees celsius: T_p)
        private void thread_Filter_Symbol_Rec(DisplayTreeNode node, TreeSearch ts) {
            // Variable leaves decide their own Alive flag. The value is wrapped in slashes and the
            // check ignores case, so a filter can anchor its start or end: symbol T_p becomes
            // "/t_p/", which matches "/t", "p/" or "_p", but "x/" does not match.
            if (this._tf_canceled) { return; }
            if (node.Category == DisplayNodeType.Variable) {
                switch (ts) {
                    case TreeSearch.Symbol:
                        node.Alive = String.Format("/{0}/", node.Symbol.ToLowerInvariant()).Contains(this._tf_filterfor.ToLowerInvariant());
                        break;
                    case TreeSearch.Variable:
                    case TreeSearch.Raw:
                        node.Alive = String.Format("/{0}/", node.FormattedName.ToLowerInvariant()).Contains(this._tf_filterfor.ToLowerInvariant());
                        break;
                }
                return;
            }
            bool results = false, procunit = false;
            bool plantwide = false;
            // When units are selected on the plant view, a non-plantwide unit outside that
            // selection is hidden whole. A plantwide unit, while a selection exists that is not
            // the unit itself, keeps only its process-unit children and hides the rest.
            if (node.Category == DisplayNodeType.ProcUnit) {
                var proc = node.Tag as ProcUnit;
                var table = proc.Parent;
                // The plantwide test is made on the same table that owns the unit, through its
                // parent.
                plantwide = table.IsPlantwide(proc) && table.Project.Environment.DrawingBoard.PlantView.SelectedUnits.Any() &&
                    table.Project.Environment.DrawingBoard.PlantView.Selected != proc;
                if (!table.IsPlantwide(proc) && table.Project.Environment.DrawingBoard.PlantView.SelectedUnits.Any()
                    && !table.Project.Environment.DrawingBoard.PlantView.SelectedUnits.Contains(proc)) {
                    node.Alive = false;
                    return;
                }
            }
            // results records whether any child survived. procunit becomes true once the loop sees
            // a process-unit child, or any child at all under a Max or Pipe node.
            foreach (DisplayTreeNode child in node.Children) {
                if (plantwide && child.Category != DisplayNodeType.ProcUnit) {
                    child.Alive = false;
                } else {
                    this.thread_Filter_Symbol_Rec(child, ts);
                }
                results |= child.Alive;
                procunit |= (child.Category == DisplayNodeType.ProcUnit || node.Category == DisplayNodeType.Max || node.Category == DisplayNodeType.Pipe);
            }
            if (this._tf_canceled) { return; }
            // Process units and pipes stay alive when any child matched. Other containers also die
            // when they hold process units, so they are not shown as one big branch.
            if (node.Category == DisplayNodeType.ProcUnit || node.Category == DisplayNodeType.Pipe) {
                node.Alive = results;
            } else {
                node.Alive = results && !procunit;
            }
            // A node that died with living children hands those children on as new search roots. A
            // promoted child's alive descendants come with it, and because promotion happens after
            // the recursion, deeper roots are listed before the ones above them.
            if (!node.Alive && results) {
                foreach (DisplayTreeNode child in node.Children) {
                    if (child.Alive) {
                        this._tf_newroots.Add(child);
                    }
                }
            }
        }

        ///Recursive - sets all the nodes and children in the tree alive (visible)
        private void thread_Filter_Full_Rec(DisplayTreeNode node) {
            if (this._tf_canceled) { return; }
            // The search tree's root is kept dead so that it never appears as a node of its own.
            node.Alive = node != this._trees[_SearchTree].Root;
            foreach (DisplayTreeNode child in node.Children) {
                this.thread_Filter_Full_Rec(child);
            }
        }

        ///Recursive - This method is used to filter with the given string if procunits are contained in the nodes
        ///(example: searchstring = disti, the children of condenser would be alive, but not the overhead gas product)
        private void thread_Filter_ProcUnit_Rec(DisplayTreeNode node) {
            if (this._tf_canceled) { return; }
            // A matching unit, pipe or port becomes a search root with its whole subtree made
            // alive, and nothing below it is searched again; a unit that does not match is
            // searched further for nested matches.
            if (node.Category == DisplayNodeType.ProcUnit || node.Category == DisplayNodeType.Pipe || node.Category == DisplayNodeType.Port) {
                if (String.Format("/{0}/", node.FormattedName.ToLowerInvariant()).Contains(this._tf_filterfor.ToLowerInvariant())) {
                    foreach (DisplayTreeNode child in node.Children) {
                        this.thread_Filter_Full_Rec(child);
                    }
                    node.Alive = true;
                    this._tf_newroots.Add(node);
                } else {
                    foreach (DisplayTreeNode child in node.Children) {
                        this.thread_Filter_ProcUnit_Rec(child);
                    }
                }
            } else {
                // Minor categories and tables are not searched inside, so units are never looked
                // for below them.
                if (node.Category == DisplayNodeType.MinorCategory || node.Category == DisplayNodeType.Table) { return; }
                foreach (DisplayTreeNode child in node.Children) {
                    this.thread_Filter_ProcUnit_Rec(child);
                }
            }
        }

        ///This method is the starting point for a new background thread. It does the filtering of the trees and updating the treeviews after the filter.
        private void thread_Filter() {
            // Clearing the cancel flag here lets a run started by the restarter proceed after the
            // previous run was stopped.
            this._tf_newroots.Clear();
            this._tf_canceled = false;
            switch (this._tf_lookfor) {
                case TreeSearch.ProcUnit:
                    this.thread_Filter_ProcUnit_Rec(this._trees[_SearchTree].Root);
                    break;
                case TreeSearch.Raw:
                    // Raw searches filter the raw tree by name; all other modes except process
                    // units filter the main tree.
                    this.thread_Filter_Symbol_Rec(this._trees[_SearchRawTree].Root, this._tf_lookfor);
                    break;
                default:
                    this.thread_Filter_Symbol_Rec(this._trees[_SearchTree].Root, this._tf_lookfor);
                    break;
            }
            // A canceled run leaves the view as it was, because a new run is about to rebuild it.
            if (this._tf_canceled) { return; }
            this.thread_UpdateTree(this._tf_lookfor == TreeSearch.Raw ? _SearchRawTree : _SearchTree);
        }

        ///Recursive - Creates the the TreeView for the full treeview
        private void FillInfoRec(TreeNode tn, DisplayTreeNode node, int treenum) {
            // Runs only on the GUI thread inside FillInfo; each child is filled and its subtree
            // built before it is added to its parent.
            foreach (DisplayTreeNode dtn in node.Children) {
                TreeNode newn = new TreeNode();
                this.FillTreeNodeWithDisplay(newn, dtn, treenum);
                this.FillInfoRec(newn, dtn, treenum);
                tn.Nodes.Add(newn);
            }
        }

        ///This method fills the symbol, name, and color of given DisplayTreeNode to the given TreeNode in the treenum tree.
        private void FillTreeNodeWithDisplay(TreeNode tn, DisplayTreeNode node, int treenum) {
            // Calls from filter threads are run synchronously on the GUI thread, because TreeNode
            // properties and the mapping dictionaries are used there.
            if (this.tv_search.InvokeRequired) {
                this.tv_search.Invoke(new MethodInvoker(() => { this.FillTreeNodeWithDisplay(tn, node, treenum); }));
                return;
            }
            switch (node.Category) {
                case DisplayNodeType.Input:
                case DisplayNodeType.Output:
                case DisplayNodeType.InputOutput:
                    // Input and output nodes are red, plain variables are black, and every other
                    // kind of container is blue.
                    tn.ForeColor = Color.Red;
                    break;
                case DisplayNodeType.Variable:
                    tn.ForeColor = Color.Black;
                    break;
                default:
                    tn.ForeColor = Color.Blue;
                    break;
            }
            // Text depends on the current _tf_lookfor: symbols are shown only for variables during
            // a symbol search, and otherwise the formatted name, falling back to the full name
            // when it is blank.
            if (this._tf_lookfor == TreeSearch.Symbol && node.Category == DisplayNodeType.Variable) {
                tn.Text = node.Symbol;
            } else {
                tn.Text = (String.IsNullOrWhiteSpace(node.FormattedName) ? node.FullName : node.FormattedName);
            }
            // If this display node was filled before, the reverse entry of its old TreeNode is
            // removed, so drag lookups cannot reach a discarded TreeNode.
            if (this._DTNtoTN[treenum].ContainsKey(node)) {
                this._TNtoDTN[treenum].Remove(this._DTNtoTN[treenum][node]);
            }
            this._DTNtoTN[treenum][node] = tn;
            this._TNtoDTN[treenum][tn] = node;
            tn.ToolTipText = node.FullName;
        }

        ///Recursive - This method creates images for the given parameter tree, so it can be drawn in the output setup tree 
        public void CreateImageRec(DisplayTreeNode node) {
            // Process units get a small drawing of the unit sized 20 pixels times the DPI ratio,
            // tables and other containers get cached icons, and variables get no image.
            switch (node.Category) {
                case DisplayNodeType.ProcUnit:
                    node.Image = new ProcUnitSmallImageWrapper(node.Tag as ProcUnit, (int)(20 * SumoSettings.GUISettings.DPIHandler.DPIRatio));
                    break;
                case DisplayNodeType.Table:
                    node.Image = new ImageWrapper(ImageCache.OSetupTable);
                    break;
                case DisplayNodeType.Variable:
                    break;
                default:
                    node.Image = new ImageWrapper(ImageCache.OSetupDirectory);
                    break;
            }
            foreach (DisplayTreeNode child in node.Children) {
                this.CreateImageRec(child);
            }
        }

        ///Fills the output setup tree, and it's raw counterpart
        public void FillInfo(WorkingTable table, DisplayParameterTree tree, DisplayParameterTree raw) {
            // The whole fill runs on the GUI thread, so callers on other threads wait until it is
            // done.
            if (this.pn_full.InvokeRequired) {
                this.pn_full.Invoke(new MethodInvoker(() => { this.FillInfo(table, tree, raw); }));
                return;
            }

            this._tf_lookfor = TreeSearch.Variable;
            this._trees[_FullView] = tree;
            // Full and search slots point at the same tree objects; see the note on _trees.
            this._trees[_SearchTree] = tree;
            this._trees[_FullRawTree] = raw;
            this._trees[_SearchRawTree] = raw;
            this._table = table;
            this.CreateImageRec(tree.Root);
            this.tv_fullraw.BeginUpdate();
            this.tv_fullraw.Nodes.Clear();
            // _tf_lookfor is set to Raw so that FillTreeNodeWithDisplay labels raw nodes by name
            // and not by symbol; it stays Raw after FillInfo returns.
            this._tf_lookfor = TreeSearch.Raw;
            // The raw root gets a TreeNode of its own, so the full raw view has one collapsed top
            // node.
            TreeNode t = new TreeNode();
            this.FillTreeNodeWithDisplay(t, raw.Root, _FullRawTree);
            this.FillInfoRec(t, raw.Root, _FullRawTree);
            t.Collapse(false);
            this.tv_fullraw.Nodes.Add(t);
            this.tv_fullraw.EndUpdate();
            // Ends in the full view with the main root selected, without taking focus.
            this.SwitchToView(_FullView);
            this.SelectItem(tree.Root, false);
        }

        ///Clears the output setup tree and its raw counterpart.
        public void Clear() {
            if (this.tv_search.InvokeRequired) {
                this.tv_search.Invoke(new MethodInvoker(this.Clear));
                return;
            }
            this.tv_search.Nodes.Clear();
            this.tv_fullraw.Nodes.Clear();
            this.tv_searchraw.Nodes.Clear();
            // The tree references and the maps are dropped as well, so no old DisplayTreeNode
            // remains reachable through this control.
            for (int ln = 0; ln < _NumTrees; ln++) {
                this._trees[ln] = null;
            }
            this.pn_buttons.ApplyTreePosition(null);
            this.lb_entries.Items.Clear();
            for (int ln = 0; ln < _NumTrees; ln++) {
                this._DTNtoTN[ln].Clear();
                this._TNtoDTN[ln].Clear();
            }
            if (this._table != null) {
                this._table = null;
            }
        }

        ///Selects the given item in either the full output setup tree or the search version of it.
        private void SelectItem(DisplayTreeNode sel, bool focus = true) {
            if (this._views[this._currentView].InvokeRequired) {
                // The marshalled call always passes focus as true.
                this._views[this._currentView].Invoke(new MethodInvoker(() => { this.SelectItem(sel, true); }));
                return;
            }

            // In the full view, selecting means navigating: the breadcrumb moves to the node and
            // the list is refilled with its children.
            if (this._currentView == _FullView) {
                this._fullselected = sel;
                this.pn_buttons.ApplyTreePosition(this._fullselected);
                this.lb_entries.Items.Clear();
                foreach (DisplayTreeNode child in sel.Children) {
                    this.lb_entries.Items.Add(child);
                }
            } else if (this._DTNtoTN[this._currentView].ContainsKey(sel)) {
                TreeNode t = this._DTNtoTN[this._currentView][sel];
                TaldeDor.Windows.Controls.TreeView curview = this._views[this._currentView] as TaldeDor.Windows.Controls.TreeView;
                if (t.TreeView != curview) {
                    curview.Nodes.Add(t);
                }
                curview.SelectedNodes.Clear();
                curview.SelectedNodes.Add(t);
                // The parent is expanded and EnsureVisible is called so the selected node is on
                // screen even inside a collapsed branch.
                if (t.Parent != null) {
                    t.Parent.Expand();
                }
                t.Expand();
                t.EnsureVisible();
            }
            if (focus) {
                this.Focus();
            }
        }

        /// <summary>
        /// Jumps to the node the current tree's QuickJump table holds for the given key. A search
        /// view first switches to its full counterpart, because the jump target is looked up in
        /// that tree.
        /// </summary>
        public void OnQuickJump(object jumper) {
            if (this._currentView == _SearchTree) {
                SwitchToView(_FullView);
            } else if (this._currentView == _SearchRawTree) {
                SwitchToView(_FullRawTree);
            }
            if (this._trees != null && this._trees[this._currentView] != null && this._trees[this._currentView].QuickJump != null) {
                if (this._trees[this._currentView].QuickJump.ContainsKey(jumper)) {
                    var node = this._trees[this._currentView].QuickJump[jumper];
                    // While a table is selected in the full view, the jump lands on the child
                    // table with the same formatted name under the target, if one exists, so the
                    // user keeps looking at the same kind of table.
                    if (this._currentView == _FullView && _fullselected != null && this._fullselected.Category == DisplayNodeType.Table) {
                        foreach (var c in node.Children) {
                            if (c.Category == DisplayNodeType.Table && c.FormattedName == this._fullselected.FormattedName) {
                                node = c;
                                break;
                            }
                        }
                    }
                    this.SelectItem(node, false);
                }
                // Re-running the search handler returns to the search view and filters again when
                // search text is present.
                this.tb_search_TextChanged(this, EventArgs.Empty);
            }
        }

        ///Called when the mouse is down in either treeview. Starts drag & drop if possible.
        private void tv_MouseDown(object sender, MouseEventArgs e) {
            TaldeDor.Windows.Controls.TreeView tv = (TaldeDor.Windows.Controls.TreeView)sender;
            // Finds which view raised the event so that the right TreeNode-to-display-node map is
            // used; if none matches, the current view is assumed.
            int treeview = this._currentView;
            for (int ln = 0; ln < _NumTrees; ln++) {
                if (this._views[ln] == tv) { treeview = ln; }
            }
            if (tv.SelectedNodes.Count > 0) {
                List<VariableItem> lst = new List<VariableItem>();
                foreach (TreeNode t in tv.SelectedNodes) {
                    try {
                        // Only leaf TreeNodes are turned into variables; selected branch nodes add
                        // nothing to the drag.
                        if (t.Nodes.Count == 0) {
                            var vi = VariableItem.Create(this._table.Project.Engine, this._table, this._TNtoDTN[treeview][t].FullName, this._TNtoDTN[treeview][t].Decimals);
                            if (vi != null) {
                                lst.Add(vi);
                            }
                        }
                    } catch (Exception) {
                        // The failing view, node path and whether the node is mapped are logged
                        // before the exception is rethrown.
                        SumoLogger.LogError(LogCategory.GUI_OPERATION, "mytree: {0}  t: {1} _TNtoDTN: {2}", treeview, t == null ? "(null)" : t.FullPath, this._TNtoDTN[treeview].ContainsKey(t) ? this._TNtoDTN[treeview][t].FullName : "missing");
                        throw;
                    }
                }
                if (lst.Count > 0) {
                    this.DoDragDrop(new VariableItemsArgs(lst), DragDropEffects.All);
                }
            }
        }

        ///This is called when the textbox is changed, and a new filter process is needed.
        ///This method is called from the background thread and restarts the filter process.
        private void thread_Restarter() {
            // Waits for the canceled filter thread to stop, so that two filter runs never change
            // the Alive flags at the same time.
            if (this._tf_thread != null && this._tf_thread.IsAlive) { this._tf_thread.Join(); }
            // If the user has cleared the search in the meantime, no new run is started.
            if (this._currentView == _FullView) {
                return;
            }
            this._tf_thread = new Thread(this.thread_Filter);
            this._tf_thread.CurrentCulture = this._tf_thread.CurrentUICulture = CultureInfo.InvariantCulture;
            this._tf_thread.Start();
        }

        ///If the search-tags are changed (procunit or variable), filtering is needed.
        ///This is not the starting point for the filter process, this will call the filter from a background thread.
        ///Restarting the filter process needs 2 backgound threads. One for the filter process, and 1 for a restarter.
        private void tb_search_TextChanged(object sender, EventArgs e) {
            // Nothing happens until FillInfo has loaded a tree.
            if (this._trees[_SearchTree] == null) { return; }
            // Index 3 picks the raw views, and any other index picks the main views. An empty
            // search shows the full view, while any text shows the search view and filters.
            if (this.cb_search.SelectedIndex == 3) {
                if (this.tb_search.Text == "") {
                    SwitchToView(_FullRawTree);
                    return;
                } else {
                    SwitchToView(_SearchRawTree);
                }
            } else {
                if (this.tb_search.Text == "") {
                    SwitchToView(_FullView);
                    return;
                } else {
                    SwitchToView(_SearchTree);
                }
            }
            // A run is still active, so it is flagged to stop and the new settings are stored for
            // the restarter to use. At most one restarter exists at a time; later changes only
            // update the settings it will pick up.
            if (this._tf_thread != null && this._tf_thread.IsAlive) {
                this._tf_canceled = true;
                this._tf_filterfor = this.tb_search.Text;
                this._tf_lookfor = (TreeSearch)this.cb_search.SelectedIndex;
                if (this._tf_restarter == null || !this._tf_restarter.IsAlive) {
                    this._tf_restarter = new Thread(this.thread_Restarter);
                    this._tf_restarter.CurrentCulture = this._tf_restarter.CurrentUICulture = CultureInfo.InvariantCulture;
                    this._tf_restarter.Start();
                }
            } else {
                // No run is active, so a new filter thread starts at once. Filter threads use the
                // invariant culture.
                this._tf_filterfor = this.tb_search.Text;
                this._tf_lookfor = (TreeSearch)this.cb_search.SelectedIndex;
                this._tf_thread = new Thread(this.thread_Filter);
                this._tf_thread.CurrentCulture = this._tf_thread.CurrentUICulture = CultureInfo.InvariantCulture;
                this._tf_thread.Start();
            }
        }

        ///When the searchtag is changed, the filter process is probably restarted.
        ///If no filtering is needed, the focus needs to go to the apropriate treeview.
        private void cb_search_SelectedIndexChanged(object sender, EventArgs e) {
            this.tb_search_TextChanged(sender, e);
            // The checks allow for this handler firing from the constructor before _views is
            // filled.
            if (this._views != null && this._currentView >= 0 && this._currentView < this._views.Length && this._views[this._currentView] != null) {
                this._views[this._currentView].Focus();
            }
        }

        private void pn_buttons_Resize(object sender, EventArgs e) {
            try {
                SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: output setup tree");
                // Re-selecting the current node refreshes the breadcrumb and the list after a size
                // change. A failure is logged and reported to the user, not rethrown.
                if (this._fullselected != null) {
                    SelectItem(this._fullselected, true);
                }
            } catch (Exception ex) {
                SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
                SumoLogger.LogException(ex);
                SumoMessageBox.Show("Resize error occured. Please send the log to support@simvendor.example (logs are found at View->Directories->Logs)");
            }
        }

        private void OutputSetupTree_Load(object sender, EventArgs e) {
            this.pn_buttons_Resize(sender, e);
            // Fills the search-mode combo box with translated items on first load.
            this.OutputSetupTree_LanguageChanged(this, EventArgs.Empty);
        }

        private void bt_parent_Click(object sender, EventArgs e) {
            if (this._fullselected != null && this._fullselected.Parent != null) {
                this.SelectItem(this._fullselected.Parent, true);
            }
        }

        private void lb_entries_MouseUp(object sender, MouseEventArgs e) {
            // A click on a container entry in the list opens it; variable entries are left for
            // dragging.
            if (this._fullselected != null && lb_entries.SelectedIndex >= 0 && lb_entries.SelectedIndex < this._fullselected.Children.Count
                && this._fullselected.Children[this.lb_entries.SelectedIndex].Category != DisplayNodeType.Variable) {
                this.SelectItem(this._fullselected.Children[this.lb_entries.SelectedIndex], true);
            }
        }

        ///Custom treeview drawing routine to display the treeview
        private void lb_entries_DrawItem(object sender, DrawItemEventArgs e) {
            // The index is checked against the children of _fullselected because the list items
            // and that node's children are kept in the same order.
            if (this._fullselected == null || e.Index < 0 || e.Index >= this._fullselected.Children.Count) { return; }
            DisplayTreeNode node = this._fullselected.Children[e.Index];
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.DrawBackground();
            this.DrawNode(e.Graphics, node, e.Bounds);
        }

        ///Custom drawing routine for a list entry; variables show their symbol when the symbol search is selected
        private void DrawNode(Graphics gr, DisplayTreeNode node, Rectangle bounds) {
            // Index 2 is the symbol search mode; in it, variable entries show their symbol instead
            // of their text.
            String s = "";
            if (this.cb_search.SelectedIndex == 2) {
                if (node.Category == DisplayNodeType.Variable) {
                    s = node.Symbol;
                } else {
                    s = node.GetText();
                }
            } else {
                s = node.GetText();
            }
            SizeF h = gr.MeasureString(s, this.Font);
            if (node.Image != null) {
                // The image is centred vertically at the left edge. The text starts one
                // text-height plus 5 pixels further right, or 5 pixels in when there is no image.
                node.Image.DrawImage(gr, bounds.Left, bounds.Top + bounds.Height / 2 - node.Image.Height / 2);
                gr.DrawString(s, this.Font, _br, bounds.Left + h.Height + 5, bounds.Top + bounds.Height / 2 - h.Height / 2);
            } else {
                gr.DrawString(s, this.Font, _br, bounds.Left + 5, bounds.Top + bounds.Height / 2 - h.Height / 2);
            }
        }

        ///Variables and minor categories are draggable.
        private bool DraggableNode(DisplayTreeNode node) {
            return (node.Category == DisplayNodeType.Variable
                || node.Category == DisplayNodeType.MinorCategory);
        }

        ///For drag & drop: Recursive - This method creates the variable(s) the given node represents.
        private void CreateVariables_Rec(DisplayTreeNode node, List<VariableItem> lst) {
            // Variables give one item each, carrying the node's rule. Every other node gives the
            // variables of all its descendants, so dragging a minor category yields all of its
            // variables.
            if (node.Category == DisplayNodeType.Variable) {
                var item = VariableItem.Create(this._table.Project.Engine, this._table, node.FullName, node.Decimals);
                if (item != null) {
                    item.Rule = node.Rule;
                    lst.Add(item);
                }
            } else {
                foreach (DisplayTreeNode child in node.Children) {
                    this.CreateVariables_Rec(child, lst);
                }
            }
        }

        private void lb_entries_MouseDown(object sender, MouseEventArgs e) {
            if (this.lb_entries.SelectedIndex < 0 || this._fullselected == null || this._fullselected.Children.Count <= this.lb_entries.SelectedIndex
                || !this.DraggableNode(this._fullselected.Children[this.lb_entries.SelectedIndex])) { return; }
            List<VariableItem> lst = new List<VariableItem>();
            DisplayTreeNode dragnode = this._fullselected.Children[this.lb_entries.SelectedIndex];
            this.CreateVariables_Rec(dragnode, lst);
            if (lst.Count > 0) {
                // A category drag also passes the category's formatted name with the items; a
                // single variable passes null.
                this.DoDragDrop(new VariableItemsArgs(lst, dragnode.Category != DisplayNodeType.Variable ? dragnode.FormattedName : null), DragDropEffects.All);
            }
            // DoDragDrop returns only when the drag ends. A dragged variable is then deselected,
            // because selection in the list otherwise means navigating.
            if (this.lb_entries.SelectedIndex != -1 && this._fullselected.Children[this.lb_entries.SelectedIndex].Category == DisplayNodeType.Variable) {
                this.lb_entries.SelectedIndex = -1;
            }
        }

        ///Updates this.tv_search and this._fullselected when a new node is selected in the explorer-like buttons control above the listbox
        private void pn_buttons_NodeSelected(object sender, TreePosEventArgs e) {
            DisplayTreeNode treePosition = e.TreePosition as DisplayTreeNode;
            if (treePosition == null) { return; }
            SelectItem(treePosition, true);
        }

        private void lb_entries_DragDrop(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))) {
                // A drop that lands on the selected entry counts as a click on it, and any other
                // drop clears the selection.
                Rectangle r = this.lb_entries.GetItemRectangle(this.lb_entries.SelectedIndex);
                Point p = this.lb_entries.PointToClient(new Point(e.X, e.Y));
                if (r.Top <= p.Y && r.Bottom >= p.Y) {
                    this.lb_entries_MouseUp(sender, new MouseEventArgs(MouseButtons.Left, 1, e.X, e.Y, 0));
                } else {
                    this.lb_entries.SelectedIndex = -1;
                }
            }
        }
        
        private void lb_entries_DragEnter(object sender, DragEventArgs e) {
            // Drops are accepted only when something is selected and the data carries variable
            // items.
            e.Effect = (this.lb_entries.SelectedIndex >= 0 && e.Data.GetDataPresent(typeof(VariableItemsArgs)))
                ? DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move
                : DragDropEffects.None;
        }

        ///When drag & drop is over, unselect everything in the listbox because the drag & drop operation created a new selection.
        private void lb_entries_DragLeave(object sender, EventArgs e) {
            this.lb_entries.SelectedIndex = -1;
        }

        private void bt_symbol_Click(object sender, EventArgs e) {
            // The dialog is modal. Each symbol picked is appended to the search text, which runs
            // the search; the handler is unregistered before the dialog is disposed.
            using (InsertSymbolForm isf = new InsertSymbolForm()) {
                isf.InsertSymbol.RegisterProject(this.isf_InsertSymbol);
                isf.ShowDialog();
                isf.InsertSymbol.Unregister(this.isf_InsertSymbol);
            }
        }

        private void isf_InsertSymbol(object sender, StringEventArgs e) {
            this.tb_search.Text += e.Message;
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e) {
            // Keeps the owner-drawn rows at 20 pixels scaled by the current DPI.
            this.lb_entries.ItemHeight = (int)(20f * Constants.DPI.DPIScale);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            // The bold font made in the constructor belongs to this control and is disposed here
            // along with the designer components.
            this._boldfonttv.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the child controls and wires their events: a three-column top row
        /// of search box, symbol button and mode combo box, the breadcrumb panel over the
        /// owner-drawn list, three multi-select tree views and a marquee progress bar, whose
        /// docking and visibility the constructor changes afterwards. The three combo box items set
        /// here are replaced by translated ones when the control loads.
        /// </summary>
        private void InitializeComponent() {
            this.tb_search = new TextBox();
            this.bt_symbol = new Button();
            this.cb_search = new ComboBox();
            this.pb = new ProgressBar();
            this.pn_full = new Panel();
            this.lb_entries = new ListBox();
            this.pn_top = new TableLayoutPanel();
            this.pn_buttons = new ExplorerLikeTreePosition();
            this.tv_searchraw = new TaldeDor.Windows.Controls.TreeView();
            this.tv_fullraw = new TaldeDor.Windows.Controls.TreeView();
            this.tv_search = new TaldeDor.Windows.Controls.TreeView();
            this.pn_full.SuspendLayout();
            this.pn_top.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_search
            // 
            this.tb_search.Dock = DockStyle.Fill;
            this.tb_search.Location = new Point(4, 4);
            this.tb_search.Margin = new Padding(4);
            this.tb_search.Name = "tb_search";
            this.tb_search.Size = new Size(288, 22);
            this.tb_search.TabIndex = 0;
            this.tb_search.TextChanged += new EventHandler(this.tb_search_TextChanged);
            // 
            // bt_symbol
            // 
            this.bt_symbol.Dock = DockStyle.Top;
            this.bt_symbol.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 238);
            this.bt_symbol.Location = new Point(300, 3);
            this.bt_symbol.Margin = new Padding(4, 3, 4, 3);
            this.bt_symbol.Name = "bt_symbol";
            this.bt_symbol.Size = new Size(69, 29);
            this.bt_symbol.TabIndex = 2;
            this.bt_symbol.Text = "Ω";
            this.bt_symbol.UseVisualStyleBackColor = true;
            this.bt_symbol.Click += new EventHandler(this.bt_symbol_Click);
            // 
            // cb_search
            // 
            this.cb_search.Dock = DockStyle.Fill;
            this.cb_search.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_search.FormattingEnabled = true;
            this.cb_search.Items.AddRange(new object[] {
            "Process Units",
            "Variables",
            "Symbols"});
            this.cb_search.Location = new Point(377, 4);
            this.cb_search.Margin = new Padding(4);
            this.cb_search.Name = "cb_search";
            this.cb_search.Size = new Size(171, 24);
            this.cb_search.TabIndex = 1;
            this.cb_search.SelectedIndexChanged += new EventHandler(this.cb_search_SelectedIndexChanged);
            // 
            // pb
            // 
            this.pb.Location = new Point(247, 69);
            this.pb.Margin = new Padding(4);
            this.pb.Name = "pb";
            this.pb.Size = new Size(133, 28);
            this.pb.Style = ProgressBarStyle.Marquee;
            this.pb.TabIndex = 6;
            // 
            // pn_full
            // 
            this.pn_full.Controls.Add(this.lb_entries);
            this.pn_full.Controls.Add(this.pn_buttons);
            this.pn_full.Location = new Point(285, 256);
            this.pn_full.Margin = new Padding(4);
            this.pn_full.Name = "pn_full";
            this.pn_full.Size = new Size(267, 123);
            this.pn_full.TabIndex = 7;
            // 
            // lb_entries
            // 
            this.lb_entries.BorderStyle = BorderStyle.None;
            this.lb_entries.Dock = DockStyle.Fill;
            this.lb_entries.DrawMode = DrawMode.OwnerDrawFixed;
            this.lb_entries.FormattingEnabled = true;
            this.lb_entries.ItemHeight = 20;
            this.lb_entries.Location = new Point(0, 37);
            this.lb_entries.Margin = new Padding(4);
            this.lb_entries.Name = "lb_entries";
            this.lb_entries.Size = new Size(267, 86);
            this.lb_entries.TabIndex = 1;
            this.lb_entries.DrawItem += new DrawItemEventHandler(this.lb_entries_DrawItem);
            this.lb_entries.DragDrop += new DragEventHandler(this.lb_entries_DragDrop);
            this.lb_entries.DragEnter += new DragEventHandler(this.lb_entries_DragEnter);
            this.lb_entries.DragLeave += new EventHandler(this.lb_entries_DragLeave);
            this.lb_entries.MouseDown += new MouseEventHandler(this.lb_entries_MouseDown);
            this.lb_entries.MouseUp += new MouseEventHandler(this.lb_entries_MouseUp);
            // 
            // pn_top
            // 
            this.pn_top.ColumnCount = 3;
            this.pn_top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 53.76344F));
            this.pn_top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 13.97849F));
            this.pn_top.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.25806F));
            this.pn_top.Controls.Add(this.cb_search, 2, 0);
            this.pn_top.Controls.Add(this.tb_search, 0, 0);
            this.pn_top.Controls.Add(this.bt_symbol, 1, 0);
            this.pn_top.Dock = DockStyle.Top;
            this.pn_top.Location = new Point(0, 0);
            this.pn_top.Name = "pn_top";
            this.pn_top.RowCount = 1;
            this.pn_top.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.pn_top.Size = new Size(552, 35);
            this.pn_top.TabIndex = 8;
            // 
            // pn_buttons
            // 
            this.pn_buttons.Dock = DockStyle.Top;
            this.pn_buttons.Location = new Point(0, 0);
            this.pn_buttons.Margin = new Padding(5);
            this.pn_buttons.Name = "pn_buttons";
            this.pn_buttons.Size = new Size(267, 37);
            this.pn_buttons.TabIndex = 2;
            // 
            // tv_searchraw
            // 
            this.tv_searchraw.BorderStyle = BorderStyle.None;
            this.tv_searchraw.Location = new Point(209, 159);
            this.tv_searchraw.Margin = new Padding(4);
            this.tv_searchraw.Name = "tv_searchraw";
            this.tv_searchraw.SelectionBackColor = SystemColors.Highlight;
            this.tv_searchraw.SelectionMode = TreeViewSelectionMode.MultiSelect;
            this.tv_searchraw.ShowLines = false;
            this.tv_searchraw.ShowNodeToolTips = true;
            this.tv_searchraw.ShowPlusMinus = false;
            this.tv_searchraw.ShowRootLines = false;
            this.tv_searchraw.Size = new Size(91, 84);
            this.tv_searchraw.TabIndex = 5;
            this.tv_searchraw.MouseDown += new MouseEventHandler(this.tv_MouseDown);
            // 
            // tv_fullraw
            // 
            this.tv_fullraw.BorderStyle = BorderStyle.None;
            this.tv_fullraw.Location = new Point(21, 159);
            this.tv_fullraw.Margin = new Padding(4);
            this.tv_fullraw.Name = "tv_fullraw";
            this.tv_fullraw.SelectionBackColor = SystemColors.Highlight;
            this.tv_fullraw.SelectionMode = TreeViewSelectionMode.MultiSelect;
            this.tv_fullraw.ShowLines = false;
            this.tv_fullraw.ShowPlusMinus = false;
            this.tv_fullraw.ShowRootLines = false;
            this.tv_fullraw.Size = new Size(91, 84);
            this.tv_fullraw.TabIndex = 4;
            this.tv_fullraw.MouseDown += new MouseEventHandler(this.tv_MouseDown);
            // 
            // tv_search
            // 
            this.tv_search.BorderStyle = BorderStyle.None;
            this.tv_search.Location = new Point(90, 316);
            this.tv_search.Margin = new Padding(4);
            this.tv_search.Name = "tv_search";
            this.tv_search.SelectionBackColor = SystemColors.Highlight;
            this.tv_search.SelectionMode = TreeViewSelectionMode.MultiSelect;
            this.tv_search.ShowLines = false;
            this.tv_search.ShowPlusMinus = false;
            this.tv_search.ShowRootLines = false;
            this.tv_search.Size = new Size(91, 84);
            this.tv_search.TabIndex = 2;
            this.tv_search.MouseDown += new MouseEventHandler(this.tv_MouseDown);
            // 
            // OutputSetupTree
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.pn_full);
            this.Controls.Add(this.tv_searchraw);
            this.Controls.Add(this.tv_fullraw);
            this.Controls.Add(this.tv_search);
            this.Controls.Add(this.pb);
            this.Controls.Add(this.pn_top);
            this.Margin = new Padding(4);
            this.Name = "OutputSetupTree";
            this.Size = new Size(552, 492);
            this.Load += new EventHandler(this.OutputSetupTree_Load);
            this.pn_full.ResumeLayout(false);
            this.pn_top.ResumeLayout(false);
            this.pn_top.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
