/*
 * Wraps an OPC UA client session behind calls that return an IError instead of throwing, where a
 * null IError means success. Connect builds a WrapperInstance holding the session, and Close,
 * Browse, Read and Write are extension methods on it. Each of these first rejects an instance with
 * no session, then runs a Raw helper inside a try and turns any exception chain into a
 * WrapperError. Browse walks the address space from a start node and returns string-identified
 * tags with their data type and array flag, whose identifiers a caller can place in an OpcInfo for
 * Read or Write. Read fills the caller's Values and StatusCodes in place, and Write sends Values
 * and fills StatusCodes, index for index with Identifiers.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;

namespace SumoOpc {
    /// <summary>
    /// Handle returned by Connect; Session is internal, so only this assembly sets it, and every
    /// wrapper call checks it for null before use.
    /// </summary>
    public sealed class WrapperInstance {
        internal Session Session { get; set; }
    }


    /// <summary>
    /// Parallel arrays where entry i of Values and StatusCodes belongs to Identifiers[i]. The
    /// fields are arrays, so Read and Write change the caller's arrays even though the struct
    /// itself is passed by value; the caller must allocate them with at least one slot per
    /// identifier.
    /// </summary>
    public struct OpcInfo {
        public string[] Identifiers;
        public object[] Values;
        public uint[] StatusCodes;
    }


    /// <summary>
    /// Carries a fixed message; every error produced by OpcUaWrapper is of this type.
    /// </summary>
    internal sealed class WrapperError : IError {
        private readonly string msg;

        public WrapperError(string message) {
            this.msg = message;
        }

        public string Error() {
            return this.msg;
        }
    }


    /// <summary>
    /// Value kinds reported by Browse: Invalid (-1) marks a missing or unmapped server data type,
    /// and the members from Double onward number from 0.
    /// </summary>
    public enum DataType {
        Invalid = -1,
        Double,
        Single,
        SByte,
        Byte,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Boolean,
        String,
        /// <summary>
        /// Aliases share the values of the members they name, e.g. FLOAT equals Single (1) and LONG
        /// equals Int32 (6), so either spelling compares equal; note that BYTE is the signed SByte
        /// and UBYTE is Byte.
        /// </summary>
        DOUBLE = Double, FLOAT = Single, BYTE = SByte, UBYTE = Byte, SHORT = Int16, USHORT = UInt16, LONG = Int32, ULONG = UInt32, LONGLONG = Int64, ULONGLONG = UInt64, BOOL = Boolean, STRING = String
    };


    /// <summary>
    /// Parallel arrays of equal length, one entry per browsed data tag.
    /// </summary>
    public struct BrowseInfo {
        public string[] Identifiers;
        public DataType[] DataTypes;
        public bool[] ArrayFlags;
    };


    public static class OpcUaWrapper {
        private const string SessionErrorMessage = "No OPC connection established.";

        /// <summary>
        /// Returns either an error with a null instance or a null error with a connected instance.
        /// Failures, including the AggregateException that .Result wraps around async faults, are
        /// flattened into one text: the outer message, then each inner message on its own line, so
        /// the root cause stays visible.
        /// </summary>
        public static (IError err, WrapperInstance winst) Connect(string configFile, string serverUrl) {
            try {
                return RawConnect(configFile, serverUrl);
            }
            catch (Exception err) {
                string _err = err.Message;
                Exception inner = err.InnerException;
                while (inner != null) {
                    _err += '\n' + inner.Message;
                    inner = inner.InnerException;
                }
                return (new WrapperError("Connection error:\n" + _err), null);
            }
        }


        /// <summary>
        /// Returns null when the server's close status is not bad; a bad status becomes an error
        /// carrying its code. The Session reference stays on the instance either way.
        /// </summary>
        public static IError Close(this WrapperInstance winst) {
            if (winst.Session == null)
                return new WrapperError(SessionErrorMessage);

            var status = winst.Session.Close();
            if (StatusCode.IsBad(status))
                return new WrapperError("Session close error: " + status.Code);

            return null;
        }


        /// <summary>
        /// On failure the BrowseInfo is default, so its arrays are null and callers must check err
        /// first. A null or empty identifier starts the walk at the Objects folder.
        /// </summary>
        public static (IError err, BrowseInfo bi) Browse(this WrapperInstance winst, string identifier) {
            if (winst.Session == null)
                return (new WrapperError(SessionErrorMessage), default(BrowseInfo));

            try {
                var bi = RawBrowse(winst, identifier);
                return (null, bi);
            }
            catch (Exception err) {
                string _err = err.Message;
                Exception inner = err.InnerException;
                while (inner != null) {
                    _err += '\n' + inner.Message;
                    inner = inner.InnerException;
                }
                return (new WrapperError("Browse error:\n" + _err), default(BrowseInfo));
            }
        }


        /// <summary>
        /// A null or empty Identifiers list counts as success without contacting the server. A null
        /// or too-short Values or StatusCodes array throws inside RawRead and comes back as a Read
        /// error.
        /// </summary>
        public static IError Read(this WrapperInstance winst, OpcInfo opcInfo) {
            if (winst.Session == null)
                return new WrapperError(SessionErrorMessage);

            if (opcInfo.Identifiers == null || opcInfo.Identifiers.Length == 0)
                return null;

            try {
                RawRead(winst, opcInfo);
                return null;
            }
            catch (Exception err) {
                string _err = err.Message;
                Exception inner = err.InnerException;
                while (inner != null) {
                    _err += '\n' + inner.Message;
                    inner = inner.InnerException;
                }
                return new WrapperError("Read error:\n" + _err);
            }
        }

        /// <summary>
        /// Values supplies the value for each identifier by index, and only StatusCodes is written
        /// back; the empty-input and error rules match Read.
        /// </summary>
        public static IError Write(this WrapperInstance winst, OpcInfo opcInfo) {
            if (winst.Session == null)
                return new WrapperError(SessionErrorMessage);

            if (opcInfo.Identifiers == null || opcInfo.Identifiers.Length == 0)
                return null;

            try {
                RawWrite(winst, opcInfo);
                return null;
            }
            catch (Exception err) {
                string _err = err.Message;
                Exception inner = err.InnerException;
                while (inner != null) {
                    _err += '\n' + inner.Message;
                    inner = inner.InnerException;
                }
                return new WrapperError("Write error:\n" + _err);
            }
        }

        /// <summary>
        /// Applies the OPC UA severity check to a raw code, e.g. 0 (Good) is not bad while
        /// 0x80000000 is.
        /// </summary>
        public static bool IsBadStatus(uint code) {
            return StatusCode.IsBad(new StatusCode(code));
        }

        public static string StatusText(uint code) {
            return new StatusCode(code).ToString();
        }


        /// <summary>
        /// Loads the client configuration from configFile, then opens a session to serverUrl with
        /// no message security. The .Result calls block on the async library methods, so their
        /// failures surface as AggregateException and are unpacked by Connect.
        /// </summary>
        private static (IError err, WrapperInstance winst) RawConnect(string configFile, string serverUrl) {
            var config = ApplicationInstance.LoadAppConfig(
                true,
                configFile,
                ApplicationType.Client,
                null,
                true
            ).Result;
            if (config == null)
                return (new WrapperError("Bad configuration file."), null);

            // The endpoint is described directly with security mode None and the None policy, not
            // picked from a list offered by the server.
            var endpointDescription = new EndpointDescription(serverUrl) {
                SecurityMode = MessageSecurityMode.None,
                SecurityPolicyUri = "http://opcfoundation.org/UA/SecurityPolicy#None"
            };
            var endpointConfiguration = EndpointConfiguration.Create(config);
            var endpoint = new ConfiguredEndpoint(
                null,
                endpointDescription,
                endpointConfiguration
            );
            // true asks the library to update the endpoint from the server before connecting; the
            // session name is fixed, the requested session timeout is 3,600,000 ms (one hour), and
            // a null identity means anonymous.
            var session = Session.Create(config, endpoint, true, "mojito", 3_600_000, null, null).Result;
            return (null, new WrapperInstance { Session = session });
        }


        /// <summary>
        /// Compares against the standard DataTypeIds; null or any other type, such as DateTime or a
        /// structure, gives Invalid, and OPC UA Float maps to Single.
        /// </summary>
        private static DataType datatype_from(NodeId dataType) {
            if (dataType == null)
                return DataType.Invalid;
            if (dataType == DataTypeIds.Boolean)
                return DataType.Boolean;
            if (dataType == DataTypeIds.SByte)
                return DataType.SByte;
            if (dataType == DataTypeIds.Byte)
                return DataType.Byte;
            if (dataType == DataTypeIds.Int16)
                return DataType.Int16;
            if (dataType == DataTypeIds.UInt16)
                return DataType.UInt16;
            if (dataType == DataTypeIds.Int32)
                return DataType.Int32;
            if (dataType == DataTypeIds.UInt32)
                return DataType.UInt32;
            if (dataType == DataTypeIds.Int64)
                return DataType.Int64;
            if (dataType == DataTypeIds.UInt64)
                return DataType.UInt64;
            if (dataType == DataTypeIds.Float)
                return DataType.Single;
            if (dataType == DataTypeIds.Double)
                return DataType.Double;
            if (dataType == DataTypeIds.String)
                return DataType.String;
            return DataType.Invalid;
        }


        /// <summary>
        /// Works in three passes: collect references under the start node, keep those with string
        /// NodeIds as data tags, then issue two batched reads for ValueRank and DataType. nDataTags
        /// is assigned after the walk but before the local builders run, which is why they can use
        /// it as capacity.
        /// </summary>
        private static BrowseInfo RawBrowse(WrapperInstance winst, string identifier) {
            int nDataTags;
            BrowseInfo browseInfo = default(BrowseInfo);

            // NodeClassMask 0 returns nodes of every class, and hierarchical references with
            // subtypes include the Organizes and HasComponent links between folders, objects and
            // variables.
            var browser = new Browser(winst.Session) {
                BrowseDirection = BrowseDirection.Forward,
                ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                IncludeSubtypes = true,
                NodeClassMask = 0,
                ContinueUntilDone = false
            };
            var references = new ReferenceDescriptionCollection();

            // Depth-first: Object nodes are descended into and never recorded, while every other
            // node is added without being descended into. A node reachable along two paths is
            // added twice.
            void browse_rec(NodeId currentNodeId) {
                var nodes = browser.Browse(currentNodeId);

                foreach (var node in nodes) {
                    if (node.NodeClass == NodeClass.Object)
                        browse_rec((NodeId)node.NodeId);
                    else
                        references.Add(node);
                }
            }

            // Both builders read identifiers in namespace index 2, the same index used for the
            // start node, Read and Write; results match Identifiers by index because the lists are
            // built in that order.
            ReadValueIdCollection build_nodes_for_array_query() {
                ReadValueIdCollection nodesToBrowseForArray = new ReadValueIdCollection(nDataTags);
                foreach (var id in browseInfo.Identifiers) {
                    var readValueId = new ReadValueId() {
                        NodeId = new NodeId(id, 2),
                        AttributeId = Attributes.ValueRank
                    };
                    nodesToBrowseForArray.Add(readValueId);
                }
                return nodesToBrowseForArray;
            }

            ReadValueIdCollection build_nodes_for_datatype_query() {
                ReadValueIdCollection nodesToBrowseForDataType = new ReadValueIdCollection(nDataTags);
                foreach (var id in browseInfo.Identifiers) {
                    var readValueId = new ReadValueId() {
                        NodeId = new NodeId(id, 2),
                        AttributeId = Attributes.DataType
                    };
                    nodesToBrowseForDataType.Add(readValueId);
                }
                return nodesToBrowseForDataType;
            }

            NodeId startingNode = string.IsNullOrEmpty(identifier) ? ObjectIds.ObjectsFolder : new NodeId(identifier, 2);
            browse_rec(startingNode);

            // Counting first lets the three BrowseInfo arrays be sized exactly; numeric, GUID and
            // opaque NodeIds are skipped by both loops.
            nDataTags = 0;
            for (int nReference = 0; nReference < references.Count; ++nReference) // filter out all non-datatag
                if (references[nReference].NodeId.IdType == IdType.String)
                    ++nDataTags;
            browseInfo.Identifiers = new string[nDataTags];
            browseInfo.DataTypes = new DataType[nDataTags];
            browseInfo.ArrayFlags = new bool[nDataTags];
            int nDataTag = 0;
            for (int nReference = 0; nReference < references.Count; ++nReference) // fill-in datatag identifiers
                if (references[nReference].NodeId.IdType == IdType.String)
                    browseInfo.Identifiers[nDataTag++] = references[nReference].NodeId.Identifier.ToString();

            DataValueCollection results;
            DiagnosticInfoCollection diag;

            // query the ValueRank of each datatag to know if a value is an array or not
            winst.Session.Read(
                null,
                0,
                TimestampsToReturn.Neither,
                build_nodes_for_array_query(),
                out results,
                out diag
            ); // ValueRank == attributeId = 15
            // ValueRank -1 means scalar; any other value, e.g. 1 for a one-dimensional array or -2
            // for any rank, sets the flag, and a null result falls back to -1 and counts as
            // scalar.
            for (int i = 0; i < nDataTags; ++i) {
                int arrayDimLen = (int?)results[i]?.Value ?? -1;
                browseInfo.ArrayFlags[i] = (arrayDimLen != -1);
            }

            winst.Session.Read(
                null,
                0,
                TimestampsToReturn.Neither,
                build_nodes_for_datatype_query(),
                out results,
                out diag
            ); // DataType == attributeId = 14
            // A Value that is not a NodeId, as after a failed read, becomes null and therefore
            // Invalid.
            for (int i = 0; i < nDataTags; ++i) {
                browseInfo.DataTypes[i] = datatype_from(results[i].Value as NodeId);
            }
            return browseInfo;
        }


        /// <summary>
        /// One batched read of the Value attribute; results come back in request order, so result i
        /// is copied into Values[i] and StatusCodes[i], and the per-item code is what tells the
        /// caller whether that item succeeded.
        /// </summary>
        private static void RawRead(WrapperInstance winst, OpcInfo opcInfo) {
            ReadValueIdCollection build_nodes_for_value_query() {
                ReadValueIdCollection nodesToRead = new ReadValueIdCollection(opcInfo.Identifiers.Length);
                foreach (var id in opcInfo.Identifiers) {
                    var readValueId = new ReadValueId() {
                        NodeId = new NodeId(id, 2),
                        AttributeId = Attributes.Value
                    };
                    nodesToRead.Add(readValueId);
                }
                return nodesToRead;
            }

            var status = winst.Session.Read(
                null,
                0,
                TimestampsToReturn.Neither,
                build_nodes_for_value_query(),
                out DataValueCollection results,
                out DiagnosticInfoCollection diag
            );
            for (int i = 0; i < results.Count; ++i) {
                opcInfo.Values[i] = results[i].Value;
                opcInfo.StatusCodes[i] = results[i].StatusCode.Code;
            }
        }

        /// <summary>
        /// Values must be at least as long as Identifiers, since each WriteValue takes Values[i];
        /// results come back in request order and only their codes are copied into StatusCodes.
        /// </summary>
        private static void RawWrite(WrapperInstance winst, OpcInfo opcInfo) {
            WriteValueCollection build_nodes_for_value_write() {
                WriteValueCollection nodesToWrite = new WriteValueCollection(opcInfo.Identifiers.Length);
                for (int i = 0; i < opcInfo.Identifiers.Length; ++i) {
                    var nodeToWrite = new WriteValue() {
                        NodeId = new NodeId(opcInfo.Identifiers[i], 2),
                        AttributeId = Attributes.Value,
                        Value = { Value = opcInfo.Values[i] }
                    };
                    nodesToWrite.Add(nodeToWrite);
                }
                return nodesToWrite;
            }

            var status = winst.Session.Write(
                null,
                build_nodes_for_value_write(),
                out StatusCodeCollection results,
                out DiagnosticInfoCollection diag
            );
            for (int i = 0; i < results.Count; ++i)
                opcInfo.StatusCodes[i] = results[i].Code;
        }
    }
}
