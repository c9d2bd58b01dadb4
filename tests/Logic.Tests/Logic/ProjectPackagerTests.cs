using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Sumo.Logic.Projects;
using Xunit;

namespace Program.Tests.Logic
{
    /// <summary>
    /// The .sumo archive: which files each save type packs, and the extraction guard.
    /// </summary>
    public class ProjectPackagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and Dispose
        /// removes it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sumopack_" + Guid.NewGuid().ToString("N"));

        public ProjectPackagerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string[] Pack(SaveType type)
        {
            string src = Path.Combine(_dir, "data");
            Directory.CreateDirectory(src);
            // One file of each kind, each holding its own name, so the entry list shows which
            // kinds a save type packs.
            foreach (string f in new[] { "sumoproject.proj", "sumoproject.plant", "sumoproject.xml", "sumoproject.dll", "plantwide.xlsx", "model.cpp", "model.obj", "script_Initialize.scs", "systemstate.xml" })
                File.WriteAllText(Path.Combine(src, f), f);
            string archive = Path.Combine(_dir, "p.sumo");
            new BasicProjectPackager().CreateArchive(src, archive, type, true);
            using (ZipArchive zip = ZipFile.OpenRead(archive))
                return zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Expected lists are sorted; Full alone adds sources, object and script files, and Debug
        /// keeps only the system state.
        /// </summary>
        [Theory]
        [InlineData("Normal", "plantwide.xlsx,sumoproject.dll,sumoproject.plant,sumoproject.proj,sumoproject.xml,systemstate.xml")]
        [InlineData("Email", "plantwide.xlsx,sumoproject.plant,sumoproject.proj,systemstate.xml")]
        [InlineData("Debug", "systemstate.xml")]
        [InlineData("Full", "model.cpp,model.obj,plantwide.xlsx,script_Initialize.scs,sumoproject.dll,sumoproject.plant,sumoproject.proj,sumoproject.xml,systemstate.xml")]
        public void SaveTypePacksItsFiles(string type, string expected)
        {
            Assert.Equal(expected, string.Join(",", Pack((SaveType)Enum.Parse(typeof(SaveType), type))));
        }

        [Fact]
        public void ExtractRefusesEntryOutsideTheFolder()
        {
            string archive = Path.Combine(_dir, "evil.sumo");
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("sumoproject.proj").Open())) w.Write("<sumoproject/>");
                // Extracted as named, this entry would land in the parent of the target folder.
                using (var w = new StreamWriter(zip.CreateEntry("../escaped.txt").Open())) w.Write("x");
            }
            string target = Path.Combine(_dir, "target");
            Directory.CreateDirectory(target);

            // The whole extraction is refused: neither the escaping file nor the valid entry
            // before it is written.
            Assert.False(new BasicProjectPackager().ExtractArchive(archive, target, null));
            Assert.False(File.Exists(Path.Combine(_dir, "escaped.txt")));
            Assert.False(File.Exists(Path.Combine(target, "sumoproject.proj")));
        }
    }
}
