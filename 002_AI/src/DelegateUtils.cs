/*
 * Turns functions and actions of one to three arguments into chains of single-argument delegates,
 * so arguments are supplied one at a time and the call itself is deferred. Curry chains end in a
 * parameterless Func that returns the result. CurryZero chains end in a parameterless Action.
 * CurryOne leaves the last argument open as an Action<T>. Each stage captures its argument in a
 * closure.
 */
using System;

public static class DelegateUtils
{
	public static Func<T1, Func<TResult>> Curry<T1, TResult>(Func<T1, TResult> function)
	{
		// Example: Curry(f)(5) returns a thunk, and f(5) runs only when that thunk is invoked,
		// again on every call.
		return (T1 a) => () => function(a);
	}

	public static Func<T1, Func<T2, Func<TResult>>> Curry<T1, T2, TResult>(Func<T1, T2, TResult> function)
	{
		return (T1 a) => (T2 b) => () => function(a, b);
	}

	public static Func<T1, Func<T2, Func<T3, Func<TResult>>>> Curry<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> function)
	{
		return (T1 a) => (T2 b) => (T3 c) => () => function(a, b, c);
	}

	public static Func<T1, Action> CurryZero<T1>(Action<T1> function)
	{
		return (T1 a) => delegate
		{
			function(a);
		};
	}

	public static Func<T1, Func<T2, Action>> CurryZero<T1, T2>(Action<T1, T2> function)
	{
		return (T1 a) => (T2 b) => delegate
		{
			function(a, b);
		};
	}

	public static Func<T1, Func<T2, Func<T3, Action>>> CurryZero<T1, T2, T3>(Action<T1, T2, T3> function)
	{
		return (T1 a) => (T2 b) => (T3 c) => delegate
		{
			function(a, b, c);
		};
	}

	public static Func<T1, Action<T2>> CurryOne<T1, T2>(Action<T1, T2> function)
	{
		return (T1 a) => delegate(T2 b)
		{
			function(a, b);
		};
	}

	public static Func<T1, Func<T2, Action<T3>>> CurryOne<T1, T2, T3>(Action<T1, T2, T3> function)
	{
		return (T1 a) => (T2 b) => delegate(T3 c)
		{
			function(a, b, c);
		};
	}
}
