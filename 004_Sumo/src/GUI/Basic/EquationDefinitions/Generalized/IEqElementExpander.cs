/*
 * Extension that follows Parent links up to the topmost element; a null element returns null.
 */
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    internal static class IEqElementExpander
    {
        public static IEqElement GetRoot(this IEqElement o)
        {
            IEqElement previous = o;
            for (; o != null; o = o.Parent)

                previous = o;
            return previous;
        }
    }
}
