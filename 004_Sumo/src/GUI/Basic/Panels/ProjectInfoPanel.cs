using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Projects;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.Logging;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Basic.Panels
{
    internal partial class ProjectInfoPanel : UserControl
    {
        public Event ProjectInfoPanelClose = new Event(true);


        Font _boldFont;
        private Dictionary<TabPage, string> _titles = new Dictionary<TabPage, string>();

        public ProjectInfoPanel()
        {
            InitializeComponent();

            _boldFont = new Font(tc.Font, FontStyle.Bold);
            // Tab titles, grid tags and the broadcast subscription are set up only at run time,
            // never in the designer.
            if (!DesignMode)
            {
                _titles.Add(tp_init, "@TR_MESSAGEPANE_TITLE_INIT");
                _titles.Add(tp_projectissues, "@TR_MESSAGEPANE_TITLE_PROJECTISSUES");
                _titles.Add(tp_modelbuild, "@TR_MESSAGEPANE_TITLE_MODELBUILD");
                _titles.Add(tp_core, "@TR_MESSAGEPANE_TITLE_CORE");
                _titles.Add(tp_other, "@TR_MESSAGEPANE_TITLE_OTHER");

                // Each tab's Tag holds its grid, so tc_Selected can find the grid behind any tab.
                tp_init.Tag = dgv_init;
                tp_projectissues.Tag = dgv_projectissues;
                tp_modelbuild.Tag = dgv_modelbuild;
                tp_other.Tag = dgv_other;
                tp_core.Tag = dgv_core;

                foreach (KeyValuePair<TabPage, string> pair in _titles)
                {
                    LanguageSupport.Instance().AddControl(pair.Key, LanguageSupport.ControlText, pair.Value);
                }
                // The subscription is permanent, and each broadcast message is routed by category
                // through AddMessage.
                TextBroadcaster.BroadcastingMsg.RegisterPermanent(TextBroadcaster_BroadcastingMsg);

            }
        }

        void TextBroadcaster_BroadcastingMsg(object sender, MessageBroadcasterArgs e)
        {
            AddMessage(e.Message);
        }

        private void ProjectInfoPanel_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
            {
                // The close button is placed 5 pixels from the right edge.
                bt_close.Left = Width - 5 - bt_close.Width;
                tm_read.Start();

                _oldselected = tc.SelectedTab;
                // The panel's own surface shows a resize cursor for dragging the height, while its
                // child controls keep the arrow.
                Cursor = Cursors.HSplit;
                tc.Cursor = Cursors.Arrow;
                bt_close.Cursor = Cursors.Arrow;

            }

        }

        public void AddMessage(SumoMessage msg)
        {
            try
            {
                // Messages can arrive from any thread, so they are marshalled to the UI thread
                // before the grids are touched.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(() => AddMessage(msg)));
                    return;
                }

                // The flag guards the tab switch caused by Unread, and it is cleared on both the
                // normal and the failing path.
                _loading = true; 
                switch (msg.Category)
                {
                    case SumoMessageCategory.Initialization:
                        AddMessage(tp_init, dgv_init, msg);
                        break;

                    case SumoMessageCategory.ModelBuilding:
                        AddMessage(tp_modelbuild, dgv_modelbuild, msg);
                        break;

                    case SumoMessageCategory.Other:
                        AddMessage(tp_other, dgv_other, msg);
                        break;
                    case SumoMessageCategory.QuickHelp:
                        // A quick help message replaces everything in the Other tab and forces the
                        // panel to show.
                        dgv_other.Rows.Clear();
                        AddMessage(tp_other, dgv_other, msg);
                        Show();
                        break;
                    case SumoMessageCategory.CoreMessages:
                        AddMessage(tp_core, dgv_core, msg);
                        break;
                    case SumoMessageCategory.ProjectIssues:
                        AddMessage(tp_projectissues, dgv_projectissues, msg);
                        break;
                }
                _loading = false;
            }
            catch (Exception ex)
            {

                _loading = false;
                SumoLogger.LogError( LogCategory.GUI_OPERATION, "AddMessage Exception while adding ", msg.Message);
                SumoLogger.LogException(ex);
            }

        }


        public void ClearMessages(SumoMessageCategory cat)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => ClearMessages(cat)));
                return;
            }

            switch (cat)
            {
                case SumoMessageCategory.Initialization:
                    dgv_init.Rows.Clear();
                    break;

                case SumoMessageCategory.ModelBuilding:
                    dgv_modelbuild.Rows.Clear(); ;
                    break;

                case SumoMessageCategory.Other:
                    dgv_other.Rows.Clear();
                    break;
                case SumoMessageCategory.CoreMessages:
                    dgv_core.Rows.Clear();
                    break;
                case SumoMessageCategory.ProjectIssues:
                    dgv_projectissues.Rows.Clear();
                    break;

            }


        }

        void AddMessage(TabPage tp, DataGridView view, SumoMessage msg)
        {


            // The row is added empty and then fetched as the last row. This works because users
            // cannot add rows, so there is no new-row placeholder at the end.
            view.Rows.Add();
            DataGridViewRow row = view.Rows[view.Rows.Count - 1];

            SetDefaultCellStyle(row, msg.MessageType);

            row.Cells[0].Value = string.Format("[{0}]", DateTime.Now.ToLongTimeString());

            row.Cells[1].Value = msg.Message;
            row.Cells[1].Style.WrapMode = DataGridViewTriState.True;
            row.Cells[2].Value = msg.Suggestion;

            // The grid scrolls so the newest row is in view.
            view.FirstDisplayedScrollingRowIndex = view.Rows.Count - 1;

            Unread(tp);
        }

        void SetDefaultCellStyle(DataGridViewRow row, BasicErrorTypes type)
        {

            switch(type)
            {
                case BasicErrorTypes.Info:
                    row.DefaultCellStyle = SumoSettings.MessagePaneColors.Style_Info;
                    break;
                case BasicErrorTypes.Fix:
                    row.DefaultCellStyle = SumoSettings.MessagePaneColors.Style_Fix;
                    break;
                case BasicErrorTypes.Warning:
                    row.DefaultCellStyle = SumoSettings.MessagePaneColors.Style_Warning;
                    break;
                case BasicErrorTypes.Error:
                    row.DefaultCellStyle = SumoSettings.MessagePaneColors.Style_Error;
                    break;
                case BasicErrorTypes.Main:
                    row.DefaultCellStyle = SumoSettings.MessagePaneColors.Style_Main;
                    break;

            }

        }

        void AddProjectIssue(BasicError err)
        {
            dgv_projectissues.Rows.Add();
            DataGridViewRow row = dgv_projectissues.Rows[dgv_projectissues.Rows.Count - 1];

            SetDefaultCellStyle(row, err.ErrorType);

            row.Cells[0].Value = string.Format("[{0}]", DateTime.Now.ToLongTimeString());

            row.Cells[1].Value = err.ErrorMessage;
            row.Cells[1].Style.WrapMode = DataGridViewTriState.True;
            row.Cells[2].Value = err.SuggestionMessage;
        }
        public void PopulateProjectInfo(BasicProject project)
        {
            _loading = true;
            dgv_projectissues.Rows.Clear();
            // The sort reorders the project's own error list in place.
            project.ErrorManager.ErrorsList.Sort();
            foreach (BasicError err in project.ErrorManager.ErrorsList)
            {
                AddProjectIssue(err);
            }

            // The pane only opens on the issues tab when the project has errors, and that tab is
            // marked unread.
            if (project.ErrorManager.ErrorsList.Count > 0)
            {
                tc.SelectedTab = tp_projectissues;
                tp_projectissues.ImageIndex = 0;
                Show();
            }
            // The selection is cleared so no row is highlighted after the grid is filled.
            dgv_projectissues.ClearSelection();
            _loading = false;
        }


        TabPage _oldselected;
        bool _loading;

        public void ClosePanel()
        {
            // Listeners are told before the panel hides and the current tab is marked read.
            ProjectInfoPanelClose.Invoke(this, new EventArgs());
            Hide();
            UnUnread(tc.SelectedTab);
        }
        private void bt_close_Click(object sender, EventArgs e)
        {
            ClosePanel();
        }

        private void bt_close_LocationChanged(object sender, EventArgs e)
        {

        }

        void UnUnread(TabPage tp)
        {
            // _oldselected is null until Load, and SelectedTab can be null, so a null tab is
            // ignored.
            if (tp == null) return;
            tp.ImageIndex = -1;
            // The title is re-registered so the tab text is restored. Every tab passed in must
            // have a key in _titles.
            LanguageSupport.Instance().AddControl(tp, LanguageSupport.ControlText, _titles[tp]);
            
        }
        private void Unread(TabPage tp)
        {
            if (tp == null) return;
            // Adding a message switches to its tab. This raises tc_Selected, which is why callers
            // set _loading first.
            tc.SelectedTab = tp;

            tp.ImageIndex = 0;

        }

        private void tc_Selected(object sender, TabControlEventArgs e)
        {
            // While rows are being added, selecting a tab must not clear the unread mark of the
            // tab being left.
            if (!_loading)
            {
                UnUnread(_oldselected);

            }

            // copy column widths
            if (_oldselected != null)
            {
                DataGridView oldview = _oldselected.Tag as DataGridView;
                DataGridView newview = tc.SelectedTab.Tag as DataGridView;
                if (oldview != null && newview != null)
                    newview.Columns[1].Width = oldview.Columns[1].Width;
            }

            _oldselected = tc.SelectedTab;

        }

        /// <summary>
        /// Every 500 ms the tab in view is marked read, but only while the panel is visible.
        /// </summary>
        private void tm_read_Tick(object sender, EventArgs e)
        {
            if (Visible)
                UnUnread(tc.SelectedTab);
        }

        bool _dragging;
        private int _dragy;

        private void ProjectInfoPanel_MouseDown(object sender, MouseEventArgs e)
        {
            _dragy = e.Y;
            _dragging = true;
        }

        private void ProjectInfoPanel_MouseUp(object sender, MouseEventArgs e)
        {
            _dragging = false;
            // A drag that leaves the panel under 25 pixels closes it. The height is first reset to
            // 100 so the panel has a usable size when shown again.
            if (Height < 25)
            {
                Height = 100;
                bt_close_Click(this, e);
            }
        }

        private void ProjectInfoPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                Height = (Height + _dragy) - e.Y;

            }
        }

        public void DPIChanged(object sender, DPIChangedEventArgs e)
        {
            // The tab header size is 180 by 20 scaled by DPI. At a scale of 1.5 this gives 270 by
            // 30.
            tc.ItemSize = new Size((int)(180 * Constants.DPI.DPIScale), (int)(20 * Constants.DPI.DPIScale));

        }
    }
}
