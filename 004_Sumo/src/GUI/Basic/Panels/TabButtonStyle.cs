/*
 * Two tab button styles; Normal is the default value 0.
 */
namespace Sumo.GUI.Basic.Panels
{
    internal enum TabButtonStyle { Normal, Skretch };
}
