/*
 * Single-method contract: Error returns the error's text as a string.
 */
namespace Utl
{
    public interface IError
    {
        string Error();
    }   
}
