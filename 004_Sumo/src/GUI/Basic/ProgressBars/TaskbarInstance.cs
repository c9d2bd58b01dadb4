using System.Runtime.InteropServices;

namespace Sumo.GUI.Basic.ProgressBars
{
    /// <summary>
    /// The shell's taskbar list (CLSID_TaskbarList); TaskbarProgress casts it to ITaskbarList3.
    /// It exists on Windows only; TaskbarProgress creates it there alone.
    /// </summary>
    [ComImport()]
    [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class TaskbarInstance
    {
    }
}
