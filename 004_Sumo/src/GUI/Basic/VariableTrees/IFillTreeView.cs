/*
 * Finds TreeNode entries by key and adds a node by key and text.
 */
using System.Windows.Forms;

namespace Sumo.GUI.Basic.VariableTrees
{
    interface IFillTreeView
    {
        TreeNode[] Find(string key, bool searchAllChildren);

        TreeNode Add(string key, string text);
    }
}
