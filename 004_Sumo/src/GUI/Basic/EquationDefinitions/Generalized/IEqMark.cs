/*
 * Contract for a mark attached to an EqUnitOrPort. It reports a Markable_e status and the claiming
 * owners for an element, paints into a rectangle, clones itself onto another element, detaches,
 * reacts to elements added to an equation and exposes a Prototype.
 */
using System.Collections.Generic;
using System.Drawing;

using Sumo.SumoExport;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqMark
    {
        string Name { get; }
        EqUnitOrPort AttachedTo { get; }
        Markable_e Markable(EqUnitOrPort element);
        List<IEqMarkOwner> Claimer(EqUnitOrPort element);
        void Paint(Graphics gr, RectangleF rec);
        IEqMark CloneToAttached(EqUnitOrPort element);
        void Detach();
        void UnitOrPortAddedToEq(EqUnitOrPort element, List<ICommand> lst);
        IEqMark Prototype { get; }

    }
}
