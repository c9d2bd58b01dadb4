/*
 * Removes an installation on a worker thread while the UI thread animates its progress. Init calls
 * PathPage without a form to resolve the install and working folders, swaps in a detected existing
 * install folder when one is found, and starts the thread. The thread unregisters the type
 * library, deletes working folders, logs and the files named in two list files, and then the
 * registry entries, raising the volatile Progress from 2 to 98 and finally to 100. Paint eases a
 * shown value toward Progress and offers a finish button once that shown value reaches 100.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Install.Pages
{
 //==================================
 // UninstallingPage
 //==================================
 class UninstallingPage : IPage
 {
  private StateInfo _info;
  private Form1 _form;
  private Thread _thread;

  public static UninstallingPage Instance = new UninstallingPage();

  /// <summary>
  /// Written by the worker thread and read by Paint on the UI thread, hence volatile.
  /// </summary>
  public volatile float Progress = 0;
  /// <summary>
  /// ShownProgress moves from JumpStart toward JumpTarget, and a new segment begins only after it
  /// arrives.
  /// </summary>
  private float ShownProgress = 0;
  private float JumpTarget = 0;
  private float JumpStart = 0;

  public void ButtonPress(RegisteredButton button)
  {

  }

  public void Init(Form1 form, StateInfo info, string config)
  {
   // With a fresh StateInfo and a null config, PathPage falls back to its previous config or to
   // its defaults.
   PathPage.Instance.Init(null, new StateInfo(this), null);

   // The lookup with false runs before the one with true. When neither finds an install, the
   // install box keeps its default.
   string installpath = Utility.GetCurrentSumoInstall(false);

   if (installpath == null)
    installpath = Utility.GetCurrentSumoInstall(true);

   if (installpath != null)
    PathPage.Instance.InstallPath = installpath;

   _form = form;
   _info = info;
   _info.Config = "ok";
   _info.NextState = null;
   Utility.StopAppCheck();
   // The thread reads _form and PathPage, so both are set before it starts.
   _thread = new Thread(thread_Start);
   _thread.Start();
  }
  public void Paint(Graphics gr, List<RegisteredButton> buttons)
  {
   using (Font title = Utility.GetFont(_form, 8))
  {
   using (Font content = Utility.GetFont(_form, 3.5f))
   {
    using (StringFormat sf = new StringFormat())
    {
     // Once the shown value reaches the target, a new segment runs from the old target to the
     // latest Progress. Each paint moves a quarter of the segment, clamped at the target, so a
     // jump from 5 to 25 shows 10, 15, 20 and 25.
     if (ShownProgress >= JumpTarget)
     {
      JumpStart = JumpTarget;
      JumpTarget = Progress;
     }
     if (ShownProgress <= JumpTarget)
      ShownProgress = Math.Min(JumpTarget, ShownProgress + (JumpTarget - JumpStart) * 0.25f);

     float ratio = 1;

     // For the covered fraction r of the segment, ratio is (1 - 2r) squared: 1 at both ends and 0
     // halfway. The figure therefore rests 10% of its size lower and rises mid-jump. Segments of
     // 0.01 or less keep ratio at 1.
     if (JumpTarget > JumpStart + 0.01f)
     {
      ratio = (ShownProgress - JumpStart) / (JumpTarget - JumpStart);
      ratio = Math.Abs(1 - ratio * 2);
      ratio *= ratio;
     }

     sf.Alignment = StringAlignment.Center;
     sf.LineAlignment = StringAlignment.Near;

     RectangleF text_rect = new RectangleF(0, 
      _form.ClientRectangle.Height * 0.05f, 
      _form.ClientRectangle.Width, 
      _form.ClientRectangle.Height);

     if (ShownProgress < 100)
      gr.DrawString(Language.Entry("UNINSTALLING_TITLE"), title, Utility.TextBrush, text_rect, sf);
     else
      gr.DrawString(Language.Entry("UNINSTALLING_TITLE_FINISHED"), title, Utility.TextBrush, text_rect, sf);

     text_rect = new RectangleF(_form.ClientRectangle.Width * 0.13f, 
      _form.ClientRectangle.Height * 0.2f, 
      _form.ClientRectangle.Width * 0.74f, 
      _form.ClientRectangle.Height * 0.6f);

     sf.Alignment = StringAlignment.Near;

     if (ShownProgress < 100)
      gr.DrawString(string.Format(Language.Entry("UNINSTALLING_CONTENT")), content, Utility.TextBrush, text_rect, sf);
     else
      gr.DrawString(Language.Entry("UNINSTALLING_CONTENT_FINISHED"), content, Utility.TextBrush, text_rect, sf);

     int size = (int)(_form.ClientRectangle.Height * 0.1f);
     Bitmap bmp = Utility.GetBitmap("SumoFigure", Utility.SumoFigure, size, size);

     // The figure travels right to left as progress grows. At width 800 and height 600 (size 60)
     // it sits at 700 for 0% and at 40 for 100%. The label beneath it shows the remainder, 100
     // minus the shown value.
     float px = _form.ClientRectangle.Width * 0.05f + (_form.ClientRectangle.Width * 0.9f - size) * (100 - ShownProgress) * 0.01f;
     float py = _form.ClientRectangle.Height * Utility.UsableHeight - size * 0.5f + ratio * size * 0.1f;

     gr.DrawImage(bmp, px, py);

     string number = (100-ShownProgress).ToString("0") + "%";
     SizeF size2 = gr.MeasureString(number, content);
     gr.DrawString(number, content, Utility.TextBrush, px + size * 0.5f - size2.Width * 0.5f, _form.ClientRectangle.Height * Utility.UsableHeight + 0.5f * size);

    }
   }
  }

   // Finish waits for the animation, not just Progress, to reach 100, and it registers the CANCEL
   // code.
   if (ShownProgress >= 100)
   {
    using (Font font2 = Utility.GetFont(_form, 3.5f))
    {
     float py = _form.ClientRectangle.Height * 0.9f;
     string label = Language.Entry("FINISH");
     SizeF size = gr.MeasureString(label, font2);
     float px = _form.ClientRectangle.Width * 0.95f - size.Width;
     float border = size.Height * 0.1f;
     gr.DrawString(label, font2, Utility.TextBrush, px, py);
     buttons.Add(new RegisteredButton("CANCEL", px - border, py - border, size.Width + 2 * border, size.Height + 2 * border, false));
    }
   }
  }
  private void DeleteValue(RegistryKey rk, string key, string key2)
  {
   using (RegistryKey rk2 = rk.OpenSubKey(key))
   {
    if (rk2 == null)
     return;

    rk2.DeleteValue(key2);
   }
  }
  /// <summary>
  /// Splits the path at its last backslash, so a\b\c becomes parent a\b and leaf c. It opens the
  /// parent writable and removes the leaf with all its subkeys. A missing parent or a failed delete
  /// is ignored, and the path must contain a backslash.
  /// </summary>
  private void DeleteTree(RegistryKey rk, string key)
  {
   int pos = key.LastIndexOf('\\');
   string key1 = key.Substring(0, pos);
   string key2 = key.Substring(pos + 1);
   using (RegistryKey rk2 = rk.OpenSubKey(key1, true))
   {
    if (rk2 == null)
     return;

    try { rk2.DeleteSubKeyTree(key2); }
    catch (Exception) { return; }
   }
  }
  /// <summary>
  /// Steps run in order and most failures are swallowed or shown. A missing or unreadable list
  /// file, or a closing form, ends the run before the registry cleanup, leaving Progress below 100.
  /// </summary>
  void thread_Start()
  {
   try
   {
    // Mono ships no regasm.exe; nothing was registered with it then.
    if (Utility.IsAdministrator() && File.Exists(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe")))
    {
     // Runs only when elevated and when regasm exists in the runtime folder. The current directory
     // is switched to the install folder for the tool and restored afterwards.
     string runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();

     string wd = Directory.GetCurrentDirectory();
     Directory.SetCurrentDirectory(PathPage.Instance.InstallPath);
     Process.Start(new ProcessStartInfo()
     {
      CreateNoWindow = true,
      UseShellExecute = false,
      Arguments = string.Format("\"{0}\" /tlb:\"{1}\" /u", Path.Combine(PathPage.Instance.InstallPath, "SMT21.dll"), Path.Combine(PathPage.Instance.InstallPath, "SMT21.tlb")), 
      FileName = Path.Combine(runtimeDirectory, "regasm.exe")
     }).WaitForExit();
     Directory.SetCurrentDirectory(wd);
    }
   }
   catch (Exception ex)
   {
    // Errors here are shown but do not stop the rest of the uninstall.
    MessageBox.Show(ex.Message);
   }
   
   // Missing folders are skipped and deletion errors are ignored.
   DeleteFolderForce(Path.Combine(PathPage.Instance.WorkingPath, "Logs"), true);
   DeleteFolderForce(Path.Combine(PathPage.Instance.WorkingPath, "AutoSave"), true);
   DeleteFolderForce(Path.Combine(PathPage.Instance.WorkingPath, ".tmp"), true);
   DeleteFolderForce(Path.Combine(PathPage.Instance.WorkingPath, ".cache"), true);
   DeleteFile(new FileInfo(Path.Combine(PathPage.Instance.InstallPath,"SMT21.tlb")));

   DirectoryInfo d = new DirectoryInfo(PathPage.Instance.InstallPath);

   FileInfo[] slog = d.Exists ? d.GetFiles("sumocore*.log") : new FileInfo[0];

   foreach (FileInfo fi in slog)
    DeleteFile(fi);


   // The local list covers 2 to 5% of progress and the data list covers 5 to 98%.
   bool ok = DeleteList(Path.Combine(PathPage.Instance.InstallPath, "build", "mingw", "bin", "local"), 2, 5);

   if (_form.Exiting || !ok)
    return;

   ok = DeleteList(Path.Combine(PathPage.Instance.InstallPath, "build", "mingw", "bin", "data"), 5, 98);

   if (_form.Exiting || !ok)
    return;

   string uninstallerName = "Sumo21";

   string key1 = string.Format(@"Software\Zenlania\{0}",  uninstallerName);
   string key2 = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}",  uninstallerName);
   string key3 = @"Software\Classes";

   // The registry root follows the install scope: LocalMachine when the false lookup finds no
   // install, CurrentUser otherwise.
   bool allInstall = !Utility.IsSumoInstalled(false);
   RegistryKey rootKey = allInstall ?  Registry.LocalMachine : Registry.CurrentUser;

   DeleteTree(rootKey, key1);
   DeleteTree(rootKey, key2);

   string treePath3 = key3;

   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, ".sumo"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, ".msumo"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, ".dsumo"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, "Sumo.Project"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, "Sumo.Project.Mail"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, ".epc"));
   DeleteTree(rootKey, Utility.RegistryCombine(treePath3, "Sumo.ProcessCode.Encrypted"));

   Progress = 100;

   // Close must run on the UI thread, so this worker marshals it through Invoke.
   if (Utility.CommandExitOnFinish)
   {
    _form.Invoke(new MethodInvoker(
     () => _form.Close()
     ));
   }
  }

  /// <summary>
  /// Deletes files depth-first after clearing read-only, but leaves the directories in place;
  /// per-file errors are ignored.
  /// </summary>
  private void DeleteFolderForce_Rec(DirectoryInfo dir)
  {
   foreach (DirectoryInfo di in dir.GetDirectories())
    DeleteFolderForce_Rec(di);

   foreach (FileInfo fi in dir.GetFiles())
   {
    try
    {
     fi.IsReadOnly = false;
     File.Delete(fi.FullName);
    }
    catch (Exception ex)
    {
     Utility.Unused(ex);
    }
   }
  }

  /// <summary>
  /// Clears read-only on the folder itself only. With recursive false only an empty folder goes; a
  /// non-empty one throws, and the error is swallowed.
  /// </summary>
  private void DeleteFolderForce(string path, bool recursive)
  {
   if (Directory.Exists(path))
   {
    try
    {
     DirectoryInfo dir = new DirectoryInfo(path);
     dir.Attributes = dir.Attributes & ~FileAttributes.ReadOnly;

     Directory.Delete(path, recursive);
    }
    catch (Exception ex)
    {
     Utility.Unused(ex);
    }
   }
  }

  private void DeleteFile(FileInfo fi)
  {
   if (fi.Exists)
   {
    try
    {
     fi.IsReadOnly = false;
     fi.Delete();
    }
    catch (Exception) { }
   }
  }
  /// <summary>
  /// Each non-blank line holds a path, a tab and a kind, where DIR marks a folder. Files are
  /// deleted while reading, and folders afterwards, longest path first, so children go before
  /// parents. Progress steps once per item over the total line count, blanks included, so 4 lines
  /// between 5 and 98 step by 23.25. A missing list, or a line without a tab, returns false.
  /// </summary>
  private bool DeleteList(string listFile, float min, float max)
  {
   if (!File.Exists(listFile))
    return false;

   try
   {
    List<string> dirs = new List<string>();
    int total = 1, current = 0;

    using (StreamReader sr = new StreamReader(listFile))
    {
     string list = sr.ReadToEnd();
     string[] parts = list.Split('\n');
     total = parts.Length;

     foreach (string line in parts)
     {
      // Trim also strips the carriage return of CRLF line endings.
      string f = line.Trim();

      if (!string.IsNullOrWhiteSpace(f))
      {
       string[] attr = f.Split('\t');
       if (attr[1] == "DIR")
       {
        dirs.Add(attr[0]);
       }
       else
       {
        try { DeleteFile(new FileInfo(attr[0])); }
        catch (Exception) { }
        ++current;
        Progress = min + (float)current / total * (max - min);
       }
      }
     }
    }

    try
    {
     DeleteFile(new FileInfo(listFile));
    }
    catch (Exception) { }

    dirs.Sort(new LengthComparer());
    foreach (string d in dirs)
    {
     try { DeleteFolderForce(d, false); }
     catch (Exception) { }
     ++current;
     Progress = min + (float)current / total * (max - min);
    }
   }
   catch (Exception) { return false; }

   return true;
  }

  /// <summary>
  /// Deletes the file for each zip entry under extractPath, collects entry paths that exist as
  /// folders, and removes those in reverse entry order, then extractPath. Delete errors are shown
  /// except for paths containing "ionic". A closing form aborts with false.
  /// </summary>
  private bool DeleteZip(byte[] resource, string extractPath, float min, float max, bool protect)
  {
   string lastFile = "";

   try
   {
    List<string> dirs = new List<string>();

    using (Stream s = new MemoryStream(resource))
    {
     var zip = Ionic.Zip.ZipFile.Read(s);
     int total = zip.Entries.Count;
     int current = 0;

     foreach (var e in zip.Entries)
     {
      if (_form.Exiting)
       return false;

      lastFile = e.FileName;

      FileInfo target = new FileInfo(Path.Combine(extractPath, lastFile));

      if (target.Exists)
      {
       try
       {
        target.IsReadOnly = false;
        target.Delete();
       }
       catch (Exception ex)
       {
        if (!target.FullName.ToLowerInvariant().Contains("ionic"))
         MessageBox.Show(string.Format("{0} {1}\n{2}",
          Language.Entry("ERROR_DELETE"), lastFile, ex.Message));
       }
      }

      if (Directory.Exists(target.FullName))
       dirs.Add(target.FullName);

      ++current;

      Progress = min + (float)current / total * (max - min);
     }
    }

    for (int i = dirs.Count - 1; i >= 0; i--)
    {
     try { Directory.Delete(dirs[i]); }
     catch (Exception) { }
    }

    try { Directory.Delete(extractPath); }
    catch (Exception) { }

    Progress = max;
    return true;
   }
   catch (Exception ex)
   {
    MessageBox.Show(string.Format("{0} {1}\n{2}", Language.Entry("ERROR_DELETE"), lastFile, ex.Message));
    return false;
   }
  }
 }
 /// <summary>
 /// Orders strings by descending length, so a\b\c sorts before a\b.
 /// </summary>
 class LengthComparer : IComparer<string>
 {
  public int Compare(string x, string y)
  {
   return y.Length.CompareTo(x.Length);
  }
 }
}
