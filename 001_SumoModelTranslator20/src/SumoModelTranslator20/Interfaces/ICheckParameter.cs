/*
 * Exposes a read-write flag telling whether an object holds the parameter role.
 */
namespace SumoModelTranslator20.Interfaces
{
    public interface ICheckParameter
    {
        bool IsParamRole { get; set; }
    }
}
