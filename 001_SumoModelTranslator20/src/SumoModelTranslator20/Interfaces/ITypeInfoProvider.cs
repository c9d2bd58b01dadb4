/*
 * Describes a value's data type, scalar or array shape, and its dimension variable and initial
 * dimension lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20.Interfaces
{
    [ComVisible(false)]
    public interface ITypeInfoProvider
    {
        DataType DataType { get; }
        /// <summary>
        /// ValueType here means this project's SCALAR/ARRAY enum and not System.ValueType, because
        /// the enclosing namespace is searched before the using directives.
        /// </summary>
        ValueType ValueType { get; }
        IList<string> ArrayDimensionVariables { get; }
        IList<string> InitialDimensions { get; }
    }
}
