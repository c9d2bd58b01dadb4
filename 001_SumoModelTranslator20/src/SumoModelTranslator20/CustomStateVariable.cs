/*
 * Plain data holder: three public strings naming a state variable, its model and its handling.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class CustomStateVariable
    {
        public string Name;
        public string ModelName;
        public string SvHandling;
    }
}
