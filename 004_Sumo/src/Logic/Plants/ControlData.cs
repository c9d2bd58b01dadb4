using System.Collections.Generic;
using System.Linq;
using Sumo.GUI.Basic.EquationDefinitions.Generalized;
using Sumo.Support.DataManipulation;

namespace Sumo.Logic.Plants
{
    /// <summary>
    /// The controllers (plantwide equation tabs) that manipulate items (parameters) of one unit.
    /// An item may be claimed by several owners; at most one of them should be active.
    /// </summary>
    internal class ControlData
    {
        /// <summary>Item (parameter symbol) to the owners that claim it.</summary>
        public Dictionary<string, List<IEqMarkOwner>> Data { get; private set; } = new Dictionary<string, List<IEqMarkOwner>>();

        /// <summary>
        /// True when an item has more than one active owner.
        /// </summary>
        public bool Conflicted
        {
            get { return Data.Keys.Any(IsConflicted); }
        }

        private bool IsConflicted(string item)
        {
            return Data[item].Count(o => o.GetActive()) > 1;
        }

        public string GetErrorText()
        {
            return string.Join("; ", Data.Keys.Where(IsConflicted).Select(item => item + ": " + string.Join(", ", Data[item].Select(o => o.GetBlameName()))));
        }

        /// <summary>
        /// Over all items: Active when some owner is active, Owned when items are claimed but no
        /// owner is active, else NotOwned.
        /// </summary>
        public ControlOwnership IsControlled()
        {
            ControlOwnership result = ControlOwnership.NotOwned;
            foreach (List<IEqMarkOwner> owners in Data.Values)
            {
                if (owners.Any(o => o.GetActive()))
                    return ControlOwnership.Active;
                if (owners.Count > 0)
                    result = ControlOwnership.Owned;
            }
            return result;
        }

        public ControlOwnership Owned(string item)
        {
            List<IEqMarkOwner> owners;
            if (!Data.TryGetValue(item, out owners) || owners.Count == 0)
                return ControlOwnership.NotOwned;
            if (owners.Count == 1 && owners[0].IsUnique())
                return ControlOwnership.Unique;
            if (owners.Any(o => o.GetActive()))
                return ControlOwnership.Active;
            return ControlOwnership.Owned;
        }

        public void Add(string item, IEqMarkOwner owner)
        {
            List<IEqMarkOwner> owners;
            if (!Data.TryGetValue(item, out owners))
                Data[item] = owners = new List<IEqMarkOwner>();
            if (!owners.Contains(owner))
                owners.Add(owner);
        }

        public void Remove(string item, IEqMarkOwner owner)
        {
            List<IEqMarkOwner> owners;
            if (!Data.TryGetValue(item, out owners))
                return;
            owners.Remove(owner);
            if (owners.Count == 0)
                Data.Remove(item);
        }

        /// <summary>
        /// Removes the owner from every item; returns the items it was removed from.
        /// </summary>
        public List<string> RemoveOwner(IEqMarkOwner owner)
        {
            List<string> items = Data.Where(kvp => kvp.Value.Contains(owner)).Select(kvp => kvp.Key).ToList();
            foreach (string item in items)
                Remove(item, owner);
            return items;
        }

        /// <summary>
        /// The owners of the item (an empty list when nobody claims it).
        /// </summary>
        public List<IEqMarkOwner> Get(string item)
        {
            List<IEqMarkOwner> owners;
            return Data.TryGetValue(item, out owners) ? new List<IEqMarkOwner>(owners) : new List<IEqMarkOwner>();
        }
    }
}
