/*
 * A defined variable or a MISSING placeholder, with its position counters, alias links, and the
 * equations and dependency records that mention it.
 */
using System.Collections.Generic;

namespace SumoXMLDebugger
{
    class SumoVariable
    {
        public string Name;

        public string FullName;

        public string Aliases = "";

        public string DataType;

        public string DefaultValue;

        public string Role;

        public List<SumoEquation> OnLeftSide = new List<SumoEquation>();
        public List<SumoEquation> OnRightSide = new List<SumoEquation>();

        /// <summary>
        /// Dependent holds records where this variable is assigned; DependsOnMe holds records where
        /// it is read.
        /// </summary>
        public List<SumoDependency> Dependent = new List<SumoDependency>();
        public List<SumoDependency> DependsOnMe = new List<SumoDependency>();

        public int Tag;

        public SumoVariable AliasedTo;

        public int XmlPos;
        public int TypePos;
        public int RolePos;

        public string SVDependsOn = "";

        public override string ToString()
        {
            return FullName;
        }

        public SumoNamespace Parent;
    }
}
