/*
 * Time chart interaction state: None or Zooming.
 */
namespace Sumo.GUI.Charts.Timecharts
{
    internal enum TimeChartState
    {
        None,
        Zooming
    }
}
