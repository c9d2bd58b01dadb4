using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.GUI.Basic.ScrollBars;
using Sumo.GUI.Basic.ToolTips;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.SumoExport;
using Sumo.Support.Undomanager;
using Sumo.Translation;
using Sumo.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Sumo.Support;

namespace Sumo.GUI.Basic.EquationDefinitions
{
    /// <summary>
    /// As an IEqMarkOwner it reports its page title through GetBlameName, which other equations
    /// show when a mark they want is already claimed.
    /// </summary>
    class GeneralEquation : UserControl, IEqMarkOwner
    {
        /// <summary>
        /// X position where the root element is drawn. Paint recomputes it as InnerMargin plus the
        /// measured title width, or InnerMargin alone when the title is hidden.
        /// </summary>
        float _startx = 100;
        /// <summary>
        /// Leaf element that was under the cursor at the last right-click. The mark and delete menu
        /// handlers act on it after the menu closes, so it stays set until the next right-click on
        /// an element.
        /// </summary>
        IEqElement _menuElement;
        Font _titleFont;
        Size _titleSpace;
        BasicProject _project;
        IEqElement _rootElement;
        public bool ExportsParameters { get; set; } = true;
        /// <summary>
        /// Rebuilt on every paint from the root element's RegisterDropAreas callbacks, so the
        /// rectangles match what was last drawn, including the scroll offset. DragDrop tests them
        /// in list order and uses the first match.
        /// </summary>
        List<KeyValuePair<Rectangle, IEqElement>> _registeredAreas = new List<KeyValuePair<Rectangle, IEqElement>>();
        public string ForcedUnit { get; set; }
        public string Scheme { get; set; }
        GeneralEquationTab _page;
        public string LabelHelp { get; set; }
        public List<VariableChoices> VariableChoices { get; private set; }
        /// <summary>
        /// Keys are the mark prototypes this equation offers. Each value holds the elements
        /// currently carrying that mark, capped at its MaxCount; mi_mark_Click clears the list when
        /// it is full before adding another.
        /// </summary>
        public Dictionary<IEqMark, MaxedList<IEqMark>> Marks { get; private set; }
        /// <summary>
        /// Caches one menu item per mark prototype, so the Click handler is attached only once even
        /// though the context menu is rebuilt on each right-click.
        /// </summary>
        Dictionary<IEqMark, ToolStripMenuItem> MarkMenu { get; set; }
        public ParameterTable Parameters { get; private set; }
        public List<Action<PlantwideInfo>> ExtraEquations { get; private set; }
        /// <summary>
        /// Translation key whose translated text becomes the "$name" property of the exported code
        /// entry.
        /// </summary>
        public string EquationTableName = "@TR_OUTPUTSETUP_DISPLAYTREE_PLANTWIDE";
        public ProtoEngine Engine { get; set; }

        private IContainer components;
        private ContextMenuStrip cm;
        private ToolStripMenuItem mi_delete;
        private DyScrollBar hscroll;

        public BasicProject Project { get { return _project; } }
        public bool ShowTitle { get; set; }

        public bool Deleted { get; set; } = false;

        public GeneralEquationTab Page { get { return _page; } }
        public Font TitleFont
        {
            get { return _titleFont; }
            set
            {
                _titleFont = value;
                // Reads _page.Title, so the tab must already be assigned before this setter runs.
                // The constructor therefore sets _page before it sets TitleFont.
                _titleSpace = TextRenderer.MeasureText(_page.Title + " =", _titleFont);
            }
        }

        List<GUIChoiceEntry> GUIChoiceEntries { get; set; }

        public string SumoName { get; set; }
        
        public IEqElement RootElement { get { return _rootElement; } set { _rootElement = value; } }
        public float InnerMargin { get; set; }

        /// <summary>
        /// CommandDone is raised for commands whose context is this control, and FromXml raises it
        /// with null arguments, so handlers must accept a null argument.
        /// </summary>
        public Event<UndoableCommandEventArgs> CommandDone = new Event<UndoableCommandEventArgs>(log_errors: false);
        public Event<EventArgs> ModelSuccessfullyLoaded = new Event<EventArgs>(log_errors: false);
        public Event<EventArgs> ChoicesInvalidated = new Event<EventArgs>(log_errors: false);

        /// <summary>
        /// The order matters: _page is stored first because the TitleFont setter measures the page
        /// title. The control also registers with the plant and with the undo manager, and Dispose
        /// removes those registrations again.
        /// </summary>
        public GeneralEquation(BasicProject project, GeneralEquationTab page)
        {
            _page = page;

            InitializeComponent();
            hscroll.ValueChanged.RegisterProject(hscroll_ValueChanged);
            
            DoubleBuffered = true;
            TitleFont = new Font(SystemFonts.DefaultFont.FontFamily, 24f);
            AllowDrop = true;
            _project = project;
            HoverFocusHelper.RegisterControl(this);

            hscroll.AttachedToControl = this;

            // The margin is 20 pixels scaled by the DPI ratio; for example, a ratio of 1.5 gives a
            // 30-pixel margin on each side of the equation.
            InnerMargin = project.Environment.DPIHandler.DPIRatio * 20f;
            VariableChoices = new List<VariableChoices>();
            ExtraEquations = new List<Action<PlantwideInfo>>();
            GUIChoiceEntries = new List<GUIChoiceEntry>();
            Marks = new Dictionary<IEqMark, MaxedList<IEqMark>>();
            MarkMenu = new Dictionary<IEqMark, ToolStripMenuItem>();

            LanguageSupport.Instance().AddControl(mi_delete, LanguageSupport.MenuItemText, "@TR_PLANTWIDE_GENERALEQUATION_DELETEELEMENT");
            // This sentinel value means no unit is forced. CreatePlantWideCode then asks the root
            // element for its measurement unit instead.
            ForcedUnit = "!!SystemDefault!!";
            // Its rows are written by ObjectXML and read back by FromXml by position, so the row
            // order must stay the same between saving and loading.
            Parameters = new ParameterTable(null);

            _project.Plant.UnitBeingDeleted.RegisterProject(this.Plant_UnitBeingDeleted);

            UndoManager.Instance.Undone.RegisterProject(this.Instance_Executed);
            UndoManager.Instance.Redone.RegisterProject(this.Instance_Executed);
            UndoManager.Instance.Executed.RegisterProject(this.Instance_Executed);

            this.ShowTitle = true;
        }

        /// <summary>
        /// Collects the commands that remove every part of the equation depending on the deleted
        /// unit, then runs each one through the undo manager. They are not wrapped in a group
        /// command, unlike in mi_delete_Click.
        /// </summary>
        private void Plant_UnitBeingDeleted(object sender, ProcUnitArgs e)
        {
            List<ICommand> commands = new List<ICommand>();
            this._rootElement.RemoveDependents(e.Unit, commands);
            foreach (ICommand command in commands)
            {
                UndoManager.Instance.Execute(command);
            }
        }

        /// <summary>
        /// One handler serves all three undo-manager events. CommandDone is forwarded before the
        /// Deleted check, so a deleted control still reports its own commands but no longer
        /// rebuilds its choices.
        /// </summary>
        void Instance_Executed(object sender, UndoableCommandEventArgs e)
        {
            if (e.Command.InContext(this))
            {
                CommandDone.Invoke(this, e);
            }
            if (Deleted) return;

            if (e.Command.InContext(Constants.UndoManager.PlantModifyingCommand))
            {
                // For each choice set, a snapshot is written to XML before UpdateToModel and then
                // read back, so the previous selection is applied again to the refreshed choice
                // lists before Reinit updates the controls.
                foreach (VariableChoices vc in VariableChoices)
                {
                    StringBuilderWrap sb = new StringBuilderWrap();
                    vc.ObjectXml(sb, "");
                    vc.UpdateToModel();
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(sb.ToString());
                    // The first child node is the single element that ObjectXml wrote into the
                    // snapshot.
                    vc.FromXml(doc.ChildNodes[0]);
                }
                Reinit();
            }
        }


        private void GeneralEquation_Paint(object sender, PaintEventArgs e)
        {
            if (_rootElement == null) return;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Everything is centred vertically; with the designer height of 344 the title and
            // equation are centred on y = 172.
            float startY = (float)this.Height / 2;
            // When the equation needs energy, the plant's energy centre is drawn as a 30 by 30
            // icon at (20, 20), scaled by DPI, and is flagged as erroneous when the global
            // "Energy" attribute is false.
            if (_rootElement.RequiresEnergy())
            {
                float scale = Constants.DPI.DPIScale;
                ProcUnit.PUPaintOptions opt = ProcUnit.PUPaintOptions.ShowName | ProcUnit.PUPaintOptions.Envless;
                if (!_project.Plant.GetGlobalAttributeValue("Energy")) opt |= ProcUnit.PUPaintOptions.Errorous;
                _project.Plant.EnergyCenter.PaintRec(e.Graphics,
                    20f * scale, 20f * scale, 30f * scale, 30f * scale, 1f, opt);

            }
            SizeF proposedSize = new SizeF();
            if (this.ShowTitle)
            {
                proposedSize = e.Graphics.MeasureString(_page.Title + " =", TitleFont);
                // For example, with InnerMargin 20 and a title 80 pixels wide, the equation starts
                // at x = 100. The title itself starts at a quarter of the margin, and both
                // positions are shifted left by the scroll value.
                _startx = InnerMargin + proposedSize.Width;
                e.Graphics.DrawString(_page.Title + " =", TitleFont, SumoSettings.CommonColors.Br_Black, (InnerMargin * 0.25f) - hscroll.Value, startY - (proposedSize.Height / 2));
            }else
            {
                _startx = InnerMargin;
            }
            _rootElement.Paint(e.Graphics, _startx - hscroll.Value, startY);

            // Drop areas are registered only here, so drag handlers call Refresh to keep them in
            // step with the drawing and the scroll offset.
            _registeredAreas.Clear();
            _rootElement.RegisterDropAreas(this);

            proposedSize = _rootElement.GetElementSize();
            // The scroll range is the part of the equation that does not fit between the two
            // margins. For example, with width 361, margin 20, element width 400 and _startx 100,
            // the range is 400 - 321 + 100 = 179. A negative result is clamped to 0, which means
            // no scrolling.
            float size = proposedSize.Width - (this.Width - 2 * InnerMargin) + _startx;
            hscroll.PreferredMaximum = size > 0 ? size : 0;
            hscroll.ViewArea = this.Width;
        }

        private void GeneralEquation_DragEnter(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Clears any drop highlight state the elements set while the drag passed over them, then
        /// repaints.
        /// </summary>
        private void GeneralEquation_DragLeave(object sender, EventArgs e)
        {
            foreach (KeyValuePair<Rectangle, IEqElement> kvp in _registeredAreas)
            {
                kvp.Value.DropReset();
            }
            this.Refresh();
        }

        /// <summary>
        /// Only the data in the first format offered by the drag is tested. WillAcceptDrop is
        /// called on every registered area, not only the one under the cursor, and the effect
        /// becomes Move if any area both contains the point and accepts the data.
        /// </summary>
        private void GeneralEquation_DragOver(object sender, DragEventArgs e)
        {
            Point p = this.PointToClient(new Point(e.X, e.Y));
            e.Effect = DragDropEffects.None;
            foreach (KeyValuePair<Rectangle, IEqElement> kvp in _registeredAreas)
            {
                
                var format = e.Data.GetFormats(false)[0];
                var data = e.Data.GetData(format);

                bool accepted = kvp.Value.WillAcceptDrop(data);
                if (kvp.Key.Contains(p) & accepted)
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            this.Refresh();
        }
        /// <summary>
        /// The first area that contains the drop point and accepts the data receives it. The
        /// commands it produces run inside one group command carrying a message with the page
        /// title, so a single undo step reverts the whole drop. The break stops any later
        /// overlapping area from also receiving it.
        /// </summary>
        private void GeneralEquation_DragDrop(object sender, DragEventArgs e)
        {
            Point p = this.PointToClient(new Point(e.X, e.Y));
            foreach (KeyValuePair<Rectangle, IEqElement> kvp in _registeredAreas)
            {
                var format = e.Data.GetFormats(false)[0];
                var data = e.Data.GetData(format);

                if (kvp.Key.Contains(p) && kvp.Value.WillAcceptDrop(data))
                {
                    List<ICommand> ic = new List<ICommand>();
                    kvp.Value.ObjectDropped(data, ic);
                    GroupCommand gc = new GroupCommand();
                    gc.SetMessage("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTADDED", _page.Title);

                    // An empty command list skips the group, so no empty undo entry is recorded.
                    if (ic.Count > 0)
                    {
                        UndoManager.Instance.BeginGroupCommandExecution(gc);
                        foreach (ICommand command in ic)
                        {
                            UndoManager.Instance.Execute(command);
                        }
                        UndoManager.Instance.FinishGroupCommandExecution();
                    }
                    break;
                }
            }
            // Every area is reset after the drop, including the ones that did not receive it, so
            // no highlight remains.
            foreach (KeyValuePair<Rectangle, IEqElement> kvp in _registeredAreas)
            {
                kvp.Value.DropReset();
            }
            this.Refresh();
        }

        /// <summary>
        /// Produces output only when a root exists and reports itself working. The extra equations
        /// run in that case even if the root yields no expression text.
        /// </summary>
        public void CreatePlantWideCode(PlantwideInfo pinfo)
        {
            if (_rootElement != null && _rootElement.IsWorking())
            {
                // Marks.Count counts the mark prototypes offered, not the marked elements, so any
                // equation that offers marks is tagged Integrated.
                string uptext = Marks.Count > 0 ? "Codelocation(Integrated)" : "Codelocation(DataComm)";
                List<string> paramlist = new List<string>();

                string res = _rootElement.GetElementCode(paramlist, false);
                if (!string.IsNullOrEmpty(res))
                {
                    ProcessCodeReader.SumoCode code = new ProcessCodeReader.SumoCode();
                    // A local copy keeps the sentinel in ForcedUnit, so the unit is looked up
                    // again on each export.
                    string _forcedUnit = ForcedUnit;
                    if (ForcedUnit == "!!SystemDefault!!")
                    {
                        _forcedUnit = _rootElement.GetMeasurementUnit();
                    }
                    code.SetProperty("Unit", _forcedUnit);
                    code.SetProperty("$info", uptext);
                    code.SetProperty("Expression", res);
                    code.SetProperty("Symbol", SumoName);
                    code.SetProperty("Name", _page.Title);
                    code.SetProperty("$name", LanguageSupport.Instance().Translate(
                        EquationTableName));

                    pinfo.PlantwideCode.Add(code);
                }
                foreach (Action<PlantwideInfo> action in ExtraEquations)
                {
                    action.Invoke(pinfo);
                }
            }
        }

        /// <summary>
        /// Repainting after a resize also recomputes the scroll range and the drop areas for the
        /// new width.
        /// </summary>
        private void GeneralEquation_Resize(object sender, EventArgs e)
        {
            SumoLogger.LogDebug(LogCategory.GUI_OPERATION,"RESIZE: general equation {0} - refresh()", _page.Title);

            this.Refresh();
        }

        /// <summary>
        /// Shows a tooltip for a unit or port under the cursor. When the element has no tooltip
        /// text of its own, the mark names are joined instead: marks A and B build ", A, B", and
        /// Substring(2) strips the leading separator to give "A, B".
        /// </summary>
        private void GeneralEquation_MouseMove(object sender, MouseEventArgs e)
        {
            object obj = _rootElement.GetLeafElementAtPosition(e.X, e.Y);
            if (obj is EqUnitOrPort)
            {
                EqUnitOrPort elem = obj as EqUnitOrPort;
                string text1 = elem.Name;
                string text2 = elem.GetTooltip();
                if (string.IsNullOrEmpty(text2) && elem.Marks.Count > 0)
                {
                    foreach (IEqMark mark in elem.Marks)
                    {
                        text2 += ", " + mark.Name;
                    }
                    text2 = text2.Substring(2);
                }
                ToolTipWindow.ShowToolTip(text1, text2, -5, -5, 5, 5, 0, 0);
            }
        }

        /// <summary>
        /// On a right-click on an element, the context menu is rebuilt with one item per mark
        /// prototype, followed by the delete item. Items in the Hidden state are left out, and only
        /// the Enabled and Marked states produce clickable items.
        /// </summary>
        private void GeneralEquation_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point p = e.Location;
                IEqElement elem = _rootElement.GetLeafElementAtPosition(p.X, p.Y);
                if (elem != null)
                {
                    _menuElement = elem;
                    cm.Items.Clear();

                    foreach (KeyValuePair<IEqMark, MaxedList<IEqMark>> kvp in this.Marks)
                    {
                        ToolStripMenuItem tsmi;
                        if (MarkMenu.ContainsKey(kvp.Key))
                        {
                            tsmi = MarkMenu[kvp.Key];
                        }else
                        {
                            tsmi = MarkMenu[kvp.Key] = new ToolStripMenuItem();
                            tsmi.Click += mi_mark_Click;
                            tsmi.Tag = kvp.Key;
                        }

                        // Default text for the item. The switch below replaces it for the Marked,
                        // Enabled, Disabled and Busy states.
                        tsmi.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARKELEMENT", kvp.Key.Name);

                        Markable_e state = kvp.Key.Markable(_menuElement as EqUnitOrPort);
                        switch (state)
                        {
                            case Markable_e.Marked:
                                tsmi.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_REMOVE", kvp.Key.Name);
                                break;
                            case Markable_e.Enabled:
                                tsmi.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_ADD", kvp.Key.Name);
                                break;
                            case Markable_e.Disabled:
                                tsmi.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_DISABLED", kvp.Key.Name);
                                break;
                            // Busy lists the title of every owner that claims the mark for this
                            // element, separated by commas, so the user can see which equation
                            // holds it.
                            case Markable_e.Busy:
                                bool first = true;
                                StringBuilder sb = new StringBuilder();
                                foreach (IEqMarkOwner owner in kvp.Key.Claimer(_menuElement as EqUnitOrPort))
                                {
                                    if (!first)
                                        sb.Append(", ");
                                    else
                                        first = false;
                                    sb.Append(owner.GetBlameName());
                                }
                                tsmi.Text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_BUSY", kvp.Key.Name, sb.ToString());
                                break;
                        }
                        tsmi.Enabled = state == Markable_e.Enabled
                            || state == Markable_e.Marked;
                        if (state != Markable_e.Hidden)
                        {
                            cm.Items.Add(tsmi);
                        }
                    }
                    cm.Items.Add(mi_delete);
                    cm.Show(this, e.Location);
                }
            }
        }
        /// <summary>
        /// The mark state is checked again at click time rather than taken from the menu. Marked
        /// removes the mark. Enabled adds it, and other states do nothing.
        /// </summary>
        private void mi_mark_Click(object sender, EventArgs e)
        {
            IEqMark mark = (sender as ToolStripMenuItem).Tag as IEqMark;
            Markable_e state = mark.Markable(_menuElement as EqUnitOrPort);
            if (state == Markable_e.Marked)
            {
                UndoManager.Instance.Execute(new RemoveMarkCommand(_project,
                    _menuElement as EqUnitOrPort, mark, this));
            }
            else if (state == Markable_e.Enabled)
            {
                UndoManager.Instance.BeginGroupCommandExecution(new GroupCommand());
                // When the mark's list is full, all existing marks of that kind are cleared first
                // in the same group. With MaxCount 1, for example, the mark moves from the old
                // element to the new one as a single undo step.
                if (Marks[mark].Count >= Marks[mark].MaxCount)
                {
                    UndoManager.Instance.Execute(new ClearMarksCommand(_project, mark, this));
                }
                UndoManager.Instance.Execute(new AddMarkCommand(_project, _menuElement as EqUnitOrPort, mark, this));
                UndoManager.Instance.FinishGroupCommandExecution();
            }
            this.Refresh();
        }
        /// <summary>
        /// Removes the right-clicked element and everything depending on it as one grouped undo
        /// step, whose message names the element and the page.
        /// </summary>
        private void mi_delete_Click(object sender, EventArgs e)
        {
            if (_menuElement == null) return;
            List<ICommand> ic = new List<ICommand>();
            _rootElement.RemoveDependents(_menuElement, ic);
            GroupCommand gc = new GroupCommand();
            gc.SetMessage("@TR_PLANTWIDE_GENERALEQUATION_ELEMENTDELETED", _menuElement.Name, _page.Title);

            UndoManager.Instance.BeginGroupCommandExecution(gc);
            foreach (ICommand command in ic)
            {
                UndoManager.Instance.Execute(command);
            }
            UndoManager.Instance.FinishGroupCommandExecution();
            this.Refresh();
        }

        /// <summary>
        /// Writes the equation as one element with scheme, sumoname, title and colour attributes.
        /// Its children are the root element's XML, then each choice set, then one eqparam per
        /// parameter row. FromXml matches the choice sets and parameters by position, so this order
        /// must be kept.
        /// </summary>
        public void ObjectXML(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "generalequation");
            ProjectXmlHelper.AddXmlParam(sbuilder, "scheme", this.Scheme);
            ProjectXmlHelper.AddXmlParam(sbuilder, "sumoname", this.SumoName);
            ProjectXmlHelper.AddXmlParam(sbuilder, "title", _page.Title);

            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(_page.ITCPage_Color));
            sbuilder.Append(">\n");

            _rootElement.ObjectXml(sbuilder, tab + "  ");
            
            foreach (VariableChoices vc in VariableChoices)
            {
                vc.ObjectXml(sbuilder, tab + "  ");
            }
            foreach (Parameter p in Parameters.Rows)
            {
                sbuilder.Append(tab + "  ");
                ProjectXmlHelper.StartXmlTag(sbuilder, "eqparam");
                ProjectXmlHelper.AddXmlParam(sbuilder, "value", p.Value);
                sbuilder.Append("/>\n");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "generalequation");
        }

        /// <summary>
        /// The choice sets and parameter rows must already exist, in the order they were saved,
        /// because children are assigned to them by running counters i and j. Any child that is
        /// neither variablechoices nor eqparam is handed to the root element. The colour is applied
        /// only when the attribute is present.
        /// </summary>
        public void FromXml(XmlNode node, WorkingTable table)
        {
            this.SumoName = ProjectXmlHelper.ReadParamString(node, "sumoname", "");
            _page.Title = ProjectXmlHelper.ReadParamString(node, "title", "");
            string col = ProjectXmlHelper.ReadParamString(node, "color", "");
            if (!string.IsNullOrEmpty(col))
            {
                _page.ITCPage_Color = DConv.HexToColor(col);
            }

            int i = 0;
            int j = 0;
            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "variablechoices":
                        VariableChoices[i].FromXml(child);
                        i++;
                        break;
                    case "eqparam":
                        // When the value attribute is missing, the row keeps its current value.
                        Parameters.Rows[j].Value = ProjectXmlHelper.ReadParamString(child, "value", Parameters.Rows[j].Value);
                        j++;
                        break;
                    default:
                        _rootElement.FromXml(child, this);
                        break;
                }
            }

            // Copies the loaded selections into the controls. Changing a combo box index can raise
            // the selection handlers attached in InitChoices. The secondary index is restored only
            // when the primary index points at a real choice, not at the trailing "custom" item,
            // and that choice has secondary entries.
            foreach (var entry in GUIChoiceEntries)
            {
                entry.ComboBox.SelectedIndex = entry.Choices.SelectedIndex;
                if (entry.Choices.SelectedIndex < entry.Choices.Choices.Count && 
                    entry.Choices.Choices[entry.Choices.SelectedIndex].SecondaryChoices.Count > 0)
                {
                    //try to restore previous selection
                    entry.ComboBox2.SelectedIndex = entry.Choices.Choices[entry.Choices.SelectedIndex].SecondaryIndex;
                }
                entry.TextBox.Text = entry.Choices.CustomChoice;
            }

            CommandDone.Invoke(this, null);
        }

        //methodic to allow EqElements to register drop areas
        public void RegisterDropArea(IEqElement element, Rectangle rect)
        {
            // Elements call this from RegisterDropAreas during paint. Entries accumulate until the
            // next paint clears the list.
            _registeredAreas.Add(new KeyValuePair<Rectangle, IEqElement>(rect, element));
        }

        //Will find the marks prototype with this name (for command execution later)
        public IEqMark GetMarkPrototype(string name)
        {
            // Linear search over the prototypes. It returns the first one whose name matches, or
            // null when none does.
            foreach (IEqMark mark in this.Marks.Keys)
            {
                if (mark.Name == name) return mark;
            }
            return null;
        }

        /// <summary>
        /// Adds a variable node for this equation, with 3 decimals and a symbol equal to SumoName,
        /// under the first child of the first child of the tree root, so the tree must already have
        /// at least that depth. The full name is "Sumo__Plant__" plus SumoName, passed through
        /// HumanToAsciiConversion with "_" as the replacement.
        /// </summary>
        public void AddToTree(DisplayParameterTree dpt)
        {
            DisplayTreeNode dtn = new DisplayTreeNode();
            dtn.Alive = true;
            dtn.Category = DisplayNodeType.Variable;
            dtn.Decimals = 3;
            dtn.FormattedName = _page.Title;
            dtn.FullName = HumanToAsciiConversion.Translate("Sumo__Plant__" + this.SumoName, "_");
            dtn.Symbol = this.SumoName;
            dtn.Rule = "";
            DisplayTreeNode dtnParent = dpt.Root.Children[0].Children[0];
            dtn.Parent = dtnParent;
            dtnParent.Children.Add(dtn);
        }

        /// <summary>
        /// Stores the engine before raising the event, so handlers can read it from Engine.
        /// </summary>
        public void OnSuccessfulModelLoad(ProtoEngine engine)
        {
            Engine = engine;
            ModelSuccessfullyLoaded.Invoke(this, EventArgs.Empty);
        }

        #region scrollbars
        private void hscroll_ValueChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }
        #endregion

        #region GUIChoiceMechanism

        private void GeneralEquation_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// True while Reinit or PlaceVariableChoices runs. It makes the selection handlers apply
        /// choices directly instead of recording undoable commands.
        /// </summary>
        bool _underInit;
        /// <summary>
        /// Pairs each choice set with the GUI entry at the same index, so InitChoices must have run
        /// on the same list first. The "custom" item is appended last, so index Choices.Count means
        /// custom. The handler is called explicitly because setting SelectedIndex to its current
        /// value raises no event.
        /// </summary>
        public void Reinit()
        {
            _underInit = true;
            int j = 0;
            foreach (var c in VariableChoices)
            {
                GUIChoiceEntry entry = GUIChoiceEntries[j];
                entry.Label.Text = c.TranslatedName;
                entry.ComboBox.Items.Clear();
                foreach (var v in c.Choices)
                {
                    entry.ComboBox.Items.Add(v);

                }
                if (c.AllowCustom)
                {
                    entry.ComboBox.Items.Add("custom");
                }
                entry.ComboBox.SelectedIndex = c.SelectedIndex;
                entry.TextBox.Text = c.CustomChoice;
                cb_SelectedIndexChanged(entry.ComboBox, EventArgs.Empty);
                j++;
            }
            _underInit = false;
        }

        /// <summary>
        /// Creates one label, primary combo box, secondary combo box and text box per choice set
        /// and adds them to GUIChoiceEntries in the same order. All four controls get the entry as
        /// their Tag, so the shared handlers can find their data.
        /// </summary>
        public void InitChoices()
        {
            foreach (var c in VariableChoices)
            {
                Label label = new Label();
                label.Text = c.TranslatedName;
                label.AutoSize = true;
                ComboBox cb = new ComboBox();
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                foreach (var v in c.Choices)
                {
                    cb.Items.Add(v);
                }
                if (c.AllowCustom)
                {
                    cb.Items.Add("custom");
                }
                // Selects the first item before the handler is attached below, so no command runs
                // here. This needs at least one choice or the custom item.
                cb.SelectedIndex = 0;

                TextBox textbox = new TextBox();
                textbox.Text = c.CustomChoice;

                ComboBox cb2 = new ComboBox();
                cb2.DropDownStyle = ComboBoxStyle.DropDownList;
                
                GUIChoiceEntry entry = new GUIChoiceEntry(c, label, cb, cb2, textbox);
                GUIChoiceEntries.Add(entry);
                HoverFocusHelper.RegisterBreaker(textbox);

                cb.SelectedIndexChanged += cb_SelectedIndexChanged;
                cb2.SelectedIndexChanged += cb2_SelectedIndexChanged;
                textbox.TextChanged += tb_TextChanged;
                cb.Tag = cb2.Tag = textbox.Tag = label.Tag = entry;
            }
        }

        /// <summary>
        /// The custom text is always stored. It is applied to the choice and repainted only while
        /// the text box is visible, which is only in custom mode; the grandparent control is
        /// refreshed as well when it exists.
        /// </summary>
        void tb_TextChanged(object sender, EventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)textbox.Tag;
            entry.Choices.CustomChoice = textbox.Text;
            if (textbox.Visible)
            {
                entry.Choices.Action(textbox.Text);
                this.Refresh();
                if(this.Parent!=null && this.Parent.Parent != null)
                    this.Parent.Parent.Refresh();
            }
        }

        /// <summary>
        /// Applies a secondary selection for the choice currently picked in the primary combo box.
        /// An out-of-range index, including -1 after the items are cleared, is ignored. The step is
        /// recorded for undo only when the combo box is visible, the undo manager is inactive and
        /// no init pass is running; otherwise the command is executed directly.
        /// </summary>
        void cb2_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)cb.Tag;
            VariableChoice prev = entry.Choices.Choices[entry.ComboBox.SelectedIndex];
            entry.TextBox.Hide();
            if (prev.SecondaryChoices.Count > cb.SelectedIndex && cb.SelectedIndex >= 0)
            {
                ICommand cmd = new SelectVariableChoiceCommand(_project,
                        this, entry, entry.ComboBox.SelectedIndex, cb.SelectedIndex, entry.Choices.CustomChoice, prev.SecondaryChoices[cb.SelectedIndex].CppSumoSymbol);
                if (cb.Visible && UndoManager.Instance.State == UndoState.Inactive && !_underInit)
                {
                    UndoManager.Instance.Execute(cmd);
                }
                else
                {
                    cmd.Execute();
                }
                this.Refresh();
            }
        }

        /// <summary>
        /// Index Choices.Count or higher means the trailing "custom" item; for example, with 3
        /// choices, index 3 is custom. Otherwise the choice's remembered secondary index is used,
        /// reset to 0 when it is out of range, so a remembered 5 with two secondary entries becomes
        /// 0.
        /// </summary>
        void cb_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            GUIChoiceEntry entry = (GUIChoiceEntry)cb.Tag;

            bool custom = cb.SelectedIndex >= entry.Choices.Choices.Count;
            int sec = 0;
            if (!custom)
            {
                if (cb.SelectedIndex < entry.Choices.Choices.Count)
                    sec = entry.Choices.Choices[cb.SelectedIndex].SecondaryIndex;
                if (sec < 0 || sec >= entry.Choices.Choices[cb.SelectedIndex].SecondaryChoices.Count)
                    sec = 0;
            }
            entry.Choices.SelectedIndex = cb.SelectedIndex;
            
            if (custom)
            {
                entry.ComboBox2.Hide();
                entry.TextBox.Show();
                // In custom mode, a command is built only when the undo manager is inactive or in
                // its Command state. During an init pass it is executed directly, without an undo
                // entry.
                if (UndoManager.Instance.State == UndoState.Inactive || UndoManager.Instance.State == UndoState.Command)
                {
                    ICommand cmd = new SelectVariableChoiceCommand(_project, this, entry,
                        entry.ComboBox.SelectedIndex, entry.ComboBox2.SelectedIndex, entry.Choices.CustomChoice, entry.Choices.CustomChoice);
                    
                    if (_underInit)
                    {
                        cmd.Execute();
                    }
                    else
                    {
                        UndoManager.Instance.Execute(cmd);
                    }
                }
            }
            else
            {
                VariableChoice selected = entry.Choices.Choices[cb.SelectedIndex];
                entry.TextBox.Hide();
                // With secondary entries, the second combo box is refilled. Outside init, an
                // undoable command selects the remembered index. Otherwise the index is set
                // directly, which raises cb2_SelectedIndexChanged when the index changes, and that
                // handler applies the symbol without recording.
                if (selected.SecondaryChoices.Count > 0)
                {
                    entry.ComboBox2.Items.Clear();
                    foreach (var choice in selected.SecondaryChoices)
                    {
                        entry.ComboBox2.Items.Add(choice);
                    }
                    if (UndoManager.Instance.State == UndoState.Inactive && !_underInit)
                    {
                        UndoManager.Instance.Execute(new SelectVariableChoiceCommand(_project, this, entry,
                        entry.ComboBox.SelectedIndex, (sec < entry.ComboBox2.Items.Count) ? sec : 0, entry.Choices.CustomChoice, null));
                    }
                    else
                    {
                        entry.ComboBox2.SelectedIndex = (sec < entry.ComboBox2.Items.Count) ? sec : 0;
                    }
                    entry.ComboBox2.Show();
                }
                else
                {
                    // Without secondary entries, the choice's symbol is applied either through an
                    // undoable command or, during init or an active undo operation, directly
                    // through the choice's Action.
                    entry.ComboBox2.Hide();
                    if (UndoManager.Instance.State == UndoState.Inactive && !_underInit)
                    {
                        UndoManager.Instance.Execute(new SelectVariableChoiceCommand(_project, this, entry, 
                            entry.ComboBox.SelectedIndex, 
                            entry.ComboBox2.SelectedIndex,
                            entry.Choices.CustomChoice, selected.CppSumoSymbol));
                    }
                    else
                    {
                        entry.Choices.Action(selected.CppSumoSymbol);
                    }
                    this.Refresh();
                }
            }
        }
        /// <summary>
        /// Lays out the visible entries from top to bottom in the scroll area. The secondary combo
        /// box and the text box share one row because only one of them is shown at a time. The
        /// field width is the area width minus the scaled offset, 10 and the scroll bar width, with
        /// a minimum of 50; for example, 300 - 30 - 10 - 20 = 240 at DPI ratio 1.
        /// </summary>
        public void PlaceVariableChoices(Panels.DyScrollArea tab)
        {
            _underInit = true;
            int rightMargin = (int)(_project.Environment.DPIHandler.DPIRatio * 30);
            int distBetweenControls = (int)(_project.Environment.DPIHandler.DPIRatio * 5);
            tab.Controls.Clear();

            int top = 10;
            int twidth = tab.ClientSize.Width - rightMargin - 10 - tab.VerticalScrollBar.Width;
            AnchorStyles nstyle = AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Left;
            if (twidth < 50) twidth = 50;

            foreach (GUIChoiceEntry entry in GUIChoiceEntries)
            {
                if (entry.Choices.Visible)
                {
                    tab.Controls.Add(entry.Label);
                    tab.Controls.Add(entry.ComboBox);
                    tab.Controls.Add(entry.ComboBox2);
                    tab.Controls.Add(entry.TextBox);

                    entry.Label.Top = top;
                    entry.Label.Left = 10;
                    top += distBetweenControls + entry.Label.Height;

                    entry.ComboBox.Top = top;
                    entry.ComboBox.Left = rightMargin;
                    entry.ComboBox.Width = twidth;
                    entry.ComboBox.Anchor = nstyle;
                    top += distBetweenControls + entry.ComboBox.Height;

                    entry.ComboBox2.Top = top;
                    entry.ComboBox2.Left = rightMargin;
                    entry.ComboBox2.Width = twidth;
                    entry.ComboBox2.Anchor = nstyle;

                    entry.TextBox.Left = rightMargin;
                    entry.TextBox.Top = top;
                    entry.TextBox.Width = twidth;
                    entry.TextBox.Anchor = nstyle;
                    // The row below advances by the combo box height even when the text box is the
                    // control shown there. A further gap of one and a half label heights separates
                    // entries.
                    top += distBetweenControls + entry.ComboBox.Height;

                    top += entry.Label.Height * 3 / 2;

                    // Running the handler sets which of the secondary combo box and the text box
                    // is visible for the current selection. _underInit keeps this from recording
                    // undo steps.
                    cb_SelectedIndexChanged(entry.ComboBox, EventArgs.Empty);
                }
            }

            // The help text goes below the last entry. MaximumSize with height 0 limits only the
            // width, so AutoSize wraps the text into as many lines as needed.
            if (!string.IsNullOrEmpty(this.LabelHelp))
            {
                Label descr = new Label();
                descr.Text = this.LabelHelp;
                tab.Controls.Add(descr);
                descr.Left = 10;
                descr.MaximumSize = new Size(twidth + rightMargin, 0);
                descr.Width = twidth;
                descr.AutoSize = true;
                descr.Top = top;

            }
            _underInit = false;
        }
        public void InvalidateChoices()
        {
            ChoicesInvalidated?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region support for GeneralEquationController
        /// <summary>
        /// These members look up the scheme named by Scheme in SchemeStore and pass this equation
        /// to it, so Scheme must name a scheme the store knows.
        /// </summary>
        public bool GetActive()
        {
            return SchemeStore.GetScheme(this.Scheme).IsActive(this);
        }

        public void SetActive(bool active)
        {
            SchemeStore.GetScheme(this.Scheme).SetActive(this, active);
        }

        public ProcUnit GetManipulatedUnit()
        {
            return SchemeStore.GetScheme(this.Scheme).GetManipulatedUnit(this);
        }
        public string GetManipulatedSymbol()
        {
            return SchemeStore.GetScheme(this.Scheme).GetManipulatedSymbol(this);
        }
        public bool IsUnique()
        {
            return SchemeStore.GetScheme(this.Scheme).IsUniqueController(this);
        }
        #endregion
        /// <summary>
        /// The undo events are unregistered even when disposing is false, because the UndoManager
        /// instance would otherwise keep this control alive and keep calling it. The
        /// UnitBeingDeleted handler registered in the constructor is removed here as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _project.Plant.UnitBeingDeleted.Unregister(this.Plant_UnitBeingDeleted);
            UndoManager.Instance.Undone.Unregister(this.Instance_Executed);
            UndoManager.Instance.Redone.Unregister(this.Instance_Executed);
            UndoManager.Instance.Executed.Unregister(this.Instance_Executed);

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
            this.components = new System.ComponentModel.Container();
            cm = new System.Windows.Forms.ContextMenuStrip(this.components);
            mi_delete = new System.Windows.Forms.ToolStripMenuItem();
            hscroll = new DyScrollBar();
            cm.SuspendLayout();
            this.SuspendLayout();
            //
            // cm
            //
            cm.ImageScalingSize = new System.Drawing.Size(20, 20);
            cm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { mi_delete });
            cm.Name = "cm";
            cm.Size = new System.Drawing.Size(127, 30);
            //
            // mi_delete
            //
            mi_delete.Name = "mi_delete";
            mi_delete.Size = new System.Drawing.Size(126, 26);
            mi_delete.Text = "delete";
            mi_delete.Click += mi_delete_Click;
            //
            // hscroll
            //
            hscroll.AttachedToControl = null;
            hscroll.Bounded = true;
            hscroll.ButtonArea = 20F;
            hscroll.Dock = DockStyle.Bottom;
            hscroll.LargeViewProportion = 0.5F;
            hscroll.Location = new System.Drawing.Point(0, 324);
            hscroll.Name = "hscroll";
            hscroll.PreferredMaximum = 100F;
            hscroll.PreferredMinimum = 0F;
            hscroll.Size = new System.Drawing.Size(361, 20);
            hscroll.SmallChange = 10F;
            hscroll.TabIndex = 1;
            hscroll.Value = 0F;
            hscroll.Vertical = false;
            hscroll.ViewArea = 20F;
            hscroll.WheelShift = true;
            hscroll.WheelViewProportion = 0.000833F;
            //
            // GeneralEquation
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8.0F, 16.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = Sumo.Support.DataManipulation.SumoSettings.CommonColors.Col_Back;
            this.Controls.Add(hscroll);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "GeneralEquation";
            this.Size = new System.Drawing.Size(361, 344);
            this.Load += GeneralEquation_Load;
            this.DragDrop += GeneralEquation_DragDrop;
            this.DragEnter += GeneralEquation_DragEnter;
            this.DragOver += GeneralEquation_DragOver;
            this.DragLeave += GeneralEquation_DragLeave;
            this.Paint += GeneralEquation_Paint;
            this.MouseClick += GeneralEquation_MouseClick;
            this.MouseMove += GeneralEquation_MouseMove;
            this.Resize += GeneralEquation_Resize;
            cm.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Bundles one choice set with the four controls created for it in InitChoices. Dispose
        /// disposes all four controls.
        /// </summary>
        internal class GUIChoiceEntry : IDisposable
        {
            public GUIChoiceEntry(VariableChoices choices, Label label, ComboBox combobox, ComboBox combobox2, TextBox textbox)
            {
                Choices = choices;
                Label = label;
                ComboBox = combobox;
                ComboBox2 = combobox2;
                TextBox = textbox;
            }
            public VariableChoices Choices { get; set; }
            public Label Label { get; set; }
            public ComboBox ComboBox { get; set; }
            public ComboBox ComboBox2 { get; set; }
            public TextBox TextBox { get; set; }

            public void Dispose()
            {
                this.TextBox.Dispose();
                this.ComboBox.Dispose();
                this.ComboBox2.Dispose();
                this.Label.Dispose();
            }
        }

        /// <summary>
        /// Shown in other equations' busy mark menu text when this equation claims a mark.
        /// </summary>
        public string GetBlameName()
        {
            return _page.Title;
        }
    }
}
