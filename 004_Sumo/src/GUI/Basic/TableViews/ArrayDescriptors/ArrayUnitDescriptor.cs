/*
 * Provides the unit column of array tables: it shows the row's selected unit, translated, and
 * offers a drop-down of the units its native unit can convert to. The "!!SystemDefault!!" marker
 * in CurrentUnit stands for whichever unit the converter currently maps the native unit to, and it
 * is resolved only when needed. Picking an entry writes CurrentUnit, which the value and default
 * columns then convert through.
 */
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using UnitConversion = Sumo.Support.DataManipulation.Constants.UnitConversion;
using System.Collections.Generic;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal class ArrayUnitDescriptor : DescriptorBase<ArrayRow>
    {
        private ArrayUnitDescriptor() : base() { ColumnWidth = 80; ShowComboBox = true; }

        /// <summary>
        /// ShowComboBox belongs to the single shared Instance, so changing it switches every table
        /// that uses this column between a drop-down and plain text.
        /// </summary>
        public bool ShowComboBox { get; set; }

        public override string Title { get { return "@TR_TABLEVIEW_HEADER_UNIT"; } }
        public override ColumnType ColumnType
        {
            get
            {
                if (!ShowComboBox)
                    return ColumnType.Text;
                return ColumnType.ComboBox;
            }
        }

        public override bool Editable { get { return false; } }

        public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
        {
            // With the marker set, the converter's current unit for the native unit is shown.
            // RemoveUnknown is applied before translation, and a unit name with no translation
            // falls back to itself.
            var unit = UnitConversion.RemoveUnknown(parameter.CurrentUnit == "!!SystemDefault!!" ? conv.GetCurrentUnitForInCodeUnit(parameter.NativeUnit) : parameter.CurrentUnit);
            return LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit);
        }

        public override List<string> GetComboBox(ArrayRow parameter, IUnitConverter conv)
        {
            var ret = new List<string>();
            foreach (var s in conv.GetAvailableConversions(parameter.NativeUnit))
                ret.Add(LanguageSupport.Instance().TranslateEntryWithDefault(s, s));
            // The system-default entry is offered only when there is a real choice, that is, at
            // least two convertible units.
            if (ret.Count > 1)
                ret.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            return ret;
        }

        public override SetEvent SetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv, string value)
        {
            // Choosing system default stores the "!!SystemDefault!!"
            // marker the other columns compare against.
            if (value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"))
                parameter.CurrentUnit = "!!SystemDefault!!";
            else
                foreach (var s in conv.GetAvailableConversions(parameter.NativeUnit))
                    if (LanguageSupport.Instance().TranslateEntryWithDefault(s, s) == value)
                    {
                        // Matching is by translated display text, so the first unit whose
                        // translation equals the chosen text wins.
                        parameter.CurrentUnit = s;
                        break;
                    }

            return SetEvent.UnitChanged;
        }

        public static readonly ArrayUnitDescriptor Instance = new ArrayUnitDescriptor();
    }
}
