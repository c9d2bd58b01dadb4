/*
 * A flat, borderless button that blends into the common background colour and takes the standard
 * system button look only while the pointer is over it. The handlers wired in the constructor
 * switch the style on enter and restore it on leave.
 */
using Sumo.Support.DataManipulation;
using System;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Buttons
{
    class ExplorerLikeButton : Button
    {
        public ExplorerLikeButton()
            : base()
        {
            MouseEnter += new EventHandler(bt_MouseEnter);
            MouseLeave += new EventHandler(bt_MouseLeave);
            this.FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = SumoSettings.CommonColors.Col_Back;
            FlatAppearance.BorderSize = 0;
            this.BackColor = SumoSettings.CommonColors.Col_Back;
        }

        private void bt_MouseEnter(object sender, EventArgs e)
        {
            // With UseVisualStyleBackColor and the Standard style, the system theme draws the
            // hover look instead of the flat colour.
            this.BackColor = System.Drawing.SystemColors.Control;
            this.UseVisualStyleBackColor = true;
            this.FlatStyle = FlatStyle.Standard;
        }

        private void bt_MouseLeave(object sender, EventArgs e)
        {
            this.BackColor = SumoSettings.CommonColors.Col_Back;
            this.UseVisualStyleBackColor = false;
            this.FlatStyle = FlatStyle.Flat;
        }
    }
}
