namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Enumeration of connector directions
    /// </summary>
    internal enum ConIO { Inp, Outp }
}
