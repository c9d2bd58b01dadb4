using System.Runtime.InteropServices;

namespace SumoModelTranslator20.ExcelIntegration
{
    /// <summary>
    /// Represents a row in the ProcessUnits table.
    /// </summary>
    [ComVisible(false)]
    public class ProcessUnitTableEntry
    {
        /// <summary>
        /// Contains the value of the 'Unit component' column.
        /// </summary>
        public string UnitComponent;

        /// <summary>
        /// Contains the value of the 'Unit name' column.
        /// </summary>
        public string UnitName;

        /// <summary>
        /// Contains the value of the 'Reactive' column.
        /// </summary>
        public string Reactive;

        /// <summary>
        /// Contains the value of the 'Models' column.
        /// </summary>
        public string Models;

        /// <summary>
        /// Contains the value of the 'InheritkinPAR' column.
        /// </summary>
        public string InheritkinPAR;

        /// <summary>
        /// Contains the value of the 'InheritstoPAR' column.
        /// </summary>
        public string InheritstoPAR;

        /// <summary>
        /// Contains the value of the 'InheritequPAR' column.
        /// </summary>
        public string InheritequPAR;
    }
}
