/*
 * Loads a SumoXML model file into memory and answers queries about it. Load validates the
 * top-level layout and builds variables and their namespace tree from <variabledefinitions>. It
 * then creates every block and section from <codeblocks> before parsing any section, checks all
 * sections, and copies their warnings into a Warnings section of a debugger block appended last.
 * Variables, sections, namespaces and display text live in master dictionaries that SumoEquation
 * and SumoSection read and extend while parsing. Structural errors clear most state, post a status
 * message and throw NotValidFileException. FindVariable filters the loaded variables by chained
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using System.Linq;
using System.Drawing;

namespace SumoXMLDebugger
{
    [Serializable]
    class NotValidFileException : Exception
    {
        public NotValidFileException(String msg) : base( msg )
        {
        }


    }

    class StringEventArgs : EventArgs
    {
        public string Message { get; set; }
        public StringEventArgs(string msg)
        {
            Message = msg;
        }

        
    }

    class SumoXML
    {
        XmlDocument _xml = new XmlDocument();

        // Namesapce names are unique; so this is the master Namespace Dictionary
        Dictionary<string, SumoNamespace> _namespaces = new Dictionary<string, SumoNamespace>();

        // Variable names are unique; so this is the master Variable Dictionary. The namespace registry above should
        // be set up exactly like this Dictionary
        Dictionary<string, SumoVariable> _variables = new Dictionary<string, SumoVariable>();



        // Master dictionary for sections
        Dictionary<string, SumoSection> _sections = new Dictionary<string, SumoSection>();
        List<SumoBlock> _blocks = new List<SumoBlock>();

        // This is the 'root' namespace; everything else is registered under that
        SumoNamespace _root = new SumoNamespace();

        /// <summary>
        /// Receives every section's warnings after checking; it is the only section of the debugger
        /// block.
        /// </summary>
        SumoSection _allwarnings = new SumoSection();

        /// <summary>
        /// Variables created per role by AddVariable, derivatives included; the running count
        /// supplies each new variable's RolePos.
        /// </summary>
        public Dictionary<string, int> VarStatByRole { get; private set; } = new Dictionary<string, int>();

        SumoBlock _debugger = new SumoBlock();

        /// <summary>
        /// Next TypePos per data type, counted after state variables and derivatives are switched
        /// to REALARRAY.
        /// </summary>
        Dictionary<string, int> _countByType = new Dictionary<string, int>();

        /// <summary>
        /// State variables in definition order; once all definitions are read, each hands its
        /// RolePos to the variable named in its dependsOn.
        /// </summary>
        List<SumoVariable> _stateVariables = new List<SumoVariable>();

        public Event<StringEventArgs> UpdateStatus = new Event<StringEventArgs>(true);

        /// <summary>
        /// Maps screen rectangles of painted variable fragments to their variables.
        /// </summary>
        public Dictionary<RectangleF, SumoVariable> Regs = new Dictionary<RectangleF, SumoVariable>();

        /// <summary>
        /// Text fragments keyed by their string; the variable given with the first request for a
        /// string stays with it.
        /// </summary>
        public Dictionary<string, SumoTextEntry> Strings = new Dictionary<string, SumoTextEntry>();

        void Event_UpdateStatus(string msg)
        {
            UpdateStatus.Invoke(this, new StringEventArgs(msg));
        }

        public void Register(RectangleF rect, SumoVariable var)
        {
            Regs[rect] = var;
        }
        /// <summary>
        /// Returns the cached entry for a string, creating it on first use; null or empty text is
        /// stored as a single space.
        /// </summary>
        public SumoTextEntry AddText(string str, SumoVariable var)
        {

            if (String.IsNullOrEmpty(str))
                str = " ";


            if (!Strings.ContainsKey(str))
                Strings[str] = new SumoTextEntry(str, var);

            return Strings[str];
        }

        /// <summary>
        /// Clears variables, namespaces, blocks and state variables, but not sections or the type
        /// counters, then reports the message and throws.
        /// </summary>
        void ThrowFatal(string msg)
        {
            _variables.Clear();
            _namespaces.Clear();
            _blocks.Clear();
            _stateVariables.Clear();

            Event_UpdateStatus("Error: " + msg);

            throw new NotValidFileException(msg);
        }

        /// <summary>
        /// Lookup is by full name alone; an existing namespace is returned as is, even when a
        /// different parent is passed.
        /// </summary>
        SumoNamespace CheckNamespace(string name, string fullname, SumoNamespace parent)
        {

            if (_namespaces.ContainsKey(fullname))
                return _namespaces[fullname];
           
            SumoNamespace result = new SumoNamespace();

            result.FullName = fullname;
            result.Name = name;
            result.Parent = parent;

           
            // The root is never stored in the dictionary, so it is reached only through Children
            // links.
            parent.Children.Add(result);

            _namespaces[fullname] = result;
            return result;

        }
        /// <summary>
        /// Sumo marks namespace levels with a double underscore.
        /// </summary>
        static string[] _nsdelimit = {"__"};
        int _xmlVarCount = 0;

        public Dictionary<string, SumoNamespace> Namespaces
        {
            get
            {
                return _namespaces;
            }
        }

        public SumoNamespace Root
        {
            get
            {
                return _root;
            }
        }

        public List<SumoBlock> Blocks
        {
            get
            {
                return _blocks;
            }
        }

        public Dictionary<string, SumoSection> Sections
        {
            get
            {
                return _sections;
            }
        }

        public Dictionary<string, SumoVariable> Variables
        {
            get
            {
                return _variables;
            }
        }
        /// <summary>
        /// Reads cname, role and datatype from the node; the variable is stored under cname,
        /// replacing any earlier variable of that name in the dictionary, though the earlier one
        /// stays in its namespace list.
        /// </summary>
        public SumoVariable AddVariable(XmlNode xn, string defaultvalue, SumoVariable orig)
        {
            string name = xn.Attributes["cname"].Value;
            string role = xn.Attributes["role"].Value;
            string datatype = xn.Attributes["datatype"].Value;


            if (name == "")
                ThrowFatal("Unnamed variable found");

            // Sumo's notation for namespaces is __

            string[] fullname = name.Split(_nsdelimit, StringSplitOptions.None);

            SumoVariable var = new SumoVariable();
            // For an alias, AliasedTo points to the defined variable, and the alias name is
            // appended to its space-separated Aliases string.
            var.AliasedTo = orig;

            if (orig != null)
            {
                orig.Aliases += name + " ";
            }

            var.Name = fullname[fullname.Length-1];
            var.FullName = name;
            var.DefaultValue = defaultvalue;
            var.DataType = datatype;
            var.Role = role;

            // State variables must carry a dependsOn attribute; they and derivatives are counted
            // as REALARRAY whatever the XML says.
            if (var.Role == "StateVariable") // Hacks: State variables are actually arrays
            {
                var.DataType = "REALARRAY";
                var.SVDependsOn = xn.Attributes["dependsOn"].Value;
                _stateVariables.Add(var);
            }
            else
            if (var.Role == "Derivative")
                var.DataType = "REALARRAY";

            
            // XmlPos is the creation order across all variables, aliases and missing ones
            // included.
            var.XmlPos = _xmlVarCount;
            _xmlVarCount++;

            if (!_countByType.ContainsKey(var.DataType))
                _countByType[var.DataType] = 0;

            // TypePos is the index within the data type, e.g. the third REAL variable gets 2.
            var.TypePos = _countByType[var.DataType];
            _countByType[var.DataType]++;

            _variables[name] = var;

            if (!VarStatByRole.ContainsKey(var.Role))
                VarStatByRole[var.Role] = 0;

            // Derivatives get RolePos -1 but still raise the derivative count.
            if (var.Role != "Derivative")
                var.RolePos = VarStatByRole[var.Role];
            else
                var.RolePos = -1;


            VarStatByRole[var.Role] = VarStatByRole[var.Role] + 1;

            // A name without "__" goes into a namespace called "?" directly under the root.
            if (fullname.Length == 1)
            {
                SumoNamespace nspace = CheckNamespace("?", "?", _root);
                var.Parent = nspace;
                
                nspace.Variables.Add(var);

            }
            else
            {
                string fullnspacename = "";
                SumoNamespace nspace = _root;

                // For Sumo__Plant__level this walks Sumo and then Sumo__Plant, creating missing
                // levels, and files the variable, with Name level, under Sumo__Plant.
                for (int i = 0; i < fullname.Length - 1; i++)
                {
                    fullnspacename += fullname[i];
                    nspace = CheckNamespace( fullname[i], fullnspacename, nspace );

                    fullnspacename += "__";
                }
                var.Parent = nspace;

                nspace.Variables.Add(var);
            }

            return var;



        }

        // This function is called when the code uses a variable that has no definition in the variable definition section,
        // since it just has no meaning to the code generator, despite having a meaning to the Sumo developer
        public SumoVariable AddMissingVariable(string fullname)
        {
            string role = "MISSING";
            string datatype = "MISSING";


            if (fullname == "")
                ThrowFatal("Unnamed variable found");

            // Sumo's notation for namespaces is __

            string[] fqualname = fullname.Split(_nsdelimit, StringSplitOptions.None);

            SumoVariable var = new SumoVariable();


            var.Name = fqualname[fqualname.Length - 1];
            var.FullName = fullname;
            var.DefaultValue = "MISSING";
            var.DataType = datatype;
            var.Role = role;


            var.XmlPos = _xmlVarCount;
            _xmlVarCount++;

            // Missing variables take no TypePos or RolePos and are not counted by type or role;
            // only XmlPos advances.
            var.TypePos = -1;

            // Stored so that later identifiers with this name are treated as a known variable.
            _variables[fullname] = var;

            var.RolePos = -1;

            if (fqualname.Length == 1)
            {
                SumoNamespace nspace = CheckNamespace("?", "?", _root);
                var.Parent = nspace;

                nspace.Variables.Add(var);

            }
            else
            {
                string fullnspacename = "";
                SumoNamespace nspace = _root;

                for (int i = 0; i < fqualname.Length - 1; i++)
                {
                    fullnspacename += fqualname[i];
                    nspace = CheckNamespace(fqualname[i], fullnspacename, nspace);

                    fullnspacename += "__";
                }
                var.Parent = nspace;

                nspace.Variables.Add(var);
            }

            return var;



        }

        /// <summary>
        /// Registers a section under the exact line that calls it, e.g. call_Plant_init(); for
        /// section init of block Plant, which SumoSection.ParseLines compares against whole lines.
        /// </summary>
        void CreateSection(XmlNode node, SumoBlock parent)
        {
            SumoSection sect = new SumoSection();
            sect.Name = node.Attributes["id"].Value;

            sect.Block = parent;
            sect.SectionNode = node;
            // A duplicate key replaces the earlier section in the dictionary, though both stay in
            // the block's list.
            _sections["call_" + parent.Name + "_" + sect.Name + "();"] = sect;


            parent.Sections.Add(sect);


        }

        /// <summary>
        /// Finds the section's code node, either directly under the section or inside a solver
        /// element whose input and output symbols become Inputs and Outputs, then hands the code
        /// text to SumoSection.Init.
        /// </summary>
        void ParseSection(SumoSection sect)
        {

            XmlNode code = null;



            // In the first scan we are interested in _which variables are used in this section_
            foreach (XmlNode scn in sect.SectionNode)
            {

                if (scn.Name == "code")
                {
                    code = scn;
                    // A direct code child ends the scan; later children are not examined.
                    break;
                }

                if (scn.Name == "solver")
                {
                    foreach (XmlNode n in scn)
                    {
                        if (n.Name == "input")
                        {
                            // Type prefixes are removed, e.g. "RealArray Sumo__x" becomes
                            // "Sumo__x"; an undefined name throws KeyNotFoundException here rather
                            // than going through ThrowFatal.
                            string invarname = n.Attributes["symbol"].Value.Replace("Real ", "").Replace("RealArray ", "");

                            sect.Inputs.Add(_variables[invarname]);
                        }
                            

                        if (n.Name == "output")
                        { 
                            string outvarname = n.Attributes["symbol"].Value.Replace("Real ", "").Replace("RealArray ", "");

                            sect.Outputs.Add(_variables[outvarname]);

                        }

                        if (n.Name == "code")
                        {
                            code = n;
                            // This break only leaves the solver's children; the outer scan
                            // continues, and a later code node replaces this one.
                            break;
                        }

                    }
                }

            }

            if (code == null)
                ThrowFatal("No code for section " + sect.Block.Name + "/" + sect.Name);


            sect.Text = code.InnerText;


            sect.CodeNode = code;

            sect.Init();


        }

        /// <summary>
        /// Only blocksection children are allowed; each becomes a section of the block but is not
        /// parsed yet.
        /// </summary>
        void CreateBlock(XmlNode node)
        {
            SumoBlock blk = new SumoBlock();
            blk.SumoXML = this;

            blk.Name = node.Attributes["name"].Value;

            Event_UpdateStatus("Creating " + blk.Name + " block");

            _blocks.Add(blk);


            foreach (XmlNode n in node)
            {
                switch (n.Name)
                {
                    case "blocksection":
                        CreateSection(n, blk);
                        break;

                    default:
                        ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + n.Name);
                        break;
                }

            }



        }

        public void Load(string path)
        {
            _debugger.Name = "SumoXMLDebugger";
            _debugger.SumoXML = this;

            _debugger.Sections.Clear();
            _debugger.Sections.Add(_allwarnings);
            _allwarnings.Errors.Clear();
            _allwarnings.Name = "Warnings";
            _allwarnings.Block = _debugger;

            Event_UpdateStatus("Loading XML");

            // The model dictionaries are cleared only after the XML loads, so an unreadable file
            // leaves them as they were; only the warnings section has been reset by then.
            _xml.Load(path);

            _stateVariables.Clear();
            _blocks.Clear();
            _variables.Clear();
            _namespaces.Clear();
            _sections.Clear();
            _countByType.Clear();
            VarStatByRole.Clear();
            _xmlVarCount = 0;



            // The root object is reused across loads, so only its children are dropped.
            _root.Children.Clear();


            // The model element must be the document's last child node.
            if (_xml.ChildNodes[_xml.ChildNodes.Count - 1].Name != "model")
                ThrowFatal("Not a vaild SumoXML file");


            Event_UpdateStatus("Validating");

            XmlNode model = _xml.ChildNodes[_xml.ChildNodes.Count - 1];

            XmlNode variablenode = null;
            XmlNode  codenode = null;

            // Each child of <model> must be one of the two expected elements, and each must appear
            // exactly once.
            foreach (XmlNode n in model.ChildNodes)
            {if (n.Name == "variabledefinitions")
                {
                    if (variablenode != null)
                        ThrowFatal("There is more than one <variabledefinitions>in the file!");
                    variablenode = n;
                    continue;
                }

                if (n.Name == "codeblocks")
                {
                    if (codenode != null)
                        ThrowFatal("There is more than one <codeblocks>in the file!");
                    codenode = n;
                    continue;
                }
                ThrowFatal("Unrecognized XML tag in <model>: " + n.Name);
            }
            if (variablenode == null)
                ThrowFatal("<variabledefinitions> is missing");

            if (codenode == null)
                ThrowFatal("<codeblocks> is missing");

            // Variables come first because parsing equations looks names up in the variable
            // dictionary.
            ParseVariableDefinitions(variablenode);
            int wcount = ParseCodeBlocks(codenode);

            Blocks.Add(_debugger); // Need it at the end so the listbox indices of the 'real' blocks don't change

            // The count includes warnings from inner sections, which Check merges into their
            // parents.
            Event_UpdateStatus("Ready - " + wcount.ToString() + " warnings.");


        }

        void ParseVariableDefinitions( XmlNode variabledefinitions )
        {

            Event_UpdateStatus("Parsing Variable Definitons");


            // A ThrowFatal inside this block is caught and raised again with the same message, so
            // the status is posted again; missing attributes surface here as exceptions that
            // become NotValidFileException.
            try
            {
                foreach (XmlNode n in variabledefinitions)
                {
                    switch (n.Name)
                    {
                        case "variable":
                            string defaultvalue = ProjectXmlHelper.ReadParamString(n, "value", "N/A");

                            SumoVariable var = AddVariable(n, defaultvalue, null);
                            ParseVariable(n, var);
                            break;

                        default:
                            ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + n.Name);
                            break;
                       
                    }

                }
            }
            catch (Exception e)
            {
                ThrowFatal(e.Message);
            }

            // Runs after all definitions, so dependsOn may name a variable defined later. Example:
            // a state variable with RolePos 4 gives RolePos 4 to the variable its dependsOn names;
            // unknown names are skipped.
            foreach (SumoVariable var in _stateVariables)
            {
                if (_variables.ContainsKey(var.SVDependsOn))
                    _variables[var.SVDependsOn].RolePos = var.RolePos;
            }
        }
        /// <summary>
        /// Only alias children are allowed; each becomes a variable aliased to the defined one,
        /// with the same default value.
        /// </summary>
        void ParseVariable(XmlNode variabledefinitions, SumoVariable variable )
        {
            try
            {
                foreach (XmlNode n in variabledefinitions)
                {
                    switch (n.Name)
                    {
                        case "alias":

                            string defaultvalue = variable.DefaultValue;


                            SumoVariable var = AddVariable(n, defaultvalue, variable);
                            break;

                        default:
                            ThrowFatal("Unrecognized XML tag in <variable>: " + n.Name);
                            break;

                    }

                }
            }
            catch (Exception e)
            {
                ThrowFatal(e.Message);
            }
        }
        /// <summary>
        /// Three passes: create all blocks and sections, parse every section, then check every
        /// section. Parsing needs all sections registered so call lines can be matched, and
        /// checking needs the dependency records of every section. Returns the total warning count.
        /// </summary>
        int ParseCodeBlocks(XmlNode codeblocks)
        {

            Event_UpdateStatus("Parsing Code Blocks");

            foreach (XmlNode n in codeblocks)
            {
                switch (n.Name)
                {
                    case "block":
                        CreateBlock(n);

                        break;

                    default:
                        ThrowFatal("Unrecognized XML tag in <variabledefinitions>: " + n.Name);
                        break;

                }

            }


            foreach (SumoSection sect in _sections.Values)
            {
                Event_UpdateStatus("Parse section: " + sect.Block.Name + "/" + sect.Name);
                ParseSection(sect);

            }

            int totalerrors = 0;

            foreach (SumoSection sect in _sections.Values)
            {
                Event_UpdateStatus("Checking section: " + sect.Block.Name + "/" + sect.Name);
                sect.Check();
                // After Check, sect.Errors already holds its inner sections' warnings.
                _allwarnings.Errors.AddRange(sect.Errors);
                totalerrors += sect.Errors.Count;
            }

            return totalerrors;
        }

        /// <summary>
        /// Replaces the contents of result with the items of lst that satisfy the condition.
        /// </summary>
        void FilterVariables(List<SumoVariable> lst, List<SumoVariable>result, Func<SumoVariable, bool> condition)
        {
            result.Clear();

            foreach( var l in lst )
            {
                if (condition(l))
                    result.Add(l);
            }
        }

        /// <summary>
        /// Parts separated by &amp; narrow the result in turn. Each part is either a Type:, Role:,
        /// XmlPos:, TypePos: or RolePos: filter compared as exact text, or a regex matched anywhere
        /// in FullName. E.g. "Role:Parameter&amp;Plant" keeps parameters whose full name contains
        /// Plant.
        /// </summary>
        public List<SumoVariable> FindVariable(string regexp)
        {

            // An empty query returns every variable.
            if (string.IsNullOrEmpty(regexp))
                return _variables.Values.ToList();
            
            var result = new List<SumoVariable>();
            var prefiltered = _variables.Values.ToList();


            string[] parts = regexp.Split('&');

            Event_UpdateStatus("Find variable '" + regexp +"'");

            string farg = "";

            foreach (string p in parts)
            {



                if( IsFilter(p, "Type:", out farg))
                {
                    FilterVariables(prefiltered, result, (sv) => sv.DataType == farg);
                }
                else
                if (IsFilter(p, "Role:", out farg))
                {
                    FilterVariables(prefiltered, result, (sv) => sv.Role== farg);
                }
                else
                if( IsFilter(p, "XmlPos:", out farg))
                {
                    FilterVariables(prefiltered, result, (sv) => sv.XmlPos.ToString() == farg);
                }
                else
                if (IsFilter(p, "TypePos:", out farg))
                {
                    FilterVariables(prefiltered, result, (sv) => sv.TypePos.ToString() == farg);
                }
                else
                if (IsFilter(p, "RolePos:", out farg))
                {
                    FilterVariables(prefiltered, result, (sv) => sv.RolePos.ToString() == farg);
                }
                else
                {
                    // An invalid pattern makes the Regex constructor throw ArgumentException; an
                    // empty part matches every name.
                    Regex expr = new Regex(p);

                    foreach (var v in prefiltered)
                    {
                        if (expr.IsMatch(v.FullName))
                            result.Add(v);
                    }
                }

                // The filtered list feeds the next part, and a fresh list receives that part's
                // output.
                prefiltered = result;
                result = new List<SumoVariable>();

            }

            return prefiltered;
        }

        /// <summary>
        /// Case-sensitive prefix test; e.g. "Type:REAL" with filter "Type:" yields arg "REAL".
        /// </summary>
        private bool IsFilter(string text, string filter, out string arg)
        {

            if (text.StartsWith(filter))
            {
                arg = text.Substring(filter.Length);
                return true;

            }

            arg = "";
            return false;
        }
    }

}
