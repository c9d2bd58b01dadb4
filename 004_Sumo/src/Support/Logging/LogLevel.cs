using System;

namespace Sumo.Support.Logging
{
    /// <summary>
    /// Priority of the log entries
    /// </summary>
    [Flags]
    internal enum LogLevel
    {
        /// <summary>
        /// Bit flags so levels can be combined; AUTO is -1, with all bits set, so it must not be
        /// tested as a flag.
        /// </summary>
        AUTO = -1,
        TRACE = 1,
        DEBUG = 2,
        INFO = 4,
        ERROR = 8,
        FATAL = 16
    }
}
