using System;
using System.Collections.Generic;

namespace ModelCodeSorter {
    /// <summary>
    /// Defines the <see cref="BlockProperty" />.
    /// </summary>
    public class BlockProperty {
        /// <summary>
        /// Defines the Known.
        /// </summary>
        public List<String> Known = new List<String>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockProperty"/> class.
        /// </summary>
        /// <param name="args">The args<see cref="params string[]"/>.</param>
        public BlockProperty(params String[] args) {
            // Order of the arguments is kept, and duplicates are not removed.
            foreach (String c in args) {
                Known.Add(c);
            }
        }
    }
}
