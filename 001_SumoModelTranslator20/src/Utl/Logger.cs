/*
 * Holds an IFileLogger for subclasses; Log throws unless overridden.
 */
namespace Utl
{
	public class Logger<T> : ILogger<T>
	{
		protected readonly IFileLogger logger;

		public Logger(IFileLogger outer)
		{
			logger = outer;
		}

		public virtual void Log(T instance)
		{
			throw new System.NotSupportedException();
		}
	}
}
