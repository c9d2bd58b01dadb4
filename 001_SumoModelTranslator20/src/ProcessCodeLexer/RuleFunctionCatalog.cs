using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProcessCodeReader;
using Utl;

namespace ProcessCodeLexer
{
    public class RuleFunctionCatalog
    {
        //collect unique function names encountered
        public ISet<string> FunctionNames => fnNames;
        readonly HashSet<string> fnNames = new();

        //collect each arg apart from function names
        public ISet<string> Args => fnArgs;
        readonly HashSet<string> fnArgs = new();

        //collect each function with each of its args
        public ISet<string> Functions => functions;
        readonly HashSet<string> functions = new();

        /// <summary>
        /// Matches each run of non-semicolon characters, i.e. one argument of f(a;b).
        /// </summary>
        public static Regex RegexSumoArg = new Regex(@"[^;]+", RegexOptions.Compiled);

        public RuleFunctionCatalog (string ruleFunction) => ProcessOne(ruleFunction);
        public RuleFunctionCatalog (IEnumerable<string> ruleFunctions)
        {
            foreach (var fn in ruleFunctions)
            {
                ProcessOne(fn);
            }
        }

        /// <summary>
        /// Text before the first '(' or empty when there is none, e.g. "Col(a;b)" gives "Col".
        /// </summary>
        public static string ExtractFnName(string source)
        {
            //get function name. function(...)
            int open = source.IndexOf('(');
            return open >= 0 ? source.Substring(0, open) : "";
        }

        private void ProcessOne(string ruleFunction)
        {
            var fn_name = ExtractFnName(ruleFunction);
            fnNames.Add(fn_name);

            //Get arguments string f(...)
            string fn_args = SourceCodeExtension.RegexArg.Match(ruleFunction).Value;

            //split arguments by semicolon, p1;p2;p3,...
            foreach (var arg in RegexSumoArg.Matches(fn_args))
            {
                //trim surrounding whitespace
                string itm = arg.ToString().Trim();
                fnArgs.Add(itm);

                // Stored as name(arg), e.g. "Col(a;b)" yields "Col(a)" and "Col(b)".
                functions.Add(fn_name + itm.WrapIn('(', ')'));
            }
        }
    }
}
