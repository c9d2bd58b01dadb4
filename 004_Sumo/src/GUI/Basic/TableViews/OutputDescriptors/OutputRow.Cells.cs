using System.Collections.Generic;
using Sumo.Engine;
using Sumo.GUI.Charts.Tables;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors {
    /// <summary>
    /// Stores all the cells of one row
    /// </summary>
    class OutputRow {
        /// <summary>
        /// Keyed by column descriptor, so a row holds at most one cell per column.
        /// </summary>
        public Dictionary<ColumnDescriptor,OutputCell> Cells { get; private set; }

        #region Public fields

        /// <summary>
        /// The native unit of the row
        /// </summary>
        public string NativeUnit { get; set; }

        /// <summary>
        /// The current unit of the row
        /// </summary>
        public string CurrentUnit { get; set; }

        /// <summary>
        /// The variable this row represents
        /// </summary>
        public VariableItem Variable { get; set; }

        /// <summary>
        /// The internal name of the row, if it has one
        /// </summary>
        public string FormattedName { get; set; }

        #endregion Public fields

        #region Public functions

        public float TransposedWidth { get; set; }

        /// <summary>
        /// Decimals come from the variable; the units start unknown and follow the system default
        /// until changed.
        /// </summary>
        public OutputRow(VariableItem var) {
            Cells = new Dictionary<ColumnDescriptor, OutputCell>();
            Variable = var;
            this.Formatter = new DecimalFormatter(var.PreferredDecimals);
            this.NativeUnit = "?";
            this.CurrentUnit = "!!SystemDefault!!";
            this.Coloring = null;
            // Default width used when the table is drawn transposed.
            this.TransposedWidth = 100;
        }

        /// <summary>
        /// Used for rows with no variable; SymbolDescriptor then shows FormattedName or "N/A".
        /// </summary>
        public OutputRow() {
            Cells = new Dictionary<ColumnDescriptor, OutputCell>();
            this.Formatter = new DecimalFormatter(0);
            this.NativeUnit = "?";
            this.CurrentUnit = "!!SystemDefault!!";
            this.Coloring = null;
            this.TransposedWidth = 100;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the formatter for these cells
        /// </summary>
        public IFormatter Formatter { get; set; }

        public float StartY { get; set; }
        public float EndY { get; set; }
        public CellColorConfig Coloring { get; set; }

        #endregion Properties

        #endregion Public functions
    }
}
