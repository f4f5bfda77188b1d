// Stand-in for Firebase: the app and its dependency check (always available), the main-thread hand-off of callbacks, and the Auth user type.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
	public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdating, UnavailableUpdaterequired, UnavailableOther }

	public sealed class FirebaseApp
	{
		public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
	}

	// Callbacks the real SDK raises from its own threads are queued here and run at the start of the next engine frame.
	// An engine reset drops them and empties every Firebase stand-in's stored state.
	public static class FirebaseMainThread
	{
		static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
		static event Action resetting;

		static FirebaseMainThread()
		{
			EngineHost.EarlyUpdate += RunPending;
			EngineHost.Resetting += () => { while (queue.TryDequeue(out _)) { } resetting?.Invoke(); };
		}

		internal static void OnReset(Action clear) => resetting += clear;

		public static void Post(Action action) => queue.Enqueue(action);

		// Runs everything queued so far; the engine loop calls it each frame, a test may call it directly.
		public static void RunPending()
		{
			int n = queue.Count;
			while (n-- > 0 && queue.TryDequeue(out var a))
			{
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		}
	}
}

namespace Firebase.Extensions
{
	// The continuation runs on the next engine frame; a task already done is queued at once, so the order is fixed.
	public static class TaskExtension
	{
		public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
		{
			var done = new TaskCompletionSource<bool>();
			task.ContinueWith(t => Firebase.FirebaseMainThread.Post(() => { try { continuation(t); done.SetResult(true); } catch (Exception e) { done.SetException(e); } }), TaskContinuationOptions.ExecuteSynchronously);
			return done.Task;
		}

		public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
		{
			return ((Task)task).ContinueWithOnMainThread(t => continuation((Task<T>)t));
		}
	}
}

namespace Firebase.Auth
{
	public sealed class FirebaseUser
	{
	}
}
