using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.ExcelIntegration
{
    /// <summary>
    /// Represents column of Attributes and Handlings, grouped together per unit.
    /// </summary>
    [ComVisible(false)]
    public class UnitSetting
    {
        /// <summary>
        /// Gets the value of this process unit's name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The unit's Attributes column, read from its COM collection.
        /// </summary>
        public IList<Setting> Attributes;

        /// <summary>
        /// The unit's Handlings column, read from its COM collection.
        /// </summary>
        public IList<Setting> Handlings;
    }
}
