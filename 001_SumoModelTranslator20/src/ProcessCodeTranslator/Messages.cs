namespace ProcessCodeTranslator
{
    using System.Text;

    /// <summary>
    /// Defines an interface to the localized message string collection.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Messages
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        ///   Initializes a new instance of the <see cref="Messages" /> class.
        /// </summary>
        internal Messages()
        {
        }

        /// <summary>
        ///   Gets the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SMT.ProcessCodeTranslator.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }

        /// <summary>
        ///   Gets or sets the culture for this resource string.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }

            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string for the attribute group invalid message.
        /// </summary>
        internal static string AttributeGroupInvalid
        {
            get
            {
                return ResourceManager.GetString("AttributeGroupInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the code line message.
        /// </summary>
        internal static string CodeLine
        {
            get
            {
                return ResourceManager.GetString("CodeLine", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the code location error message.
        /// </summary>
        internal static string CodelocationError
        {
            get
            {
                return ResourceManager.GetString("CodelocationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the current prefix not found message.
        /// </summary>
        internal static string CurrentPrefix
        {
            get
            {
                return ResourceManager.GetString("CurrentPrefix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the process unit not found message.
        /// </summary>
        internal static string CurrentProcessUnit
        {
            get
            {
                return ResourceManager.GetString("CurrentProcessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the default invalid message.
        /// </summary>
        internal static string DefaultInvalid
        {
            get
            {
                return ResourceManager.GetString("DefaultInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the default missing message.
        /// </summary>
        internal static string DefaultMissing
        {
            get
            {
                return ResourceManager.GetString("DefaultMissing", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the dimension not found message.
        /// </summary>
        internal static string DimensionNotFound
        {
            get
            {
                return ResourceManager.GetString("DimensionNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the duplicate message.
        /// </summary>
        internal static string Duplicate
        {
            get
            {
                return ResourceManager.GetString("Duplicate", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string the error context message.
        /// </summary>
        internal static string ErrorContext
        {
            get
            {
                return ResourceManager.GetString("ErrorContext", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the expression message.
        /// </summary>
        internal static string Expression
        {
            get
            {
                return ResourceManager.GetString("Expression", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the file not found message.
        /// </summary>
        internal static string FileError
        {
            get
            {
                return ResourceManager.GetString("FileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the instance message.
        /// </summary>
        internal static string Instance
        {
            get
            {
                return ResourceManager.GetString("Instance", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the instance error message.
        /// </summary>
        internal static string InstanceError
        {
            get
            {
                return ResourceManager.GetString("InstanceError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the invalid variable type message.
        /// </summary>
        internal static string InvalidModelVariableType
        {
            get
            {
                return ResourceManager.GetString("InvalidModelVariableType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the left hand side error message.
        /// </summary>
        internal static string LefthandsideError
        {
            get
            {
                return ResourceManager.GetString("LefthandsideError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the model count error message.
        /// </summary>
        internal static string ModelCountError
        {
            get
            {
                return ResourceManager.GetString("ModelCountError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the model name not found message.
        /// </summary>
        internal static string ModelError
        {
            get
            {
                return ResourceManager.GetString("ModelError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the model name invalid message.
        /// </summary>
        internal static string ModelInvalid
        {
            get
            {
                return ResourceManager.GetString("ModelInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the model name allowed list message.
        /// </summary>
        internal static string ModelValidNames
        {
            get
            {
                return ResourceManager.GetString("ModelValidNames", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the name message.
        /// </summary>
        internal static string Name
        {
            get
            {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the namespace error message.
        /// </summary>
        internal static string NamespaceError
        {
            get
            {
                return ResourceManager.GetString("NamespaceError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the process unit not found message.
        /// </summary>
        internal static string ParentProcessUnit
        {
            get
            {
                return ResourceManager.GetString("ParentProcessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the path name error message.
        /// </summary>
        internal static string PathError
        {
            get
            {
                return ResourceManager.GetString("PathError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the pipe name not found message.
        /// </summary>
        internal static string PipeNotFound
        {
            get
            {
                return ResourceManager.GetString("PipeNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the port direction expected message.
        /// </summary>
        internal static string PortDirectionExpected
        {
            get
            {
                return ResourceManager.GetString("PortDirectionExpected", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the port direction not found message.
        /// </summary>
        internal static string PortDirectionFound
        {
            get
            {
                return ResourceManager.GetString("PortDirectionFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the port direciton mismatch message.
        /// </summary>
        internal static string PortDirectionMissmatch
        {
            get
            {
                return ResourceManager.GetString("PortDirectionMissmatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the prefix end not found message.
        /// </summary>
        internal static string PrefixNotFound
        {
            get
            {
                return ResourceManager.GetString("PrefixNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the process unit message.
        /// </summary>
        internal static string ProcessUnit
        {
            get
            {
                return ResourceManager.GetString("ProcessUnit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the property error message.
        /// </summary>
        internal static string PropertyError
        {
            get
            {
                return ResourceManager.GetString("PropertyError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the property name message.
        /// </summary>
        internal static string PropertyName
        {
            get
            {
                return ResourceManager.GetString("PropertyName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the property value message.
        /// </summary>
        internal static string PropertyValue
        {
            get
            {
                return ResourceManager.GetString("PropertyValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the process unit model type error message.
        /// </summary>
        internal static string PuChangeModelError
        {
            get
            {
                return ResourceManager.GetString("PuChangeModelError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the right hand side error message.
        /// </summary>
        internal static string RighthandsideError
        {
            get
            {
                return ResourceManager.GetString("RighthandsideError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the row message.
        /// </summary>
        internal static string Row
        {
            get
            {
                return ResourceManager.GetString("Row", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the scope error message.
        /// </summary>
        internal static string ScopeError
        {
            get
            {
                return ResourceManager.GetString("ScopeError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the sheet message.
        /// </summary>
        internal static string Sheet
        {
            get
            {
                return ResourceManager.GetString("Sheet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the species message.
        /// </summary>
        internal static string SpeciesError
        {
            get
            {
                return ResourceManager.GetString("SpeciesError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the symbol message.
        /// </summary>
        internal static string Symbol
        {
            get
            {
                return ResourceManager.GetString("Symbol", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string for the type error message.
        /// </summary>
        internal static string TypeError
        {
            get
            {
                return ResourceManager.GetString("TypeError", resourceCulture);
            }
        }
    }
}
