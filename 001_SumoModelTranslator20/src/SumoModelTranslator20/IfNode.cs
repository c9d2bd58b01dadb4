namespace SumoModelTranslator20
{
    /// <summary>
    /// This class is an IfBlockEntry based tree node.
    /// </summary>
    internal class IfNode
    {
        public IfBlockEntry Entry { get; set; }
        public ModelCodeBlock CodeBlock { get; set; }
    }
}
