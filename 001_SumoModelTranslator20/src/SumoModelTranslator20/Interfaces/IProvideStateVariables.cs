/*
 * Exposes a settable ParentedList of StateVariable objects owned by the implementer.
 */
namespace SumoModelTranslator20.Interfaces
{
    public interface IProvideStateVariables
    {
        ParentedList<StateVariable> StateVariables { get; set; }
    }
}
