/*
 * Two controls that copy their Text and SelectedIndex into read-only properties whenever the
 * matching change event fires. Other code can then read the last value as a plain property without
 * calling into the control.
 */
using Sumo.Support.DataManipulation;
using System;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.InputFields
{
    class ThreadSafeTextBox : TextBox
    {
        public string ThreadSafeText { get; private set; }
        public ThreadSafeTextBox()
        {
            TextChanged += ThreadSafeTextBox_TextChanged;
        }

        void ThreadSafeTextBox_TextChanged(object sender, EventArgs e)
        {
            // Updated only by TextChanged, so the property stays null until the first text change.
            ThreadSafeText = Text;
        }
    }

    class ThreadSafeComboBox : ComboBox
    {
        /// <summary>
        /// Holds 0, not -1, until SelectedIndexChanged first fires.
        /// </summary>
        public int ThreadSafeSelectedIndex { get; private set; }
        public ThreadSafeComboBox()
        {
            this.SelectedIndexChanged += ThreadSafeComboBox_SelectedIndexChanged;
        }

        void ThreadSafeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadSafeSelectedIndex = SelectedIndex;
        }
    }
}
