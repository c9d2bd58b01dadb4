/*
 * Keeps one shared registry of models keyed by model name and fills it from directories of .xlsm
 * and .epc files. LoadPalette clears the registry, adds a "none" placeholder, then creates an
 * unloaded proxy for each file found in each directory and its immediate subdirectories. It raises
 * ModelLoaded for each proxy and AllModelsLoaded once at the end. A proxy holds only its path,
 * name and category until EnsureLoad reads the file and then has Environment's unit expander
 * update its parameters, so Environment must be set before EnsureLoad is called.
 */
namespace Sumo.Logic.Models {
    using Plants;
    using Projects;
    using Projects.V1;
    using Support.Conversion;
    using Support.DataManipulation;
    using Support.EventArguments;
    using Support.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Contains the collection of available models.
    /// </summary>
    internal class ModelPalette {
        /// <summary>
        /// Proxies are keyed by their file name without the extension.
        /// </summary>
        private CaselessDictionary<Model> _models = new CaselessDictionary<Model>();

        public BasicEnvironment Environment { get; set; }
        public Event<ModelEventArgs> ModelLoaded = new Event<ModelEventArgs>(true);
        public Event AllModelsLoaded = new Event(true);

        private ModelPalette() { }
        private void Ev_ModelLoaded(Model m) {
            ModelLoaded.Invoke(this, new ModelEventArgs(m));
        }
        private void Ev_AllModelsLoaded() {
            AllModelsLoaded.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The "none" placeholder is left out, so callers only see models that come from files.
        /// </summary>
        public List<string> GetModelNames() {
            List<string> res = new List<string>(_models.Keys);
            res.Remove("none");
            return res;
        }

        public Model GetModel(string name) {
            if (_models.ContainsKey(name)) {
                return _models[name];
            }
            return null;
        }

        /// <summary>
        /// If the name is already taken, the existing model is kept and the new one is dropped
        /// without any message.
        /// </summary>
        public void AddModel(string name, Model m) {
            if (!_models.ContainsKey(name)) {
                _models[name] = m;
            }
        }

        /// <summary>
        /// The constructor is private and _instance is set by a static initializer, so this is the
        /// only palette.
        /// </summary>
        public static ModelPalette Instance() {
            return _instance;
        }

        /// <summary>
        /// Clearing first discards every earlier model, including loaded ones, so model references
        /// fetched before a reload no longer belong to the palette.
        /// </summary>
        public void LoadPalette(List<string> directories) {
            _models.Clear();

            Model none = new Model();
            none.Name = "none";
            none.Parameters = new ParameterCollection(null, "Model Parameters");
            // "none" is added before scanning, so a file named none.xlsm would be reported as a
            // duplicate and skipped.
            _models.Add("none", none);
            foreach (string dir in directories) {
                if (!Directory.Exists(dir)) {
                    continue;
                }
                DirectoryInfo info = new DirectoryInfo(dir);
                foreach (FileInfo f in info.GetFiles()) {
                    if (f.Extension == ".xlsm"
                         || f.Extension == ".epc"
                       ) {
                        if (!SumoFileHandler.IgnoreFile(f)) {
                            // Files directly in a listed directory get an empty category.
                            LoadProxyModel(f.FullName, "");
                        }
                    }
                }
                // The root length plus one separator is cut from each subdirectory path to give
                // its category, e.g. root "C:\M" and subfolder "C:\M\Plant A" give "Plant A"; only
                // one level of subdirectories is scanned.
                int rootLen = info.FullName.Length;
                foreach (DirectoryInfo dinfo in info.GetDirectories()) {
                    foreach (FileInfo f in dinfo.GetFiles()) {
                        if (f.Extension == ".xlsm"
                             || f.Extension == ".epc"
                          ) {
                            if (!SumoFileHandler.IgnoreFile(f)) {
                                LoadProxyModel(f.FullName, dinfo.FullName.Substring(rootLen + 1));
                            }
                        }
                    }
                }
            }

            Ev_AllModelsLoaded();
        }

        public void LoadProxyModel(string path, string category) {
            Model proxy = new Model();
            proxy.ProxyForFile = path;
            proxy.ExcelFile = path;
            proxy.Category = category;
            // Backslashes are normalised so that one split handles both separators; the name runs
            // up to the last dot, e.g. ".../A/asm1.v2.xlsm" gives "asm1.v2".
            string[] parts = path.Replace("\\", "/").Split('/');
            int i = parts[parts.Length - 1].LastIndexOf('.');
            proxy.Name = parts[parts.Length - 1].Substring(0, i);
            // The first file with a given name wins; later files with that name are reported as
            // info and skipped, and no ModelLoaded event is raised for them.
            if (_models.ContainsKey(proxy.Name)) {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.Initialization,
                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_MODELPALETTE_MODELDUPLICATE", proxy.Category, proxy.Name, _models[proxy.Name].Category),
                    LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_MODELPALETTE_MODELDUPLICATE_SUGGESTION"),
                    BasicErrorTypes.Info));
                return;
            }
            _models.Add(proxy.Name, proxy);
            Ev_ModelLoaded(proxy);
        }

        /// <summary>
        /// Ensures that the specified model is loaded
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public bool EnsureLoad(Models.Model m) {
            bool res = true;
            if (!m.Loaded) {
                // LoadModel catches its own exceptions and returns false, so a bad file leaves the
                // model unloaded instead of throwing here.
                res = m.LoadModel(m.ProxyForFile);
            }
            if (res) {
                // The unit expander update runs on every successful call, even when the model was
                // already loaded.
                Environment.UnitExpander.UpdateModelParameters(m);
            }
            return res;
        }

        public void ResetAll() {
            foreach (Model m in _models.Values) {
                // Proxies that have never been loaded still have null Parameters and are skipped.
                if (m.Parameters != null) {
                    foreach (ParameterTable pt in m.Parameters.Tables) {
                        foreach (Parameter p in pt.Rows) {
                            p.Value = p.DefaultValue;
                        }
                    }
                }
            }
        }

        private static ModelPalette _instance = new ModelPalette();
    }

    /// <summary>
    /// Carries the model announced by ModelLoaded.
    /// </summary>
    class ModelEventArgs : EventArgs {
        public Models.Model Model { get; set; }
        public ModelEventArgs(Models.Model model) {
            this.Model = model;
        }
    }

}
