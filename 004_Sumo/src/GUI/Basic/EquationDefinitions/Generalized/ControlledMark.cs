/*
 * Defines the "Controlled" mark for unit connectors in an equation. Ownership is tracked in the
 * unit's ControlData under a key "Q{connector}_target". The instance built with a tab serves as
 * the prototype, with no element. CloneToAttached creates a copy bound to an element, adds it to
 * the element's Marks, registers the tab's claim and points its Prototype back to the original.
 * Detach undoes both steps. Markable classifies an element, and UnitOrPortAddedToEq uses it to
 * queue an AddMarkCommand for the first enabled element.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;
using Sumo.SumoExport;
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Logic.Projects.V1;
using ProcessCodeReader;
using Sumo.Logic;
using System.Windows.Forms;
using Sumo.Support.Conversion;
namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class ControlledMark:IEqMark
    {
        /// <summary>
        /// Null on the prototype. Only CloneToAttached sets it, on the clone.
        /// </summary>
        private EqUnitOrPort _elem;
        public EqUnitOrPort AttachedTo
        {
            get { return _elem; }
        }

        public IEqMark Prototype { get; private set; }

        private GeneralEquation _tab;

        public ControlledMark(GeneralEquation tab)
        {
            _tab = tab;
        }

        public string Name
        {
            get { return "Controlled"; }
        }

        /// <summary>
        /// Checks run in this order: no element or connector gives Hidden, an existing mark of this
        /// name gives Marked, Unique ownership of the key gives Busy, and a missing parameter gives
        /// Disabled. For example, connector "in" gives key "Qin_target". From the ownership check
        /// on, element.Unit must be non-null.
        /// </summary>
        public Markable_e Markable(EqUnitOrPort element)
        {

            if (element == null) return Markable_e.Hidden;
            if (String.IsNullOrEmpty(element.Connector)) return Markable_e.Hidden;

            foreach(var mrk in element.Marks)
                if (mrk.Name == Name ) return Markable_e.Marked;

            string codeitem = String.Format("Q{0}_target", element.Connector);
            if (element.Unit.ControlData.Owned(codeitem) == ControlOwnership.Unique)
                return Markable_e.Busy;
            string param; 
            if (!element.HasParameter(codeitem, out param))
                return Markable_e.Disabled;

            return Markable_e.Enabled;
        }

        /// <summary>
        /// Returns the owners ControlData lists for the connector's key, or null when there is no
        /// element or connector.
        /// </summary>
        public List<IEqMarkOwner> Claimer(EqUnitOrPort element)
        {
            if (element == null) return null;
            if (String.IsNullOrEmpty(element.Connector)) return null;

            string codeitem = String.Format("Q{0}_target", element.Connector);
            return element.Unit.ControlData.Get(codeitem);
        }

        /// <summary>
        /// The icon is 20 units scaled by DPI. A prototype draws it in the bottom-right corner of
        /// rec. An attached mark centres it on the connector's position, using the unit's size,
        /// rotation and mirroring, and picks the disabled image when the tab is inactive.
        /// </summary>
        public void Paint(Graphics gr, RectangleF rec)
        {
            float sqw = 20.0f*Constants.DPI.DPIScale;
            if (_elem == null || String.IsNullOrEmpty(_elem.Connector))
            {
                gr.DrawImage(ImageCache.Mark_Manipulated, rec.Right - sqw, rec.Bottom - sqw, sqw, sqw);
                return;
            }
            Connector conn = _elem.GetConnector();
            ProcUnit unit = conn.Owner;
            float x = rec.Left + rec.Width * 0.5f;
            float y = rec.Top + rec.Height * 0.5f;
            PointF loc = conn.GetAbsolutePosition(x, y,unit.Size.Width , unit.Size.Height, unit.Rotates, unit.HorizontalMirror, unit.VerticalMirror);
            if (_tab.GetActive())
                gr.DrawImage(ImageCache.Mark_Manipulated, loc.X - sqw * 0.5f, loc.Y - sqw * 0.5f, sqw, sqw);
            else gr.DrawImage(ImageCache.Mark_Manipulated_disabled, loc.X - sqw * 0.5f, loc.Y - sqw * 0.5f, sqw, sqw);
        }

        /// <summary>
        /// The claim is registered under element.Tab. Detach removes it with the same key and
        /// _elem.Tab, so both sides must agree on the element's connector.
        /// </summary>
        public IEqMark CloneToAttached(EqUnitOrPort element)
        {
            var clone = new ControlledMark(_tab);
            clone._elem = element;
            element.Marks.Add(clone);
            string codeitem = String.Format("Q{0}_target", element.Connector);
            element.Unit.ControlData.Add(codeitem, element.Tab);
            clone.Prototype = this;
            return clone;
        }

        /// <summary>
        /// Meant for attached clones only: on the prototype _elem is null and the first line
        /// throws.
        /// </summary>
        public void Detach()
        {
            _elem.Marks.Remove(this);
            string codeitem = String.Format("Q{0}_target", _elem.Connector);
            _elem.Unit.ControlData.Remove(codeitem, _elem.Tab);
        }

        /// <summary>
        /// Busy and Marked elements still count as markable. A mark is added automatically only for
        /// an Enabled element while the tab holds no clones of this mark, so at most the first such
        /// element gets one per pass.
        /// </summary>
        public void UnitOrPortAddedToEq(EqUnitOrPort element, List<ICommand> lst)
        {
            Markable_e markable = Markable(element);
            if (markable == Markable_e.Enabled || markable == Markable_e.Marked || markable == Markable_e.Busy)
            {
                element.MarkableWithSomething = true;
                if (markable == Markable_e.Enabled && _tab.Marks[this].Count == 0)
                {
                    lst.Add(new AddMarkCommand(_tab.Project, element, this, _tab));
                }
            }
        }
    }
}
