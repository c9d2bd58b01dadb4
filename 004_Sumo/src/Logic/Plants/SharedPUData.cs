using System.Collections.Generic;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Class representing the shared properties of 
    /// the process unit whose and elementary and whose set is equal within the multi-pu.
    /// </summary>
    internal class SharedPUData
    {
        #region "Members"
        public MultiProcessUnit MultiPU { get; set; }

        public List<PUTool> Tools { get; private set; }

        public List<PUImageEntry> Images { get; private set; }
        public string ProxyForFile { get; set; }
        public string ExcelFile { get; set; }
        public string MD5Check { get; set; }
        public List<string> ValidModels { get; private set; }
        public List<string> InvalidModels { get; private set; }
        public string CompName { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Each field in SharedPUData holds a single value per component rather than one per placed
        /// unit.
        /// </summary>
        public float ConnectorRadius { get; set; }
        public bool Looping { get; set; }
        #endregion

        #region "Methods"
        /// <summary>
        /// Initialises all members with their default values
        /// </summary>
        public SharedPUData()
        {
            Tools = new List<PUTool>();
            Images = new List<PUImageEntry>();
            ValidModels = new List<string>();
            InvalidModels = new List<string>();
            Looping = false;
        }
        #endregion
    } //SharedPUData
}
