/*
 * Plain struct of option values: six boolean switches, a trace level and three path strings.
 */
namespace Utl
{
    public struct SmtCmd
    {

        /// <summary>
        /// In a default SmtCmd every bool is false, TraceLevel is 0 and the three strings are null.
        /// </summary>
        public bool Nosort;
        public bool Debug;
        public bool Alias;
        public bool EmitBlockCount;
        public bool EmitCoreLogging;
        public bool Balancing;
        public int TraceLevel;
        public string InstanceFile;
        public string OutputFile;
        public string AddPath;
    } // struct SmtCmd

} // namespace Utl
