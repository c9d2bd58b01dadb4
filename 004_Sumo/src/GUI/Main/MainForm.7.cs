using System.Windows.Forms;

namespace Sumo.GUI.Main
{
    internal partial class MainForm : Form
    {
    }
}
