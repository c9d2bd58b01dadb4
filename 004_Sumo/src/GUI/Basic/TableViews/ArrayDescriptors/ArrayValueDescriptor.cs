/*
 * Drives the editable value column of array tables. Values stay in the parameter's native unit.
 * Display and sorting convert them to the row's selected unit, and edits parse the typed text,
 * convert it back to native and store it in the row. Edits are refused when the units cannot be
 * converted, or when the owning parameter has a static rule while the engine runs, which also
 * greys the cell out. A changed value is highlighted against Default, and typing more decimals
 * than are shown can widen the formatter passed in.
 */
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Main;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal class ArrayValueDescriptor : DescriptorBase<ArrayRow>
    {
        private ArrayValueDescriptor() : base() { ColumnWidth = 100; }

        public override string Title { get { return "@TR_TABLEVIEW_HEADER_VALUE"; } }

        public override bool Editable { get { return true; } }

        public override bool Formatable { get { return true; } }

        public override bool CustomSort { get { return true; } }

        public override ColumnType ColumnType { get { return ColumnType.Text; } }

        public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
        {
            try
            {
                double value = conv.FromNative(parameter.Value, parameter.CurrentUnit, parameter.NativeUnit);
                return format.Format(value);
            }
            catch (Exception)
            {
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", DConv.ToSafeString(parameter.NativeUnit), DConv.ToSafeString(parameter.CurrentUnit));
            }
        }

        private bool DoubleTryParse(string value, out double parsed)
        {
            try
            {
                parsed = SumoConverter.ToDouble(value);
                return true;
            }
            catch (Exception)
            {
                parsed = 0;
                return false;
            }
        }

        public override SetEvent SetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv, string value)
        {
            double parsed = 0d;

            // This check comes first, so a row with an unconvertible unit pair rejects every edit,
            // even clearing the cell.
            if(!conv.CanConvert(parameter.NativeUnit, parameter.CurrentUnit))
                return SetEvent.Failed;
            if (!string.IsNullOrEmpty(parameter.Owner.Rule_Static) && MainForm.CurrentProject.Environment.Engine.IsRunning)
            {
                parsed = parameter.Value;
                SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Owner.Rule_Static), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return SetEvent.Failed;
            }

            // Clearing the cell restores Default directly, with no parsing or unit conversion.
            if (value == "")
            {
                parameter.Value = parameter.Default;
                return SetEvent.ValueChanged;
            }

            if (DoubleTryParse(value, out parsed))
            {
                //Handle system unit and fix value.
                string unit = parameter.CurrentUnit;
                // The marker is not a real unit, so it is replaced by the converter's current unit
                // for the native unit before converting back.
                if (unit == "!!SystemDefault!!")
                    unit = conv.GetCurrentUnitForInCodeUnit(parameter.NativeUnit);
                parsed = conv.ToNative(parsed, unit, parameter.NativeUnit);

                parameter.Value = parsed;

                // Attempt to increase number of decimals
                int pdCount = value.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                int decimals = format.Decimals;
                int precision = pdCount >= 0 ? value.Length - pdCount : 0;
                if (precision > decimals)
                {
                    // Trial widening: the stored value is reformatted at the new precision, then
                    // trailing zeros are stripped from the mantissa, scanning back from just
                    // before any 'E', or from the end if there is none. If Format gave "1.23450",
                    // one zero is dropped and Decimals settles at 4.
                    format.Decimals = precision;
                    string newStr = format.Format(conv.FromNative(parameter.Value, parameter.CurrentUnit, parameter.NativeUnit));
                    pdCount = newStr.IndexOf('E');
                    pdCount = pdCount < 0 ? newStr.Length - 1 : pdCount - 1;
                    int trailZeros = 0;
                    while ((pdCount > 0) && (newStr[pdCount] == '0'))
                    {
                        pdCount--;
                        trailZeros++;
                    }

                    format.Decimals -= trailZeros;
                    // If trimming falls below the old count, the old count is restored and only
                    // ValueChanged is reported. Otherwise FormatChanged signals that the
                    // formatter's Decimals grew.
                    if (format.Decimals < decimals)
                        format.Decimals = decimals;
                    else
                        return SetEvent.ValueChanged | SetEvent.FormatChanged;
                }

                return SetEvent.ValueChanged;
            }

            // Text that fails to parse leaves the row unchanged and shows no message.
            return SetEvent.Failed;
        }

        public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
        {
            try
            {
                return (IComparable)(conv.FromNative(parameter.Value, parameter.CurrentUnit, parameter.NativeUnit));
            }
            catch (Exception)
            {
                return (IComparable)0.0;
            }
        }

        public override STVColorScheme ColorScheme(ArrayRow parameter)
        {
            if (!string.IsNullOrEmpty(parameter.Owner.Rule_Static) && MainForm.CurrentProject.Environment.Engine.IsRunning)
                return STVColorScheme.Disabled;
            return STVColorScheme.Normal;
        }

        public override bool Highlighted(ArrayRow parameter)
        {
            // The comparison is exact, so any difference from Default, however small, highlights
            // the cell.
            return parameter.Default != parameter.Value;
        }        

        public static readonly ArrayValueDescriptor Instance = new ArrayValueDescriptor();
    }
}
