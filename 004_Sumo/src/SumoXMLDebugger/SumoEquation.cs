/*
 * Turns one line of section code into display fragments and dependency edges. Parse splits the
 * text at identifiers and stores every piece as a shared text entry taken from the model. It sorts
 * known variables into at most one left-side variable and any number of right-side variables, and
 * links each pair with a SumoDependency recorded on both variables. It also marks a section as
 * called when the line is exactly a call to it, and warns the section about unbalanced
 * parentheses. Text and Section, with Section.Block.SumoXML, must be set before Parse runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SumoXMLDebugger
{
    class SumoEquation
    {
        public string Text;


        /// <summary>
        /// Matches C-style identifiers; SumoSection also uses it to name inner sections after a
        /// line's first identifier.
        /// </summary>
        public static Regex  Identifier = new Regex("[a-zA-Z_][a-zA-Z0-9_]*", RegexOptions.Compiled);

        /// <summary>
        /// Both lists hold alias targets rather than the names as written; RightSide is kept free
        /// of duplicates.
        /// </summary>
        public List<SumoVariable> LeftSide = new List<SumoVariable>();
        public List<SumoVariable> RightSide = new List<SumoVariable>();

        /// <summary>
        /// Fragments in reading order; the objects come from SumoXML.AddText and are shared by
        /// every equation that uses the same string.
        /// </summary>
        public List<SumoTextEntry> Entries = new List<SumoTextEntry>();

        public SumoSection Section;

        // Line number in section
        public int LineInSection;

        /// <summary>
        /// Set when this line opens a brace block; the block's lines are parsed into this section.
        /// </summary>
        public SumoSection InnerSection;

        // Used for editor computations
        public float Bottom; 

        /// <summary>
        /// Linear scan over every block's sections, comparing bare section names, not qualified
        /// ones.
        /// </summary>
        bool IsSectionName(SumoXML sumoxml, string name)
        {

            foreach (SumoBlock blk in sumoxml.Blocks)
            {
                foreach (SumoSection sect in blk.Sections)
                {
                    if (sect.Name == name)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// SumoSection calls this once per equation; a second call on the same object would add its
        /// entries and dependency records again.
        /// </summary>
        public void Parse()
        {
            // Only " = " with spaces around it counts as an assignment, so "a=b" has no left side;
            // -1 when absent.
            int equalsign = Text.IndexOf(" = ");

            // Stays true until the first identifier is consumed; after that every known variable
            // counts as right side.
            bool rightside = true;

            // This section handles the joins
            if (equalsign < 0)
            {
                rightside = false;
                // There must be no equal sign: maybe we have a join statement

                if (Text.StartsWith("call_"))
                {
                    // Checks each block whose name prefixes the text, then needs the exact call
                    // form, e.g. call_Plant_init(); or call_Plant_init_ode(); for section init of
                    // block Plant.
                    foreach (SumoBlock blk in Section.Block.SumoXML.Blocks)
                    {
                        if (Text.StartsWith("call_" + blk.Name + "_"))
                        {
                            foreach (SumoSection sect in blk.Sections)
                            {
                                string joinname = String.Format("call_{0}_{1}", blk.Name, sect.Name);

                                if (Text == joinname + "();" || Text == joinname + "_ode();")
                                    sect.Caller = this;

                            }
                        }
                    }

                }
            }



            // 1.    If there is no equal sign, everything is on the right, otherwis the last thing before the equal sign is on the left

            SumoXML sumo = Section.Block.SumoXML;

            // 2. First we parse the entire text into variables and non-variable text: We find all identifiers in the text and create a dictionary using
            //    the text up to the identifier. The last dictionary contains the text after the last identifier
      
            MatchCollection out2 = Identifier.Matches(Text);

            // End of the previous identifier; the gap up to the next match becomes a plain text
            // fragment.
            var lastidpos = 0;

            foreach (Match mf in out2)
            {
                if (lastidpos < mf.Index)
                {
                    Entries.Add(sumo.AddText(Text.Substring(lastidpos, mf.Index - lastidpos), null));
                }

                // Unknown Sumo__ identifiers that are not section names are registered as MISSING
                // variables, so the check below treats them as known.
                if (!sumo.Variables.ContainsKey(mf.Value) && mf.Value.StartsWith("Sumo__") && !IsSectionName( sumo, mf.Value) )
                    sumo.AddMissingVariable(mf.Value);






                if (sumo.Variables.ContainsKey(mf.Value))
                {
                    // With no " = ", equalsign is -1 and every match index is larger, so all
                    // variables go right. Example with all three known: "Sumo__a = Sumo__b *
                    // exp(Sumo__c);" puts Sumo__a left, Sumo__b and Sumo__c right, and exp becomes
                    // plain text.
                    if ( equalsign < mf.Index || !rightside)
                    {
                        var rhsVariable = sumo.Variables[mf.Value];

                        Entries.Add(sumo.AddText(mf.Value, rhsVariable));

                        // The entry keeps the name as written, but the dependency uses the alias
                        // target, one level deep.
                        if (rhsVariable.AliasedTo != null)
                            rhsVariable = rhsVariable.AliasedTo;


                        if (!RightSide.Contains(rhsVariable))
                        {
                            RightSide.Add(rhsVariable);
                            rhsVariable.OnRightSide.Add(this);
                        }
                    }

                    else
                    {
                        var lhsVariable = sumo.Variables[mf.Value];

                        Entries.Add(sumo.AddText(mf.Value, lhsVariable));

                        if (lhsVariable.AliasedTo != null)
                            lhsVariable = lhsVariable.AliasedTo;



                        // Reached only for the first identifier of the line, and only if it is a
                        // known variable placed before " = ".
                        LeftSide.Add(lhsVariable);
                        lhsVariable.OnLeftSide.Add(this);

                        // In a section named setvalues the default becomes the text from the equal
                        // sign on, including the leading " = ".
                        if (Section.Name == "setvalues")
                        {
                            lhsVariable.DefaultValue = Text.Substring(equalsign);
                        }

                        rightside = false; // Use up the = sign, from now on its all rhs variables.

                    }
                }
                else
                {
                    // An unknown identifier also ends the chance of a left side, so in "Real x =
                    // y" (Real not a variable) x is right side.
                    rightside = false;
                    Entries.Add(sumo.AddText(mf.Value, null));
                }

                lastidpos = mf.Index + mf.Length;
            }

            if (lastidpos < Text.Length)
            {
                Entries.Add(sumo.AddText(Text.Substring(lastidpos), null));
            }


            // With at most one left variable, this adds one dependency per right-side variable,
            // registered on both ends.
            foreach (SumoVariable left in LeftSide)
            {
                foreach (SumoVariable right in RightSide)
                {
                    SumoDependency dep = new SumoDependency();

                    dep.Dependent = left;
                    dep.DependsOn = right;
                    dep.Equation = this;
                    left.Dependent.Add(dep);
                    right.DependsOnMe.Add(dep);
                }
            }

            // Check brackets

            int brackets = 0;

            // Only parentheses are counted; braces and square brackets are ignored.
            for( int i = 0; i< Text.Length; i++ )
            {
                if( Text[i] == '(' )
                    brackets++;
                else
                if (Text[i] == ')')
                {
                    brackets--;
                    // A closing parenthesis before its opener stops the scan with a negative
                    // count, which is reported like any other imbalance.
                    if (brackets < 0)
                        break;

                }

            }

            if (brackets != 0)
                Section.Errors.Add(SumoSection.SumoWarning("Bracket mismatch in '" + Text + "'", Section));
        }
    }
}
