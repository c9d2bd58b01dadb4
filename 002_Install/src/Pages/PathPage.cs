/*
 * Keeps the install folder and the working folder both as two text boxes and as one config string,
 * install#;#working, held in the shared StateInfo. Init takes that string from the passed config,
 * from the earlier StateInfo, or from defaults. It splits the string into the boxes and, when a
 * form is given, lays the boxes out on it. Each Paint draws the labels and the two browse areas,
 * writes the box texts back into the config string, and checks both paths, disabling the forward
 * button on any problem. ButtonPress answers the browse areas that Paint registered.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Install.Pages
{
 //===================================
 // PathPage
 //===================================
 class PathPage : IPage
 {
  //variables
  private StateInfo _info;
  /// <summary>
  /// Null when Init gets no form; the paths are still resolved, but no controls are placed.
  /// </summary>
  private Form1 _form;
  private TextBox tb_install = new TextBox();
  private TextBox tb_work = new TextBox();

  /// <summary>
  /// Shared instance; UninstallingPage reads InstallPath and WorkingPath from it.
  /// </summary>
  public static PathPage Instance = new PathPage();

  private FolderSelect.FolderSelectDialog fod = new FolderSelect.FolderSelectDialog();

  /// <summary>
  /// Each pair caches the last path tested and its result, so the disk check in Paint runs only
  /// when a box text changes, not on every repaint.
  /// </summary>
  private string last_workingDir = "";
  private bool last_workingAccessible = false;
  private string last_installDir = "";
  private bool last_installAccessible = false;
  /// <summary>
  /// Setting this replaces the install box text, which the next Paint copies into the config
  /// string.
  /// </summary>
  public string InstallPath { get { return tb_install.Text; } set { tb_install.Text = value; } }
  public string WorkingPath { get { return tb_work.Text; } }

  //implementation
  public void Init(Form1 form, StateInfo info, string config)
  {
   _form = form;
   // The WorkingDirectory default is registered before the settings file is loaded; it is read
   // back below when no config carries paths.
   INIManager.Instance.AddCommentedValue("WorkingDirectory", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21"), "Directory for logs and temporary files");
   INIManager.Instance.LoadINI(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenlania", "Sumo21", "sumo.ini"));

   // Order of precedence: a passed config that holds the separator, then the config kept from an
   // earlier Init, then defaults. Because Paint keeps _info.Config current, the user's edits
   // survive a return to this page.
   if (config != null && config.Contains("#;#"))
   {
    info.Config = config;
   }
   else if (_info != null && _info.Config.Contains("#;#"))
   {
    info.Config = _info.Config;
   }
   else
   {
    // The default install folder follows the scope chosen on InstallTypePage: the 32-bit program
    // files folder for a machine-wide install, the local application data folder otherwise.
    string installDir = InstallTypePage.Instance.AllInstall ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Zenlania", "Sumo21") : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenlania", "Sumo21");
    string workingDir  =  INIManager.Instance["WorkingDirectory"];
    info.Config = string.Format("{0}#;#{1}",  installDir, workingDir);
   }

   _info = info;
   _info.NextState = InstallingPage.Instance;

   // Clearing the caches forces a fresh check on the next Paint. An empty box text still matches
   // the empty cache, so it counts as inaccessible without any disk check.
   last_workingDir = "";
   last_workingAccessible = false;
   last_installDir = "";
   last_installAccessible = false;

   // Each branch above leaves the separator in the string. For C:\A#;#C:\B the index is 4, which
   // gives C:\A and, from index 7, C:\B.
   int split_index = _info.Config.IndexOf("#;#");
   tb_install.Text = _info.Config.Substring(0, split_index);
   tb_work.Text = _info.Config.Substring(split_index + 3);

   if (_form != null)
   {
    // Both boxes start at 15% of the client width and span 60% of it minus the browse label width.
    // At width 800 they run from 120 to 600 minus that label width.
    tb_install.Left = 
    tb_work.Left = (int)((_form.ClientRectangle.Width) * 0.15f);
    tb_install.Width =
    tb_work.Width = (int)(_form.ClientRectangle.Width * 0.6f - Utility.GetSize(_form, 3, Language.Entry("PATHS_BROWSE")).Width);
    tb_install.Font = tb_work.Font = Utility.GetFont(_form, 3);
    tb_install.Top = (int)(_form.ClientRectangle.Height * 0.23f);
    tb_work.Top = (int)(_form.ClientRectangle.Height * 0.55f);
    _form.Controls.Add(tb_install);
    _form.Controls.Add(tb_work);
   }
  }
  /// <summary>
  /// Opens the folder picker at the current box text and replaces the text only when the dialog
  /// reports a choice.
  /// </summary>
  public void ButtonPress(RegisteredButton button)
  {
   if (button.Code == "INSTALLPATH")
   {
    fod.InitialDirectory = tb_install.Text;
    if (fod.ShowDialog())
    {
     tb_install.Text = fod.FileName;
    }
   }
   else if (button.Code == "WORKPATH")
   {
    fod.InitialDirectory = tb_work.Text;
    if (fod.ShowDialog())
    {
     tb_work.Text = fod.FileName;
    }
   }
  }

  /// <summary>
  /// Tests the folder again only when the box text differs from the cached path.
  /// </summary>
  bool IsInstallDirectoryAccessible()
  {
   if (last_installDir != tb_install.Text)
   {
    last_installDir = tb_install.Text;
    last_installAccessible = Utility.IsAccessible(last_installDir);
   }
   return last_installAccessible;
  }

  bool IsWorkingDirectoryAccessible()
  {
   if (last_workingDir != tb_work.Text)
   {
    last_workingDir = tb_work.Text;
    last_workingAccessible = Utility.IsAccessible(last_workingDir);
   }
   return last_workingAccessible;
  }

  public void Paint(Graphics gr, List<RegisteredButton> buttons)
  {
   using (Font font1 = Utility.GetFont(_form, 4))
  {
   using (Font font2 = Utility.GetFont(_form, 3))
  {
   using (StringFormat sf = new StringFormat())
   {
    sf.Alignment = StringAlignment.Near;
    sf.LineAlignment = StringAlignment.Near;

    RectangleF text_rect = 
     new RectangleF(_form.ClientRectangle.Width * 0.13f, 
     _form.ClientRectangle.Height * 0.05f, 
     _form.ClientRectangle.Width, 
     _form.ClientRectangle.Height);

    gr.DrawString(Language.Entry("PATHS_TITLE1"), font1, Utility.TextBrush, text_rect, sf);

    text_rect= 
     new RectangleF(_form.ClientRectangle.Width * 0.15f, 
     _form.ClientRectangle.Height * 0.13f, 
     _form.ClientRectangle.Width * 0.7f, 
     _form.ClientRectangle.Height);

    gr.DrawString(Language.Entry("PATHS_REVIEW1"), font2, Utility.TextBrush, text_rect, sf);

    text_rect = 
     new RectangleF(_form.ClientRectangle.Width * 0.13f, 
     _form.ClientRectangle.Height * 0.37f, 
     _form.ClientRectangle.Width, 
     _form.ClientRectangle.Height);

    gr.DrawString(Language.Entry("PATHS_TITLE2"), font1, Utility.TextBrush, text_rect, sf);

    text_rect = 
     new RectangleF(_form.ClientRectangle.Width * 0.15f, 
     _form.ClientRectangle.Height * 0.45f, 
     _form.ClientRectangle.Width * 0.7f,
     _form.ClientRectangle.Height);

    gr.DrawString(Language.Entry("PATHS_REVIEW2"), font2, Utility.TextBrush, text_rect, sf);

    string bt = Language.Entry("PATHS_BROWSE");

    // Each browse area fills the middle 80% of the gap between the install box's right edge and
    // 85% of the width. With width 800 and a right edge of 500, dx is 180, so the area starts at
    // 518 and is 144 wide. The work area reuses this edge because both boxes share left and width.
    float sx = tb_install.Right;
    float dx = _form.ClientRectangle.Width * 0.85f - sx;

    text_rect = 
     new RectangleF(sx + dx * 0.1f, 
     _form.ClientRectangle.Height * 0.22f, 
     dx * 0.8f, 
     tb_install.Height + _form.ClientRectangle.Height * 0.02f);

    sf.Alignment = StringAlignment.Center;
    sf.LineAlignment = StringAlignment.Center;
    gr.DrawString(bt, font2, Utility.TextBrush, text_rect, sf);

    buttons.Add(new RegisteredButton("INSTALLPATH", text_rect.Left, text_rect.Top, text_rect.Width, text_rect.Height, false));

    text_rect = 
     new RectangleF(sx + dx * 0.1f, 
     _form.ClientRectangle.Height * 0.54f, 
     dx * 0.8f, 
     tb_install.Height + _form.ClientRectangle.Height * 0.02f);

    sf.Alignment = StringAlignment.Center;
    sf.LineAlignment = StringAlignment.Center;
    gr.DrawString(bt, font2, Utility.TextBrush, text_rect, sf);

    buttons.Add(new RegisteredButton("WORKPATH", text_rect.Left, text_rect.Top, text_rect.Width, text_rect.Height, false));

    // Rewritten on each paint, so the config follows the box texts as the user edits them.
    _info.Config = string.Format("{0}#;#{1}", tb_install.Text, tb_work.Text);

    // The working path is checked for invalid characters before access, so at most one message
    // appears under that box. Either problem disables the forward button.
    bool enabled = true;
    string invchar = Utility.ContainsInvalidCharacter(tb_work.Text);
    if (!string.IsNullOrEmpty(invchar))
    {
     text_rect = 
      new RectangleF(tb_work.Left, 
      tb_work.Bottom + _form.ClientRectangle.Height * 0.01f, 
      9999, 
      9999);
     sf.Alignment = StringAlignment.Near;
     sf.LineAlignment = StringAlignment.Near;
     gr.DrawString(string.Format("{0} '{1}'", Language.Entry("PATHS_INVALID"), invchar), font2, Utility.ErrorBrush, text_rect, sf);
     enabled = false;
    }
    else if (!IsWorkingDirectoryAccessible())
    {
     text_rect = 
      new RectangleF(tb_work.Left, 
      tb_work.Bottom + _form.ClientRectangle.Height * 0.01f, 
      9999, 
      9999);
     sf.Alignment = StringAlignment.Near;
     sf.LineAlignment = StringAlignment.Near;
     gr.DrawString(Language.Entry("PATHS_NOTACCESSIBLE"), font2, Utility.ErrorBrush, text_rect, sf);
     enabled = false;
    }

    // The install folder is tested for access only in per-user installs.
    if (!InstallTypePage.Instance.AllInstall && !IsInstallDirectoryAccessible())
    {
     text_rect = 
      new RectangleF(tb_install.Left, 
      tb_install.Bottom + _form.ClientRectangle.Height * 0.01f, 
      9999, 
      9999);
     sf.Alignment = StringAlignment.Near;
     sf.LineAlignment = StringAlignment.Near;
     gr.DrawString(Language.Entry("PATHS_NOTACCESSIBLE"), font2, Utility.ErrorBrush, text_rect, sf);
     enabled = false;
    }

    ButtonState right_state = enabled ? ButtonState.Enabled : ButtonState.Disabled;

    // The back button stays enabled even while the paths are invalid.
    _form.DrawControlButtons(gr, ButtonState.Enabled, right_state);
   }
  }
  }
  }
 }
}
