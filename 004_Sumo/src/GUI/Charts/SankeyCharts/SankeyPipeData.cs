/*
 * Pairs a pipe generated for a Sankey chart with its native and calculated values.
 */
using Sumo.Logic.Plants;

namespace Sumo.GUI.Charts.SankeyCharts {
    class SankeyPipeData {
        public double NativeValue { get; set; }
        public double CalculatedValue { get; set; }
        public Pipe GeneratedPipe {get; set;}
    }
}
