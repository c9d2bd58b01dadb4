/*
 * Filter that takes and returns a string-keyed dictionary of variables.
 */
using System.Collections.Generic;
using Sumo.Engine;

namespace Sumo.Plugins.VariableFilter
{
    interface IFilter
    {
        Dictionary<string, Variable> Execute(Dictionary<string, Variable> variables);
    }
}
