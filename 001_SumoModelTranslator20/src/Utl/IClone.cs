/*
 * Generic contract whose Clone method returns a value of type T.
 */
namespace Utl
{
    public interface IClone<T>
    {
        T Clone();
    }
}
