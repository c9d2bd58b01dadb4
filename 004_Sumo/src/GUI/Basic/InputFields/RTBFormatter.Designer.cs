using Sumo.Support.DataManipulation;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.InputFields
{
    partial class RTBFormatter
    {
        private System.ComponentModel.IContainer components;
        private Buttons.IconButton bt_alignLeft;
        private Buttons.IconButton bt_alignCenter;
        private Buttons.IconButton bt_alignRight;
        private Buttons.IconButton bt_font;
        private Buttons.IconButton bt_bold;
        private Buttons.IconButton bt_italic;
        private Buttons.IconButton bt_underlined;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.bt_alignLeft = new Buttons.IconButton();
            this.bt_alignCenter = new Buttons.IconButton();
            this.bt_alignRight = new Buttons.IconButton();
            this.bt_font = new Buttons.IconButton();
            this.bt_bold = new Buttons.IconButton();
            this.bt_italic = new Buttons.IconButton();
            this.bt_underlined = new Buttons.IconButton();
            this.SuspendLayout();
            // 
            // bt_alignLeft
            // 
            this.bt_alignLeft.Icon = null;
            this.bt_alignLeft.Location = new Point(0, 0);
            this.bt_alignLeft.Name = "bt_alignLeft";
            this.bt_alignLeft.Size = new Size(30, 30);
            this.bt_alignLeft.TabIndex = 0;
            this.bt_alignLeft.TabStop = false;
            this.bt_alignLeft.Tooltip = null;
            this.bt_alignLeft.Click += new System.EventHandler(this.bt_alignLeft_Click);
            // 
            // bt_alignCenter
            // 
            this.bt_alignCenter.Icon = null;
            this.bt_alignCenter.Location = new Point(30, 0);
            this.bt_alignCenter.Name = "bt_alignCenter";
            this.bt_alignCenter.Size = new Size(30, 30);
            this.bt_alignCenter.TabIndex = 1;
            this.bt_alignCenter.TabStop = false;
            this.bt_alignCenter.Tooltip = null;
            this.bt_alignCenter.Click += new System.EventHandler(this.bt_alignCenter_Click);
            // 
            // bt_alignRight
            // 
            this.bt_alignRight.Icon = null;
            this.bt_alignRight.Location = new Point(0, 0);
            this.bt_alignRight.Name = "bt_alignRight";
            this.bt_alignRight.Size = new Size(30, 30);
            this.bt_alignRight.TabIndex = 2;
            this.bt_alignRight.TabStop = false;
            this.bt_alignRight.Tooltip = null;
            this.bt_alignRight.Click += new System.EventHandler(this.bt_alignRight_Click);
            // 
            // bt_font
            // 
            this.bt_font.Icon = null;
            this.bt_font.Location = new Point(174, 0);
            this.bt_font.Name = "bt_font";
            this.bt_font.Size = new Size(30, 30);
            this.bt_font.TabIndex = 3;
            this.bt_font.TabStop = false;
            this.bt_font.Tooltip = null;
            this.bt_font.MouseClick += new MouseEventHandler(this.bt_font_MouseClick);
            // 
            // bt_bold
            // 
            this.bt_bold.Icon = null;
            this.bt_bold.Location = new Point(0, 0);
            this.bt_bold.Name = "bt_bold";
            this.bt_bold.Size = new Size(30, 30);
            this.bt_bold.TabIndex = 4;
            this.bt_bold.TabStop = false;
            this.bt_bold.Tooltip = null;
            this.bt_bold.Click += new System.EventHandler(this.bt_bold_Click);
            // 
            // bt_italic
            // 
            this.bt_italic.Icon = null;
            this.bt_italic.Location = new Point(190, 16);
            this.bt_italic.Name = "bt_italic";
            this.bt_italic.Size = new Size(30, 30);
            this.bt_italic.TabIndex = 5;
            this.bt_italic.TabStop = false;
            this.bt_italic.Tooltip = null;
            this.bt_italic.Click += new System.EventHandler(this.bt_italic_Click);
            // 
            // bt_underlined
            // 
            this.bt_underlined.Icon = null;
            this.bt_underlined.Location = new Point(0, 0);
            this.bt_underlined.Name = "bt_underlined";
            this.bt_underlined.Size = new Size(30, 30);
            this.bt_underlined.TabIndex = 6;
            this.bt_underlined.TabStop = false;
            this.bt_underlined.Tooltip = null;
            this.bt_underlined.Click += new System.EventHandler(this.bt_underlined_Click);
            // 
            // RTBFormatter
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SumoSettings.CommonColors.Col_Back;
            this.Controls.Add(this.bt_bold);
            this.Controls.Add(this.bt_italic);
            this.Controls.Add(this.bt_underlined);
            this.Controls.Add(this.bt_font);
            this.Controls.Add(this.bt_alignLeft);
            this.Controls.Add(this.bt_alignCenter);
            this.Controls.Add(this.bt_alignRight);
            this.Name = "RTBFormatter";
            this.Size = new Size(378, 30);
            this.Load += new System.EventHandler(this.RTBFormatter_Load);
            this.Resize += new System.EventHandler(this.RTBFormatter_Resize);
            this.ResumeLayout(false);
        }
    }
}
