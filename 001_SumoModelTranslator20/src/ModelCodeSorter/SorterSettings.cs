using System.Collections.Generic;

namespace ModelCodeSorter {
    /// <summary>
    /// Defines the <see cref="SorterSettings" />.
    /// </summary>
    public static class SorterSettings {
        /// <summary>
        /// Defines the _initialized.
        /// </summary>
        private static bool _initialized = false;

        /// <summary>
        /// Defines the _blocks.
        /// </summary>
        private static Dictionary<string, BlockProperty> _blocks = new Dictionary<string, BlockProperty>();

        /// <summary>
        /// The Init.
        /// </summary>
        public static void Init() {
            // Runs only once per process; later calls keep the first table. Each entry lists the
            // blocks whose values the named block may read, so Equilibrium may use Integrated and
            // Algebraic but not the other way round.
            if (_initialized == false) {
                _initialized = true;
                _blocks["LoadBlock"] = new BlockProperty("LoadBlock");
                _blocks["ZeroTime"] = new BlockProperty("LoadBlock", "ParameterAlias");
                _blocks["Algebraic"] = new BlockProperty("LoadBlock", "ZeroTime", "ParameterAlias");
                _blocks["Equilibrium"] = new BlockProperty("LoadBlock", "ZeroTime", "Integrated", "Algebraic", "ParameterAlias");
                _blocks["Integrated"] = new BlockProperty("LoadBlock", "ZeroTime", "ParameterAlias");
            }
        }

        /// <summary>
        /// The Get.
        /// </summary>
        /// <param name="name">The name<see cref="string"/>.</param>
        /// <returns>The <see cref="BlockProperty"/>.</returns>
        public static BlockProperty Get(string name) {
            // An unknown block name gives null rather than throwing, so callers must check for
            // null before reading Known.
            if (_blocks.ContainsKey(name) == false) {
                return null;
            }
            return _blocks[name];
        }

        /// <summary>
        /// The Log.
        /// </summary>
        /// <param name="msg">The msg<see cref="string"/>.</param>
        /// <param name="level">The level<see cref="int"/>.</param>
        public static void Log(string msg, int level = 1) {
            SumoModelTranslator20.ExcelParser.Log(msg, level);
        }
    }
}
