namespace Sumo.GUI.Panels.InputConfiguration
{
    using Sumo.GUI.Basic.CategoryViewers;
    using Sumo.GUI.Basic.Panels;
    using Sumo.GUI.Basic.TableViews;

    partial class InputConstantsSetup
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pn_left = new Sumo.GUI.Basic.Panels.DyPanel();
            this.ml_chooser = new Sumo.GUI.Basic.CategoryViewers.ModelLibraryViewer();
            this.lb_unused = new System.Windows.Forms.Label();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.pn_locals = new Sumo.GUI.Basic.Panels.DyPanel();
            this.bt_puparams = new System.Windows.Forms.Button();
            this.lb_partable = new Sumo.GUI.Basic.CategoryViewers.DyListBox();
            this.lb_inputtableslist = new System.Windows.Forms.Label();
            this.pn_table = new Sumo.GUI.Basic.Panels.DyPanel();
            this.sc_table = new System.Windows.Forms.SplitContainer();
            this.pb_elemshow = new System.Windows.Forms.PictureBox();
            this.bt_resettodefault = new System.Windows.Forms.Button();
            this.stv_matrix = new Sumo.GUI.Basic.TableViews.SumoFinalMatrixTable();
            this.stv_arrays = new Sumo.GUI.Basic.TableViews.SumoFinalArrayTable();
            this.stv_parameters = new Sumo.GUI.Basic.TableViews.SumoFinalTableView();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.pn_left.SuspendLayout();
            this.pn_locals.SuspendLayout();
            this.pn_table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sc_table)).BeginInit();
            this.sc_table.Panel1.SuspendLayout();
            this.sc_table.Panel2.SuspendLayout();
            this.sc_table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).BeginInit();
            this.fp.SuspendLayout();
            this.SuspendLayout();
            // 
            // pn_left
            // 
            this.pn_left.AutoVertical = false;
            this.pn_left.BackColor = System.Drawing.Color.White;
            this.pn_left.Controls.Add(this.ml_chooser);
            this.pn_left.Controls.Add(this.lb_unused);
            this.pn_left.ITCPage_Color = System.Drawing.Color.White;
            this.pn_left.Location = new System.Drawing.Point(10, 10);
            this.pn_left.Margin = new System.Windows.Forms.Padding(4);
            this.pn_left.Name = "pn_left";
            this.pn_left.ShowScrollbars = false;
            this.pn_left.Size = new System.Drawing.Size(451, 231);
            this.pn_left.TabIndex = 0;
            this.pn_left.Resize += new System.EventHandler(this.pn_left_Resize);
            // 
            // ml_chooser
            // 
            this.ml_chooser.BackColor = System.Drawing.Color.White;
            this.ml_chooser.CategorySpace = 24F;
            this.ml_chooser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ml_chooser.ItemHeight = 20F;
            this.ml_chooser.LanguageComponent = "MODELSETUP";
            this.ml_chooser.Location = new System.Drawing.Point(0, 21);
            this.ml_chooser.Margin = new System.Windows.Forms.Padding(5);
            this.ml_chooser.Name = "ml_chooser";
            this.ml_chooser.ScrollUp = 0F;
            this.ml_chooser.Selected = null;
            this.ml_chooser.ShowModelOpen = false;
            this.ml_chooser.Size = new System.Drawing.Size(451, 210);
            this.ml_chooser.TabIndex = 4;
            this.ml_chooser.Visible = false;
            // 
            // lb_unused
            // 
            this.lb_unused.AutoSize = true;
            this.lb_unused.BackColor = System.Drawing.Color.White;
            this.lb_unused.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_unused.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_unused.ForeColor = System.Drawing.Color.Navy;
            this.lb_unused.Location = new System.Drawing.Point(0, 0);
            this.lb_unused.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_unused.Name = "lb_unused";
            this.lb_unused.Size = new System.Drawing.Size(61, 21);
            this.lb_unused.TabIndex = 3;
            this.lb_unused.Text = "unused";
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(471, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(452, 231);
            this.pn_right.TabIndex = 0;
            // 
            // pn_locals
            // 
            this.pn_locals.AutoVertical = false;
            this.pn_locals.BackColor = System.Drawing.Color.White;
            this.pn_locals.Controls.Add(this.bt_puparams);
            this.pn_locals.Controls.Add(this.lb_partable);
            this.pn_locals.Controls.Add(this.lb_inputtableslist);
            this.pn_locals.ITCPage_Color = System.Drawing.Color.White;
            this.pn_locals.Location = new System.Drawing.Point(10, 251);
            this.pn_locals.Margin = new System.Windows.Forms.Padding(4);
            this.pn_locals.Name = "pn_locals";
            this.pn_locals.ShowScrollbars = false;
            this.pn_locals.Size = new System.Drawing.Size(451, 231);
            this.pn_locals.TabIndex = 0;
            // 
            // bt_puparams
            // 
            this.bt_puparams.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bt_puparams.Location = new System.Drawing.Point(0, 203);
            this.bt_puparams.Margin = new System.Windows.Forms.Padding(4);
            this.bt_puparams.Name = "bt_puparams";
            this.bt_puparams.Size = new System.Drawing.Size(451, 28);
            this.bt_puparams.TabIndex = 7;
            this.bt_puparams.Text = "advanced";
            this.bt_puparams.UseVisualStyleBackColor = true;
            this.bt_puparams.Click += new System.EventHandler(this.bt_puparams_Click);
            // 
            // lb_partable
            // 
            this.lb_partable.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lb_partable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_partable.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lb_partable.FormattingEnabled = true;
            this.lb_partable.Location = new System.Drawing.Point(0, 21);
            this.lb_partable.Margin = new System.Windows.Forms.Padding(4);
            this.lb_partable.Name = "lb_partable";
            this.lb_partable.Size = new System.Drawing.Size(451, 210);
            this.lb_partable.TabIndex = 2;
            this.lb_partable.SelectedIndexChanged += new System.EventHandler(this.lb_partable_SelectedIndexChanged);
            // 
            // lb_inputtableslist
            // 
            this.lb_inputtableslist.AutoSize = true;
            this.lb_inputtableslist.BackColor = System.Drawing.Color.White;
            this.lb_inputtableslist.Dock = System.Windows.Forms.DockStyle.Top;
            this.lb_inputtableslist.Font = new System.Drawing.Font("Calibri", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lb_inputtableslist.ForeColor = System.Drawing.Color.Navy;
            this.lb_inputtableslist.Location = new System.Drawing.Point(0, 0);
            this.lb_inputtableslist.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_inputtableslist.Name = "lb_inputtableslist";
            this.lb_inputtableslist.Size = new System.Drawing.Size(93, 21);
            this.lb_inputtableslist.TabIndex = 4;
            this.lb_inputtableslist.Text = "input tables";
            // 
            // pn_table
            // 
            this.pn_table.AutoVertical = false;
            this.pn_table.BackColor = System.Drawing.Color.White;
            this.pn_table.Controls.Add(this.sc_table);
            this.pn_table.ITCPage_Color = System.Drawing.Color.White;
            this.pn_table.Location = new System.Drawing.Point(471, 251);
            this.pn_table.Margin = new System.Windows.Forms.Padding(4);
            this.pn_table.Name = "pn_table";
            this.pn_table.ShowScrollbars = false;
            this.pn_table.Size = new System.Drawing.Size(452, 231);
            this.pn_table.TabIndex = 0;
            // 
            // sc_table
            // 
            this.sc_table.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc_table.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc_table.IsSplitterFixed = true;
            this.sc_table.Location = new System.Drawing.Point(0, 0);
            this.sc_table.Margin = new System.Windows.Forms.Padding(4);
            this.sc_table.Name = "sc_table";
            // 
            // sc_table.Panel1
            // 
            this.sc_table.Panel1.Controls.Add(this.pb_elemshow);
            this.sc_table.Panel1.Controls.Add(this.bt_resettodefault);
            // 
            // sc_table.Panel2
            // 
            this.sc_table.Panel2.Controls.Add(this.stv_matrix);
            this.sc_table.Panel2.Controls.Add(this.stv_arrays);
            this.sc_table.Panel2.Controls.Add(this.stv_parameters);
            this.sc_table.Size = new System.Drawing.Size(452, 231);
            this.sc_table.SplitterDistance = 176;
            this.sc_table.SplitterWidth = 5;
            this.sc_table.TabIndex = 2;
            // 
            // pb_elemshow
            // 
            this.pb_elemshow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pb_elemshow.Location = new System.Drawing.Point(0, 0);
            this.pb_elemshow.Margin = new System.Windows.Forms.Padding(4);
            this.pb_elemshow.Name = "pb_elemshow";
            this.pb_elemshow.Size = new System.Drawing.Size(176, 203);
            this.pb_elemshow.TabIndex = 1;
            this.pb_elemshow.TabStop = false;
            this.pb_elemshow.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_elemshow_Paint);
            // 
            // bt_resettodefault
            // 
            this.bt_resettodefault.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bt_resettodefault.Location = new System.Drawing.Point(0, 203);
            this.bt_resettodefault.Margin = new System.Windows.Forms.Padding(4);
            this.bt_resettodefault.Name = "bt_resettodefault";
            this.bt_resettodefault.Size = new System.Drawing.Size(176, 28);
            this.bt_resettodefault.TabIndex = 2;
            this.bt_resettodefault.Text = "reset to default";
            this.bt_resettodefault.UseVisualStyleBackColor = true;
            this.bt_resettodefault.Click += new System.EventHandler(this.bt_resettodefault_Click);
            // 
            // stv_matrix
            // 
            this.stv_matrix.AllowRemoveColumns = false;
            this.stv_matrix.AllowRemoveRows = false;
            this.stv_matrix.Columns = null;
            this.stv_matrix.DataSource = null;
            this.stv_matrix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stv_matrix.DragRows = false;
            this.stv_matrix.FormatExponentialMaxLimit = 1000000;
            this.stv_matrix.FormatExponentialMinLimit = 1E-05F;
            this.stv_matrix.Location = new System.Drawing.Point(0, 0);
            this.stv_matrix.Margin = new System.Windows.Forms.Padding(5);
            this.stv_matrix.Name = "stv_matrix";
            this.stv_matrix.ParameterDescriptor = null;
            this.stv_matrix.Size = new System.Drawing.Size(271, 231);
            this.stv_matrix.TabIndex = 1;
            this.stv_matrix.UnitConverter = null;
            // 
            // stv_arrays
            // 
            this.stv_arrays.AllowRemoveColumns = false;
            this.stv_arrays.AllowRemoveRows = false;
            this.stv_arrays.Columns = null;
            this.stv_arrays.DataSource = null;
            this.stv_arrays.DragRows = false;
            this.stv_arrays.FormatExponentialMaxLimit = 1000000;
            this.stv_arrays.FormatExponentialMinLimit = 1E-05F;
            this.stv_arrays.Location = new System.Drawing.Point(0, 0);
            this.stv_arrays.Margin = new System.Windows.Forms.Padding(5);
            this.stv_arrays.Name = "stv_arrays";
            this.stv_arrays.ParameterDescriptor = null;
            this.stv_arrays.Size = new System.Drawing.Size(251, 170);
            this.stv_arrays.TabIndex = 3;
            this.stv_arrays.UnitConverter = null;
            // 
            // stv_parameters
            // 
            this.stv_parameters.AllowRemoveColumns = false;
            this.stv_parameters.AllowRemoveRows = false;
            this.stv_parameters.Columns = null;
            this.stv_parameters.DataSource = null;
            this.stv_parameters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stv_parameters.DragRows = false;
            this.stv_parameters.FormatExponentialMaxLimit = 1000000;
            this.stv_parameters.FormatExponentialMinLimit = 1E-05F;
            this.stv_parameters.Location = new System.Drawing.Point(0, 0);
            this.stv_parameters.Margin = new System.Windows.Forms.Padding(5);
            this.stv_parameters.Name = "stv_parameters";
            this.stv_parameters.ParameterDescriptor = null;
            this.stv_parameters.Size = new System.Drawing.Size(271, 231);
            this.stv_parameters.TabIndex = 0;
            this.stv_parameters.UnitConverter = null;
            // 
            // fp
            // 
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.BottomLeft = this.pn_locals;
            this.fp.BottomRight = this.pn_table;
            this.fp.Controls.Add(this.pn_locals);
            this.fp.Controls.Add(this.pn_table);
            this.fp.Controls.Add(this.pn_left);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(933, 492);
            this.fp.TabIndex = 4;
            this.fp.TopLeft = this.pn_left;
            this.fp.TopRight = this.pn_right;
            this.fp.VerticalSplit = 0.5F;
            // 
            // InputConstantsSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "InputConstantsSetup";
            this.Size = new System.Drawing.Size(933, 492);
            this.VisibleChanged += new System.EventHandler(this.InputConstantsSetup_VisibleChanged);
            this.pn_left.ResumeLayout(false);
            this.pn_left.PerformLayout();
            this.pn_locals.ResumeLayout(false);
            this.pn_locals.PerformLayout();
            this.pn_table.ResumeLayout(false);
            this.sc_table.Panel1.ResumeLayout(false);
            this.sc_table.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc_table)).EndInit();
            this.sc_table.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pb_elemshow)).EndInit();
            this.fp.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private DyPanel pn_left;
        private System.Windows.Forms.Label lb_unused;
        private DyPanel pn_right;
        private DyPanel pn_locals;
        private System.Windows.Forms.Label lb_inputtableslist;
        private DyPanel pn_table;
        private ModelLibraryViewer ml_chooser;
        private DyListBox lb_partable;
        private System.Windows.Forms.SplitContainer sc_table;
        private System.Windows.Forms.PictureBox pb_elemshow;
        public SumoFinalTableView stv_parameters;
        private SumoFinalArrayTable stv_arrays;
        private SumoFinalMatrixTable stv_matrix;
        private System.Windows.Forms.Button bt_resettodefault;
        private System.Windows.Forms.Button bt_puparams;
        private FourPanelControl fp;
    }
}
