/*
 * Shows an array element's default value converted from its native unit to the row's selected unit
 * and formatted. If the conversion throws, the cell shows a translated error naming both units
 * instead. Sorting uses the same converted number.
 */
using Sumo.Support.Conversion;
using System;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal class ArrayDefaultDescriptor : DescriptorBase<ArrayRow>
    {
        private ArrayDefaultDescriptor() : base() { ColumnWidth = 100; }

        public override string Title { get { return "@TR_TABLEVIEW_HEADER_DEFAULT"; } }

        public override bool CustomSort { get { return true; } }

        public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
        {
            try
            {
                return format.Format(conv.FromNative(parameter.Default, parameter.CurrentUnit, parameter.NativeUnit));
            }
            catch (Exception)
            {
                return LanguageSupport.Instance().Translate("@ERROR_UNITCONVERSION_NOTAVAILABLE_VALUE", parameter.NativeUnit, parameter.CurrentUnit);
            }
        }

        public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
        {
            try
            {
                // If the conversion fails, the row sorts as 0.0, so it falls among rows whose
                // default really is zero.
                return (IComparable)(conv.FromNative(parameter.Default, parameter.CurrentUnit, parameter.NativeUnit));
            }
            catch (Exception)
            {
                return (IComparable)0.0;
            }
        }

        public static readonly ArrayDefaultDescriptor Instance = new ArrayDefaultDescriptor();
    }
}
