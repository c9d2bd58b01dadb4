/*
 * One dependency edge: through Equation, Dependent depends on DependsOn.
 */
namespace SumoXMLDebugger
{
    class SumoDependency
    { 
        public SumoVariable DependsOn;
        public SumoVariable Dependent;

        public SumoEquation Equation;

    }
}
