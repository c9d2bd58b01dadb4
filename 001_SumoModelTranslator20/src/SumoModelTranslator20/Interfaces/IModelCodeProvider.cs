/*
 * Declares one method that fills a caller's ModelCodeContainer, passed by reference, with
 * integrated model code.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface IModelCodeProvider
    {
        void FillIntegratedModelCode(ref ModelCodeContainer codeContainer);
    }
}
