/*
 * One table cell holding either a number or a string, tagged with its type. NumOfTypes means "no
 * data".
 */
using System;
using Sumo.Engine;
namespace Sumo.GUI.Basic.TableViews.OutputDescriptors {
    class OutputCell {
        public double Value { get; set; }
        public String StringValue { get; set; }
        public CType_e Type { get; set; }

        /// <summary>
        /// The defaults describe an empty cell: Value NaN, an empty string and type NumOfTypes,
        /// which IsError does not count as an error.
        /// </summary>
        public OutputCell() {
            Value = double.NaN;
            StringValue = "";
            Type = CType_e.NumOfTypes;
        }

        /// <summary>
        /// A BOOL cell is an error unless Value is exactly 0 or 1, so 0.5 counts as an error.
        /// Numeric types are errors on NaN or on either infinity.
        /// </summary>
        public bool IsError() {
            switch(Type) {
                case CType_e.NumOfTypes:
                    return false;
                case CType_e.BOOL:
                    return (this.Value != 0 && this.Value != 1);
                case CType_e.STRING:
                    return false;
                default:
                    return double.IsNaN(this.Value) || double.IsInfinity(this.Value);
            }
        }
    }
}
