/*
 * Named table of parameters, held both by string key and as ordered rows, with type cell,
 * model-dependence flag, cloning and XML output through an IStringBuilder.
 */
using System.Collections.Generic;

namespace Sumo.Support.DataManipulation
{
    interface IParameterTable
    {
        Dictionary<string, IParameter> Table { get; }
        IList<IParameter> Rows { get; }
        string Name { get; set; }
        string TypeCell { get; set; }
        bool IsModelDependent { get; set; }
        IParameterTable Clone();
        void ObjectXML(IStringBuilder sbuilder, string tab);
    }
}
