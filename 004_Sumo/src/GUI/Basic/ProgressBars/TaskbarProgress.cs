/*
 * Drives the taskbar progress indicator through a COM interface. One ITaskbarList3 instance is
 * created when the class is first used. SetState and SetValue forward to it only when the OS check
 * passed and do nothing otherwise.
 */
using System;
using System.Runtime.InteropServices;


using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;




namespace Sumo.GUI.Basic.ProgressBars
{


    /// <summary>
    /// Sets Windows 7 Taskbar progress bar.
    /// </summary>
    internal static partial class TaskbarProgress
    {
        /// <summary>
        /// Calls are skipped entirely on OS versions below 6.1 and off Windows.
        /// </summary>
        private static bool taskbarSupported = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);
        /// <summary>
        /// Static initializers run in textual order, so taskbarSupported must stay above this line
        /// or the instance would never be created.
        /// </summary>
        private static ITaskbarList3 taskbarInstance = taskbarSupported ? (ITaskbarList3)new TaskbarInstance() : null;

        /// <summary>
        /// Methods must stay in the native vtable order, inherited ones included, so none may be
        /// removed or reordered even when unused.
        /// </summary>
        [ComImport()]
        [Guid("ea1afb91-9e28-4b86-90e9-9e9f8a5eefaf")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ITaskbarList3
        {
            /// <summary>
            /// PreserveSig with a void return discards each HRESULT, so native failures raise no
            /// exception.
            /// </summary>
            [PreserveSig]
            void HrInit();
            [PreserveSig]
            void AddTab(IntPtr hwnd);
            [PreserveSig]
            void DeleteTab(IntPtr hwnd);
            [PreserveSig]
            void ActivateTab(IntPtr hwnd);
            [PreserveSig]
            void SetActiveAlt(IntPtr hwnd);
            [PreserveSig]
            void MarkFullscreenWindow(
                [In()]IntPtr hwnd,
                [In(), MarshalAs(UnmanagedType.Bool)] bool fFullscreen);
            [PreserveSig]
            void SetProgressValue(IntPtr hwnd, UInt64 ullCompleted, UInt64 ullTotal);
            [PreserveSig]
            void SetProgressState(IntPtr hwnd, TaskbarStates state);

        }

        /// <summary>
        /// Values are passed straight to the native call, so they must not be renumbered.
        /// </summary>
        public enum TaskbarStates
        {
            NoProgress = 0,
            Indeterminate = 1,
            Normal = 2,
            Error = 4,
            Paused = 8
        }


        public static void SetState(IntPtr windowHandle, TaskbarStates taskbarState)
        {
            if (taskbarSupported)
            {
                taskbarInstance.SetProgressState(windowHandle, taskbarState);
            }
        }

        /// <summary>
        /// The casts truncate fractions, so 2.7 of 10.0 is reported as 2 of 10.
        /// </summary>
        public static void SetValue(IntPtr windowHandle, double progressValue, double progressMax)
        {
            if (taskbarSupported)
            {
                taskbarInstance.SetProgressValue(windowHandle,
                    (ulong)progressValue, (ulong)progressMax);
            }
        }


    }
}
