/*
 * Exposes a read-write group info string and keeps the interface hidden from COM.
 */
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface IGroupInfoProvider
    {
        string GroupInfo { get; set; }
    }
}
