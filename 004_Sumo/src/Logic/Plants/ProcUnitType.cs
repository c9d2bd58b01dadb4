namespace Sumo.Logic.Plants
{
    /// <summary>
    /// Each plant is of some type, which currently only determines
    /// what icon to use when displaying it in the ProcGraph, but is
    /// extensible to include other stuff
    /// </summary>
    public enum ProcUnitType { Regular, Plantwide, Energy, Hidden }
}
