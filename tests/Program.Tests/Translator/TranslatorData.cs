using System;
using System.IO;

namespace Program.Tests.Translator
{
    /// <summary>
    /// The hand-made process-code tree under Data/Translator: "Plant instances" (plant.xlsx with
    /// class tank, badclass.xlsx with an unknown class), "Process units" (tank.xlsx) and
    /// "System files" (systemcode.xlsx).
    /// </summary>
    internal static class TranslatorData
    {
        internal static string Root => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Translator");
        internal static string Plant => Path.Combine(Root, "Plant instances", "plant.xlsx");
        internal static string BadClassPlant => Path.Combine(Root, "Plant instances", "badclass.xlsx");

        internal static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
