/*
 * String constants for variable naming markers and for the tag and field names read from model XML
 * covering models, variable definitions and code blocks.
 */
namespace SumoXMLDebugger
{
    static class Constants
    {
        /// <summary>
        /// VAR_ constants are variable-name markers, not XML names; the delimiter is two
        /// underscores and "?" marks no namespace.
        /// </summary>
        public const string VAR_NameSpaceDelimiter = "__";
        public const string VAR_NoNameSpace = "?";
        public const string VAR_SystemParameter = "SystemParameter";
        public const string VAR_AlgebraicLoop = "AlgebraicLoop";

        /// <summary>
        /// XML_ values are lowercase, and XML matching is case-sensitive, so "Model" would not
        /// equal XML_Model.
        /// </summary>
        public const string XML_Model = "model";
        public const string XML_VariableDefinitions = "variabledefinitions";
        public const string XML_CodeBlocks = "codeblocks";
        public const string XML_SystemParameter = "systemparameter";

        public const string XML_Variable = "variable";
        public const string XML_Alias = "alias";
        public const string XML_Block = "block";
        public const string XML_Section = "blocksection";

        /// <summary>
        /// Constant names differ from their values: XML_VarName is "cname", XML_SumoType is "role",
        /// XML_DefaultValue is "value"; search by the constant, not the literal.
        /// </summary>
        public const string XML_VarName = "cname";
        public const string XML_SumoType = "role";
        public const string XML_DataType = "datatype";
        public const string XML_DefaultValue = "value";
        public const string XML_DependsOn = "dependsOn";

        /// <summary>
        /// XML_BlockName is "name" while XML_SectionName is "id", so blocks and sections use
        /// different identifying fields.
        /// </summary>
        public const string XML_BlockName = "name";
        public const string XML_SectionName = "id";
        public const string XML_Code = "code";
        public const string XML_Input = "input";
        public const string XML_Output = "output";
        public const string XML_Solver = "solver";
        public const string XML_SetValues = "setvalues";
    }
}
