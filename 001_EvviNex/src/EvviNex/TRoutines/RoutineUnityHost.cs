/*
 * Drives the TRoutine scheduler from Unity's frame callbacks. One hidden host object survives
 * scene loads and calls Fiber.Tick for Update, LateUpdate, FixedUpdate, a throttled ThinkUpdate
 * and end of frame. Tick re-sorts the shared fiber list by priority when flagged and steps each
 * fiber whose phase matches. A fiber moves its top enumerator, pushing nested enumerators and
 * popping finished ones, and records what a yielded value waits on: another routine, a phase, an
 * AsyncOperation or an engine-run yield instruction. DeltaTime and RealDeltaTime are set around
 * each run, so waits and tweens read the time of the step they run in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvviNex.TRoutines.Internal
{
    /// <summary>
    /// Hidden object whose Update, LateUpdate, FixedUpdate and end of frame step every TRoutine.
    /// Created on first use; destroying it drops every routine.
    /// </summary>
    public sealed class RoutineUnityHost : MonoBehaviour
    {
        static RoutineUnityHost s_Host;
        /// <summary>
        /// Scaled frame time gathered since the last ThinkUpdate tick.
        /// </summary>
        static float s_ThinkTime;

        /// <summary>Scaled and unscaled seconds of the step now running, for the waits and tweens.</summary>
        internal static float DeltaTime, RealDeltaTime;

        internal static RoutineUnityHost Ensure()
        {
            // Unity's overloaded == is also true once the host object has been destroyed, so a
            // fresh host is made then.
            if (s_Host == null)
            {
                var go = new GameObject("[TRoutine Host]");
                // Hidden from the hierarchy and never saved; DontDestroyOnLoad keeps routines
                // running across scene loads.
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                s_Host = go.AddComponent<RoutineUnityHost>();
            }
            return s_Host;
        }

        /// <summary>
        /// End of frame has no MonoBehaviour callback, so a Unity coroutine waiting on
        /// WaitForEndOfFrame ticks that phase each frame.
        /// </summary>
        void OnEnable() => StartCoroutine(EndOfFrameLoop());

        IEnumerator EndOfFrameLoop()
        {
            var wait = new WaitForEndOfFrame();
            while (true)
            {
                yield return wait;
                Fiber.Tick(PhaseYield.EndOfFrame, Time.deltaTime, Time.unscaledDeltaTime);
            }
        }

        void Update()
        {
            Fiber.Tick(PhaseYield.Update, Time.deltaTime, Time.unscaledDeltaTime);
            s_ThinkTime += Time.deltaTime;
            // With an interval of 0.1 and 0.03 s frames the sum is 0.09 after three frames and
            // 0.12 after the fourth, so ThinkUpdate steps with a delta of 0.12 (passed as both
            // scaled and real time) and the sum restarts at 0.
            if (s_ThinkTime >= TRoutine.Settings.ThinkUpdateInterval)
            {
                Fiber.Tick(PhaseYield.ThinkUpdate, s_ThinkTime, s_ThinkTime);
                s_ThinkTime = 0f;
            }
        }

        void LateUpdate() => Fiber.Tick(PhaseYield.LateUpdate, Time.deltaTime, Time.unscaledDeltaTime);
        /// <summary>
        /// Fixed steps pass fixedDeltaTime as both the scaled and the unscaled delta.
        /// </summary>
        void FixedUpdate() => Fiber.Tick(PhaseYield.FixedUpdate, Time.fixedDeltaTime, Time.fixedDeltaTime);

        void OnDestroy()
        {
            // Only the registered host clears the routines, so destroying any other instance
            // leaves them running.
            if (s_Host == this)
            {
                s_Host = null;
                Fiber.Clear();
            }
        }

        /// <summary>Lets the engine run a yield instruction the routines cannot read, then flags it done.</summary>
        internal static void Await(object instruction, Fiber.Awaiter awaiter) => Ensure().StartCoroutine(AwaitRoutine(instruction, awaiter));

        static IEnumerator AwaitRoutine(object instruction, Fiber.Awaiter awaiter)
        {
            // Unity resumes here once the instruction finishes; the waiting fiber sees Done on a
            // later tick of its own phase.
            yield return instruction;
            awaiter.Done = true;
        }
    }

    /// <summary>Marker yielded to resume in another part of the frame.</summary>
    internal sealed class PhaseYield
    {
        internal readonly int Phase;
        PhaseYield(int phase) { Phase = phase; }
        internal const int NoPhase = -1;
        /// <summary>
        /// EndOfFrame uses 100, outside the RoutinePhase values 0 to 4, so OwnPhase never matches
        /// it and only fibers that yielded it step in that tick.
        /// </summary>
        internal static readonly PhaseYield
            Update = new PhaseYield((int)RoutinePhase.Update), LateUpdate = new PhaseYield((int)RoutinePhase.LateUpdate),
            FixedUpdate = new PhaseYield((int)RoutinePhase.FixedUpdate), ThinkUpdate = new PhaseYield((int)RoutinePhase.ThinkUpdate),
            EndOfFrame = new PhaseYield(100);
    }

    /// <summary>One running routine: a stack of enumerators and what it waits for.</summary>
    internal sealed class Fiber
    {
        internal sealed class Awaiter { internal bool Done; }

        /// <summary>
        /// s_Fibers is the stepping order; s_Buffer snapshots it so fibers started or finished
        /// during a tick do not disturb the loop; s_ById serves handle lookups and drops a fiber as
        /// soon as it finishes.
        /// </summary>
        static readonly List<Fiber> s_Fibers = new List<Fiber>();
        static readonly List<Fiber> s_Buffer = new List<Fiber>();
        static readonly Dictionary<uint, Fiber> s_ById = new Dictionary<uint, Fiber>();
        static uint s_NextId;
        internal static bool SortDirty;

        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        MonoBehaviour m_Host;
        bool m_HasHost, m_Running;
        /// <summary>
        /// One-shot phase override set by a phase yield and cleared when the fiber next steps.
        /// </summary>
        int m_YieldPhase = PhaseYield.NoPhase;
        /// <summary>
        /// Id of the routine being waited on, 0 when none; m_Pending holds an AsyncOperation or an
        /// Awaiter.
        /// </summary>
        uint m_WaitFor;
        object m_Pending;

        internal uint Id;
        internal RoutinePhase Phase = RoutinePhase.Default;
        internal int Priority;
        internal float TimeScale = 1f, Delay;
        internal bool Paused, WhileEnabled, Done;
        internal Action Completed, Stopped;
        internal Action<Exception> Failed;

        /// <summary>
        /// Id 0 belongs to TRoutine.Null and never resolves.
        /// </summary>
        internal static Fiber Find(uint id) => id != 0 && s_ById.TryGetValue(id, out var f) ? f : null;
        internal static void SetCapacity(int capacity) { if (capacity > s_Fibers.Capacity) s_Fibers.Capacity = capacity; }

        internal static TRoutine Start(MonoBehaviour host, IEnumerator routine, bool runNow)
        {
            // The second test catches a destroyed MonoBehaviour: a non-null reference that Unity's
            // == reports as null.
            if (routine == null || (host is object && host == null))
                return TRoutine.Null;
            RoutineUnityHost.Ensure();
            // Ids wrap from uint.MaxValue back to 1, skipping 0.
            if (++s_NextId == 0) s_NextId = 1;
            var f = new Fiber { Id = s_NextId, m_Host = host, m_HasHost = host is object };
            f.m_Stack.Push(routine);
            s_Fibers.Add(f);
            s_ById[f.Id] = f;
            SortDirty = true;
            // The first step runs at once in the caller's frame, with zero delta.
            if (runNow)
                f.Run(0f, 0f);
            return new TRoutine(f.Id);
        }

        internal static void Clear()
        {
            foreach (var f in s_Fibers)
            {
                f.Done = true;
                f.DisposeStack();
            }
            s_Fibers.Clear();
            s_ById.Clear();
        }

        /// <summary>
        /// Falls back from the fiber's Phase to Settings.DefaultPhase to Update; with both set to
        /// Default the fiber steps in Update.
        /// </summary>
        RoutinePhase OwnPhase => Phase != RoutinePhase.Default ? Phase
            : TRoutine.Settings.DefaultPhase != RoutinePhase.Default ? TRoutine.Settings.DefaultPhase : RoutinePhase.Update;

        internal static void Tick(PhaseYield phase, float delta, float realDelta)
        {
            if (TRoutine.Settings.Paused)
                return;
            if (SortDirty)
            {
                // Higher priority first, ties by ascending id, so among equals the routine started
                // first steps first.
                s_Fibers.Sort((a, b) => a.Priority != b.Priority ? b.Priority.CompareTo(a.Priority) : a.Id.CompareTo(b.Id));
                SortDirty = false;
            }
            s_Buffer.Clear();
            s_Buffer.AddRange(s_Fibers);
            foreach (var f in s_Buffer)
                if (!f.Done)
                    f.Step(phase.Phase, delta, realDelta);
            s_Buffer.Clear();
            // Stop only marks a fiber Done; it leaves the list here, after the stepping loop.
            s_Fibers.RemoveAll(f => f.Done);
        }

        void Step(int phase, float delta, float realDelta)
        {
            // A fiber whose Phase is LateUpdate but which yielded WaitForFixedUpdate steps only in
            // the next FixedUpdate tick, then goes back to LateUpdate.
            if (m_YieldPhase != PhaseYield.NoPhase ? m_YieldPhase != phase : (int)OwnPhase != phase)
                return;
            // m_HasHost tells a hostless routine from one whose host has since been destroyed; the
            // latter is stopped, firing Stopped.
            if (m_HasHost && m_Host == null)
            {
                Stop();
                return;
            }
            // Returning before the override is cleared keeps a pending phase yield in place while
            // paused or disabled.
            if (Paused || (m_HasHost && WhileEnabled && !m_Host.isActiveAndEnabled))
                return;
            m_YieldPhase = PhaseYield.NoPhase;
            float dt = delta * TimeScale;
            // Delay counts down in scaled time: with Delay 0.05 and dt 0.02 it leaves 0.03, then
            // 0.01, then -0.01, and the fiber runs on that third step.
            if (Delay > 0 && (Delay -= dt) > 0)
                return;
            if (m_WaitFor != 0)
            {
                // The wait ends once the other routine's id leaves s_ById, whether it completed,
                // failed or was stopped.
                if (Find(m_WaitFor) != null)
                    return;
                m_WaitFor = 0;
            }
            if (m_Pending != null)
            {
                // An AsyncOperation is polled through isDone; anything else is the Awaiter that
                // RoutineUnityHost flags.
                if (m_Pending is AsyncOperation op ? !op.isDone : !((Awaiter)m_Pending).Done)
                    return;
                m_Pending = null;
            }
            Run(dt, realDelta);
        }

        void Run(float dt, float realDt)
        {
            // The previous values are restored afterwards because a routine started with runNow
            // runs inside another fiber's Run.
            float oldDt = RoutineUnityHost.DeltaTime, oldReal = RoutineUnityHost.RealDeltaTime;
            RoutineUnityHost.DeltaTime = dt;
            RoutineUnityHost.RealDeltaTime = realDt;
            m_Running = true;
            try
            {
                while (!Done && m_Stack.Count > 0)
                {
                    var e = m_Stack.Peek();
                    // An exhausted enumerator is popped and disposed so the one below resumes; if
                    // the routine stopped itself meanwhile, the finally disposes the whole stack
                    // instead.
                    if (!e.MoveNext())
                    {
                        if (!Done) (m_Stack.Pop() as IDisposable)?.Dispose();
                        continue;
                    }
                    // Done is checked after MoveNext because the routine's own code may have
                    // stopped it.
                    if (Done || !Continue(e, e.Current))
                        return;
                }
                // An empty stack means the routine ran to its end, so Completed fires.
                if (!Done)
                    Finish(Completed);
            }
            catch (Exception ex)
            {
                // A failing routine ends without Completed or Stopped; Failed gets the exception,
                // which is then logged, or rethrown when HandleExceptions is off.
                Finish(null);
                Failed?.Invoke(ex);
                if (!TRoutine.Settings.HandleExceptions)
                    throw;
                Debug.LogException(ex);
            }
            finally
            {
                m_Running = false;
                // Stop leaves a running fiber's stack alone, so the stack is disposed here once
                // MoveNext has returned.
                if (Done)
                    DisposeStack();
                RoutineUnityHost.DeltaTime = oldDt;
                RoutineUnityHost.RealDeltaTime = oldReal;
            }
        }

        /// <summary>Handles a yielded value: true steps on at once, false waits.</summary>
        bool Continue(IEnumerator current, object yielded)
        {
            switch (yielded)
            {
                case null:
                    return false;
                // The reference check keeps an enumerator that yields itself from being pushed
                // onto its own stack.
                case IEnumerator inner when !ReferenceEquals(inner, current):
                    m_Stack.Push(inner);
                    return true;
                case TRoutine other:
                    // Yielding its own handle waits one step; yielding a routine that no longer
                    // exists continues at once.
                    if (other.Id == Id || !other.Exists())
                        return other.Id != Id;
                    m_WaitFor = other.Id;
                    return false;
                case PhaseYield p:
                    m_YieldPhase = p.Phase;
                    return false;
                case int _: case float _: case double _:
                    // A yielded number becomes a nested wait; yielding 2 pushes WaitSeconds(2f).
                    m_Stack.Push(TRoutine.WaitSeconds(Convert.ToSingle(yielded)));
                    return true;
                case WaitForEndOfFrame _:
                    m_YieldPhase = PhaseYield.EndOfFrame.Phase;
                    return false;
                case WaitForFixedUpdate _:
                    m_YieldPhase = PhaseYield.FixedUpdate.Phase;
                    return false;
                case AsyncOperation op:
                    m_Pending = op;
                    return false;
                // Other Unity yield instructions, such as WaitForSeconds, run in a Unity coroutine
                // on the host while the fiber polls the awaiter.
                case YieldInstruction _:
                    var awaiter = new Awaiter();
                    m_Pending = awaiter;
                    RoutineUnityHost.Await(yielded, awaiter);
                    return false;
                // Any other value waits one step, like null.
                default:
                    return false;
            }
        }

        internal void Replace(IEnumerator routine)
        {
            // Replacing from inside its own step would dispose the enumerator that is moving.
            if (m_Running)
                throw new InvalidOperationException("A routine cannot replace itself while it runs.");
            // Waits are cleared, but Delay, Paused, Priority and callbacks stay; with a null
            // routine the stack is empty and the next run completes the fiber.
            DisposeStack();
            m_WaitFor = 0;
            m_Pending = null;
            m_YieldPhase = PhaseYield.NoPhase;
            if (routine != null)
                m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (Done)
                return;
            // The fiber stays in s_Fibers until Tick removes it, but its handle goes stale at
            // once.
            Finish(Stopped);
            if (!m_Running)
                DisposeStack();
        }

        void Finish(Action callback)
        {
            Done = true;
            // The id is removed before the callback runs, so callbacks already see Exists() as
            // false.
            s_ById.Remove(Id);
            callback?.Invoke();
        }

        void DisposeStack()
        {
            while (m_Stack.Count > 0)
                (m_Stack.Pop() as IDisposable)?.Dispose();
        }
    }
}
