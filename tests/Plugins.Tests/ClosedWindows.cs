using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Program.Tests
{
    /// <summary>
    /// Test helper: the program makes one main window and ends with it, so the handlers its panels
    /// register for good on the program's events never outlive it. Tests that make and dispose a
    /// main window in this shared process drop those handlers, so that a later test's start does
    /// not call into disposed panels.
    /// </summary>
    internal static class ClosedWindows
    {
        public static void DropHandlers()
        {
            Type handling = typeof(Sumo.Support.DataManipulation.Event).Assembly.GetType("Sumo.Support.DataManipulation.EventHandling");
            var events = (List<WeakReference>)handling.GetField("_events", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (events)
            {
                foreach (WeakReference w in events)
                {
                    object ev = w.Target;
                    if (ev == null) continue;
                    Type t = ev.GetType();
                    while (t.GetField("_handlers", BindingFlags.Instance | BindingFlags.NonPublic) == null)
                        t = t.BaseType;
                    var handlers = (IList)t.GetField("_handlers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ev);
                    lock (handlers)
                    {
                        for (int i = handlers.Count - 1; i >= 0; i--)
                        {
                            var handler = (Delegate)handlers[i].GetType().GetProperty("Key").GetValue(handlers[i]);
                            if (handler.Target is Control c && c.IsDisposed)
                                handlers.RemoveAt(i);
                        }
                    }
                }
            }
        }
    }
}
