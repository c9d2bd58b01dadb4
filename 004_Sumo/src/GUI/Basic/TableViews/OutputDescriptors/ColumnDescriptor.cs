/*
 * Describes one data column of the output table and turns each row's cell for that column into a
 * colour, a display string or a sort key. A row stores its cells in a dictionary keyed by the
 * descriptor instance itself, so every lookup here uses this as the key. Each method branches on
 * the cell's type. Numeric values are converted from the row's native unit to its current unit
 * before they are coloured, formatted or compared. A failed conversion never propagates: colour
 * falls back to transparent, text to a translated error message, and sorting to 0.0.
 */
using System.Drawing;
using Sumo.Engine;
using Sumo.GUI.Charts.Tables;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors {
    class ColumnDescriptor : DescriptorBase<OutputRow> {
        public override bool Formatable {
            get {
                return true;
            }
        }

        public override string Title {
            get {
                return _title;
            }
        }

        public override bool CustomSort {
            get {
                return true;
            }
        }

        /// <summary>
        /// ColumnIndex and ArrayIndex are stored by the constructor but are not read by any member
        /// of this class.
        /// </summary>
        public int ColumnIndex { get; set; }
        public int ArrayIndex { get; set; }
        public VariableItem Reference { get; set; }

        private string _title = "";

        public ColumnDescriptor(string title, VariableItem reference, int index, int arrayindex) {
            _title = title;
            Reference = reference;
            ColumnIndex = index;
            ArrayIndex = arrayindex;
        }

        /// <summary>
        /// A row with no Coloring is always transparent. Colouring uses
        /// UnitConverter.MasterInstance rather than a converter passed in, so it follows the master
        /// converter's unit settings.
        /// </summary>
        public Color GetColor(OutputRow parameter) {
            if (parameter.Coloring == null) {
                return SumoSettings.CommonColors.Col_Transparent;
            }
            // Precondition: the row must hold a cell keyed by this descriptor, otherwise the
            // dictionary lookup throws.
            switch (parameter.Cells[this].Type) {
                case CType_e.STRING:
                    return SumoSettings.CommonColors.Col_Transparent;

                case CType_e.BOOL:
                    // A BOOL cell maps exactly 0 to colour index 0 and any other value, such as 2
                    // or NaN, to index 1.
                    if (parameter.Cells[this].Value == 0) {
                        return parameter.Coloring.GetColor(0);
                    } else {
                        return parameter.Coloring.GetColor(1);
                    }
                case CType_e.NumOfTypes:
                    return SumoSettings.CommonColors.Col_Transparent;
                default:
                    if (double.IsNaN(parameter.Cells[this].Value)) {
                        return SumoSettings.CommonColors.Col_Transparent;
                    } else {
                        try {
                            var val = UnitConverter.MasterInstance.FromNative(parameter.Cells[this].Value, parameter.CurrentUnit, parameter.NativeUnit);
                            return parameter.Coloring.GetColor(val);
                        } catch (System.Exception) {
                            return SumoSettings.CommonColors.Col_Transparent;
                        }
                    }

            }
        }

        /// <summary>
        /// Strings are returned as stored. Booleans become translated true or false text,
        /// NumOfTypes cells become empty, and NaN becomes the literal "NaN". Numbers are converted
        /// and then formatted, and a conversion failure yields a translated message naming the
        /// native unit and the current unit.
        /// </summary>
        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv) {
            switch (parameter.Cells[this].Type) {
                case CType_e.STRING:
                    return parameter.Cells[this].StringValue;
                case CType_e.BOOL:
                    if (parameter.Cells[this].Value == 0) {
                        return LanguageSupport.Instance().Translate("TR_GUI_GENERAL_FALSE");
                    } else {
                        return LanguageSupport.Instance().Translate("TR_GUI_GENERAL_TRUE");
                    }
                case CType_e.NumOfTypes:
                    return "";
                default:
                    if (double.IsNaN(parameter.Cells[this].Value)) {
                        return "NaN";
                    } else {
                        try {
                            var val = conv.FromNative(parameter.Cells[this].Value, parameter.CurrentUnit, parameter.NativeUnit);
                            return format.Format(val);
                        } catch (System.Exception) {
                            return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", DConv.ToSafeString(parameter.NativeUnit), DConv.ToSafeString(parameter.CurrentUnit));
                        }
                    }
            }
        }
        /// <summary>
        /// Converts the raw Value whatever the cell type is, so string and boolean cells sort by
        /// their numeric field. If the conversion throws, the cell sorts as 0.0.
        /// </summary>
        public override System.IComparable GetSortingValue(OutputRow parameter, IUnitConverter conv) {
            try {
                return (System.IComparable)conv.FromNative(parameter.Cells[this].Value, parameter.CurrentUnit, parameter.NativeUnit);
            } catch (System.Exception) {
                return 0.0;
            }
        }

        /// <summary>
        /// Changing the title also changes ToString, since both read _title.
        /// </summary>
        public void SetTitle(string title) {
            _title = title;
        }

        public override int AutoSizeColumnMinWidth {
            get {
                return 20;
            }
        }

        public override string ToString() {
            return _title;
        }

        /// <summary>
        /// StartX and EndX are plain storage and nothing in this class reads them.
        /// </summary>
        public float StartX { get; set; }
        public float EndX { get; set; }
    }
}
