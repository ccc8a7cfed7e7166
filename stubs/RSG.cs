// Stand-in for the RSG promise library, which no registry here serves: only the calls made here.
using System;

namespace RSG
{
	public enum PromiseState
	{
		Pending,
		Rejected,
		Resolved
	}

	public interface IPromise
	{
		void Done(Action onResolved, Action<Exception> onRejected);
		IPromise Then(Action onResolved);
		IPromise<C> Then<C>(Func<IPromise<C>> onResolved);
	}

	public interface IPromise<T>
	{
		void Done(Action<T> onResolved, Action<Exception> onRejected);
		IPromise<C> Then<C>(Func<T, C> onResolved);
	}

	public class Promise<T> : IPromise<T>
	{
		private Action _handlers;
		private T _value;
		private Exception _error;

		public PromiseState CurState { get; private set; }

		public static IPromise<T> Resolved(T value) => new Promise<T>().Settle(PromiseState.Resolved, value, null);
		public static IPromise<T> Rejected(Exception error) => new Promise<T>().Settle(PromiseState.Rejected, default, error);

		public void Resolve(T value) => Settle(PromiseState.Resolved, value, null);
		public void Reject(Exception error) => Settle(PromiseState.Rejected, default, error);

		private Promise<T> Settle(PromiseState state, T value, Exception error)
		{
			// A second settle is ignored here; RSG throws a PromiseStateException when a promise
			// no longer pending is resolved or rejected.
			if (CurState != PromiseState.Pending) return this;
			_value = value;
			_error = error;
			CurState = state;
			_handlers?.Invoke();
			_handlers = null;
			return this;
		}

		public void Done(Action<T> onResolved, Action<Exception> onRejected)
		{
			Action handler = () =>
			{
				if (CurState == PromiseState.Resolved) onResolved(_value);
				else onRejected(_error);
			};
			if (CurState == PromiseState.Pending) _handlers += handler;
			else handler();
		}

		public IPromise<C> Then<C>(Func<T, C> onResolved)
		{
			var next = new Promise<C>();
			// An exception from onResolved reaches the caller here; RSG catches it and rejects the
			// returned promise.
			Done(value => next.Resolve(onResolved(value)), next.Reject);
			return next;
		}
	}

	public class Promise : Promise<object>, IPromise
	{
		public static IPromise Resolved()
		{
			var promise = new Promise();
			promise.Resolve();
			return promise;
		}

		public void Resolve() => Resolve(null);

		public void Done(Action onResolved, Action<Exception> onRejected) => Done(_ => onResolved(), onRejected);

		public IPromise Then(Action onResolved)
		{
			var next = new Promise();
			Done(() =>
			{
				onResolved();
				next.Resolve();
			}, next.Reject);
			return next;
		}

		public IPromise<C> Then<C>(Func<IPromise<C>> onResolved)
		{
			var next = new Promise<C>();
			Done(() => onResolved().Done(next.Resolve, next.Reject), next.Reject);
			return next;
		}
	}
}
