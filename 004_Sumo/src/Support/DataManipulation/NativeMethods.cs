/*
 * Wraps Win32 calls from kernel32 and user32 through P/Invoke. It covers loading a native library
 * and binding its exports to delegates, the process error mode and thread execution state, showing
 * a form topmost without taking focus, sending window messages with rich edit text-mode constants,
 * and converting a long path to its short form. Delegates made by GetFunction point into the
 * module loaded by LoadLibrary, so FreeLibrary on that handle must come after their last call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Sumo.Support.DataManipulation
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Passed together to SetThreadExecutionState, these keep the system from sleeping until a
        /// later call passes ES_CONTINUOUS alone.
        /// </summary>
        public const uint ES_CONTINUOUS = 0x80000000;
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;

        /// <summary>
        /// ShowWindow command that shows the window at its current size and position without
        /// activating it.
        /// </summary>
        private const int SW_SHOWNOACTIVATE = 4; // wParam

        /// <summary>
        /// An insert-after handle of -1 places the window above all non-topmost windows.
        /// </summary>
        private const int HWND_TOPMOST = -1;       // lParam

        private const uint SWP_NOACTIVATE = 0x0010; // uFlags

        /// <summary>
        /// ANSI marshalling with best-fit mapping off, so characters with no ANSI match are not
        /// swapped for look-alikes; returns IntPtr.Zero when loading fails.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form, hence CharSet.Ansi; it returns IntPtr.Zero
        /// when the module has no export of that name.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Flags enum, so modes combine with |; SetErrorMode returns the previous mode, which a
        /// caller can pass back to restore it.
        /// </summary>
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        [DllImport("kernel32.dll")]
        public static extern ErrorModes SetErrorMode(ErrorModes uMode);

        /// <summary>
        /// Looks up an export of a module handle by name and wraps it as a delegate of the given
        /// type, which must match the native signature; a failed lookup throws
        /// InvalidOperationException naming the export.
        /// </summary>
        public static Delegate GetFunction(IntPtr pDll, string name, Type type)
        {
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, name);
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                throw new InvalidOperationException(name + " not found");
            }
            // Throws ArgumentException if type is not a non-generic delegate type.
            Delegate function = Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall,
                                                                      type);
            if (function == null)
            {
                throw new InvalidOperationException(name + " not found");
            }
            return function;
        }

        /// <summary>
        /// Returns the previous execution state, or zero on failure.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(int hWnd, int hWndInsertAfter,
                                                int X, int Y, int cx, int cy,
                                                uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
                                                int X, int Y, int cx, int cy,
                                                uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Two steps: ShowWindow makes the form visible without activation, then SetWindowPos lifts
        /// it into the topmost band at its current bounds, again without activation, so keyboard
        /// focus stays where it was. Reading frm.Handle creates the window handle if it does not
        /// exist yet.
        /// </summary>
        public static void ShowInactiveTopmost(Form frm)
        {
            ShowWindow(frm.Handle, SW_SHOWNOACTIVATE);
            // Handles are passed at full pointer width.
            SetWindowPos(frm.Handle, new IntPtr(HWND_TOPMOST),
                         frm.Left, frm.Top, frm.Width, frm.Height,
                         SWP_NOACTIVATE);
        }

        /// <summary>
        /// Blocks until the target window procedure has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Rich edit messages are offsets from WM_USER: EM_SETTEXTMODE is 0x400 + 89 = 0x459 and
        /// EM_GETTEXTMODE is 0x45A.
        /// </summary>
        public const int WM_USER = 0x400;
        public const int EM_SETTEXTMODE = WM_USER + 89;
        public const int EM_GETTEXTMODE = WM_USER + 90;

        /// <summary>
        /// Bit flags combined with |, taking at most one from each pair: plain or rich text, single
        /// or multilevel undo, single or multiple code pages.
        /// </summary>
        public const int TM_PLAINTEXT = 1;
        public const int TM_RICHTEXT = 2;
        public const int TM_SINGLELEVELUNDO = 4;
        public const int TM_MULTILEVELUNDO = 8;
        public const int TM_SINGLECODEPAGE = 16;
        public const int TM_MULTICODEPAGE = 32;

        /// <summary>
        /// SetLastError = true lets the Win32Exception below pick up the error code of a failed
        /// call.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int GetShortPathName(String longPath,
                                                   StringBuilder shortPath,
                                                   int bufSize);

        /// <summary>
        /// Returns the short form of an existing path; the buffer holds up to 259 characters.
        /// </summary>
        public static string GetShortName(string sLongFileName)
        {
            var shortPath = new StringBuilder(259);
            if (GetShortPathName(sLongFileName, shortPath, shortPath.Capacity) == 0)
            {
                // The parameterless constructor reads Marshal.GetLastWin32Error, so the exception
                // carries the reason GetShortPathName returned 0, such as a path that does not
                // exist.
                throw new System.ComponentModel.Win32Exception();
            }
            return shortPath.ToString();
        }
    }
}
