/*
 * Runs slcompiler.exe from the build folder as a child process and turns its console output into
 * progress updates, error messages and log lines. SLCompile resets the counters, starts the
 * process with both its output and error streams routed to _proc_OutputDataReceived, and blocks
 * until the process exits. The handler updates the task counters, which drive progress over the
 * 40–100 range. Abort is meant for another caller while Running is true: it sets _aborting and
 * kills the process, so SLCompile reports Aborted.
 */
using Sumo.Support.Initialization;
using Sumo.Support.Logging;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Logic.Plants;
using System;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using Sumo.Support.EventArguments;
using Sumo.Translation.Interfaces;
using Sumo.Logic.Projects;

namespace Sumo.Translation
{
    class SLCompilerExeWrapper : SLCompilerAbstractWrapper
    {
        System.Text.UTF8Encoding _encoding = new UTF8Encoding();
        private Process _proc;
        private int _totalTasks;
        private int _tasksFinished;
        private bool _aborting;
        private Lock _lock = new Lock();
        public SLCompilerExeWrapper()
        {
            Running = false;
        }
        IntPtr pDll = IntPtr.Zero;

        public override bool Init()
        {
            return true;
        }

        /// <summary>
        /// The result is decided only after the process ends. An abort takes precedence; otherwise
        /// success means _outFile exists. The exit code is not read. The working directory is
        /// switched to _buildPath for the run and restored in finally, even when starting the
        /// process throws.
        /// </summary>
        public override CompilationResult SLCompile()
        {
            SumoLogger.LogDebug(LogCategory.ENGINE, "Requesting SLCompile lock");
            return _lock.Protect(() =>
            {
                _aborting = false;
                _totalTasks = 0;
                _tasksFinished = 0;
                SumoLogger.LogDebug(LogCategory.ENGINE, "Begin SLCompile");
                String oldPath = System.IO.Directory.GetCurrentDirectory();
                Running = true;
                try
                {
                    Directory.SetCurrentDirectory(_buildPath);
                    _proc = new Process();
                    // Path values are wrapped in quotes so that a path containing spaces stays a
                    // single argument. The line count and the compiler flags from the INI file are
                    // inserted without quotes.
                    _proc.StartInfo.Arguments = string.Format("\"{0}\" -o \"{1}\" -srcdir \"{2}\" -bp \"{3}\" -lines {4} -guessbuild -compileFlags {5} -cp \"{6}\"", _inFile, _outFile, _srcPath, _buildPath, _linesSplit, INIManager.Instance["SLCompiler_CompilerFlags"], INIManager.Instance["CustomDLL_Folder"]);
                    _proc.StartInfo.UseShellExecute = false;
                    _proc.StartInfo.FileName = Path.Combine(_buildPath, "slcompiler.exe");
                    _proc.StartInfo.RedirectStandardInput = true;
                    _proc.StartInfo.RedirectStandardOutput = true;
                    _proc.StartInfo.RedirectStandardError = true;
                    _proc.StartInfo.CreateNoWindow = true;
                    // Putting _buildPath first in the child's PATH makes DLLs stored next to
                    // slcompiler.exe take precedence over any others during the search.
                    _proc.StartInfo.EnvironmentVariables["PATH"] = _buildPath + Path.PathSeparator + _proc.StartInfo.EnvironmentVariables["PATH"];
                    _proc.OutputDataReceived += new DataReceivedEventHandler(_proc_OutputDataReceived);
                    _proc.ErrorDataReceived += new DataReceivedEventHandler(_proc_OutputDataReceived);
                    // Start the process and wait
                    _proc.Start();
                    // Asynchronous reading has to start after Start and before WaitForExit so that
                    // the redirected pipes keep being drained while the process runs.
                    _proc.BeginOutputReadLine();
                    _proc.BeginErrorReadLine();
                    _proc.WaitForExit();
                }
                catch (Exception e)
                {
                    SumoLogger.LogException(e);
                    // Failures are logged and then rethrown inside a wrapping exception, so an
                    // exception never comes back as a Failed result.
                    throw new Exception("Compilation error detected: " + e.Message, e);
                }
                finally
                {
                    Directory.SetCurrentDirectory(oldPath);
                    Running = false;
                }
                if (_aborting)
                {
                    return CompilationResult.Aborted;
                }
                else if (SumoFileHandler.Exists(_outFile))
                {
                    return CompilationResult.Succeed;
                }
                return CompilationResult.Failed;
            });
        }

        private void _proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Setting the culture to invariant makes the integer parse and progress.ToString
            // independent of the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string data = e.Data;
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }
            if (data.StartsWith("Number of tasks: "))
            {
                try
                {
                    // Substring(17) skips the 17-character prefix, and four more tasks are added
                    // on top. For "Number of tasks: 16", _totalTasks becomes 20; after 10 "Task:"
                    // lines, progress is 40 + 10*60/20 = 70. An unparsable number sets the total
                    // to 0, which turns off progress broadcasts.
                    _totalTasks = Convert.ToInt32(data.Substring(17)) + 4; // assume 4 tasks before
                }
                catch
                {
                    _totalTasks = 0;
                }
            }
            else if (data.StartsWith("Task:"))
            {
                // Guesstimate the compilation progress
                _tasksFinished++;
                if (_totalTasks > 0)
                {
                    int progress = 40 + _tasksFinished * 60 / (_totalTasks);
                    TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SLCOMPILERPROGRESS", progress.ToString()));
                }
            }
            else if (data.StartsWith("[Error]:"))
            {
                // Lines that start with "[Error]:" also become ModelBuilding error messages. Every
                // non-blank line, these included, is logged afterwards.
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, data, "-", BasicErrorTypes.Error));
            }
            SumoLogger.LogInfo(LogCategory.SLCOMPILER, data);
        }

        /// <summary>
        /// Does nothing unless SLCompile is running. The flag is set before the kill so that
        /// SLCompile returns Aborted once WaitForExit returns.
        /// </summary>
        public override void Abort()
        {
            if (Running)
            {
                _aborting = true;
                if (_proc != null && !_proc.HasExited)
                {
                    _proc.Kill();
                }
            }
        }
    }
}
