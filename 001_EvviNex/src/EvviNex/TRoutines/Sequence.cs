/*
 * Collects steps in a list and, on the first MoveNext, builds an iterator that walks them: actions
 * run inline, floats become WaitSeconds, and other non-null steps are yielded so the running fiber
 * nests them. Dispose or Reset drops the iterator, so the next MoveNext starts again from the
 * first step.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvviNex.TRoutines
{
    /// <summary>
    /// Steps run one after another: routines (tweens included), actions and waits. Run it with
    /// TRoutine.Start or yield it.
    /// </summary>
    public sealed class Sequence : IEnumerator, IDisposable
    {
        readonly List<object> m_Steps = new List<object>();
        IEnumerator m_Run;

        public static Sequence Create(params IEnumerator[] routines)
        {
            var sequence = new Sequence();
            sequence.m_Steps.AddRange(routines);
            return sequence;
        }

        public Sequence Then(IEnumerator routine) { m_Steps.Add(routine); return this; }
        public Sequence Then(Action action) { m_Steps.Add(action); return this; }
        public Sequence Wait(float seconds) { m_Steps.Add(seconds); return this; }

        IEnumerator Run()
        {
            foreach (var step in m_Steps)
            {
                // Actions do not yield, so consecutive actions run in the same step; null steps
                // are skipped.
                if (step is Action action)
                    action();
                else if (step is float seconds)
                    yield return TRoutine.WaitSeconds(seconds);
                else if (step != null)
                    yield return step;
            }
        }

        public object Current => m_Run?.Current;
        public bool MoveNext() => (m_Run ??= Run()).MoveNext();
        public void Reset() => Dispose();
        public void Dispose()
        {
            (m_Run as IDisposable)?.Dispose();
            m_Run = null;
        }
    }
}
