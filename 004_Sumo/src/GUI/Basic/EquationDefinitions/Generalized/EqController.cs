/*
 * Models a controller equation that sets an MV area (or, when HasMV is false, the page title)
 * equal to a Controller area applied to an optional CV area. The three EqDropArea children hold
 * the actual targets; this class only combines their layout, validity, unit, parameters,
 * dependency removal and XML. Whether CV is shown and counted is decided at run time by
 * IsCVPresent, which reads a HasCV attribute from the unit targeted by the Controller area. Paint
 * measures the equals text that GetElementSize uses, so sizes are complete only after a paint.
 */
using System.Xml;
using System.Collections.Generic;
using System;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.SumoExport;
using Sumo.Logic.Plants.Commands;
using Sumo.GUI.Panels.PlantWide.Commands;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqController : IEqElement
    {
        private Sumo.Logic.Projects.V1.BasicProject _project;
        private GeneralEquation _tab;
        /// <summary>
        /// Width of the equals text measured by the last Paint; zero until the first paint.
        /// </summary>
        private float _textwidth;
        private const int innermargin = 20;
        public IEqElement Parent { get; set; }
        public bool HasMV { get; set; } = true;
        public EqDropArea MV { get; set; }
        public EqDropArea CV { get; set; }
        public EqDropArea Controller { get; set; }
        public GeneralEquation Tab { get { return _tab; } }
        public string Name { get; set; }


        #region Constructor
        public EqController(GeneralEquation tab, IEqElement parent)
        {
            this.Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "Controller";

            // CV may take a port or a unit, while MV and Controller below accept units only.
            CV = new EqDropArea(tab, this);
            CV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CV";
            CV.Name = "CV";
            CV.AllowPort = true;
            CV.AllowUnit = true;

            MV = new EqDropArea(tab, this);
            MV.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_MV";
            MV.Name = "MV";
            MV.AllowPort = false;
            MV.AllowUnit = true;

            Controller = new EqDropArea(tab, this);
            Controller.TextEntry = "@TR_PLANTWIDE_GENERALEQUATION_CONTROLLER";
            Controller.Name = "Calculated";
            Controller.AllowUnit = true;
            Controller.AllowPort = false;
            // The Controller's parameter is fixed to "MV" here; SetParameters forwards only to MV
            // and CV and never changes it.
            Controller.SetParameters(new string[] { "MV" });
        }
        #endregion

        #region IEqElement methods

        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            return "";
        }

        public SizeF GetElementSize()
        {
            float height = 220;
            // Width adds all three areas whether or not MV or CV is drawn, plus 120 and three text
            // widths; height is fixed at 220. Example: three empty areas (220 each) and a text
            // width of 10 give 660 + 120 + 30 = 810.
            return new System.Drawing.SizeF(0 + MV.GetElementSize().Width + CV.GetElementSize().Width + Controller.GetElementSize().Width + 120 + 3 * _textwidth, height);
        }

        public string GetMeasurementUnit()
        {
            // The unit comes from MV alone and is empty while MV has no working target.
            if (MV.IsWorking())
                return MV.GetMeasurementUnit();
            return "";
        }

        public int GetParameterCount()
        {
            return 2;
        }

        //IEqElement
        public bool IsWorking()
        {
            // MV must work, CV must work only while IsCVPresent is true, and then the Controller
            // area decides; a non-working MV always gives false.
            if (MV.IsWorking())
                if (!IsCVPresent() || CV.IsWorking())
                    return Controller.IsWorking();
            return false;
        }

        //IEqElement
        public bool RequiresEnergy()
        {
            // CV counts only while present; the Controller area is not consulted.
            return (MV.RequiresEnergy() || (IsCVPresent() && CV.RequiresEnergy()));
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            float myleft = left;
            string text = "=";

            if (HasMV)
            {
                SizeF size1 = MV.GetElementSize();
                MV.Paint(gr, myleft, cy);
                myleft += size1.Width + innermargin;
            }
            else
            {
                // Without an MV the page title stands on the left, e.g. a page titled Flow shows
                // "Flow =".
                string name = _tab.Page.Title;
                text = name + " =";
            }

            // Each text is centred on cy by raising it half its measured height, the same offset
            // used for the brackets below.
            var size = gr.MeasureString(text, _tab.TitleFont);
            gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, myleft, cy - size.Height * .5f);
            _textwidth = size.Width;
            myleft += _textwidth + innermargin;

            size = Controller.GetElementSize();
            Controller.Paint(gr, myleft, cy);
            myleft += size.Width + innermargin;
            if (IsCVPresent())
            {
                text = "(";
                size = gr.MeasureString(text, _tab.TitleFont);
                gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, myleft, cy - size.Height * .5f);
                myleft += size.Width + innermargin;

                size = CV.GetElementSize();
                CV.Paint(gr, myleft, cy);
                myleft += size.Width + innermargin;

                text = ")";
                size = gr.MeasureString(text, _tab.TitleFont);
                gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, myleft, cy - size.Height * .5f);
            }
            else
            {
                // With no CV present, the literal "(TIME)" takes the place of the bracketed CV
                // area.
                text = "(TIME)";
                size = gr.MeasureString(text, _tab.TitleFont);
                gr.DrawString(text, _tab.TitleFont, SumoSettings.CommonColors.Br_Black, myleft, cy - size.Height * .5f);
            }
        }

        public bool IsCVPresent()
        {
            // No Controller target, or a target without a Unit, means no CV; otherwise the unit's
            // HasCV attribute must both exist and be true.
            if (Controller == null || Controller.Target == null || Controller.Target.Unit == null)
                return false;

            var cvPresent = Controller.Target.Unit.Attributes.PULevelAttributes.ContainsKey("HasCV") &&
                   Controller.Target.Unit.Attributes.PULevelAttributes["HasCV"].Value;
            return cvPresent;
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            // Only areas that Paint currently draws are registered, matching its HasMV and
            // IsCVPresent checks.
            if (HasMV)
                MV.RegisterDropAreas(equation);
            if (IsCVPresent())
                CV.RegisterDropAreas(equation);
            Controller.RegisterDropAreas(equation);
        }

        public void RemoveDependents(object o, List<ICommand> lst)
        {
            MV.RemoveDependents(o, lst);
            CV.RemoveDependents(o, lst);
            // Controller commands go to a separate list so their presence can be tested before
            // merging.
            List<ICommand> lst2 = new List<ICommand>();
            // The unit is captured before the Controller's commands are built, so the removal
            // below names the unit targeted now.
            var origunit = Controller.Target == null ? null : Controller.Target.Unit;
            Controller.RemoveDependents(o, lst2);
            if (lst2.Count != 0)
            {
                // If the Controller target depends on o, deleting the whole tab and removing the
                // unit are queued ahead of the Controller's own commands.
                lst.Add(new DeletePlantwideTabCommand(_tab.Project, _tab.Project.Environment.PlantWide, (_tab.Parent as GeneralEquationTab)));
                lst.Add(new RemoveUnitCommand(_tab.Project, _tab.Project.Plant, origunit));
                lst.AddRange(lst2);
            }
        }

        public bool IsDependent(object o)
        {
            return false;
        }

        public void SetParameters(params string[] args)
        {
            // Needs at least two entries: args[0] goes to MV and args[1] to CV; GetParameter maps
            // index 0 to MV and every other index to CV.
            MV.SetParameters(new string[] { args[0] });
            CV.SetParameters(new string[] { args[1] });
        }

        public string GetParameter(int index)
        {
            if (index == 0)
                return MV.GetParameter(0);
            else
                return CV.GetParameter(0);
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
            // Hit testing tries MV, then CV, then Controller, and returns the first non-null leaf.
            IEqElement ret = MV.GetLeafElementAtPosition(x, y);
            if (ret == null)
                ret = CV.GetLeafElementAtPosition(x, y);
            if (ret == null)
                ret = Controller.GetLeafElementAtPosition(x, y);
            return ret;
        }

        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqcontroller");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");

            MV.ObjectXml(sbuilder, tab + "  ");
            CV.ObjectXml(sbuilder, tab + "  ");
            Controller.ObjectXml(sbuilder, tab + "  ");

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqcontroller");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            // Positions 0, 1 and 2 hold MV, CV and Controller in the order ObjectXml writes them;
            // the Controller is read first.
            Controller.FromXml(node.ChildNodes[2], tab);
            MV.FromXml(node.ChildNodes[0], tab);
            CV.FromXml(node.ChildNodes[1], tab);
        }

        #endregion
    }
}
