/*
 * Static wrappers over the WinForms MessageBox.Show overloads, so dialogs are shown through one
 * place. Each wrapper passes its arguments straight through, and the two longer ones return the
 * DialogResult of the button the user pressed.
 */
using System.Windows.Forms;
using Sumo.Support.Logging;

namespace Sumo.Support.Logging
{
    static class SumoMessageBox
    {
        /// <summary>
        /// Discards the dialog result; use an overload with buttons when the answer matters.
        /// </summary>
        public static void Show(string str)
        {
            MessageBox.Show(str);
        }

        public static System.Windows.Forms.DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static System.Windows.Forms.DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton button)
        {
            return MessageBox.Show(text, caption, buttons, icon, button);
        }
    } // class SumoMessageBox
}// namespace Sumo.Support.Logging
