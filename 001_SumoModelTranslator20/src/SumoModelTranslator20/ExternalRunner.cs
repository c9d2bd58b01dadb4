using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SumoModelTranslator20
{
    /// <summary>Class that implements functioning of an external executable</summary>
    internal class ExternalRunner
    {
        /// <summary>Command to run, without arguments</summary>
        private readonly string Command;
        /// <summary>Arguments</summary>
        private readonly List<string> Arguments;

        public ExternalRunner(string Command)
        {
            this.Command = Command;

            Arguments = new List<string>();
        }

        /// <summary>
        /// Adds an argument to the command
        /// </summary>
        /// <param name="argument"></param>
        public void AddArg(string argument)
        {
            // Each argument is wrapped in double quotes so a path with spaces stays one argument;
            // a quote inside the argument itself is not escaped.
            Arguments.Add("\"" + argument + "\"");
        }

        /// <summary>
        /// Remove arguments
        /// </summary>
        public void ClearArgs()
        {
            Arguments.Clear();
        }

        /// <summary>
        /// Method to run the external executable
        /// </summary>
        /// <returns>StandardOutput</returns>
        public string Run()
        {
            return ExecuteCommand();
        }

        /// <summary>
        /// Setup and run external executable
        /// </summary>
        /// <returns>StandardOutput</returns>
        private string ExecuteCommand()
        {
            try
            {
                // Output redirection needs UseShellExecute false; CreateNoWindow keeps the tool
                // from opening a console window.
                var startInfo = new ProcessStartInfo
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    FileName = Command,
                    Arguments = String.Join(" ", Arguments.ToArray())
                };

                var process = new Process
                {
                    StartInfo = startInfo
                };

                process.Start();
                // Blocks until the tool closes its standard output, and returns whatever was
                // written; the exit code is not checked, so a failing tool still returns its text.
                return process.StandardOutput.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any start or read failure, such as a missing executable, surfaces as
                // ApplicationException with the cause kept as InnerException.
                throw new ApplicationException("External executable command run failed",ex);
            }
        }
    }
}
