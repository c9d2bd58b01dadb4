using System.ComponentModel;
using Sumo.Support;
using Sumo.Support.DataManipulation;
using Sumo.GUI.Charts.Timecharts;
using Sumo.Support.Undomanager;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Timecharts
{
    partial class ImportDataWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportDataWindow));
            this.dif_import = new Sumo.GUI.Panels.InputConfiguration.DataInputForm();
            this.bt_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dif_import
            // 
            this.dif_import.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dif_import.Engine = null;
            this.dif_import.InputData = null;
            this.dif_import.Location = new System.Drawing.Point(0, 0);
            this.dif_import.Margin = new System.Windows.Forms.Padding(5);
            this.dif_import.Name = "dif_import";
            this.dif_import.Size = new System.Drawing.Size(789, 411);
            this.dif_import.TabIndex = 0;
            this.dif_import.WorkingTable = null;
            // 
            // bt_ok
            // 
            this.bt_ok.Location = new System.Drawing.Point(239, 5);
            this.bt_ok.Margin = new System.Windows.Forms.Padding(4);
            this.bt_ok.Name = "bt_ok";
            this.bt_ok.Size = new System.Drawing.Size(100, 28);
            this.bt_ok.TabIndex = 1;
            this.bt_ok.Text = "ok";
            this.bt_ok.UseVisualStyleBackColor = true;
            this.bt_ok.Click += new System.EventHandler(this.bt_ok_Click);
            // 
            // ImportDataWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(789, 411);
            this.Controls.Add(this.bt_ok);
            this.Controls.Add(this.dif_import);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportDataWindow";
            this.Text = "ImportDataWindow";
            this.Load += new System.EventHandler(this.ImportDataWindow_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private Sumo.GUI.Panels.InputConfiguration.DataInputForm dif_import;
        private System.Windows.Forms.Button bt_ok;
    }
}
