/*
 * Chains namespace providers through a settable Parent link, and exposes a namespace string along
 * with the containing IntegratedModel and ProcessUnit.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface INamespaceProvider
    {
        INamespaceProvider Parent { get; set; }
        string GetNamespace();
        IntegratedModel GetContainerIntegratedModel();
        ProcessUnit GetContainerProcessUnit();
    }
}
