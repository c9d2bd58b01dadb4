/*
 * Models a stream between a port of one process unit and a port of another. Create derives the
 * internal port names, then ApplyConnection checks that both units and both ports exist and
 * renames both ports to the connection's CPPName, so the two ends share one name. Namespace and
 * container queries pass through to Parent, the type information is fixed to a real scalar, and
 * the connection adds no generated code.
 */
using System.Collections.Generic;
using System;
using Utl;
using System.Text.RegularExpressions;
using SumoModelTranslator20.Interfaces;
using static SumoModelTranslator20.ConnectionType;

namespace SumoModelTranslator20
{
    [System.Runtime.InteropServices.ComVisible(false)]

    public class Connection : ModelBase, INamespaceProvider, ITypeInfoProvider, IModelCodeProvider
    {
        public bool IsExternal { get; set; }
        /// <summary>
        /// Accepts the full names Liquid, Gas and Solid and the short forms "L.", "G." and "S.";
        /// any other name throws with the name as its message.
        /// </summary>
        public static ConnectionType TypeNameToEnum(string typeName)
        {
            if (ConnTypeConverter.ContainsKey(typeName))
            {
                return ConnTypeConverter[typeName];
            }
            throw new Exception(typeName);
        }

        /// <summary>
        /// Picks the phase prefix inside a bracketed port definition: in "Port(L.Water)" it matches
        /// "L.".
        /// </summary>
        public static Regex ConnectionTypePattern = new Regex(@"(?<=\w+\()[L|G|S]\.(?=\w+\))",RegexOptions.Compiled);

        /// <summary>
        /// When the pattern finds no match, Value is "" and TypeNameToEnum throws.
        /// </summary>
        public static ConnectionType TypeFromPortDefinition(string portDef)
        {
            return TypeNameToEnum(ConnectionTypePattern.Match(portDef).Value);
        }

        static Dictionary<string, ConnectionType> ConnTypeConverter = new Dictionary<string, ConnectionType>()
                                                                { 
                                                                    {"Liquid", Liquid},
                                                                    {"Gas", Gas},
                                                                    {"Solid", Solid},
                                                                    {"L.", Liquid},
                                                                    {"G.", Gas},
                                                                    {"S.", Solid}
                                                                };

        public ConnectionType Type { get; set; }
        public string FromPort { get; set; }
        public string ToPort { get; set; }
        public string FromPortInternalName { get; set; }
        public string ToPortInternalName { get; set; }
        public ProcessUnit FromPU { get; set; }
        public ProcessUnit ToPU { get; set; }

        Connection()
        {
        }

        /// <summary>
        /// The name goes through StringToCPP. A port written "PU1..in" gets the internal name "in";
        /// one without "..", or with more than one, keeps its whole text.
        /// </summary>
        public static Connection Create(string name, ConnectionType type, string fromPort, ProcessUnit fromPU, string toPort, ProcessUnit toPU)
        {
            Connection connection = new Connection
                                            {
                                                Name = Common.StringToCPP(name),
                                                Type = type,
                                                FromPort = fromPort,
                                                FromPU = fromPU,
                                                ToPort = toPort,
                                                ToPU = toPU
                                            };
            var portSeparator = new[] { ".." };
            var fromPortStrs = connection.FromPort.Split(portSeparator, StringSplitOptions.None);
            connection.FromPortInternalName = fromPortStrs.Length == 2 ? fromPortStrs[1] : connection.FromPort;

            var toPortStrs = connection.ToPort.Split(portSeparator, StringSplitOptions.None);
            connection.ToPortInternalName = toPortStrs.Length == 2 ? toPortStrs[1] : connection.ToPort;

            // Parent is not set yet at this point, so a failure here reports an empty class in its
            // message.
            connection.ApplyConnection();
            return connection;
        }

        /// <summary>
        /// ValidatePorts throws before any renaming, so a failed connection renames neither port.
        /// </summary>
        void ApplyConnection()
        {
            Tuple<Port, Port> ports = ValidatePorts();
            ports.Item1.SetRenamedTo(CPPName);
            ports.Item2.SetRenamedTo(CPPName);
        }

        private void ValidateProcessUnits()
        {
            if (FromPU == null)
            {
                throw new Exception(string.Format("No FromPU in connection : {0} of: {1}", Name, Parent == null ? "" : (Parent as ProcessUnit).Class));
            }
            if (ToPU == null)
            {
                throw new Exception(string.Format("No ToPU in connection : {0} of: {1}", Name, Parent == null ? "" : (Parent as ProcessUnit).Class));
            }
        }

        /// <summary>
        /// Ports are found by exact internal name in each unit's Ports list.
        /// </summary>
        Tuple<Port, Port> ValidatePorts()
        {
            ValidateProcessUnits();

            Port fromP = Common.GetPort(FromPU.Ports, FromPortInternalName);
            Port toP = Common.GetPort(ToPU.Ports, ToPortInternalName);

            if (fromP == null)
                throw new Exception(string.Format("No {0} port in connection : {1} of: {2}", FromPortInternalName, Name, Parent == null ? "" : (Parent as ProcessUnit).Class));
            if (toP == null)
                throw new Exception(string.Format("No {0} port in connection : {1} of: {2}", ToPortInternalName, Name, Parent == null ? "" : (Parent as ProcessUnit).Class));

            return Tuple.Create(fromP, toP);
        }

        public INamespaceProvider Parent { get; set; }


        /// <summary>
        /// Parent must be set before these calls; none of them has a fallback.
        /// </summary>
        public string GetNamespace()
        {
            return Parent.GetNamespace();
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return Parent.GetContainerIntegratedModel();
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return Parent.GetContainerProcessUnit();
        }

        public DataType DataType { get { return DataType.REAL; } }
        public ValueType ValueType { get { return ValueType.SCALAR; } }
        /// <summary>
        /// A new empty list is returned on each read.
        /// </summary>
        public IList<string> ArrayDimensionVariables { get { return new List<string>(); } }
        public IList<string> InitialDimensions { get { return new List<string>(); } }

        public void FillIntegratedModelCode(ref ModelCodeContainer codeContainer)
        {
          // no code action required for connections
        }
    }
}
