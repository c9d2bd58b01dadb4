using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace Program.Tests.Installer
{
    /// <summary>
    /// Runs the built Install.exe under Mono in a throw-away home folder, so that sumo.ini, the
    /// HKCU registry (~/.mono/registry) and the start-menu shortcuts stay out of the real home.
    /// </summary>
    sealed class InstallerRun : IDisposable
    {
        public InstallerRun()
        {
            // A fresh root per run, so runs never share a home, registry or install.
            Root = Path.Combine(Path.GetTempPath(), "p002" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(Root, "home");
            InstallDir = Path.Combine(Root, "inst");
            WorkDir = Path.Combine(Root, "work");
            Directory.CreateDirectory(Home);
        }

        public string Root { get; private set; }
        public string Home { get; private set; }
        public string InstallDir { get; private set; }
        public string WorkDir { get; private set; }

        public string IniFile { get { return Path.Combine(Home, ".config", "Zenlania", "Sumo21", "sumo.ini"); } }

        public void Run(params string[] args)
        {
            // The installer's own output folder: beside it are its libraries and Install.exe.config
            // (the binding redirects that its resources need).
            string testDir = Path.GetDirectoryName(new Uri(typeof(InstallerRun).Assembly.CodeBase).LocalPath);
            // The test assembly sits in bin/<configuration>/<framework>, so the parent folder's
            // name is the build configuration, used again for Install.exe.
            string config = Path.GetFileName(Path.GetDirectoryName(testDir));
            RunExe(Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", "..", "002_Install", "bin", config, "net48", "Install.exe")), args);
        }

        public void RunExe(string exe, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono");
            // Each argument is quoted, so paths with spaces stay whole.
            psi.Arguments = "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\""));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Home;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["HOME"] = Home;
            // With the XDG variables gone, the standard ~/.config and ~/.local/share defaults
            // under HOME apply, where IniFile looks.
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (Process p = Process.Start(psi))
            {
                // Kept for the messages of the exceptions below.
                string err = p.StandardError.ReadToEndAsync().Result;
                // Two minutes at most; past that the process is killed and the test fails.
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    throw new TimeoutException("Install.exe did not finish: " + err);
                }
                if (p.ExitCode != 0)
                    throw new Exception("Install.exe exited with " + p.ExitCode + ": " + err);
            }
        }

        /// <summary>
        /// A value from Mono's per-user registry store under the throw-away home, or null.
        /// </summary>
        public string RegistryValue(string key, string name)
        {
            // Mono stores each key as a lowercased folder path holding values.xml.
            string file = Path.Combine(Home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            if (!File.Exists(file))
                return null;
            foreach (XElement v in XDocument.Load(file).Root.Elements("value"))
                if ((string)v.Attribute("name") == name)
                    return v.Value;
            return null;
        }

        public bool RegistryKeyExists(string key)
        {
            return Directory.Exists(Path.Combine(Home, ".mono", "registry", "CurrentUser", key.ToLowerInvariant().Replace('\\', '/')));
        }

        public void Dispose()
        {
            try
            {
                // Extracted files are read-only; an IOException during cleanup is swallowed so it
                // does not fail the test.
                foreach (string f in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                    File.SetAttributes(f, FileAttributes.Normal);
                Directory.Delete(Root, true);
            }
            catch (IOException) { }
        }
    }
}
