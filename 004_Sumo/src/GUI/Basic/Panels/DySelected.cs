/*
 * Five display states, Normal through Disabled, valued 0 to 4.
 */
namespace Sumo.GUI.Basic.Panels
{
    internal enum DySelected
    {
        Normal, Selected, Blinking, Hovered, Disabled
    }
}
