/*
 * Formats a double as text with a settable decimal count, and clones itself.
 */
namespace Sumo.Support.Conversion
{
    interface IFormatter
    {
        int Decimals { get; set; }
        string Format(double value);
        IFormatter Clone();
    }
}
