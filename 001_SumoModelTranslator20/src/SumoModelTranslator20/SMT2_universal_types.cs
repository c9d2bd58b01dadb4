/*
 * Defines shared records and enums used across the translator: argument descriptors, array
 * distribution settings, C++ function names, and enumerations for connections, data types,
 * handling modes, parameter kinds, particle size, phase, sorting and variable roles.
 */
using SumoModelTranslator20.Interfaces;
using System.Runtime.InteropServices;

namespace SumoModelTranslator20
{
    public struct ArgInfo
    {
        public string Name;
        /// <summary>
        /// Resolves to this namespace's ValueType enum, so a default ArgInfo is a SCALAR.
        /// </summary>
        public ValueType ValueType;
        public DataType DataType;
    }

    public struct ArrayDistributionConfig
    {
        public string SumN;
        public string Handling;
    }   

    public struct CPPFunction
    {
        public string CPPName;
        public string Description;
    }

    [ComVisible(false)]
    public enum ConnectionDirection
    {
        Input,
        Output
    };

    [ComVisible(false)]
    public enum ConnectionType
    {
        Liquid,
        Gas,
        Solid
    };

    [ComVisible(false)]
    public enum DataType
    {
        /// <summary>
        /// INVALID takes -1, so REAL is 0 and is the default value, with INT 1, STRING 2 and BOOL
        /// 3.
        /// </summary>
        INVALID = -1,
        REAL,
        INT,
        STRING,
        BOOL
    };

    [ComVisible(false)]
    public enum Handling
    {
        /// <summary>
        /// Default is 0, so an unset Handling field reads as Default.
        /// </summary>
        Default = 0,
        Integrated,
        Set,
        Balancing,
        Algebraic
    };
    
    [ComVisible(false)]
    public enum ParameterType
    {
        Undef,
        Kinetic,
        Stoichiometric,
        Equilibrium
    };

    [ComVisible(false)]
    public enum ParticleSize
    {
        /// <summary>
        /// Invalid is -1, so x is 0 and is the default, with s 1 and c 2.
        /// </summary>
        Invalid = -1,
        x,
        s,
        c
    };

    [ComVisible(false)]
    public enum Phase
    {
        Invalid = -1,
        L,
        G
    };

    [ComVisible(false)]
    public enum SortingMode
    {
        /// <summary>
        /// Numbering starts at 1, so default(SortingMode), which is 0, matches none of the three
        /// members.
        /// </summary>
        Sort = 1,
        NoSort = 2,
        IfBlock = 3
    };

    [ComVisible(false)]
    public enum ValueType 
    {
        SCALAR,
        ARRAY
    };

    [ComVisible(false)]
    public enum VariableRole
    {
        /// <summary>
        /// Undefined is -1 and Parameter is set to 0; the remaining members follow from there,
        /// Dimension 1 through SystemParameter 10.
        /// </summary>
        Undefined = -1,
        Parameter = 0,
        Dimension,
        StateVariable,
        AccumulatedStateVariable,
        Algebraic,
        ExpertKnowledge,
        SystemState,
        Derivative,
        AccumulatedDerivative,
        Constant,
        SystemParameter
    };
    
} // namespace SumoModelTranslator20
