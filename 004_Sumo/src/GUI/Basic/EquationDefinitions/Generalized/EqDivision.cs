/*
 * Represents a fraction whose Upper and Lower operands are any IEqElement, delegating nearly every
 * operation to both in turn. Code comes out as a parenthesised quotient, the measurement unit by
 * dividing the two units with UnitCalculator, and the drawing as the two operands stacked around a
 * horizontal bar. Upper and Lower are not created by the constructor, so they must be assigned
 * before any other member is used.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.SumoExport;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqDivision : IEqElement
    {
        GeneralEquation _tab;

        public IEqElement Parent { get; set; }
        public IEqElement Upper { get; set; }
        public IEqElement Lower { get; set; }
        public GeneralEquation Tab { get { return _tab; } }
        public string Name { get; set; }

        #region Constructors
        public EqDivision(GeneralEquation tab, IEqElement parent)
        {
            _tab = tab;
            this.Parent = parent;
            Name = "Division";
        }
        #endregion

        #region IEqElement
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            // Example: operands giving "a" and "b" yield "(a/b)"; the brackets keep the quotient
            // grouped when it is nested in larger code.
            return string.Format("({0}/{1})", Upper.GetElementCode(ignoreMarks, paramns), Lower.GetElementCode(ignoreMarks, paramns));
        }

        public SizeF GetElementSize()
        {
            var upperSize = Upper.GetElementSize();
            var lowerSize = Lower.GetElementSize();
            // Width is the wider operand plus 40 and height both heights plus 40. Example: a
            // 220x220 upper over a 100x220 lower gives 260 x 480.
            return new System.Drawing.SizeF((upperSize.Width > lowerSize.Width ? upperSize.Width : lowerSize.Width) + 40, upperSize.Height + lowerSize.Height + 40);
        }

        public string GetMeasurementUnit()
        {
            var upperUnit = Upper.GetMeasurementUnit();
            var lowerUnit = Lower.GetMeasurementUnit();
            UnitCalculator upperCalc = new UnitCalculator(upperUnit);
            UnitCalculator lowerCalc = new UnitCalculator(lowerUnit);
            // Divide changes upperCalc, whose text then holds the combined unit.
            upperCalc.Divide(lowerCalc);

            return upperCalc.ToString();
        }

        public int GetParameterCount()
        {
            return 2;
        }

        public string GetParameter(int index)
        {
            if (index == 0)
                return Upper.GetParameter(0);
            else
                return Lower.GetParameter(1);
        }

        public void RemoveDependents(object o, List<ICommand> lst)
        {
            Upper.RemoveDependents(o, lst);
            Lower.RemoveDependents(o, lst);
        }

        public bool IsDependent(object o)
        {
            return false;
        }

        //IEqElement
        public bool IsWorking()
        {
            // Both operands must work, while energy below is needed if either operand needs it.
            return Upper.IsWorking() && Lower.IsWorking();
        }

        //IEqElement
        public bool RequiresEnergy()
        {
            return Upper.RequiresEnergy() || Lower.RequiresEnergy();
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            var upperSize = Upper.GetElementSize();
            var lowerSize = Lower.GetElementSize();
            var len = upperSize.Width > lowerSize.Width ? upperSize.Width : lowerSize.Width;
            // The bar runs at cy across the wider operand with a 20-pixel margin on each side.
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division, left, cy, left + len + 40, cy);
            // Each operand is centred half its height plus 20 away from the bar. Example: an empty
            // 220-high drop area above is centred at cy - 130, so its box ends 20 pixels above the
            // bar.
            Upper.Paint(gr, left + 20, cy - upperSize.Height / 2 - 20);
            Lower.Paint(gr, left + 20, cy + lowerSize.Height / 2 + 20);
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            Upper.RegisterDropAreas(equation);
            Lower.RegisterDropAreas(equation);
        }

        public void SetParameters(params string[] args)
        {
            Upper.SetParameters(new string[] { args[0] });
            Lower.SetParameters(new string[] { args[1] });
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
            IEqElement ret = Upper.GetLeafElementAtPosition(x, y);
            // Upper takes precedence when both operands could report a hit.
            if (ret != null)
                return ret;
            ret = Lower.GetLeafElementAtPosition(x, y);
            return ret;
        }

        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqdivision");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            sbuilder.Append(">\n");

            // Each operand is wrapped in its own upper or lower tag, indented two further levels.
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.StartXmlTag(sbuilder, "upper");
            sbuilder.Append(">\n");
            Upper.ObjectXml(sbuilder, tab + "    ");
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.CloseXmlTag(sbuilder, "upper");

            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.StartXmlTag(sbuilder, "lower");
            sbuilder.Append(">\n");
            Lower.ObjectXml(sbuilder, tab + "    ");
            sbuilder.Append(tab + "  ");
            ProjectXmlHelper.CloseXmlTag(sbuilder, "lower");

            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqdivision");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);

            foreach (XmlNode subnode in node.ChildNodes)
            {
                // Operands are matched by tag name rather than position, each read from the first
                // child of its tag.
                switch (subnode.Name)
                {
                    case "upper":
                        Upper.FromXml(subnode.ChildNodes[0], tab);
                        break;
                    case "lower":
                        Lower.FromXml(subnode.ChildNodes[0], tab);
                        break;
                    default:
                        // Any other child node stops loading with an exception.
                        throw new InvalidOperationException("Unexpected node in division: " + subnode.Name);
                }
            }
        }

        #endregion
    }
}
