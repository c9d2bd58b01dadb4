/*
 * Contract for a page exposing a settable color, its control and an icon.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Sumo.GUI.Basic.Panels
{
    internal interface ITCPage
    {
        Color ITCPage_Color { get; set; }

        Control ITCPage_Control { get; }

        Image ITCPage_Icon { get; }
    }
}
