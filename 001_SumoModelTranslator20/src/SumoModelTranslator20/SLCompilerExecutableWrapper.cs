/*
 * Runs slcompiler.exe from the install path against the configured input file, writing to the
 * configured output. It temporarily moves the process working directory to the build path and
 * restores it afterwards. Success is decided from the text the run returns.
 */
using System;
using System.Linq;
using System.IO;

namespace SumoModelTranslator20
{
    class SLCompilerExecutableWrapper : SLCompilerAbstractWrapper
    {
        public override Boolean SLCompile()
        {
            // The previous working directory is saved so the finally block can restore it whether
            // the run succeeds or throws.
            var currentDir = Directory.GetCurrentDirectory();

            String result;
            try
            {
                // Environment.CurrentDirectory is process-wide, so for the length of the run every
                // relative path in the process resolves against the build path. The relative
                // "build\\slcsrc" below depends on this.
                Environment.CurrentDirectory = _buildPath;
                var runner = new ExternalRunner(Path.Combine(PlantFactory21.GetInstallPath(), "slcompiler.exe"));
                runner.AddArg(_inFile);
                runner.AddArg("-srcdir");

                // The source output folder is created on demand under the build path, so the tool
                // is always given an existing -srcdir.
                String src = Path.Combine(Environment.CurrentDirectory, "build\\slcsrc");
                if (!Directory.Exists(src))
                {
                    Directory.CreateDirectory(src);
                }

                runner.AddArg(src);
                runner.AddArg("-o");
                runner.AddArg(_outFile);

                result = runner.Run();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as ApplicationException with the original kept as the
                // inner exception. This covers an unset build path, a missing tool and a failed
                // run.
                throw new ApplicationException("Compilation error detected: " + e.Message, e);
            }
            finally
            {
                Environment.CurrentDirectory = currentDir;
            }

            // The check is case-insensitive because of ToLower. Output such as "0 Errors" also
            // contains "error" and therefore returns false. A null result returns false.
            return result != null && !result.ToLower().Contains("error");
        }

    }
}
