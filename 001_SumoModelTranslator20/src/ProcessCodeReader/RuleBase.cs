/*
 * Splits a semicolon-separated rule string into a set of distinct, trimmed parts. Before
 * splitting, function-call segments are pulled out so that semicolons inside their arguments do
 * not break them apart. Array rules are parts wrapped in square brackets, and these can be peeked
 * or popped. "First" means first in the HashSet's enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProcessCodeReader
{
    public class RuleBase
    {
        /// <summary>
        /// Matches a bracketed name that starts with a letter, such as "[Flow.In]".
        /// </summary>
        public static Regex RegexArray      = new Regex( @"\[[a-zA-Z][.\w]*\]", RegexOptions.Compiled );
        /// <summary>
        /// Matches a call with no nested parentheses, plus an optional trailing semicolon.
        /// </summary>
        public static Regex RegexFunction   = new Regex( @"\w[\w\d\s]*\([^\(\)]*\)\s*;?", RegexOptions.Compiled );

        public const char Separator         = ';';
        public const string SeparatorString = ";";

        /// <summary>
        /// This stays null unless the source contains '(', and ExtendWith and Import do not carry
        /// it over.
        /// </summary>
        protected HashSet<string>   multiArgFunctions;

        protected HashSet< string > parts   = new HashSet< string >();

        public RuleBase( string source )
        {
            // A null or empty source leaves the set empty.
            if( string.IsNullOrEmpty( source ) )
                return;

            if( source.Contains( '(' ) )
            {
                var funcParts = RegexFunction.Matches( source );
                multiArgFunctions = new HashSet<string>();
                foreach( Match v in funcParts )
                {
                    // For example, "a; f(x;y); b" matches "f(x;y);", which is removed to leave "a;
                    // b", while "f(x;y)" is recorded as a function and not as a part.
                    source = source.Replace( v.Value, "" );
                    multiArgFunctions.Add( v.Value.Trim(' ', ';') );
                }
            }

            parts = new HashSet< string >();
            foreach( string str in source.Split( Separator ) )
            {
                string item = str.Trim();
                if( item != "" )
                    parts.Add( item );
            }
        }

        public string PeekFirstArrayRule()
        {
            foreach( string p in parts )
            {
                // Blank items are never stored, so p[0] always exists.
                if( p[0] == '[' && p[p.Length - 1] == ']' )
                    return p;
            }

            // An empty string means there is no array rule; popping it is then a no-op.
            return "";
        }

        public string PopFirstArrayRule()
        {
            string result = PeekFirstArrayRule();            
            parts.Remove( result );

            return result;
        }


        public void ExtendWith( string source )
        {
            var another = new RuleBase( source );
            // Only the parts are merged, and duplicates collapse.
            parts.UnionWith( another.parts );
        }

        public void Import( RuleBase source )
        {
            // The set is copied, so later changes to either rule do not affect the other.
            parts = new HashSet<string>( source.parts );
        }

        public bool Contains( string part )
        {
            return parts.Contains( part );
        }

        public List< string > ToList()
        {
            return parts.ToList();
        }

        public override string ToString()
        {
            // The parts are joined in the set's enumeration order, so the original order is not
            // guaranteed.
            return string.Join( RuleBase.SeparatorString, parts );
        }
    }
}
