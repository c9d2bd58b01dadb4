using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests.Installer
{
    public class InstallJobTests
    {
        [Fact]
        public void UnattendedInstall_WritesPayloadIniManifestsAndRegistry()
        {
            using (InstallerRun run = new InstallerRun())
            {
                // The config replays the pages in order, fields split by '|'; the path page takes
                // the install and working folders joined by "#;#".
                run.Run("config", "1|install|ok|tome|" + run.InstallDir + "#;#" + run.WorkDir, "exitonfinish");

                Assert.True(File.Exists(Path.Combine(run.InstallDir, "uninstall.exe")));
                Assert.Equal("21.0.2", File.ReadAllLines(Path.Combine(run.InstallDir, "versioninfo.txt"))[0]);
                Assert.True(Directory.Exists(Path.Combine(run.WorkDir, "My Process Code")));

                string[] data = File.ReadAllLines(Path.Combine(run.InstallDir, "build", "mingw", "bin", "data"));
                // Each manifest line is a path, a tab, then the file's MD5.
                Assert.Contains(Path.Combine(run.InstallDir, "uninstall.exe") + "\t" + global::Install.DConv.MD5ofFile(Path.Combine(run.InstallDir, "uninstall.exe")), data);
                // Folders are listed with DIR in place of a hash.
                Assert.Contains(data, l => l.EndsWith("\tDIR"));
                Assert.True(File.Exists(Path.Combine(run.InstallDir, "build", "mingw", "bin", "local")));

                string ini = File.ReadAllText(run.IniFile);
                Assert.Contains("WorkingDirectory", ini);
                Assert.Contains(Path.Combine(run.WorkDir, "My Process Code"), ini);

                // The keys that the main program reads (HKEY_CURRENT_USER\SOFTWARE\Zenlania\Sumo21\...).
                Assert.Equal(run.InstallDir, run.RegistryValue(@"SOFTWARE\Zenlania\Sumo21\PATHS", "INST"));
                Assert.Equal(run.InstallDir, run.RegistryValue(@"SOFTWARE\Zenlania\Sumo21\Core", "buildPath"));
                Assert.Equal(Path.Combine(run.InstallDir, "uninstall.exe"), run.RegistryValue(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sumo21", "UninstallString"));

                // The files that the shortcut, the file types and regasm name are there. Mono has no
                // start-menu folder: the shortcut lands under the installer's working folder.
                string exe = Path.Combine(run.InstallDir, "Sumo21.exe");
                Assert.True(File.Exists(exe));
                Assert.True(File.Exists(Path.Combine(run.InstallDir, "SMT21.dll")));
                Assert.Equal("\"" + exe + "\" \"%1\"", run.RegistryValue(@"Software\Classes\Sumo.Project\shell\open\command", ""));
                // Under Mono the shortcut is a text file with an Exec line naming the program.
                Assert.Contains("Exec=\"" + exe + "\"", File.ReadAllLines(Path.Combine(run.Home, "Zenlania", "Sumo21", "Sumo21.lnk")));
                Assert.True(File.Exists(run.RegistryValue(@"Software\Classes\Sumo.Project\DefaultIcon", "")));
                Assert.True(File.Exists(run.RegistryValue(@"Software\Classes\Sumo.Project.Mail\DefaultIcon", "")));
            }
        }

        [Fact]
        public void Uninstall_RemovesWhatTheInstallPutThere()
        {
            using (InstallerRun run = new InstallerRun())
            {
                run.Run("config", "1|install|ok|tome|" + run.InstallDir + "#;#" + run.WorkDir, "exitonfinish");
                // A file made after the install, under the working folder.
                Directory.CreateDirectory(Path.Combine(run.WorkDir, "Logs"));
                File.WriteAllText(Path.Combine(run.WorkDir, "Logs", "sumo.log"), "x");

                run.Run("uninstall", "config", "1|uninstall", "exitonfinish");

                Assert.Empty(Directory.GetFileSystemEntries(run.InstallDir));
                // The working folder is emptied even of files the install did not write.
                Assert.Empty(Directory.GetFileSystemEntries(run.WorkDir));
                Assert.False(run.RegistryKeyExists(@"Software\Zenlania\Sumo21"));
                Assert.False(run.RegistryKeyExists(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Sumo21"));
                Assert.False(run.RegistryKeyExists(@"Software\Classes\Sumo.Project"));
                Assert.False(run.RegistryKeyExists(@"Software\Classes\Sumo.Project.Mail"));
                Assert.False(run.RegistryKeyExists(@"Software\Classes\.sumo"));
            }
        }

        [Fact]
        public void InstalledUninstallExe_RemovesTheInstallAndExits()
        {
            using (InstallerRun run = new InstallerRun())
            {
                run.Run("config", "1|install|ok|tome|" + run.InstallDir + "#;#" + run.WorkDir, "exitonfinish");

                // Named uninstall.exe it uninstalls without the "uninstall" word, and on closing
                // tries to have cmd.exe delete it.
                run.RunExe(Path.Combine(run.InstallDir, "uninstall.exe"), "config", "1|uninstall", "exitonfinish");

                // The install folder must be empty afterwards, the exe included.
                Assert.Empty(Directory.GetFileSystemEntries(run.InstallDir));
            }
        }
    }
}
