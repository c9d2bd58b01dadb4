using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SumoModelTranslator20.Interfaces;


namespace SumoModelTranslator20
{
    /// <summary>
    /// Row of the equilibrium matrix
    /// </summary>
    [ComVisible(false)]
    public class EMRow : ICloneable
    {

        private List<string> _rules = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EMRow"/> class.
        /// </summary>
        public EMRow()
        {
            // Name and Symbol start empty rather than null, because callers compare Symbol with
            // Equals and would throw on null.
            Name = string.Empty;
            Symbol = string.Empty;
        }

        /// <summary>
        /// Gets or sets the symbol.
        /// </summary>
        /// <value>
        /// The symbol.
        /// </value>
        public string Symbol { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the decimals.
        /// </summary>
        /// <value>
        /// The decimals.
        /// </value>
        public string Decimals { get; set; }

        /// <summary>
        /// Gets and sets the row elements.
        /// </summary>
        /// <value>
        /// The row elements.
        /// </value>
        public IList<EMRowElement> RowElements { get; set; } = new List<EMRowElement>();

        /// <summary>
        /// Sets the rules.
        /// </summary>
        /// <value>
        /// The rules.
        /// </value>
        public List<string> Rules { get => _rules; set => _rules = value; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment { get; set; }


        /// <summary>
        /// Creates the clone.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Rules is copied into a new list so that edits to the clone's rules leave the source
            // row unchanged.
            EMRow clone = new EMRow
            {
                Symbol = Symbol,
                Name = Name,
                Value = Value,
                Unit = Unit,
                Decimals = Decimals,
                Comment = Comment,

                Rules = Rules.ToList()
            };
            // Each row element is cloned one by one, so the clone shares no element objects with
            // this row.
            foreach (EMRowElement emrow in RowElements)
            {
                clone.RowElements.Add((EMRowElement)emrow.Clone());
            }

            return clone;
        }
    }
}
