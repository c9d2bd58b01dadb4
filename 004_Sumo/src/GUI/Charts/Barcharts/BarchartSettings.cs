/*
 * Settings form for a bar chart. InitializeComponent builds its tabs and picture box, and the
 * constructor then assigns the cached application icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Charts.Barcharts
{
    internal partial class BarchartSettings : Form
    {
        public BarchartSettings()
        {
            this.InitializeComponent();
            this.Icon = ImageCache.Icon;
        }
        

        private void BarchartSettings_Load(object sender, EventArgs e)
        {

        }
    }
}
