/*
 * Decides at start whether this run installs or uninstalls, and picks the matching welcome text
 * and next page. Paint adds an error line for each of three watched applications that is running.
 * It enables the forward button only when none of them run and the page is not blocked.
 */
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Install.Pages
{
 //==================================
 // WelcomePage
 //==================================
 class WelcomePage : IPage
 {
  private string _welcome = "";
  private StateInfo _info;
  private Form1 _form;

  public static IPage Instance = new WelcomePage();

  private bool _sumoInstalled;
  public bool AllInstall = false;
  private bool _disabled = false;

  public void Init(Form1 form, StateInfo info, string config)
  {
   _form = form;
   _info = info;

   // An install in either scope selects uninstalling when no config is passed, and a config of
   // "uninstall" forces it.
   _sumoInstalled = Utility.IsSumoInstalled(true) || Utility.IsSumoInstalled(false);
   _disabled = false;

   if ((config == null && _sumoInstalled) || config == "uninstall")
   {
    _info.NextState = UninstallingPage.Instance;
    _info.Config = "uninstall";
    // The uninstaller may proceed. Otherwise the page shows the installed version, with the
    // product name placed first by the {3} slot, and blocks the forward button.
    if(Utility.IsUninstaller())
     _welcome = Language.Entry("WELCOME_CONTENT_U3");
    else
    {
     _disabled = true;
     _welcome = string.Format("{3} {0} - {1}\n{2}",  Language.Entry("WELCOME_CONTENT_U1"), Utility.DetectCurrentSumoVersion(), Language.Entry("WELCOME_CONTENT_U2"), "Sumo21");
    }
   }
   else
   {
    _info.NextState = EULAPage.Instance;
    _info.Config = "install";
    _welcome = Language.Entry("WELCOME_CONTENT");
   }
  }
  public void Paint(Graphics gr, List<RegisteredButton> buttons)
  {
   // The three checks are read once per paint, so the warnings and the button state agree.
   bool sumoOpen = Utility.IsSumoOpen;
   bool eqpsOpen = Utility.IsEQPSOpen;
   bool excelOpen = Utility.IsExcelOpen;

   using (Font font1 = Utility.GetFont(_form, 8))
  {
   using (Font font2 = Utility.GetFont(_form, 3.5f))
   {
    using (StringFormat sf = new StringFormat())
    {
     sf.Alignment = StringAlignment.Center;
     sf.LineAlignment = StringAlignment.Near;

     RectangleF text_rect = 
      new RectangleF(0, 
      _form.ClientRectangle.Height * 0.05f, 
      _form.ClientRectangle.Width, 
      _form.ClientRectangle.Height);

     gr.DrawString(Language.Entry("WELCOME_TITLE"), font1, Utility.TextBrush, text_rect, sf);

     text_rect = 
      new RectangleF(_form.ClientRectangle.Width * 0.13f, 
      _form.ClientRectangle.Height * 0.2f, 
      _form.ClientRectangle.Width  * 0.74f, 
      _form.ClientRectangle.Height * 0.6f);

     sf.Alignment = StringAlignment.Near;

     List<string> running = new List<string>();

     if (excelOpen)
      running.Add(Language.Entry("WELCOME_EXCEL_RUNNING"));
     if (sumoOpen)
      running.Add(Language.Entry("WELCOME_SUMO_RUNNING"));
     if(eqpsOpen)
      running.Add(Language.Entry("WELCOME_EQPS_RUNNING"));

     // Measured at the box width so the warnings start below the wrapped welcome text, plus 3% of
     // the height.
     SizeF sMeasure = gr.MeasureString(_welcome, font2, (int)text_rect.Width);
     gr.DrawString(_welcome, font2, Utility.TextBrush, text_rect, sf);
     text_rect = new RectangleF(text_rect.Left, text_rect.Top + sMeasure.Height + _form.ClientRectangle.Height * 0.03f , text_rect.Width, text_rect.Height);
     gr.DrawString(string.Join("\n", running), font2, Utility.ErrorBrush, text_rect, sf);
    }
   }
  }

   // The back button is shown only when more than two languages are listed.
   _form.DrawControlButtons(gr, 
    Language.Langs.Length > 2 ? ButtonState.Enabled : ButtonState.Hidden, 
    sumoOpen || eqpsOpen || excelOpen || _disabled ? ButtonState.Disabled : ButtonState.Enabled);
  }
  public void ButtonPress(RegisteredButton button)
  {

  }
 }
}
