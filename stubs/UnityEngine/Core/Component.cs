// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.CompareTag(t);
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(string type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => go.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public void GetComponents(Type type, List<Component> results) => go.GetComponents(type, results);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => go.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => go.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>() => go.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => go.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => go.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => go.GetComponentsInParent(type, includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true, enableCalled, awoken, started, startQueued;
        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; if (go != null && go.hierActive && !destroyed) EngineHost.SetEnabledState(this, value); }
        }
        public bool isActiveAndEnabled => enabledFlag && enableCalled;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineHost.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return e == null ? null : Coroutine.Start(this, e, methodName);
        }
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => c.owner == this && c.root == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(string methodName) => Coroutine.StopWhere(c => c.owner == this && c.methodName == methodName);
        public void StopAllCoroutines() => Coroutine.StopWhere(c => c.owner == this);

        public void Invoke(string methodName, float time) => Invoker.Add(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invoker.Add(this, methodName, time, repeatRate);
        public void CancelInvoke() => Invoker.Cancel(this, null);
        public void CancelInvoke(string methodName) => Invoker.Cancel(this, methodName);
        public bool IsInvoking() => Invoker.Has(this, null);
        public bool IsInvoking(string methodName) => Invoker.Has(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { EngineHost.scriptables.Add(this); }
        public static ScriptableObject CreateInstance(Type type)
        {
            // Like the engine, a type without a parameterless constructor is still created (base constructors only).
            ScriptableObject so;
            if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) so = (ScriptableObject)Activator.CreateInstance(type, true);
            else { so = (ScriptableObject)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); typeof(ScriptableObject).GetConstructor(Type.EmptyTypes).Invoke(so, null); }
            so.name = "";
            EngineHost.ScriptableCreated(so);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
