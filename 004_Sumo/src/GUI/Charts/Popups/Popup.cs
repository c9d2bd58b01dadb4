/*
 * Builds and draws a tabbed value panel for one process unit, or for one of its connectors, in a
 * chart. The constructor and UpdateFromEngine pick the unit's "Popup" rules whose $info location
 * matches the owner and turn them into a tab tree. CalculateSizes then lays out all tabs at once,
 * so the panel keeps one size whichever tab is shown. Paint reads each variable of the selected
 * tab from the engine, converts it to the current display unit and draws it, recording the rows in
 * FullValues and the tab buttons in LastButtonBoundaries. Paint relies on the offsets and Size
 * that UpdateFromEngine leaves behind, so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sumo.Engine;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Sumo.GUI.Charts.Popups {
    class Popup {

        /// <summary>
        /// The brush and pen are static, so every popup shares them; Paint sets their Color before
        /// each use rather than relying on what an earlier draw left.
        /// </summary>
        static SolidBrush _br = new SolidBrush(Color.Black);
        static Pen _pn = new Pen(System.Drawing.Color.Black);
        

        // ezek mindig belül vannak
        float _contentYstart, _buttonYstart, _contentItemHeight;

        public bool Attached { get; set; }
        public float X { get; set; }
        public float Y { get; set; }

        /// <summary>
        /// Identifier of the unit in the owning table's Units; when the table has no such unit,
        /// UpdateFromEngine builds only the fallback tab and CalculateSizes reports an empty Size.
        /// </summary>
        public int OwnerUnit { get; set; }
        /// <summary>
        /// Empty for a popup of the unit itself, otherwise the connector name, which is used both
        /// to filter rules and to build the title.
        /// </summary>
        public string OwnerConn { get { return _ownerconn; } set { _ownerconn = value; } }

        /// <summary>
        /// Index into Tabs.Root.Children; Paint falls back to 0 when it is out of range.
        /// </summary>
        public int SelectedTab { get; set; }
        /// <summary>
        /// Set by Paint to the area above the tab buttons, from the panel origin with height
        /// _buttonYstart, so it excludes the button strip.
        /// </summary>
        public RectangleF LastBoundaries { get; set; }
        /// <summary>
        /// Rebuilt on each Paint with one rectangle per tab in tab order; left empty when there is
        /// only one tab.
        /// </summary>
        public List<RectangleF> LastButtonBoundaries { get; private set; }
        /// <summary>
        /// Filled by CalculateSizes with measured tab label sizes, then stretched when the labels
        /// together are narrower than the panel.
        /// </summary>
        public List<SizeF> ButtonSizes { get; private set; }
     
        public DisplayParameterTree Tabs { get; private set; }
        public SizeF Size { get; private set; }

        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color ShadowColor { get; set; }

        public Font Font { get; set; }
        public Font TitleFont { get; set; }

        public string Title { get; private set; }

        /// <summary>
        /// Cleared and refilled by each Paint with one entry per drawn row that has a name, in row
        /// order.
        /// </summary>
        public List<PopupEntry> FullValues { get; private set; }

        /// <summary>
        /// Number of value columns: the largest array-size parameter found by CalculateSizes, at
        /// least 1 when the unit exists and 0 when it does not.
        /// </summary>
        public int CellCount { get; private set; }
        /// <summary>
        /// Width of the widest entry name; value columns start this far from the panel's left edge.
        /// </summary>
        public float SpaceForNames { get; private set; }

        /// <summary>
        /// con may be null for a unit popup, and pu.Parent supplies the table. The tab named
        /// preferredtabname is selected if one exists, otherwise the first tab.
        /// </summary>
        public Popup(ProtoEngine engine, ProcUnit pu, Connector con, string preferredtabname) {
            
            Attached = false;

            _ownerconn = (con == null) ? "" : con.OriginalName;
            _table = pu.Parent;
            OwnerUnit = pu.Identifier;

            this._engine = engine;
            LastButtonBoundaries = new List<RectangleF>();
            ButtonSizes = new List<SizeF>();
            Tabs = new DisplayParameterTree();

            SelectedTab = 0;

            engine = this._engine;

            Font = SystemFonts.DefaultFont;
            TitleFont = new Font(Font.FontFamily, 13.0f);
            ForeColor = Color.Black;
            BackColor = Color.FromArgb(232, 240, 148);
            ShadowColor = Color.FromArgb(128, 0, 0, 0);

            FullValues = new List<PopupEntry>();

            // Builds Tabs and computes sizes, so _engine, _table and OwnerUnit must already be set
            // above.
            UpdateFromEngine();

            // Tabs are matched by their displayed name; when none matches, SelectedTab stays 0.
            int i = 0;
            foreach (DisplayTreeNode dtn in this.Tabs.Root.Children) {
                if (dtn.FormattedName == preferredtabname) {
                    this.SelectedTab = i;
                    break;
                }

                i++;
            }
        }

        /// <summary>
        /// Shortens full to the longest prefix that still fits width with extra appended, measuring
        /// with the popup's Font. Null or empty input gives "", and a string that fits whole is
        /// returned unchanged. If not even one character plus extra fits, the result is extra
        /// alone. Example: if "Temp..." fits but "Tempe..." does not, "Temperature" with extra
        /// "..." becomes "Temp...".
        /// </summary>
        private string Fit(Graphics gr, string full, string extra, float width, Font font) {
            string best = extra;

            if (string.IsNullOrEmpty(full))
                return "";

            // egesz belefer?
            if (gr.MeasureString(full, this.Font).Width <= width)
                return full;
            
            // ha nem, akkor egyesevel betesszuk
            for (int i=1; i<full.Length; i++) {
                string tst = full.Substring(0, i)+extra;

                if (gr.MeasureString(tst, this.Font).Width > width)
                    return best;

                best = tst;
            }
    
            // Reached only when every prefix up to one character short of full fits with extra;
            // the whole string is then returned.
            return full;
        }

        /// <summary>
        /// Draws the popup with its top-left corner at (x, y), using the layout from
        /// CalculateSizes, and always returns true. The order is shadow, background and border,
        /// then the title, the rows of the selected tab, the close icon and finally the tab strip.
        /// </summary>
        public bool Paint(Graphics gr, float x, float y) {
            if (this.SelectedTab < 0 || this.SelectedTab >= this.Tabs.Root.Children.Count)
                this.SelectedTab = 0;

            // FullValues reflects only the latest draw.
            this.FullValues.Clear();

            this.X = x;
            this.Y = y;

            gr.SmoothingMode = SmoothingMode.None;

            _pn.Color = ForeColor;
            _br.Color = this.ShadowColor;

            float h;

            // With a single tab no buttons are drawn, so the panel is cut off at the top of the
            // button strip.
            if (Tabs.Root.Children.Count <= 1) {
                h = this._buttonYstart;
            } else {
                h = this.Size.Height;
            }

            // The shadow is the same rectangle offset by ShadowDist; it is drawn first so that the
            // background covers all of it except the offset edges.
            gr.FillRectangle(_br, x + Constants.Popup.ShadowDist, y + Constants.Popup.ShadowDist, this.Size.Width, h);
            _br.Color = this.BackColor;
            gr.FillRectangle(_br, x, y, this.Size.Width, h);
            _tmprec[0] = this.LastBoundaries = new RectangleF(x, y, this.Size.Width, _buttonYstart);
            gr.DrawRectangle(_pn, x, y, this.Size.Width, h);

            _br.Color = ForeColor;

            gr.SmoothingMode = SmoothingMode.AntiAlias;
            gr.DrawString(this.Title, this.TitleFont, _br, x + 5, y + 5);

            int i = 0;
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;

            // The unit column at the right edge is as wide as the widest unit string, and the
            // value areas of the rows stop before it.
            int widest_unit = UnitConverter.MasterInstance.GetWidestUnit(this.Font);

            if (Tabs.Root.Children.Count != 0) {
                foreach (DisplayTreeNode dtn in Tabs.Root.Children[this.SelectedTab].Children) {
                    PopupEntry pe = new PopupEntry();

                    gr.SmoothingMode = SmoothingMode.None;
                    // Row i sits _contentYstart + i * _contentItemHeight below y; with a row
                    // height of 15 and a content start of 30, the third row (i = 2) starts at y +
                    // 60.
                    RectangleF rect = new RectangleF(x + 5, y + _contentItemHeight * i + this._contentYstart, this.Size.Width - 10 - widest_unit, this._contentItemHeight);
                    sf.Alignment = StringAlignment.Near;
                    gr.SmoothingMode = SmoothingMode.AntiAlias;
                    gr.DrawString(dtn.FormattedName, this.Font, _br, rect, sf);

                    pe.Name = dtn.FormattedName;
                    pe.Top = rect.Top;
                    pe.Bottom = rect.Bottom;
                    // SumoName holds the node's FullName, the engine variable name that is looked
                    // up below.
                    pe.SumoName = dtn.FullName;
                    pe.Decimals = dtn.Decimals;

                    // The value area starts right after the measured name and runs to the end of
                    // the row, with right alignment.
                    SizeF sz = gr.MeasureString(dtn.FormattedName, this.Font);
                    float x2 = rect.Left + sz.Width;

                    sf.Alignment = StringAlignment.Far;
                    rect = new RectangleF(x2, rect.Top, rect.Right - x2, rect.Height);

                    // An empty FullName marks a spacer row; clearing Name keeps it out of
                    // FullValues.
                    if (string.IsNullOrEmpty(dtn.FullName)) {
                        pe.Name = "";
                    } else if (dtn.FullName == "#i") {
                        for (int j = 0; j < this.CellCount; j++) {
                            rect = new RectangleF(x + this.SpaceForNames + Constants.Popup.SpaceForNumbers * j, rect.Top, Constants.Popup.SpaceForNumbers, rect.Height);
                            gr.DrawString(string.Format("#{0}", j + 1), this.Font, _br, rect, sf);
                        }
                    } else if (dtn.FullName == "#b") {
                        rect = new RectangleF(x + this.SpaceForNames, rect.Top, Constants.Popup.SpaceForNumbers, rect.Height);
                        gr.DrawString(LanguageSupport.Instance().Translate("@TR_GUI_GENERAL_BULK"), this.Font, _br, rect, sf); ;

                        for (int j = 1; j < this.CellCount; j++) {
                            rect = new RectangleF(x + this.SpaceForNames + Constants.Popup.SpaceForNumbers * j, rect.Top, Constants.Popup.SpaceForNumbers, rect.Height);
                            gr.DrawString(string.Format("#{0}", j), this.Font, _br, rect, sf);
                        }
                    } else if (this._engine.IsModelLoaded) {
                        Variable v = this._engine.Core.GetVariable(dtn.FullName);

                        if (v != null) {

                            string val = this._engine.Core.CSumo_Var_Get(v.FullName);
            
                            // REAL values arrive as text in the native unit and are converted to
                            // the unit currently chosen for display before they are formatted with
                            // the node's decimals.
                            if (v.Type == CType_e.REAL) {
                                double x_h;

                                if (SumoConverter.DoubleTryParse(val, out x_h)) {
                                    string currentUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(v.Unit);
                                    x_h = UnitConverter.MasterInstance.FromNative(x_h, currentUnit, v.Unit);
                                    _formatter.Decimals = dtn.Decimals;

                                    string fv = _formatter.Format(x_h);
                                    gr.DrawString(fv, this.Font, _br, rect, sf);
                                    pe.FullValue = fv;

                                    // Units are drawn left-aligned in the fixed right-hand column,
                                    // not in the row's value area.
                                    sf.Alignment = StringAlignment.Near;
                                    gr.DrawString(currentUnit, this.Font, _br, new RectangleF(x + Size.Width - widest_unit, y + _contentItemHeight * i + this._contentYstart, widest_unit, _contentItemHeight), sf);
                                    pe.Unit = currentUnit;
                                } else {
                                    // Text that does not parse is shown as it is, together with
                                    // the code unit instead of a converted one.
                                    gr.DrawString(val, this.Font, _br, rect, sf);
                                    pe.FullValue = val;
                                    pe.Unit = v.Unit;

                                    sf.Alignment = StringAlignment.Near;
                                    gr.DrawString(v.Unit, this.Font, _br, new RectangleF(x + Size.Width - widest_unit, y + _contentItemHeight * i + this._contentYstart, widest_unit, _contentItemHeight), sf);
                                }
                            } else if (v.Type == CType_e.REALARRAY) {
                                double x_h;
                                string[] dat = val.Split(';');
                                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                                string currentUnit = UnitConverter.MasterInstance.GetCurrentUnitForInCodeUnit(v.Unit);
                                _formatter.Decimals = dtn.Decimals;

                                for (int j = 0; j < dat.Length; j++) {
                                    string fv;
                                    if (SumoConverter.DoubleTryParse(dat[j], out x_h)) {
                                        x_h = UnitConverter.MasterInstance.FromNative(x_h, currentUnit, v.Unit);
                                        fv = _formatter.Format(x_h);
                                    } else {
                                        fv = "NaN";
                                    }
                                    sb.Append(fv);
                                    if (j < dat.Length - 1)
                                        sb.Append("; ");

                                    // itt egybol kirajzoljuk az ertekeket
                                    rect = new RectangleF(x + this.SpaceForNames + Constants.Popup.SpaceForNumbers * j, rect.Top, Constants.Popup.SpaceForNumbers, rect.Height);
                                    gr.DrawString(fv, this.Font, _br, rect, sf);
                                }

                                pe.FullValue = sb.ToString();
                                pe.Unit = currentUnit;

                                sf.Alignment = StringAlignment.Near;
                                gr.DrawString(currentUnit, this.Font, _br, new RectangleF(x + Size.Width - widest_unit, y + _contentItemHeight * i + this._contentYstart, widest_unit, _contentItemHeight), sf);
                            } else {
                                pe.FullValue = val;
                                pe.Unit = v.Unit;

                                gr.DrawString(val, this.Font, _br, rect, sf);

                                sf.Alignment = StringAlignment.Near;
                                gr.DrawString(v.Unit, this.Font, _br, new RectangleF(x + Size.Width - widest_unit, y + _contentItemHeight * i + this._contentYstart, widest_unit, _contentItemHeight), sf);
                            }
                        } else {
                            pe.FullValue = "N/A";
                            pe.Unit = "N/A";

                            gr.DrawString("N/A", this.Font, _br, rect, sf);
                        }
                    }

                    // Every row with a non-empty name is kept, including the #i and #b header
                    // rows; spacer rows were cleared above.
                    if (!string.IsNullOrEmpty(pe.Name))
                        this.FullValues.Add(pe);

                    i++;
                }
            }

            // The close icon is a square of side CloseButtonSize in the top-right corner.
            gr.DrawImage(Support.DataManipulation.ImageCache.ClosePopup, x + Size.Width - Constants.Popup.CloseButtonSize, y, Constants.Popup.CloseButtonSize, Constants.Popup.CloseButtonSize);
            

            i = 0;
            float x_pos = x;

            this.LastButtonBoundaries.Clear();

            // Buttons are laid out left to right from x. Each is its stored width plus 10 of
            // padding wide and fills the height below _buttonYstart.
            if (Tabs.Root.Children.Count > 1) {
                foreach (DisplayTreeNode dtn in Tabs.Root.Children) {
                    RectangleF rect = new RectangleF(x_pos, y + this._buttonYstart, this.ButtonSizes[i].Width + 10, this.Size.Height - _buttonYstart);

                    gr.SmoothingMode = SmoothingMode.None;

                    if (i == this.SelectedTab) {
                        sf.Alignment = StringAlignment.Center;
                        gr.SmoothingMode = SmoothingMode.AntiAlias;
                        gr.DrawString(dtn.FormattedName, this.Font, _br, rect, sf);
                    } else {
                        sf.Alignment = StringAlignment.Center;
                        gr.SmoothingMode = SmoothingMode.AntiAlias;
                        gr.DrawString(dtn.FormattedName, this.Font, _br, rect, sf);

                        // Unselected tabs get a separator on the side that faces the selected tab,
                        // so the selected tab has no side lines of its own.
                        if (i < this.SelectedTab) {
                            gr.DrawLine(_pn, rect.Right, rect.Top, rect.Right, rect.Bottom);
                        } else {
                            gr.DrawLine(_pn, rect.Left, rect.Top, rect.Left, rect.Bottom);
                        }

                    }

                    this.LastButtonBoundaries.Add(rect);

                    i++;
                    x_pos += rect.Width;
                }

                gr.SmoothingMode = SmoothingMode.None;

                if (this.SelectedTab != 0) {
                    _pn.Color = ForeColor;
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Left, this.LastButtonBoundaries[this.SelectedTab].Top, x, this.LastButtonBoundaries[this.SelectedTab].Top);

                    _pn.Color = ShadowColor;
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Left - 2, this.LastButtonBoundaries[this.SelectedTab].Top + 2, this.LastButtonBoundaries[this.SelectedTab].Left - 2, this.LastButtonBoundaries[this.SelectedTab].Bottom);
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Left - 2, this.LastButtonBoundaries[this.SelectedTab].Top + 2, x, this.LastButtonBoundaries[this.SelectedTab].Top + 2);
                }

                // The same is done on the right side, up to the right edge of LastBoundaries; this
                // is skipped when the last tab is selected.
                if (this.SelectedTab < Tabs.Root.Children.Count - 1) {
                    _pn.Color = ForeColor;
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Right, this.LastButtonBoundaries[this.SelectedTab].Top, this.LastBoundaries.Right, this.LastButtonBoundaries[this.SelectedTab].Top);

                    _pn.Color = ShadowColor;
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Right + 2, this.LastButtonBoundaries[this.SelectedTab].Top + 2, this.LastButtonBoundaries[this.SelectedTab].Right + 2, this.LastButtonBoundaries[this.SelectedTab].Bottom);
                    gr.DrawLine(_pn, this.LastButtonBoundaries[this.SelectedTab].Right + 2, this.LastButtonBoundaries[this.SelectedTab].Top + 2, this.LastBoundaries.Right, this.LastButtonBoundaries[this.SelectedTab].Top + 2);
                }


                _pn.Color = ForeColor;
                // The side borders of the content area are drawn again after the strip lines.
                gr.DrawLine(_pn, this.LastBoundaries.Left, this.LastBoundaries.Top, this.LastBoundaries.Left, this.LastBoundaries.Bottom);
                gr.DrawLine(_pn, this.LastBoundaries.Right, this.LastBoundaries.Top, this.LastBoundaries.Right, this.LastBoundaries.Bottom);
                
            }

            return true;
        }

        /// <summary>
        /// Adds a single "Info" tab that holds one empty row, so the popup always has at least one
        /// tab to select and measure.
        /// </summary>
        private void AddSorry() {
            DisplayTreeNode a = new DisplayTreeNode();
            a.FormattedName = "Info";
            
            a.Parent = this.Tabs.Root;
            this.Tabs.Root.Children.Add(a);

            DisplayTreeNode n = new DisplayTreeNode();
            n.FormattedName = string.Empty;
            n.FullName = string.Empty;
            n.Parent = a;
            a.Children.Add(n);
        }

        /// <summary>
        /// Rebuilds the tab tree from the unit's "Popup" sheet when a model is loaded and the unit
        /// still exists, then recomputes sizes. Rules are kept by their $info property. A connector
        /// popup keeps only rules whose value is exactly Location(&lt;connector name&gt;); a unit
        /// popup keeps rules whose value is blank or Location(Unit). If no tab results, the
        /// fallback tab is added.
        /// </summary>
        public void UpdateFromEngine() {
            this.Tabs.Root.Children.Clear();
            if (this._engine.IsModelLoaded && this._table.Units.ContainsKey(OwnerUnit)) {
                var rules = this._table.Project.Environment.UnitExpander.GetSheet(this._table, this._table.Units[OwnerUnit], "Popup");

                List<ProcessCodeReader.SumoCode> rules_to_keep = new List<ProcessCodeReader.SumoCode>();

                string syntax = "$info";

                foreach (var rule in rules) {
                    string val = rule.GetProperty(syntax);

                    if (!string.IsNullOrEmpty(OwnerConn)) {
                        if (string.Format("Location({0})", OwnerConn) == val) {
                            rules_to_keep.Add(rule);
                        }
                    } else {
                        if (string.IsNullOrWhiteSpace(val) || val == "Location(Unit)") {
                            rules_to_keep.Add(rule);
                        }
                    }

                }

                Tabs.AddDisplayTables(this._table, this.Tabs.Root, rules_to_keep, this._table.Units[this.OwnerUnit], null);
                Tabs.Finalize(this._engine);
            }

            if (Tabs.Root.Children.Count == 0) {
                this.AddSorry();
            }

            this.CalculateSizes();
        }

        /// <summary>
        /// Shared by every REAL and REALARRAY value; Paint sets its Decimals for each row before
        /// formatting.
        /// </summary>
        private IFormatter _formatter = new DecimalFormatter();

        /// <summary>
        /// Computes one layout for all tabs. Row height is the tallest entry name, content height
        /// is that times the longest tab's row count, and the width covers the widest name,
        /// CellCount value columns, the unit column, and the title with the close icon. Example:
        /// title height 20, row height 15, four rows and labels 15 high give h = 60 + 20 + 15 + 25
        /// = 120, _contentYstart 30 and _buttonYstart 120 - 15 - 10 = 95, just below content ending
        /// at 90.
        /// </summary>
        public void CalculateSizes() {
            float h = 0;
            float w = 0;
            float b = 0;
            float dummy = 0;
            SizeF sz = new SizeF();

            this.ButtonSizes.Clear();

            int cells = 1;

            // When the unit is gone, the popup collapses to zero size with no value columns.
            if (!_table.Units.ContainsKey(OwnerUnit)) {
                this.CellCount = 0;
                this.Size = new SizeF();
                return;
            }


            var owner = _table.Units[OwnerUnit];

            foreach (var tab in this.Tabs.Root.Children) {

                foreach (var entry in tab.Children) {
                    // hatha ittvan egy ilyen valami, hogy #counter{param symbol}

                    var mt = Support.DataManipulation.Constants.ParameterTables.ArrayRegex.Match(entry.Rule);
                    // An entry rule that matches ArrayRegex names a parameter symbol in group 1.
                    // That parameter's integer value (0 if it does not convert) can raise the
                    // column count, so the largest such value across all tabs decides CellCount.
                    if (mt != null && mt.Success) {
                        string gr = mt.Groups[1].Value;
                        if (owner.Parameters.ParameterBySymbol.ContainsKey(gr)) {
                            int param = SumoConverter.ToInt(owner.Parameters.ParameterBySymbol[gr].Value, 0);
                            if (cells < param)
                            cells = param;
                        }
                    }

                    sz = TextRenderer.MeasureText(entry.FormattedName, this.Font);
                    if (sz.Height > b)
                        b = sz.Height;
                    if (sz.Width > w)
                        w = sz.Width;
                }

                // Height is reserved for the tab with the most rows, so switching tabs never
                // resizes the panel.
                if (b * tab.Children.Count > h) {
                    h = b * tab.Children.Count;
                }
            }

            this._contentItemHeight = b;
            var numbersize = (float)Constants.Popup.SpaceForNumbers;

            this.CellCount = cells;
            this.SpaceForNames = w;
            // Example: names 80 wide, 3 cells and a unit column 30 wide give 80 + 3 *
            // SpaceForNumbers + 5 + 30.
            w += cells * numbersize + 5 + UnitConverter.MasterInstance.GetWidestUnit(this.Font);

            // The title comes from a temporary variable item named after the connector or the unit
            // plus "__dummy"; its column name with argument -1 is what is displayed.
            string title;
            if (!string.IsNullOrEmpty(OwnerConn)) {
                title = $"{HumanToAsciiConversion.SumoName(owner.GetConnector(OwnerConn))}__dummy";
            } else {
                title = $"{HumanToAsciiConversion.SumoName(owner)}__dummy";
            }

            var dmm = Engine.VariableItem.Create(null, _table, title, 0, OwnerConn);
            this.Title = dmm.ComputeColumnName(-1);

            sz = TextRenderer.MeasureText(this.Title, this.TitleFont);
            // The title line must also leave room for the close icon beside it.
            dummy = sz.Width + Constants.Popup.CloseButtonSize;
            if (dummy > w)
                w = dummy;
            h = h + sz.Height;
            this._contentYstart = sz.Height + 10;

            dummy = 0;
            // dummy is reused here as the total width of all tab buttons, each padded by 10.
            foreach (var tab in this.Tabs.Root.Children) {
                sz = TextRenderer.MeasureText(tab.FormattedName, this.Font);
                this.ButtonSizes.Add(sz);

                dummy += sz.Width + 10;
            }

            // sz now holds the size of the last tab label (or of the title if there are no tabs),
            // and that height is taken as the button strip height.
            h += sz.Height;
            h += 25;

            // The button strip takes up the bottom sz.Height + 10 pixels.
            this._buttonYstart = h - sz.Height - 10;

            w = w + 10;

            // If the buttons are wider than the content, the panel grows to their width. Otherwise
            // each button is stretched in proportion so that the padded widths add up to w.
            // Example: labels 30 and 50 give dummy = 40 + 60 = 100; with w = 200 they become 70
            // and 110, padded 80 + 120 = 200.
            if (dummy > w) {
                w = dummy;
                this._extraspace = 0;
            } else {
                this._extraspace = w - dummy;

                for (int i = 0; i < this.ButtonSizes.Count; i++) {
                    this.ButtonSizes[i] = new SizeF((this.ButtonSizes[i].Width + 10) / dummy * w - 10, this.ButtonSizes[i].Height);
                }
            }

            this.Size = new SizeF(w, h);
        }

        float _extraspace;
        
        private string _ownerconn;
        private ProtoEngine _engine;
        private WorkingTable _table;

        private static RectangleF[] _tmprec = new RectangleF[1];

    }


}
