/*
 * Supplies per-row behaviour for array tables. Resetting a row copies its Default into Value. The
 * formatter follows the row's Decimals: a negative count yields no formatter, and otherwise a
 * DecimalFormatter with that many decimals is returned.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ArrayDescriptors
{
    internal class ArrayDescriptor : Interfaces.IParameterDescriptor<ArrayRow>
    {
        private ArrayDescriptor() : base() { }

        public static readonly ArrayDescriptor Instance = new ArrayDescriptor();

        public void Reset(SumoCore core, ArrayRow param)
        {
            param.Value = param.Default;
        }

        public IFormatter Format(ArrayRow param)
        {
            if (param.Decimals < 0)
                return null;
            else
                return new DecimalFormatter() { Decimals = param.Decimals };
        }
    }
}
