// Stand-in for the OPC UA client library's configuration loader (namespace Opc.Ua.Configuration):
// reads an application configuration XML file (root ApplicationConfiguration, with an
// ApplicationName). Silent loading gives null for a missing or unreadable file.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Opc.Ua.Configuration {
    public class ApplicationInstance {
        public static Task<ApplicationConfiguration> LoadAppConfig(bool silent, string filePath, ApplicationType applicationType, Type configurationType, bool applyTraceSettings) {
            try {
                XElement root = XDocument.Load(filePath).Root;
                string name = root.Elements().FirstOrDefault(e => e.Name.LocalName == "ApplicationName")?.Value;
                if (root.Name.LocalName != "ApplicationConfiguration" || string.IsNullOrWhiteSpace(name))
                    throw new ServiceResultException(StatusCodes.BadConfigurationError, "not an application configuration: " + filePath);
                return Task.FromResult(new ApplicationConfiguration { ApplicationName = name });
            }
            catch (Exception err) {
                return silent ? Task.FromResult<ApplicationConfiguration>(null) : Task.FromException<ApplicationConfiguration>(err);
            }
        }
    }
}
