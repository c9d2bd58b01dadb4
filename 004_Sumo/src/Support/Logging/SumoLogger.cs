/*
 * Writes timestamped log lines to one file shared by the whole process through static methods, and
 * also acts as an ISumoLogger instance that is handed to ProcessCode. Init must run first: until
 * it opens the file, every log call is dropped because the writer is null. Each public method
 * checks its level against the flags set by SetLogFlags. A private log overload then writes the
 * line under a lock and flushes it at once, so lines from different threads do not interleave.
 * Close ends the file at shutdown.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using Utl;

namespace Sumo.Support.Logging
{
    internal class SumoLogger : ISumoLogger
    {
        #region static private instance parameters

        private static StreamWriter _writer = null;
        private static string _filePath = null;
        private static LogLevel _level = LogLevel.AUTO;       // input only from main program
        private static string _timeStampFormat = null;
        /// <summary>
        /// Serialises writes from all threads so that a prefix and its message stay together on one
        /// line.
        /// </summary>
        static readonly Lock _lock = new Lock();

        #endregion

        public static string FilePath => _filePath;

        /// <summary>
        /// Set by Init; stays null if Init never ran or failed.
        /// </summary>
        public static ISumoLogger XLSXLibLogger { get; private set; }

        /// <summary>
        /// Opens the log file and writes the header
        /// </summary>
        public static void Init(string filePath)
        {
            // Set before the file opens so the header lines written by PrintWelcome and
            // PrintVersion carry a timestamp.
            _timeStampFormat = "yyyy-MM-dd HH:mm:ss.fff";

            try
            {
                _filePath = filePath;
                // FileMode.Create truncates an existing file of the same name; FileShare.Read lets
                // other programs read the log while it is open.
                _writer = new StreamWriter(new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
                PrintWelcome();
                PrintVersion();
                XLSXLibLogger = new SumoLogger();
            }
            catch (Exception e)
            {
                // On failure the writer is reset so later calls are dropped, and the error is
                // rethrown as an IOException that names the path and keeps the cause as its inner
                // exception.
                _writer = null;
                throw new IOException(string.Format("Unable to open logging in file '{0}'", filePath), e);
            }
        }

        public static void SetLogFlags(LogLevel level)
        {
            // Affects only lines written afterwards; the header written by Init uses whatever
            // level was set at that time.
            _level = level;
        }

        public static void Close()
        {
            try
            {
                // Any error, including Init never having run, is swallowed so shutdown can
                // continue.
                _writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method, argument evaluation included, from
        /// builds that lack the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogTrace(LogCategory category, string logMessage)
        {
            if (isActive(LogLevel.TRACE)) { log(LogLevel.TRACE, category.ToString(), logMessage); }
        }

        public static void LogDebug(LogCategory category, string logMessage)
        {
            if (isActive(LogLevel.DEBUG)) { log(LogLevel.DEBUG, category.ToString(), logMessage); }
        }

        /// <summary>
        /// Print some information about the calculation and program using (event-save) this function.
        /// </summary>
        public static void LogInfo(LogCategory category, string logMessage)
        {
            if (isActive(LogLevel.INFO)) { log(LogLevel.INFO, category.ToString(), logMessage); }
        }

        public static void LogError(LogCategory category, string logMessage)
        {
            if (isActive(LogLevel.ERROR)) { log(LogLevel.ERROR, category.ToString(), logMessage); }
        }

        public static void LogFatal(LogCategory category, string logMessage)
        {
            if (isActive(LogLevel.FATAL)) { log(LogLevel.FATAL, category.ToString(), logMessage); }
        }

        public static void LogException(Exception ex)
        {
            // The exception type and message are logged as FATAL and the stack trace as ERROR, so
            // each part appears only if its own level is active.
            if (isActive(LogLevel.FATAL)) { log(LogLevel.FATAL, LogCategory.EXCEPTION.ToString(), ex.GetType().ToString() + ": " + ex.Message); }
            if (isActive(LogLevel.ERROR)) { log(LogLevel.ERROR, LogCategory.EXCEPTION.ToString(), "Stack trace: \n" + ex.StackTrace); }
        }

        [Conditional("DEBUG")]
        public static void LogTrace(LogCategory category, string format, params object[] arg)
        {
            if (isActive(LogLevel.TRACE)) { log(LogLevel.TRACE, category.ToString(), format, arg); }
        }

        public static void LogDebug(LogCategory category, string format, params object[] arg)
        {
            if (isActive(LogLevel.DEBUG)) { log(LogLevel.DEBUG, category.ToString(), format, arg); }
        }

        /// <summary>
        /// Print some information about the calculation and program using (event-save) this function.
        /// </summary>
        public static void LogInfo(LogCategory category, string format, params object[] arg)
        {
            if (isActive(LogLevel.INFO)) { log(LogLevel.INFO, category.ToString(), format, arg); }
        }

        public static void LogError(LogCategory category, string format, params object[] arg)
        {
            if (isActive(LogLevel.ERROR)) { log(LogLevel.ERROR, category.ToString(), format, arg); }
        }

        public static void LogFatal(LogCategory category, string format, params object[] arg)
        {
            if (isActive(LogLevel.FATAL)) { log(LogLevel.FATAL, category.ToString(), format, arg); }
        }

        /// <summary>
        /// The message is passed as an argument, so braces in it are written as they are and not
        /// read as placeholders.
        /// </summary>
        private static void log(LogLevel level, string category, string logMessage)
        {
            if (_writer != null)
            {
                _lock.Protect(() =>
                {
                    // The level is padded to 8 characters and the category to 18 so the columns
                    // line up, as in "[INFO    ] [SETUP             ] text".
                    _writer.WriteLine("{0} [{1,-8}] [{2,-18}] {3}", DateTime.Now.ToString(_timeStampFormat), level.ToString(), category.ToString(), logMessage);
                    _writer.Flush();
                });
            }
        }

        /// <summary>
        /// Here the caller's text is a format string, so literal braces in it must be doubled.
        /// </summary>
        private static void log(LogLevel level, string category, string format, params object[] arg)
        {
            if (_writer != null)
            {
                _lock.Protect(() =>
                {
                    // Both writes happen inside one lock so no other line can land between the
                    // prefix and its message.
                    _writer.Write("{0} [{1,-8}] [{2,-18}] ", DateTime.Now.ToString(_timeStampFormat), level.ToString(), category.ToString());
                    _writer.WriteLine(format, arg);
                    _writer.Flush();
                });
            }
        }

        private static bool isActive(LogLevel level)
        {
            // True only when every bit of the requested level is also set in the current flags,
            // because HasFlag compares bits.
            return _level.HasFlag(level);
        }

        private static void PrintWelcome()
        {
            // The header goes through LogInfo, so it is written only when INFO is active.
            LogInfo(LogCategory.SETUP, "");
            LogInfo(LogCategory.SETUP, "---------------------------------------------------------------------");
            LogInfo(LogCategory.SETUP, "-              _________  ___    ___  _____________  _________      -");
            LogInfo(LogCategory.SETUP, "-             /  ___   / /  /   /  / /  __   __   / /  ___   /      -");
            LogInfo(LogCategory.SETUP, "-            /  /  /__/ /  /   /  / /  / /  / /  / /  /  /  /       -");
            LogInfo(LogCategory.SETUP, "-           /  /_____  /  /   /  / /  / /__/ /  / /  /  /  /        -");
            LogInfo(LogCategory.SETUP, "-          /_____   / /  /   /  / /  /      /  / /  /  /  /         -");
            LogInfo(LogCategory.SETUP, "-         ___   /  / /  /   /  / /  /      /  / /  /  /  /          -");
            LogInfo(LogCategory.SETUP, "-        /  /__/  / /  /___/  / /  /      /  / /  /__/  /           -");
            LogInfo(LogCategory.SETUP, "-       /________/ /_________/ /__/      /__/ /________/            -");
            LogInfo(LogCategory.SETUP, "-                                                                   -");
            LogInfo(LogCategory.SETUP, "-                                            Zenlania © 2019        -");
            LogInfo(LogCategory.SETUP, "---------------------------------------------------------------------");
            LogInfo(LogCategory.SETUP, "");
        }

        private static void PrintVersion()
        {
            LogInfo(LogCategory.SETUP, "Version: {0}  {1}", "Sumo21", "21.0.2");
        }

        /// <summary>
        /// The instance members serve XLSXLibLogger; they take a free-text module name as the
        /// category and share the static writer and level check.
        /// </summary>
        public void LogError(string moduleName, string message)
        {
            if (isActive(LogLevel.ERROR)) { log(LogLevel.ERROR, moduleName, message); }
        }

        public void LogInfo(string moduleName, string message)
        {
            if (isActive(LogLevel.INFO)) { log(LogLevel.INFO, moduleName, message); }
        }

        /// <summary>
        /// Has no effect on the log file.
        /// </summary>
        public void NewLine()
        {
        }
    }
}
