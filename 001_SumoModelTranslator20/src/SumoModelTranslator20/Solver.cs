using System.Runtime.InteropServices;
using SumoModelTranslator20;

namespace SumoModelTranslator20
{
    /// <summary>
    /// Value type; copies are independent, so changing a copy taken from SolverSettings does not
    /// change the stored entry.
    /// </summary>
    [ComVisible(false)]
    public struct Solver
    {
        public string Type;
        public string Name;

        /// <summary>
        /// Solver information: type and name
        /// </summary>
        /// <param name="type">Type of solver from code location table: Steady state, Integrated, Dynamic</param>
        /// <param name="name">Name of solver: algebraic, ode, sundials, etc.</param>
        public Solver(string type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
