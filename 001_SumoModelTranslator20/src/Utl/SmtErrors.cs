/*
 * Collects SmtError items whose objects are taken from a reusable ErrorCache pool. Add and
 * AppendTo both get their error from PrepareError, which grows the pool through
 * ErrorCacheApi.Extend and sets the code and arguments. Add lists the error as a top-level item;
 * AppendTo chains it onto an existing error. Error writes each top-level item's text, chains
 * included.
 */
namespace Utl
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	public class SmtErrors : IError, IDisposable
	{
		private ErrorCache Cache;
		private List<SmtError> items;

		public IReadOnlyList<SmtError> Items
			{ get { return items; } }

		public static SmtErrors Combine(List<SmtErrors> source)
		{
			SmtErrors newErrors = new SmtErrors();
			int errorCount = 0, errorCacheCount = 0;
			foreach (SmtErrors smtErrs in source) {
				errorCacheCount += smtErrs.Cache.Size;
				errorCount += smtErrs.items.Count;
			}
			// Sized to the used slots only, so the combined pool has no spare entries.
			newErrors.Cache.Pool = new IError[errorCacheCount];
			newErrors.items = new List<SmtError>(errorCount);
			foreach (SmtErrors e in source) {
				for (int i = 0; i < e.Cache.Size; i++) {
					// Copies references, so the combined instance shares the same error objects as
					// its sources.
					newErrors.Cache.Pool[newErrors.Cache.Size++] = e.Cache.Pool[i];
				}
				foreach (SmtError item in e.items) {
					newErrors.items.Add(item);
				}
			}
			return newErrors;
		}

		public SmtError Add(int code, params object [] args)
		{
			if (items == null) {
				items = new List<SmtError>();
			}
			SmtError err = PrepareError(code, args);
			items.Add(err);
			return err;
		}

		public void AppendTo(SmtError err, int code, params object [] args)
		{
			err.Append(PrepareError(code, args));
		}

		private SmtError PrepareError(int code, params object [] args)
		{
			// Extend runs first so that slot Size-1 exists after the increment.
			ErrorCacheApi.Extend<SmtError>(ref Cache);
			++Cache.Size;
			var rv = (SmtError) Cache.Pool[Cache.Size-1];
			rv.Code = code;
			rv.MessageArgs = args;
			return rv;
		}

		public string Error()
		{
			StringBuilder buffer = SumoStringBuilderCache.Acquire();
			foreach (var err in items) {
				buffer.AppendLine(err.Error());
			}
			return SumoStringBuilderCache.GetStringAndRelease(buffer);
		}

		public void Dispose()
		{
			Cache.Size = 0;
			Cache.Pool = null;
			items = null;
		}
	}
}
