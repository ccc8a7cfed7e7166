// Stand-in for the Unity engine (not rebuilt). Engine.RunFrame plays a frame: time, Update, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		private static readonly List<(IEnumerator Routine, float ResumeAt)> _coroutines = new List<(IEnumerator, float)>();

		public static void RunFrame(float deltaTime)
		{
			Time.unscaledTime += deltaTime;
			foreach (MonoBehaviour behaviour in Behaviours.ToArray())
				Call(behaviour, "Update");
			var due = _coroutines.Where(c => c.ResumeAt <= Time.unscaledTime).ToList();
			_coroutines.RemoveAll(due.Contains);
			due.ForEach(c => Resume(c.Routine));
		}

		internal static void Resume(IEnumerator routine)
		{
			if (routine.MoveNext())
				_coroutines.Add((routine, Time.unscaledTime + (routine.Current is WaitForSeconds wait ? wait.Seconds : 0)));
		}

		internal static void Call(MonoBehaviour behaviour, string message) => behaviour.GetType()
			.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
	}

	public class Object
	{
		/// <summary>
		/// Here a shallow copy of the component goes onto a new GameObject and the parent is
		/// ignored; Unity copies the whole GameObject with its components and places it under the
		/// parent.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Component =>
			new GameObject().Attach((T)original.MemberwiseClone());

		/// <summary>
		/// Removal is immediate here; Unity destroys the object only at the end of the current
		/// frame.
		/// </summary>
		public static void Destroy(Object target) => Engine.Behaviours.RemoveAll(b => b == target || b.gameObject == target);
		public static T FindObjectOfType<T>() where T : Object => Engine.Behaviours.OfType<T>().FirstOrDefault();
	}

	public class GameObject : Object
	{
		public readonly Transform transform = new Transform();

		public T AddComponent<T>() where T : Component, new() => Attach(new T());

		internal T Attach<T>(T component) where T : Component
		{
			component.gameObject = this;
			if (component is MonoBehaviour behaviour)
			{
				Engine.Behaviours.Add(behaviour);
				Engine.Call(behaviour, "Awake");
			}
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Transform : Component
	{
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);
	}

	public class Animator : Component
	{
		public void SetTrigger(string name) => Debug.Log("Animator trigger " + name);
	}

	public class WaitForSeconds
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) => Seconds = seconds;
	}

	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	public static class Time
	{
		public static float unscaledTime { get; internal set; }
	}

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Path.GetTempPath();

		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine("ERROR " + message);
	}
}

namespace UnityEngine.UI
{
	public class Button : Component
	{
		public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent
		{
			private Action _listeners;

			public void AddListener(Action call) => _listeners += call;
			public void RemoveAllListeners() => _listeners = null;
			public void Invoke() => _listeners?.Invoke();
		}
	}
}
