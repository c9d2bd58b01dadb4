using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sumo.Engine;
using Sumo.Plugins.OpcUa;
using Sumo.Support.Initialization;
using SumoOpc;

namespace Sumo.GUI.Main
{
    /// <summary>
    /// The OPC UA dashboard that the OPC plugin opens: connect to a server, load/save the variable
    /// mapping file and edit the input and output mappings. All work goes through the plugin's
    /// IOpc calls; the state shown comes from its IOpcDatabinding.
    /// </summary>
    internal class OpcDashboard : Form
    {
        private readonly OpcUaPlugin _plugin;
        private readonly IOpc _opc;
        private readonly IOpcDatabinding _binding;
        private SumoCore _core;

        private TextBox tb_url = new TextBox();
        private CheckBox cb_servertime = new CheckBox();
        private DateTimePicker dt_start = new DateTimePicker();
        private TextBox tb_device = new TextBox();
        private TextBox tb_file = new TextBox();
        private Button bt_connect = new Button();
        private Button bt_disconnect = new Button();
        private Button bt_load = new Button();
        private Button bt_save = new Button();
        private Button bt_check = new Button();
        private DataGridView dg_inputs = new DataGridView();
        private DataGridView dg_outputs = new DataGridView();
        private Label lb_status = new Label();

        public OpcDashboard(OpcUaPlugin plugin)
        {
            _plugin = plugin;
            _opc = plugin;
            _binding = plugin;
            // Unsubscribed again in FormClosed, together with ClearDialog.
            plugin.PropertyChanged += plugin_PropertyChanged;
            InitializeComponent();
        }

        /// <summary>
        /// The core holds the model variables that the mapping file refers to.
        /// </summary>
        public void Init(SumoCore core)
        {
            _core = core;
            RefreshState();
        }

        private void InitializeComponent()
        {
            Text = "OPC Dashboard";
            Size = new Size(900, 600);
            StartPosition = FormStartPosition.CenterParent;

            var top = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 4, AutoSize = true };
            top.Controls.Add(new Label { Text = "Server URL", AutoSize = true, Anchor = AnchorStyles.Left });
            tb_url.Width = 400;
            tb_url.Text = INIManager.Instance.Value(OpcUaPlugin.ServerIniKey);
            top.Controls.Add(tb_url);
            bt_connect.Text = "Connect";
            bt_connect.Click += bt_connect_Click;
            top.Controls.Add(bt_connect);
            bt_disconnect.Text = "Disconnect";
            bt_disconnect.Click += bt_disconnect_Click;
            top.Controls.Add(bt_disconnect);

            top.Controls.Add(new Label { Text = "Start time", AutoSize = true, Anchor = AnchorStyles.Left });
            dt_start.Format = DateTimePickerFormat.Custom;
            dt_start.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            top.Controls.Add(dt_start);
            cb_servertime.Text = "Server time";
            cb_servertime.Checked = true;
            cb_servertime.CheckedChanged += (s, e) => dt_start.Enabled = !cb_servertime.Checked;
            dt_start.Enabled = false;
            top.Controls.Add(cb_servertime);
            top.Controls.Add(new Label());

            top.Controls.Add(new Label { Text = "Time device", AutoSize = true, Anchor = AnchorStyles.Left });
            tb_device.Width = 400;
            tb_device.Text = _binding.TimeDeviceName;
            tb_device.Leave += (s, e) => _binding.TimeDeviceName = tb_device.Text;
            top.Controls.Add(tb_device);
            bt_check.Text = "Check tags";
            bt_check.Click += bt_check_Click;
            top.Controls.Add(bt_check);
            top.Controls.Add(new Label());

            top.Controls.Add(new Label { Text = "Mapping file", AutoSize = true, Anchor = AnchorStyles.Left });
            tb_file.Width = 400;
            tb_file.Text = _opc.OldFileName;
            top.Controls.Add(tb_file);
            bt_load.Text = "Load";
            bt_load.Click += bt_load_Click;
            top.Controls.Add(bt_load);
            bt_save.Text = "Save";
            bt_save.Click += bt_save_Click;
            top.Controls.Add(bt_save);

            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            SetupGrid(dg_inputs, "Inputs (OPC to Sumo)");
            SetupGrid(dg_outputs, "Outputs (Sumo to OPC)");
            split.Panel1.Controls.Add(dg_inputs);
            split.Panel2.Controls.Add(dg_outputs);

            lb_status.Dock = DockStyle.Bottom;
            lb_status.Height = 40;

            Controls.Add(split);
            Controls.Add(lb_status);
            Controls.Add(top);
            FormClosed += (s, e) => { _plugin.PropertyChanged -= plugin_PropertyChanged; _opc.ClearDialog(); };
        }

        private void SetupGrid(DataGridView grid, string caption)
        {
            grid.Dock = DockStyle.Fill;
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AccessibleName = caption;
            grid.Columns.Add(ComboColumn("IOType", "IO Type", _binding.IOTypes));
            grid.Columns.Add(TextColumn("SumoName", "Sumo Variable"));
            grid.Columns.Add(ComboColumn("SumoType", "Sumo Type", _binding.SumoTypes));
            grid.Columns.Add(TextColumn("SumoUnit", "Sumo Unit"));
            grid.Columns.Add(TextColumn("OpcTag", "OPC Tag"));
            grid.Columns.Add(ComboColumn("OpcType", "OPC Type", _binding.OpcTypes));
            grid.Columns.Add(TextColumn("OpcUnit", "OPC Unit"));
            grid.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = "IsArray", HeaderText = "Array" });
            grid.Columns.Add(TextColumn("Scaling", "Scaling"));
            grid.Columns.Add(TextColumn("Offset", "Offset"));
            grid.Columns.Add(TextColumn("Comment", "Comment"));
            grid.Columns.Add(TextColumn("Error", "Error"));
            // A cell value that has no entry in a combo column's list would otherwise raise the
            // grid's error dialog.
            grid.DataError += (s, e) => e.ThrowException = false;
        }

        private static DataGridViewColumn TextColumn(string property, string header)
        {
            return new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = header };
        }

        private static DataGridViewColumn ComboColumn(string property, string header, IReadOnlyList<ComboItem> items)
        {
            var col = new DataGridViewComboBoxColumn { DataPropertyName = property, HeaderText = header };
            // Each column gets its own list copy.
            col.DataSource = items.ToList();
            col.DisplayMember = "DisplayName";
            col.ValueMember = "Value";
            return col;
        }

        private void plugin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events that arrive after the form is disposed are ignored.
            if (IsDisposed)
                return;
            // PropertyChanged can arrive on a plugin thread. BeginInvoke moves the refresh to the
            // UI thread without blocking the sender.
            if (InvokeRequired)
                BeginInvoke((MethodInvoker)RefreshState);
            else
                RefreshState();
        }

        /// <summary>
        /// Shows the connection state and the current mappings.
        /// </summary>
        private void RefreshState()
        {
            bt_connect.Enabled = _binding.IsDisconnected;
            bt_disconnect.Enabled = _binding.IsConnected;
            // Load and save need a connection and the core's variables, so they stay disabled
            // until Init has supplied a core.
            bool mappable = _binding.IsConnected && _core != null && _core.Variables != null;
            bt_load.Enabled = mappable;
            bt_save.Enabled = mappable;
            bt_check.Enabled = _binding.IsConnected;
            // Clearing the source first drops the old binding before the new list is bound.
            dg_inputs.DataSource = null;
            dg_inputs.DataSource = new BindingList<VariableMapping>(_binding.InputMappings);
            dg_outputs.DataSource = null;
            dg_outputs.DataSource = new BindingList<VariableMapping>(_binding.OutputMappings);
            // Without mapping errors, the status keeps the last message from Report.
            if (_binding.HasMappingError)
                lb_status.Text = "Some mappings have errors (see the Error column).";
        }

        private void Report(IError error, string success)
        {
            lb_status.Text = error == null ? success : error.Error();
            RefreshState();
        }

        private void bt_connect_Click(object sender, EventArgs e)
        {
            // DateTime.MinValue is passed when "Server time" is checked; otherwise the picked time
            // is used.
            DateTime start = cb_servertime.Checked ? DateTime.MinValue : dt_start.Value;
            Report(_opc.Connect(tb_url.Text, start), "Connected to " + tb_url.Text);
        }

        private void bt_disconnect_Click(object sender, EventArgs e)
        {
            _opc.Disconnect();
            // Shows the file name as the plugin holds it after disconnecting.
            tb_file.Text = _opc.OldFileName;
            Report(null, "Disconnected");
        }

        private void bt_check_Click(object sender, EventArgs e)
        {
            // The check uses the text box content as shown, even if its Leave handler has not run
            // yet.
            _binding.TimeDeviceName = tb_device.Text;
            Report(_opc.CheckMandatoryTags(), "All mandatory tags are readable.");
        }

        private void bt_load_Click(object sender, EventArgs e)
        {
            // The plugin reads the file name from OldFileName, so the box's text is stored before
            // loading.
            _opc.OldFileName = tb_file.Text;
            Report(_opc.LoadMappings(), "Mappings loaded from " + tb_file.Text);
        }

        private void bt_save_Click(object sender, EventArgs e)
        {
            _opc.OldFileName = tb_file.Text;
            Report(_opc.SaveMappings(), "Mappings saved to " + tb_file.Text);
        }
    }
}
