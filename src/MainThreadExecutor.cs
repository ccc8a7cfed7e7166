/*
 * Queues actions from any thread and runs them in Update on one lazily created behaviour, which
 * also hosts coroutines for static callers; an action queued by a running action runs in the same
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using UnityEngine;

namespace AlreNor.Tools.Unity
{
	public class MainThreadExecutor : MonoBehaviour
	{
		private static MainThreadExecutor _instance;
		private static MainThreadExecutor Instance => _instance ??= new GameObject().AddComponent<MainThreadExecutor>();

		private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

		public static void ExecuteCoroutine(IEnumerator routine) => Instance.StartCoroutine(routine);
		public static void Execute(Action action) => Instance._actions.Enqueue(action);

		private void Update()
		{
			while (_actions.TryDequeue(out Action action))
				action();
		}
	}
}
