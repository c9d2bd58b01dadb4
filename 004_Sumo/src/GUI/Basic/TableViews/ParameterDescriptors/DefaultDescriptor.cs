/*
 * Singleton read-only column that shows a parameter's default value. The value is formatted in the
 * parameter's current unit, except that dimension rules show a plain integer. Sorting always uses
 * the converted number.
 */
using System;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class DefaultDescriptor : DescriptorBase<TableViewParameter> {
        public static readonly DefaultDescriptor Instance = new DefaultDescriptor();

        private DefaultDescriptor() {
            ColumnWidth = 100;
        }

        public override string Title {
            get {
                return "@TR_TABLEVIEW_HEADER_DEFAULT";
            }
        }

        public override bool CustomSort {
            get {
                return true;
            }
        }



        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            // Rule is lower-cased when the view is built, so these lowercase checks match
            // regardless of the source casing. Dimension defaults skip unit conversion and are
            // truncated to int. With "plusone", a Default of 4.7 shows as "3".
            if (parameter.Rule.Contains("dimension")) {
                if (parameter.Rule.Contains("plusone")) {
                    return ((int)parameter.Default - 1).ToString();
                } else {
                    return ((int)parameter.Default).ToString();
                }
            }
            // Every other default is converted from the native unit to the current unit and then
            // formatted. A conversion failure shows a translated message naming both units.
            try {
                var val = conv.FromNative(parameter.Default, parameter.CurrentUnit, parameter.NativeUnit);
                return format.Format(val);
            } catch(Exception) {
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", DConv.ToSafeString(parameter.NativeUnit), DConv.ToSafeString(parameter.CurrentUnit));
            }
        }

        /// <summary>
        /// The dimension adjustment is not applied here, and a failed conversion sorts as 0.0.
        /// </summary>
        public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv) {
            try {
                return (IComparable)conv.FromNative(parameter.Default, parameter.CurrentUnit, parameter.NativeUnit);
            } catch (System.Exception) {
                return 0.0;
            }
        }
    }
}
