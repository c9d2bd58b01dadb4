namespace Sumo.Logic.Models {
    using Projects;
    using Projects.V1;
    using Support.Conversion;
    using Support.DataManipulation;
    using Support.Logging;
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Utl;

    /// <summary>
    /// Describes a SuMo model defined by an excel .xlsm file.
    /// </summary>
    class Model : IComparable {
        /// <summary>
        /// If true, the model has been fully loaded
        /// </summary>
        public bool Loaded = false;

        /// <summary>
        /// Set to true in LoadModel if the model has a non-null PH section.
        /// </summary>
        public bool pHModel = false;

        /// <summary>
        /// The (unique) name of the model.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A category that ties this model to a specific unit or plant.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The collection of designed input parameters (but not calculated parameters!) in the model.
        /// </summary>
        public ParameterCollection Parameters { get; set; }

        /// <summary>
        /// The (input!!) state variable table in this model.
        /// </summary>
        public StateVariableTable StateVariables { get; private set; }

        /// <summary>
        /// A List of calculated parameters
        /// </summary>
        public List<IParameterTable> CalculatedVariables { get; private set; }

        /// <summary>
        /// The .xlsm file from which this model was (or is to be) loaded.
        /// </summary>
        public string ProxyForFile { get; set; }

        /// <summary>
        /// The .xlsm file from which this model hails.
        /// </summary>
        public string ExcelFile { get; set; }

        /// <summary>
        /// When creating a model using the engineering model editor, there will be an "original" file that
        /// acts as a parent/template to the file being created.
        /// </summary>
        public Model Original { get; set; }

        /// <summary>
        /// The clones of this model in the target project.
        /// </summary>
        public List<Model> Clones { get; private set; }

        /// <summary>
        /// Set to true after the model has been saved to an xml file.
        /// </summary>
        public bool SavedFlag { get; set; }

        /// <summary>
        /// The saved md5check
        /// </summary>
        public string MD5Check { get; set; }

        /// <summary>
        /// Initializes a new model.
        /// </summary>
        public Model() {
            Parameters = null;
            CalculatedVariables = new List<IParameterTable>();
            Original = null;
            SavedFlag = false;
            Clones = new List<Model>();
            MD5Check = "";
        }

        /// <summary>
        /// If this model is proxied, ensures that the model is fully loaded.
        /// </summary>
        public bool EnsureLoaded() {
            if (Loaded) {
                return true;
            }
            return LoadModel(ProxyForFile);
        }

        /// <summary>
        /// Opens the model across the specified path.
        /// </summary>
        public bool LoadModel(string path) {
            try {
                // SuMo support for empty paths as "none" models. Apparently this happens somewhere.
                if (string.IsNullOrEmpty(path)) {
                    this.Name = "none";
                    StateVariables = new StateVariableTable();
                    return true;
                }

                // The MD5 is taken before parsing, so it is saved with the model and written into
                // project XML.
                MD5Check = DConv.MD5ofFile(path);
                this.Parameters = new ParameterCollection(null, "Model Parameters");
                ProcessCodeReader.SourceCode sc = Support.Initialization.GlobalSumo.Settings.ProcessCode.GetSourceCode(path);
                // A file without a Components sheet gives null here, which is replaced by an empty
                // table so StateVariables is never null after a successful load.
                StateVariables = StateVariableTable.LoadSheet(sc.GetCode("Components"));
                if (StateVariables == null) {
                    StateVariables = new StateVariableTable();
                }

                //OK, read the pH Model, if there is one.
                pHModel = sc.GetCode("pH").Count != 0;

                this.Loaded = true;
            } catch (GUIFriendlyException gx) {
                SumoLogger.LogException(gx);
                SumoLogger.LogError(LogCategory.EXCEPTION, gx.DataToString());
                this.Loaded = false;
                return false;
            } catch (Exception x) {
                SumoLogger.LogException(x);
                this.Loaded = false;
                return false;
            }
            return true;
        }


        public void ObjectXML(IStringBuilder sbuilder, string tab) {
            // Loading first makes Parameters non-null for a proxied model; if loading fails,
            // Parameters may still be null and is then not written.
            ModelPalette.Instance().EnsureLoad(this);
            sbuilder.Append(tab);
            ProjectXmlHelper.StartXmlTag(sbuilder, "model");
            ProjectXmlHelper.AddXmlParam(sbuilder, "name", Name);
            // The hash is saved alongside the parameters so a reload can tell whether the model
            // file changed since.
            ProjectXmlHelper.AddXmlParam(sbuilder, "md5check", MD5Check);
            sbuilder.Append(">\n");
            if (Parameters != null) {
                Parameters.ObjectXml(sbuilder, tab + "  ");
            }
            sbuilder.Append(tab);
            ProjectXmlHelper.CloseXmlTag(sbuilder, "model");
            SavedFlag = true;
        }

        public void FromXML(XmlNode node, BasicProjectErrorManager errors) {
            foreach (XmlNode child in node.ChildNodes) {
                // State variable nodes are skipped; only parameter nodes update Parameters.
                if (child.Name == "statevariable") {
                    continue;
                }
                Parameters.UpdateParametersFromXMLNode(child, errors, Name);
            }

        }

        /// <summary>
        /// All models compare as equal, so sorting a list of models keeps no meaningful order.
        /// </summary>
        public int CompareTo(object obj) {
            return 0;
        }

    }
}
