/*
 * Describes a unit port parsed from a definition string: its internal name, connection type and
 * input or output direction, plus an optional new name set later.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class Port
    {
        static public Port CreateFromDefinition(string portDef)
        {
            return new Port {
                InternalName = Common.GetAttributeFromString(portDef),
                Type = Connection.TypeFromPortDefinition(portDef),
                Direction = PortDefinitionToDirection(portDef)
            };
        }

        /// <summary>
        /// Picks "inp" or "out" when it follows a word, an opening bracket, a letter such as L, G
        /// or S and a dot, and precedes a closing bracket, as in "x(L.inp)".
        /// </summary>
        static public System.Text.RegularExpressions.Regex PortDirectionPattern = new System.Text.RegularExpressions.Regex(@"(?<=\w+\([L|G|S]\.)((inp)|(out))(?=\))",
                                       System.Text.RegularExpressions.RegexOptions.Compiled);

        static private Dictionary<string, ConnectionDirection> ConDirectionConverter = new Dictionary<string, ConnectionDirection>() { { "inp", ConnectionDirection.Input },
                                                                                                       { "out", ConnectionDirection.Output } };
        /// <summary>
        /// Without a match the direction is empty, which is not a key, so the method throws with
        /// the definition string as the exception message.
        /// </summary>
        static public ConnectionDirection PortDefinitionToDirection(string portDef)
        {
            string directionStr = PortDirectionPattern.Match(portDef).Value;
            if (ConDirectionConverter.ContainsKey(directionStr))
            {
                return ConDirectionConverter[directionStr];
            }
            else
            {
                throw new Exception(portDef);
            }
        }

        public string InternalName { get; set; }
        public ConnectionType Type { get; set; }
        public ConnectionDirection Direction { get; set; }

        public string RenamedTo { get; private set; }

        public void SetRenamedTo(string val)
        {
            RenamedTo = val;
        }
    }
}
