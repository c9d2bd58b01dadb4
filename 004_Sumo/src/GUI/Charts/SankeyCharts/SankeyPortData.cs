/*
 * Per-port Sankey data: arrow direction, width, the original and the generated connector, and a
 * sort key.
 */
using System;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Plants;

namespace Sumo.GUI.Charts.SankeyCharts {
    class SankeyPortData : IComparable {
        public Vector2D ArrowDir { get; set; }
        public float CompareValue { get; set; }
        public float Width { get; set; }
        public Connector Port { get; set; }
        public Connector GeneratedPort { get; set; }

        /// <summary>
        /// Orders by CompareValue, so sorting these arranges ports by it; obj must be another
        /// SankeyPortData.
        /// </summary>
        public int CompareTo(object obj) {
            return this.CompareValue.CompareTo((obj as SankeyPortData).CompareValue);
        }
    }
}
