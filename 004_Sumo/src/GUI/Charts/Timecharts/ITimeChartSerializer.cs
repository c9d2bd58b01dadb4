using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Logic.Projects.V1;

namespace Sumo.GUI.Charts.Timecharts
{
    /// <summary>
    /// User to load and save a
    /// chart to and from a file.
    /// </summary>
    internal interface ITimeChartSerializer
    {
        /// <summary>
        /// saveAllX defaults to false, so callers who omit it keep the default X-value behaviour.
        /// </summary>
        void Save(CustomCharts.TimeChart chart, BasicProject project, string filename, bool saveAllX = false);
        /// <summary>
        /// lines holds the chart's lines in the order they were saved, null where a saved line
        /// was not recreated, so that each data block goes to its own line.
        /// </summary>
        void Load(CustomCharts.TimeChart chart, BasicProject project, string filename, System.Collections.Generic.List<TimeLine> lines);
    }
}
