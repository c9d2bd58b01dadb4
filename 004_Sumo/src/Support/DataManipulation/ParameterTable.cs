/*
 * Holds one named table of Parameter objects for a ParameterCollection, both keyed in a dictionary
 * and kept in order in a list. Both containers start empty and are exposed directly. No code here
 * adds to either one or keeps the two in step, so callers fill both. TranslatedName is recomputed
 * on each read through LanguageSupport and falls back to Name when no translation exists.
 */
using System.Collections.Generic;
using ProcessCodeReader;
using Sumo.Logic.Projects.V1;
using Sumo.Support;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Parameter table (old-styled) - just provides access to its parameters by name and index
    /// </summary>
    internal class ParameterTable
    {
        /// <summary>
        /// Gets or sets the name of the table.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public string TranslatedName
        {
            get
            {
                return LanguageSupport.Instance().
                       TranslateEntryWithDefault(Name, Name);
            }
        }

        public bool Rule_Matrix
        {
            get;
            set;
        }

        public string Info
        {
            get;
            set;
        }

        /// <summary>
        /// Created once in the constructor; the property exposes this same instance, so callers add
        /// entries to it directly.
        /// </summary>
        private Dictionary<string, Parameter> _table;

        public Dictionary<string, Parameter> Table
        {
            get
            {
                return _table;
            }
        }

        /// <summary>
        /// Ordered counterpart of _table, also exposed without copying.
        /// </summary>
        private List<Parameter> _rows;

        public List<Parameter> Rows
        {
            get
            {
                return _rows;
            }
        }

        public ParameterCollection Owner
        {
            get;
            set;
        }

        public bool MarkedAdvanced
        {
            get;
            set;
        }

        /// <summary>
        /// Owner may be null; Info starts as "" rather than null, and Rule_Matrix starts false.
        /// </summary>
        public ParameterTable(ParameterCollection owner)
        {
            Owner = owner;
            _table = new Dictionary<string, Parameter>();
            _rows = new List<Parameter>();
            Rule_Matrix = false;
            Info = "";
        }
    }
}
