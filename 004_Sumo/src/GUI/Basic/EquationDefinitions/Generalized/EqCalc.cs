/*
 * Defines the root element of a Calculation equation. It holds a "Calculated" drop area that
 * accepts units only and is left with no variable, and a CV drop area that accepts units or ports.
 * The CV area counts only when the controller unit carries a true "HasCV" attribute, and that
 * check gates working state, energy, drop registration and painting. Painting lays out
 * "Calculated(CV)" or "Calculated(TIME)" from left to right. The element serialises as an eqcalc
 * tag with CV and then Controller as children, and reads them back by position. When removing
 * dependents hits the controller, the tab and its unit are queued for deletion too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Sumo.Support.DataManipulation;
using Sumo.SumoExport;
using System.Drawing;
using Sumo.Support.Conversion;
using Sumo.Logic.Projects.V1;
using Sumo.Logic.Plants;
using Sumo.Logic.Plants.Commands;
using Sumo.Logic;
using ProcessCodeReader;
using Sumo.GUI.Panels.PlantWide.Commands;
using Sumo.Support.Undomanager;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized{
    class EqCalc : IEqElement {
        private BasicProject _project;
        private GeneralEquation _tab;

        #region IEqElement Members

        public IEqElement Parent
        {
            get;
            set;
        }

        public EqDropArea CV {
            get;
            set;
        }

        public EqDropArea Controller {
            get;
            set;
        }

        /// <summary>
        /// Gap in pixels between painted parts. The size calculation allows three of them.
        /// </summary>
        private const int innermargin = 20;

        #endregion

        #region IEqQuantifiableRole Members


        public GeneralEquation Tab
        {
            get { return _tab; }
        }

        #endregion

        #region IEqNameMember Members

        public string Name
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// The Controller is left at NoVariable. CalcScheme sets it to "CV" only briefly to read a
        /// symbol.
        /// </summary>
        public EqCalc(GeneralEquation tab, IEqElement parent) {
            Parent = parent;

            _project = tab.Project;
            _tab = tab;
            Name = "Calc";
            CV = new EqDropArea(tab, this);
            CV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CV";
            CV.Name = "CV";

            CV.AllowPort = true;
            CV.AllowUnit = true;

            Controller = new EqDropArea(tab, this);
            Controller.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CONTROLLER";
            Controller.Name = "Calculated";
            Controller.AllowUnit = true;
            Controller.AllowPort = false;
            Controller.SetParameters(Constants.Equations.NoVariable);
        }

        /// <summary>
        /// Produces no code itself. Plant-wide code for this element comes from the scheme's
        /// ExtraEquations action.
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {

            return "";
        }

        /// <summary>
        /// Width is CV width plus Controller width plus three margins, even when CV is not painted.
        /// For example, 100 and 80 give 100 + 80 + 60 = 240. The height is fixed at 220.
        /// </summary>
        public SizeF GetElementSize()
        {
            //Japanese variables look wrong otherwise.
            float lineheight = 220.0f;
            return new SizeF(0.0f + CV.GetElementSize().Width + Controller.GetElementSize().Width + innermargin * 3,
                 lineheight);
        }

        public string GetMeasurementUnit()
        {
            return "";
        }

        /// <summary>
        /// One parameter, the CV's, matching GetParameter.
        /// </summary>
        public int GetParameterCount()
        {
            return 1;
        }

        /// <summary>
        /// The CV is checked only when present. The Controller must always be working.
        /// </summary>
        public bool IsWorking()
        {
            return (!IsCVPresent() || CV.IsWorking()) && Controller.IsWorking();
        }

        /// <summary>
        /// Needs energy only when a CV is present and the CV itself needs energy.
        /// </summary>
        public bool RequiresEnergy()
        {
            // energy if CV present
            return IsCVPresent() && CV.RequiresEnergy();
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
            
        }

        /// <summary>
        /// x advances by each part's width plus a margin. Parentheses and "(TIME)" are drawn in
        /// TitleFont, centred vertically on cy.
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            float x = left;
            
            SizeF size = Controller.GetElementSize();
            Controller.Paint(gr, x, cy);
            x += size.Width + innermargin;
            
            if (IsCVPresent())
            {
                string str = "(";
                size = gr.MeasureString(str, Tab.TitleFont);
                gr.DrawString(str, Tab.TitleFont, SumoSettings.CommonColors.Br_Black, x, cy - size.Height * 0.5f);
                x += size.Width + innermargin;

                size = CV.GetElementSize();
                CV.Paint(gr, x, cy);
                x += size.Width + innermargin;

                str = ")";
                size = gr.MeasureString(str, Tab.TitleFont);
                gr.DrawString(str, Tab.TitleFont, SumoSettings.CommonColors.Br_Black, x, cy - size.Height * 0.5f);
            }
            else
            {
                const string TIME = "(TIME)";
                SizeF size1 = gr.MeasureString(TIME, Tab.TitleFont);
                gr.DrawString(TIME, Tab.TitleFont, SumoSettings.CommonColors.Br_Black, x, cy - size1.Height * 0.5f);
            }

        }

        /// <summary>
        /// False when any link from Controller to unit is missing. Otherwise the unit must carry a
        /// "HasCV" attribute whose value is true.
        /// </summary>
        public bool IsCVPresent()
        {
            if (Controller == null || Controller.Target == null ||
              Controller.Target.Unit == null) return false;
            return Controller.Target.Unit.Attributes.PULevelAttributes.ContainsKey("HasCV") &&
                Controller.Target.Unit.Attributes.PULevelAttributes["HasCV"].Value;
        }

        /// <summary>
        /// The CV drop area is registered only while a CV is present. The Controller is always
        /// registered.
        /// </summary>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            if (IsCVPresent())
            {
                CV.RegisterDropAreas(equation);
            }
            Controller.RegisterDropAreas(equation);
        }

        /// <summary>
        /// Comparing lst.Count before and after shows whether the controller queued anything for o.
        /// If it did, the tab deletion and the removal of the controller's unit are appended. That
        /// unit is read before the controller's own removal runs.
        /// </summary>
        public void RemoveDependents(object o, List<ICommand> lst)
        {
            CV.RemoveDependents(o, lst);
            int idx = lst.Count;
            ProcUnit u = Controller.Target == null ? null : Controller.Target.Unit;
            Controller.RemoveDependents(o, lst);
            if (idx != lst.Count)
            {
                // Remove the unit and the tab!!
                lst.Add(new DeletePlantwideTabCommand(_tab.Project, _tab.Project.Environment.PlantWide, _tab.Parent as GeneralEquationTab));
                lst.Add(new RemoveUnitCommand(_tab.Project, _tab.Project.Plant, u));
            }
        }

        public bool IsDependent(object o)
        {
            return false; // We don't have direct connections to units / ports
        }

        #region IEqQuantifiableRole members

        /// <summary>
        /// Only args[0] is used, and it goes to the CV, so at least one argument is required and
        /// the Controller is untouched.
        /// </summary>
        public void SetParameters(params string[] args)
        {
            CV.SetParameters(args[0]);
        }

        /// <summary>
        /// The index is ignored. The CV's first parameter is always returned.
        /// </summary>
        public string GetParameter(int index)
        {
            return CV.GetParameter(0);
        }

        #endregion

        #region IEqLoadStore Members

        public bool WillAcceptDrop(object o)
        {
            return false;
        }

        public void DropReset()
        {
        }

        /// <summary>
        /// The CV gets the first chance at a hit, and the Controller is asked only if the CV finds
        /// none.
        /// </summary>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            IEqElement el = CV.GetLeafElementAtPosition(x, y);
            if (el == null)
                el = Controller.GetLeafElementAtPosition(x, y);
            return el;
        }
        #endregion

        #region IEqLoadStore Members


        /// <summary>
        /// CV is written before Controller, and FromXml depends on that order.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqcalc");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");
            CV.ObjectXml(sbuilder, tab + "  ");
            Controller.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqcalc");
        }

        /// <summary>
        /// Children are read by position, 0 for CV and 1 for Controller, so the order must match
        /// ObjectXml. A missing child makes ChildNodes return null at that index.
        /// </summary>
        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            CV.FromXml(node.ChildNodes[0], tab);
            Controller.FromXml(node.ChildNodes[1], tab);
        }

        #endregion
    }
}
