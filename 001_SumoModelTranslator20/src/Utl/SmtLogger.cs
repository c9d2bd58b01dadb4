/*
 * Writes log lines to an smt.log file in a given folder or, when there is none, to the console.
 * Error and info entries are also sent to Trace without a timestamp. LogError and LogInfo write
 * "type - module - message" and, for the file or console, prefix the UTC time. Log writes only to
 * the file and is dropped when no file is open. After Dispose, output that has a console fallback
 * goes to the console.
 */
namespace Utl
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;

	public class SmtLogger : ISumoLogger, IFileLogger, IDisposable
    {
		private readonly StreamWriter logWriter;
		private bool disposed;

		public SmtLogger()
		{
		}

		public SmtLogger(string logPath)
        {
			// The trailing backslash makes GetDirectoryName return the folder itself. "C:\logs"
			// becomes "C:\logs\", so the file is "C:\logs\smt.log"; without it the result would be
			// "C:\smt.log".
			if (!logPath.EndsWith(@"\"))
			{
				logPath += @"\";
			}

			string filePath = Path.GetDirectoryName(logPath) + @"\smt.log";
			logWriter = File.CreateText(filePath);     
        }

		public void LogError(string moduleName, string message)
		{
			Log2(@"Error", moduleName, message);
		}

		public void LogInfo(string moduleName, string message)
		{
			Log2(@"Info", moduleName, message);
		}

		public void NewLine()
		{
			Trace.WriteLine(@"");
			// Goes to the console only when the file is not available.
			if (LogToFile())
			{
				return;
			}

			Console.WriteLine();
		}

		public void Log(string message)
		{
            // Empty type and module give file lines such as " -  - text"; nothing goes to the
            // console.
            Log1(@"", @"", message);
        }

		#region Implementation

		private void Log2(string logType, string moduleName, params object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return;
			}

			(string message, string traceMessage) = PrepareMessage(logType, moduleName, args);
			Trace.WriteLine(message);
			if (LogToFile(traceMessage))
			{
				return;
			}

			Console.WriteLine(traceMessage);
		}

        private void Log1(string logType, string moduleName, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            (string message, string _) = PrepareMessage(logType, moduleName, args);
            LogToFile(message);
        }

        private (string, string) PrepareMessage(string logType, string moduleName, params object[] args)
        {
	        // Builds "{0} - {1}…" with one placeholder per argument. Message text is passed as an
	        // argument, so braces inside it are not read as placeholders.
	        string argMessages = string.Format(string.Join(@" - ", Enumerable.Range(0, args.Length).Select(i => @"{" + i + @"}")), args);
	        string message = string.Format(@"{0} - {1} - {2}", logType, moduleName, argMessages);
	        string traceMessage = string.Format(@"{0} - {1} - {2} - {3}", DateTime.UtcNow.ToLongTimeString(), logType, moduleName, argMessages);
	        return (message, traceMessage);
        }

        private bool LogToFile(string message)
        {
	        if (logWriter == null || disposed)
	        {
		        return false;
	        }

	        logWriter.WriteLine(message);
	        return true;
        }

        private bool LogToFile()
        {
	        if (logWriter == null || disposed)
	        {
		        return false;
	        }

	        logWriter.WriteLine();
	        return true;
        }

        /// <summary>
        /// Closes the writer only on the first call made with disposing true and an open writer;
        /// every other case returns without effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
	        if (logWriter == null)
	        {
		        return;
	        }

	        if (disposed)
	        {
		        return;
	        }

	        if (!disposing)
	        {
		        return;
	        }

	        logWriter.Dispose();
	        disposed = true;
        }

        public void Dispose()
        {
	        Dispose(disposing: true);
        }

        #endregion

    }
}
