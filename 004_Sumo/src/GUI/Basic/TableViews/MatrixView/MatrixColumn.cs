/*
 * Presents one TableViewParameter as a column of the matrix view, where each row's Index picks an
 * element of ArrayValues: index 1 maps to ArrayValues[0] and index 2 to ArrayValues[1]. A row with
 * Index zero or less shows the column's unit instead and cannot be edited. Edits parse the text,
 * convert it to the native unit, clamp it to the parameter's limits and store the element. The
 * error flag set along the way lives on the whole parameter, not on the cell.
 */
using Sumo.Engine;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    internal class MatrixColumn : DescriptorBase<MatrixRow>
    {
        public TableViewParameter Parameter { get; set; }

        public MatrixColumn(TableViewParameter param) : base() { Parameter = param; }

        public override string Title { get { return Parameter.Name; } }


        public override bool Editable { get { return true; } }

        public override SetEvent SetStringValue(MatrixRow parameter, IFormatter format, IUnitConverter conv, string value)
        {
            // A row with Index 0 or less is the unit row and has no element behind it, so edits
            // there fail, as do edits when the unit pair cannot be converted.
            if (parameter.Index <= 0 || !conv.CanConvert(Parameter.NativeUnit, Parameter.CurrentUnit))
                return SetEvent.Failed;

            double parsed = 0d;

            // An empty entry restores the scalar Default into this element only and clears the
            // error flag.
            if (value == "")
            {
                this.Parameter.ArrayValues[parameter.Index - 1] = this.Parameter.Default;
                this.Parameter.Errorous = false;
                return SetEvent.ValueChanged;
            }
            else if (SumoConverter.DoubleTryParse(value, out parsed))
            {
                //Handle system unit, fix value, and handle value constraints.                
                string unit = Parameter.CurrentUnit;
                // unit holds the marker's resolved name, which the limit messages below print.
                if (unit == "!!SystemDefault!!")
                    unit = conv.GetCurrentUnitForInCodeUnit(Parameter.NativeUnit);
                parsed = conv.ToNative(parsed, Parameter.CurrentUnit, Parameter.NativeUnit);
                this.Parameter.Errorous = false;

                // Out-of-range input is clamped to the violated limit, flagged Errorous and
                // reported in a message box that shows the limit in the current unit; the clamped
                // value is then stored. A NaN limit means no bound on that side.
                if (!double.IsNaN(this.Parameter.LowLimit) && parsed < this.Parameter.LowLimit)
                {
                    this.Parameter.Errorous = true;
                    parsed = this.Parameter.LowLimit;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_TABLEVIEW_LOWLIMIT",
                        format.Format(conv.FromNative(this.Parameter.LowLimit, this.Parameter.CurrentUnit, this.Parameter.NativeUnit)) + " " + unit),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (!double.IsNaN(this.Parameter.HighLimit) && parsed > this.Parameter.HighLimit)
                {
                    this.Parameter.Errorous = true;
                    parsed = this.Parameter.HighLimit;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_TABLEVIEW_HIGHLIMIT",
                        format.Format(conv.FromNative(this.Parameter.HighLimit, this.Parameter.CurrentUnit, this.Parameter.NativeUnit)) + " " + unit),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Whether clamped or not, the value lands in this row's element; the Index - 1
                // shift matches the row numbering that starts at 1.
                this.Parameter.ArrayValues[parameter.Index - 1] = parsed;

                // Attempt to increase number of decimals
                int pdCount = value.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                int decimals = format.Decimals;
                int precision = pdCount >= 0 ? value.Length - pdCount : 0;
                if (precision > decimals)
                {
                    format.Decimals = precision;
                    string newStr = format.Format(conv.FromNative(this.Parameter.ArrayValues[parameter.Index - 1], this.Parameter.CurrentUnit, this.Parameter.NativeUnit));
                    pdCount = newStr.IndexOf('E');
                    pdCount = pdCount < 0 ? newStr.Length - 1 : pdCount - 1;
                    int trailZeros = 0;
                    while ((pdCount > 0) && (newStr[pdCount] == '0'))
                    {
                        pdCount--;
                        trailZeros++;
                    }

                    format.Decimals -= trailZeros;
                    if (format.Decimals < decimals)
                        format.Decimals = decimals;
                    else
                        return SetEvent.ValueChanged | SetEvent.FormatChanged;
                }

                return SetEvent.ValueChanged;
            }
            return SetEvent.Failed;
        }

        public override bool Highlighted(MatrixRow parameter)
        {
            // The unit row is never highlighted. An element row is highlighted when its element
            // differs from the single scalar Default.
            return parameter.Index > 0 && Parameter.Default != Parameter.ArrayValues[parameter.Index - 1];
        }

        public override string GetStringValue(MatrixRow parameter, IFormatter format, IUnitConverter conv)
        {
            // An element row shows the converted, formatted value, or a translated error naming
            // both units if the conversion throws.
            if (parameter.Index > 0)
            {
                try
                {
                    return format.Format(conv.FromNative(Parameter.ArrayValues[parameter.Index - 1], Parameter.CurrentUnit, Parameter.NativeUnit));
                }
                catch (Exception)
                {
                    return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", DConv.ToSafeString(Parameter.NativeUnit), DConv.ToSafeString(Parameter.CurrentUnit));
                }
            }
            else
            {
                // The unit row shows the raw unit name, untranslated, with the system default
                // marker resolved through the converter.
                if (Parameter.CurrentUnit == "!!SystemDefault!!")
                    return conv.GetCurrentUnitForInCodeUnit(Parameter.NativeUnit);
                return Parameter.CurrentUnit;
            }
        }
    }
}
