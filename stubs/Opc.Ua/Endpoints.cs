// Stand-in for the OPC UA client library's application configuration and endpoint types
// (namespace Opc.Ua). The endpoint carries the URL under which Session.Create looks up the
// in-process stand-in server.
namespace Opc.Ua {
    public class ApplicationConfiguration {
        internal string ApplicationName { get; set; }
    }


    public class EndpointDescription {
        public EndpointDescription(string url) {
            EndpointUrl = url;
        }

        internal string EndpointUrl { get; }

        public MessageSecurityMode SecurityMode { get; set; }

        public string SecurityPolicyUri { get; set; }
    }


    public class EndpointConfiguration {
        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration) {
            return new EndpointConfiguration();
        }
    }


    // Passed as null by the caller: the endpoint belongs to no saved list.
    public class ConfiguredEndpointCollection {
    }


    public class ConfiguredEndpoint {
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description, EndpointConfiguration configuration) {
            Description = description;
            Configuration = configuration;
        }

        internal EndpointDescription Description { get; }

        internal EndpointConfiguration Configuration { get; }
    }
}
