/*
 * A panel that serves as one page of a DyTabControl. Assigning Owner keeps the owner's Pages list
 * in step with the page. Title, BlinkTime and ButtonVisible only hold values here, with defaults
 * set in the constructor. Each paint fills the whole panel with a vertical gradient taken from
 * SumoSettings.MainTCColors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    class DyTabPage : Panel
    {
        private DyTabControl _owner;
        
        public String Title { get; set; }
        public int BlinkTime { get; set; }
        public bool ButtonVisible { get; set; }

        public DyTabControl Owner
        {
            // Detaches the page from the previous owner's Pages before adding it to the new
            // owner's list, so a page sits in at most one owner's list through this setter.
            // Assigning null only detaches it.
            set
            {
                // if we have owner - remove ourselves for ow nlist
                if (_owner != null)
                    _owner.Pages.Remove(this);

                _owner = value;

                if (_owner != null)
                    _owner.Pages.Add(this);
            }
            get { return _owner; }
        }


        public DyTabPage()
        {
            Title = "dyTabPage";
            InitializeComponent();
            // Double buffering is switched on after InitializeComponent, so the Paint handler
            // wired there draws off screen.
            DoubleBuffered = true;
            BlinkTime = 0;
            BorderStyle = BorderStyle.None;
            ButtonVisible = true;
        }

        private void DyTabPage_Paint(object sender, PaintEventArgs e)
        {
            // The gradient runs from y 0 to Height, so each pixel row gets one colour. A taller
            // panel stretches the same blend.
            using (LinearGradientBrush br = new LinearGradientBrush(new Point(0, 0), new Point(0, Height),
                                      SumoSettings.MainTCColors.BackColorTop, SumoSettings.MainTCColors.BackColorBottom))
            {
                e.Graphics.FillRectangle(br, 0, 0, Width, Height);
            }
        }

        #region Form member
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DyTabPage
            // 
            this.Size = new System.Drawing.Size(236, 231);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.DyTabPage_Paint);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
