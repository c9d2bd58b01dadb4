// Stands in for the native-method declarations of the CSUACSelfElevation sample (token queries in
// advapi32.dll), with only the members that 002_Install calls. On Windows they call the real API;
// where advapi32 is absent (Mono on Linux) the first call throws DllNotFoundException.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CSUACSelfElevation
{
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeLimited = 3
    }

    public enum TOKEN_INFORMATION_CLASS
    {
        TokenElevationType = 18,
        TokenLinkedToken = 19
    }

    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityIdentification = 1
    }

    /// <summary>
    /// Owns a token handle and closes it with CloseHandle.
    /// </summary>
    public class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true)
        {
        }

        public SafeTokenHandle(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }

    public static class NativeMethods
    {
        public const uint TOKEN_DUPLICATE = 0x0002;
        public const uint TOKEN_QUERY = 0x0008;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenProcessToken(IntPtr hProcess, uint desiredAccess, out SafeTokenHandle hToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetTokenInformation(SafeTokenHandle hToken, TOKEN_INFORMATION_CLASS tokenInfoClass, IntPtr pTokenInfo, int tokenInfoLength, out int returnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DuplicateToken(SafeTokenHandle ExistingTokenHandle, SECURITY_IMPERSONATION_LEVEL ImpersonationLevel, out SafeTokenHandle DuplicateTokenHandle);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
