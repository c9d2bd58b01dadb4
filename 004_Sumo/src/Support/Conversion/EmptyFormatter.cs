namespace Sumo.Support.Conversion
{
    /// <summary>
    /// Formats nothing away: the full value, invariant, as the project files and the clipboard
    /// take it ("nan" for NaN). Decimals are kept but not used.
    /// </summary>
    class EmptyFormatter : IFormatter
    {
        public int Decimals { get; set; } = -1;

        public string Format(double value)
        {
            return SumoConverter.ToString(value);
        }

        public IFormatter Clone()
        {
            return new EmptyFormatter() { Decimals = Decimals };
        }
    }
}
