/*
 * A dialog that edits a working copy of a time chart and can export it. ApplyChart must run first:
 * it keeps the passed chart in _appliedchart, stores its clone in _chart, fills the controls and
 * starts the handlers by hand. Each later edit handler checks its input, writes the value into
 * _chart and redraws pb_axles. The pb_axles Paint handler draws _chart and, when _firstdraw is
 * set, moves the axis controls next to the drawn axes. Callers read the edited clone through
 * ModifiedChart. The export button writes _chart as an R file or a PNG image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

namespace Sumo.GUI.Charts.Timecharts
{
internal class AxesConfiguration : Form
{
    /// <summary>
    /// Returns the clone built by ApplyChart with every edit made in this dialog, or null if
    /// ApplyChart has not run.
    /// </summary>
    public CustomCharts.TimeChart ModifiedChart
    {
        get
        {
            return _chart;
        }
    }

    /// <summary>
    /// The working clone that every edit handler writes to and that Paint and export draw.
    /// </summary>
    CustomCharts.TimeChart _chart;
    /// <summary>
    /// The chart passed to ApplyChart, kept unchanged. Ticking a fixed-limit box copies its limit
    /// into that text box. The checkbox handlers also treat null here as "not applied yet" and
    /// return.
    /// </summary>
    CustomCharts.TimeChart _appliedchart;
    /// <summary>
    /// Makes Load run only once, so language handlers and translated controls are registered once.
    /// </summary>
    bool _loaded;
    /// <summary>
    /// The time line picked in cb_lines. The style handlers return while it is null.
    /// </summary>
    TimeLine _currentLine;

    public AxesConfiguration()
    {
        InitializeComponent();
        this.Icon = ImageCache.Icon;
        // Must follow InitializeComponent, because it writes the filter of sfd_export.
        CreateExtensions();
    }

    /// <summary>
    /// Builds the save-dialog filter from sorted display names. Each pass appends "|name|*ext",
    /// giving "|PNG image|*.png|R code|*.R". The export handler picks the exporter from the file
    /// extension, not from the chosen filter entry.
    /// </summary>
    private void CreateExtensions()
    {
        Dictionary<string,string> exts = new Dictionary<string, string>();
        exts["PNG image"] = ".png";
        exts["R code"] = ".R";

        StringBuilder s = new StringBuilder();

        List<string> typelist = exts.Keys.ToList();
        typelist.Sort();
        foreach (string name in typelist)
        {
            s.Append("|");
            s.Append(name);
            s.Append("|*");
            s.Append(exts[name]);
        }

        // Drops the leading pipe left by the first loop pass, giving "PNG image|*.png|R code|*.R".
        sfd_export.Filter = s.ToString().Substring(1);
    }

    /// <summary>
    /// Loads a chart into the dialog. Setting the text boxes below raises their TextChanged
    /// handlers, which check the values and write them into _chart, so _chart must already hold the
    /// clone.
    /// </summary>
    public void ApplyChart(CustomCharts.TimeChart chart, InitialPage initpage, TimeLine selectedtimeline = null)
    {
        _appliedchart = chart;
        // The clone is assigned before any control is set, because the handlers started by those
        // settings write into _chart.
        _chart = chart.Clone();		
		
        tb_splity.Text = SumoConverter.ToString(chart.SplitY);
        tb_splitx.Text = SumoConverter.ToString(chart.SplitX);
        tb_decx.Text = SumoConverter.ToString(chart.XFormat.Decimals);
        tb_decy.Text = SumoConverter.ToString(chart.YFormat.Decimals);
        // Preview size is shown as the default export size. Setting it starts
        // tb_width_TextChanged, which only colours the box.
        tb_width.Text = pb_axles.Width.ToString();
        tb_height.Text = pb_axles.Height.ToString();
        // For X, AutoMode None counts as "fixed value" and ticks the box; for Y, a false auto
        // flag does.
        cb_maxx.Checked = (chart.AutoXMax == AutoMode.None);
        cb_maxy.Checked = !chart.AutoYMax;
        cb_minx.Checked = (chart.AutoXMin == AutoMode.None);
        cb_miny.Checked = !chart.AutoYMin;
        // Setting Checked to the value it already has raises no event, so all four handlers are
        // called by hand. _appliedchart is now set, so they don't return early: they set the auto
        // modes and fill or blank the limit boxes.
        cb_maxy_CheckedChanged(this, EventArgs.Empty);
        cb_maxx_CheckedChanged(this, EventArgs.Empty);
        cb_minx_CheckedChanged(this, EventArgs.Empty);
        cb_miny_CheckedChanged(this, EventArgs.Empty);
        cb_xunit.Items.Clear();
        int i = 0;
        int index = -1;

        // index stays -1 when the chart's current unit is not among the offered conversions, which
        // leaves the combo with no selection.
        foreach (string unit in UnitConverter.MasterInstance.GetAvailableConversions(chart.XAxleConversion.NativeUnit))
        {
            cb_xunit.Items.Add(unit);
            if (unit == chart.XAxleConversion.UnitName)
                index = i;
            i++;
        }
        // Raises cb_xunit_SelectedIndexChanged. That handler changes the conversion only when the
        // chosen name differs, so choosing the current unit leaves it as is.
        cb_xunit.SelectedIndex = index;
        // The clone is sized to the preview box. An export later overwrites this size with the
        // export width and height.
        _chart.Width = pb_axles.Width;
        _chart.Height = pb_axles.Height;
        cb_pointstyle.Items.Clear();
        i = 0;
        // Defaults to the first line when selectedtimeline is null or not in the chart. i was
        // reset and the point-style loop does not advance it, so i counts lines only.
        int index2 = 0;
        // Relies on PointStyle values running contiguously from None up to Max, so the combo
        // index equals the enum value; cb_pointstyle_SelectedIndexChanged and
        // cb_lines_SelectedIndexChanged cast in both directions.
        for (PointStyle s = PointStyle.None; s < PointStyle.Max; s++)
        {			
            cb_pointstyle.Items.Add(s.ToString());			
        }
        cb_lines.Items.Clear();
        foreach (TimeLine kvp in chart.TimeLines)
        {
            if (kvp == selectedtimeline)
                index2 = i;
            cb_lines.Items.Add(kvp.FormattedName);
            i++;
        }
        // Items.Clear reset the selection to -1, so this assignment raises
        // cb_lines_SelectedIndexChanged. That handler sets _currentLine and loads its style. With
        // no lines the panel is disabled instead, and _currentLine keeps its old value.
        if (chart.TimeLines.Count > 0)
        {
            cb_lines.SelectedIndex = index2;
            pn_lines.Enabled = true;
        }
        else
        {
            pn_lines.Enabled = false;
        }
        // The InitialPage value is used directly as the tab index: 0 general, 1 axles, 2 lines, 3
        // export, in the order the tabs are added.
        tc.SelectedIndex = (int)initpage;
        // Called by hand because reselecting the current index raises no event. Either way,
        // pb_axles must be moved onto the visible page.
        tc_SelectedIndexChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Hides or shows the fixed-limit boxes and ticks for X together. visible is the negation of
    /// disabled.
    /// </summary>
    public void SetXDisabled(bool disabled)
    {
        bool visible;
        this.tb_minx.Visible = this.tb_maxx.Visible = visible = !disabled;
        this.cb_minx.Visible = this.cb_maxx.Visible = visible;
    }

    private void AxesConfiguration_Load(object sender, EventArgs e)
    {
        if (_loaded)
            return;
        
        _loaded = true;
        // Brings _chart's size and the export size boxes in line with the picture box now that the
        // form has its layout.
        pb_axles_Resize(sender, e);
        LanguageSupport.Instance().LanguageChanged.RegisterProject(AxesConfiguration_LanguageChanged);
        LanguageSupport.Instance().AddControl(lb_decx, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_AXES_DECIMALS");
        LanguageSupport.Instance().AddControl(lb_decy, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_AXES_DECIMALS");
        LanguageSupport.Instance().AddControl(lb_height, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_GENERAL_OPTION_HEIGHT");
        LanguageSupport.Instance().AddControl(lb_width, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_GENERAL_OPTION_WIDTH");
        LanguageSupport.Instance().AddControl(lb_legend, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_PNG_LEGEND");
        LanguageSupport.Instance().AddControl(lb_splitx, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_AXES_SPLITS");
        LanguageSupport.Instance().AddControl(lb_splity, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_AXES_SPLITS");
        LanguageSupport.Instance().AddControl(this, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_TITLE");
        LanguageSupport.Instance().AddControl(tp_axles, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_TABPAGE_AXLES");
        LanguageSupport.Instance().AddControl(tp_general, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_TABPAGE_GENERAL");
        LanguageSupport.Instance().AddControl(tp_export, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_TABPAGE_EXPORT");
        LanguageSupport.Instance().AddControl(tp_genoptions, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_OPTION_TABPAGE_GENERAL");
        LanguageSupport.Instance().AddControl(tp_pngoptions, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_OPTION_TABPAGE_PNG");
        LanguageSupport.Instance().AddControl(bt_ok, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_OK");
        LanguageSupport.Instance().AddControl(bt_cancel, LanguageSupport.ControlText, "@TR_GUI_GENERALBUTTON_CANCEL");
        LanguageSupport.Instance().AddControl(bt_export, LanguageSupport.ControlText, "@TR_AXESCONFIGURATION_EXPORT_BUTTON");
        // Fills the legend combo in the current language before a default is chosen.
        AxesConfiguration_LanguageChanged(sender, e);
        // The combo index is read back as a LegendExport value on export, so Right is the default
        // legend placement.
        cb_legend.SelectedIndex = (int) LegendExport.Right;
    }

    /// <summary>
    /// Rebuilds the legend choices in the active language and restores the previous index. That
    /// index is -1 if nothing was selected.
    /// </summary>
    private void AxesConfiguration_LanguageChanged(object sender, EventArgs e)
    {		
        int selected = cb_legend.SelectedIndex;
        cb_legend.Items.Clear();
        // Items are added from None up to Max, so the combo index equals the LegendExport value
        // that bt_export_Click casts back.
        for (LegendExport l = LegendExport.None; l < LegendExport.Max ; l++)
        {
            // The translation key is built from the enum name, for example Right gives
            // "@TR_AXESCONFIGURATION_PNG_LEGEND_OPTION_RIGHT".
            cb_legend.Items.Add(LanguageSupport.Instance().Translate("@TR_AXESCONFIGURATION_PNG_LEGEND_OPTION_"+l.ToString().ToUpperInvariant()));			
        }		
        cb_legend.SelectedIndex = selected;
    }

    /// <summary>
    /// When set, the next paint moves the overlay controls. Resize and decimal changes set it
    /// again.
    /// </summary>
    bool _firstdraw = true;
    private void pb_axles_Paint(object sender, PaintEventArgs e)
    {
        // The chart is painted before the layout block, which reads the chart's axle coordinates
        // (YAxleYMax, YAxleX, XAxleY, XAxleXMax).
        _chart.Paint(e.Graphics, 0, 0);
        if (_firstdraw)
        {
            // Half the height difference, used to centre a checkbox or label beside a text box.
            // With the designer heights 22 and 17 it gives (22-17)/2 = 2 by integer division.
            int uitoadjust = (tb_maxy.Height - cb_maxy.Height) / 2;
            int uitoadjust2 = (tb_splity.Height - lb_splity.Height) / 2;
            _firstdraw = false;
            // The Y-max tick goes left of the Y axis and its text box right of it, 3 px from the
            // axis, level with the top of the axis.
            cb_maxy.Top = (int)(pb_axles.Top + _chart.YAxleYMax + uitoadjust);
            cb_maxy.Left = (int)(_chart.YAxleX - 3f - cb_maxy.Width + pb_axles.Left);
            tb_maxy.Top = cb_maxy.Top - uitoadjust;
            tb_maxy.Left = (int)(_chart.YAxleX + 3f + pb_axles.Left);

            // The Y-min pair sits just above the X axis line so that it does not overlap the X row
            // below.
            cb_miny.Top = (int)(pb_axles.Top + _chart.XAxleY - uitoadjust -cb_miny.Height);
            cb_miny.Left = cb_maxy.Left;
            tb_miny.Top = cb_miny.Top - uitoadjust;
            tb_miny.Left = tb_maxy.Left;

            // The X-min row starts below the X axis, aligned with the Y text boxes.
            cb_minx.Top = (int)(pb_axles.Top + _chart.XAxleY + 3f + uitoadjust);
            cb_minx.Left = tb_maxy.Left;
            tb_minx.Top = cb_minx.Top - uitoadjust;
            tb_minx.Left =  cb_minx.Right + 6;

            tb_maxx.Top = tb_minx.Top;
            // The X-max box ends where the X axis ends, and its tick and the unit combo sit to its
            // left and above it.
            tb_maxx.Left = tb_maxx.Left = (int) (pb_axles.Left + this._chart.XAxleXMax - tb_maxx.Width);
            cb_maxx.Top = cb_minx.Top;
            cb_maxx.Left = tb_maxx.Left - cb_maxx.Width - 6;
            cb_xunit.Left = cb_maxx.Left;
            cb_xunit.Top = tb_maxx.Top - cb_xunit.Height - 3;
            

            // The Y splits and decimals boxes are stacked around the midpoint between the Y-max
            // and Y-min controls.
            tb_splity.Left = tb_maxy.Left;
            tb_splity.Top = (cb_maxy.Top + cb_miny.Bottom) / 2 - tb_splity.Height - 3;
            lb_splity.Top = tb_splity.Top + uitoadjust2;
            lb_splity.Left = tb_splity.Right + 3;
            tb_decy.Left = tb_splity.Left;
            tb_decy.Top = tb_splity.Bottom + 6;
            lb_decy.Left = lb_splity.Left;
            lb_decy.Top = tb_decy.Top + uitoadjust2;

            // The X splits and decimals boxes are centred between the min and max X boxes, above
            // the Y-min row.
            tb_splitx.Left = (tb_minx.Left + tb_maxx.Left) / 2;
            tb_splitx.Top = tb_miny.Top - 6 - tb_splitx.Height;
            lb_splitx.Top = tb_splitx.Top + uitoadjust2;			
            lb_splitx.Left = tb_splitx.Right + 3;
            tb_decx.Top = tb_splitx.Bottom + 6;
            tb_decx.Left = tb_splitx.Left;
            lb_decx.Top = tb_decx.Top + uitoadjust2;
            lb_decx.Left = lb_splitx.Left;
        }
    }

    /// <summary>
    /// Ticked means a fixed Y maximum. Unticked lets the chart choose it.
    /// </summary>
    private void cb_maxy_CheckedChanged(object sender, EventArgs e)
    {
        if (_appliedchart == null)
            return;
        // A chained assignment: it enables the text box when ticked and sets AutoYMax to the
        // opposite.
        _chart.AutoYMax = !(tb_maxy.Enabled = cb_maxy.Checked);		
        if (cb_maxy.Checked)
        {
            // The limit is taken from _appliedchart, so re-ticking shows the original value. The
            // text handler is called by hand because equal text raises no TextChanged.
            tb_maxy.Text = SumoConverter.ToString(_appliedchart.MaxY);
            this.tb_maxy_TextChanged(sender, e);
        }
        else
        {
            // The text handler returns while unticked, so "Auto" is never parsed. The colour is
            // reset because an earlier invalid entry may have left the box red. Nothing else
            // redraws, so this branch refreshes the preview itself.
            tb_maxy.Text = "Auto";
            tb_maxy.BackColor = Color.White;
            pb_axles.Refresh();
        }
    }

    private void cb_miny_CheckedChanged(object sender, EventArgs e)
    {
        if (_appliedchart == null)
            return;
        // Same pattern as the Y maximum, driving AutoYMin.
        _chart.AutoYMin = !(tb_miny.Enabled = cb_miny.Checked);
        if (cb_miny.Checked)
        {
            tb_miny.Text = SumoConverter.ToString(_appliedchart.MinY);
            tb_miny_TextChanged(sender, e);
        }
        else
        {
            tb_miny.Text = "Auto";
            tb_miny.BackColor = Color.White;
            pb_axles.Refresh();
        }
    }

    private void cb_minx_CheckedChanged(object sender, EventArgs e)
    {
        if (_appliedchart == null)
            return;
        // X limits use AutoMode rather than a flag: ticked gives None (fixed value), unticked
        // gives Growing.
        _chart.AutoXMin = (tb_minx.Enabled = cb_minx.Checked) ? AutoMode.None : AutoMode.Growing;
        if (cb_minx.Checked)
        {
            tb_minx.Text = SumoConverter.ToString(_appliedchart.MinX);
            tb_minx_TextChanged(sender, e);
        }
        else
        {
            tb_minx.Text = "Auto";
            tb_minx.BackColor = Color.White;
            pb_axles.Refresh();
        }
    }

    private void cb_maxx_CheckedChanged(object sender, EventArgs e)
    {
        if (_appliedchart == null)
            return;
        // Same as X min for the upper bound. Unticking gives Growing, not Window.
        _chart.AutoXMax = (tb_maxx.Enabled = cb_maxx.Checked) ? AutoMode.None : AutoMode.Growing;
        if (cb_maxx.Checked)
        {
            tb_maxx.Text = SumoConverter.ToString(_appliedchart.MaxX);
            tb_maxx_TextChanged(sender, e);
        }
        else
        {
            tb_maxx.Text = "Auto";
            tb_maxx.BackColor = Color.White;
            pb_axles.Refresh();
        }
    }

    /// <summary>
    /// Puts both X limits into Window mode or returns both to None, whatever the X min/max ticks
    /// show. Ticking does not reapply text already in tb_window; AutoXWindow changes only when that
    /// box is next edited.
    /// </summary>
    private void cb_window_CheckedChanged(object sender, EventArgs e)
    {
        if (_appliedchart == null)
            return;
        if (cb_window.Checked)
        {
            _chart.AutoXMax = _chart.AutoXMin = AutoMode.Window;
            tb_window.Enabled = true;
        }
        else
        {
            _chart.AutoXMax = _chart.AutoXMin = AutoMode.None;
            tb_window.Enabled = false;
        }
    }

    /// <summary>
    /// Parses with Convert.ToInt32 and colours the box red or white. Examples: "5" gives true; "0"
    /// gives false unless zeroallowed; "-3" gives false with num -3; "abc", empty or out-of-range
    /// text is caught, giving num 0 and false.
    /// </summary>
    public bool CheckForPositiveInteger(TextBox tb, out int num, bool zeroallowed = false)
    {
        try
        {
            num = Convert.ToInt32(tb.Text);
            if (num < 0)
            {
                tb.BackColor = Color.Red;
                return false;
            }
            else if (num == 0 && zeroallowed==false)
            {
                tb.BackColor = Color.Red;
                return false;
            }
            else
            {
                tb.BackColor = Color.White;
                return true;
            }
        }
        catch (Exception )
        {
            tb.BackColor = Color.Red;
            num = 0;
            return false;
        }
    }

    public bool CheckForDouble(TextBox tb, out double num)
    {        
        // Parsing is left to SumoConverter. A NaN result is rejected even when the parse succeeds.
        if (SumoConverter.DoubleTryParse(tb.Text, out num) && !double.IsNaN(num))
        {
            tb.BackColor = Color.White;
            return true;
        }
        else
        {
            tb.BackColor = Color.Red;
            return false;
        }
    }

    /// <summary>
    /// Splits must be at least 1, because zero is not allowed here. Invalid text leaves the last
    /// accepted value in _chart.
    /// </summary>
    private void tb_splity_TextChanged(object sender, EventArgs e)
    {
        int num;
        if (CheckForPositiveInteger(tb_splity, out num))
        {
            _chart.SplitY = num;
            pb_axles.Refresh();
        }
    }

    private void tb_splitx_TextChanged(object sender, EventArgs e)
    {
        int num;
        if (CheckForPositiveInteger(tb_splitx, out num))
        {
            _chart.SplitX = num;
            pb_axles.Refresh();
        }
    }

    /// <summary>
    /// _chart is null until ApplyChart runs, and the picture box can resize before that, hence the
    /// check. A resize resets _firstdraw so the controls follow the new axis positions. It also
    /// rewrites the export size boxes.
    /// </summary>
    private void pb_axles_Resize(object sender, EventArgs e)
    {
        try
        {
            if (pb_axles != null && _chart != null)
            {
                _chart.Width = pb_axles.Width;
                _chart.Height = pb_axles.Height;
                _firstdraw = true;
                tb_width.Text = pb_axles.Width.ToString();
                tb_height.Text = pb_axles.Height.ToString();
                this.Refresh();
            }
        }
        catch (Exception ex)
        {
            SumoLogger.LogError(LogCategory.GUI_OPERATION, "Resize Error");
            SumoLogger.LogException(ex);
            SumoMessageBox.Show("Resize error occured. Please send the log to help@vendor.example (logs are found at View->Directories->Logs)");
        }
    }
    /// <summary>
    /// While unticked the box shows "Auto". The early return keeps that text from being parsed and
    /// marked red. An invalid number keeps the last valid limit.
    /// </summary>
    private void tb_maxy_TextChanged(object sender, EventArgs e)
    {
        if (!cb_maxy.Checked)
            return;
        double num;
        if (CheckForDouble(tb_maxy, out num))
        {
            _chart.MaxY = num;
            pb_axles.Refresh();
        }
    }

    private void tb_miny_TextChanged(object sender, EventArgs e)
    {
        if (!cb_miny.Checked)
            return;
        double num;
        if (CheckForDouble(tb_miny, out num))
        {
            _chart.MinY = num;
            pb_axles.Refresh();
        }
    }

    private void tb_minx_TextChanged(object sender, EventArgs e)
    {
        if (!cb_minx.Checked)
            return;
        double num;
        if (CheckForDouble(tb_minx, out num))
        {
            _chart.MinX = num;
            pb_axles.Refresh();
        }
    }

    private void tb_maxx_TextChanged(object sender, EventArgs e)
    {
        if (!cb_maxx.Checked)
            return;
        double num;
        if (CheckForDouble(tb_maxx, out num))
        {
            _chart.MaxX = num;
            pb_axles.Refresh();
        }
    }

    /// <summary>
    /// Zero decimals is allowed. _firstdraw is set so the controls are placed again on the next
    /// paint.
    /// </summary>
    private void tb_decy_TextChanged(object sender, EventArgs e)
    {
        int num;
        if (CheckForPositiveInteger(tb_decy, out num, true))
        {
            _chart.YFormat.Decimals = num;
            _chart.Fast = false;
            _firstdraw = true;
            pb_axles.Refresh();			
        }
    }

    /// <summary>
    /// Same as the Y decimals, applied to the X axis format.
    /// </summary>
    private void tb_decx_TextChanged(object sender, EventArgs e)
    {
        int num;
        if (CheckForPositiveInteger(tb_decx, out num, true))
        {
            _chart.XFormat.Decimals = num;
            _chart.Fast = false;
            _firstdraw = true;
            pb_axles.Refresh();
        }
    }

    /// <summary>
    /// Accepted only while the window tick is set. The double is narrowed to float for AutoXWindow.
    /// </summary>
    private void tb_window_TextChanged(object sender, EventArgs e)
    {
        if (!cb_window.Checked)
            return;
        double num;
        if (CheckForDouble(tb_window, out num))
        {
            _chart.AutoXWindow = (float) num;
            pb_axles.Refresh();
        }
    }

    /// <summary>
    /// One picture box serves every tab. Adding it to the selected page moves it off the page it
    /// was on. SendToBack keeps the page's own controls drawn above the docked preview.
    /// </summary>
    private void tc_SelectedIndexChanged(object sender, EventArgs e)
    {
        tc.TabPages[tc.SelectedIndex].Controls.Add(pb_axles);
        pb_axles.SendToBack();
    }

    /// <summary>
    /// Shared by the width and height boxes. It only marks bad input red, and the values are read
    /// again at export.
    /// </summary>
    private void tb_width_TextChanged(object sender, EventArgs e)
    {
        int num;
        CheckForPositiveInteger((TextBox)sender, out num);
    }

    /// <summary>
    /// The extension decides the format, compared case-insensitively, so "chart.PNG" also takes the
    /// PNG branch.
    /// </summary>
    private void bt_export_Click(object sender, EventArgs e)
    {
        if (sfd_export.ShowDialog() == DialogResult.OK)
        {
            string filename = sfd_export.FileName;
            if (filename.EndsWith(".R", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    _chart.SaveToFile(filename);
                    SumoMessageBox.Show("Export successful", "SUMO", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                    SumoMessageBox.Show("Sumo was unable to export this chart to the selected location", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (filename.EndsWith(".png", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    int settingToApply;
                    // The combo index is used directly as the LegendExport value, matching the
                    // order the items were added.
                    LegendExport legend = (LegendExport) cb_legend.SelectedIndex;
                    // An invalid width or height keeps the chart's current size. The new size
                    // stays on _chart, so the preview uses it until pb_axles next resizes.
                    if (CheckForPositiveInteger(tb_width, out settingToApply))
                    {
                        _chart.Width = (float) settingToApply;
                    }
                    if (CheckForPositiveInteger(tb_height, out settingToApply))
                    {                        
                        _chart.Height = (float) settingToApply;
                    }
                    Graphics g = this.CreateGraphics();
                    // The legend widens the image only when drawn beside the chart. For example, a
                    // chart 600 wide with a legend 120 wide gives a 720-pixel bitmap for Left or
                    // Right.
                    Bitmap bitmap = new Bitmap(legend == LegendExport.None || legend == LegendExport.ExternalFile ? (int)_chart.Width : (int)(_chart.Width + _chart.Legend.Size(g, null).Width), (int)_chart.Height);
                    Graphics g2 = Graphics.FromImage(bitmap);
                    SolidBrush s = new SolidBrush(this._chart.BackColor);
                    // A new Bitmap starts transparent, so it is filled with the chart's background
                    // colour before drawing.
                    g2.FillRectangle(s, 0, 0, bitmap.Width, bitmap.Height);
                    // With a left legend the chart is shifted right by the legend width, leaving
                    // room for the legend at x = 0.
                    _chart.Paint(g2, legend == LegendExport.Left ? _chart.Legend.Size(g, null).Width : 0, 0);
                    if (legend == LegendExport.Left)
                    {                        
                        _chart.Legend.PaintFromLeft(g2, 0, 0);
                    }
                    else if (legend == LegendExport.Right)
                    {
                        _chart.Legend.PaintFromLeft(g2, _chart.Width, 0);
                    }
                    else if (legend == LegendExport.ExternalFile)
                    {
                        // The extension was checked to be ".png", so cutting 4 characters removes
                        // it exactly: "out.png" becomes "out_legend.png".
                        string filename2 = filename.Substring(0, filename.Length - 4) + "_legend.png";
                        Bitmap b = new Bitmap((int)_chart.Legend.Size(g, null).Width, (int)_chart.Legend.Size(g, null).Height);
                        Graphics bitmap2 = Graphics.FromImage(b);
                        _chart.Legend.PaintFromLeft(bitmap2, 0, 0);
                        b.Save(filename2);
                        b.Dispose();
                    }
                    bitmap.Save(filename);
                    bitmap.Dispose();
                    SumoMessageBox.Show("Export successful", "SUMO",MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    SumoLogger.LogException(ex);
                    SumoMessageBox.Show("Sumo was unable to export this chart to the selected location", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                SumoMessageBox.Show("Sumo can't use the selected extension.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
    }

    /// <summary>
    /// The range check skips the -1 index raised when Items.Clear empties the list. Loading the
    /// style into the controls starts their handlers, which write the same values back to
    /// _currentLine.
    /// </summary>
    private void cb_lines_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (cb_lines.SelectedIndex < 0 || cb_lines.SelectedIndex >= _chart.TimeLines.Count)
            return;
        _currentLine = _chart.TimeLines[cb_lines.SelectedIndex];
        bt_color.BackColor = _currentLine.Color;
        cb_pointstyle.SelectedIndex = (int)_currentLine.PointStyle;
        nud_linewidth.Value = (decimal)_currentLine.Line;
        nud_pradius.Value = (decimal)_currentLine.PRadius;
        cb_lineunit.Items.Clear();
        cb_lineunit.Enabled = false;
    }

    /// <summary>
    /// The colour button is reachable only when pn_lines is enabled, that is when the chart has
    /// lines and one has been selected.
    /// </summary>
    private void bt_color_Click(object sender, EventArgs e)
    {
        cd.Color = bt_color.BackColor;
        if (cd.ShowDialog() == DialogResult.OK)
        {
            bt_color.BackColor = cd.Color;
            _currentLine.Color = cd.Color;
            _chart.Fast = false;
            pb_axles.Refresh();
        }
    }

    private void cb_pointstyle_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_currentLine == null)
            return;
        // The combo index is cast to PointStyle, relying on the enum-ordered items added in
        // ApplyChart.
        _currentLine.PointStyle = (PointStyle) cb_pointstyle.SelectedIndex;
        _chart.Fast = false;
        pb_axles.Refresh();
    }

    private void nud_linewidth_ValueChanged(object sender, EventArgs e)
    {
        if (_currentLine == null)
            return;
        _currentLine.Line = (float) nud_linewidth.Value;
        _chart.Fast = false;
        pb_axles.Refresh();
    }

    private void nud_pradius_ValueChanged(object sender, EventArgs e)
    {
        if (_currentLine == null)
            return;
        _currentLine.PRadius = (float) nud_pradius.Value;
        _chart.Fast = false;
        pb_axles.Refresh();
    }

    /// <summary>
    /// Comparing names stops a reselection from replacing the conversion. The new conversion goes
    /// from the axis's native unit to the chosen unit.
    /// </summary>
    private void cb_xunit_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (_chart.XAxleConversion.UnitName != cb_xunit.Text)
        {
            _chart.XAxleConversion = UnitConverter.MasterInstance.GetConversion(_chart.XAxleConversion.NativeUnit, cb_xunit.Text);
            _chart.Fast = false;
            pb_axles.Refresh();
        }
    }

    private IContainer components = null;

    /// <summary>
    /// Disposes the components container when present, then lets the base class dispose the form
    /// and its child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout. The limit and window boxes start disabled with "Auto". tb_height shares
    /// the width handler. cb_legend starts with a placeholder item that Load replaces.
    /// </summary>
    private void InitializeComponent()
    {
        this.tc = new System.Windows.Forms.TabControl();
        this.tp_general = new System.Windows.Forms.TabPage();
        this.tp_axles = new System.Windows.Forms.TabPage();
        this.cb_xunit = new System.Windows.Forms.ComboBox();
        this.cb_window = new System.Windows.Forms.CheckBox();
        this.tb_window = new System.Windows.Forms.TextBox();
        this.lb_decx = new System.Windows.Forms.Label();
        this.tb_decx = new System.Windows.Forms.TextBox();
        this.lb_decy = new System.Windows.Forms.Label();
        this.tb_decy = new System.Windows.Forms.TextBox();
        this.lb_splitx = new System.Windows.Forms.Label();
        this.tb_splitx = new System.Windows.Forms.TextBox();
        this.lb_splity = new System.Windows.Forms.Label();
        this.tb_splity = new System.Windows.Forms.TextBox();
        this.cb_maxx = new System.Windows.Forms.CheckBox();
        this.tb_maxx = new System.Windows.Forms.TextBox();
        this.cb_minx = new System.Windows.Forms.CheckBox();
        this.tb_minx = new System.Windows.Forms.TextBox();
        this.cb_miny = new System.Windows.Forms.CheckBox();
        this.tb_miny = new System.Windows.Forms.TextBox();
        this.cb_maxy = new System.Windows.Forms.CheckBox();
        this.tb_maxy = new System.Windows.Forms.TextBox();
        this.pb_axles = new System.Windows.Forms.PictureBox();
        this.tp_lines = new System.Windows.Forms.TabPage();
        this.pn_lines = new System.Windows.Forms.Panel();
        this.cb_lineunit = new System.Windows.Forms.ComboBox();
        this.lb_lineunit = new System.Windows.Forms.Label();
        this.cb_lines = new System.Windows.Forms.ComboBox();
        this.lb_color = new System.Windows.Forms.Label();
        this.nud_pradius = new System.Windows.Forms.NumericUpDown();
        this.bt_color = new System.Windows.Forms.Button();
        this.lb_pradius = new System.Windows.Forms.Label();
        this.lb_linewidth = new System.Windows.Forms.Label();
        this.cb_pointstyle = new System.Windows.Forms.ComboBox();
        this.nud_linewidth = new System.Windows.Forms.NumericUpDown();
        this.lb_pointstyle = new System.Windows.Forms.Label();
        this.tp_export = new System.Windows.Forms.TabPage();
        this.tc_options = new System.Windows.Forms.TabControl();
        this.tp_genoptions = new System.Windows.Forms.TabPage();
        this.tb_width = new System.Windows.Forms.TextBox();
        this.lb_width = new System.Windows.Forms.Label();
        this.lb_height = new System.Windows.Forms.Label();
        this.tb_height = new System.Windows.Forms.TextBox();
        this.tp_pngoptions = new System.Windows.Forms.TabPage();
        this.cb_legend = new System.Windows.Forms.ComboBox();
        this.lb_legend = new System.Windows.Forms.Label();
        this.bt_export = new System.Windows.Forms.Button();
        this.pn_buttons = new System.Windows.Forms.Panel();
        this.bt_ok = new System.Windows.Forms.Button();
        this.bt_cancel = new System.Windows.Forms.Button();
        this.sfd_export = new System.Windows.Forms.SaveFileDialog();
        this.cd = new System.Windows.Forms.ColorDialog();
        this.tc.SuspendLayout();
        this.tp_axles.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pb_axles)).BeginInit();
        this.tp_lines.SuspendLayout();
        this.pn_lines.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.nud_pradius)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.nud_linewidth)).BeginInit();
        this.tp_export.SuspendLayout();
        this.tc_options.SuspendLayout();
        this.tp_genoptions.SuspendLayout();
        this.tp_pngoptions.SuspendLayout();
        this.pn_buttons.SuspendLayout();
        this.SuspendLayout();
        // 
        // tc
        // 
        this.tc.Controls.Add(this.tp_general);
        this.tc.Controls.Add(this.tp_axles);
        this.tc.Controls.Add(this.tp_lines);
        this.tc.Controls.Add(this.tp_export);
        this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tc.Location = new System.Drawing.Point(0, 0);
        this.tc.Margin = new System.Windows.Forms.Padding(4);
        this.tc.Name = "tc";
        this.tc.SelectedIndex = 0;
        this.tc.Size = new System.Drawing.Size(621, 379);
        this.tc.TabIndex = 0;
        this.tc.SelectedIndexChanged += new System.EventHandler(this.tc_SelectedIndexChanged);
        // 
        // tp_general
        // 
        this.tp_general.Location = new System.Drawing.Point(4, 25);
        this.tp_general.Margin = new System.Windows.Forms.Padding(4);
        this.tp_general.Name = "tp_general";
        this.tp_general.Padding = new System.Windows.Forms.Padding(4);
        this.tp_general.Size = new System.Drawing.Size(613, 350);
        this.tp_general.TabIndex = 0;
        this.tp_general.Text = "general";
        this.tp_general.UseVisualStyleBackColor = true;
        // 
        // tp_axles
        // 
        this.tp_axles.AutoScroll = true;
        this.tp_axles.Controls.Add(this.cb_xunit);
        this.tp_axles.Controls.Add(this.cb_window);
        this.tp_axles.Controls.Add(this.tb_window);
        this.tp_axles.Controls.Add(this.lb_decx);
        this.tp_axles.Controls.Add(this.tb_decx);
        this.tp_axles.Controls.Add(this.lb_decy);
        this.tp_axles.Controls.Add(this.tb_decy);
        this.tp_axles.Controls.Add(this.lb_splitx);
        this.tp_axles.Controls.Add(this.tb_splitx);
        this.tp_axles.Controls.Add(this.lb_splity);
        this.tp_axles.Controls.Add(this.tb_splity);
        this.tp_axles.Controls.Add(this.cb_maxx);
        this.tp_axles.Controls.Add(this.tb_maxx);
        this.tp_axles.Controls.Add(this.cb_minx);
        this.tp_axles.Controls.Add(this.tb_minx);
        this.tp_axles.Controls.Add(this.cb_miny);
        this.tp_axles.Controls.Add(this.tb_miny);
        this.tp_axles.Controls.Add(this.cb_maxy);
        this.tp_axles.Controls.Add(this.tb_maxy);
        this.tp_axles.Controls.Add(this.pb_axles);
        this.tp_axles.Location = new System.Drawing.Point(4, 25);
        this.tp_axles.Margin = new System.Windows.Forms.Padding(4);
        this.tp_axles.Name = "tp_axles";
        this.tp_axles.Padding = new System.Windows.Forms.Padding(4);
        this.tp_axles.Size = new System.Drawing.Size(613, 350);
        this.tp_axles.TabIndex = 1;
        this.tp_axles.Text = "axles";
        this.tp_axles.UseVisualStyleBackColor = true;
        // 
        // cb_xunit
        // 
        this.cb_xunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cb_xunit.FormattingEnabled = true;
        this.cb_xunit.Location = new System.Drawing.Point(460, 257);
        this.cb_xunit.Name = "cb_xunit";
        this.cb_xunit.Size = new System.Drawing.Size(78, 24);
        this.cb_xunit.TabIndex = 19;
        this.cb_xunit.SelectedIndexChanged += new System.EventHandler(this.cb_xunit_SelectedIndexChanged);
        // 
        // cb_window
        // 
        this.cb_window.AutoSize = true;
        this.cb_window.Location = new System.Drawing.Point(460, 49);
        this.cb_window.Margin = new System.Windows.Forms.Padding(4);
        this.cb_window.Name = "cb_window";
        this.cb_window.Size = new System.Drawing.Size(18, 17);
        this.cb_window.TabIndex = 18;
        this.cb_window.UseVisualStyleBackColor = true;
        this.cb_window.CheckedChanged += new System.EventHandler(this.cb_window_CheckedChanged);
        // 
        // tb_window
        // 
        this.tb_window.Enabled = false;
        this.tb_window.Location = new System.Drawing.Point(485, 45);
        this.tb_window.Margin = new System.Windows.Forms.Padding(4);
        this.tb_window.Name = "tb_window";
        this.tb_window.Size = new System.Drawing.Size(53, 22);
        this.tb_window.TabIndex = 17;
        this.tb_window.Text = "Auto";
        this.tb_window.TextChanged += new System.EventHandler(this.tb_window_TextChanged);
        // 
        // lb_decx
        // 
        this.lb_decx.AutoSize = true;
        this.lb_decx.Location = new System.Drawing.Point(321, 324);
        this.lb_decx.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_decx.Name = "lb_decx";
        this.lb_decx.Size = new System.Drawing.Size(63, 17);
        this.lb_decx.TabIndex = 16;
        this.lb_decx.Text = "decimals";
        // 
        // tb_decx
        // 
        this.tb_decx.Location = new System.Drawing.Point(257, 320);
        this.tb_decx.Margin = new System.Windows.Forms.Padding(4);
        this.tb_decx.Name = "tb_decx";
        this.tb_decx.Size = new System.Drawing.Size(53, 22);
        this.tb_decx.TabIndex = 15;
        this.tb_decx.TextChanged += new System.EventHandler(this.tb_decx_TextChanged);
        // 
        // lb_decy
        // 
        this.lb_decy.AutoSize = true;
        this.lb_decy.Location = new System.Drawing.Point(100, 143);
        this.lb_decy.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_decy.Name = "lb_decy";
        this.lb_decy.Size = new System.Drawing.Size(63, 17);
        this.lb_decy.TabIndex = 14;
        this.lb_decy.Text = "decimals";
        // 
        // tb_decy
        // 
        this.tb_decy.Location = new System.Drawing.Point(36, 139);
        this.tb_decy.Margin = new System.Windows.Forms.Padding(4);
        this.tb_decy.Name = "tb_decy";
        this.tb_decy.Size = new System.Drawing.Size(53, 22);
        this.tb_decy.TabIndex = 13;
        this.tb_decy.TextChanged += new System.EventHandler(this.tb_decy_TextChanged);
        // 
        // lb_splitx
        // 
        this.lb_splitx.AutoSize = true;
        this.lb_splitx.Location = new System.Drawing.Point(321, 292);
        this.lb_splitx.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_splitx.Name = "lb_splitx";
        this.lb_splitx.Size = new System.Drawing.Size(40, 17);
        this.lb_splitx.TabIndex = 12;
        this.lb_splitx.Text = "splits";
        // 
        // tb_splitx
        // 
        this.tb_splitx.Location = new System.Drawing.Point(257, 288);
        this.tb_splitx.Margin = new System.Windows.Forms.Padding(4);
        this.tb_splitx.Name = "tb_splitx";
        this.tb_splitx.Size = new System.Drawing.Size(53, 22);
        this.tb_splitx.TabIndex = 11;
        this.tb_splitx.TextChanged += new System.EventHandler(this.tb_splitx_TextChanged);
        // 
        // lb_splity
        // 
        this.lb_splity.AutoSize = true;
        this.lb_splity.Location = new System.Drawing.Point(100, 111);
        this.lb_splity.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_splity.Name = "lb_splity";
        this.lb_splity.Size = new System.Drawing.Size(40, 17);
        this.lb_splity.TabIndex = 10;
        this.lb_splity.Text = "splits";
        // 
        // tb_splity
        // 
        this.tb_splity.Location = new System.Drawing.Point(36, 107);
        this.tb_splity.Margin = new System.Windows.Forms.Padding(4);
        this.tb_splity.Name = "tb_splity";
        this.tb_splity.Size = new System.Drawing.Size(53, 22);
        this.tb_splity.TabIndex = 9;
        this.tb_splity.TextChanged += new System.EventHandler(this.tb_splity_TextChanged);
        // 
        // cb_maxx
        // 
        this.cb_maxx.AutoSize = true;
        this.cb_maxx.Location = new System.Drawing.Point(460, 292);
        this.cb_maxx.Margin = new System.Windows.Forms.Padding(4);
        this.cb_maxx.Name = "cb_maxx";
        this.cb_maxx.Size = new System.Drawing.Size(18, 17);
        this.cb_maxx.TabIndex = 8;
        this.cb_maxx.UseVisualStyleBackColor = true;
        this.cb_maxx.CheckedChanged += new System.EventHandler(this.cb_maxx_CheckedChanged);
        // 
        // tb_maxx
        // 
        this.tb_maxx.Enabled = false;
        this.tb_maxx.Location = new System.Drawing.Point(485, 288);
        this.tb_maxx.Margin = new System.Windows.Forms.Padding(4);
        this.tb_maxx.Name = "tb_maxx";
        this.tb_maxx.Size = new System.Drawing.Size(53, 22);
        this.tb_maxx.TabIndex = 7;
        this.tb_maxx.Text = "Auto";
        this.tb_maxx.TextChanged += new System.EventHandler(this.tb_maxx_TextChanged);
        // 
        // cb_minx
        // 
        this.cb_minx.AutoSize = true;
        this.cb_minx.Location = new System.Drawing.Point(53, 292);
        this.cb_minx.Margin = new System.Windows.Forms.Padding(4);
        this.cb_minx.Name = "cb_minx";
        this.cb_minx.Size = new System.Drawing.Size(18, 17);
        this.cb_minx.TabIndex = 6;
        this.cb_minx.UseVisualStyleBackColor = true;
        this.cb_minx.CheckedChanged += new System.EventHandler(this.cb_minx_CheckedChanged);
        // 
        // tb_minx
        // 
        this.tb_minx.Enabled = false;
        this.tb_minx.Location = new System.Drawing.Point(79, 288);
        this.tb_minx.Margin = new System.Windows.Forms.Padding(4);
        this.tb_minx.Name = "tb_minx";
        this.tb_minx.Size = new System.Drawing.Size(53, 22);
        this.tb_minx.TabIndex = 5;
        this.tb_minx.Text = "Auto";
        this.tb_minx.TextChanged += new System.EventHandler(this.tb_minx_TextChanged);
        // 
        // cb_miny
        // 
        this.cb_miny.AutoSize = true;
        this.cb_miny.Location = new System.Drawing.Point(11, 244);
        this.cb_miny.Margin = new System.Windows.Forms.Padding(4);
        this.cb_miny.Name = "cb_miny";
        this.cb_miny.Size = new System.Drawing.Size(18, 17);
        this.cb_miny.TabIndex = 4;
        this.cb_miny.UseVisualStyleBackColor = true;
        this.cb_miny.CheckedChanged += new System.EventHandler(this.cb_miny_CheckedChanged);
        // 
        // tb_miny
        // 
        this.tb_miny.Enabled = false;
        this.tb_miny.Location = new System.Drawing.Point(36, 240);
        this.tb_miny.Margin = new System.Windows.Forms.Padding(4);
        this.tb_miny.Name = "tb_miny";
        this.tb_miny.Size = new System.Drawing.Size(53, 22);
        this.tb_miny.TabIndex = 3;
        this.tb_miny.Text = "Auto";
        this.tb_miny.TextChanged += new System.EventHandler(this.tb_miny_TextChanged);
        // 
        // cb_maxy
        // 
        this.cb_maxy.AutoSize = true;
        this.cb_maxy.Location = new System.Drawing.Point(11, 11);
        this.cb_maxy.Margin = new System.Windows.Forms.Padding(4);
        this.cb_maxy.Name = "cb_maxy";
        this.cb_maxy.Size = new System.Drawing.Size(18, 17);
        this.cb_maxy.TabIndex = 2;
        this.cb_maxy.UseVisualStyleBackColor = true;
        this.cb_maxy.CheckedChanged += new System.EventHandler(this.cb_maxy_CheckedChanged);
        // 
        // tb_maxy
        // 
        this.tb_maxy.Enabled = false;
        this.tb_maxy.Location = new System.Drawing.Point(36, 7);
        this.tb_maxy.Margin = new System.Windows.Forms.Padding(4);
        this.tb_maxy.Name = "tb_maxy";
        this.tb_maxy.Size = new System.Drawing.Size(53, 22);
        this.tb_maxy.TabIndex = 1;
        this.tb_maxy.Text = "Auto";
        this.tb_maxy.TextChanged += new System.EventHandler(this.tb_maxy_TextChanged);
        // 
        // pb_axles
        // 
        this.pb_axles.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pb_axles.Location = new System.Drawing.Point(4, 4);
        this.pb_axles.Margin = new System.Windows.Forms.Padding(4);
        this.pb_axles.Name = "pb_axles";
        this.pb_axles.Size = new System.Drawing.Size(605, 342);
        this.pb_axles.TabIndex = 0;
        this.pb_axles.TabStop = false;
        this.pb_axles.Paint += new System.Windows.Forms.PaintEventHandler(this.pb_axles_Paint);
        this.pb_axles.Resize += new System.EventHandler(this.pb_axles_Resize);
        // 
        // tp_lines
        // 
        this.tp_lines.Controls.Add(this.pn_lines);
        this.tp_lines.Location = new System.Drawing.Point(4, 25);
        this.tp_lines.Name = "tp_lines";
        this.tp_lines.Size = new System.Drawing.Size(613, 350);
        this.tp_lines.TabIndex = 3;
        this.tp_lines.Text = "lines";
        this.tp_lines.UseVisualStyleBackColor = true;
        // 
        // pn_lines
        // 
        this.pn_lines.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.pn_lines.Controls.Add(this.cb_lineunit);
        this.pn_lines.Controls.Add(this.lb_lineunit);
        this.pn_lines.Controls.Add(this.cb_lines);
        this.pn_lines.Controls.Add(this.lb_color);
        this.pn_lines.Controls.Add(this.nud_pradius);
        this.pn_lines.Controls.Add(this.bt_color);
        this.pn_lines.Controls.Add(this.lb_pradius);
        this.pn_lines.Controls.Add(this.lb_linewidth);
        this.pn_lines.Controls.Add(this.cb_pointstyle);
        this.pn_lines.Controls.Add(this.nud_linewidth);
        this.pn_lines.Controls.Add(this.lb_pointstyle);
        this.pn_lines.Location = new System.Drawing.Point(368, 3);
        this.pn_lines.Name = "pn_lines";
        this.pn_lines.Size = new System.Drawing.Size(237, 200);
        this.pn_lines.TabIndex = 16;
        // 
        // cb_lineunit
        // 
        this.cb_lineunit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cb_lineunit.FormattingEnabled = true;
        this.cb_lineunit.Location = new System.Drawing.Point(104, 169);
        this.cb_lineunit.Margin = new System.Windows.Forms.Padding(4);
        this.cb_lineunit.Name = "cb_lineunit";
        this.cb_lineunit.Size = new System.Drawing.Size(127, 24);
        this.cb_lineunit.TabIndex = 18;
        // 
        // lb_lineunit
        // 
        this.lb_lineunit.AutoSize = true;
        this.lb_lineunit.Location = new System.Drawing.Point(4, 172);
        this.lb_lineunit.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_lineunit.Name = "lb_lineunit";
        this.lb_lineunit.Size = new System.Drawing.Size(37, 17);
        this.lb_lineunit.TabIndex = 17;
        this.lb_lineunit.Text = "Unit:";
        // 
        // cb_lines
        // 
        this.cb_lines.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cb_lines.FormattingEnabled = true;
        this.cb_lines.Location = new System.Drawing.Point(3, 3);
        this.cb_lines.Name = "cb_lines";
        this.cb_lines.Size = new System.Drawing.Size(228, 24);
        this.cb_lines.TabIndex = 16;
        this.cb_lines.SelectedIndexChanged += new System.EventHandler(this.cb_lines_SelectedIndexChanged);
        // 
        // lb_color
        // 
        this.lb_color.AutoSize = true;
        this.lb_color.Location = new System.Drawing.Point(4, 44);
        this.lb_color.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_color.Name = "lb_color";
        this.lb_color.Size = new System.Drawing.Size(45, 17);
        this.lb_color.TabIndex = 8;
        this.lb_color.Text = "Color:";
        // 
        // nud_pradius
        // 
        this.nud_pradius.Location = new System.Drawing.Point(104, 139);
        this.nud_pradius.Margin = new System.Windows.Forms.Padding(4);
        this.nud_pradius.Name = "nud_pradius";
        this.nud_pradius.Size = new System.Drawing.Size(128, 22);
        this.nud_pradius.TabIndex = 15;
        this.nud_pradius.ValueChanged += new System.EventHandler(this.nud_pradius_ValueChanged);
        // 
        // bt_color
        // 
        this.bt_color.BackColor = System.Drawing.Color.Red;
        this.bt_color.Location = new System.Drawing.Point(104, 38);
        this.bt_color.Margin = new System.Windows.Forms.Padding(4);
        this.bt_color.Name = "bt_color";
        this.bt_color.Size = new System.Drawing.Size(128, 28);
        this.bt_color.TabIndex = 9;
        this.bt_color.UseVisualStyleBackColor = false;
        this.bt_color.Click += new System.EventHandler(this.bt_color_Click);
        // 
        // lb_pradius
        // 
        this.lb_pradius.AutoSize = true;
        this.lb_pradius.Location = new System.Drawing.Point(3, 141);
        this.lb_pradius.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_pradius.Name = "lb_pradius";
        this.lb_pradius.Size = new System.Drawing.Size(92, 17);
        this.lb_pradius.TabIndex = 14;
        this.lb_pradius.Text = "Point Radius:";
        // 
        // lb_linewidth
        // 
        this.lb_linewidth.AutoSize = true;
        this.lb_linewidth.Location = new System.Drawing.Point(3, 76);
        this.lb_linewidth.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_linewidth.Name = "lb_linewidth";
        this.lb_linewidth.Size = new System.Drawing.Size(79, 17);
        this.lb_linewidth.TabIndex = 10;
        this.lb_linewidth.Text = "Line Width:";
        // 
        // cb_pointstyle
        // 
        this.cb_pointstyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cb_pointstyle.FormattingEnabled = true;
        this.cb_pointstyle.Location = new System.Drawing.Point(104, 106);
        this.cb_pointstyle.Margin = new System.Windows.Forms.Padding(4);
        this.cb_pointstyle.Name = "cb_pointstyle";
        this.cb_pointstyle.Size = new System.Drawing.Size(127, 24);
        this.cb_pointstyle.TabIndex = 13;
        this.cb_pointstyle.SelectedIndexChanged += new System.EventHandler(this.cb_pointstyle_SelectedIndexChanged);
        // 
        // nud_linewidth
        // 
        this.nud_linewidth.Location = new System.Drawing.Point(104, 74);
        this.nud_linewidth.Margin = new System.Windows.Forms.Padding(4);
        this.nud_linewidth.Name = "nud_linewidth";
        this.nud_linewidth.Size = new System.Drawing.Size(128, 22);
        this.nud_linewidth.TabIndex = 11;
        this.nud_linewidth.ValueChanged += new System.EventHandler(this.nud_linewidth_ValueChanged);
        // 
        // lb_pointstyle
        // 
        this.lb_pointstyle.AutoSize = true;
        this.lb_pointstyle.Location = new System.Drawing.Point(4, 109);
        this.lb_pointstyle.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_pointstyle.Name = "lb_pointstyle";
        this.lb_pointstyle.Size = new System.Drawing.Size(79, 17);
        this.lb_pointstyle.TabIndex = 12;
        this.lb_pointstyle.Text = "Point Style:";
        // 
        // tp_export
        // 
        this.tp_export.Controls.Add(this.tc_options);
        this.tp_export.Controls.Add(this.bt_export);
        this.tp_export.Location = new System.Drawing.Point(4, 25);
        this.tp_export.Margin = new System.Windows.Forms.Padding(4);
        this.tp_export.Name = "tp_export";
        this.tp_export.Size = new System.Drawing.Size(613, 350);
        this.tp_export.TabIndex = 2;
        this.tp_export.Text = "export";
        this.tp_export.UseVisualStyleBackColor = true;
        // 
        // tc_options
        // 
        this.tc_options.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.tc_options.Controls.Add(this.tp_genoptions);
        this.tc_options.Controls.Add(this.tp_pngoptions);
        this.tc_options.Location = new System.Drawing.Point(344, 4);
        this.tc_options.Margin = new System.Windows.Forms.Padding(4);
        this.tc_options.Name = "tc_options";
        this.tc_options.SelectedIndex = 0;
        this.tc_options.Size = new System.Drawing.Size(267, 192);
        this.tc_options.TabIndex = 5;
        // 
        // tp_genoptions
        // 
        this.tp_genoptions.Controls.Add(this.tb_width);
        this.tp_genoptions.Controls.Add(this.lb_width);
        this.tp_genoptions.Controls.Add(this.lb_height);
        this.tp_genoptions.Controls.Add(this.tb_height);
        this.tp_genoptions.Location = new System.Drawing.Point(4, 25);
        this.tp_genoptions.Margin = new System.Windows.Forms.Padding(4);
        this.tp_genoptions.Name = "tp_genoptions";
        this.tp_genoptions.Size = new System.Drawing.Size(259, 163);
        this.tp_genoptions.TabIndex = 0;
        this.tp_genoptions.Text = "general";
        this.tp_genoptions.UseVisualStyleBackColor = true;
        // 
        // tb_width
        // 
        this.tb_width.Location = new System.Drawing.Point(64, 4);
        this.tb_width.Margin = new System.Windows.Forms.Padding(4);
        this.tb_width.Name = "tb_width";
        this.tb_width.Size = new System.Drawing.Size(87, 22);
        this.tb_width.TabIndex = 0;
        this.tb_width.TextChanged += new System.EventHandler(this.tb_width_TextChanged);
        // 
        // lb_width
        // 
        this.lb_width.AutoSize = true;
        this.lb_width.Location = new System.Drawing.Point(4, 7);
        this.lb_width.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_width.Name = "lb_width";
        this.lb_width.Size = new System.Drawing.Size(44, 17);
        this.lb_width.TabIndex = 1;
        this.lb_width.Text = "width:";
        // 
        // lb_height
        // 
        this.lb_height.AutoSize = true;
        this.lb_height.Location = new System.Drawing.Point(4, 39);
        this.lb_height.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_height.Name = "lb_height";
        this.lb_height.Size = new System.Drawing.Size(51, 17);
        this.lb_height.TabIndex = 3;
        this.lb_height.Text = "height:";
        // 
        // tb_height
        // 
        this.tb_height.Location = new System.Drawing.Point(64, 36);
        this.tb_height.Margin = new System.Windows.Forms.Padding(4);
        this.tb_height.Name = "tb_height";
        this.tb_height.Size = new System.Drawing.Size(87, 22);
        this.tb_height.TabIndex = 2;
        this.tb_height.TextChanged += new System.EventHandler(this.tb_width_TextChanged);
        // 
        // tp_pngoptions
        // 
        this.tp_pngoptions.Controls.Add(this.cb_legend);
        this.tp_pngoptions.Controls.Add(this.lb_legend);
        this.tp_pngoptions.Location = new System.Drawing.Point(4, 25);
        this.tp_pngoptions.Margin = new System.Windows.Forms.Padding(4);
        this.tp_pngoptions.Name = "tp_pngoptions";
        this.tp_pngoptions.Size = new System.Drawing.Size(259, 163);
        this.tp_pngoptions.TabIndex = 1;
        this.tp_pngoptions.Text = "PNG options";
        this.tp_pngoptions.UseVisualStyleBackColor = true;
        // 
        // cb_legend
        // 
        this.cb_legend.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cb_legend.FormattingEnabled = true;
        this.cb_legend.Items.AddRange(new object[] {
        "None"});
        this.cb_legend.Location = new System.Drawing.Point(73, 5);
        this.cb_legend.Margin = new System.Windows.Forms.Padding(4);
        this.cb_legend.Name = "cb_legend";
        this.cb_legend.Size = new System.Drawing.Size(160, 24);
        this.cb_legend.TabIndex = 1;
        // 
        // lb_legend
        // 
        this.lb_legend.AutoSize = true;
        this.lb_legend.Location = new System.Drawing.Point(4, 9);
        this.lb_legend.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
        this.lb_legend.Name = "lb_legend";
        this.lb_legend.Size = new System.Drawing.Size(55, 17);
        this.lb_legend.TabIndex = 0;
        this.lb_legend.Text = "legend:";
        // 
        // bt_export
        // 
        this.bt_export.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
        this.bt_export.Location = new System.Drawing.Point(357, 203);
        this.bt_export.Margin = new System.Windows.Forms.Padding(4);
        this.bt_export.Name = "bt_export";
        this.bt_export.Size = new System.Drawing.Size(243, 28);
        this.bt_export.TabIndex = 4;
        this.bt_export.Text = "export";
        this.bt_export.UseVisualStyleBackColor = true;
        this.bt_export.Click += new System.EventHandler(this.bt_export_Click);
        // 
        // pn_buttons
        // 
        this.pn_buttons.Controls.Add(this.bt_ok);
        this.pn_buttons.Controls.Add(this.bt_cancel);
        this.pn_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.pn_buttons.Location = new System.Drawing.Point(0, 379);
        this.pn_buttons.Margin = new System.Windows.Forms.Padding(4);
        this.pn_buttons.Name = "pn_buttons";
        this.pn_buttons.Size = new System.Drawing.Size(621, 36);
        this.pn_buttons.TabIndex = 1;
        // 
        // bt_ok
        // 
        this.bt_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.bt_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.bt_ok.Location = new System.Drawing.Point(409, 4);
        this.bt_ok.Margin = new System.Windows.Forms.Padding(4);
        this.bt_ok.Name = "bt_ok";
        this.bt_ok.Size = new System.Drawing.Size(100, 28);
        this.bt_ok.TabIndex = 1;
        this.bt_ok.Text = "ok";
        this.bt_ok.UseVisualStyleBackColor = true;
        // 
        // bt_cancel
        // 
        this.bt_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.bt_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.bt_cancel.Location = new System.Drawing.Point(517, 4);
        this.bt_cancel.Margin = new System.Windows.Forms.Padding(4);
        this.bt_cancel.Name = "bt_cancel";
        this.bt_cancel.Size = new System.Drawing.Size(100, 28);
        this.bt_cancel.TabIndex = 0;
        this.bt_cancel.Text = "cancel";
        this.bt_cancel.UseVisualStyleBackColor = true;
        // 
        // sfd_export
        // 
        this.sfd_export.DefaultExt = "png";
        // 
        // AxesConfiguration
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(621, 415);
        this.Controls.Add(this.tc);
        this.Controls.Add(this.pn_buttons);
        this.Margin = new System.Windows.Forms.Padding(4);
        this.Name = "AxesConfiguration";
        this.Text = "AxesConfiguration";
        this.Load += new System.EventHandler(this.AxesConfiguration_Load);
        this.tc.ResumeLayout(false);
        this.tp_axles.ResumeLayout(false);
        this.tp_axles.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pb_axles)).EndInit();
        this.tp_lines.ResumeLayout(false);
        this.pn_lines.ResumeLayout(false);
        this.pn_lines.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.nud_pradius)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.nud_linewidth)).EndInit();
        this.tp_export.ResumeLayout(false);
        this.tc_options.ResumeLayout(false);
        this.tp_genoptions.ResumeLayout(false);
        this.tp_genoptions.PerformLayout();
        this.tp_pngoptions.ResumeLayout(false);
        this.tp_pngoptions.PerformLayout();
        this.pn_buttons.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Pages are added in the order general, axles, lines, export, and ApplyChart selects among
    /// them by index.
    /// </summary>
    private System.Windows.Forms.TabControl tc;
    private System.Windows.Forms.TabPage tp_general;
    private System.Windows.Forms.TabPage tp_axles;
    private System.Windows.Forms.TabPage tp_export;
    /// <summary>
    /// The preview, docked to fill, is moved to whichever tab is selected.
    /// </summary>
    private System.Windows.Forms.PictureBox pb_axles;
    private System.Windows.Forms.CheckBox cb_maxy;
    private System.Windows.Forms.TextBox tb_maxy;
    private System.Windows.Forms.CheckBox cb_miny;
    private System.Windows.Forms.TextBox tb_miny;
    private System.Windows.Forms.CheckBox cb_minx;
    private System.Windows.Forms.TextBox tb_minx;
    private System.Windows.Forms.CheckBox cb_maxx;
    private System.Windows.Forms.TextBox tb_maxx;
    private System.Windows.Forms.TextBox tb_splity;
    private System.Windows.Forms.Label lb_splity;
    private System.Windows.Forms.Label lb_splitx;
    private System.Windows.Forms.TextBox tb_splitx;
    private System.Windows.Forms.Label lb_decx;
    private System.Windows.Forms.TextBox tb_decx;
    private System.Windows.Forms.Label lb_decy;
    private System.Windows.Forms.TextBox tb_decy;
    private System.Windows.Forms.Panel pn_buttons;
    private System.Windows.Forms.Button bt_cancel;
    private System.Windows.Forms.Button bt_ok;
    private System.Windows.Forms.Label lb_height;
    private System.Windows.Forms.TextBox tb_height;
    private System.Windows.Forms.Label lb_width;
    private System.Windows.Forms.TextBox tb_width;
    private System.Windows.Forms.Button bt_export;
    private System.Windows.Forms.SaveFileDialog sfd_export;
    private System.Windows.Forms.TabControl tc_options;
    private System.Windows.Forms.TabPage tp_genoptions;
    private System.Windows.Forms.TabPage tp_pngoptions;
    private System.Windows.Forms.Label lb_legend;
    /// <summary>
    /// Item index equals LegendExport value once Load has filled it.
    /// </summary>
    private System.Windows.Forms.ComboBox cb_legend;
    private System.Windows.Forms.TabPage tp_lines;
    private System.Windows.Forms.NumericUpDown nud_pradius;
    private System.Windows.Forms.Label lb_pradius;
    /// <summary>
    /// Item index equals PointStyle value.
    /// </summary>
    private System.Windows.Forms.ComboBox cb_pointstyle;
    private System.Windows.Forms.Label lb_pointstyle;
    private System.Windows.Forms.NumericUpDown nud_linewidth;
    private System.Windows.Forms.Label lb_linewidth;
    private System.Windows.Forms.Button bt_color;
    private System.Windows.Forms.Label lb_color;
    private System.Windows.Forms.Panel pn_lines;
    private System.Windows.Forms.ComboBox cb_lines;
    private System.Windows.Forms.ColorDialog cd;
    private System.Windows.Forms.ComboBox cb_lineunit;
    private System.Windows.Forms.Label lb_lineunit;
    private System.Windows.Forms.CheckBox cb_window;
    private System.Windows.Forms.TextBox tb_window;
    /// <summary>
    /// Lists the unit names available for the X axis's native unit.
    /// </summary>
    private System.Windows.Forms.ComboBox cb_xunit;
}
}
