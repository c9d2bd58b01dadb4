/*
 * Event data with a writable message. ProgressEventArgs extends it with a writable integer
 * Progress that is passed in alongside the message.
 */
using System;

namespace Sumo.Support.EventArguments
{
    class StringEventArgs : EventArgs
    {
        public string Message { get; set; }

        public StringEventArgs(string message)
        {
            Message = message;
        }
    }

    class ProgressEventArgs : StringEventArgs
    {
        public int Progress { get; set; }

        public ProgressEventArgs(string message, int progress)
            : base(message)
        {
            Progress = progress;
        }
    }
}
