/*
 * Declares a variable tree node with parent, children, variable, names and leaf count, comparable
 * for sorting, and a GUI variant that adds a bound TreeNode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Engine;

namespace Sumo.GUI.Basic.VariableTrees
{
    internal interface IVariableNode : IComparable
    {
        List<VariableNode> Children { get; }
        IVariableNode Parent { get; set; }
        Variable Variable { get; set; }

        String Name { get; set; }
        String FullName { get; set; }
        int Leafs { get; set; }
    }

    interface IVariableNodeGUI : IVariableNode
    {
        TreeNode TreeNode { get; set; }
    }
}
