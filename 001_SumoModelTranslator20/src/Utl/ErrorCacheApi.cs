/*
 * Manages a pool of preallocated error objects in an ErrorCache struct. NewCache fills sixteen
 * fresh TErr slots with Size zero. Extend, taking the struct by ref, creates a missing pool and
 * adds sixteen slots once Size reaches the length.
 */
namespace Utl
{
	public static class ErrorCacheApi
	{
		public const int PoolIncrement = 16;

		public static ErrorCache NewCache<TErr>() where TErr: IError, new()
		{
			ErrorCache errorCache;
			errorCache.Pool = new IError[PoolIncrement];
			for (int i = 0; i < PoolIncrement; ++i) {
				errorCache.Pool[i] = new TErr();
			}
			errorCache.Size = 0;
			return errorCache;
		}

		public static void Extend<TErr>(ref ErrorCache errors) where TErr: IError, new()
		{
			if (errors.Pool == null) {
				errors = NewCache<TErr>();
			}
			if (errors.Size == errors.Pool.Length) {
				var old = errors.Pool;
				errors.Pool = new IError[old.Length + ErrorCacheApi.PoolIncrement];
				for (int i = 0; i < errors.Pool.Length; ++i) {
					errors.Pool[i] = i < old.Length ? old[i] : new TErr();
				}
			}
		}
	}
}
