/*
 * Singleton check-box column that edits a parameter's AOST flag. The column shows the flag as its
 * bool text and parses the box's text back when it changes. Highlighting and error marking come
 * from the parameter's value and error state, not from the flag.
 */
using System.Text;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class AOSTDescriptor : DescriptorBase<TableViewParameter> {
        public static readonly AOSTDescriptor Instance = new AOSTDescriptor();

        private AOSTDescriptor() {
            ColumnWidth = 20;
        }


        private static StringBuilder _sb = new StringBuilder();

        public override string Title {
            get {
                return "@TR_TABLEVIEW_HEADER_AOST";
            }
        }

        public override bool Editable {
            get {
                return true;
            }
        }

        public override bool Formatable {
            get {
                return false;
            }
        }

        public override bool CustomSort {
            get {
                return false;
            }
        }

        public override ColumnType ColumnType {
            get {
                return Interfaces.ColumnType.CheckBox;
            }
        }

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            return parameter.AOST.ToString();
        }

        /// <summary>
        /// Succeed is reported only when the parsed flag differs from the stored one. Setting the
        /// same value returns Failed, and the parameter stays untouched.
        /// </summary>
        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value) {
            var val = SumoConverter.ToBool(value);
            if (val != parameter.AOST) {
                parameter.AOST = val;
                return SetEvent.Succeed;
            }

            return SetEvent.Failed;
        }

        /// <summary>
        /// For arrays, a row is highlighted if any element differs from the scalar Default. With
        /// Default 0, [0, 2] highlights and [0, 0] does not. A NaN element always counts as
        /// different.
        /// </summary>
        public override bool Highlighted(TableViewParameter parameter) {
            if (parameter.IsArray) {
                foreach (var val in parameter.ArrayValues) {
                    if (val != parameter.Default)
                        return true;
                }
                return false;
            }

            // A non-array row compares the current Value with Default.
            return parameter.Default != parameter.Value;
        }

        public override bool Errorous(TableViewParameter parameter) {
            return parameter.Errorous;
        }

        public override bool Extendable(TableViewParameter parameter) {
            return false;
        }

        public override string GetToolTip(TableViewParameter parameter) {
            return LanguageSupport.Instance().Translate("@TR_TABLEVIEW_TOOLTIP_AOST");
        }
    }
}
