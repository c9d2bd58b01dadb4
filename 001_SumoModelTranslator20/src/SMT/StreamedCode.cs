/*
 * Wraps one raw line of generated code as a sortable model-code item with no symbols. It reports
 * an empty left-hand symbol, no left- or right-hand identifiers, and is never a loop breaker, so
 * it adds no dependencies when sorting. On output it appends the stored line followed by a
 * newline.
 */
using System.Collections.Generic;
using System.Text;
using SumoModelTranslator20;
using SumoModelTranslator20.Interfaces;

namespace SMT
{
    class StreamedCode : ISortableModelCode
    {
        private string codeLine = "";

        public StreamedCode(string line, CodeLocation cl)
        {
            codeLine = line;
            CodeLocation = cl;
        }

        public bool CanBeLoopbreaker => false;

        public CodeLocation CodeLocation { get; set; }

        public string GetLHSsymbol()
        {
            return "";
        }

        public IList<TypedIdentifier> GetLHSIdentifiers()
        {
            return new List<TypedIdentifier>();
        }

        public IList<Identifier> GetRHSIdentifiers()
        {
            return new List<Identifier>();
        }

        public void ToCPPString(ref StringBuilder strBuilder)
        {
            strBuilder.Append(codeLine);
            strBuilder.Append("\n");
        }
    }
}
