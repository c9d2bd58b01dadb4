/*
 * Table view over ArrayRow rows that can also report the width its visible columns take up.
 */
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.TableViews.ArrayDescriptors;

using Sumo.GUI.Basic.TableViews.Interfaces;

namespace Sumo.GUI.Basic.TableViews
{
    internal class SumoFinalArrayTable : SumoTableView<ArrayRow>
    {
        public SumoFinalArrayTable()
            : base(null)
        { }

        /// <summary>
        /// Sums only the visible columns of the base grid and adds 3; visible widths 100 and 60
        /// give 163, and a grid with no visible columns gives 3.
        /// </summary>
        public int CalculatedWidth
        {
            get
            {
                var width = 0;
                foreach (DataGridViewColumn c in dgv.Columns)
                    if (c.Visible)
                        width += c.Width;
                return width + 3;
            }
        }
    }
}
