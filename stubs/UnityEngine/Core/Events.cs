// Stand-in for the Unity engine: UnityEvent and UnityAction (runtime and persistent listeners).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// A listener set up "in the inspector": target object, method name, optional fixed argument.
    [Serializable]
    public class PersistentCall
    {
        public Object target; public string methodName; public object argument; public PersistentListenerMode mode;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();
        public int GetPersistentEventCount() => m_PersistentCalls.Count;
        /// Adds a persistent ("inspector") listener, as a scene would have it.
        public void AddPersistentListener(Object target, string methodName, PersistentListenerMode mode = PersistentListenerMode.EventDefined, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, mode = mode, argument = argument });
        public void RemoveAllListeners() => runtime.Clear();
        protected void AddCall(Delegate d) { if (d != null) runtime.Add(d); }
        protected void RemoveCall(Delegate d) => runtime.Remove(d);
        protected void InvokeAll(object[] args)
        {
            foreach (var pc in m_PersistentCalls.ToArray())
            {
                if (pc.target == null) continue;
                var a = pc.mode == PersistentListenerMode.EventDefined ? args : pc.mode == PersistentListenerMode.Void ? Array.Empty<object>() : new[] { pc.argument };
                var m = FindMethod(pc.target.GetType(), pc.methodName, a);
                if (m != null) Run(() => m.Invoke(pc.target, a));
                else if (pc.target.GetType().GetProperty(pc.methodName) is PropertyInfo p && a.Length == 1) p.SetValue(pc.target, a[0]);
            }
            foreach (var d in runtime.ToArray()) Run(() => d.DynamicInvoke(args));
        }
        static void Run(Action a)
        {
            try { a(); } catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        /// <summary>
        /// This takes the first method with the right name and parameter count, whatever its
        /// parameter types, unlike Unity, which matches a persistent call's method by argument type
        /// as well.
        /// </summary>
        static MethodInfo FindMethod(Type t, string name, object[] a)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.Name == name && m.GetParameters().Length == a.Length) return m;
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() => InvokeAll(Array.Empty<object>());
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 });
    }
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(new object[] { arg0, arg1 });
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(new object[] { arg0, arg1, arg2 });
    }
    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => InvokeAll(new object[] { arg0, arg1, arg2, arg3 });
    }
}
