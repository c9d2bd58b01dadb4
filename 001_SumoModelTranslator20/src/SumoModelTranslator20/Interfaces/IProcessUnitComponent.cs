/*
 * Internal, COM-hidden interface that gives a component a settable ProcessUnit parent reference.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    internal interface IProcessUnitComponent
    {
        ProcessUnit ParentProcessUnit { get; set; }
    }
}
