// Stands in for the COM interop assembly IWshRuntimeLibrary (Windows Script Host Object Model,
// wshom.ocx), which does not exist outside Windows. Only the members that 002_Install calls:
// WshShell, IWshShell.CreateShortcut / SpecialFolders, IWshShortcut. Save() writes a small text
// shortcut (a freedesktop-style [Desktop Entry] with the target and working folder) under the given
// name instead of a binary .lnk file.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        IWshCollection SpecialFolders { get; }

        object CreateShortcut(string PathLink);
    }

    public interface IWshCollection
    {
        object Item(ref object Index);
    }

    public interface IWshShortcut
    {
        string Description { get; set; }
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }

        void Save();
    }

    public class WshShell : IWshShell
    {
        public IWshCollection SpecialFolders
        {
            get { return new WshCollection(); }
        }

        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>
    /// Special folders by their WSH names; the installer asks for "Desktop" only.
    /// </summary>
    class WshCollection : IWshCollection
    {
        public object Item(ref object Index)
        {
            return Convert.ToString(Index) == "Desktop" ? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) : "";
        }
    }

    class WshShortcut : IWshShortcut
    {
        public WshShortcut(string fullName)
        {
            FullName = fullName;
            Description = "";
            TargetPath = "";
            WorkingDirectory = "";
        }

        private string FullName { get; set; }
        public string Description { get; set; }
        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[Desktop Entry]");
            sb.AppendLine("Type=Application");
            sb.AppendLine("Name=" + Description);
            sb.AppendLine("Exec=\"" + TargetPath + "\"");
            sb.AppendLine("Path=" + WorkingDirectory);
            File.WriteAllText(FullName, sb.ToString());
        }
    }
}
