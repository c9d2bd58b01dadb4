/*
 * Singleton unit column for the output table. It displays the row's current unit and offers a
 * combo box of the conversions available for the row's native unit. A selection is written back to
 * the row's CurrentUnit, which the value columns then use when they convert. The sentinel
 * "!!SystemDefault!!" means "use whatever unit the converter currently maps the native unit to".
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using UnitConversion = Sumo.Support.DataManipulation.Constants.UnitConversion;

namespace Sumo.GUI.Basic.TableViews.OutputDescriptors
{
    class UnitDescriptor : DescriptorBase<OutputRow>
    {
        public static readonly UnitDescriptor Instance = new UnitDescriptor();

        private UnitDescriptor()
        {
            // Because the instance is shared, changing ShowComboBox affects every table that uses
            // this descriptor.
            ColumnWidth = 80;
            ShowComboBox = true;
        }

        public bool ShowComboBox { get; set; }
        public override string Title => "@TR_TABLEVIEW_HEADER_UNIT";

        /// <summary>
        /// Use a combo box when ShowComboBox is set
        /// </summary>
        public override ColumnType ColumnType
        {
            get
            {
                if (!ShowComboBox)
                    return Interfaces.ColumnType.Text;

                return Interfaces.ColumnType.ComboBox;
            }
        }

        public override bool Editable => false;

        /// <summary>
        /// Prettify unit for GUI
        /// </summary>
        public override string GetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv)
        {
            string val;
            // An explicit unit is shown directly. The sentinel is resolved through the converter,
            // so the text follows the converter's settings.
            if (parameter.CurrentUnit != "!!SystemDefault!!")
            {
                val = UnitConversion.RemoveUnknown(parameter.CurrentUnit);
            }
            else
            {
                val = UnitConversion.RemoveUnknown(conv.GetCurrentUnitForInCodeUnit(parameter.NativeUnit));
            }
            // The unit string serves both as the translation key and as its fallback, so units
            // without a translation are shown unchanged.
            return LanguageSupport.Instance().TranslateEntryWithDefault(val, val);
        }

        /// <summary>
        /// Get available conversions and always add default alternative in the beginning
        /// </summary>
        public override List<string> GetComboBox(OutputRow parameter, IUnitConverter conv)
        {
            List<string> items = new List<string>();
            foreach (String unit in conv.GetAvailableConversions(parameter.NativeUnit))
            {
                items.Add(LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit));
            }
            // The system-default entry is added only when there is a real choice. Three
            // conversions give four items with the default at index 0, while a single conversion
            // gives one item and no default entry.
            if (items.Count > 1)
            {
                items.Insert(0, LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"));
            }
            return items;
        }

        /// <summary>
        /// Set value should always be succesful
        /// </summary>
        public override SetEvent SetStringValue(OutputRow parameter, IFormatter format, IUnitConverter conv, string value)
        {

            // The value arrives as translated display text, so it is matched by translating each
            // candidate unit again. Text that matches no unit leaves CurrentUnit unchanged.
            if (value == LanguageSupport.Instance().Translate("@TR_UNITCONVERSION_SYSTEMDEFAULT"))
            {
                parameter.CurrentUnit = "!!SystemDefault!!";
            }
            else
            {
                foreach (String unit in conv.GetAvailableConversions(parameter.NativeUnit))
                {
                    if (LanguageSupport.Instance().TranslateEntryWithDefault(unit, unit) == value)
                    {
                        parameter.CurrentUnit = unit;
                        break;
                    }
                }
            }

            // UnitChanged is returned even when no unit matched.
            return SetEvent.UnitChanged;
        }
    }
}
