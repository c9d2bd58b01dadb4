// Stand-in for the plant's OPC UA device server, which is not part of this project: an in-process
// server with an address space of folders (Object nodes) and ns=2 string-id variables holding typed
// values (boxed CLR types, arrays for ValueRank 1). A started server is found by its endpoint URL,
// which is what Session.Create connects to; Browse, Read and Write act on its nodes.
using System;
using System.Collections.Generic;

namespace Opc.Ua {
    public sealed class StandInServer {
        private static readonly Dictionary<string, StandInServer> running = new Dictionary<string, StandInServer>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<Type, NodeId> dataTypes = new Dictionary<Type, NodeId> {
            { typeof(bool), DataTypeIds.Boolean },
            { typeof(sbyte), DataTypeIds.SByte },
            { typeof(byte), DataTypeIds.Byte },
            { typeof(short), DataTypeIds.Int16 },
            { typeof(ushort), DataTypeIds.UInt16 },
            { typeof(int), DataTypeIds.Int32 },
            { typeof(uint), DataTypeIds.UInt32 },
            { typeof(long), DataTypeIds.Int64 },
            { typeof(ulong), DataTypeIds.UInt64 },
            { typeof(float), DataTypeIds.Float },
            { typeof(double), DataTypeIds.Double },
            { typeof(string), DataTypeIds.String }
        };

        private sealed class Node {
            public NodeId Id;
            public NodeClass NodeClass;
            public readonly List<Node> Children = new List<Node>();
            public Type ValueType;
            public object Value;
        }

        private readonly Dictionary<NodeId, Node> nodes = new Dictionary<NodeId, Node>();

        public StandInServer(string endpointUrl) {
            EndpointUrl = endpointUrl;
            nodes.Add(ObjectIds.ObjectsFolder, new Node { Id = ObjectIds.ObjectsFolder, NodeClass = NodeClass.Object });
        }

        public string EndpointUrl { get; }

        // Listens on the endpoint URL (in process): a second server on the same URL is refused.
        public void Start() {
            lock (running)
                running.Add(EndpointUrl, this);
        }

        public void Stop() {
            lock (running)
                if (Find(EndpointUrl) == this)
                    running.Remove(EndpointUrl);
        }

        internal static StandInServer Find(string endpointUrl) {
            lock (running)
                return endpointUrl != null && running.TryGetValue(endpointUrl, out StandInServer server) ? server : null;
        }

        // A folder ns=2;s=<id> under the folder <parentId> (null: the Objects folder).
        public void AddFolder(string id, string parentId = null) {
            Add(new Node { Id = new NodeId(id, 2), NodeClass = NodeClass.Object }, parentId);
        }

        // A variable ns=2;s=<id>: its data type comes from the value's CLR type, an array value makes it ValueRank 1.
        public void AddVariable(string id, object value, string parentId = null) {
            Type type = value.GetType();
            if (!dataTypes.ContainsKey(type.IsArray ? type.GetElementType() : type))
                throw new ArgumentException("No OPC UA data type for " + type);
            Add(new Node { Id = new NodeId(id, 2), NodeClass = NodeClass.Variable, ValueType = type, Value = value }, parentId);
        }

        private void Add(Node node, string parentId) {
            lock (nodes) {
                Node parent = nodes[parentId == null ? ObjectIds.ObjectsFolder : new NodeId(parentId, 2)];
                if (parent.NodeClass != NodeClass.Object)
                    throw new ArgumentException(parentId + " is not a folder");
                nodes.Add(node.Id, node);
                parent.Children.Add(node);
            }
        }

        // Children are held by Organizes references, a subtype of HierarchicalReferences.
        internal ReferenceDescriptionCollection Browse(NodeId nodeId, NodeId referenceTypeId, bool includeSubtypes, int nodeClassMask) {
            lock (nodes) {
                if (!nodes.TryGetValue(nodeId, out Node node))
                    throw new ServiceResultException(StatusCodes.BadNodeIdUnknown, nodeId.ToString());
                var references = new ReferenceDescriptionCollection();
                bool typeMatches = referenceTypeId == null || referenceTypeId == ReferenceTypeIds.Organizes
                    || (includeSubtypes && referenceTypeId == ReferenceTypeIds.HierarchicalReferences);
                if (!typeMatches)
                    return references;
                foreach (Node child in node.Children)
                    if (nodeClassMask == 0 || (nodeClassMask & (int)child.NodeClass) != 0)
                        references.Add(new ReferenceDescription { NodeId = new ExpandedNodeId(child.Id), NodeClass = child.NodeClass });
                return references;
            }
        }

        internal DataValue Read(ReadValueId readValueId) {
            lock (nodes) {
                if (readValueId.NodeId == null || !nodes.TryGetValue(readValueId.NodeId, out Node node))
                    return new DataValue { StatusCode = new StatusCode(StatusCodes.BadNodeIdUnknown) };
                if (node.NodeClass != NodeClass.Variable)
                    return new DataValue { StatusCode = new StatusCode(StatusCodes.BadAttributeIdInvalid) };
                switch (readValueId.AttributeId) {
                    case Attributes.Value:
                        return new DataValue { Value = Copy(node.Value) };
                    case Attributes.DataType:
                        return new DataValue { Value = dataTypes[node.ValueType.IsArray ? node.ValueType.GetElementType() : node.ValueType] };
                    case Attributes.ValueRank:
                        return new DataValue { Value = node.ValueType.IsArray ? 1 : -1 };
                    default:
                        return new DataValue { StatusCode = new StatusCode(StatusCodes.BadAttributeIdInvalid) };
                }
            }
        }

        internal StatusCode Write(WriteValue writeValue) {
            lock (nodes) {
                if (writeValue.NodeId == null || !nodes.TryGetValue(writeValue.NodeId, out Node node))
                    return new StatusCode(StatusCodes.BadNodeIdUnknown);
                if (node.NodeClass != NodeClass.Variable)
                    return new StatusCode(StatusCodes.BadAttributeIdInvalid);
                if (writeValue.AttributeId != Attributes.Value)
                    return new StatusCode(StatusCodes.BadNotWritable);
                object value = writeValue.Value?.Value;
                if (value == null || value.GetType() != node.ValueType)
                    return new StatusCode(StatusCodes.BadTypeMismatch);
                node.Value = Copy(value);
                return new StatusCode(StatusCodes.Good);
            }
        }

        // Values cross the wire: an array read or written is not shared with the other side.
        private static object Copy(object value) {
            return value is Array array ? array.Clone() : value;
        }
    }
}
