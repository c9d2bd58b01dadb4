using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace SumoModelTranslator20
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class SmtMessages
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal SmtMessages()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("SMT.SumoModelTranslator.SmtMessages", typeof(SmtMessages).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string InvalidConnectionType
        {
            get { return ResourceManager.GetString("InvalidConnectionType", resourceCulture); }
        }

        internal static string InvalidOutputFile
        {
            get { return ResourceManager.GetString("InvalidOutputFile", resourceCulture); }
        }

        internal static string InvalidPortDefinition
        {
            get { return ResourceManager.GetString("InvalidPortDefinition", resourceCulture); }
        }

        internal static string ModelNumberMismatch
        {
            get { return ResourceManager.GetString("ModelNumberMismatch", resourceCulture); }
        }

        internal static string PlantInstanceDefinitionNotFound
        {
            get { return ResourceManager.GetString("PlantInstanceDefinitionNotFound", resourceCulture); }
        }

        internal static string SVInstanceHandlingOverrideError
        {
            get { return ResourceManager.GetString("SVInstanceHandlingOverrideError", resourceCulture); }
        }

        internal static string SVPuHandlingOverrideError
        {
            get { return ResourceManager.GetString("SVPuHandlingOverrideError", resourceCulture); }
        }
    }
}
