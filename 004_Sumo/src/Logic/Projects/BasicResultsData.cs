using Sumo.GUI.Charts;
using System.Collections.Generic;

namespace Sumo.Logic.Projects
{
    /// <summary>
    /// Saves the measurements for the outputs
    /// </summary>
    internal class BasicResultsData
    {
        /// <summary>
        /// Starts empty and is never null after construction unless a caller sets it.
        /// </summary>
        public List<OutputTab> Outputs { get; set; }

        public BasicResultsData()
        {
            Outputs = new List<OutputTab>();
        }

    }
}
