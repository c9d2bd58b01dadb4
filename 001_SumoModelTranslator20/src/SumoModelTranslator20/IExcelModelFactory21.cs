using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    /// <summary>
    /// Exposed to COM as a dispatch interface with a fixed Guid, so callers bind by name at run
    /// time; changing the Guid or a signature affects existing callers.
    /// </summary>
    [ComVisible(true), Guid("6E926783-3541-4C07-AE0E-D16839E072EA"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExcelModelFactory21
    {

        /// <summary>
        /// Creates and initializes a SumoPlant instance.
        /// </summary>
        /// <param name="processUnitTable">List of process unit descriptions.</param>
        /// <param name="connectionTable">List of connection descriptions.</param>
        /// <param name="modelList">Collection of model descriptions.</param>
        /// <param name="sortingMode">Either Sort, NoSort, or IfBlock as a string value.</param>
        /// <param name="dllPath">Specifies where the generated c++ source code will go.</param>
        /// <param name="unitSetting">Unit setting.</param>
        void BuildSumoPlant(
            object processUnitTable,
            object connectionTable,
            object modelList,
            string sortingMode,
            string dllPath,
            object unitSetting);
    }

}
