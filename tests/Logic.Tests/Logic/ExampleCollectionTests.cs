using System;
using System.IO;
using Sumo.Support.Examples;
using Xunit;

namespace Program.Tests.Logic
{
    public class ExampleCollectionTests
    {
        [Fact]
        public void EachFolderWithASumoFileIsAReadOnlyExample()
        {
            // Each run gets its own temp folder, so leftover or parallel runs never share example
            // folders.
            string dir = Path.Combine(Path.GetTempPath(), "sumoexamples_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Two tanks"));
            // This folder has no .sumo file, so it must not be listed; an empty .sumo file is
            // enough to make the other folder an example.
            Directory.CreateDirectory(Path.Combine(dir, "Only notes"));
            File.WriteAllText(Path.Combine(dir, "Two tanks", "Two tanks.sumo"), "");
            File.WriteAllText(Path.Combine(dir, "Only notes", "readme.txt"), "");
            try
            {
                var examples = new ExampleCollection();
                examples.LoadExamples(dir, Path.Combine(dir, "viewed"));

                Assert.Equal(new[] { "Two tanks" }, examples.Examples.Keys);
                Example ex = examples.Examples["Two tanks"];
                Assert.False(ex.Editable);
                Assert.Equal(Path.Combine(dir, "Two tanks", "Two tanks.sumo"), ex.FullPath);
            }
            finally
            {
                // Recursive delete in finally removes the folder even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
