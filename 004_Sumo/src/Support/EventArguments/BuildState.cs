/*
 * Build phases with explicit values 0 to 4, so numeric order matches phase order.
 */
namespace Sumo.Support.EventArguments
{
    internal enum BuildState
    {
        Starting = 0,
        Translation = 1,
        Intermediate = 2,
        Compilation = 3,
        Finishing = 4
    }
}
