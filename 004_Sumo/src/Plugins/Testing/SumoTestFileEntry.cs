/*
 * Pairs a test model's full file path with the name of the test directory that holds it.
 */
namespace Sumo.Plugins.Testing
{
	class SumoTestFileEntry
	{
		public string RelativeDirectory { get; set; }
		public string FullPath { get; set; }

		public SumoTestFileEntry(string fullpath, string reldir)
		{
			RelativeDirectory = reldir;
			FullPath = fullpath;
		}
	}
}
