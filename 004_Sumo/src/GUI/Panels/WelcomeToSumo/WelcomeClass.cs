/*
 * Describes one welcome-screen group: an optional heading label, the controls tiled beneath it,
 * factors that scale a base tile size, and a flag forcing the group onto a new row.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sumo.GUI.Panels.WelcomeToSumo
{
  class WelcomeClass
  {
    public WelcomeClass(Label label, float scaleX, float scaleY, params Control[] widgets)
    {
      this.StartNewLine = false;
      BoxWidgets = new List<Control>();
      if (widgets != null)
      {
        BoxWidgets.AddRange(widgets);
      }
      Label = label;
      ScaleX = scaleX;
      ScaleY = scaleY;
    }

    public Label Label { get; set; }
    public List<Control> BoxWidgets { get; set; }
    public bool StartNewLine { get; set; }
    public float ScaleX { get; set; }
    public float ScaleY { get; set; }
  }
}
