using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Install;
using Install.Pages;
using Xunit;

namespace Program.Tests.Installer
{
    /// <summary>
    /// The rules the install and uninstall jobs rest on. The pages are process-wide singletons, so
    /// these tests share one class and run one after another.
    /// </summary>
    public class InstallRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string _tmp = Path.Combine(Path.GetTempPath(), "p002" + Guid.NewGuid().ToString("N"));

        public InstallRuleTests()
        {
            Directory.CreateDirectory(_tmp);
        }

        public void Dispose()
        {
            // Extracted files are left read-only, so attributes are cleared before the recursive
            // delete.
            foreach (string f in Directory.GetFiles(_tmp, "*", SearchOption.AllDirectories))
                File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(_tmp, true);
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        [Fact]
        public void ConfigReplay_FillsEachPageAndStopsBeforeInstalling()
        {
            Form1 form = new Form1();
            try
            {
                ((StateInfo)Field(form, "_state")).State = LanguagePage.Instance;
                string inst = Path.Combine(_tmp, "inst");
                // The field after the path page is never reached, since the replay stops before
                // installing.
                form.LoadConfig("1|install|ok|all|" + inst + "#;#" + Path.Combine(_tmp, "work") + "|ignored");

                // Stopped on the installing page without starting it: nothing is written.
                Assert.Same(InstallingPage.Instance, ((StateInfo)Field(form, "_state")).State);
                Assert.Equal(inst, PathPage.Instance.InstallPath);
                Assert.Equal(Path.Combine(_tmp, "work"), PathPage.Instance.WorkingPath);
                Assert.True(InstallTypePage.Instance.AllInstall);
                Assert.False(Directory.Exists(inst));
            }
            finally
            {
                // The page is a process-wide singleton, so the flag is put back for later tests.
                InstallTypePage.Instance.AllInstall = false;
                form.Controls.Clear();
            }
        }

        [Fact]
        public void PathPage_BadCharacterInWorkingFolderKeepsNextDisabled()
        {
            Form1 form = new Form1();
            try
            {
                form.ClientSize = new Size(900, 600);
                // NEXT is registered by Paint only while it is enabled, so the list is cleared
                // before each paint.
                List<RegisteredButton> buttons = (List<RegisteredButton>)Field(form, "_regbuttons");
                string inst = Path.Combine(_tmp, "inst");

                Func<string, bool> nextEnabled = work =>
                {
                    buttons.Clear();
                    PathPage.Instance.Init(form, new StateInfo(PathPage.Instance), inst + "#;#" + work);
                    using (Bitmap bmp = new Bitmap(900, 600))
                    using (Graphics g = Graphics.FromImage(bmp))
                        PathPage.Instance.Paint(g, buttons);
                    return buttons.Any(b => b.Code == "NEXT");
                };

                // A space or a dot in a folder name keeps Next off.
                Assert.False(nextEnabled(Path.Combine(_tmp, "my work")));
                Assert.False(nextEnabled(Path.Combine(_tmp, "work.d")));
                // Every folder up to the root "/" passes the check.
                Assert.True(nextEnabled(Path.Combine(_tmp, "my_work-2")));
            }
            finally
            {
                form.Controls.Clear();
            }
        }

        [Fact]
        public void IsAccessible_ProbesTheFirstMissingFolderAndLeavesNothing()
        {
            string file = Path.Combine(_tmp, "file");
            File.WriteAllText(file, "x");
            // No folder can be made under a plain file.
            Assert.False(Utility.IsAccessible(Path.Combine(file, "sub")));

            Assert.True(Utility.IsAccessible(Path.Combine(_tmp, "a", "b")));
            // The probe made "a" to test access and removed it again.
            Assert.False(Directory.Exists(Path.Combine(_tmp, "a")));
        }

        [Fact]
        public void Manifest_ExtractListsFilesWithMd5AndFolders_DeleteListRemovesThem()
        {
            byte[] zip;
            using (Ionic.Zip.ZipFile zf = new Ionic.Zip.ZipFile())
            using (MemoryStream ms = new MemoryStream())
            {
                zf.AddDirectoryByName("d");
                zf.AddDirectoryByName("d/e");
                zf.AddDirectoryByName("g");
                zf.AddEntry("d/f.txt", Encoding.ASCII.GetBytes("hello"));
                zf.Save(ms);
                zip = ms.ToArray();
            }
            string target = Path.Combine(_tmp, "target");
            string manifest = Path.Combine(_tmp, "build", "mingw", "bin", "data");
            object installing = InstallingPage.Instance;
            installing.GetType().GetField("_form", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(installing, new Form1());

            Assert.True((bool)Call(installing, "ExtractZip", zip, target, 5f, 98f, true, manifest));

            string file = Path.Combine(target, "d", "f.txt");
            string[] lines = File.ReadAllLines(manifest);
            // MD5 of the five ASCII bytes "hello".
            Assert.Contains(file + "\t5d41402abc4b2a76b9719d911017c592", lines);
            // One DIR line each for d, d/e and g.
            Assert.Equal(3, lines.Count(l => l.EndsWith("\tDIR")));
            Assert.True(new FileInfo(file).IsReadOnly);

            // A file the install did not put there keeps its folder.
            File.WriteAllText(Path.Combine(target, "d", "e", "mine.txt"), "x");
            Assert.True((bool)Call(UninstallingPage.Instance, "DeleteList", manifest, 5f, 98f));

            Assert.False(File.Exists(file));
            Assert.False(File.Exists(manifest));
            Assert.False(Directory.Exists(Path.Combine(target, "g")));
            // d/e stays because of mine.txt; the empty g and the manifest itself go.
            Assert.True(File.Exists(Path.Combine(target, "d", "e", "mine.txt")));
        }

        [Fact]
        public void DeleteList_FailsOnMissingListAndOnLineWithoutTab()
        {
            string list = Path.Combine(_tmp, "list");
            // A list file that does not exist gives false.
            Assert.False((bool)Call(UninstallingPage.Instance, "DeleteList", list, 0f, 1f));

            string kept = Path.Combine(_tmp, "kept.txt");
            File.WriteAllText(kept, "x");
            File.WriteAllText(list, kept + "\n");
            // A line with no tab fails the whole list, and the file it names is kept.
            Assert.False((bool)Call(UninstallingPage.Instance, "DeleteList", list, 0f, 1f));
            Assert.True(File.Exists(kept));
        }
    }
}
