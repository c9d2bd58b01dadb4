/*
 * Holds one mapping from an external port name to an internal process unit and its port.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class ExternalConnectionMapping
    {
        public string ExternalPortName;
        public string InternalPUAndPortName;
        public ProcessUnit InternalProcessUnit;
    }
}
