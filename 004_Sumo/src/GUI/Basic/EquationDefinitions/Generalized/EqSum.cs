/*
 * Models one sum term of a general equation: an ordered list of child elements whose generated
 * code is joined with "+", drawn left to right with plus signs between them and a drop zone at the
 * end. Drag-and-drop and dependency removal never edit _elements directly. Instead they build a
 * new list and append a ModifyEqSumCommand, together with the old list, to the caller's command
 * list. A single parameter string is shared by every child, and each element added by a drop or by
 * loading gets it. Paint stores the drop rectangle that RegisterDropAreas later registers, so
 * painting has to happen first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqSum : IEqElement
    {
        List<IEqElement> _elements = new List<IEqElement>();
        bool _allowEmpty;
        bool _active;
        bool _allowPorts;
        bool _allowUnits;
        string _name;
        IEqElement _parent;
        BasicProject _project;
        /// <summary>
        /// Zero-sized until the first Paint call. After that it holds the rectangle that
        /// RegisterDropAreas hands to the equation.
        /// </summary>
        Rectangle _droparea = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Parameter name shared by all children. It stays empty until SetParameters or FromXml
        /// sets it, and new children from drops get it.
        /// </summary>
        string _param = "";
        GeneralEquation _tab;
        /// <summary>
        /// Horizontal gap on each side of a plus sign, so each plus sign takes 2 * innermargin = 40
        /// units of width.
        /// </summary>
        const int innermargin = 20;
        /// <summary>
        /// Result of the last WillAcceptDrop call. It picks the active or inactive drop-zone pen
        /// and brush in Paint, and DropReset sets it back to true.
        /// </summary>
        bool _activedrop = true;

        /// <summary>
        /// By default a sum must not be empty, is active, and accepts both units and ports.
        /// </summary>
        public EqSum(GeneralEquation tab, IEqElement parent)
        {
            _parent = parent;
            _project = tab.Project;
            _tab = tab;
            _allowEmpty = false;
            _active = true;
            _allowPorts = true;
            _allowUnits = true;
            _name = "Sum";
        }

        public bool AllowEmpty
        {
            get
            {
                return _allowEmpty;
            }
            set
            {
                _allowEmpty = value;
            }
        }

        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
            }
        }

        public bool AllowPorts
        {
            get
            {
                return _allowPorts;
            }
            set
            {
                _allowPorts = value;
            }
        }

        public bool AllowUnits
        {
            get
            {
                return _allowUnits;
            }
            set
            {
                _allowUnits = value;
            }
        }

        public List<IEqElement> Elements
        {
            get
            {
                return _elements;
            }
        }

        public IEqElement Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public GeneralEquation Tab
        {
            get
            {
                return _tab;
            }
        }

        /// <summary>
        /// Children whose code is empty are skipped. Each kept child is prefixed with "+" and the
        /// first "+" is then cut off. For example, children yielding "a", "" and "b" give "+a+b"
        /// and so "(a+b)". With no children, or when every child yields empty code, the result is
        /// "0".
        /// </summary>
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            StringBuilder sb = new StringBuilder();
            if (_elements.Count == 0)
                return "0";
            foreach (IEqElement el in _elements)
            {
                if (String.IsNullOrEmpty(el.GetElementCode(ignoreMarks, paramns)))
                    continue;
                sb.Append("+");
                sb.Append(el.GetElementCode(ignoreMarks, paramns));
            }
            string s = sb.ToString();
            if (String.IsNullOrEmpty(s))
                return "0";
            return string.Format("({0})", s.Substring(1));
        }

        /// <summary>
        /// Height is at least 80. When active, 260 is reserved for the drop zone and its gap. Each
        /// child adds its width plus 40, and one trailing 40 is then removed. Example: active with
        /// two children 100 wide gives 260 + 140 + 140 - 40 = 500, which matches Paint's final x of
        /// 280 plus the 220-wide drop zone.
        /// </summary>
        public SizeF GetElementSize()
        {
            float maxheight = 80;
            float cwidth = Active ? 260 : 0;
            foreach (IEqElement el in _elements)
            {
                SizeF sz = el.GetElementSize();
                if (sz.Height > maxheight)
                    maxheight = sz.Height;
                cwidth += sz.Width + 2 * innermargin;
            }
            // Keeps an inactive, empty sum at width 0 instead of going negative.
            if (cwidth >= 2 * innermargin)
                cwidth -= 2 * innermargin;
            return new SizeF(cwidth, maxheight);
        }

        /// <summary>
        /// Takes the measurement unit from the first working child only, or returns "" if none
        /// works. Other children's units are not compared here.
        /// </summary>
        public string GetMeasurementUnit()
        {
            foreach (IEqElement el in _elements)
            {
                if (el.IsWorking())
                    return el.GetMeasurementUnit();
            }
            return "";
        }

        public int GetParameterCount()
        {
            return 1;
        }

        /// <summary>
        /// An empty list fails unless AllowEmpty is set. Otherwise every child must be working.
        /// </summary>
        public bool IsWorking()
        {
            if (!_allowEmpty && _elements.Count == 0)
                return false;
            foreach (IEqElement el in _elements)
            {
                if (!el.IsWorking())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True as soon as any child needs energy.
        /// </summary>
        public bool RequiresEnergy()
        {
            if (_elements.Count == 0)
                return false;
            foreach (IEqElement el in _elements)
            {
                if (el.RequiresEnergy())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks every child whether it depends on o. For unit/port children this covers the
        /// referenced unit, its connector, or the element itself.
        /// </summary>
        bool Contains(object o)
        {
            foreach (IEqElement el in _elements)
            {
                if (el.IsDependent(o))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from a copy of the current children and appends one EqUnitOrPort per new dropped
        /// unit or connector. Each new element gets the shared parameter, and every mark registered
        /// on the tab is told about it, which may add its own commands to lst.
        /// </summary>
        public void ObjectDropped(object o, List<SumoExport.ICommand> lst)
        {
            DropDrawingboardObjectArgs args = o as DropDrawingboardObjectArgs;
            List<IEqElement> result = new List<IEqElement>();
            result.AddRange(_elements);
            if (args != null)
            {
                foreach (ProcUnit p in args.ProcUnits)
                {
                    // Skips a unit already referenced, one whose display port is already
                    // referenced, or, when units are not allowed, a single-connector unit whose
                    // only connector is referenced. These are the same rules WillAcceptDrop_inner
                    // uses to decide acceptance.
                    if (Contains(p))
                        continue;
                    if (p.DisplayPort != null && Contains(p.DisplayPort))
                        continue;
                    if (!_allowUnits && p.Connectors.Count == 1 && Contains(p.Connectors[0]))
                        continue;
                    Connector con = p.DisplayPort;
                    // When whole units are not allowed, a unit with exactly one connector is taken
                    // as that connector, even if it has a display port. Otherwise the display port
                    // is used when present, and failing that the unit itself.
                    if (!_allowUnits && p.Connectors.Count == 1)
                        con = p.Connectors[0];
                    EqUnitOrPort el = con != null ? new EqUnitOrPort(con, this, _tab) : new EqUnitOrPort(p, this, _tab);
                    el.SetParameters(new string[]{_param});
                    result.Add(el);
                    foreach (IEqMark mark in _tab.Marks.Keys)
                    {
                        mark.UnitOrPortAddedToEq(el, lst);
                    }
                }
                foreach (Connector con in args.Connectors)
                {
                    if (Contains(con))
                        continue;
                    EqUnitOrPort el = new EqUnitOrPort(con, this, _tab);
                    el.SetParameters(new string[] { _param });
                    result.Add(el);
                    foreach (IEqMark mark in _tab.Marks.Keys)
                    {
                        mark.UnitOrPortAddedToEq(el, lst);
                    }
                }
            }
            // The result only grows, so a changed count means something was added. The command
            // receives both the new list and the old one.
            if (result.Count != _elements.Count)
            {
                lst.Add(new ModifyEqSumCommand(_project, this, result, _elements));
                return;
            }
        }

        /// <summary>
        /// Draws a 20 by 20 plus sign centered on (cx, cy).
        /// </summary>
        private void Paint_Plus(Graphics gr, float cx, float cy)
        {
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division, cx - 10, cy, cx + 10, cy);
            gr.DrawLine(SumoSettings.EquationColors.Pen_Division, cx, cy - 10, cx, cy + 10);
        }

        /// <summary>
        /// Walks children left to right. Each child is drawn, then a gap, a plus sign and another
        /// gap. The 220 by 80 drop zone follows, centered vertically on cy.
        /// </summary>
        public void Paint(Graphics gr, float left, float cy)
        {
            float cx = left;
            foreach (IEqElement el in _elements)
            {
                SizeF sz = el.GetElementSize();
                el.Paint(gr, cx, cy);
                cx += innermargin + sz.Width;
                Paint_Plus(gr, cx, cy);
                cx += innermargin;
            }
            // Stored for RegisterDropAreas, so the drop area follows the latest layout.
            _droparea = new Rectangle((int)cx, (int)cy - 40, 220, 80);
            gr.DrawRectangle(_activedrop ? SumoSettings.EquationColors.Pen_DropZone : SumoSettings.EquationColors.Pen_InactiveDropZone, _droparea);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            string droptext = "";
            // When neither units nor ports are allowed, the method returns after drawing the
            // rectangle and no hint text is drawn.
            if (_allowUnits && _allowPorts)
                droptext = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNITORPORT";
            else if (_allowUnits)
                droptext = "@TR_PLANTWIDE_GENERALEQUATION_DRAGUNIT";
            else if (_allowPorts)
                droptext = "@TR_PLANTWIDE_GENERALEQUATION_DRAGPORT";
            else
                return;
            gr.DrawString(LanguageSupport.Instance().Translate(droptext), SystemFonts.DefaultFont, 
                _activedrop ? SumoSettings.EquationColors.Br_DropZoneText : SumoSettings.EquationColors.Br_InactiveDropZoneText, 
                    _droparea, sf);
        }

        /// <summary>
        /// Inactive sums register no drop area, which matches WillAcceptDrop_inner rejecting
        /// everything when inactive.
        /// </summary>
        public void RegisterDropAreas(GeneralEquation equation)
        {
            if (_active)
                equation.RegisterDropArea(this, _droparea);
        }

        /// <summary>
        /// Children that depend on o are left out of the new list and asked to queue their own
        /// cleanup commands. A ModifyEqSumCommand is appended only when at least one child was
        /// removed.
        /// </summary>
        public void RemoveDependents(object o, List<SumoExport.ICommand> lst)
        {
            List<IEqElement> result = new List<IEqElement>();
            foreach (IEqElement el in _elements)
            {
                if (!el.IsDependent(o))
                    result.Add(el);
                else
                    el.RemoveDependents(o, lst);
            }
            if (result.Count != _elements.Count)
            {
                lst.Add(new ModifyEqSumCommand(_project, this, result, _elements));
            }
        }

        /// <summary>
        /// The sum itself never counts as dependent, so removal only happens through its children.
        /// </summary>
        public bool IsDependent(object o)
        {
            return false;
        }

        /// <summary>
        /// Only args[0] is used, so args must hold at least one entry. It is passed to every
        /// current child and kept for children added later.
        /// </summary>
        public void SetParameters(params string[] args)
        {
            foreach (IEqElement el in _elements)
            {
                el.SetParameters(new string[]{args[0]});
            }
            _param = args[0];
        }

        /// <summary>
        /// The index is ignored because the sum has a single parameter.
        /// </summary>
        public string GetParameter(int index)
        {
            return _param;
        }

        /// <summary>
        /// Caches the answer so the next Paint can show whether the drop would be taken.
        /// </summary>
        public bool WillAcceptDrop(object o)
        {
            _activedrop = WillAcceptDrop_inner(o);
            return _activedrop;
        }

        public void DropReset()
        {
            _activedrop = true;
        }

        /// <summary>
        /// A "unit" here means a process unit with no display port and more than one connector, and
        /// it needs AllowUnits. Any dropped connector needs AllowPorts. Past those checks, the drop
        /// is accepted if at least one item would actually be added under ObjectDropped's skip
        /// rules.
        /// </summary>
        bool WillAcceptDrop_inner(object o)
        {
            if (!_active)
                return false;
            DropDrawingboardObjectArgs args = o as DropDrawingboardObjectArgs;
            if (args == null)
                return false;
            bool hasUnits = false;
            foreach (ProcUnit p in args.ProcUnits)
            {
                if (p.DisplayPort == null && p.Connectors.Count > 1)
                {
                    hasUnits = true;
                    break;
                }
            }
            if (hasUnits && !_allowUnits)
                return false;
            if (args.Connectors.Count > 0 && !_allowPorts)
                return false;
            foreach (ProcUnit u in args.ProcUnits)
            {
                if (!Contains(u))
                    return true;
                if (u.DisplayPort != null && !Contains(u.DisplayPort))
                    return true;
                if (u.Connectors.Count == 1 && !_allowUnits && !Contains(u.Connectors[0]))
                    return true;
            }
            foreach(Connector con in args.Connectors)
            {
                if (!Contains(con))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first child containing the point, or null. The sum itself is never returned.
        /// </summary>
        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            foreach (IEqElement el in _elements)
            {
                IEqElement leaf = el.GetLeafElementAtPosition(x, y);
                if (leaf != null)
                    return leaf;
            }
            return null;
        }

        /// <summary>
        /// Writes an "eqsum" element with name and param attributes. Children are nested two spaces
        /// deeper.
        /// </summary>
        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqsum");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", _name);
            ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            sbuilder.Append(">\n");
            foreach (IEqElement el in _elements)
            {
                el.ObjectXml(sbuilder, tab + "  ");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqsum");
        }

        /// <summary>
        /// Appends to the existing children rather than replacing them. Every child node is read as
        /// an EqUnitOrPort and kept only if its unit still exists in the plant. Marks are notified
        /// with a throwaway command list, so loading queues no undoable commands.
        /// </summary>
        public void FromXml(System.Xml.XmlNode node, GeneralEquation tab)
        {
            _name = ProjectXmlHelper.ReadParamString(node, "name", _name);
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            foreach (System.Xml.XmlNode c in node.ChildNodes)
            {
                EqUnitOrPort euop = new EqUnitOrPort(_project, this, _tab);
                euop.FromXml(c, tab);
                if (euop.Unit != null)
                {
                    _elements.Add(euop);
                    foreach (IEqMark mark in _tab.Marks.Keys)
                    {
                        mark.UnitOrPortAddedToEq(euop, new List<SumoExport.ICommand>());
                    }
                }
            }
        }
    }
}
