using System.Collections.Generic;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// A structure used for storing selection of parameters from many having the same name
    /// which can be used for simultaneous simulation.
    /// 
    /// The main fucntionality is storing mapping between an owning object (unit or simulation
    /// model of a table) and a parameter. OwnerSelection structure is used for holding the
    /// details of the mapping while parameter values hold the values of the given parameter
    /// of all simultaneous simulations. The XXXSelection class functions are used to store 
    /// mapping in a real-world structure.
    /// </summary>
    class ParameterSelection
    {
        /// <summary>
        /// Stored mapping between an owner and its assigned parameters (through Key). It 
        /// also stores the number of parameters in this structure.
        /// </summary>
        public class OwnerSelection
        {
            public OwnerSelection(ProcUnit pu, Model m)
            {
                // A missing unit is stored as -1, so every model-only owner keys as "-1" plus the
                // model name.
                ProcUnit = (pu == null) ? -1 : pu.Identifier;
                Model = m;
                if (Model != null)
                    Key = ProcUnit.ToString() + Model.Name;
                else
                    Key = ProcUnit.ToString();
            }

            public string Key { get; private set; }

            public int ProcUnit { get; private set; }
            public Model Model { get; private set; }

            public int Count { get; set; }

            /// <summary>
            /// The unit is passed as null to the constructor, and the key, unit identifier and
            /// count are then copied over, so the clone keeps the original's key.
            /// </summary>
            public OwnerSelection Clone()
            {
                return new OwnerSelection(null, Model)
                {
                    Key = Key,
                    ProcUnit = ProcUnit,
                    Count = Count
                };
            }
        }

        /// <summary>
        /// Holds a parameter and its values for simultaneous simulations. The mapping
        /// is used later for applying the creation of different script for each of the
        /// set-ups. The parameter itself is not modified, only a set file is written
        /// for the set-up.
        /// </summary>
        public class ParameterValues
        {
            public Parameter Parameter { get; set; }
            public OwnerSelection OwnerSelection { get; private set; }
            public Dictionary<int, string> Values { get; private set; }

            public bool Enabled { get; set; }

            public ParameterValues(Parameter param, OwnerSelection sel)
            {
                OwnerSelection = sel;
                Parameter = param;
                Values = new Dictionary<int, string>();
                Enabled = true;
            }

            /// <summary>
            /// Extracts value for the set-up identified by the given id.
            /// </summary>
            /// <param name="id">An identifier of the required set-up</param>
            public string GetValue(int id)
            {
                // Set-ups without their own override fall back to the parameter's current value.
                if (Values.ContainsKey(id)) return Values[id];
                else return Parameter.Value;
            }

            /// <summary>
            /// Sets the value of the parameter values for set-up identified by id.
            /// </summary>
            public void SetValue(int id, string value)
            {
                // An empty or null value removes the override, so the set-up returns to the
                // parameter's own value.
                if (string.IsNullOrEmpty(value))
                {
                    if (Values.ContainsKey(id))
                        Values.Remove(id);
                }
                else
                {
                    Values[id] = value;
                }
            }

            /// <summary>
            /// The Values dictionary is copied, while Parameter and OwnerSelection stay shared with
            /// the original.
            /// </summary>
            public ParameterValues Clone()
            {
                ParameterValues pv = new ParameterValues(Parameter, OwnerSelection);
                pv.Enabled = Enabled;
                foreach (var item in Values)
                    pv.Values.Add(item.Key, item.Value);

                return pv;
            }
        }


        /// <summary>
        /// Owner selections - where are the parameters coming from
        /// </summary>
        public Dictionary<string, OwnerSelection> Owners { get; private set; }

        /// <summary>
        /// Parameters with their values
        /// </summary>
        public Dictionary<Parameter, ParameterValues> Parameters { get; private set; }

        public int NextID { get; set; }

        public Event CollectionModified = new Event(true);

        public ParameterSelection()
        {
            Owners = new Dictionary<string, OwnerSelection>();
            Parameters = new Dictionary<Parameter, ParameterValues>();
            NextID = 1;
        }

        /// <summary>
        /// Ids are handed out increasingly from 1 and are not reset by Clear.
        /// </summary>
        public int GetId()
        {
            int result = NextID;
            NextID += 1;
            return result;
        }

        public void Clear()
        {
            Owners.Clear();
            Parameters.Clear();
            CollectionModified.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Adds a parameter to the selection
        /// </summary>
        public void Add(ProcUnit pu, Model m, Parameter p)
        {
            // A parameter already selected is ignored, so owner counts are incremented once per
            // parameter.
            if (Parameters.ContainsKey(p)) return;

            OwnerSelection os = new OwnerSelection(pu, m);
            if (!Owners.ContainsKey(os.Key))
                Owners[os.Key] = os;
            // The stored instance is reused so that all parameters of one owner share one count.
            os = Owners[os.Key];
            os.Count++;

            Parameters.Add(p, new ParameterValues(p, os));
            CollectionModified.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Removes the parameter from the selection
        /// </summary>
        public void Remove(Parameter p)
        {
            if (!Parameters.ContainsKey(p)) return;
            var ov = Parameters[p].OwnerSelection;
            ov.Count--;
            // The owner entry is dropped when its last parameter leaves.
            if (ov.Count <= 0) Owners.Remove(ov.Key);
            Parameters.Remove(p);
            CollectionModified.Invoke(this, System.EventArgs.Empty);

        }

        /// <summary>
        /// Replaces a parameter with the other from a cloned working table.
        /// </summary>
        void Replace(Parameter old, Parameter p)
        {
            // The entry is moved to the new key because the dictionary is keyed by the Parameter
            // instance itself.
            if (!Parameters.ContainsKey(old)) return;
            var pv = Parameters[old];
            Parameters.Remove(old);
            pv.Parameter = p;
            Parameters[p] = pv;
            // The replacement is flagged as available on the simulate tab, and so is its view when
            // one exists.
            p.AvailableOnSimulateTab = true;
            if (p.View != null)
                p.View.AOST = true;

        }

        /// <summary>
        /// Tries to 'bind' parameters to the working table by reference.
        /// All parameter have now active clones in working table, so they can always 
        /// be updated. However, if the parameter is not present in particular working
        /// table (e.g. was not used because of Read Constants elsewhere), we must
        /// not allow it to run simultaneous simulations.
        /// </summary>
        public void UpdateSelection(WorkingTable table)
        {
            // Replacements are collected and applied after the loop, because changing Parameters
            // while enumerating it would throw.
            List<KeyValuePair<Parameter, Parameter>> tobereplaced = new List<KeyValuePair<Parameter, Parameter>>();
            foreach (KeyValuePair<Parameter, ParameterValues> kvp in Parameters)
            {
                // A parameter with no collection is enabled only if it was cloned; it is then
                // rebound to the global model parameter of the same symbol.
                if (kvp.Key.Collection == null)
                {
                    //Its parameter of model.
                    kvp.Value.Enabled = false;
                    if (kvp.Key.ClonedFrom != null)
                    {
                        kvp.Value.Enabled = true;
                        // The indexer throws KeyNotFoundException when the global model lacks this
                        // symbol.
                        if (kvp.Key.ClonedFrom != table.GlobalModel.Parameters.ParameterBySymbol[kvp.Key.Symbol])
                            tobereplaced.Add(new KeyValuePair<Parameter, Parameter>(kvp.Key, table.GlobalModel.Parameters.ParameterBySymbol[kvp.Key.Symbol]));
                    }
                    continue;
                }

                //Parameter belongs to some proc. unit.
                if (kvp.Key.Collection.OwnerUnit != null)
                {
                    // A unit parameter stays disabled unless the table holds the same unit and
                    // that unit still has the symbol.
                    kvp.Value.Enabled = false;
                    if (table.Units.ContainsKey(kvp.Key.Collection.OwnerUnit.Identifier))
                    {
                        ProcUnit pu = table.Units[kvp.Key.Collection.OwnerUnit.Identifier];

                        if (pu.Parameters.ParameterBySymbol.ContainsKey(kvp.Key.Symbol))
                        {
                            kvp.Value.Enabled = true;
                            if (pu.Parameters.ParameterBySymbol[kvp.Key.Symbol] != kvp.Key)
                                tobereplaced.Add(new KeyValuePair<Parameter, Parameter>(kvp.Key, pu.Parameters.ParameterBySymbol[kvp.Key.Symbol]));
                        }
                    }
                    continue;
                }

                // The remaining parameters belong to the global model and are enabled only when
                // its collection has the symbol.
                kvp.Value.Enabled = table.GlobalModel.Parameters.ParameterBySymbol.ContainsKey(kvp.Key.Symbol);
                if (kvp.Value.Enabled)
                {
                    if (kvp.Key != table.GlobalModel.Parameters.ParameterBySymbol[kvp.Key.Symbol])
                        tobereplaced.Add(new KeyValuePair<Parameter, Parameter>(kvp.Key, table.GlobalModel.Parameters.ParameterBySymbol[kvp.Key.Symbol]));
                }
            }

            foreach (KeyValuePair<Parameter, Parameter> kvp in tobereplaced) Replace(kvp.Key, kvp.Value);

            // Listeners are notified only when some binding changed; changes to Enabled alone
            // raise no event.
            if (tobereplaced.Count > 0) CollectionModified.Invoke(this, System.EventArgs.Empty);

        }

        /// <summary>
        /// Writes a local script for the computational core for all enabled paramters
        /// using their values for the given set-up
        /// </summary>
        /// <param name="path">Path to the local script</param>
        /// <param name="id">An identifier of the set-up</param>
        public void WriteScriptForCore(string path, int id)
        {
            FileBuilder fb = new FileBuilder(path);

            foreach (KeyValuePair<Parameter, ParameterValues> kvp in Parameters)
            {
                if (kvp.Value.Enabled)
                {
                    string value = kvp.Value.GetValue(id);
                    // The parameter's value is swapped in only for building the core command and
                    // then restored, so the shared Parameter keeps its value; ScenarioValue is not
                    // restored.
                    string buffvalue = kvp.Key.Value;
                    kvp.Key.Value = value;
                    kvp.Key.ScenarioValue = value;
                    fb.Append(kvp.Key.GetCoreCommand(true));
                    kvp.Key.Value = buffvalue;
                }
            }

            fb.Close();
        }

        /// <summary>
        /// No CollectionModified event is raised here, unlike Clear, Add and Remove.
        /// </summary>
        public void CopyFrom(ParameterSelection other)
        {
            Owners.Clear();
            Parameters.Clear();

            foreach (var kvp in other.Owners)
                Owners.Add(kvp.Key, kvp.Value.Clone());

            // Cloned parameter values still point to the owner objects of the source selection,
            // not to the clones just added to Owners.
            foreach(var kvp in other.Parameters)            
                Parameters.Add(kvp.Key, kvp.Value.Clone());
            
        }
    }
}
