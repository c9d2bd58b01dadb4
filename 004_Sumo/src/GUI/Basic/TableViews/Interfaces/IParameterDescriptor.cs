/*
 * Contract acting on a parameter P: resetting it against a SumoCore and supplying its formatter.
 */
using Sumo.Engine;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    // Acts on the parameter
    internal interface IParameterDescriptor<P>
    {
        void Reset(SumoCore core, P param);
        IFormatter Format(P param);
    }
}
