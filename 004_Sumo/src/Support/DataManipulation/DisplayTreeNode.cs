using System.Collections.Generic;
using System.Linq;
using Sumo.GUI.Basic.Buttons;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// One node of a DisplayParameterTree: a category, unit, port, table or variable. Variables
    /// carry the engine's full name, their symbol, the preferred decimals and the rule of the
    /// process code row they came from.
    /// </summary>
    class DisplayTreeNode : ITreePosition
    {
        public DisplayTreeNode()
        {
            Children = new List<DisplayTreeNode>();
            Alive = true;
            Category = DisplayNodeType.MinorCategory;
            FormattedName = "";
            FullName = "";
            Symbol = "";
            Rule = "";
            Decimals = 3;
        }

        /// <summary>
        /// Cleared by the tree filters for nodes that do not match the current search.
        /// </summary>
        public bool Alive { get; set; }

        public DisplayNodeType Category { get; set; }

        public List<DisplayTreeNode> Children { get; private set; }

        public DisplayTreeNode Parent { get; set; }

        public int Decimals { get; set; }

        /// <summary>
        /// The human-readable name shown in trees, lists and pop-ups.
        /// </summary>
        public string FormattedName { get; set; }

        /// <summary>
        /// The engine name of a variable (e.g. Sumo__Plant__U1__T), or the namespace of a group.
        /// </summary>
        public string FullName { get; set; }

        public string Symbol { get; set; }

        public string Rule { get; set; }

        public IImageWrapper Image { get; set; }

        /// <summary>
        /// The plant object behind the node (ProcUnit, Connector), or null.
        /// </summary>
        public object Tag { get; set; }

        public string GetText()
        {
            return string.IsNullOrWhiteSpace(FormattedName) ? FullName : FormattedName;
        }

        public List<ITreePosition> GetChildren()
        {
            return Children.Cast<ITreePosition>().ToList();
        }

        public ITreePosition GetParent()
        {
            return Parent;
        }

        public IImageWrapper GetImage()
        {
            return Image;
        }

        public override string ToString()
        {
            return GetText();
        }
    }
}
