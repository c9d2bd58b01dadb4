namespace Sumo.Logic.Projects
{
    /// <summary>
    /// Priorities of the issues that loading a project reports to the project's error manager.
    /// </summary>
    internal static class ProjectErrorCode
    {
        /// <summary>A name or label in the file was already used and has been replaced.</summary>
        public const int NameUsedRenamed = 100;
    }
}
