using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ProcessCodeLexer;
using ProcessCodeReader;
using ProcessCodeTranslator;
using ProcessCodeTranslator.Constants;
using Utl;
using SumoModelTranslator20;
using SumoModelTranslator20.Interfaces;

namespace ProcessCodeTranslator.SMT
{
    /// <summary>
    /// Wraps model code in C++ for-loops built from the first array rule of a Rule. If the rule
    /// holds no array rule, it emits the code with zero-based indices and no loop.
    /// </summary>
    internal class ForLoopSurrounder : ICodeSurrounder, INamespaceProvider
    {
        public int Level { get; private set; }
        public IList<LoopExpression> LoopExpressions {
            get;
            private set;
        }


        /// <summary>
        /// Private, so instances come only from Create, which always starts with an empty
        /// LoopExpressions list.
        /// </summary>
        private ForLoopSurrounder()
        {
            LoopExpressions = new List<LoopExpression>();
        }

        /// <summary>
        /// Defaults an empty index symbol to the first running indexer, an empty start to "1" and
        /// an empty end to the array rule without brackets. For the rule "[n]" with no other input,
        /// this yields a loop over i from 1 to n, plus any Step(...) part.
        /// </summary>
        public static ForLoopSurrounder Create(Rule rule, string indexSymbol, string from, string to)
        {
            var me = new ForLoopSurrounder();
            var firstArrayRule = rule.PeekFirstArrayRule();
            // Stored before the early return, so hasSum is set even when no loop is created.
            me.hasSum = rule.RemoveArraySum();
            if (string.IsNullOrEmpty(firstArrayRule))
            {
                return me;
            }
            
            indexSymbol = string.IsNullOrEmpty(indexSymbol) ? Decoration.RunningIndexers.First() : indexSymbol;
            from = string.IsNullOrEmpty(from) ? "1" : from;
            to = string.IsNullOrEmpty(to) ? firstArrayRule.Trim('[', ']') : to;
            var step = me.StepFrom(rule);
            var loopExp = new LoopExpression(indexSymbol, from, to);
            if (!string.IsNullOrEmpty(step))
            {
                loopExp.Step = step;
            }
            me.LoopExpressions.Add(loopExp);
            return me;
        }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        private bool hasSum;

        /// <summary>
        /// Takes the plain path when there is no loop end. In that case a ModelCode's right-hand
        /// side is replaced by its zero-index-corrected form, so the object is changed. Otherwise
        /// every header and tail is joined in list order around the code, unless a sum rule
        /// supplies its own body.
        /// </summary>
        public void Surround(ISortableModelCode modelCode, ref StringBuilder cppCode)
        {

            // do not create FOR loop statement, if not necessary
            if (string.IsNullOrEmpty(LoopExpressions.FirstOrDefault()?.To))
            {
                var mc = modelCode as ModelCode;
                if (mc != null) //zero index correction
                {
                    var corrected = ZeroIndexCorrection(mc.RightHandSide.RightHandSideString);
                    mc.RightHandSide = new RightHandSide(corrected);
                }
                modelCode.ToCPPString(ref cppCode);
                return;
            }
            
            var forBegin = "";
            var forEnd = "";
            foreach (var le in LoopExpressions)
            {
                forBegin += le.CreateHeader();
                forEnd += le.CreateTail();
            }

            var id = modelCode.GetLHSIdentifiers().FirstOrDefault();
            // May append an initialization statement to cppCode before it returns the loop body.
            var bodyStatement = ExecuteSumRule(modelCode, cppCode);
            
            if (bodyStatement != null)
            {
                // On this path, forBegin and forEnd are not appended here.
                bodyStatement.ToCPPString(ref cppCode);
            }
            else
            {
                cppCode.Append(forBegin);
                modelCode.ToCPPString(ref cppCode);
                cppCode.Append(forEnd);
            }
        }

        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return Namespace;
        }

        public string Namespace { get; set; }

        public SumoModelTranslator20.IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public SumoModelTranslator20.ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        /// <summary>
        /// Copies up to the first '[' and then puts "-1" before every ']' that does not directly
        /// follow '['. For example, "x[i]+y[j]" becomes "x[i-1]+y[j-1]", "a[b[i]]" becomes
        /// "a[b[i-1]-1]", and text with no '[' comes back unchanged.
        /// </summary>
        public static string ZeroIndexCorrection(string expression)
        {
            var openingBrakcetIndex = expression.IndexOf("[", StringComparison.Ordinal);
            if (openingBrakcetIndex < 0)
            {
                return expression;
            }
            var plainChars = expression.ToCharArray();
            var correctedChars = new char[(expression.Length * 2) + 100];
            int i;
            for (i = 0; i <= openingBrakcetIndex; i++)
            {
                correctedChars[i] = plainChars[i];
            }
            var x = openingBrakcetIndex + 1;

            for (var y = openingBrakcetIndex + 1; y < plainChars.Length; y++)
            {
                var outOfIndexer = plainChars[y - 1] != '[';
                if (plainChars[y] == ']' && outOfIndexer)
                {
                    correctedChars[x++] = '-';
                    correctedChars[x++] = '1';
                }
                correctedChars[x] = plainChars[y];
                x++;
            }
            return new String(correctedChars, 0, x);
        }

        /// <summary>
        /// Acts only on a ModelCode whose rule had an array sum. It appends the statement that sets
        /// the target to 0, then returns a statement that adds the original right side to the
        /// target using the loop indexer. For target s and right side x[i], this gives an
        /// initialization with 0 followed by s+x[i].
        /// </summary>
        private ISortableModelCode ExecuteSumRule(ISortableModelCode modelCode, StringBuilder cppCode)
        {
            var mC = modelCode as ModelCode;
            if (mC == null || !hasSum)
            {
                return null;
            }

            // Once the flag is cleared, later Surround calls on this surrounder take the ordinary
            // loop path.
            hasSum = false; //prevent infinite loop

            var originLhs = mC.LeftHandSide;
            var id = originLhs.TypedId;

            var initCode = new ModelCode(mC, "0");
            cppCode.Append(initCode.GetCPPString());


            var rhsOriginStr = mC.RightHandSide.RightHandSideString;
         
            return new ModelCode(originLhs, id.CPPSymbol + "+" + rhsOriginStr, LoopExpressions.FirstOrDefault()?.Indexer ?? "", modelCode.CodeLocation.Block, modelCode.CodeLocation.Section, mC.Parent);
        }


        /// <summary>
        /// Group 2 is greedy and stops at the last ')' in the part.
        /// </summary>
        private static Regex regexStep = new Regex(@"(Step\()(.+)(\))", RegexOptions.Compiled);

        /// <summary>
        /// Uses the first rule part that matches Step(...) and adds a '+' when no sign is given, so
        /// "Step(2)" gives "+2" and "Step(-1)" gives "-1". With no match it returns "".
        /// </summary>
        private string StepFrom(Rule rule)
        {
            var stepMatch = rule.Parts.Select(p => regexStep.Match(p)).FirstOrDefault(m => m.Success);
            if (stepMatch == null)
            {
                return "";
            }

            var stepValue = stepMatch.Groups[2].Value;
            
            return (stepValue[0] == '+' || stepValue[0] == '-') ? stepValue : "+" + stepValue;
        }


        public string Indent()
        {
            return "";
        }

        public string IndentBody()
        {
            return "";
        }

    }

    /// <summary>
    /// Brackets the code with start and end marker comments. LoopExpressions stays null because
    /// nothing sets it.
    /// </summary>
    internal class IfBlockSurrounder : ICodeSurrounder
    {
        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return "";
        }

        public SumoModelTranslator20.IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public SumoModelTranslator20.ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        public int Level { get; private set; }
        public IList<LoopExpression> LoopExpressions { get; private set; }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        public void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder)
        {
            strBuilder.Append("// if block start");
            strBuilder.Append("\n");
            modelCode.ToCPPString(ref strBuilder);
            strBuilder.Append("// if block end");
            strBuilder.Append("\n");
        }

        public string Indent()
        {
            return "";
        }

        public string IndentBody()
        {
            return "";
        }
    }

    internal class IfSubBlockSurrounder : ICodeSurrounder, IConditional
    {
        private const int IndentSize = 4;
        /// <summary>
        /// Forty spaces, so Indent and IndentBody work only up to Level 10; higher levels make
        /// Substring throw.
        /// </summary>
        private static string Indentation = "".PadRight(40);
        public string KeyWord;
        public string Condition;
        public RightHandSide ConditionExpression;

        /// <summary>
        /// Reads the level from the digits after "Operator" in op, so "Operator2" gives Level 2,
        /// while no number or one that cannot be parsed gives 1. Condition and its parsed
        /// expression are set only when a condition is given.
        /// </summary>
        public IfSubBlockSurrounder(string op, string opValue, string condition)
        {
            KeyWord = opValue;

            var lastNumber = op.Substring("Operator".Length).Trim();
            if (!int.TryParse(lastNumber, out var opLevel))
            {
                opLevel = 1;
            }
            Level = opLevel;

            if (!string.IsNullOrEmpty(condition))
            {
                Condition = condition;
                ConditionExpression = new RightHandSide(Condition);
            }
        }

        public int Level { get; private set; }
        public IList<LoopExpression> LoopExpressions { get; private set; }

        public bool CreateLoopExpressions()
        {
            return true;
        }

        public void Surround(ISortableModelCode modelCode,ref StringBuilder strBuilder)
        {
            strBuilder.Append(KeyWord);
            // A missing condition adds nothing, for a keyword with no condition; otherwise the
            // condition goes in parentheses, as in "if(a>b){".
            strBuilder.Append(string.IsNullOrEmpty(Condition) ? Condition : Condition.WrapIn('(', ')'));
            strBuilder.Append("{\r\n");
            modelCode.ToCPPString( ref strBuilder);
            // The closing brace is indented one level less than IndentBody.
            strBuilder.Append(Indent());
            strBuilder.Append("}\r\n");
        }

        /// <summary>
        /// Null when no condition was given.
        /// </summary>
        public IList<Identifier> ConditionIds => ConditionExpression?.CPPIdentifiers;
        public INamespaceProvider Parent { get; set; }

        public string GetNamespace()
        {
            return "";
        }

        public SumoModelTranslator20.IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public SumoModelTranslator20.ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        #region indention
        public string Indent()
        {
            // Level 1 gives no indent and Level 2 gives 4 spaces; IndentBody gives one level more,
            // for example 8 spaces at Level 2.
            return Indentation.Substring(0, Math.Max(Level - 1, 0)* IndentSize);
        }

        public string IndentBody()
        {
            return Indentation.Substring(0, Math.Max(Level, 0) * IndentSize);
        }
        #endregion indention

    }
}
