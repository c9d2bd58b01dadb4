namespace Sumo.GUI.Panels.Simulation
{
    partial class Simulate
    {
        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripMenuItem addUnitToDiagramToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip cm_unit;
        private System.Windows.Forms.ToolStripMenuItem removeUnitFromDiagramToolStripMenuItem;
        private Basic.Panels.DyPanel pn_right;
        private Basic.InputFields.ThreadSafeTextBox tb_dataComm;
        private System.Windows.Forms.Label lb_datacomm;
        private Basic.InputFields.ThreadSafeTextBox tb_stopTime;
        private System.Windows.Forms.Label lb_stoptime;
        private Basic.InputFields.ThreadSafeComboBox cb_dcunit;
        private Basic.InputFields.ThreadSafeComboBox cb_stunit;
        private System.Windows.Forms.TableLayoutPanel tlp_stdc;
        private System.Windows.Forms.ContextMenuStrip cm_tabs;
        private System.Windows.Forms.ToolStripMenuItem mi_delete;
        private System.Windows.Forms.ToolStripMenuItem mi_rename;
        private System.Windows.Forms.TextBox tb_renametab;
        private GUI.Basic.Panels.DyPanelTC tc;
        private GUI.Basic.Panels.FourPanelControl fp;
        private GUI.Basic.Panels.DyPanelTC pn_left;
        private System.Windows.Forms.Timer tm_simulationTimer;
        public GUI.Basic.Buttons.SimulateButton bt_coldstart;
        private GUI.Basic.Buttons.SimulateButton bt_steadystatestart;
        private GUI.Basic.Buttons.SimulateButton bt_hotstart;
        private GUI.Basic.Buttons.SimulateButton bt_pause;
        private GUI.Basic.Buttons.SimulateButton bt_steadystart;
        private GUI.Basic.Buttons.SimulateButton bt_interruptsteady;
        private GUI.Basic.Buttons.SimulateButton bt_startalgebraic;
        private GUI.Basic.Buttons.SimulateButton bt_interruptalgebraic;
        internal GUI.Basic.Buttons.SimulateButton bt_dreport;
        private GUI.Basic.Panels.DyVerticalLayout pn_dynamic;
        private GUI.Basic.Panels.DyVerticalLayout pn_steady;
        internal GUI.Basic.Buttons.SimulateButton bt_sreport;
        private GUI.Basic.Panels.DyVerticalLayout pn_algebraic;
        internal GUI.Basic.Buttons.SimulateButton bt_areport;
        private GUI.Basic.Panels.DyPanelTC tc_scenarios;
        private GUI.Basic.Buttons.DualSimulateButton bt_fastoraccuratesteady;
        private GUI.Basic.Buttons.SimulateButton bt_loadstates;
        private GUI.Basic.Buttons.SimulateButton bt_savestates;
        private GUI.Basic.Buttons.SimulateButton bt_steadyloadstates;
        private GUI.Basic.Buttons.SimulateButton bt_steadysavestates;
        public GUI.Basic.Buttons.SimulateButton bt_steadyReset;
        private GUI.Basic.Buttons.DualSimulateButton bt_jacobianMode;

        /// <summary> 
        /// Nettoyage des ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.addUnitToDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_unit = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeUnitFromDiagramToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cm_tabs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            this.mi_rename = new System.Windows.Forms.ToolStripMenuItem();
            this.fp = new Sumo.GUI.Basic.Panels.FourPanelControl();
            this.tc_scenarios = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.tc = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.pn_left = new Sumo.GUI.Basic.Panels.DyPanelTC();
            this.pn_algebraic = new Sumo.GUI.Basic.Panels.DyVerticalLayout();
            this.bt_areport = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_interruptalgebraic = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_startalgebraic = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.pn_steady = new Sumo.GUI.Basic.Panels.DyVerticalLayout();
            this.bt_steadysavestates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_steadyloadstates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.lb_steadyWarning = new System.Windows.Forms.Label();
            this.bt_steadyReset = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_fastoraccuratesteady = new Sumo.GUI.Basic.Buttons.DualSimulateButton();
            this.bt_sreport = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_interruptsteady = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_steadystart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.pn_right = new Sumo.GUI.Basic.Panels.DyPanel();
            this.pn_dynamic = new Sumo.GUI.Basic.Panels.DyVerticalLayout();
            this.bt_jacobianMode = new Sumo.GUI.Basic.Buttons.DualSimulateButton();
            this.bt_savestates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_loadstates = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_dreport = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.tlp_stdc = new System.Windows.Forms.TableLayoutPanel();
            this.cb_dcunit = new Sumo.GUI.Basic.InputFields.ThreadSafeComboBox();
            this.lb_datacomm = new System.Windows.Forms.Label();
            this.cb_stunit = new Sumo.GUI.Basic.InputFields.ThreadSafeComboBox();
            this.tb_stopTime = new Sumo.GUI.Basic.InputFields.ThreadSafeTextBox();
            this.tb_dataComm = new Sumo.GUI.Basic.InputFields.ThreadSafeTextBox();
            this.lb_stoptime = new System.Windows.Forms.Label();
            this.bt_pause = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_steadystatestart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_hotstart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.bt_coldstart = new Sumo.GUI.Basic.Buttons.SimulateButton();
            this.tb_renametab = new System.Windows.Forms.TextBox();
            this.tm_simulationTimer = new System.Windows.Forms.Timer(this.components);
            this.cm_unit.SuspendLayout();
            this.cm_tabs.SuspendLayout();
            this.fp.SuspendLayout();
            this.pn_left.SuspendLayout();
            this.pn_algebraic.SuspendLayout();
            this.pn_steady.SuspendLayout();
            this.pn_right.SuspendLayout();
            this.pn_dynamic.SuspendLayout();
            this.tlp_stdc.SuspendLayout();
            this.SuspendLayout();
            // 
            // addUnitToDiagramToolStripMenuItem
            // 
            this.addUnitToDiagramToolStripMenuItem.Name = "addUnitToDiagramToolStripMenuItem";
            this.addUnitToDiagramToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.addUnitToDiagramToolStripMenuItem.Text = "add unit to diagram";
            // 
            // cm_unit
            // 
            this.cm_unit.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_unit.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addUnitToDiagramToolStripMenuItem,
            this.removeUnitFromDiagramToolStripMenuItem});
            this.cm_unit.Name = "cm_unit";
            this.cm_unit.Size = new System.Drawing.Size(254, 52);
            // 
            // removeUnitFromDiagramToolStripMenuItem
            // 
            this.removeUnitFromDiagramToolStripMenuItem.Name = "removeUnitFromDiagramToolStripMenuItem";
            this.removeUnitFromDiagramToolStripMenuItem.Size = new System.Drawing.Size(253, 24);
            this.removeUnitFromDiagramToolStripMenuItem.Text = "remove unit from diagram";
            // 
            // cm_tabs
            // 
            this.cm_tabs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cm_tabs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_delete,
            this.mi_rename});
            this.cm_tabs.Name = "tabsContextMenu";
            this.cm_tabs.Size = new System.Drawing.Size(133, 52);
            // 
            // mi_delete
            // 
            this.mi_delete.Name = "mi_delete";
            this.mi_delete.Size = new System.Drawing.Size(132, 24);
            this.mi_delete.Text = "Delete";
            this.mi_delete.Click += new System.EventHandler(this.mi_delete_Click);
            // 
            // mi_rename
            // 
            this.mi_rename.Name = "mi_rename";
            this.mi_rename.Size = new System.Drawing.Size(132, 24);
            this.mi_rename.Text = "Rename";
            this.mi_rename.Click += new System.EventHandler(this.mi_rename_Click);
            // 
            // fp
            // 
            this.fp.AutoScroll = true;
            this.fp.BackColor = System.Drawing.Color.White;
            this.fp.BottomLeft = this.tc_scenarios;
            this.fp.BottomRight = this.tc;
            this.fp.Controls.Add(this.tc);
            this.fp.Controls.Add(this.tc_scenarios);
            this.fp.Controls.Add(this.pn_left);
            this.fp.Controls.Add(this.pn_right);
            this.fp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fp.HorizontalSplit = 0.5F;
            this.fp.Location = new System.Drawing.Point(0, 0);
            this.fp.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.fp.MinSize = 50;
            this.fp.Name = "fp";
            this.fp.Size = new System.Drawing.Size(1159, 779);
            this.fp.TabIndex = 5;
            this.fp.TopLeft = this.pn_left;
            this.fp.TopRight = this.pn_right;
            this.fp.VerticalSplit = 0.5F;
            // 
            // tc_scenarios
            // 
            this.tc_scenarios.AllowReorder = true;
            this.tc_scenarios.BackColor = System.Drawing.Color.White;
            this.tc_scenarios.ButtonHeight = 20;
            this.tc_scenarios.ButtonLineRightMargin = 0;
            this.tc_scenarios.FirstButtonX = 0;
            this.tc_scenarios.HoverFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold);
            this.tc_scenarios.Location = new System.Drawing.Point(10, 394);
            this.tc_scenarios.Name = "tc_scenarios";
            this.tc_scenarios.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc_scenarios.Size = new System.Drawing.Size(564, 375);
            this.tc_scenarios.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.tc_scenarios.TabIndex = 6;
            this.tc_scenarios.TitleMargin = 2F;
            this.tc_scenarios.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseClick);
            this.tc_scenarios.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            this.tc_scenarios.Resize += new System.EventHandler(this.tc_scenarios_Resize);
            // 
            // tc
            // 
            this.tc.AllowDrop = true;
            this.tc.AllowReorder = true;
            this.tc.BackColor = System.Drawing.Color.White;
            this.tc.ButtonHeight = 20;
            this.tc.ButtonLineRightMargin = 20;
            this.tc.FirstButtonX = 0;
            this.tc.HoverFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold);
            this.tc.Location = new System.Drawing.Point(584, 394);
            this.tc.Margin = new System.Windows.Forms.Padding(15, 4, 15, 4);
            this.tc.Name = "tc";
            this.tc.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.tc.Size = new System.Drawing.Size(565, 375);
            this.tc.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.tc.TabIndex = 1;
            this.tc.TitleMargin = 2F;
            this.tc.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseClick);
            this.tc.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.tc_MouseDoubleClick);
            // 
            // pn_left
            // 
            this.pn_left.AllowReorder = true;
            this.pn_left.BackColor = System.Drawing.Color.White;
            this.pn_left.ButtonHeight = 20;
            this.pn_left.ButtonLineRightMargin = 0;
            this.pn_left.Controls.Add(this.pn_algebraic);
            this.pn_left.Controls.Add(this.pn_steady);
            this.pn_left.FirstButtonX = 0;
            this.pn_left.HoverFont = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold);
            this.pn_left.Location = new System.Drawing.Point(10, 10);
            this.pn_left.Name = "pn_left";
            this.pn_left.Padding = new System.Windows.Forms.Padding(0, 20, 0, 0);
            this.pn_left.Size = new System.Drawing.Size(564, 374);
            this.pn_left.TabButtonStyle = Sumo.GUI.Basic.Panels.TabButtonStyle.Normal;
            this.pn_left.TabIndex = 6;
            this.pn_left.TitleMargin = 2F;
            // 
            // pn_algebraic
            // 
            this.pn_algebraic.AutoHorizontal = false;
            this.pn_algebraic.AutoHorizontalVal = 0;
            this.pn_algebraic.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.pn_algebraic.AutoVertical = true;
            this.pn_algebraic.AutoVerticalVal = 0;
            this.pn_algebraic.Controls.Add(this.bt_areport);
            this.pn_algebraic.Controls.Add(this.bt_interruptalgebraic);
            this.pn_algebraic.Controls.Add(this.bt_startalgebraic);
            this.pn_algebraic.ITCPage_Color = System.Drawing.Color.White;
            this.pn_algebraic.LayoutPaddingBetween = 5;
            this.pn_algebraic.LayoutPaddingLeft = 5;
            this.pn_algebraic.LayoutPaddingRight = 5;
            this.pn_algebraic.Location = new System.Drawing.Point(396, 74);
            this.pn_algebraic.Name = "pn_algebraic";
            this.pn_algebraic.ShowScrollbars = false;
            this.pn_algebraic.Size = new System.Drawing.Size(200, 218);
            this.pn_algebraic.TabIndex = 1;
            this.pn_algebraic.Resize += new System.EventHandler(this.pn_algebraic_Resize);
            // 
            // bt_areport
            // 
            this.bt_areport.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_areport.Icon = null;
            this.bt_areport.Location = new System.Drawing.Point(-30, 117);
            this.bt_areport.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_areport.Name = "bt_areport";
            this.bt_areport.Size = new System.Drawing.Size(361, 48);
            this.bt_areport.TabIndex = 27;
            this.bt_areport.Text = "report";
            this.bt_areport.Click += new System.EventHandler(this.bt_report_Click);
            // 
            // bt_interruptalgebraic
            // 
            this.bt_interruptalgebraic.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_interruptalgebraic.Icon = null;
            this.bt_interruptalgebraic.Location = new System.Drawing.Point(-42, 57);
            this.bt_interruptalgebraic.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_interruptalgebraic.Name = "bt_interruptalgebraic";
            this.bt_interruptalgebraic.Size = new System.Drawing.Size(344, 48);
            this.bt_interruptalgebraic.TabIndex = 1;
            this.bt_interruptalgebraic.Text = "interrupt algebraic";
            // 
            // bt_startalgebraic
            // 
            this.bt_startalgebraic.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_startalgebraic.Icon = null;
            this.bt_startalgebraic.Location = new System.Drawing.Point(1, 5);
            this.bt_startalgebraic.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_startalgebraic.Name = "bt_startalgebraic";
            this.bt_startalgebraic.Size = new System.Drawing.Size(344, 48);
            this.bt_startalgebraic.TabIndex = 0;
            this.bt_startalgebraic.Text = "start algebraic";
            this.bt_startalgebraic.Click += new System.EventHandler(this.bt_startalgebraic_Click);
            // 
            // pn_steady
            // 
            this.pn_steady.AutoHorizontal = false;
            this.pn_steady.AutoHorizontalVal = 0;
            this.pn_steady.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.pn_steady.AutoVertical = true;
            this.pn_steady.AutoVerticalVal = 0;
            this.pn_steady.Controls.Add(this.bt_steadysavestates);
            this.pn_steady.Controls.Add(this.bt_steadyloadstates);
            this.pn_steady.Controls.Add(this.lb_steadyWarning);
            this.pn_steady.Controls.Add(this.bt_steadyReset);
            this.pn_steady.Controls.Add(this.bt_fastoraccuratesteady);
            this.pn_steady.Controls.Add(this.bt_sreport);
            this.pn_steady.Controls.Add(this.bt_interruptsteady);
            this.pn_steady.Controls.Add(this.bt_steadystart);
            this.pn_steady.ITCPage_Color = System.Drawing.Color.White;
            this.pn_steady.LayoutPaddingBetween = 5;
            this.pn_steady.LayoutPaddingLeft = 5;
            this.pn_steady.LayoutPaddingRight = 5;
            this.pn_steady.Location = new System.Drawing.Point(86, 45);
            this.pn_steady.Name = "pn_steady";
            this.pn_steady.ShowScrollbars = false;
            this.pn_steady.Size = new System.Drawing.Size(200, 299);
            this.pn_steady.TabIndex = 0;
            this.pn_steady.Resize += new System.EventHandler(this.pn_steady_Resize);
            // 
            // bt_steadysavestates
            // 
            this.bt_steadysavestates.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_steadysavestates.Icon = null;
            this.bt_steadysavestates.Location = new System.Drawing.Point(6, 191);
            this.bt_steadysavestates.Margin = new System.Windows.Forms.Padding(0, 1, 1, 2);
            this.bt_steadysavestates.Name = "bt_steadysavestates";
            this.bt_steadysavestates.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_steadysavestates.Size = new System.Drawing.Size(174, 13);
            this.bt_steadysavestates.TabIndex = 24;
            this.bt_steadysavestates.Text = "save plant conditions";
            this.bt_steadysavestates.Click += new System.EventHandler(this.bt_savestates_Click);
            // 
            // bt_steadyloadstates
            // 
            this.bt_steadyloadstates.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_steadyloadstates.Icon = null;
            this.bt_steadyloadstates.Location = new System.Drawing.Point(12, 263);
            this.bt_steadyloadstates.Margin = new System.Windows.Forms.Padding(0, 2, 1, 1);
            this.bt_steadyloadstates.Name = "bt_steadyloadstates";
            this.bt_steadyloadstates.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_steadyloadstates.Size = new System.Drawing.Size(174, 13);
            this.bt_steadyloadstates.TabIndex = 25;
            this.bt_steadyloadstates.Text = "load plant conditions";
            this.bt_steadyloadstates.Click += new System.EventHandler(this.bt_loadstates_Click);
            // 
            // lb_steadyWarning
            // 
            this.lb_steadyWarning.AutoEllipsis = true;
            this.lb_steadyWarning.Location = new System.Drawing.Point(80, 206);
            this.lb_steadyWarning.Name = "lb_steadyWarning";
            this.lb_steadyWarning.Size = new System.Drawing.Size(100, 23);
            this.lb_steadyWarning.TabIndex = 30;
            this.lb_steadyWarning.Text = "lb_steadywarning";
            this.lb_steadyWarning.UseMnemonic = false;
            // 
            // bt_steadyReset
            // 
            this.bt_steadyReset.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_steadyReset.Icon = null;
            this.bt_steadyReset.Location = new System.Drawing.Point(-80, 125);
            this.bt_steadyReset.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_steadyReset.Name = "bt_steadyReset";
            this.bt_steadyReset.Size = new System.Drawing.Size(361, 48);
            this.bt_steadyReset.TabIndex = 29;
            this.bt_steadyReset.Text = "coldstart";
            this.bt_steadyReset.Click += new System.EventHandler(this.bt_coldstart_Click);
            // 
            // bt_fastoraccuratesteady
            // 
            this.bt_fastoraccuratesteady.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_fastoraccuratesteady.LeftPressed = true;
            this.bt_fastoraccuratesteady.Location = new System.Drawing.Point(36, 120);
            this.bt_fastoraccuratesteady.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_fastoraccuratesteady.Name = "bt_fastoraccuratesteady";
            this.bt_fastoraccuratesteady.Size = new System.Drawing.Size(150, 40);
            this.bt_fastoraccuratesteady.TabIndex = 27;
            this.bt_fastoraccuratesteady.Text = "fast|accurate";
            // 
            // bt_sreport
            // 
            this.bt_sreport.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_sreport.Icon = null;
            this.bt_sreport.Location = new System.Drawing.Point(11, 136);
            this.bt_sreport.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_sreport.Name = "bt_sreport";
            this.bt_sreport.Size = new System.Drawing.Size(361, 48);
            this.bt_sreport.TabIndex = 26;
            this.bt_sreport.Text = "report";
            this.bt_sreport.Click += new System.EventHandler(this.bt_report_Click);
            // 
            // bt_interruptsteady
            // 
            this.bt_interruptsteady.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_interruptsteady.Icon = null;
            this.bt_interruptsteady.Location = new System.Drawing.Point(1, 62);
            this.bt_interruptsteady.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_interruptsteady.Name = "bt_interruptsteady";
            this.bt_interruptsteady.Size = new System.Drawing.Size(344, 48);
            this.bt_interruptsteady.TabIndex = 1;
            this.bt_interruptsteady.Text = "interrupt steady";
            this.bt_interruptsteady.Click += new System.EventHandler(this.bt_interrputsteady_Click);
            // 
            // bt_steadystart
            // 
            this.bt_steadystart.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_steadystart.Icon = null;
            this.bt_steadystart.Location = new System.Drawing.Point(1, 15);
            this.bt_steadystart.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_steadystart.Name = "bt_steadystart";
            this.bt_steadystart.Size = new System.Drawing.Size(344, 48);
            this.bt_steadystart.TabIndex = 0;
            this.bt_steadystart.Text = "start steady";
            this.bt_steadystart.Click += new System.EventHandler(this.bt_startsteady_Click);
            // 
            // pn_right
            // 
            this.pn_right.AutoVertical = false;
            this.pn_right.BackColor = System.Drawing.Color.White;
            this.pn_right.Controls.Add(this.pn_dynamic);
            this.pn_right.ITCPage_Color = System.Drawing.Color.White;
            this.pn_right.Location = new System.Drawing.Point(584, 10);
            this.pn_right.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pn_right.Name = "pn_right";
            this.pn_right.ShowScrollbars = true;
            this.pn_right.Size = new System.Drawing.Size(565, 374);
            this.pn_right.TabIndex = 0;
            // 
            // pn_dynamic
            // 
            this.pn_dynamic.AutoHorizontal = false;
            this.pn_dynamic.AutoHorizontalVal = 0;
            this.pn_dynamic.AutoScrollMargin = new System.Drawing.Size(0, 5);
            this.pn_dynamic.AutoVertical = true;
            this.pn_dynamic.AutoVerticalVal = 0;
            this.pn_dynamic.Controls.Add(this.bt_jacobianMode);
            this.pn_dynamic.Controls.Add(this.bt_savestates);
            this.pn_dynamic.Controls.Add(this.bt_loadstates);
            this.pn_dynamic.Controls.Add(this.bt_dreport);
            this.pn_dynamic.Controls.Add(this.tlp_stdc);
            this.pn_dynamic.Controls.Add(this.bt_pause);
            this.pn_dynamic.Controls.Add(this.bt_steadystatestart);
            this.pn_dynamic.Controls.Add(this.bt_hotstart);
            this.pn_dynamic.Controls.Add(this.bt_coldstart);
            this.pn_dynamic.ITCPage_Color = System.Drawing.Color.White;
            this.pn_dynamic.LayoutPaddingBetween = 5;
            this.pn_dynamic.LayoutPaddingLeft = 5;
            this.pn_dynamic.LayoutPaddingRight = 5;
            this.pn_dynamic.Location = new System.Drawing.Point(128, 27);
            this.pn_dynamic.Name = "pn_dynamic";
            this.pn_dynamic.ShowScrollbars = false;
            this.pn_dynamic.Size = new System.Drawing.Size(342, 311);
            this.pn_dynamic.TabIndex = 1;
            this.pn_dynamic.Resize += new System.EventHandler(this.pn_dynamic_SizeChanged);
            // 
            // bt_jacobianMode
            // 
            this.bt_jacobianMode.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_jacobianMode.LeftPressed = false;
            this.bt_jacobianMode.Location = new System.Drawing.Point(175, 254);
            this.bt_jacobianMode.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_jacobianMode.Name = "bt_jacobianMode";
            this.bt_jacobianMode.Size = new System.Drawing.Size(150, 40);
            this.bt_jacobianMode.TabIndex = 26;
            this.bt_jacobianMode.Text = "fast|accurate";
            // 
            // bt_savestates
            // 
            this.bt_savestates.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_savestates.Icon = null;
            this.bt_savestates.Location = new System.Drawing.Point(36, 214);
            this.bt_savestates.Margin = new System.Windows.Forms.Padding(0, 1, 1, 2);
            this.bt_savestates.Name = "bt_savestates";
            this.bt_savestates.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_savestates.Size = new System.Drawing.Size(174, 13);
            this.bt_savestates.TabIndex = 24;
            this.bt_savestates.Text = "save plant conditions";
            this.bt_savestates.Click += new System.EventHandler(this.bt_savestates_Click);
            // 
            // bt_loadstates
            // 
            this.bt_loadstates.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_loadstates.Icon = null;
            this.bt_loadstates.Location = new System.Drawing.Point(24, 199);
            this.bt_loadstates.Margin = new System.Windows.Forms.Padding(0, 2, 1, 1);
            this.bt_loadstates.Name = "bt_loadstates";
            this.bt_loadstates.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_loadstates.Size = new System.Drawing.Size(174, 13);
            this.bt_loadstates.TabIndex = 25;
            this.bt_loadstates.Text = "load plant conditions";
            this.bt_loadstates.Click += new System.EventHandler(this.bt_loadstates_Click);
            // 
            // bt_dreport
            // 
            this.bt_dreport.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_dreport.Icon = null;
            this.bt_dreport.Location = new System.Drawing.Point(44, 269);
            this.bt_dreport.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_dreport.Name = "bt_dreport";
            this.bt_dreport.Size = new System.Drawing.Size(361, 48);
            this.bt_dreport.TabIndex = 25;
            this.bt_dreport.Text = "report";
            this.bt_dreport.Click += new System.EventHandler(this.bt_report_Click);
            // 
            // tlp_stdc
            // 
            this.tlp_stdc.ColumnCount = 3;
            this.tlp_stdc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlp_stdc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp_stdc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp_stdc.Controls.Add(this.cb_dcunit, 2, 1);
            this.tlp_stdc.Controls.Add(this.lb_datacomm, 0, 1);
            this.tlp_stdc.Controls.Add(this.cb_stunit, 2, 0);
            this.tlp_stdc.Controls.Add(this.tb_stopTime, 1, 0);
            this.tlp_stdc.Controls.Add(this.tb_dataComm, 1, 1);
            this.tlp_stdc.Controls.Add(this.lb_stoptime, 0, 0);
            this.tlp_stdc.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tlp_stdc.Location = new System.Drawing.Point(24, 143);
            this.tlp_stdc.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tlp_stdc.Name = "tlp_stdc";
            this.tlp_stdc.Padding = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.tlp_stdc.RowCount = 2;
            this.tlp_stdc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp_stdc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlp_stdc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlp_stdc.Size = new System.Drawing.Size(355, 42);
            this.tlp_stdc.TabIndex = 24;
            // 
            // cb_dcunit
            // 
            this.cb_dcunit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_dcunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_dcunit.FormattingEnabled = true;
            this.cb_dcunit.Location = new System.Drawing.Point(231, 24);
            this.cb_dcunit.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.cb_dcunit.Name = "cb_dcunit";
            this.cb_dcunit.Size = new System.Drawing.Size(116, 24);
            this.cb_dcunit.TabIndex = 23;
            // 
            // lb_datacomm
            // 
            this.lb_datacomm.AutoSize = true;
            this.lb_datacomm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lb_datacomm.Location = new System.Drawing.Point(9, 21);
            this.lb_datacomm.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_datacomm.Name = "lb_datacomm";
            this.lb_datacomm.Padding = new System.Windows.Forms.Padding(0, 7, 0, 0);
            this.lb_datacomm.Size = new System.Drawing.Size(83, 16);
            this.lb_datacomm.TabIndex = 19;
            this.lb_datacomm.Text = "Data comm:";
            // 
            // cb_stunit
            // 
            this.cb_stunit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_stunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_stunit.FormattingEnabled = true;
            this.cb_stunit.Location = new System.Drawing.Point(231, 8);
            this.cb_stunit.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.cb_stunit.Name = "cb_stunit";
            this.cb_stunit.Size = new System.Drawing.Size(116, 24);
            this.cb_stunit.TabIndex = 22;
            // 
            // tb_stopTime
            // 
            this.tb_stopTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_stopTime.Location = new System.Drawing.Point(100, 9);
            this.tb_stopTime.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb_stopTime.Name = "tb_stopTime";
            this.tb_stopTime.Size = new System.Drawing.Size(119, 22);
            this.tb_stopTime.TabIndex = 18;
            this.tb_stopTime.Text = "1";
            // 
            // tb_dataComm
            // 
            this.tb_dataComm.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tb_dataComm.Location = new System.Drawing.Point(100, 25);
            this.tb_dataComm.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb_dataComm.Name = "tb_dataComm";
            this.tb_dataComm.Size = new System.Drawing.Size(119, 22);
            this.tb_dataComm.TabIndex = 20;
            this.tb_dataComm.Text = "1";
            // 
            // lb_stoptime
            // 
            this.lb_stoptime.AutoSize = true;
            this.lb_stoptime.Location = new System.Drawing.Point(9, 5);
            this.lb_stoptime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lb_stoptime.Name = "lb_stoptime";
            this.lb_stoptime.Padding = new System.Windows.Forms.Padding(0, 7, 0, 0);
            this.lb_stoptime.Size = new System.Drawing.Size(71, 16);
            this.lb_stoptime.TabIndex = 17;
            this.lb_stoptime.Text = "Stop time:";
            // 
            // bt_pause
            // 
            this.bt_pause.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_pause.Icon = null;
            this.bt_pause.Location = new System.Drawing.Point(24, 83);
            this.bt_pause.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_pause.Name = "bt_pause";
            this.bt_pause.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_pause.Size = new System.Drawing.Size(361, 48);
            this.bt_pause.TabIndex = 22;
            this.bt_pause.Text = "pause";
            this.bt_pause.Click += new System.EventHandler(this.bt_pause_Click);
            // 
            // bt_steadystatestart
            // 
            this.bt_steadystatestart.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_steadystatestart.Icon = null;
            this.bt_steadystatestart.Location = new System.Drawing.Point(41, 33);
            this.bt_steadystatestart.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_steadystatestart.Name = "bt_steadystatestart";
            this.bt_steadystatestart.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_steadystatestart.Size = new System.Drawing.Size(361, 48);
            this.bt_steadystatestart.TabIndex = 20;
            this.bt_steadystatestart.Text = "steadystate start";
            this.bt_steadystatestart.Click += new System.EventHandler(this.bt_steadystatestart_Click);
            // 
            // bt_hotstart
            // 
            this.bt_hotstart.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_hotstart.Icon = null;
            this.bt_hotstart.Location = new System.Drawing.Point(-2, 61);
            this.bt_hotstart.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_hotstart.Name = "bt_hotstart";
            this.bt_hotstart.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.bt_hotstart.Size = new System.Drawing.Size(361, 48);
            this.bt_hotstart.TabIndex = 21;
            this.bt_hotstart.Text = "hot start";
            this.bt_hotstart.Click += new System.EventHandler(this.bt_hotstart_Click);
            // 
            // bt_coldstart
            // 
            this.bt_coldstart.BackColor = System.Drawing.Color.FromArgb(229, 242, 247);
            this.bt_coldstart.Icon = null;
            this.bt_coldstart.Location = new System.Drawing.Point(2, 2);
            this.bt_coldstart.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.bt_coldstart.Name = "bt_coldstart";
            this.bt_coldstart.Size = new System.Drawing.Size(361, 48);
            this.bt_coldstart.TabIndex = 19;
            this.bt_coldstart.Text = "coldstart";
            this.bt_coldstart.Click += new System.EventHandler(this.bt_coldstart_Click);
            // 
            // tb_renametab
            // 
            this.tb_renametab.Location = new System.Drawing.Point(0, 0);
            this.tb_renametab.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tb_renametab.Name = "tb_renametab";
            this.tb_renametab.Size = new System.Drawing.Size(132, 22);
            this.tb_renametab.TabIndex = 0;
            this.tb_renametab.Visible = false;
            this.tb_renametab.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tb_renametab_KeyPress);
            this.tb_renametab.Leave += new System.EventHandler(this.tb_renametab_Leave);
            // 
            // tm_simulationTimer
            // 
            this.tm_simulationTimer.Interval = 500;
            this.tm_simulationTimer.Tick += new System.EventHandler(this.tm_simulationTimer_Tick);
            // 
            // Simulate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tb_renametab);
            this.Controls.Add(this.fp);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "Simulate";
            this.Size = new System.Drawing.Size(1159, 779);
            this.VisibleChanged += new System.EventHandler(this.Simulate_VisibleChanged);
            this.cm_unit.ResumeLayout(false);
            this.cm_tabs.ResumeLayout(false);
            this.fp.ResumeLayout(false);
            this.pn_left.ResumeLayout(false);
            this.pn_algebraic.ResumeLayout(false);
            this.pn_steady.ResumeLayout(false);
            this.pn_right.ResumeLayout(false);
            this.pn_dynamic.ResumeLayout(false);
            this.tlp_stdc.ResumeLayout(false);
            this.tlp_stdc.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Label lb_steadyWarning;
    }
}
