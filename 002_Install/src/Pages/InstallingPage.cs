/*
 * Runs the actual installation on a worker thread while the UI thread paints an animated progress
 * figure. Init starts thread_Start, which writes startup settings to the INI file and extracts two
 * embedded zip resources: the first into the working directory, the second into the install
 * directory as read-only files. It then writes registry entries, may register a COM library with
 * regasm, prepends PythonAPI to PYTHONPATH and creates Start menu shortcuts. The worker shares
 * state with painting through the volatile Progress value, which rises to 5 during the first
 * archive, to 98 during the second and to 100 at the end; Paint smooths it into ShownProgress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using Ionic.Zip;
using Install.Properties;

namespace Install.Pages
{
    class InstallingPage : IPage
    {
        private StateInfo _info;
        private Form1 _form;
        /// <summary>
        /// Written only by the worker thread and read by Paint on the UI thread; volatile so that
        /// each paint sees the latest value.
        /// </summary>
        private volatile float Progress;
        /// <summary>
        /// ShownProgress, JumpStart and JumpTarget are used only by Paint. They make the figure
        /// move from JumpStart toward JumpTarget in steps instead of jumping straight to Progress.
        /// </summary>
        private float ShownProgress;
        private float JumpTarget;
        private float JumpStart;
        /// <summary>
        /// Total bytes of all extracted files across both archives. It is reset at the start of
        /// each run and reported in kilobytes as the uninstall EstimatedSize.
        /// </summary>
        private static long install_size = 0;

        private Thread _thread;

        public static IPage Instance = new InstallingPage();

        public void ButtonPress(RegisteredButton button)
        { }

        public void Init(Form1 form, StateInfo info, String config)
        {
            _form = form;
            _info = info;
            // Config defaults to "ok". NextState is null because no page follows the installation.
            _info.Config = config == null ? "ok" : config;
            _info.NextState = null;

            Utility.StopAppCheck();

            // A new thread is started on every Init and is not joined, so Init returns at once and
            // Paint runs while the files are extracted.
            _thread = new Thread(thread_Start);
            _thread.Start();
        }

        public void Paint(Graphics gr, List<RegisteredButton> buttons)
        {
            using (Font fntTitle = Utility.GetFont(_form, 8))
            {
                using (Font fntContent = Utility.GetFont(_form, 3.5f))
                {
                    using (StringFormat stringFormat = new StringFormat())
                    {
						// Once the shown value reaches the current target, a new jump starts from
						// there to the latest Progress. Each paint then adds a quarter of the
						// jump, so a jump takes four paints: a jump from 0 to 20 shows 5, 10, 15,
						// 20.
						if( ShownProgress >= JumpTarget )
						{
							JumpStart = JumpTarget;
							JumpTarget = Progress;
						}
						if( ShownProgress <= JumpTarget)
						{
							ShownProgress = Math.Min(JumpTarget, ShownProgress + (JumpTarget - JumpStart) * 0.25f);
						}
						float du = 1f;
						// du is the vertical hop factor. With f the fraction of the jump done, du
						// = (1 - 2f)^2, giving 1, 0.25, 0, 0.25, 1 for f = 0, 0.25, 0.5, 0.75, 1.
						// Since y grows downward and du adds up to 10% of the image height, the
						// figure rises toward mid-jump and lands at the end. Jumps of 0.01 or less
						// keep du at 1.
						if( JumpTarget > JumpStart + 0.01f )
						{
							du = (ShownProgress - JumpStart) / (JumpTarget - JumpStart);
							du = Math.Abs(1f - du * 2);
							du *= du;
						}
                        stringFormat.Alignment = StringAlignment.Center;
                        stringFormat.LineAlignment = StringAlignment.Near;
                        RectangleF r = new RectangleF(0, _form.ClientRectangle.Height * 0.05f, _form.ClientRectangle.Width, _form.ClientRectangle.Height);
                        if (ShownProgress < 100)
                        {
                            gr.DrawString(Language.Entry("INSTALLING_TITLE"), fntTitle, Utility.TextBrush, r, stringFormat);
                        }
                        else
                        {
                            gr.DrawString(Language.Entry("INSTALLING_TITLE_FINISHED"), fntTitle, Utility.TextBrush, r, stringFormat);
                        }
                        r = new RectangleF(_form.ClientRectangle.Width * 0.13f, _form.ClientRectangle.Height * 0.2f, _form.ClientRectangle.Width * 0.74f, _form.ClientRectangle.Height * 0.6f);
                        stringFormat.Alignment = StringAlignment.Near;
                        if (ShownProgress < 100)
						{
							gr.DrawString(String.Format(Language.Entry("INSTALLING_CONTENT")), fntContent, Utility.TextBrush, r, stringFormat);
						}
                        else
						{
							    gr.DrawString(Language.Entry("INSTALLING_CONTENT_FINISHED"), fntContent, Utility.TextBrush, r, stringFormat);
						}
						// The figure travels from 5% of the width at 0% to 95% minus its own width
						// at 100%, so at the end its right edge sits at 95%.
						int imageSize = (int)(_form.ClientRectangle.Height * 0.1f);
						Bitmap image_start = Utility.GetBitmap("SumoFigure", Utility.SumoFigure, imageSize, imageSize);
						float space = _form.ClientRectangle.Width * 0.9f - imageSize;
						float x = _form.ClientRectangle.Width * 0.05f + space * ShownProgress * 0.01f;
						float y = _form.ClientRectangle.Height * Utility.UsableHeight - imageSize * 0.5f + du * imageSize * 0.1f;
						gr.DrawImage(image_start, x, y);
						// The percentage is centred horizontally under the figure, half an image
						// height below the usable area.
						string itemProgress = ShownProgress.ToString("0") + "%";
						SizeF sizeProgress = gr.MeasureString(itemProgress, fntContent);
						gr.DrawString(itemProgress, fntContent, Utility.TextBrush, x + imageSize * 0.5f - sizeProgress.Width * 0.5f, _form.ClientRectangle.Height * Utility.UsableHeight + 0.5f * imageSize);
					}
                }
            }
            // Only after the shown value reaches 100 is the finish label drawn and registered as a
            // button with the code "CANCEL". This page's ButtonPress ignores every press.
            if (ShownProgress >= 100)
            {
                using (Font fnts = Utility.GetFont(_form, 3.5f))
                {
                    float y = _form.ClientRectangle.Height * 0.9f;
                    String btnok = Language.Entry("FINISH");
                    SizeF size = gr.MeasureString(btnok, fnts);
                    float px = _form.ClientRectangle.Width * 0.95f - size.Width;
                    // The clickable area reaches 10% of the text height beyond the text on each
                    // side.
                    float delta = size.Height * 0.1f;
                    gr.DrawString(btnok, fnts, Utility.TextBrush, px, y);
                    buttons.Add(new RegisteredButton("CANCEL", px - delta, y - delta, size.Width + 2 * delta, size.Height + 2 * delta, false));
                }
            }
        }

        /// <summary>
        /// Creates the Start menu folder under the user's Programs folder; CreateDirectory does
        /// nothing if it already exists. It then writes two shortcuts: one to the main executable
        /// in the install directory and one to a spreadsheet in a subfolder of it.
        /// </summary>
        private static void CreateStartMenuItem(String installPath)
        {
            string startPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Zenlania", "Sumo21");
            Directory.CreateDirectory(startPath);
            CreateShortcut(Path.Combine(Utility.GetShortName(startPath), "Sumo21.lnk"), installPath, "Sumo21.exe");
            CreateShortcut(Path.Combine(Utility.GetShortName(startPath), "Digital Twin 19.lnk"), Path.Combine(installPath, "Process Code", "Digital Twin"), "plant A2O.xlsm");
        }

        /// <summary>
        /// Finds the desktop folder through the Windows Script Host shell. The folder name is
        /// passed by reference, as that COM call takes it, and one shortcut is placed there.
        /// </summary>
        private static void CreateDesktopIcon(String installPath)
        {
            object desktop = "Desktop";
            IWshShell wshShell = new WshShell(); //Create a new WshShell Interface
            CreateShortcut(Path.Combine(Utility.GetShortName((string)wshShell.SpecialFolders.Item(ref desktop)), "Sumo21.lnk"), installPath, "Sumo21.exe");
        }

        /// <summary>
        /// shortcutAddress is the .lnk file to write. The shortcut points to target inside
        /// installPath and starts with installPath as its working directory.
        /// </summary>
        private static void CreateShortcut(String shortcutAddress, String installPath, String target)
        {
            IWshShell wshShell = new WshShell(); //Create a new WshShell Interface
            IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(shortcutAddress);
            shortcut.Description = "Sumo21";
            shortcut.TargetPath = Path.Combine(Utility.GetShortName(installPath), target);
            shortcut.WorkingDirectory = Utility.GetShortName(installPath);
            shortcut.Save();
        }


        private void thread_Start()
        {
            // Reset so that EstimatedSize counts only the files of this run.
            install_size = 0;

            // The settings are saved before any extraction, so the INI file is written even if
            // extraction later fails or is cancelled.
            INIManager.Instance.AddCommentedValue("Default_Language", Language.CurrentLanguage, "Startup language");
            INIManager.Instance.AddCommentedValue("ProcessCode1", Path.Combine(PathPage.Instance.WorkingPath, "Custom Process Code"), "The directory of the custom process code");
            INIManager.Instance.AddCommentedValue("ProcessCode2", Path.Combine(PathPage.Instance.WorkingPath, "My Process Code"), "The directory of the custom process code");
            INIManager.Instance.AddCommentedValue("AutoSave_Directory", Path.Combine(PathPage.Instance.WorkingPath, "AutoSave"), "The directory for autosaves");
            INIManager.Instance.AddCommentedValue("WorkingDirectory", PathPage.Instance.WorkingPath, "Directory for logs and temporary files");
            INIManager.Instance.SaveINI(INIManager.Instance.LastLoadedFile);

            // The first archive goes into the working directory and drives progress from 0 to 5,
            // and its files stay writable. Its file list, with checksums, is written under the
            // install directory's build\mingw\bin\local.
            bool ok = ExtractZip(Install.Properties.Resources.local, PathPage.Instance.WorkingPath, 0f, 5f, false, Path.Combine(PathPage.Instance.InstallPath, "build", "mingw", "bin", "local"));
			// Returns before touching the registry if the window is closing or an archive failed;
			// Progress then never reaches 100.
			if( _form.Exiting || !ok ) { return; }
            // The second archive fills progress from 5 to 98 and marks each extracted file
            // read-only.
            ok = ExtractZip(Install.Properties.Resources.install, PathPage.Instance.InstallPath, 5f, 98f, true, Path.Combine(PathPage.Instance.InstallPath, "build", "mingw", "bin", "data"));
			if( _form.Exiting || !ok ) { return; }

			string regPath = String.Format("Software\\Zenlania\\{0}", "Sumo21");
			string uninstallRegPath = String.Format("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}", "Sumo21");
			string classesRegPath = "Software\\Classes";
			string uninstallPath = Path.Combine(PathPage.Instance.InstallPath, "uninstall.exe");
			//Defines which hive to use based on user choice
			string hiveType = InstallTypePage.Instance.AllInstall ? "HKEY_LOCAL_MACHINE" : "HKEY_CURRENT_USER";

			//Registry setup

			//General information about the installation, including where it is next time the installer is launched so that will often be used as default.
			string installerRegPath = Utility.RegistryCombine(hiveType, regPath);
			// Records the install location under the chosen hive. Registry.SetValue creates any
			// missing keys along the path.
			Registry.SetValue(installerRegPath, "InstallLocation", PathPage.Instance.InstallPath, RegistryValueKind.String);

            //Paths to files needed for function
			Registry.SetValue(Utility.RegistryCombine(installerRegPath, "PATHS"), "INST", PathPage.Instance.InstallPath, RegistryValueKind.String);
			Registry.SetValue(Utility.RegistryCombine(installerRegPath, "Core"), "buildPath", PathPage.Instance.InstallPath, RegistryValueKind.String);
			
			//Uninstall information, used by the Windows Uninstall/Change a program menu in Control Panel
			string uninstallerRegPath = Utility.RegistryCombine(hiveType, uninstallRegPath);
			Registry.SetValue(uninstallerRegPath, "DisplayName", "Sumo21", RegistryValueKind.String);
			// Written without an explicit kind, so SetValue picks the type from the string value;
			// the path is quoted.
			Registry.SetValue(uninstallerRegPath, "DisplayIcon", String.Format("\"{0}\"", uninstallPath));
			Registry.SetValue(uninstallerRegPath, "UninstallString", uninstallPath, RegistryValueKind.String);
			Registry.SetValue(uninstallerRegPath, "Publisher", "Zenlania SARL", RegistryValueKind.String);
			Registry.SetValue(uninstallerRegPath, "HelpLink", "http://www.zenlania.com", RegistryValueKind.String);
			Registry.SetValue(uninstallerRegPath, "DisplayVersion", "21.0.2", RegistryValueKind.String);
			// install_size is in bytes, so dividing by 1024 gives kilobytes: 5,242,880 bytes
			// becomes 5120.
			Registry.SetValue(uninstallerRegPath, "EstimatedSize", install_size / 1024, RegistryValueKind.DWord);

			//Associating .sumo/.msumo/.dsumo/.epc files with Sumo/epc opener
			string classPath = Utility.RegistryCombine(hiveType, classesRegPath);

			//.sumo
			Registry.SetValue(Utility.RegistryCombine(classPath, ".sumo"), "", "Sumo.Project", RegistryValueKind.String);
            //.msumo
            Registry.SetValue(Utility.RegistryCombine(classPath, ".msumo"), "", "Sumo.Project.Mail", RegistryValueKind.String);
			//.dsumo
			Registry.SetValue(Utility.RegistryCombine(classPath, ".dsumo"), "", "Sumo.Project", RegistryValueKind.String);

			//Sumo.Project
			Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.Project"), "", "Sumo Project File", RegistryValueKind.String);
			Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.Project", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "Sumo_logo.ico"), RegistryValueKind.String);
			// The open command quotes both the executable and %1, which the shell replaces with
			// the opened file's path, so paths containing spaces still work.
			Registry.SetValue(Utility.RegistryCombine(new String[] { classPath, "Sumo.Project", "shell", "open", "command" }), "", String.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "Sumo21.exe")), RegistryValueKind.String);
            //Sumo.Project.Mail
            Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.Project.Mail"), "", "Sumo Project File for Email", RegistryValueKind.String);
            Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.Project.Mail", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "msumo.ico"), RegistryValueKind.String);
            Registry.SetValue(Utility.RegistryCombine(new String[] { classPath, "Sumo.Project.Mail", "shell", "open", "command" }), "", String.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "Sumo21.exe")), RegistryValueKind.String);

			//.epc
			Registry.SetValue(Utility.RegistryCombine(classPath, ".epc"), "", "Sumo.ProcessCode.Encrypted", RegistryValueKind.String);

			//Sumo.ProcessCode.Encrypted
			Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.ProcessCode.Encrypted"), "", "Encrypted Sumo Process Code", RegistryValueKind.String);
			Registry.SetValue(Utility.RegistryCombine(classPath, "Sumo.ProcessCode.Encrypted", "DefaultIcon"), "", Path.Combine(PathPage.Instance.InstallPath, "Sumo_logo.ico"), RegistryValueKind.String);
			// Encrypted process code files open with a separate executable instead of the main
			// program.
			Registry.SetValue(Utility.RegistryCombine(new String[] { classPath, "Sumo.ProcessCode.Encrypted", "shell", "open", "command" }), "", String.Format("\"{0}\" \"%1\"", Path.Combine(PathPage.Instance.InstallPath, "epcopener.exe")), RegistryValueKind.String);

            // Failures in this block are shown in a message box, and the installation continues
            // with the shortcuts.
            try
            {				
                // regasm runs only with administrator rights; without them the component is not
                // registered and nothing is reported.
                // Mono ships no regasm.exe; there is nothing to register with then.
                if(Utility.IsAdministrator() && File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe")))
                {
					//Sumo21 regasm
					string dotnetDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
					// regasm runs with the install directory as the current directory, and the
					// previous directory is restored after the process exits. The current
					// directory is process-wide, so the change also applies to the UI thread
					// during this time.
					string directory = Directory.GetCurrentDirectory();
					Directory.SetCurrentDirectory(PathPage.Instance.InstallPath);
					// /tlb writes a type library into the install directory and /codebase records
					// the DLL's path. No window is shown, and WaitForExit blocks the worker until
					// registration ends.
					Process reg = Process.Start(new ProcessStartInfo() { Arguments = String.Format("\"{0}\" /tlb:\"{1}\" /codebase", Path.Combine(PathPage.Instance.InstallPath, "SMT21.dll"), Path.Combine(PathPage.Instance.InstallPath, "SMT21.tlb")), FileName = Path.Combine(dotnetDir, "regasm.exe"), CreateNoWindow = true, UseShellExecute = false });
					reg.WaitForExit();
					Directory.SetCurrentDirectory(directory);
                }
								


				//PYTHON PATH
                string path = Path.Combine(PathPage.Instance.InstallPath, "PythonAPI") + ";";
                // Installs for all users change the machine PYTHONPATH and others change the
                // user's. The entry, with its trailing semicolon, is prepended only if the
                // variable does not already contain it, so reinstalling does not repeat it:
                // "C:\Lib" becomes "<install>\PythonAPI;C:\Lib".
                if (InstallTypePage.Instance.AllInstall)
                {
                    string value = DConv.ToSafeString(Environment.GetEnvironmentVariable("PYTHONPATH", EnvironmentVariableTarget.Machine), "");
                    if (!value.Contains(path))
                    {
                        value = path + value;
                        Environment.SetEnvironmentVariable("PYTHONPATH", value, EnvironmentVariableTarget.Machine);
                    }
                }
                else
                {
                    string value = DConv.ToSafeString(Environment.GetEnvironmentVariable("PYTHONPATH", EnvironmentVariableTarget.User), "");
                    if (!value.Contains(path))
                    {
                        value = path + value;
                        Environment.SetEnvironmentVariable("PYTHONPATH", value, EnvironmentVariableTarget.User);
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message + "\n" + exc.StackTrace);
            }

            try
            {
                CreateStartMenuItem(PathPage.Instance.InstallPath);
                Utility.SHChangeNotify(0x8000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
            }
            // Mono has no Shell32 to notify; the shortcuts are written by then.
            catch (DllNotFoundException) { }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }

            // Set only after all the steps above have run. Paint's animation then carries
            // ShownProgress up to 100 and switches to the finished texts.
            Progress = 100f;
            if (Utility.CommandExitOnFinish)
			{
				// The form must be closed on the UI thread, so the worker goes through Invoke,
				// which waits until the form has run the delegate.
				_form.Invoke((MethodInvoker)delegate
				{
					_form.Close();
				});
			}

        }

        /// <summary>
        /// Extracts every entry of an in-memory zip into extractPath, overwriting existing files.
        /// For each entry it writes one line to entryFileOut: the full path and its MD5 separated
        /// by a tab for files, or the path and DIR for anything not found as a file, such as folder
        /// entries. Progress rises linearly from min to max: with min 5, max 98 and 200 entries,
        /// entry 100 gives 5 + 0.5 * 93 = 51.5. Returns false if the form is exiting or any step
        /// throws.
        /// </summary>
        private bool ExtractZip(byte[] resource, String extractPath, float min, float max, bool protect, string entryFileOut)
        {
			// Holds the current entry name so that the error message can name the entry that
			// failed.
			String fileName = "";
            try
            {

                // The folder of the list file is created first, since StreamWriter does not create
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(entryFileOut));
                using (StreamWriter entryFile = new StreamWriter(entryFileOut))
                {
                    using (Stream inputStream = new MemoryStream(resource))
                    {
                        ZipFile zf = ZipFile.Read(inputStream);
                        int count = zf.Entries.Count;
                        int i = 0;
                        foreach (ZipEntry ze in zf.Entries)
                        {
							// Checked before each entry, so closing the window stops extraction
							// between files.
							if( _form.Exiting )
							{
								return false;
							}
                            fileName = ze.FileName;
                            ze.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                            
                            FileInfo f = new FileInfo(Path.Combine(extractPath, fileName));
                            if (f.Exists)
                            {
                                entryFile.WriteLine("{0}\t{1}", f.FullName, DConv.MD5ofFile(f.FullName));
                                if (protect)
                                    f.IsReadOnly = true;

                                // Only files add to install_size; the static total spans both
                                // archive calls.
                                install_size += f.Length;
                            }
                            else
                            {
                                entryFile.WriteLine("{0}\tDIR", f.FullName);
                            }
                            i++;
                            Progress = min + (float)i / (float)count * (max - min);                            
                        }
                    }
                }
                // Set explicitly so that the range ends exactly at max, even for an archive with
                // no entries.
                Progress = max;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("{0} {1}\n{2}", Language.Entry("ERROR_UNZIP"), fileName, ex.Message));
                return false;
            }
        }


    }
}
