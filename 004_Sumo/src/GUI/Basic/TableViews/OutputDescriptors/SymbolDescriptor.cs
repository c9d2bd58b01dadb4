/*
 * Singleton descriptor for the output table's identifying column, which shows each row's name and
 * gives the variable's symbol as its tooltip.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using System;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors {
    class SymbolDescriptor : DescriptorBase<OutputRow> {
        private SymbolDescriptor() {
        }

        public static SymbolDescriptor Instance = new SymbolDescriptor();

        /// <summary>
        /// Only the header key follows the identifier setting. The cell text below does not change
        /// with it.
        /// </summary>
        public override string Title {
            get {
                if (SumoSettings.GUISettings.VariableIdentifier == SumoSettings.VarIdentifier_e.Symbol) {
                    return "@TR_TABLEVIEW_HEADER_SYMBOL";
                } else {
                    return "@TR_TABLEVIEW_HEADER_NAME";
                }
            }
        }
        /// <summary>
        /// Fallback order: the row's own FormattedName if it is non-empty, then the variable's
        /// FormattedName, and "N/A" when the row has no variable.
        /// </summary>
        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv) {
            if (!string.IsNullOrEmpty(parameter.FormattedName))
                return parameter.FormattedName;
            if (parameter.Variable != null)
                return parameter.Variable.FormattedName;
            return "N/A";
        }
        public override int AutoSizeColumnMinWidth {
            get {
                return 20;
            }
        }
        public override string GetToolTip(OutputRow parameter) {
            if (parameter.Variable == null) {
                return String.Empty;
            }
            return parameter.Variable.Symbol;
        }
    }
}
