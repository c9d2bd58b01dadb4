using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.Simulation {
    /// <summary>
    /// Window of the simulation panel for loading saved plant conditions (states).
    /// </summary>
    internal class LoadStateForm : Form {
        public LoadStateForm() {
            Icon = ImageCache.Icon;
            Text = "Load plant conditions";
        }
    }
}
