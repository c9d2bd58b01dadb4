using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeDor.Windows.Controls
{
    /// <summary>
    /// A TreeView in which several nodes can be selected: a click selects one node, Ctrl+click
    /// toggles a node, Shift+click adds the visible nodes between the last clicked node and this
    /// one. The SelectionMode limits which nodes may be selected together. Selected nodes are
    /// painted with SelectionBackColor.
    /// </summary>
    class TreeView : System.Windows.Forms.TreeView
    {
        private TreeNode _anchor;

        public TreeView()
        {
            SelectedNodes = new SelectedNodeCollection(this);
            SelectionMode = TreeViewSelectionMode.SingleSelect;
            SelectionBackColor = SystemColors.Highlight;
        }

        public TreeViewSelectionMode SelectionMode { get; set; }

        public Color SelectionBackColor { get; set; }

        public SelectedNodeCollection SelectedNodes { get; private set; }

        /// <summary>
        /// The selection is updated before the MouseDown event is raised, so handlers see it.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            TreeNode node = GetNodeAt(e.X, e.Y);
            // Only a left click changes the selection; other buttons keep it.
            if (node != null && e.Button == MouseButtons.Left)
                ClickNode(node, ModifierKeys);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The base single selection is left empty; the highlight is drawn by this control.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            // Cancelling every base selection keeps SelectedNode unchanged and its highlight off,
            // so arrow keys are handled in OnKeyDown from the anchor.
            e.Cancel = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Arrows move from the last clicked or Ctrl-toggled node, since the base SelectedNode
            // never changes.
            TreeNode current = _anchor;
            if (current == null)
                return;
            TreeNode next = null;
            if (e.KeyCode == Keys.Down) next = current.NextVisibleNode;
            else if (e.KeyCode == Keys.Up) next = current.PrevVisibleNode;
            if (next == null)
                return;
            ClickNode(next, e.Modifiers);
            next.EnsureVisible();
            e.Handled = true;
        }

        internal void ClickNode(TreeNode node, Keys modifiers)
        {
            // In SingleSelect, Ctrl and Shift act as a plain click.
            bool multi = SelectionMode != TreeViewSelectionMode.SingleSelect;
            if (multi && (modifiers & Keys.Control) == Keys.Control)
            {
                if (SelectedNodes.Contains(node))
                    SelectedNodes.Remove(node);
                else
                    SelectedNodes.Add(node);
                _anchor = node;
            }
            else if (multi && (modifiers & Keys.Shift) == Keys.Shift && _anchor != null && _anchor.TreeView == this)
            {
                // The range runs top to bottom by screen position, whichever end was clicked
                // first. The anchor stays put for the next Shift+click.
                TreeNode first = _anchor.Bounds.Top <= node.Bounds.Top ? _anchor : node;
                TreeNode last = first == _anchor ? node : _anchor;
                SelectedNodes.Clear();
                for (TreeNode n = first; n != null; n = n.NextVisibleNode)
                {
                    // Add skips nodes that SelectionMode does not allow, so the range may have
                    // gaps.
                    SelectedNodes.Add(n);
                    if (n == last) break;
                }
            }
            else
            {
                SelectedNodes.Clear();
                SelectedNodes.Add(node);
                _anchor = node;
            }
        }

        /// <summary>
        /// Whether the node may join the nodes already selected under the current SelectionMode.
        /// </summary>
        internal bool Allowed(TreeNode node)
        {
            if (SelectedNodes.Count == 0)
                return true;
            // Only the first selected node is compared; modes not listed allow any node.
            TreeNode other = SelectedNodes[0];
            switch (SelectionMode)
            {
                case TreeViewSelectionMode.SingleSelect:
                    return false;
                case TreeViewSelectionMode.MultiSelectSameRootBranch:
                    return Root(node) == Root(other);
                case TreeViewSelectionMode.MultiSelectSameLevel:
                    return node.Level == other.Level;
                case TreeViewSelectionMode.MultiSelectSameLevelAndRootBranch:
                    return node.Level == other.Level && Root(node) == Root(other);
                case TreeViewSelectionMode.MultiSelectSameParent:
                    return node.Parent == other.Parent;
            }
            return true;
        }

        private static TreeNode Root(TreeNode node)
        {
            while (node.Parent != null)
                node = node.Parent;
            return node;
        }

        internal void Highlight(TreeNode node, bool selected)
        {
            // Deselected nodes take the control's colours, so a node's own BackColor or ForeColor
            // is lost.
            node.BackColor = selected ? SelectionBackColor : BackColor;
            node.ForeColor = selected ? SystemColors.HighlightText : ForeColor;
        }

        /// <summary>
        /// The selected nodes; adding or removing a node repaints it.
        /// </summary>
        public class SelectedNodeCollection : Collection<TreeNode>
        {
            private TreeView _owner;

            public SelectedNodeCollection(TreeView owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, TreeNode item)
            {
                // Null, duplicate and disallowed nodes are dropped silently, so Add does not
                // always add.
                if (item == null || Contains(item) || !_owner.Allowed(item))
                    return;
                base.InsertItem(index, item);
                _owner.Highlight(item, true);
            }

            protected override void SetItem(int index, TreeNode item)
            {
                _owner.Highlight(this[index], false);
                base.SetItem(index, item);
                _owner.Highlight(item, true);
            }

            protected override void RemoveItem(int index)
            {
                _owner.Highlight(this[index], false);
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                // Highlights are removed before the items go, while they can still be enumerated.
                foreach (TreeNode node in this)
                    _owner.Highlight(node, false);
                base.ClearItems();
            }
        }
    }
}
