/*
 * Lists five states, Marked through Busy, valued 0 to 4.
 */
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    enum Markable_e
    {
        Marked, Enabled, Disabled, Hidden, Busy
    }
}
