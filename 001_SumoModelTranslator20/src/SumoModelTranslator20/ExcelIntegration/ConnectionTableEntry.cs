using System.Runtime.InteropServices;

namespace SumoModelTranslator20.ExcelIntegration
{
    /// <summary>
    /// Represents a row in the Connections table.
    /// </summary>
    [ComVisible(false)]
    public class ConnectionTableEntry
    {
        /// <summary>
        /// Contains the value of the 'Name' column.
        /// </summary>
        public string Name;

        /// <summary>
        /// Contains the value of the 'From' column.
        /// </summary>
        public string FromPort;

        /// <summary>
        /// Contains the value of the 'To' column.
        /// </summary>
        public string ToPort;
    }
}
