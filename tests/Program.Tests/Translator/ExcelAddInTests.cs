/*
 * Checks the plant build that the workbook macro starts. Install copies the test process-code tree
 * into a fresh build folder, writes that folder and an install folder into the registry, and
 * returns a model file path in a third fresh folder. Build then passes one-row unit and model
 * tables, shaped like the macro's collections, to PlantFactory21.BuildSumoPlant. The facts read
 * the excelPRO2D.xml variable list and the model file that land beside that path. Each fact calls
 * Install before Build, and whether slcompiler.exe is copied decides whether the build succeeds or
 * fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SumoModelTranslator20;
using Xunit;

namespace Program.Tests.Translator
{
    // Runs apart from SmtConsoleTests: both set the install folder values in the registry.
    [Collection("Sumo registry")]
    public class ExcelAddInTests
    {
        // What the workbook's macro hands to SMT21.BuildSumoPlant: VBA Collections (Count and
        // Item(i), from 1) of class instances whose properties are the table columns.
        public class VbaCollection
        {
            /// <summary>
            /// Items keep the order they were given in, and the constructor accepts an empty list,
            /// which gives Count() of 0.
            /// </summary>
            private readonly object[] items;
            public VbaCollection(params object[] items) { this.items = items; }
            public int Count() { return items.Length; }
            /// <summary>
            /// The index is 1-based, as in VBA: Item(1) returns items[0], while Item(0) or
            /// Item(Count() + 1) throws IndexOutOfRangeException.
            /// </summary>
            public object Item(int i) { return items[i - 1]; }
        }

        /// <summary>
        /// Build sets only UnitComponent, UnitName and Models, so the inherit and Reactive columns
        /// reach the factory as null.
        /// </summary>
        public class ProcessUnitRow
        {
            public string UnitComponent { get; set; }
            public string UnitName { get; set; }
            public string Models { get; set; }
            public string Reactive { get; set; }
            public string InheritkinPAR { get; set; }
            public string InheritstoPAR { get; set; }
            public string InheritequPAR { get; set; }
        }

        public class Setting
        {
            public string Name { get; set; }
            public string Value { get; set; }
            public string Info { get; set; }
        }

        /// <summary>
        /// Attributes and Handlings are typed object, so Build can pass empty VbaCollection
        /// instances.
        /// </summary>
        public class UnitSetting
        {
            public string Name { get; set; }
            public object Attributes { get; set; }
            public object Handlings { get; set; }
        }

        /// <summary>
        /// Registry as the installer leaves it: Core\buildPath holds "Process code" (the test tree),
        /// PATHS\INST holds slcompiler.exe unless left out. Returns the model file path.
        /// </summary>
        private static string Install(bool withCompiler)
        {
            var build = TranslatorData.NewTempDir();
            var processCode = Path.Combine(build, "Process code");
            foreach (var file in Directory.GetFiles(TranslatorData.Root, "*", SearchOption.AllDirectories))
            {
                // Each file keeps its path relative to Root, and the + 1 drops the separator after
                // Root. For example, Root/Model base/mix.xlsm becomes build/Process code/Model
                // base/mix.xlsm.
                var copy = Path.Combine(processCode, file.Substring(TranslatorData.Root.Length + 1));
                // File.Copy does not create folders, so the copy's folder is made first.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The install folder is created even without the compiler, so INST always names a
            // folder that exists, possibly an empty one.
            var inst = TranslatorData.NewTempDir();
            if (withCompiler)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "slcompiler.exe"), Path.Combine(inst, "slcompiler.exe"));
            TranslatorData.SetSumoRegistryValue("Core", "buildPath", build);
            TranslatorData.SetSumoRegistryValue("PATHS", "INST", inst);
            // The path is in a new empty folder, so any excelPRO2D.xml found beside it was written
            // by this build.
            return Path.Combine(TranslatorData.NewTempDir(), "sumoProcess.dll");
        }

        private static void Build(string dllPath)
        {
            // One basin B1 (class basin.xlsx) with the model M, which is mix.xlsm.
            var units = new VbaCollection(new ProcessUnitRow { UnitComponent = "basin", UnitName = "B1", Models = "M" });
            var models = new VbaCollection(new Setting { Name = "M", Value = "mix" });
            var unitSetting = new UnitSetting { Name = "Plant", Attributes = new VbaCollection(), Handlings = new VbaCollection() };
            // The plant name comes from unitSetting.Name and appears in every variable name, as in
            // Sumo__Plant__B1__A.
            new PlantFactory21().BuildSumoPlant(units, new VbaCollection(), models, "-sort", dllPath, unitSetting);
        }

        [Fact]
        public void BuildSumoPlant_translates_the_tables_and_compiles_the_model_file()
        {
            var dllPath = Install(withCompiler: true);
            Build(dllPath);

            var xml = Path.Combine(Path.GetDirectoryName(dllPath), "excelPRO2D.xml");
            var names = XDocument.Load(xml).Root.Element("variabledefinitions").Elements("variable")
                .Select(v => (string)v.Attribute("cname")).ToList();
            // A from the class of unit B1, k from the model list's model.
            Assert.Contains("Sumo__Plant__B1__A", names);
            // This model variable is named after the model list's Value mix, not its Name M.
            Assert.Contains("Sumo__Plant__mix__k", names);
            var model = File.ReadAllLines(dllPath);
            Assert.Equal("SUMOMODEL 1", model[0]);
            // The model file's lines are tab-separated: name, type, unit and value.
            Assert.Contains("Sumo__Plant__B1__A\tREAL\tm2\t10", model);
        }

        [Fact]
        public void Without_slcompiler_the_build_fails_and_leaves_no_old_model_file()
        {
            var dllPath = Install(withCompiler: false);
            // The stale file lets the fact check that a failed build removes it rather than
            // leaving it behind.
            File.WriteAllText(dllPath, "old model");

            var e = Assert.Throws<ApplicationException>(() => Build(dllPath));
            Assert.StartsWith("Compilation error detected:", e.Message);
            // The XML still exists, so translation finishes before the compile step fails.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(dllPath), "excelPRO2D.xml")));
            Assert.False(File.Exists(dllPath));
        }
    }
}
