// Stand-in for the OPC UA client library's session and browser (namespace Opc.Ua.Client): a session
// on the in-process stand-in server started under the endpoint URL. Connecting to a URL where no
// server runs fails; a closed session, or one whose server has stopped, fails every service call.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Opc.Ua.Client {
    public class Session {
        private readonly StandInServer server;
        private bool closed;

        private Session(StandInServer server) {
            this.server = server;
        }

        /// <summary>
        /// Only the endpoint URL is used here; the library also applies the configuration,
        /// identity, timeout and locales.
        /// </summary>
        public static Task<Session> Create(ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, bool updateBeforeConnect, string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales) {
            string url = endpoint.Description.EndpointUrl;
            StandInServer server = StandInServer.Find(url);
            if (server == null)
                return Task.FromException<Session>(new ServiceResultException(StatusCodes.BadNotConnected, "no server answers at " + url));
            return Task.FromResult(new Session(server));
        }

        public StatusCode Close() {
            if (closed)
                return new StatusCode(StatusCodes.BadSessionClosed);
            closed = true;
            return new StatusCode(StatusCodes.Good);
        }

        /// <summary>
        /// This stub returns a StatusCode and ignores maxAge and timestampsToReturn; the library's
        /// Read returns a ResponseHeader.
        /// </summary>
        public StatusCode Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos) {
            StandInServer target = Connected();
            results = new DataValueCollection();
            foreach (ReadValueId nodeToRead in nodesToRead)
                results.Add(target.Read(nodeToRead));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new StatusCode(StatusCodes.Good);
        }

        public StatusCode Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos) {
            StandInServer target = Connected();
            results = new StatusCodeCollection();
            foreach (WriteValue nodeToWrite in nodesToWrite)
                results.Add(target.Write(nodeToWrite));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new StatusCode(StatusCodes.Good);
        }

        internal ReferenceDescriptionCollection Browse(NodeId nodeId, NodeId referenceTypeId, bool includeSubtypes, int nodeClassMask) {
            return Connected().Browse(nodeId, referenceTypeId, includeSubtypes, nodeClassMask);
        }

        private StandInServer Connected() {
            if (closed)
                throw new ServiceResultException(StatusCodes.BadSessionClosed, "the session is closed");
            if (StandInServer.Find(server.EndpointUrl) != server)
                throw new ServiceResultException(StatusCodes.BadNotConnected, "the server at " + server.EndpointUrl + " has stopped");
            return server;
        }
    }


    // The stand-in server answers a browse with all references at once, so there is nothing to continue.
    public class Browser {
        private readonly Session session;

        public Browser(Session session) {
            this.session = session;
        }

        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public int NodeClassMask { get; set; }
        public bool ContinueUntilDone { get; set; }

        public ReferenceDescriptionCollection Browse(NodeId nodeId) {
            return session.Browse(nodeId, ReferenceTypeId, IncludeSubtypes, NodeClassMask);
        }
    }
}
