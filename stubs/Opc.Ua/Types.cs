// Stand-in for the OPC UA client library's core types (namespace Opc.Ua): node ids, status codes,
// the well-known ids and attributes, and the read/write/browse value types with their collections.
// Only the members that 003_SumoOpc calls, plus what the stand-in server needs internally.
using System;
using System.Collections.Generic;

namespace Opc.Ua {
    /// <summary>
    /// Only numeric and string ids exist in this stub; the library's IdType also has Guid and
    /// Opaque.
    /// </summary>
    public enum IdType {
        Numeric = 0,
        String = 1
    }

    public enum NodeClass {
        Object = 1,
        Variable = 2
    }

    /// <summary>
    /// Only Forward is defined here, and this stub's Browser never reads BrowseDirection. The
    /// library also has Inverse and Both and honours the setting.
    /// </summary>
    public enum BrowseDirection {
        Forward = 0
    }

    public enum TimestampsToReturn {
        Neither = 3
    }

    public enum MessageSecurityMode {
        None = 1
    }

    public enum ApplicationType {
        Client = 1
    }


    public struct StatusCode {
        public StatusCode(uint code) {
            Code = code;
        }

        public uint Code { get; }

        public static bool IsBad(StatusCode code) {
            return (code.Code & 0x80000000) != 0;
        }

        public override string ToString() {
            return StatusCodes.Name(Code);
        }
    }


    internal static class StatusCodes {
        public const uint Good = 0x00000000;
        public const uint BadSessionClosed = 0x80260000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadConfigurationError = 0x80890000;
        public const uint BadNotConnected = 0x808A0000;

        private static readonly Dictionary<uint, string> names = new Dictionary<uint, string> {
            { Good, "Good" },
            { BadSessionClosed, "BadSessionClosed" },
            { BadNodeIdUnknown, "BadNodeIdUnknown" },
            { BadAttributeIdInvalid, "BadAttributeIdInvalid" },
            { BadNotWritable, "BadNotWritable" },
            { BadTypeMismatch, "BadTypeMismatch" },
            { BadConfigurationError, "BadConfigurationError" },
            { BadNotConnected, "BadNotConnected" }
        };

        // The low 16 bits carry info flags; the name belongs to the upper half.
        public static string Name(uint code) {
            return names.TryGetValue(code & 0xFFFF0000, out string name) ? name : "0x" + code.ToString("X8");
        }
    }


    // A failed service call, as the client reports it: the status name, then the detail.
    internal sealed class ServiceResultException : Exception {
        public ServiceResultException(uint code, string detail) : base(new StatusCode(code) + ": " + detail) {
        }
    }


    public sealed class NodeId {
        public NodeId(string value, ushort namespaceIndex) {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
            IdType = IdType.String;
        }

        internal NodeId(uint value) {
            Identifier = value;
            NamespaceIndex = 0;
            IdType = IdType.Numeric;
        }

        internal object Identifier { get; }
        internal ushort NamespaceIndex { get; }
        internal IdType IdType { get; }

        public static bool operator ==(NodeId a, NodeId b) {
            if (a is null)
                return b is null;
            return a.Equals(b);
        }

        public static bool operator !=(NodeId a, NodeId b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return obj is NodeId other && other.NamespaceIndex == NamespaceIndex && other.IdType == IdType && Equals(other.Identifier, Identifier);
        }

        public override int GetHashCode() {
            return Identifier.GetHashCode() ^ NamespaceIndex;
        }

        public override string ToString() {
            string id = (IdType == IdType.String ? "s=" : "i=") + Identifier;
            return NamespaceIndex == 0 ? id : "ns=" + NamespaceIndex + ";" + id;
        }
    }


    public sealed class ExpandedNodeId {
        private readonly NodeId nodeId;

        internal ExpandedNodeId(NodeId nodeId) {
            this.nodeId = nodeId;
        }

        public IdType IdType => nodeId.IdType;

        public object Identifier => nodeId.Identifier;

        public static explicit operator NodeId(ExpandedNodeId id) {
            return id?.nodeId;
        }

        public override string ToString() {
            return nodeId.ToString();
        }
    }


    public static class DataTypeIds {
        public static readonly NodeId Boolean = new NodeId(1);
        public static readonly NodeId SByte = new NodeId(2);
        public static readonly NodeId Byte = new NodeId(3);
        public static readonly NodeId Int16 = new NodeId(4);
        public static readonly NodeId UInt16 = new NodeId(5);
        public static readonly NodeId Int32 = new NodeId(6);
        public static readonly NodeId UInt32 = new NodeId(7);
        public static readonly NodeId Int64 = new NodeId(8);
        public static readonly NodeId UInt64 = new NodeId(9);
        public static readonly NodeId Float = new NodeId(10);
        public static readonly NodeId Double = new NodeId(11);
        public static readonly NodeId String = new NodeId(12);
    }

    public static class ObjectIds {
        public static readonly NodeId ObjectsFolder = new NodeId(85);
    }

    public static class ReferenceTypeIds {
        public static readonly NodeId HierarchicalReferences = new NodeId(33);
        internal static readonly NodeId Organizes = new NodeId(35);
    }

    public static class Attributes {
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint ValueRank = 15;
    }


    public class ReferenceDescription {
        public ExpandedNodeId NodeId { get; set; }
        public NodeClass NodeClass { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription> {
    }

    public class ReadValueId {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId> {
        public ReadValueIdCollection(int capacity) : base(capacity) {
        }
    }

    public class DataValue {
        public object Value { get; set; }
        public StatusCode StatusCode { get; set; }
    }

    public class DataValueCollection : List<DataValue> {
    }

    public class WriteValue {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public DataValue Value { get; set; } = new DataValue();
    }

    public class WriteValueCollection : List<WriteValue> {
        public WriteValueCollection(int capacity) : base(capacity) {
        }
    }

    public class StatusCodeCollection : List<StatusCode> {
    }

    // The stand-in server returns no diagnostics.
    public class DiagnosticInfoCollection {
    }

    // Passed as null by the caller: no request options.
    public class RequestHeader {
    }

    // Passed as null by the caller: anonymous sign-in.
    public interface IUserIdentity {
    }
}
