/*
 * Provides helpers that raise Unity events only when the event reference is non-null, and that
 * subscribe a handler without adding it a second time. The Action overloads search the delegate's
 * invocation list and combine only when the handler is absent. The UnityEvent and UnityAction
 * overloads instead remove the handler and then add it, so repeating a call does not stack another
 * copy.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace EvviNex
{
    public static class EventEx
    {
        public static void SendEvent(this UnityEvent unityEvent)
        {
            // Lets callers raise an event field that was never assigned without writing a null
            // check at every call site.
            if (unityEvent != null)
                unityEvent?.Invoke();
        }
        public static void SendEvent<T>(this UnityEvent<T> unityEvent, T t)
        {
            if (unityEvent != null)
                unityEvent?.Invoke(t);
        }

        public static void AddOnce(ref Action action, Action newAction)
        {
            // Delegates are immutable, so += builds a new delegate, and the ref parameter stores
            // it back into the caller's field. Contains uses delegate equality, which matches the
            // same method on the same target; two separately written lambdas with identical bodies
            // do not match, so both get added.
            if (action == null || !action.GetInvocationList().Contains(newAction))
                action += newAction;
        }

        public static void AddOnce<T>(ref Action<T> action, Action<T> newAction)
        {
            if (action == null || !action.GetInvocationList().Contains(newAction))
                action += newAction;
        }

        public static void AddOnce<T0, T1>(ref Action<T0, T1> action, Action<T0, T1> newAction)
        {
            if (action == null || !action.GetInvocationList().Contains(newAction))
                action += newAction;
        }

        public static void AddOnce<T0, T1, T2>(ref Action<T0, T1, T2> action, Action<T0, T1, T2> newAction)
        {
            if (action == null || !action.GetInvocationList().Contains(newAction))
                action += newAction;
        }

        public static void AddOnce<T0, T1, T2, T3>(ref Action<T0, T1, T2, T3> action, Action<T0, T1, T2, T3> newAction)
        {
            if (action == null || !action.GetInvocationList().Contains(newAction))
                action += newAction;
        }

        /// <summary>
        /// The ref parameter is never reassigned here, and unityEvent must be non-null or
        /// RemoveListener throws. Removing first means a listener that is already registered moves
        /// to the end of the call order instead of being doubled.
        /// </summary>
        public static void AddOnce(ref UnityEvent unityEvent, UnityAction unityAction)
        {
            unityEvent.RemoveListener(unityAction);
            unityEvent.AddListener(unityAction);
        }

        public static void AddOnce<T>(ref UnityEvent<T> unityEvent, UnityAction<T> unityAction)
        {
            unityEvent.RemoveListener(unityAction);
            unityEvent.AddListener(unityAction);
        }

        public static void AddOnce<T0, T1>(ref UnityEvent<T0, T1> unityEvent, UnityAction<T0, T1> unityAction)
        {
            unityEvent.RemoveListener(unityAction);
            unityEvent.AddListener(unityAction);
        }

        public static void AddOnce<T0, T1>(ref UnityAction<T0, T1> unityEvent, UnityAction<T0, T1> unityAction)
        {
            // Delegate.Remove drops the last occurrence of the handler and returns null when
            // nothing remains. Delegate.Combine with a null first argument returns the handler
            // alone, so a null field also works here.
            unityEvent = (UnityAction<T0, T1>)Delegate.Remove(unityEvent, unityAction);
            unityEvent = (UnityAction<T0, T1>)Delegate.Combine(unityEvent, unityAction);
        }
    }
}
