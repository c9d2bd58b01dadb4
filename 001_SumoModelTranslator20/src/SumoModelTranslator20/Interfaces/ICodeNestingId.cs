/*
 * Exposes a read-only nesting identifier string and keeps the interface hidden from COM.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface ICodeNestingId
    {
        string NestingId { get; }
    }
}
