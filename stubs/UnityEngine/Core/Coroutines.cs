// Stand-in for the Unity engine: coroutines, yield instructions, AsyncOperation and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1; return false;
            }
        }
        public override void Reset() => until = -1;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> p;
        public WaitUntil(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => !p();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> p;
        public WaitWhile(Func<bool> predicate) { p = predicate; }
        public override bool keepWaiting => p();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        Action<AsyncOperation> onDone;
        public bool isDone => done;
        public float progress { get; internal set; }
        /// <summary>
        /// Only stored here and orders nothing, whereas Unity uses it to order pending asynchronous
        /// operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed { add { if (done) value(this); else onDone += value; } remove => onDone -= value; }
        /// Finishes the operation (stand-ins finishing their own work call it).
        protected internal void Complete() { if (done) return; done = true; progress = 1f; var a = onDone; onDone = null; a?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        internal MonoBehaviour owner; internal IEnumerator root; internal string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait; int waitFrame, waitPhase, waitFixed; float resumeAt;
        internal bool done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.go == null || !owner.go.hierActive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = name };
            c.stack.Push(routine);
            all.Add(c);
            c.Advance();
            return c;
        }
        internal void Stop() { done = true; all.Remove(this); }
        internal static void StopWhere(Predicate<Coroutine> p) { foreach (var c in all.ToArray()) if (p(c)) c.Stop(); }

        void Advance()
        {
            while (!done && stack.Count > 0)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, owner); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator inner && !ReferenceEquals(inner, e)) { stack.Push(inner); continue; }
                wait = y; waitFrame = Time.frameCount; waitPhase = EngineHost.phase; waitFixed = EngineHost.fixedSteps;
                if (y is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                return;
            }
            Stop();
            foreach (var w in all.ToArray()) if (w.wait == this && !w.done) w.Advance();
        }
        bool Ready(int phase)
        {
            switch (wait)
            {
                case WaitForFixedUpdate _: return phase == 1 && EngineHost.fixedSteps > waitFixed;
                case WaitForEndOfFrame _: return phase == 4 && (Time.frameCount > waitFrame || (waitPhase != 4 && waitPhase != 0));
                case WaitForSeconds _: return phase == 2 && Time.frameCount > waitFrame && Time.time >= resumeAt - 1e-6f;
                case Coroutine c: return phase == 2 && c.done;
                case AsyncOperation op: return phase == 2 && op.isDone;
                default: return phase == 2 && Time.frameCount > waitFrame;
            }
        }
        internal static void RunPhase(int phase)
        {
            foreach (var c in all.ToArray())
                if (!c.done && c.Ready(phase)) c.Advance();
        }
    }

    static class Invoker
    {
        internal class Entry { public MonoBehaviour mb; public string name; public float at, rate; }
        internal static readonly List<Entry> all = new List<Entry>();
        internal static void Add(MonoBehaviour mb, string name, float time, float rate)
        {
            if (EngineHost.FindMethod(mb.GetType(), name, 0) == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{name} couldn't be called."); return; }
            all.Add(new Entry { mb = mb, name = name, at = Time.time + Math.Max(0, time), rate = rate });
        }
        internal static void Cancel(MonoBehaviour mb, string name) => all.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static bool Has(MonoBehaviour mb, string name) => all.Exists(e => e.mb == (object)mb && (name == null || e.name == name));
        internal static void Run()
        {
            foreach (var e in all.ToArray())
            {
                if (!all.Contains(e) || Time.time < e.at - 1e-6f) continue;
                if (e.rate > 0) e.at += e.rate; else all.Remove(e);
                if (e.mb.destroyed) { all.Remove(e); continue; }
                EngineHost.Call(e.mb, e.name); // Unity runs Invoke on inactive objects too
            }
        }
    }
}
