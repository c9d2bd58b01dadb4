/*
 * Per-unit Sankey arrow data: incoming and outgoing widths, direction and position.
 */
using System.Linq;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.SankeyCharts {
    class SankeyProcUnitData {

        public const float _minWidth = 1.0f;

        public double WidthIn { get; set; }
        public double WidthOut { get; set; }
        public Vector2D ArrowDir { get; set; }

        /// <summary>
        /// Passes _minWidth and both widths, cast to float, to DConv.Max.
        /// </summary>
        public float ArrowWidth { get { return DConv.Max(_minWidth, (float)WidthIn, (float)WidthOut); } }
        public Vector2D ArrowPos { get; set; }
    }
}
