/*
 * Contract for an element in a tree of equation elements, each with a settable Parent. An element
 * exposes indexed string parameters, generates code text, reports its size and paints from a left
 * edge and vertical position cy. Drag-and-drop and dependent removal take a caller-supplied
 * List<ICommand>, GetLeafElementAtPosition hit-tests a point, and ObjectXml and FromXml write and
 * read the element as XML.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Sumo.SumoExport;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqElement
    {
        IEqElement Parent { get; set; }
        int GetParameterCount();
        void SetParameters(params string[] args);
        string GetParameter(int index);
        string GetElementCode(List<string> ignoreMarks, bool paramns);
        SizeF GetElementSize();
        
        void RemoveDependents(object o, List<ICommand> lst);
        bool IsDependent(object o);
        void Paint(Graphics gr, float left, float cy);

        void RegisterDropAreas(GeneralEquation equation);
        bool WillAcceptDrop(object o);
        void DropReset();
        void ObjectDropped(object o, List<ICommand> lst);

        string GetMeasurementUnit();

        bool IsWorking();
        bool RequiresEnergy();

        IEqElement GetLeafElementAtPosition(int x, int y);

        string Name { get; }
        GeneralEquation Tab { get; }

        void ObjectXml(IStringBuilder sbuilder, string tab);
        void FromXml(XmlNode node, GeneralEquation tab);
    }
}
