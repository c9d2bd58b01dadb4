/*
 * Singleton unit column for the parameter table. It displays and edits the parameter's
 * CurrentUnit, which forwards to the owning Parameter, so a selection changes the unit the other
 * columns convert into. The sentinel "!!SystemDefault!!" stands for the converter's current unit
 * for the native unit.
 */
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using UnitConversion = Sumo.Support.DataManipulation.Constants.UnitConversion;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class UnitDescriptor : DescriptorBase<TableViewParameter> {
        public static readonly UnitDescriptor Instance = new UnitDescriptor();

        private UnitDescriptor() {
            // ShowComboBox belongs to the shared instance, so turning it off makes every parameter
            // table show this column as plain text.
            ColumnWidth = 80;
            ShowComboBox = true;
        }

        public bool ShowComboBox { get; set; }
        public override string Title => "@TR_TABLEVIEW_HEADER_UNIT";

        public override ColumnType ColumnType {
            get {
                
                if (!ShowComboBox) {
                    return Interfaces.ColumnType.Text;
                }

                return Interfaces.ColumnType.ComboBox;
            }
        }

        public override bool Editable => false;

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            string val;
            // An explicit unit is shown directly, while the sentinel is resolved through the
            // converter. Either result is then passed through RemoveUnknown.
            if(parameter.CurrentUnit != "!!SystemDefault!!") {
                val = UnitConversion.RemoveUnknown(parameter.CurrentUnit);
            } else {
                val = UnitConversion.RemoveUnknown(conv.GetCurrentUnitForInCodeUnit(parameter.NativeUnit));
            }
            // Units without a translation entry are shown as they are.
            return LanguageSupport.Instance().TranslateEntryWithDefault(val, val);
                    
        }

        public override string CopyTitle() {
            return "Copy unit";
        }

        /// <summary>
        /// The copied text equals the displayed, translated unit.
        /// </summary>
        public override string GetCopyContent(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            return GetStringValue(parameter, format, conv);
        }

        public override List<string> GetComboBox(TableViewParameter parameter, IUnitConverter conv)
        {
            List<string> items = new List<string>();
            foreach (string unit in conv.GetAvailableConversions(parameter.NativeUnit)) {
                items.Add(LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit));
            }
            // The system-default entry goes first, but only when there is more than one
            // conversion. Two units give three items, one unit gives a single item.
            if (items.Count > 1) {
                items.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            }
            return items;
        }

        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value) {
            // Selections arrive as translated text. The default entry maps back to the sentinel,
            // and any other text is matched by translating each available unit again.
            if(value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT")) {
                parameter.CurrentUnit = "!!SystemDefault!!";
            } else {
                foreach (string unit in conv.GetAvailableConversions(parameter.NativeUnit))
                {
                   if(LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit) == value) {
                        parameter.CurrentUnit = unit;
                        break;
                   }
                }
            }

            // UnitChanged is returned even when the text matched no unit, in which case
            // CurrentUnit keeps its previous value.
            return SetEvent.UnitChanged;
        }
    }
}
