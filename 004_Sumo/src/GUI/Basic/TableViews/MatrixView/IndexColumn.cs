/*
 * Labels matrix rows in a narrow leading column. A row with a positive Index shows "#" and the
 * index. A row with Index zero or less, where the value columns show the unit, shows "-".
 */
using Sumo.GUI.Main;
using Sumo.Support.Conversion;
using System;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    internal class IndexColumn : DescriptorBase<MatrixRow>
    {
        public IndexColumn() : base() { ColumnWidth = 50; }

        public override string Title { get { return "Index"; } }

        public override string GetStringValue(MatrixRow parameter, IFormatter format, IUnitConverter conv)
        {
            return parameter.Index > 0 ? "#" + parameter.Index : "-";
        }

        public static readonly IndexColumn Instance = new IndexColumn();
    }
}
