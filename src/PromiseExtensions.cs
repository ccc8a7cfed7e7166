/*
 * After a promise resolves, queues the next promise-returning step for the main thread and
 * forwards its outcome; a rejection skips the step.
 */
using System;
using AlreNor.Tools.Unity;
using RSG;

namespace AlreNor.Tools.Extensions
{
	public static class PromiseExtensions
	{
		public static Promise<T> ThenInMainThread<T>(this IPromise promise, Func<IPromise<T>> onResolved)
		{
			var result = new Promise<T>();
			promise.Done(() => MainThreadExecutor.Execute(() => onResolved().Done(result.Resolve, result.Reject)), result.Reject);
			return result;
		}
	}
}
