using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Program.Tests.Gui
{
    /// <summary>
    /// Test helper: finds the top-level windows of the X display the tests run on (xvfb) by
    /// title, and asks one to close the way a window manager's close button does.
    /// </summary>
    internal static class X11Windows
    {
        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr w, bool propagate, IntPtr mask, ref XClientMessageEvent ev);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XSetErrorHandler(IntPtr handler);

        // Other test processes share the display: a window closed during the walk is skipped, not fatal.
        private delegate int XErrorHandler(IntPtr display, IntPtr error);
        private static readonly XErrorHandler IgnoreErrors = (d, e) => 0;

        [StructLayout(LayoutKind.Sequential, Size = 192)] // sizeof(XEvent)
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr l0, l1, l2, l3, l4;
        }

        /// <summary>Titles of all named windows on the display.</summary>
        public static List<string> Titles()
        {
            var result = new List<string>();
            Walk((d, w, title) => { result.Add(title); return false; });
            return result;
        }

        /// <summary>Sends WM_DELETE_WINDOW to the first window with this title; false if none.</summary>
        public static bool Close(string title)
        {
            return Walk((d, w, t) =>
            {
                if (t != title) return false;
                var ev = new XClientMessageEvent
                {
                    type = 33, // ClientMessage
                    display = d,
                    window = w,
                    message_type = XInternAtom(d, "WM_PROTOCOLS", false),
                    format = 32,
                    l0 = XInternAtom(d, "WM_DELETE_WINDOW", false),
                };
                XSendEvent(d, w, false, IntPtr.Zero, ref ev);
                XFlush(d);
                return true;
            });
        }

        private static bool Walk(Func<IntPtr, IntPtr, string, bool> visit)
        {
            IntPtr d = XOpenDisplay(IntPtr.Zero);
            if (d == IntPtr.Zero) throw new InvalidOperationException("no X display (run under xvfb-run)");
            IntPtr handler = XSetErrorHandler(Marshal.GetFunctionPointerForDelegate(IgnoreErrors));
            try { return Walk(d, XDefaultRootWindow(d), visit); }
            finally { XCloseDisplay(d); XSetErrorHandler(handler); }
        }

        private static bool Walk(IntPtr d, IntPtr w, Func<IntPtr, IntPtr, string, bool> visit)
        {
            if (XFetchName(d, w, out IntPtr name) != 0 && name != IntPtr.Zero)
            {
                string title = Marshal.PtrToStringAnsi(name);
                XFree(name);
                if (visit(d, w, title)) return true;
            }
            if (XQueryTree(d, w, out _, out _, out IntPtr children, out uint count) == 0) return false;
            try
            {
                for (int i = 0; i < count; i++)
                    if (Walk(d, Marshal.ReadIntPtr(children, i * IntPtr.Size), visit)) return true;
            }
            finally { if (children != IntPtr.Zero) XFree(children); }
            return false;
        }
    }
}
