using System;
using System.Drawing;
using Sumo.GUI.Charts.Barcharts;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Charts
{
    /// <summary>
    /// Interface for legend rows, for easier drawing/clicking of multiple charts
    /// </summary>
    interface ILegendRow
    {
        /// <summary>
        /// Conversion used to show this row's values in the current unit.
        /// </summary>
        UnitConverter.Conversion UnitConversion { get; }
        String FormattedName { get; }
        bool Visible { get; }
        /// <summary>
        /// Draws the row's line or marker sample inside the given rectangle.
        /// </summary>
        void DrawStyle(Graphics gr, float x, float y, float w, float h);

        RectangleF LegendPosition { get; set; }
        /// <summary>
        /// Area of the visibility checkbox, stored so clicks on the legend can be hit-tested.
        /// </summary>
        RectangleF LegendCheckbox { get; set; }


    }
}
