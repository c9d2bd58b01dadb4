/*
 * Static registry of equation schemes, keyed by each scheme's RegName in a CaselessDictionary. The
 * static constructor registers six schemes before the first lookup. GetScheme returns null for an
 * unknown name, and RegisterScheme replaces any scheme already stored under the same RegName.
 */
using Sumo.GUI.Basic.EquationDefinitions.Commands;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    ///<summary>Store and load schemes</summary>
    internal static class SchemeStore
    {
        private static CaselessDictionary<IEqScheme> _schemes;

        static SchemeStore()
        {
            _schemes = new CaselessDictionary<IEqScheme>();
            RegisterScheme(new SRTScheme());
            RegisterScheme(new SumScheme());
            RegisterScheme(new RatioScheme());
            RegisterScheme(new FlowDependenceScheme());
            RegisterScheme(new ControllerSetupScheme());
            RegisterScheme(new CalcScheme());
        }

        public static IEqScheme GetScheme(string name)
        {
            if (_schemes.ContainsKey(name))
            {
                return _schemes[name];
            }
            return null;
        }

        public static void RegisterScheme(IEqScheme scheme)
        {
            // The indexer setter is used rather than Add, so registering a duplicate RegName
            // overwrites instead of failing.
            _schemes[scheme.RegName] = scheme;
        }
    }
}
