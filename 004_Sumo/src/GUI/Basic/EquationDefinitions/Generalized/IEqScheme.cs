/*
 * Declares the contract for an equation scheme: a named kind that creates equation tabs for a
 * project and, for a given GeneralEquation, reports or toggles its active state, writes core
 * commands into a string builder, sets up parameters, supplies an icon and names the manipulated
 * unit and symbol.
 */
using System.Drawing;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects.V1;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqScheme
    {
        string Name { get; }
        string RegName { get; }
        GeneralEquationTab CreateEq(BasicProject project, string name);
        bool IsUniqueController(GeneralEquation tab);
        bool IsActive(GeneralEquation tab);
        void SetActive(GeneralEquation tab, bool active);
        void GetCoreCommands(GeneralEquation tab, IStringBuilder sbuild);
        bool SetupParameters(GeneralEquation tab);
        Image GetIcon(GeneralEquation tab);
        /// <summary>
        /// Returns a bool for var checked against the tab's code and hands a unit string back
        /// through unit, which every implementation must assign before returning.
        /// </summary>
        bool CheckCodeForVariable(GeneralEquation tab, string var, out string unit);
        ProcUnit GetManipulatedUnit(GeneralEquation tab);
        string GetManipulatedSymbol(GeneralEquation tab);
    }
}
