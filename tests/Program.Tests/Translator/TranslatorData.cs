using System;
using System.IO;
using Microsoft.Win32;

namespace Program.Tests.Translator
{
    /// <summary>
    /// The hand-made process-code tree under Data/Translator: "Plant instances" (plant.xlsx with
    /// class tank, badclass.xlsx with an unknown class, nested.xlsx with class outer and model M =
    /// mix), "Process units" (tank.xlsx; basin.xlsx with a Model row M; outer.xlsx holding unit B1
    /// of middle.xlsx, which holds T1 of basin.xlsx), "Model base" (mix.xlsm) and "System files"
    /// (systemcode.xlsx).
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

        /// <summary>
        /// Sets a value under HKCU\SOFTWARE\Zenlania\Sumo21\&lt;key&gt;, where the installer writes
        /// them (keepExisting leaves a value that is already there). Mono writes the registry
        /// lazily, so the key is flushed for a process started afterwards.
        /// </summary>
        internal static void SetSumoRegistryValue(string key, string name, string value, bool keepExisting = false)
        {
            using (var k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Zenlania\Sumo21\" + key))
            {
                if (!keepExisting || k.GetValue(name) == null)
                    k.SetValue(name, value);
                k.Flush();
            }
        }
    }
}
