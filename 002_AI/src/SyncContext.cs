using System;
using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// Runs work on the Unity main thread: Install (at start-up, on the main thread) makes this the
/// thread's SynchronizationContext; work posted from other threads runs at the next Update.
/// </summary>
public class SyncContext : SynchronizationContext
{
    static readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
    static int mainThreadId = -1;

    public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

    public static void Install()
    {
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
        if (!(Current is SyncContext)) SetSynchronizationContext(new SyncContext());
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

    public override void Send(SendOrPostCallback d, object state) => RunOnUnityThread(d, state);

    /// <summary>Runs now when called on the main thread, otherwise at the next Update.</summary>
    public static void RunOnUnityThread(SendOrPostCallback callback, object state)
    {
        if (IsMainThread) callback(state);
        else queue.Enqueue((callback, state));
    }

    public static void RunOnUnityThread(Action action) => RunOnUnityThread(_ => action(), null);

    /// <summary>Drains the queued work; called every frame from the main thread.</summary>
    public static void Update()
    {
        if (mainThreadId < 0) mainThreadId = Thread.CurrentThread.ManagedThreadId;
        while (queue.TryDequeue(out var item))
        {
            try { item.callback(item.state); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
    }
}
