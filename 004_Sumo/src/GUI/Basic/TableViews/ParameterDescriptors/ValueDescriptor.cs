/*
 * Drives the editable value column of the parameter table for both scalar and array parameters.
 * Display converts the native value to the selected unit and formats it. Arrays appear as a
 * brace-wrapped list, and dimension-rule values appear as integers, shifted down by one under
 * "plusone". Editing parses the text, converts it to native and applies the plusone shift. It then
 * refuses the edit for uniquely controlled, static-while-running or AOST parameters, and otherwise
 * clamps the value to the limits. The same ownership states grey the cell out and supply its
 * tooltip text.
 */
using Sumo.Engine.Interfaces;
using Sumo.GUI.Basic.EquationDefinitions;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.GUI.Main;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class ValueDescriptor : DescriptorBase<TableViewParameter>
    {
        private ValueDescriptor() : base()
        {
            ColumnWidth = 150;
        }

        public override int AutoSizeColumnMinWidth { get { return 50;  } }

        public static readonly ValueDescriptor Instance = new ValueDescriptor();

        public override string Title { get { return "@TR_TABLEVIEW_HEADER_VALUE"; } }

        public override bool Editable { get { return true; } }

        public override bool Formatable { get { return true; } }

        public override bool CustomSort { get { return true; } }

        public override ColumnType ColumnType  { get { return ColumnType.Text; } }

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
            // A scalar whose value is NaN shows as an empty cell; array parameters are not checked
            // here.
            if (!parameter.IsArray && double.IsNaN(parameter.Value))
                return "";

            // Dimension-rule values are shown as plain integers, without unit conversion or
            // formatting, and the (int) cast truncates. With "plusone" the stored value is one
            // higher than shown, so a stored 4 displays as "3".
            if (parameter.Rule.Contains("dimension"))
            {
                if (parameter.Rule.Contains("plusone"))
                    return ((int)parameter.Value - 1).ToString();
                else
                    return ((int)parameter.Value).ToString();
            }

            // This check comes before both branches, so an unconvertible unit pair replaces a
            // whole array list with a single error text.
            if (!conv.CanConvert(parameter.NativeUnit, parameter.CurrentUnit))
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", DConv.ToSafeString(parameter.NativeUnit), DConv.ToSafeString(parameter.CurrentUnit));

            if (parameter.IsArray)
            {
                if (parameter.ArrayValues.Count > 0)
                {
                    // _sb is a static builder shared by every call on this descriptor, and it is
                    // cleared before each use.
                    _sb.Clear();
                    foreach (var item in parameter.ArrayValues)
                    {
                        // Each element is prefixed with "; " and Substring(2) drops the first
                        // prefix, so elements 1 and 2 become "{1; 2}" after formatting.
                        _sb.Append("; ");
                        _sb.Append(format.Format(conv.FromNative(item, parameter.CurrentUnit, parameter.NativeUnit)));
                    }

                    return "{" + _sb.ToString().Substring(2) + "}";
                }
                else
                {
                    return "{empty}";
                }
            }
            else
            {
                double value = conv.FromNative(parameter.Value, parameter.CurrentUnit, parameter.NativeUnit);
                return format.Format(value);
            }

        }

        private static StringBuilder _sb = new StringBuilder();

        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value)
        {
            // An empty entry is replaced by the parameter's default text and then goes through the
            // full parse, conversion, checks and decimal widening, as if it had been typed.
            if (value == "")
            {
                value = parameter.Tag.DefaultValue;
                parameter.Errorous = false;
            }

            double parsed;
            if (SumoConverter.DoubleTryParse(value, out parsed))
            {
                //Handle system unit, fix value, and handle value constraints.                
                string unit = parameter.CurrentUnit;
                if (unit == "!!SystemDefault!!")
                    unit = conv.GetCurrentUnitForInCodeUnit(parameter.NativeUnit);
                parsed = conv.ToNative(parsed, parameter.CurrentUnit, parameter.NativeUnit);
                parameter.Errorous = false;

                // The shift comes after unit conversion and before the limit checks, so the limits
                // see the stored, shifted value: typing 3 stores 4.
                if (parameter.Rule.Contains("plusone"))
                    parsed += 1;
                

                // These branches are exclusive and ordered. The ownership and run-state refusals
                // come first and return Failed without storing anything; only a free parameter
                // reaches the clamping checks.
                if (parameter.Controlled == ControlOwnership.Unique)
                {
                    // The error names the controlling owners, looked up by symbol in the owner
                    // unit's ControlData.
                    var owners = new List<string>();
                    foreach (IEqMarkOwner owner in parameter.Tag.Collection.OwnerUnit.ControlData.Get(parameter.Symbol))
                        owners.Add(owner.GetBlameName());
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERCONTROLLED", string.Join(", ", owners)), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return SetEvent.Failed;
                }
                else if (!string.IsNullOrEmpty(parameter.Tag.Rule_Static) && MainForm.CurrentProject.Environment.Engine.IsRunning)
                {
                    // A static-rule parameter cannot change while the engine runs, so the cell is
                    // flagged Errorous and the edit is refused.
                    parameter.Errorous = true;
                    parsed = parameter.Value;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Tag.Rule_Static), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return SetEvent.Failed;
                }
                else if (parameter.AOST)
                {
                    // AOST parameters refuse input and are flagged Errorous in the same way.
                    parameter.Errorous = true;
                    parsed = parameter.Value;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERAOST"), LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return SetEvent.Failed;
                }
                else if (!double.IsNaN(parameter.LowLimit) && parsed < parameter.LowLimit)
                {
                    // A value below LowLimit is clamped to it and reported with the limit
                    // converted to the current unit. It is still stored, flagged Errorous. A NaN
                    // limit means no bound.
                    parameter.Errorous = true;
                    parsed = parameter.LowLimit;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_TABLEVIEW_LOWLIMIT",
                        format.Format(conv.FromNative(parameter.LowLimit, parameter.CurrentUnit, parameter.NativeUnit)) + " " + unit),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (!double.IsNaN(parameter.HighLimit) && parsed > parameter.HighLimit)
                {
                    parameter.Errorous = true;
                    parsed = parameter.HighLimit;
                    SumoMessageBox.Show(LanguageSupport.Instance().Translate("@ERROR_TABLEVIEW_HIGHLIMIT",
                        format.Format(conv.FromNative(parameter.HighLimit, parameter.CurrentUnit, parameter.NativeUnit)) + " " + unit),
                        LanguageSupport.Instance().Translate("@ERROR_GUI_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Truncation happens after clamping, so 4.7 is stored as 4.
                if (parameter.Rule.Contains("dimension"))
                    parsed = (int)parsed;

                parameter.Value = parsed;

                // Attempt to increase number of decimals
                int pdCount = value.IndexOf(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
                int decimals = format.Decimals;
                int precision = pdCount >= 0 ? value.Length - pdCount : 0;
                if (precision > decimals)
                {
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
                    // If trimming ends below the old count, the old count is kept and only
                    // ValueChanged is returned. Otherwise FormatChanged signals that the
                    // formatter's Decimals grew.
                    if (format.Decimals < decimals)
                        format.Decimals = decimals;
                    else
                        return SetEvent.ValueChanged | SetEvent.FormatChanged;
                }

                return SetEvent.ValueChanged;
            }

            // Text that does not parse returns Failed without a message and without touching
            // Value.
            return SetEvent.Failed;
        }

        public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv)
        {
            try
            {
                // Sorting uses the converted scalar Value even for arrays, and 0.0 if the
                // conversion throws.
                return (IComparable)(conv.FromNative(parameter.Value, parameter.CurrentUnit, parameter.NativeUnit));
            }
            catch (Exception)
            {
                return (IComparable)0.0;
            }
        }

        public override bool Highlighted(TableViewParameter parameter)
        {
            // An array is highlighted when any element differs from the scalar Default, so an
            // empty array never is.
            if (parameter.IsArray)
            {                
                foreach (var v in parameter.ArrayValues)
                {
                    if (v != parameter.Default)
                        return true;
                }
                return false;
            }

            return parameter.Default != parameter.Value;
        }

        /// <summary>
        /// The flag is set by SetStringValue when a value was clamped or refused, and the next edit
        /// that parses clears it.
        /// </summary>
        public override bool Errorous(TableViewParameter parameter)
        {
            return parameter.Errorous;
        }

        public override STVColorScheme ColorScheme(TableViewParameter parameter)
        {
            // Unique control, AOST and static-while-running each grey the cell out, and they are
            // checked before Active control can mark the cell as Controlled.
            if (parameter.Controlled == ControlOwnership.Unique)
                return STVColorScheme.Disabled;
            else if (parameter.AOST)
                return STVColorScheme.Disabled;
            else if (!string.IsNullOrEmpty(parameter.Tag.Rule_Static) && MainForm.CurrentProject.Environment.Engine.IsRunning)
                return STVColorScheme.Disabled;
            else if (parameter.Controlled == ControlOwnership.Active)
                return STVColorScheme.Controlled;
            else
                return STVColorScheme.Normal;
        }

        public override bool Extendable(TableViewParameter parameter)
        {
            return parameter.IsArray;
        }

        public override string GetToolTip(TableViewParameter parameter)
        {
            // Active control does not block edits but still gets the owners tooltip. After that,
            // static-while-running and AOST give their refusal texts, and a free parameter gets
            // none.
            if(parameter.Controlled == ControlOwnership.Unique || parameter.Controlled == ControlOwnership.Active)
            {
                var owners = new List<string>();
                foreach (IEqMarkOwner owner in parameter.Tag.Collection.OwnerUnit.ControlData.Get(parameter.Symbol))
                    owners.Add(owner.GetBlameName());
                return LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERCONTROLLED", string.Join(", ", owners));
            }
            else if (!string.IsNullOrEmpty(parameter.Tag.Rule_Static) && MainForm.CurrentProject.Environment.Engine.IsRunning)
                return LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERSTATIC_" + parameter.Tag.Rule_Static);
            else if (parameter.AOST)
                return LanguageSupport.Instance().Translate("@ERROR_DATAINPUT_PARAMETERAOST");
            else
                return "";
        }
    }
}
