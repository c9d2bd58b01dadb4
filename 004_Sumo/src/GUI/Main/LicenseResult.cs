/*
 * Four license outcomes, with Close as the default value 0.
 */
namespace Sumo.GUI.Main 
{
    internal enum LicenseResult
    {
        Close, Demo, Full, Viewer
    }
}
