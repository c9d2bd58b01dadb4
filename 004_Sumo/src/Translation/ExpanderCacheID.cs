using System.Collections.Generic;
using Sumo.Logic.Plants;
using Sumo.Support.DataManipulation;
using ProcessCodeReader;
using Utl;
using System.Windows.Forms;

namespace Sumo.Translation
{
    class ArrayElementProxy
    {
        public string OriginalSymbol { get; set; }
        public string Symbol { get; set; }
        public int Index { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Orders Parameters so that key parameters come first.
    /// </summary>
    class KeyParameterComparer : IComparer<Parameter>
    {
        public int Compare(Parameter x, Parameter y)
        {
            // Sorts in descending order of Rule_KeyParameter, so parameters whose key flag
            // compares higher come before the others.
            return y.Rule_KeyParameter.CompareTo(x.Rule_KeyParameter);
        }
    }

    /// <summary>
    /// This class acts as a Key for the Expander Cache. If the ExpanderCacheID's are equal, identical code can be reused.
    /// </summary>
    class ExpanderCacheID
    {
        /// <summary>
        /// The List of SumoCode objects meant to create the attributes in the network based
        /// on the global and PU level attributes defined by the user.
        /// </summary>
        public List<SumoCode> Attributes { get; private set; }
        /// <summary>
        /// The Set of SumoCode objects meant to create the handlings in the network based
        /// on the global and PU level handlings defined by the user.
        /// </summary>
        public GroupedList<SumoCode> Handlings { get; private set; }
        /// <summary>
        /// The name of the simulation model
        /// </summary>
        public string Model = "";
        /// <summary>
        /// The constructor for a unique identifier for Sumo's Expander code version of SumoCode objects.
        /// </summary>
        /// <param name="table">the current Working Table of Sumo</param>
        /// <param name="pu">the PU-level Attributes and Handlings stored on the PU Dialog</param>
        /// <param name="inheritOverride">an override of the Attribute values with the inherit rule applied</param>
        public ExpanderCacheID(WorkingTable table, ProcUnit pu, string inheritOverride = null)
        {
            // Attributes and Handlings are null when pu is null, and SameId treats two null lists
            // as equal, so ids built without a unit still compare by Model alone.
            this.Attributes = CreateAttributes(table, pu, inheritOverride);
            this.Handlings = CreateHandlings(table, pu);
            this.Model = table.GlobalModel.Name;
        }

        /// <summary>
        /// Checks if the stored ExpanderCacheIDs are the same.
        /// </summary>
        /// <param name="id1">An ExpanderCacheID to compare</param>
        /// <param name="id2">An ExpanderCacheID to compare</param>
        /// <returns>if the the two ExpanderCacheIDs are the same</returns>
        public static bool SameId(ExpanderCacheID id1, ExpanderCacheID id2)
        {
            if (object.ReferenceEquals(id1, id2))
            {
                return true;
            }
            else if (id1 == null || id2 == null)
            {
                return false;
            }

            
                
            // Model, attributes and handlings must all match before cached code is reused; any
            // difference means the code has to be generated again.
            if (id1.Model != id2.Model)
            {
                return false;
            }
            // The attribute comparison is order-sensitive, so the same attributes built in a
            // different order count as a different id.
            if (!SameList(id1.Attributes, id2.Attributes))
            {
                return false;
            }
            
            if (!SameCode(id1.Handlings, id2.Handlings))
            {
                return false;   
            }             

            return true;
        }

        /// <summary>
        /// Checks if the SumoCodes are the same.
        /// </summary>
        /// <param name="lst1">A Set of SumoCodes to compare</param>
        /// <param name="lst2">A Set of SumoCodes to compare</param>
        /// <returns>if the the two Sets of SumoCode are the same</returns>
        private static bool SameCode(GroupedList<SumoCode> lst1, GroupedList<SumoCode> lst2)
        {
            //compare both references
            if (object.ReferenceEquals(lst1, lst2))
            {
                return true;
            }
            else if (lst1 == null || lst2 == null)
            {
                return false;
            }
            // Equal group counts plus every group of lst1 matching its namesake in lst2 means both
            // lists hold the same group names.
            if (lst1.GroupCount != lst2.GroupCount)
            {
                return false;
            }
            foreach (string name in lst1.GroupNames)
            {
                // A group that exists only in lst1 is compared against whatever GetRange returns
                // for a missing name in lst2.
                if (!SameList(lst1.GetRange(name), lst2.GetRange(name)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if two lists of SumoCodes are the same.
        /// </summary>
        /// <param name="lst1">A List of SumoCodes to compare</param>
        /// <param name="lst2">A List of SumoCodes to compare</param>
        /// <returns>if the the two Lists of SumoCode are the same</returns>
        private static bool SameList(IList<SumoCode> lst1, IList<SumoCode> lst2)
        {
            //check if both references are equal
            if (object.ReferenceEquals(lst1, lst2))
            {
                return true;
            }
            else if (lst1 == null || lst2 == null)
            {
                return false;
            }

            if (lst1.Count != lst2.Count)
            {
                return false;
            }
            for (int i = 0; i < lst1.Count; i++)
            {
                // Relies on SumoCode.Equals, so two codes are equal only as far as that method
                // compares their properties.
                if (!lst1[i].Equals(lst2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates sumoCodes for the custom handlings.
        /// </summary>
        /// <param name="table">the current Working Table of Sumo</param>
        /// <param name="pu">the PU-level Attributes and Handlings stored on the PU Dialog</param>
        /// <returns>A list of Handling SumoCodes</returns>
        private static GroupedList<SumoCode> CreateHandlings(WorkingTable table, ProcUnit pu)
        {
            if (pu == null)
            {
                return null;
            }

            // Both handling entries share the same type and group values, so they land in the
            // single "Scope(MODEL)" group.
            string typeGroup = "$type";
            string groupGroup = "$info";

            //create unique datastructure for handlings
            GroupedList<SumoCode> handlings = new GroupedList<SumoCode>();

            //add every pu-level custom handlings onto the list as a sumopcode.
            foreach (var val in pu.Attributes.CustomSVHandling)
            {
                SumoCode code = new SumoCode();
                code.SetProperty("Symbol", val.Key);
                code.SetProperty(typeGroup, "Handling");
                code.SetProperty(groupGroup, "Scope(MODEL)");
                code.SetProperty("Default", TranslatorWrapper.ToUpperFirst(val.Value.Value));
                handlings.Add("Scope(MODEL)", code);
            }

            //add the global handling if it hasn't been overridden.
            if (!pu.Attributes.CustomSVHandling.ContainsKey("G.SV"))
            {
                SumoCode code = new SumoCode();
                code.SetProperty("Symbol", "G.SV");
                code.SetProperty(typeGroup, "Handling");
                code.SetProperty(groupGroup, "Scope(MODEL)");
                code.SetProperty("Default", TranslatorWrapper.ToUpperFirst(table.GasPhase));
                handlings.Add("Scope(MODEL)", code);
            }
            return handlings;
        }

        /// <summary>
        /// Creates sumoCodes for all necessary attributes.
        /// </summary>
        /// <param name="table">the current Working Table of Sumo</param>
        /// <param name="pu">the PU-level Attributes and Handlings stored on the PU Dialog</param>
        /// <param name="inheritOverride">an override of the Attribute values with the inherit rule applied</param>
        /// <returns>A list of Attribute SumoCodes</returns>
        private static List<SumoCode> CreateAttributes(WorkingTable table, ProcUnit pu, string inheritOverride = null)
        {
            if (pu == null)
            {
                return null;
            }

            string typeGroup = "$type";

            List<SumoCode> code = new List<SumoCode>();
            //add the global attributes
            foreach (var val in table.GlobalAttributes)
            {
                // Global attributes use SumoCode(2) and get no "$type" property, unlike the
                // unit-level and group attributes below.
                SumoCode attrVal = new SumoCode(2);
                attrVal.SetProperty("Symbol", val.Key);
                attrVal.SetProperty("Default", val.Value.Value.ToString());
                code.Add(attrVal);
            }

            //add if the pu-level attributes (possibly inherited from the global attributes)
            foreach (var val in pu.Attributes.PULevelAttributes)
            {
                SumoCode attrVal = new SumoCode();
                attrVal.SetProperty("Symbol", val.Key);
                attrVal.SetProperty(typeGroup, "Attribute");
                // The override only replaces values whose rule is inherit, and only when it is
                // non-empty; otherwise the unit's own value is kept.
                if (!string.IsNullOrEmpty(inheritOverride) && val.Value.Rule_Inherit)
                {                   
                    attrVal.SetProperty("Default", inheritOverride);
                }
                else
                {
                    attrVal.SetProperty("Default", val.Value.Value.ToString());
                }
                code.Add(attrVal);
            }

            //add the attribute group values
            foreach (var grp in pu.Attributes.AttributeGroups)
            {
                foreach (var val in grp.Value.Values)
                {
                    SumoCode attrVal = new SumoCode();
                    attrVal.SetProperty("Symbol", val.Key);
                    attrVal.SetProperty(typeGroup, "AttributeGroup");
                    attrVal.SetProperty("$name", grp.Value.Name);
                    // Each member of a group gets "True" or "False", so changing the selected
                    // member changes the id even when no values change.
                    attrVal.SetProperty("Default", (grp.Value.Selected == val.Value).ToString());
                    code.Add(attrVal);
                }
            }

            return code;
        }
    }
}
