// Stand-in for the Unity engine: Instantiate - clones objects with Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Type[] bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject) };

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                EngineHost.Hold();
                GameObject root;
                try
                {
                    root = CopyTree(srcGo, map);
                    foreach (var kv in map.ToArray()) if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, kv.Value, map, true);
                    root.name = srcGo.name + "(Clone)";
                    var t = root.transform;
                    if (parent != null) t.SetParent(parent, false);
                    if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
                    else if (worldStays || parent == null && srcGo.tr.parentTr != null) { t.position = srcGo.tr.position; t.rotation = srcGo.tr.rotation; if (parent == null) t.localScale = srcGo.tr.lossyScale; }
                }
                finally { EngineHost.Release(); }
                return (Object)map[original];
            }
            if (original is ScriptableObject so)
            {
                var n = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, n, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                n.name = so.name + "(Clone)";
                EngineHost.ScriptableCreated(n);
                return n;
            }
            var c = original.CloneObject(); c.name = original.name + "(Clone)"; return c;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            if (src.tr.GetType() != go.tr.GetType()) go.AddComponent(src.tr.GetType());
            go.tr.CopyFrom(src.tr);
            map[src.tr] = go.tr;
            foreach (var c in src.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)n).enabledFlag = b.enabledFlag;
                go.Attach(n);
                map[c] = n;
                EngineHost.ComponentAdded(n);
            }
            foreach (var ch in src.tr.children) CopyTree(ch.gameObject, map).tr.SetParent(go.tr, false);
            return go;
        }

        static bool IsGameType(Type t) => t.Assembly.GetName().Name == "Assembly-CSharp";
        static bool HasAttr(MemberInfo m, string name) => m.GetCustomAttributes(true).Any(a => a.GetType().Name == name);
        static bool Odin(Type t) { for (; t != null; t = t.BaseType) if (t.Name.StartsWith("Serialized") && !IsGameType(t)) return true; return false; }

        /// Copies the fields Unity would serialize (engine stand-in types: all their fields) from src to dst.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool top, int depth = 0)
        {
            var type = src.GetType(); bool odin = top && Odin(type);
            for (var t = type; t != null && !bases.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                bool all = top && !IsGameType(t);
                foreach (var f in t.GetFields(F))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    bool ser = all || f.IsPublic || f.IsDefined(typeof(SerializeField), true) || HasAttr(f, "OdinSerializeAttribute");
                    if (!ser || !(all || odin || Serializable(f.FieldType))) continue;
                    if (f.FieldType.IsSubclassOf(typeof(Delegate)) && !all) continue;
                    f.SetValue(dst, Value(f.GetValue(src), map, all || odin, depth + 1, f.GetValue(dst)));
                }
            }
        }
        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers pass this check, because an array or List whose element type
            // passes counts as serializable, so jagged arrays and List<List<T>> fields get copied;
            // Unity's serializer skips such nested container fields.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract && !typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(object).Assembly) return false;
            if (t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t)) return false;
            return t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false);
        }
        static object Value(object v, Dictionary<object, object> map, bool loose, int depth, object fallback)
        {
            // A null field of a serializable class stays null in the clone here; Unity's
            // serializer has no null for custom classes and gives the clone a new default instance
            // instead.
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (depth > 10) return fallback;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Value(a.GetValue(i), map, loose, depth + 1, null), i);
                return r;
            }
            if (v is IList list && t.IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in list) r.Add(Value(e, map, loose, depth + 1, null));
                return r;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                if (!loose) return fallback;
                var r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) r[Value(e.Key, map, loose, depth + 1, null)] = Value(e.Value, map, loose, depth + 1, null);
                return r;
            }
            if (t.IsValueType) { if (t.Namespace == null || !t.Namespace.StartsWith("UnityEngine")) CopyFields(v, v, map, false, depth); return v; }
            if (!Serializable(t)) return loose ? v : fallback;
            object n;
            // The copy uses the value's runtime type, so a field declared as a base class keeps a
            // derived instance as that derived type; Unity's serializer, without
            // SerializeReference, stores such a field by its declared type and drops the derived
            // part.
            try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, n, map, false, depth);
            return n;
        }
    }
}
