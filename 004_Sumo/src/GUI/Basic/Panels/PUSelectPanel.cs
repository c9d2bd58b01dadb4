/*
 * Builds a scrollable list of labels and check boxes that shows the choices for one process unit,
 * and reports clicks on them. SelectPU clears the panel and lays out controls from top to bottom.
 * In automatic mode it shows the unit's GUI attribute groups, and in manual mode the alternative
 * units of its multi-unit component. General attributes and attribute groups follow, unless some
 * section of that first part had other than exactly one selected entry. Each clickable control is
 * stored in _info with a pair of strings whose first part names the section: the GUI group key,
 * "__Manual", "__Attributes" or "__/" plus an attribute group key. Option_Click and
 * Option_CheckedChanged look up the sender there and raise AttributeClicked with that pair.
 */
namespace Sumo.GUI.Basic.Panels
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using global::Sumo.GUI.Basic.ToolTips;
    using global::Sumo.Logic.Plants;
    using global::Sumo.Logic.Projects;
    using global::Sumo.Support.Conversion;
    using global::Sumo.Support.DataManipulation;
    using DPI = global::Sumo.Support.DataManipulation.Constants.DPI;
    using global::Sumo.Support.EventArguments;
    using global::Sumo.Support.Logging;

    internal class PUSelectPanel : DyScrollArea
    {
        /// <summary>
        /// Raised with the sender's pair from _info; subscribers tell the sections apart by its
        /// first string.
        /// </summary>
        public readonly Event<DoubleStringEventArgs> AttributeClicked = new Event<DoubleStringEventArgs>(true);
        /// <summary>
        /// Title and header labels are never added here, so they can never raise AttributeClicked.
        /// </summary>
        private readonly Dictionary<Control, DoubleStringEventArgs> _info = new Dictionary<Control, DoubleStringEventArgs>();
        private Button bt_help;

        public PUSelectPanel()
        {
            InitializeComponent();
        }

        public bool Manual { get; set; }

        /// <summary>
        /// True as soon as any selected unit of the given component has, in that group, the value
        /// equal to the group's Selected entry; false for an empty selection or when no unit
        /// matches.
        /// </summary>
        private bool IsActive(IEnumerable<ProcUnit> selected, string compname, string group, string value)
        {
            // the PU if there is a PU for the corresponding component selected and the corresponding attribute is selected
            foreach (ProcUnit pu in selected)
            {
                if (pu.Shared.MultiPU.CompName == compname)
                {
                    // attribute is in the selected pu
                    if (pu.ModelBased.GUIGroups[group].Values[value] == pu.ModelBased.GUIGroups[group].Selected)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when a selected unit of the component marks the value as not Used; when no
        /// unit matches, including for an empty selection, it returns true.
        /// </summary>
        private bool IsUsed(IEnumerable<ProcUnit> selected, string compname, string group, string value)
        {
            // the relation is greyed out if there is a PU for the corresponding component selected and the corresponding attribute is used in that unit
            foreach (ProcUnit pu in selected)
            {
                if (pu.Shared.MultiPU.CompName == compname)
                {
                    // attribute is in the selected pu
                    if (!pu.ModelBased.GUIGroups[group].Values[value].Used)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void Clear()
        {
            // Controls tracked in _info and the untracked title and header labels are disposed
            // here. Controls.Clear also removes bt_help, which manual mode adds back.
            foreach (Control c in _info.Keys)
            {
                c.Dispose();
            }
            // Untracked labels are gathered first because Controls cannot change while it is being
            // enumerated; Controls.Clear only detaches them, so they are disposed afterwards.
            List<Control> untracked = new List<Control>();
            foreach (Control c in Controls)
            {
                if (c is Label && !_info.ContainsKey(c))
                {
                    untracked.Add(c);
                }
            }
            Controls.Clear();
            foreach (Control c in untracked)
            {
                c.Dispose();
            }
            // Scroll offsets go back to zero, so the next layout starts at the top.
            AutoVerticalVal = 0;
            AutoHorizontalVal = 0;
            // Emptied after the disposals, so the disposed controls no longer map to a pair.
            _info.Clear();
        }

        public void SelectPU(ProcUnit pu, IEnumerable<ProcUnit> selected, bool manual)
        {
            Manual = manual;

            // Clearing comes before the null and plantwide checks, so either case leaves an empty
            // panel with no help button, even in manual mode.
            Clear();
            if (pu == null)
            {
                return;
            }
            if (pu.Parent.IsPlantwide(pu))
            {
                return;
            }

            // The layout unit is the default font height; a height of 16 gives a start y of 16,
            // indents of 16 and 32, a step of 24 and a half step of 12.
            int y = (int)DPI.DefaultFontHeight;
            int indentation1 = (int)DPI.DefaultFontHeight;
            int indentation2 = 2 * (int)DPI.DefaultFontHeight;
            int step = (int)(DPI.DefaultFontHeight * 1.5f);

            // indicates whether there are multiple attributes which have been autochosen ... this is important because we don't want to
            // pick any of the known autochosen attributes. This should never happen because we'll always pick attributes explicitely, but with
            // our automated processing framework this can happen and will be catched here because we can't find a way to prevent it PROPERLY
            // (The SELECT runs right after building the process unit ...)
            bool multipleautochosenpus = false;

            // Automatic mode: a title label for each GUI group, then one label per value.
            if (!manual)
            {
                foreach (string group in pu.ModelBased.OrderedGroupKeys)
                {
                    // Title Label
                    Label l1 = new Label();
                    l1.Text = LanguageSupport.Instance().TranslateEntryWithDefault(pu.ModelBased.GUIGroups[group].Name, pu.ModelBased.GUIGroups[group].Name);
                    l1.AutoSize = true;
                    l1.Location = new Point(indentation1, y);
                    Controls.Add(l1);
                    y += step;
                    // Attributes
                    int count = 0;
                    foreach (var entry in pu.ModelBased.GUIGroups[group].Values)
                    {
                        // Values whose Rule contains "Hidden" get no control at all.
                        if (entry.Value.Rule.Contains("Hidden"))
                        {
                            continue;
                        }

                        Label l = new Label();
                        l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(entry.Value.Name, entry.Value.Name);
                        l.Location = new Point(indentation2, y);
                        l.AutoSize = true;
                        // Registered in _info even when inactive; the label raises events only if
                        // a Click handler is attached below.
                        _info[l] = new DoubleStringEventArgs(group, entry.Key);
                        // Once an earlier group has set multipleautochosenpus, every later value
                        // is drawn inactive with no handler; the same holds for every value when
                        // the unit was not auto chosen.
                        if (!pu.AutoChosenPU || multipleautochosenpus)
                        {
                            l.ForeColor = SumoSettings.ModelOptionColors.Col_Inactive;
                        }
                        else
                        {
                            if (IsActive(selected, pu.Shared.MultiPU.CompName, group, entry.Key))
                            {
                                l.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
                                l.Click += Option_Click;
                                count++;
                            }
                            else
                            {
                                // A value that is not selected stays clickable only while IsUsed
                                // holds; a matching unit that marks it unused grays it out.
                                if (!IsUsed(selected, pu.Shared.MultiPU.CompName, group, entry.Key))
                                {
                                    l.ForeColor = SumoSettings.ModelOptionColors.Col_Inactive;
                                }
                                else
                                {
                                    l.ForeColor = SumoSettings.ModelOptionColors.Col_Normal;
                                    l.Click += Option_Click;
                                }
                            }
                        }
                        Controls.Add(l);
                        y += step;
                    }

                    // count is the number of selected values in this group; zero (always the case
                    // for a unit that was not auto chosen) or two sets the flag, which grays later
                    // groups and skips the attribute sections below.
                    if (count != 1)
                    {
                        multipleautochosenpus = true;
                    }
                }
            }
            else
            {
                // header
                Label l = new Label();
                // The header shows the raw component name, untranslated.
                l.Text = pu.Shared.MultiPU.CompName;
                l.AutoSize = true;
                l.Location = new Point(indentation1, y);
                Controls.Add(l);
                y += step;

                // modeloptions
                int count = 0;
                // Manual mode: one label for each alternative unit of the component.
                foreach (ProcUnit p in pu.Shared.MultiPU.ProcessUnits)
                {
                    Label l2 = new Label();
                    l2.Text = LanguageSupport.Instance().TranslateEntryWithDefault(p.Shared.CompName, p.Shared.CompName);
                    l2.Location = new Point(indentation2, y);
                    // The hover handler is attached whatever the state, so inactive entries still
                    // show their tooltip.
                    l2.MouseHover += Option_MouseHover;
                    l2.AutoSize = true;
                    _info[l2] = new DoubleStringEventArgs("__Manual", p.Shared.CompName);
                    // check whether pu is possible ... if not make it gray!
                    var badattr = new Dictionary<string, Attribute<string>>();
                    // An alternative that the model rejects for this unit is grayed and gets no
                    // Click handler, even if it is among the selected units.
                    bool possible = p.ModelBased.IsValidModelForUnit(pu.Parent, p, out badattr);
                    bool used = false;
                    // An alternative counts as used when some selected unit has the same component
                    // name, compared as strings.
                    foreach (ProcUnit p1 in selected)
                    {
                        if (p1.Shared.CompName == p.Shared.CompName)
                        {
                            used = true;
                            break;
                        }
                    }
                    if (!possible)
                    {
                        l2.ForeColor = SumoSettings.ModelOptionColors.Col_Inactive;
                    }
                    else if (used)
                    {
                        l2.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
                        l2.Click += Option_Click;
                        count++;
                    }
                    else
                    {
                        l2.ForeColor = SumoSettings.ModelOptionColors.Col_Normal;
                        l2.Click += Option_Click;
                    }
                    Controls.Add(l2);
                    y += step;
                    // Each label gets its own one-item context menu; the Tag holds the alternative
                    // unit, so Pu_item_Clicked can find the file named by its ExcelFile.
                    ContextMenuStrip cms = new ContextMenuStrip();
                    cms.Items.Add(LanguageSupport.Instance().Translate("@TR_QUICKHELP_PUSELECTION_OPEN_FILE"));
                    l2.ContextMenuStrip = cms;
                    l2.ContextMenuStrip.ItemClicked += Pu_item_Clicked;
                    l2.ContextMenuStrip.Tag = new object[] { p };
                }

                // Same rule as in automatic mode: anything other than exactly one selected
                // alternative suppresses the attribute sections.
                if (count != 1)
                {
                    multipleautochosenpus = true;
                }
            }

            // Everything below is skipped when a section above had other than one selected entry.
            if (!multipleautochosenpus)
            {
                // SPACE
                y += step / 2;
                // General attributes
                bool acattr = false;
                foreach (var entry in pu.Attributes.PULevelAttributes)
                {
                    // Inherited, constant and required attributes get no check box.
                    if (entry.Value.Rule_Inherit || entry.Value.Rule_Constant || entry.Value.Rule_Required)
                    {
                        continue;
                    }

                    CheckBox c = new CheckBox();
                    c.Text = LanguageSupport.Instance().TranslateEntryWithDefault(entry.Value.Name, entry.Value.Name);
                    c.Location = new Point(indentation2, y);
                    // The handler is attached before Checked is set, while c is not yet in _info,
                    // so the CheckedChanged raised by that assignment fails the ContainsKey test
                    // in Option_CheckedChanged and AttributeClicked stays silent during layout.
                    c.CheckedChanged += Option_CheckedChanged;
                    c.AutoSize = true;
                    c.Checked = entry.Value.Value;
                    _info[c] = new DoubleStringEventArgs("__Attributes", entry.Key);
                    acattr = true;
                    Controls.Add(c);
                    y += step;
                }

                // The extra half-step gap is added only when at least one check box was placed.
                if (acattr)
                {
                    y += step / 2;
                }

                // Attribute groups
                foreach (var entry in pu.Attributes.AttributeGroups)
                {
                    // In automatic mode groups with Rule_GUIGroup are left out; manual mode lists
                    // them here.
                    if (!manual && entry.Value.Rule_GUIGroup)
                    {
                        continue;
                    }
                    // Groups with the energy rule appear only while the plant's global Energy
                    // attribute is on.
                    if (entry.Value.Rule_Energy && !pu.Parent.GetGlobalAttributeValue("Energy"))
                    {
                        continue;
                    }

                    // A group with fewer than two values offers no choice and is not shown.
                    if (entry.Value.Values.Count < 2)
                    {
                        continue;
                    }

                    // Title Label
                    Label l = new Label();
                    l.Text = LanguageSupport.Instance().TranslateEntryWithDefault(entry.Value.Name, entry.Value.Name);
                    l.AutoSize = true;
                    l.Location = new Point(indentation1, y);
                    Controls.Add(l);
                    y += step;

                    // Attributes
                    int count = 0;
                    foreach (var inner in entry.Value.Values)
                    {
                        Label l2 = new Label();
                        l2.Text = LanguageSupport.Instance().TranslateEntryWithDefault(inner.Value.Name, inner.Value.Name);
                        l2.Location = new Point(indentation2, y);
                        l2.AutoSize = true;
                        // The "__/" prefix keeps attribute group keys apart from GUI group keys in
                        // the pair's first string.
                        _info[l2] = new DoubleStringEventArgs("__/" + entry.Key, inner.Key);
                        // Selected and unselected values both get a Click handler; only the color
                        // differs.
                        if (entry.Value.Selected == inner.Value)
                        {
                            l2.ForeColor = SumoSettings.ModelOptionColors.Col_Selected;
                            l2.Click += Option_Click;
                            count++;
                        }
                        else
                        {
                            l2.ForeColor = SumoSettings.ModelOptionColors.Col_Normal;
                            l2.Click += Option_Click;
                        }
                        Controls.Add(l2);
                        y += step;
                    }
                }
            }

            // Update Scroll Bars
            UpdateScrollbar();

            // HELP BUTTON
            if (manual)
            {
                // Placement reads VerticalScrollBar.Visible, so it must follow the scrollbar
                // update; Width 300, a button of 27 and a scrollbar of 17 give Left 256, or 273
                // with no scrollbar.
                bt_help.Visible = true;
                bt_help.Left = VerticalScrollBar.Visible ? Width - bt_help.Width - VerticalScrollBar.Width : Width - bt_help.Width;
                bt_help.Top = 10;
                bt_help.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                // Added again on every manual build, because Clear removed it from Controls.
                Controls.Add(bt_help);
            }
        }

        /// <summary>
        /// Acts only when the clicked item is selected, and opens the file through its associated
        /// program only if it exists on disk; otherwise nothing happens.
        /// </summary>
        private void Pu_item_Clicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Selected)
            {
                object[] args = (object[])((ContextMenuStrip)sender).Tag;
                Logic.Plants.ProcUnit pu = (Logic.Plants.ProcUnit)args[0];
                string excel = pu.Shared.ExcelFile;
                if (System.IO.File.Exists(excel))
                {
                    System.Diagnostics.Process.Start(excel);
                }
            }
        }

        /// <summary>
        /// The tooltip shows the label's own text.
        /// </summary>
        private void Option_MouseHover(object sender, EventArgs e)
        {
            Label lab = sender as Label;
            ToolTipWindow.ShowToolTip("", lab.Text, -5, -5, 5, 5, 0, 0);
        }

        private void Option_CheckedChanged(object sender, EventArgs e)
        {
            if (_info.ContainsKey((Control)sender))
            {
                AttributeClicked.Invoke(this, _info[(Control)sender]);
            }
        }

        /// <summary>
        /// Title labels and inactive entries have no Click handler, so only wired controls reach
        /// this method; the ContainsKey test still ignores any sender not in _info.
        /// </summary>
        private void Option_Click(object sender, EventArgs e)
        {
            if (_info.ContainsKey((Control)sender))
            {
                AttributeClicked.Invoke(this, _info[(Control)sender]);
            }
        }

        /// <summary>
        /// The help button starts hidden; SelectPU shows it only in manual mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.bt_help = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bt_help
            // 
            this.bt_help.Location = new System.Drawing.Point(0, 0);
            this.bt_help.Name = "bt_help";
            this.bt_help.Size = new System.Drawing.Size(27, 27);
            this.bt_help.TabIndex = 0;
            this.bt_help.Text = "?";
            this.bt_help.UseVisualStyleBackColor = true;
            this.bt_help.Visible = false;
            this.bt_help.Click += new System.EventHandler(this.bt_help_Click);
            // 
            // PUSelectPanel
            // 
            this.AutoHorizontal = true;
            this.Resize += new System.EventHandler(this.PUSelectPanel_Resize);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Broadcasts the translated manual-selection quick help as an info message.
        /// </summary>
        private void bt_help_Click(object sender, EventArgs e)
        {
            TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.QuickHelp, LanguageSupport.Instance().Translate("@TR_QUICKHELP_PUSELECTION_MANUAL"), "", BasicErrorTypes.Info));
        }

        /// <summary>
        /// Keeps the help button against the right edge, to the left of a visible vertical
        /// scrollbar, using the same formula as SelectPU.
        /// </summary>
        private void PUSelectPanel_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION, "RESIZE: pu select panel");
            bt_help.Left = VerticalScrollBar.Visible ? Width - bt_help.Width - VerticalScrollBar.Width : Width - bt_help.Width;
        }
    }
}
