/*
 * Wraps a SankeyContainer as an output tab. The chart fills the tab and uses the tab's scroll
 * bars, and engine updates and listener registration are passed straight through to it. Dropping a
 * single variable sets what the chart shows. The tab saves itself as a <sankeytab> element that
 * holds the chart's own XML, and Clone reuses this format to copy the tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Engine;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using Sumo.GUI.Charts;

namespace Sumo.GUI.Charts.SankeyCharts {
    class SankeyTab : OutputTab {
        private IContainer components;

        /// <summary>
        /// The chart is created and docked before the title is set; the Load handler zooms it to
        /// the plant view when the tab loads.
        /// </summary>
        public SankeyTab(BasicProject project) : base(project) {
            InitializeComponent();

            this.Chart = new SankeyContainer(project);
            this.Chart.Dock = DockStyle.Fill;
            this.Chart.Visible = true;
            this.Chart.SetScrollBars(this.hbar, this.vbar);
            this.Controls.Add(this.Chart);

            this.Text = LanguageSupport.Instance().Translate("@TR_MONITOR_LABEL_SANKEY_TITLE");
            this.ShowScrollbars = true;

            this.Load += new EventHandler(this.SankeyTab_Load);

        }

        private void SankeyTab_Load(object sender, EventArgs e) {
            this.Chart.ZoomToPlantView();
        }

        /// <summary>
        /// Accepts only a drag that carries VariableItemsArgs with exactly one variable.
        /// </summary>
        public override bool EnableDrop(DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))) {
                VariableItemsArgs vars = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                if (vars == null)
                    return false;
                return vars.Variables.Count == 1;
            }
            return false;
        }

        /// <summary>
        /// Sets the chart's symbol, unit and decimals from the dropped variable, then requests a
        /// refresh; the one-variable check is repeated here.
        /// </summary>
        public override void ExecuteDrop(DragEventArgs e) {
            if (e.Data.GetDataPresent(typeof(VariableItemsArgs))) {
                VariableItemsArgs vars = (VariableItemsArgs)e.Data.GetData(typeof(VariableItemsArgs));
                if (vars.Variables.Count == 1) {
                    this.Chart.SankeySymbol = vars.Variables[0].Symbol;
                    this.Chart.MUnit = vars.Variables[0].ReferredVariable.Unit;
                    this.Chart.Formatter.Decimals = vars.Variables[0].PreferredDecimals;
                    this.Chart.PleaseRefresh(true);
                }
            }
        }

        /// <summary>
        /// Copies the tab by a round trip through XML: this tab is written out, parsed and read
        /// into a new tab, which then gets this tab's identifier. Finally the new chart's
        /// Engine_SystemStateLoaded handler is called directly, with this tab as the sender.
        /// </summary>
        public override object Clone() {
            IStringBuilder sb = new StringBuilderWrap();
            SankeyTab output = new SankeyTab(this._project);
            int id = this.Identifier;

            this.ObjectXML(sb, "");
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(sb.ToString());

            // ObjectXML writes no declaration, so the first child node is the <sankeytab> element.
            output.FromXML(xml.ChildNodes[0]);
            output.Identifier = id;
            output.Chart.Engine_SystemStateLoaded(this, new StringEventArgs("sankeytab clone"));

            return output;
        }

        public override void UpdateFromEngine(ProtoEngine engine) {
            this.Chart.UpdateFromEngine(engine);
        }

        public override void RegisterListeners() {
            this.Chart.RegisterListeners();
        }

        public override void UnregisterListeners() {
            this.Chart.UnregisterListeners();
        }

        /// <summary>
        /// Refresh has to run on the UI thread; from any other thread it is marshalled with Invoke,
        /// which waits until it has finished.
        /// </summary>
        public override void Reset() {
            if (this.InvokeRequired) {
                this.Invoke((MethodInvoker)delegate {
                    this.Refresh();
                });
                return;
            }

            this.Refresh();
        }

        /// <summary>
        /// Writes name, id and the page colour as attributes, then nests the chart's XML inside
        /// using the same indent.
        /// </summary>
        public override void ObjectXML(IStringBuilder sbuilder, string tab) {
            sbuilder.Append(tab + "<sankeytab");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", this.Text);
            ProjectXmlHelper.AddXmlParam(sbuilder, "id", this.Identifier.ToString());
            ProjectXmlHelper.AddXmlParam(sbuilder, "color", DConv.ColorToHex3(this.ITCPage_Color));
            sbuilder.Append(">\n");
            
            this.Chart.ObjectXML(sbuilder, tab);
    
            sbuilder.Append(tab + "</sankeytab>\n");
        }

        /// <summary>
        /// The name attribute is required. A missing color gives white, and a missing id keeps the
        /// current Identifier. The chart reads its settings only when the element has exactly one
        /// child node, and it is given the project's plant.
        /// </summary>
        public override void FromXML(XmlNode node) {
            this.Text = node.Attributes["name"].Value;
            this.ITCPage_Color = DConv.HexToColor(ProjectXmlHelper.ReadParamString(node, "color", "FFFFFF"));
            this.Identifier = ProjectXmlHelper.ReadParamInt(node, "id", this.Identifier);

            if (node.ChildNodes.Count == 1) {
                XmlNode child = node.ChildNodes[0];
                this.Chart.FromXML(child, this._project.Plant);
            }

        }

        /// <summary>
        /// Requests a refresh, with argument false, only when the chart is visible and flagged for
        /// redraw.
        /// </summary>
        public override void StopUpdate() {
            if (this.Chart.Redraw && this.Chart.Visible)
                this.Chart.PleaseRefresh(false);
        }

        public override void StartUpdate() { }

        public override void CheckArrays(ProtoEngine engine) { }
        public SankeyContainer Chart {
            get;
            set;
        }

        /// <summary>
        /// Always false for this tab type.
        /// </summary>
        public override bool IsRegistered {
            get { return false; }
        }

        public override Image ITCPage_Icon {
            get {
                return ImageCache.Sankey;
            }
        }


        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
    }
}
