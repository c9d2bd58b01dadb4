using System;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20 {
    /// <summary>
    /// Represents where inside the C++ model a variable should be positioned
    /// </summary>
    [ComVisible(false)]
    public class CodeLocation : IEquatable<CodeLocation> {
        /// <summary>
        /// Gets or sets the Block
        /// </summary>
        public string Block { get; set; }

        /// <summary>
        /// Gets or sets the Section
        /// </summary>
        public string Section { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeLocation"/> class.
        /// </summary>
        /// <param name="codeBlockName">The codeBlockName<see cref="string"/>.</param>
        public CodeLocation(string codeBlockName) {
            Block = codeBlockName;
            // Section "1" is the default used when no section is given.
            Section = "1";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeLocation"/> class.
        /// </summary>
        /// <param name="codeBlockName">The codeBlockName<see cref="string"/>.</param>
        /// <param name="section">The section<see cref="string"/>.</param>
        public CodeLocation(string codeBlockName, string section) {
            Block = codeBlockName;
            // Null or empty sections become "1", so both constructors never leave Section empty.
            Section = string.IsNullOrEmpty(section) ? "1" : section;
        }

        /// <summary>
        /// The Equals.
        /// </summary>
        /// <param name="other">The other<see cref="CodeLocation"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool Equals(CodeLocation other) {
            if (other == null) return false;
            // Equal when block and section match exactly, case included; GetHashCode is not
            // overridden, so hashed collections do not use this equality.
            return Block == other.Block && Section == other.Section;
        }

        /// <summary>
        /// The ToString.
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public override string ToString() {
            // For example "Equilibrium/1".
            return Block + "/" + Section;
        }
    }
}
