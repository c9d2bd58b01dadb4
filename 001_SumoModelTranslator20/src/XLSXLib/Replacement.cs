namespace XLSXLib
{
    /// <summary>
    /// One text substitution: Replace is replaced by ReplaceWith in cell values.
    /// </summary>
    public struct Replacement
    {
        public string Replace;
        public string ReplaceWith;

        public Replacement(string replace, string replaceWith)
        {
            Replace = replace;
            ReplaceWith = replaceWith;
        }

        public override string ToString()
        {
            return $"{Replace} -> {ReplaceWith}";
        }
    }
}
