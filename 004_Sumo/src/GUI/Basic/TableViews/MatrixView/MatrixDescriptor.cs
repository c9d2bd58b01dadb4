/*
 * Supplies row behaviour for matrix tables. Resetting a row does nothing. The formatter follows
 * the row's Decimals: a negative count gives no formatter, and otherwise a DecimalFormatter with
 * that many decimals is returned.
 */
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.MatrixView
{
    internal class MatrixDescriptor : Interfaces.IParameterDescriptor<MatrixRow>
    {
        private MatrixDescriptor() : base() { }

        public static readonly MatrixDescriptor Instance = new MatrixDescriptor();

        public void Reset(Engine.SumoCore core, MatrixRow param)
        {

        }

        public Sumo.Support.Conversion.IFormatter Format(MatrixRow param)
        {
            if (param.Decimals < 0)
                return null;
            else
                return new DecimalFormatter() { Decimals = param.Decimals };
        }
    }
}
