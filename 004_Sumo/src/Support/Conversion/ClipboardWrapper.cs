using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Sumo.Support.Logging;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Text clipboard that survives a clipboard held by another program: each call is tried a
    /// few times, and a failure is logged instead of thrown.
    /// </summary>
    static class ClipboardWrapper
    {
        private const int Attempts = 5;
        private const int RetryDelayMs = 50;

        public static void SetText(string text)
        {
            Retry(() =>
            {
                if (string.IsNullOrEmpty(text)) Clipboard.Clear();
                else Clipboard.SetText(text);
                return true;
            }, false, true);
        }

        public static bool ContainsText()
        {
            return Retry(() => Clipboard.ContainsText(), false, false);
        }

        /// <summary>
        /// The clipboard text, "" when there is none or it cannot be read (logged when
        /// reportErrors).
        /// </summary>
        public static string GetText(bool reportErrors)
        {
            return Retry(() => Clipboard.ContainsText() ? Clipboard.GetText() : "", "", reportErrors) ?? "";
        }

        private static T Retry<T>(Func<T> action, T failed, bool reportErrors)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return action();
                }
                catch (ExternalException ex)
                {
                    if (i + 1 >= Attempts)
                    {
                        if (reportErrors) SumoLogger.LogException(ex);
                        return failed;
                    }
                    Thread.Sleep(RetryDelayMs);
                }
            }
        }
    }
}
