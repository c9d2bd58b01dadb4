using System.Windows.Forms;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews
{
    internal class SumoFinalTableView : SumoTableView<TableViewParameter>
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SumoFinalTableView()
            : base(null)
        {
        }

        /// <summary>
        /// Bottom-right corner of the extend button in the parent's coordinates. For example, Left
        /// 10 plus bt_extend.Right 50 gives 60.
        /// </summary>
        public int ExpansionX { get { return Left + bt_extend.Right; } }
        public int ExpansionY { get { return Top + bt_extend.Bottom; } }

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
