namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// How far a variable is taken by controllers.
    /// </summary>
    internal enum ControlOwnership
    {
        /// <summary>
        /// Var. is NOT owned by any controller. Hence Owner == null.
        /// </summary>
        NotOwned,
        None = NotOwned,

        /// <summary>
        /// Var. IS owned by at least one controller in the active tab.
        /// Hence, Controller != null, Tab != null, Active == tab.
        /// </summary>
        Owned,

        /// <summary>
        /// Var. is owned by at least one active controller; other
        /// controllers may also be active, while others are inactive.
        /// </summary>
        Active,

        /// <summary>
        /// Var. is owned by exactly one (unique) active/inactive controller.
        /// </summary>
        Unique
    }
}
