/*
 * Runs an action once after a delay in seconds, through a coroutine on the shared main-thread
 * executor.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AlreNor.Tools.Unity
{
	public static class Sequence
	{
		public static void Run(Action action, float delay) => MainThreadExecutor.ExecuteCoroutine(RunAfter(action, delay));

		private static IEnumerator RunAfter(Action action, float delay)
		{
			yield return new WaitForSeconds(delay);
			action();
		}
	}
}
