// Stands in for the FolderSelect.FolderSelectDialog helper (a folder picker built on the Vista
// file dialog through reflection). Only the members that 002_Install calls; a plain WinForms
// FolderBrowserDialog does the work.
using System.Windows.Forms;

namespace FolderSelect
{
    public class FolderSelectDialog
    {
        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        /// <summary>
        /// True when the user confirmed a folder; FileName then holds it.
        /// </summary>
        public bool ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = InitialDirectory;
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
