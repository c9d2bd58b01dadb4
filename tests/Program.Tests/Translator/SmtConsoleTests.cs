using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using Xunit;

namespace Program.Tests.Translator
{
    /// <summary>
    /// Tests that write the Sumo registry value share one collection, so they never run at once.
    /// </summary>
    [Collection("Sumo registry")]
    public class SmtConsoleTests
    {
        private static (int ExitCode, string Output) RunSmt(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SMT.exe");
            // SMT.exe is run under mono from the test output folder, with each argument quoted.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\"" + string.Concat(args.Select(a => " \"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and stall the child process.
                var stderr = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Both streams are joined so a failed assertion shows all that SMT printed.
                return (p.ExitCode, output + stderr.Result);
            }
        }

        [Fact]
        public void Smt_prints_usage_without_arguments_and_translates_a_plant_to_xml()
        {
            var usage = RunSmt();
            // With no arguments SMT prints its usage and exits with 1.
            Assert.Equal(1, usage.ExitCode);
            Assert.Contains("Usage:", usage.Output);

            // SMT reads the install folder that the installer writes; any folder will do here.
            TranslatorData.SetSumoRegistryValue("PATHS", "INST", AppDomain.CurrentDomain.BaseDirectory, keepExisting: true);

            var outFile = Path.Combine(TranslatorData.NewTempDir(), "plant.xml");
            var run = RunSmt(TranslatorData.Plant, outFile);
            Assert.True(run.ExitCode == 0, run.Output);

            var names = XDocument.Load(outFile).Root.Element("variabledefinitions").Elements("variable")
                .Select(v => (string)v.Attribute("cname")).ToList();
            // c from the plant's parameters, V and M from its class tank, pi from the system code.
            Assert.Contains("Sumo__Plant1__c", names);
            Assert.Contains("Sumo__Plant1__V", names);
            Assert.Contains("Sumo__Plant1__M", names);
            Assert.Contains("Sumo__Constant__pi", names);
        }

        [Fact]
        public void Smt_resolves_a_path_through_two_units_and_a_model_named_in_code()
        {
            TranslatorData.SetSumoRegistryValue("PATHS", "INST", AppDomain.CurrentDomain.BaseDirectory, keepExisting: true);

            // Plant1 (outer.xlsx, model M = mix, Valid "mix") holds B1 (middle.xlsx), which holds
            // T1 (basin.xlsx).
            var outFile = Path.Combine(TranslatorData.NewTempDir(), "nested.xml");
            var run = RunSmt(Path.Combine(TranslatorData.Root, "Plant instances", "nested.xlsx"), outFile);
            Assert.True(run.ExitCode == 0 && File.Exists(outFile), run.Output);

            var xml = File.ReadAllText(outFile);
            // Names join each unit level with double underscores: Plant1, then B1, then T1.
            Assert.Contains("Sumo__Plant1__z = 2*Sumo__Plant1__B1__T1__A;", xml);
            Assert.Contains("Sumo__Plant1__r = Sumo__Plant1__mix__k*Sumo__Plant1__z;", xml);
        }

        [Fact]
        public void Smt_writes_the_output_file_given_after_a_flag()
        {
            TranslatorData.SetSumoRegistryValue("PATHS", "INST", AppDomain.CurrentDomain.BaseDirectory, keepExisting: true);

            var outFile = Path.Combine(TranslatorData.NewTempDir(), "plant.xml");
            // The output file is still the argument that follows the -nosort flag.
            var run = RunSmt(TranslatorData.Plant, "-nosort", outFile);
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.True(File.Exists(outFile), run.Output);
        }
    }
}
