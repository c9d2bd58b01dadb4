/*
 * Holds the connections of a process unit and passes code generation and the parent unit on to
 * each of them.
 */
using System.Collections.Generic;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]

    public class ConnectionList : IModelCodeProvider
    {
        public List<Connection> ConnectionEntries { get; set; }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
            foreach (var conn in ConnectionEntries)
            {
                conn.FillIntegratedModelCode(ref codeContainer);
            }
        }

        public ConnectionList()
        {
            ConnectionEntries = new List<Connection>();
        }

        /// <summary>
        /// The source entries are copied into a new list.
        /// </summary>
        public ConnectionList(IEnumerable<Connection> source)
        {
            ConnectionEntries = new List<Connection>(source);
        }

        private ProcessUnit _parent;
        /// <summary>
        /// Setting Parent copies it into the entries present at that moment; connections added
        /// later keep their own Parent.
        /// </summary>
        public ProcessUnit Parent
        {
            get { return _parent; }
            set 
            { 
                _parent = value; 
                foreach(Connection conn in ConnectionEntries)
                {
                    conn.Parent = _parent;
                }
            }
        }


        /// <summary>
        /// Returns the first connection whose FromPort and FromPortInternalName both equal the
        /// arguments, or null.
        /// </summary>
        internal Connection GetConnection(string from, string name)
        {
            for (int i = 0; i < ConnectionEntries.Count; i++)
            {
                var conn = ConnectionEntries[i];
                if (conn.FromPort == from && conn.FromPortInternalName == name)
                    return conn;
            }
            return null;
        }
    }
}
