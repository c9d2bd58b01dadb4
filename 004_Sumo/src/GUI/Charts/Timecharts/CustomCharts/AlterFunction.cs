/*
 * Three members, Identity, Log10 and Max, valued 0 to 2.
 */
namespace Sumo.GUI.Charts.Timecharts.CustomCharts
{
    internal enum AlterFunction
    {
        Identity, Log10, Max
    }
}
