/*
 * Labels array rows with the name and index and sorts them by the raw integer Index. When the
 * owning parameter's unit has a "Biofilm" attribute, the numbering shifts: index 1 or lower reads
 * as the name plus the translated bulk label, index 2 becomes "#1" and index 3 becomes "#2".
 * Otherwise the index is shown unchanged, as in "Name #3".
 */
using Sumo.Support.Conversion;
using System;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal class ArrayIndexDescriptor : DescriptorBase<ArrayRow>
    {
        private ArrayIndexDescriptor() : base() { ColumnWidth = 150; }

        public override string Title { get { return "@TR_TABLEVIEW_HEADER_INDEX"; } }

        public override int AutoSizeColumnMinWidth { get { return 20; } }

        public override bool CustomSort { get { return true; } }

        public override IComparable GetSortingValue(ArrayRow parameter, IUnitConverter conv)
        {
            return parameter.Index;
        }

        public override string GetStringValue(ArrayRow parameter, IFormatter format, IUnitConverter conv)
        {
            // The Collection and OwnerUnit checks let rows without an owning unit fall through to
            // plain numbering.
            if (parameter.Owner.Collection != null && parameter.Owner.Collection.OwnerUnit != null && parameter.Owner.Collection.OwnerUnit.Attributes.PULevelAttributes.ContainsKey("Biofilm"))
            {
                if(parameter.Index > 1)
                    return parameter.Name + " #" + (parameter.Index - 1);
                else
                    return parameter.Name + " " + LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK");
            }
            return parameter.Name + " #" + parameter.Index;
        }

        public static readonly ArrayIndexDescriptor Instance = new ArrayIndexDescriptor();
    }
}
