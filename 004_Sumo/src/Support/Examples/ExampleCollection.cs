/*
 * Builds a name-keyed set of examples by scanning the subfolders of a base directory and taking a
 * project file and a preview image from each one.
 */
using System.Collections.Generic;
using System.IO;
using Sumo.Logic.Projects;

namespace Sumo.Support.Examples
{
	class ExampleCollection
	{
		public Dictionary<string, Example> Examples {get; private set;}

        public ExampleCollection()
        {
            this.Examples = new Dictionary<string, Example>();
        }
        

        /// <summary>
        /// Each subfolder becomes one example named after the last segment of its path. Folders
        /// with no file ending in sumo are skipped, and otherwise the first match is used.
        /// Examples.Add throws if a name is already present, so loading the same folder twice
        /// fails.
        /// </summary>
        public void LoadExamples(string basedir, string viewdir)
        {
            DirectoryInfo di = new DirectoryInfo(basedir);

            foreach (DirectoryInfo diInner in di.GetDirectories())
            {
                Example ex = new Example();
                ex.DirPath = diInner.FullName;
                ex.Editable = false;
                ex.Name = ex.DirPath.Substring(ex.DirPath.Replace('\\', '/').LastIndexOf('/') + 1);

                FileInfo[] fia = diInner.GetFiles("*sumo");

                if (fia == null || fia.Length == 0)
                    continue;

                ex.FullPath = fia[0].FullName;

                Examples.Add(ex.Name, ex);

                ex.Image = BasicProjectPackager.GetProjectImage(ex.FullPath);
            }
        }
	}
}
