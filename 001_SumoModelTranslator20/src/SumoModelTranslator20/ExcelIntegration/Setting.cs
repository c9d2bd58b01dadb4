using System.Runtime.InteropServices;

namespace SumoModelTranslator20.ExcelIntegration
{
    /// <summary>
    /// Represents a row in the Attributes, Handlings or Models tables.
    /// </summary>
    [ComVisible(false)]
    public class Setting
    {
        /// <summary>
        /// Contains the value of the 'Name' column.
        /// </summary>
        public string Name;

        /// <summary>
        /// Contains the value of the 'Value' column.
        /// </summary>
        public string Value;

        /// <summary>
        /// Contains the value of the 'Info' column. Does not apply to Models.
        /// </summary>
        public string Info;
    }
}
