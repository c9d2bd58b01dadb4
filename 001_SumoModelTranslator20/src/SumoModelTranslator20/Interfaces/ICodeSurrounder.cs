/*
 * Declares a nesting level, a list of loop expressions with a method that builds them, a Surround
 * method that writes model code into a caller's StringBuilder, and two indentation helpers.
 */
using System.Collections.Generic;
using System.Text;

namespace SumoModelTranslator20.Interfaces
{
    public interface ICodeSurrounder
    {
        int Level { get; }
        IList<LoopExpression> LoopExpressions { get; }
        bool CreateLoopExpressions();
        void Surround(ISortableModelCode modelCode, ref StringBuilder strBuilder);
        string Indent();
        string IndentBody();
    }
}
