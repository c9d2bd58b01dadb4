/*
 * Describes a flow dependence: a Calculated unit on the left, a translated linking phrase, and a
 * Base port on the right, each held by its own EqDropArea. The element produces no code and
 * reports no unit; its validity, energy need, parameters, dependency removal, hit testing and XML
 * are gathered from the two areas. Its width depends on the phrase width that only Paint measures,
 * so sizing is complete only after a paint.
 */
using System.Xml;
using System.Collections.Generic;
using System.Drawing;
using Sumo.SumoExport;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqFlowDependence : IEqElement
    {
        Sumo.Logic.Projects.V1.BasicProject _project;
        GeneralEquation _tab;
        /// <summary>
        /// Width of the linking phrase from the last Paint; zero before the first paint.
        /// </summary>
        private float _textwidth;

        private const int innermargin = 20;

        public IEqElement Parent { get; set; }
        public EqDropArea Calculated { get; set; }
        public EqDropArea Base { get; set; }
        public GeneralEquation Tab { get { return _tab; } }
        public string Name { get; set; }

        #region Constructor
        public EqFlowDependence(GeneralEquation tab, IEqElement parent)
        {
            this.Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "FlowDependence";

            Base = new EqDropArea(tab, parent);
            Base.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_BASE";
            Base.Name = "Base";
            Calculated = new EqDropArea(tab, parent);
            Calculated.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CALCULATED";
            Calculated.Name = "Calculated";
            // Calculated accepts only units and Base only ports.
            Calculated.AllowUnit = true;
            Calculated.AllowPort = false;
            Base.AllowPort = true;
            Base.AllowUnit = false;
        }
        #endregion

        #region IEqElement methods

        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // Always empty, as is GetMeasurementUnit below, so this element contributes no code
            // text and no unit.
            return "";
        }

        public System.Drawing.SizeF GetElementSize()
        {
            float height = 220;
            // Height is fixed at 220; width is both areas plus 40 plus the phrase. Example: two
            // empty areas and a 60-pixel phrase give 220 + 220 + 40 + 60 = 540.
            return new System.Drawing.SizeF(0 + Calculated.GetElementSize().Width + Base.GetElementSize().Width + 40 + _textwidth, height);
        }

        public string GetMeasurementUnit()
        {
            return "";
        }

        public int GetParameterCount()
        {
            return 2;
        }

        //IEqElement
        public bool IsWorking()
        {
            // Both areas need a working target, while energy is needed if either area needs it.
            return Calculated.IsWorking() && Base.IsWorking();
        }

        //IEqElement
        public bool RequiresEnergy()
        {
            return Calculated.RequiresEnergy() || Base.RequiresEnergy();
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            float myleft = left;

            var size1 = Calculated.GetElementSize();
            Calculated.Paint(gr, myleft, cy);
            myleft += size1.Width + innermargin;

            // The phrase is translated on every paint and centred vertically on cy.
            var text = LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_FLOWDEPENDECETEXT");
            var size = gr.MeasureString(text, _tab.TitleFont);
            gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, myleft, cy - size.Height * .5f);
            // Stored for GetElementSize, which has no Graphics to measure with.
            _textwidth = size.Width;
            myleft += _textwidth + innermargin;
            Base.Paint(gr, myleft, cy);
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            Calculated.RegisterDropAreas(equation);
            Base.RegisterDropAreas(equation);
        }

        public void RemoveDependents(object o, List<ICommand> lst)
        {
            // Commands for Base are queued before those for Calculated.
            Base.RemoveDependents(o, lst);
            Calculated.RemoveDependents(o, lst);
        }

        public bool IsDependent(object o)
        {
            return false;
        }

        public void SetParameters(params string[] args)
        {
            // Needs two entries: args[0] for Calculated and args[1] for Base; GetParameter maps
            // index 0 to Calculated and any other index to Base.
            Calculated.SetParameters(new string[] { args[0] });
            Base.SetParameters(new string[] { args[1] });
        }

        public string GetParameter(int index)
        {
            if (index == 0)
                return Calculated.GetParameter(0);
            else
                return Base.GetParameter(0);
        }

        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        public void DropReset()
        {
        }

        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            // Base is tested for hits before Calculated.
            IEqElement ret = Base.GetLeafElementAtPosition(x, y);
            if (ret == null)
                ret = Calculated.GetLeafElementAtPosition(x, y);
            return ret;
        }

        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqflowdependence");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");

            Calculated.ObjectXml(sbuilder, tab + "  ");
            Base.ObjectXml(sbuilder, tab + "  ");

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqflowdependence");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Positions 0 and 1 match the Calculated-then-Base order written by ObjectXml.
            Calculated.FromXml(node.ChildNodes[0], tab);
            Base.FromXml(node.ChildNodes[1], tab);
        }
        #endregion
    }
}
