/*
 * A slot in an equation that holds at most one EqUnitOrPort target, or, with none, draws an empty
 * 220x220 box containing a translated prompt. Most IEqElement calls are forwarded to the target
 * and return empty, false or null without one. WillAcceptDrop checks a dragged object and dims the
 * box when it is refused; ObjectDropped never sets the target itself but queues a
 * SetTargetEqDropAreaCommand. Paint stores the box's rectangle and RegisterDropAreas registers it,
 * so a paint must come before registration for the zone to have its real position.
 */
using System.Xml;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.SumoExport;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Support.EventArguments;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class EqDropArea : IEqElement
    {
        private Sumo.Logic.Projects.V1.BasicProject _project;
        private GeneralEquation _tab;
        /// <summary>
        /// Parameter handed to every target this area receives; it is kept across target changes.
        /// </summary>
        private string _param = "";
        private const int innermargin = 20;
        public Support.DataManipulation.Event<EqUnitOrPort> TargetChanged = new Support.DataManipulation.Event<EqUnitOrPort>(false);
        private EqUnitOrPort _target;
        /// <summary>
        /// False after a refused WillAcceptDrop until DropReset; selects the inactive pen and brush
        /// in Paint.
        /// </summary>
        bool _activedrop = true;
        /// <summary>
        /// Rectangle from the last empty-state Paint; keeps its initial empty value until then.
        /// </summary>
        System.Drawing.Rectangle _droparea = new System.Drawing.Rectangle(0, 0, 0, 0);

        #region Constructor
        public EqDropArea(GeneralEquation tab, IEqElement parent)
        {
            this.Parent = parent;
            _project = tab.Project;
            _tab = tab;
            Name = "DropArea";
            AllowPort = true;
            AllowUnit = true;
        }

        #endregion

        #region Properties
        public IEqElement Parent { get; set; }
        public bool AllowPort { get; set; }
        public bool AllowUnit { get; set; }
        public GeneralEquation Tab { get { return _tab; } }
        public EqUnitOrPort Target
        {
            get { return _target; }
            set
            {
                // Every assignment raises TargetChanged with the previous target, even when the
                // value is unchanged or null.
                var old = _target;
                _target = value;
                TargetChanged?.Invoke(this, old);
            }
        }

        public string TextEntry { get; set; }
        public string Name { get; set; }
        #endregion

        #region IEqElement methods
        public string GetElementCode(List<string> ignoreMarks, bool paramns)
        {
            if (Target != null)
                return Target.GetElementCode(ignoreMarks, paramns);
            return "";
        }

        public System.Drawing.SizeF GetElementSize()
        {
            // The empty size matches the 220x220 box drawn by Paint.
            if (Target == null)
                return new System.Drawing.SizeF(220, 220);
            return Target.GetElementSize();
        }

        public string GetMeasurementUnit()
        {
            if (Target != null)
                return Target.GetMeasurementUnit();
            return "";
        }

        public int GetParameterCount()
        {
            return 1;
        }

        public string GetParameter(int index)
        {
            // The index is ignored; the one stored parameter is returned.
            return _param;
        }

        public bool IsWorking()
        {
            return Target != null && Target.IsWorking();
        }

        public bool RequiresEnergy()
        {
            return Target != null && Target.RequiresEnergy();
        }

        public void ObjectDropped(object o, List<ICommand> lst)
        {
            var args = o as DropDrawingboardObjectArgs;
            EqUnitOrPort newtarget = null;
            if (args != null)
            {
                // Only the first dragged unit is used. With ports allowed its DisplayPort is
                // preferred, then its connector if it has exactly one; if no port results and
                // units are allowed, the unit itself becomes the target. Example: a unit with
                // three connectors and no display port dropped on a port-only area yields no
                // target and no command.
                if (args.ProcUnits.Count > 0)
                {
                    var target = args.ProcUnits[0];
                    if (AllowPort)
                    {
                        Connector port = null;
                        if (target.DisplayPort != null)
                            port = target.DisplayPort;
                        else if (target.Connectors.Count == 1)
                            port = target.Connectors[0];

                        if (port != null)
                            newtarget = new EqUnitOrPort(port, this, _tab);
                    }
                    if (newtarget == null && AllowUnit)
                        newtarget = new EqUnitOrPort(target, this, _tab);
                }
                else if (args.Connectors.Count > 0 && AllowPort)
                    newtarget = new EqUnitOrPort(args.Connectors[0], this, _tab);

                if (newtarget != null)
                {
                    // The new target receives this area's parameter before the command is queued.
                    newtarget.SetParameters(new string[] { _param });
                    lst.Add(new SetTargetEqDropAreaCommand(_project, newtarget, this, (_tab as GeneralEquation)));
                }
            }
        }

        public void Paint(Graphics gr, float left, float cy)
        {
            if (Target != null)
                Target.Paint(gr, left, cy);
            else
            {
                // The box is 220 square with its top at cy - 110, so it is centred on cy; e.g.
                // left 30 and cy 300 give a box from (30, 190) to (250, 410).
                _droparea = new System.Drawing.Rectangle((int)left, (int)cy - 110, 220, 220);
                gr.DrawRectangle(_activedrop ? SumoSettings.EquationColors.Pen_DropZone : SumoSettings.EquationColors.Pen_InactiveDropZone, _droparea);
                var fmt = new System.Drawing.StringFormat();
                fmt.Alignment = System.Drawing.StringAlignment.Center;
                fmt.LineAlignment = System.Drawing.StringAlignment.Center;
                gr.DrawString(LanguageSupport.Instance().Translate(TextEntry), System.Drawing.SystemFonts.DefaultFont, _activedrop ? SumoSettings.EquationColors.Br_DropZoneText : SumoSettings.EquationColors.Br_InactiveDropZoneText, _droparea, fmt);
            }
        }

        public void RegisterDropAreas(GeneralEquation equation)
        {
            // Only an empty area is registered, with the rectangle stored by the last Paint.
            if (Target == null)
                equation.RegisterDropArea(this, _droparea);
        }

        public void RemoveDependents(object o, List<ICommand> lst)
        {
            // A dependent target is cleared through a queued command rather than directly.
            if (Target != null && Target.IsDependent(o))
                lst.Add(new SetTargetEqDropAreaCommand(_project, null, this, _tab));
        }

        public bool IsDependent(object o)
        {
            return false;
        }

        public void SetParameters(params string[] args)
        {
            // args[0] is required; it goes to the current target and is kept for later ones.
            if (Target != null)
                Target.SetParameters(new string[] { args[0] });
            _param = args[0];
        }

        public bool WillAcceptDrop(object o)
        {
            // The result is kept so the next Paint shows accepted or refused styling until
            // DropReset.
            _activedrop = WillAcceptDrop_inner(o);
            return _activedrop;
        }

        public void DropReset()
        {
            _activedrop = true;
        }

        private bool WillAcceptDrop_inner(object o)
        {
            if (Target != null)
                return false;
            DropDrawingboardObjectArgs args = o as DropDrawingboardObjectArgs;
            if (args == null)
                return false;
            var hasmulti = false;
            // A unit with no DisplayPort and several connectors cannot resolve to one port, so it
            // can land only as a unit.
            foreach (var s in args.ProcUnits)
                if (s.DisplayPort == null && s.Connectors.Count > 1)
                {
                    hasmulti = true;
                    break;
                }

            if (hasmulti && !AllowUnit)
                return false;
            // A drop carrying any connector is refused when ports are not allowed.
            if (args.Connectors.Count > 0 && !AllowPort)
                return false;
            return true;
        }

        public IEqElement GetLeafElementAtPosition(int x, int y)
        {
            if (Target != null)
                return Target.GetLeafElementAtPosition(x, y);
            return null;
        }

        public void ObjectXml(IStringBuilder sbuilder, string tab)
        {
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "eqdroparea");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            ProjectXmlHelper.AddXmlParam(sbuilder, "param", _param);
            sbuilder.Append(">\n");
            if (Target != null)
                Target.ObjectXml(sbuilder, tab + "  ");
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "eqdroparea");
        }

        public void FromXml(XmlNode node, GeneralEquation tab)
        {
            Name = ProjectXmlHelper.ReadParamString(node, "name", Name);
            _param = ProjectXmlHelper.ReadParamString(node, "param", "");
            // Each child becomes a fresh target replacing the previous one, so the last child
            // wins; with no children the current target is kept.
            foreach (XmlNode subnode in node.ChildNodes)
            {
                var ell = new EqUnitOrPort(_project, this, _tab);
                ell.FromXml(subnode, tab);
                Target = ell;
            }
        }

        #endregion
    }
}
