/*
 * One-shot result holder: a producer calls Complete or Fail once, and consumers poll IsDone before
 * reading Value, or FailureType and FailureArg. The static Future class supplies the failure kinds
 * and a Create shortcut.
 */
using System;

namespace EvviNex.TRoutines
{
    public static class Future
    {
        public enum FailureType { Unknown, User, Exception }

        public static Future<T> Create<T>() => new Future<T>();
    }

    /// <summary>A value that arrives later: in progress until completed or failed, once.</summary>
    public sealed class Future<T>
    {
        enum State { InProgress, Completed, Failed }

        State m_State;
        public T Value { get; private set; }
        public Future.FailureType FailureType { get; private set; }
        public object FailureArg { get; private set; }

        public bool IsInProgress() => m_State == State.InProgress;
        public bool IsDone() => m_State != State.InProgress;

        public void Complete(T value)
        {
            // A second Complete or Fail throws, so the first outcome can never be overwritten.
            if (IsDone())
                throw new InvalidOperationException("Future is already done");
            Value = value;
            m_State = State.Completed;
        }

        public void Fail(Future.FailureType type, object arg = null)
        {
            if (IsDone())
                throw new InvalidOperationException("Future is already done");
            FailureType = type;
            FailureArg = arg;
            m_State = State.Failed;
        }
    }
}
