using System;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Knows the DPI of the main window. FireFrom tells every DPIChanged handler that the layout,
    /// made for the given DPI, is now shown at the window's DPI; DPIRatio (and
    /// Constants.DPI.DPIScale) is the window's DPI over the standard 96.
    /// </summary>
    class DPIHandler
    {
        private const float StandardDPI = 96f;
        private readonly Form _form;

        public Event<DPIChangedEventArgs> DPIChanged = new Event<DPIChangedEventArgs>(true);

        public float DPIRatio { get; private set; } = 1f;

        public DPIHandler(Form form)
        {
            _form = form;
            DPIRatio = CurrentDPI() / StandardDPI;
            Constants.DPI.DPIScale = DPIRatio;
        }

        /// <summary>
        /// The screen's DPI; read from the desktop, so the form's handle is not created early.
        /// </summary>
        private int CurrentDPI()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (int)Math.Round(g.DpiX);
            }
        }

        public void FireFrom(int oldDPI)
        {
            int dpi = CurrentDPI();
            DPIRatio = dpi / StandardDPI;
            Constants.DPI.DPIScale = DPIRatio;
            using (Graphics g = _form.CreateGraphics())
            {
                DPIChanged.Invoke(this, new DPIChangedEventArgs(oldDPI, dpi, g));
            }
        }
    }
}
