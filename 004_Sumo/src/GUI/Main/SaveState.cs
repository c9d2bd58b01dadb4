/*
 * Kinds of save: none, automatic, normal or crash save.
 */
namespace Sumo.GUI.Main 
{
    internal enum SaveState
    {
        None,
        AutoSave,
        Save,
        CrashSave
    }
}
