/*
 * Provides static helpers shared by the installer: version constants, theme images and pens,
 * command-line flags, and font sizing tied to form height. It also checks for administrator rights
 * and tests whether a folder can be written to. Other helpers check path characters, poll running
 * processes, look up an existing install in the registry, scale images with a cache, and get short
 * paths. Font sizing keeps a process-wide scale measured on the first GetFont call, and every
 * later call reuses it. The process poll loops until StopAppCheck sets its flag, and the Is...Open
 * properties expose the latest completed scan.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Process = System.Diagnostics.Process;
using RegistryHive = Microsoft.Win32.RegistryHive;
using RegistryKey = Microsoft.Win32.RegistryKey;

#endregion

namespace Install
{
    internal static class Utility
    {
        #region Version public data

        public const string MainVersion = "21";
        public const string VersionNumber = "21.0.2";
        /// <summary>
        /// Both names evaluate to "Sumo21", so the registry lookup below reads a key tied to the
        /// current major version.
        /// </summary>
        public const string AppDataVersion = "Sumo" + MainVersion;
        public const string RegistryVersion = "Sumo" + MainVersion;
        public const bool ProtectInstallFiles = true;

        #endregion

        #region GetShortName / patheck

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufSize);

        [DllImport("Shell32.dll")]
        internal static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Matches a drive root such as "C:", "C:\" or "c:/", or a lone "/".
        /// </summary>
        private static Regex AsciiDrive = new Regex(@"^([a-zA-Z]\:[\\/]?|/)$");

        /// <summary>
        /// Accepts only one or more ASCII letters, digits, '-' or '_'. A name with a space or dot,
        /// such as "Program Files", fails.
        /// </summary>
        private static Regex AsciiFolder = new Regex("^[-a-zA-Z0-9_]+$", RegexOptions.Compiled);

        #endregion

        #region Theme references

        /// <summary>
        /// The image helpers return this 1x1 bitmap when anything fails, so their callers always
        /// receive a bitmap.
        /// </summary>
        private static readonly Bitmap Empty = new Bitmap(1, 1);
        /// <summary>
        /// The outer key is the source Image reference and the inner key is "WxH". Nothing in this
        /// class removes entries.
        /// </summary>
        private static Dictionary<Image, Dictionary<string, Bitmap>> _imageCache = new Dictionary<Image, Dictionary<string, Bitmap>>();

        /// <summary>
        /// This is the fraction of the client height that every font size is scaled against.
        /// </summary>
        public const float UsableHeight = 0.63f;

        /// <summary>
        /// A negative value means the scale has not been measured yet. The first GetFont call
        /// replaces it.
        /// </summary>
        public static float FontScale = -1.0f;
        public static bool UseCustomFont = true;

        public static Icon Icon = Properties.Resources.icon;
        public static Image SumoFigure = Properties.Resources.sumo_icon19_only;
        public static Image Background = Properties.Resources._610_background_install;
        public static Image User = Properties.Resources.user;
        public static Image UserAll = Properties.Resources.userall;

        public static readonly Color TextColor = Color.Navy;
        /// <summary>
        /// Selected and Hovered both use navy at alpha 96. The static constructor adds a dash
        /// pattern to Hovered only.
        /// </summary>
        public static readonly Pen Selected = new Pen(Color.FromArgb(96, TextColor));
        public static readonly Pen Hovered = new Pen(Color.FromArgb(96, TextColor));
        public static readonly SolidBrush TextBrush = new SolidBrush(TextColor);
        public static readonly SolidBrush ErrorBrush = new SolidBrush(Color.Red);

        #endregion

        #region Command line options

        /// <summary>
        /// When CommandUninstall is set, IsUninstaller returns true whatever the executable is
        /// named.
        /// </summary>
        public static string CommandConfig = null;
        public static bool CommandUninstall = false;
        public static bool CommandExitOnFinish = false;

        #endregion

        #region Font size / section

        /// <summary>
        /// The temporary font and Graphics are both disposed before the measured size is returned.
        /// </summary>
        public static SizeF GetSize(Form1 form, float size, string text)
        {
            using (Font f = GetFont(form, size))
            {
                using (Graphics gr = form.CreateGraphics())
                {
                    return gr.MeasureString(text, f);
                }
            }
        }

        /// <summary>
        /// The em size is client height × 0.63 × size ÷ 100 ÷ FontScale. For a 600 px high client
        /// and size 4, that is 15.12 ÷ FontScale. The returned Font belongs to the caller, who must
        /// dispose it, as EULAPage.Paint does with using blocks.
        /// </summary>
        public static Font GetFont(Form1 form, float size)
        {
            // The scale is measured once, on whichever form calls first, and every later form
            // reuses it. If the measurement with Segoe UI throws, the system default font is used
            // here and for all later calls.
            if (FontScale < 0)
                using (Graphics g = form.CreateGraphics())
                    try
                    {
                        using (Font f = new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f))
                        {
                            FontScale = g.MeasureString("T", f).Height / f.Size / 2.425f;
                            UseCustomFont = true;
                        }
                    }
                    catch (Exception)
                    {
                        FontScale = g.MeasureString("T", SystemFonts.DefaultFont).Height / SystemFonts.DefaultFont.Size / 2.09f;
                        UseCustomFont = false;
                    }

            if (UseCustomFont)
                return new Font("Segoe UI", form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);

            return new Font(SystemFonts.DefaultFont.FontFamily, form.ClientRectangle.Height * UsableHeight * size * 0.01f / FontScale);
        }

        #endregion

        #region Enseure admin access

        /// <summary>
        /// This checks the current token as it is, so under UAC a limited token reports false.
        /// IsUserInAdminGroup inspects the linked elevated token instead.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The method climbs to the nearest existing ancestor, passing along the missing directory
        /// below it as the probe. It creates and deletes that probe. For D:\Apps\New, where only
        /// D:\Apps exists, it creates and then removes D:\Apps\New. If even the root is missing, di
        /// becomes null and the resulting exception makes IsAccessible return false.
        /// </summary>
        private static bool IsAccessible_Rec(DirectoryInfo di, DirectoryInfo child)
        {
            if (!di.Exists)
                return IsAccessible_Rec(di.Parent, di);

            try
            {
                Directory.CreateDirectory(child.FullName);
                DirectoryInfo testDir = new DirectoryInfo(child.FullName);
                if (!Directory.Exists(child.FullName))
                    return false;
                // A non-recursive delete removes only the probe that was just created, and it
                // fails if anything appeared inside it.
                Directory.Delete(child.FullName, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsAccessible(string path)
        {
            try
            {
                // The probe is named after the first numbered subfolder "0", "1", and so on that
                // is not present, so an existing folder is never touched.
                DirectoryInfo child = new DirectoryInfo(Path.Combine(path, "0"));
                int id = 0;
                while (child.Exists)
                {
                    ++id;
                    child = new DirectoryInfo(Path.Combine(path, id.ToString()));
                }

                return IsAccessible_Rec(new DirectoryInfo(path), child);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first path component that fails its pattern, checking from the leaf upward,
        /// or "" when all pass. For C:\Program Files\App, "App" passes and "Program Files" fails
        /// and is returned. The root is checked against the drive pattern instead.
        /// </summary>
        private static string ContainsInvalidCharacter_Rec(DirectoryInfo di)
        {
            if (di == null)
                return "";

            if (di.Parent == null)
                return AsciiDrive.Match(di.Name).Success ? "" : di.Name;

            return AsciiFolder.Match(di.Name).Success ? ContainsInvalidCharacter_Rec(di.Parent) : di.Name;
        }

        /// <summary>
        /// An empty result means either that every component passed or that the path could not be
        /// parsed, because the exception is swallowed.
        /// </summary>
        public static string ContainsInvalidCharacter(string path)
        {
            try
            {
                return ContainsInvalidCharacter_Rec(new DirectoryInfo(path));
            }
            catch (Exception ex)
            {
                Unused(ex);
                return "";
            }
        }

        #endregion

        #region Ensure application closing

        /// <summary>
        /// These flags start true, so until the first scan finishes every application is treated as
        /// open. They are volatile so that readers on other threads see what the polling loop last
        /// wrote.
        /// </summary>
        private static volatile bool _isSumoOpen = true;
        private static volatile bool _isExcelOpen = true;
        private static volatile bool _isEQPSOpen = true;
        private static volatile bool _appCheckStop = false;

        static Utility()
        {
            // The dashes are 2 on and 5 off, in units of pen width.
            Hovered.DashPattern = new[] { 2.0f, 5.0f };
        }

        public static bool IsSumoOpen { get { return _isSumoOpen; } }
        public static bool IsExcelOpen { get { return _isExcelOpen; } }
        public static bool IsEQPSOpen { get { return _isEQPSOpen; } }

        /// <summary>
        /// This blocks in a loop, scanning once per second until StopAppCheck is called, so it
        /// needs its own thread. All three flags are replaced only after a full scan, so a
        /// half-finished scan is never visible.
        /// </summary>
        public static void IsAnyOfOurProcessesOpen()
        {
            while (!_appCheckStop)
            {
                bool sumo = false, excel = false, eqps = false;
                foreach (Process p in Process.GetProcesses())
                {
                    string pName;
                    // A process that exits during the scan has no name any more.
                    try { pName = p.ProcessName.ToLowerInvariant(); } catch (InvalidOperationException) { continue; }
                    // Two licence server processes and this installer's own process name are
                    // skipped. The self check compares the raw name with exact case.
                    if (pName == "sumo network license server" ||
                        pName == "sumo network license service" ||
                        p.ProcessName == Process.GetCurrentProcess().ProcessName)
                        continue;

                    // Prefixes are tried in order, so each process sets at most one flag.
                    if (pName.StartsWith("sumo"))
                        sumo = true;
                    else if (pName.StartsWith("eqps"))
                        eqps = true;
                    else if (pName.StartsWith("excel"))
                        excel = true;
                }

                _isSumoOpen = sumo;
                _isExcelOpen = excel;
                _isEQPSOpen = eqps;

                // Because of this pause, a stop request takes effect up to a second later, and the
                // last scanned values stay in place.
                System.Threading.Thread.Sleep(1000);
            }
        }

        public static void StopAppCheck()
        {
            // Nothing resets this flag, so a later call to IsAnyOfOurProcessesOpen returns at
            // once.
            _appCheckStop = true;
        }

        #endregion

        #region Mode finding / detecting

        public static bool IsSumoInstalled(bool all)
        {
            return GetCurrentSumoInstall(all) != null;
        }

        public static bool IsUninstaller()
        {
            if (CommandUninstall)
                return true;

            // The file name is lowercased first, so "Uninstall.EXE" also counts.
            return Path.GetFileName(Application.ExecutablePath).ToLowerInvariant() == "uninstall.exe";
        }

        public static string GetCurrentSumoInstall(bool all)
        {
            string key = all ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER";
            string name = $@"Software\Zenlania\{RegistryVersion}";
            // Reads the value "INST" under the PATHS subkey of the versioned key, in HKLM when all
            // is true and in HKCU otherwise. Registry.GetValue yields null when the key is
            // missing.
            return DConv.ToSafeString(Registry.GetValue(RegistryCombine(key, name, "PATHS"), "INST", null), null);
        }

        /// <summary>
        /// Joins registry key names with '\'; Path.Combine joins with '/' outside Windows, which
        /// the registry does not take as a separator.
        /// </summary>
        public static string RegistryCombine(params string[] names)
        {
            return string.Join("\\", names);
        }

        public static string DetectCurrentSumoVersion()
        {
            // A per-user install takes precedence over a machine-wide one.
            string currentSumo = GetCurrentSumoInstall(false) ?? GetCurrentSumoInstall(true);
            if (currentSumo == null)
                return "";

            string versionFile = Path.Combine(currentSumo, "versioninfo.txt");
            if (File.Exists(versionFile))
                try
                {
                    using (StreamReader reader = new StreamReader(versionFile))
                    {
                        // Only the first line is returned. An empty file gives null, not the
                        // fallback text.
                        return reader.ReadLine();
                    }
                }
                catch (Exception)
                {
                    return "Version Unknown";
                }

            // A missing version file and a read error both give "Version Unknown", while no
            // install at all gives "".
            return "Version Unknown";
        }

        /// <summary>
        /// Returns true if user has Administrator token, regardless of UAC status.
        /// </summary>
        public static bool IsUserInAdminGroup()
        {
            bool fInAdminGroup = false;
            CSUACSelfElevation.SafeTokenHandle hToken = null;
            CSUACSelfElevation.SafeTokenHandle hTokenToCheck = null;
            IntPtr pElevationType = IntPtr.Zero;
            IntPtr pLinkedToken = IntPtr.Zero;
            int cbSize = 0;

            try
            {
                // Open the access token of the current process for query and duplicate.
                if (
                    !CSUACSelfElevation.NativeMethods.OpenProcessToken(Process.GetCurrentProcess().Handle,
                        CSUACSelfElevation.NativeMethods.TOKEN_QUERY | CSUACSelfElevation.NativeMethods.TOKEN_DUPLICATE,
                        out hToken))
                    return false;

                // Determine whether system is running Windows Vista or later (major version >= 6)
                // because they support linked tokens, but previous versions (major version < 6) do not.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // Running Windows Vista or later (major version >= 6).
                    // Determine token type: limited, elevated, or default. 

                    // Allocate a buffer for the elevation type information.
                    cbSize = sizeof(CSUACSelfElevation.TOKEN_ELEVATION_TYPE);
                    pElevationType = Marshal.AllocHGlobal(cbSize);
                    if (pElevationType == IntPtr.Zero)
                        return false;

                    // Retrieve token elevation type information.
                    if (
                        !CSUACSelfElevation.NativeMethods.GetTokenInformation(hToken,
                            CSUACSelfElevation.TOKEN_INFORMATION_CLASS.TokenElevationType, pElevationType, cbSize, out cbSize))
                        return false;

                    // Marshal the TOKEN_ELEVATION_TYPE enum from native to .NET.
                    CSUACSelfElevation.TOKEN_ELEVATION_TYPE elevType =
                        (CSUACSelfElevation.TOKEN_ELEVATION_TYPE) Marshal.ReadInt32(pElevationType);

                    // If limited, get the linked elevated token for further check.
                    if (elevType == CSUACSelfElevation.TOKEN_ELEVATION_TYPE.TokenElevationTypeLimited)
                    {
                        // Allocate a buffer for the linked token.
                        cbSize = IntPtr.Size;
                        pLinkedToken = Marshal.AllocHGlobal(cbSize);
                        if (pLinkedToken == IntPtr.Zero)
                            return false;

                        // Get the linked token.
                        if (
                            !CSUACSelfElevation.NativeMethods.GetTokenInformation(hToken,
                                CSUACSelfElevation.TOKEN_INFORMATION_CLASS.TokenLinkedToken, pLinkedToken, cbSize,
                                out cbSize))
                            return false;

                        // Marshal the linked token value from native to .NET.
                        IntPtr hLinkedToken = Marshal.ReadIntPtr(pLinkedToken);
                        // The linked token is wrapped so that the finally block closes it along
                        // with the others.
                        hTokenToCheck = new CSUACSelfElevation.SafeTokenHandle(hLinkedToken);
                    }
                }

                // If we did not get a linked token, duplicate the original into an impersonation token.
                if (hTokenToCheck == null)
                {
                    if (
                        !CSUACSelfElevation.NativeMethods.DuplicateToken(hToken,
                            CSUACSelfElevation.SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, out hTokenToCheck))
                        return false;
                }

                // Check if the token to be checked contains admin SID.
                WindowsPrincipal principal = new WindowsPrincipal(new WindowsIdentity(hTokenToCheck.DangerousGetHandle()));
                // Exceptions other than DllNotFoundException reach the caller, but only after the
                // cleanup below has run.
                fInAdminGroup = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            // Without advapi32 (Mono outside Windows) there is no token to check.
            catch (DllNotFoundException) { return false; }
            finally
            {
                // Centralized cleanup for all allocated resources.
                if (hToken != null)
                {
                    // The finally block runs on every early return too, so each handle and buffer
                    // obtained so far is released exactly once.
                    hToken.Close();
                    hToken = null;
                }

                if (hTokenToCheck != null)
                {
                    hTokenToCheck.Close();
                    hTokenToCheck = null;
                }

                if (pElevationType != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pElevationType);
                    pElevationType = IntPtr.Zero;
                }

                if (pLinkedToken != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pLinkedToken);
                    pLinkedToken = IntPtr.Zero;
                }
            }

            return fInAdminGroup;
        }

        #endregion

        #region Image handling functions

        /// <summary>
        /// Gets the image mapped to the given size. Results are cached per image and size.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="im">The image.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static Bitmap GetBitmap(string identifier, Image im, int width, int height)
        {
            try
            {
                if (!_imageCache.ContainsKey(im))
                    _imageCache[im] = new Dictionary<string, Bitmap>();

                // Sizes below 2 are raised to 2 before the key is built, so a request for 1x30 is
                // cached as "2x30".
                if (width < 2)
                    width = 2;
                if (height < 2)
                    height = 2;
                string key = $"{width}x{height}";
                // Cached bitmaps are shared between callers, so they must not be disposed or drawn
                // on.
                if (_imageCache[im].ContainsKey(key))
                    return _imageCache[im][key];

                // The bitmap is one pixel larger each way than the drawn area, and that extra row
                // and column are left unpainted.
                Bitmap drawed = new Bitmap(width + 1, height + 1);
                Graphics g = Graphics.FromImage(drawed);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawImage(im, 0, 0, width, height);
                g.Dispose();

                _imageCache[im][key] = drawed;

                return drawed;
            }
            catch (Exception exception)
            {
                // Any failure, such as a null image, returns the shared empty bitmap without
                // caching anything.
                Unused(exception);
                return Empty;
            }
        }

        /// <summary>
        /// Gets the bitmap with the specified height. The width is calculated to conform the images proportions.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="im">The im.</param>
        /// <param name="height">The height.</param>
        /// <returns></returns>
        public static Bitmap GetBitmapWithHeight(string identifier, Image im, int height)
        {
            try
            {
                // The width follows the aspect ratio using integer math. A 300x200 image at height
                // 50 gets width 75. A zero image height throws and yields the empty bitmap.
                int width = im.Width * height / im.Height;
                return GetBitmap(identifier, im, width, height);
            }
            catch (Exception exception)
            {
                Unused(exception);
                return Empty;
            }
        }

        #endregion

        #region Get short file name

        public static string GetShortName(string sLongFileName)
        {
            // The capacity of 259 characters is passed as the buffer size.
            StringBuilder shortName = new StringBuilder(259);
            int result;
            // Without kernel32 (Mono outside Windows) there are no short names: the long one stands.
            try { result = GetShortPathName(sLongFileName, shortName, shortName.Capacity); } catch (DllNotFoundException) { return sLongFileName; }
            // A return of 0 means failure, for example a path that does not exist. SetLastError on
            // the import lets Win32Exception pick up the error code.
            if (result == 0)
                throw new Win32Exception();
            return shortName.ToString();
        }

        #endregion

        #region Unused

        /// <summary>
        /// Returns its argument unchanged and is used to reference otherwise unused caught
        /// exceptions.
        /// </summary>
        public static object Unused(object o)
        {
            return o;
        }

        #endregion
    }
}
