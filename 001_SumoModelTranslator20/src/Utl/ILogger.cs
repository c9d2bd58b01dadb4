/*
 * Generic logging contract that accepts one instance of T per Log call.
 */
namespace Utl
{
    public interface ILogger<T>
    {
        void Log(T instance);
    }
}
