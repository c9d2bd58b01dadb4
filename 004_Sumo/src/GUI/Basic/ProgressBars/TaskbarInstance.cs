using System.Runtime.InteropServices;

namespace Sumo.GUI.Basic.ProgressBars
{
    /// <summary>
    /// The shell's taskbar list (CLSID_TaskbarList); TaskbarProgress casts it to ITaskbarList3.
    /// Where the shell is missing (Mono) creating it throws, which fails TaskbarProgress's type
    /// initialisation and the callers' exception handling takes over.
    /// </summary>
    [ComImport()]
    [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class TaskbarInstance
    {
    }
}
