using System;
using System.Diagnostics;
using System.Threading;
using Sumo.Support.Logging;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Aggregate lock used mostly for synchronization of GUI elements (should not be necessary)
    /// and of all parameters by the simulator.
    /// </summary>
    class Lock
    {
        /// <summary>
        /// Holds the stack trace of the current holder while inside Protect, and "" otherwise;
        /// useful when diagnosing a deadlock.
        /// </summary>
        public String LockedFrom { get; private set; } = "";

        public Thread LockingThread { get; private set; }

        private Object _lock = new Object();

        public void Protect(Action a)
        {
            // The monitor is reentrant, so a nested Protect on the same thread does not block, but
            // its exit resets LockedFrom and LockingThread while the outer call still holds the
            // lock.
            lock (_lock)
            {
                // Environment.StackTrace is captured on every entry, which costs noticeably more
                // than taking the lock itself.
                LockedFrom = Environment.StackTrace;
                LockingThread = Thread.CurrentThread;

                a();

                // Not reached if the action throws, so the holder information then stays set after
                // the lock is released.
                LockedFrom = "";
                LockingThread = null;
            }
        }

        public T Protect<T>(Func<T> a)
        {
            lock (_lock)
            {
                LockedFrom = Environment.StackTrace;
                LockingThread = Thread.CurrentThread;

                T result = a();

                LockedFrom = "";
                LockingThread = null;
                return result;
            }
        }
    }
}
