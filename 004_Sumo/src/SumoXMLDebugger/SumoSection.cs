/*
 * Parses a section's code text line by line into equations and checks their order. Init normalises
 * line breaks and calls ParseLines, which wraps the section's solver inputs and outputs in
 * synthetic equations, recurses into an inner section for each line holding "{", and records call
 * lines on the called section. Check reads dependency records written by every section, so it runs
 * after all sections are parsed. It warns about variables used before they are assigned, gathers
 * the other sections this one relies on, and merges the results of inner sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace SumoXMLDebugger
{
    class SumoSection
    {

        public SumoBlock Block;

        public string Name;


        public List<SumoEquation> Equations = new List<SumoEquation>();
        public string Text;

        public List<SumoVariable> Inputs = new List<SumoVariable>();
        public List<SumoVariable> Outputs = new List<SumoVariable>();

        /// <summary>
        /// Warnings, stored as pseudo-equations built by SumoWarning.
        /// </summary>
        public List<SumoEquation> Errors = new List<SumoEquation>();

        /// <summary>
        /// Other sections whose assignments this section reads, filled by Check.
        /// </summary>
        public List<SumoSection> KnownSections = new List<SumoSection>();
        public List<SumoSection> InnerSections = new List<SumoSection>();

        public SumoEquation Caller; // The equation which calls this section

        public XmlNode SectionNode;
        public XmlNode CodeNode;

        /// <summary>
        /// Returns the index of the line holding this section's closing "}", or lines.Length when
        /// the text runs out, so the caller can resume after the block.
        /// </summary>
        public int ParseLines(string[] lines, int startfrom)
        {

            // The section has variables as inputs. We create fictitious equations for each input to parameterize
            // the algorithms
            foreach (var input in Inputs)
            {
                var eq = new SumoEquation();
                eq.Text = input.FullName + " = (Input)";
                eq.Section = this;
                eq.LineInSection = 0;

                eq.Parse();

                Equations.Add(eq);
            }

            for ( int i = startfrom; i < lines.Length; i++)
            {
                SumoEquation eq = new SumoEquation();


                // Blank lines are skipped but keep their index, so LineInSection matches the
                // position in the split text.
                if (string.IsNullOrWhiteSpace(lines[i]))
                    continue;

                eq.Text = lines[i];
                eq.Section = this;
                // Inner sections share the outer lines array, so their line numbers count from the
                // start of the outermost section.
                eq.LineInSection = i;

                

                //Inner sections
                if (lines[i].Contains("{"))
                {
                    var innersect = new SumoSection();
                    innersect.Block = Block;
                    InnerSections.Add(innersect);

                    Match m = SumoEquation.Identifier.Match(lines[i]);

                    if (m?.Success == true)
                        innersect.Name = Name + "/" + m.Value+"#"+i;
                    else
                        innersect.Name = Name + "/line#"+i;

                    innersect.Caller = eq;
                    eq.InnerSection = innersect;
                    // The stored text shows the header with its body elided; Parse sees only the
                    // header part.
                    eq.Text += "...}";

                    // Resumes after the closing brace, since the loop's i++ steps past the
                    // returned index.
                    i = innersect.ParseLines(lines, i + 1);

                    // Parsed after the block, so the inner lines' dependency records reach the
                    // variables before this line's.
                    eq.Parse();

                }
                else
                // Is there a }?
                if( lines[i].Trim() == "}")
                {
                    // A "}" line ends this section without adding an equation; at top level it
                    // also returns before the output equations are added.
                    return i;
                }

                else // A single statement or a section call
                {
                    // Only an exact match with a registered call line, as built in
                    // SumoXML.CreateSection and including whitespace, counts; such lines are not
                    // parsed and get no entries.
                    if (Block.SumoXML.Sections.ContainsKey(lines[i]))
                    {
                        Block.SumoXML.Sections[lines[i]].Caller = eq;

                    }
                    else
                    {
                        eq.Parse();
                    }

                }

                Equations.Add(eq);

            }



            // The section has variables as outputs. We create fictitious equations for each output to parameterize
            // the algorithms
            foreach (var output in Outputs)
            {
                var eq = new SumoEquation();
                // The output follows " = ", so it becomes a right-side variable of a line-0
                // equation.
                eq.Text = "(Output) = " + output.FullName ;
                eq.Section = this;
                eq.LineInSection = 0;

                eq.Parse();

                Equations.Add(eq);
            }


            return lines.Length;
        }
        public void Init()
        {
            // Drops carriage returns and pulls a brace at the start of a line up onto the previous
            // line, so "if (a)\n{" becomes the single line "if (a){".
            string[] lines = Text.Replace("\r","").Replace("\n{","{").Split('\n');

            ParseLines(lines, 0);
        }
        /// <summary>
        /// Wraps a message as an equation with one text entry, created outside the shared string
        /// cache, so warnings sit in Errors lists like parsed lines.
        /// </summary>
        internal static SumoEquation SumoWarning( string warning, SumoSection sect )
        {
            return new SumoEquation() { Text = warning, Section = sect, Entries = { new SumoTextEntry(warning, null) } };
        }

        /// <summary>
        /// For each assigned variable, its dependency records are scanned. The first record in this
        /// section ends the scan: it warns if that line comes later. A record from the caller's
        /// section after the call line also warns. Records from other sections are gathered into
        /// KnownSections, without duplicates.
        /// </summary>
        public void Check()
        {
            Errors.Clear();
            KnownSections.Clear(); // Start from scratch

            // Sections found for one variable in other sections' records; kept apart until it is
            // known whether a record from this section ends the scan.
            List<SumoSection> tmp = new List<SumoSection>();

            foreach( var eq in Equations )
            {

                foreach( var dependent in eq.LeftSide)
                {
                    tmp.Clear();

                    foreach( var dependson in dependent.Dependent )
                    {
                        if( dependson.Equation.Section == this )
                        {
                            // A record from this section discards the sections gathered so far, so
                            // KnownSections grows only for variables with no assignment here. E.g.
                            // records from sections A, B, then this one add nothing.
                            tmp.Clear();

                            
                            // A self-dependency such as x = x + 1 is not reported.
                            if (dependson.Equation.LineInSection > eq.LineInSection && dependson.DependsOn != dependent)
                            {
                                Errors.Add( SumoWarning( dependent.FullName + " (line " + eq.LineInSection + ") depends on " + dependson.DependsOn.FullName +" (line " + dependson.Equation.LineInSection + ") ", this)   );
                                break;
                            }

                            break;

                        } else
                        {
                            // Records in the calling section count only up to the call line; later
                            // ones are flagged but do not stop the scan.
                            if (Caller != null && dependson.Equation.Section == Caller.Section && dependson.Equation.LineInSection > Caller.LineInSection)
                            {
                                Errors.Add(SumoWarning(dependent.FullName + " (line " + eq.LineInSection + ") depends on " + dependson.DependsOn.FullName + " (" + Caller.Section.Block.Name +"/" + Caller.Section.Name + " line " + dependson.Equation.LineInSection + ") which is not yet calculated in the caller section", this));
                            }
                            if (!tmp.Contains(dependson.Equation.Section) && !KnownSections.Contains(dependson.Equation.Section) )
                                tmp.Add(dependson.Equation.Section);

                        }

                    }


                    KnownSections.AddRange(tmp);

                }
                // Check for undeclared (because uncoded) variables
                foreach( var v in eq.RightSide )
                {
                    // MISSING is the role AddMissingVariable gives to Sumo__ names with no
                    // definition.
                    if( v.Role == "MISSING")
                        Errors.Add(SumoWarning(v.FullName+ " (line "+ eq.LineInSection+ ") uses an undeclared variable: "+ v.FullName, this));

                }

            }
            // Inner sections are not in the model's master section dictionary, so they are checked
            // only here; their warnings and known sections join the parent's.
            foreach( var isect in InnerSections )
            {
                isect.Check();

                foreach( var known in isect.KnownSections )
                {
                    if (KnownSections.Contains(known) == false)
                        KnownSections.Add(known);

                }

                Errors.AddRange(isect.Errors);
            }
        }


    }
}
