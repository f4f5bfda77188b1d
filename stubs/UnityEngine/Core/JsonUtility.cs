// Stand-in for the Unity engine: JsonUtility, handing on to Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var r = new List<MemberInfo>();
                for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
                    r.InsertRange(0, x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Allowed(f.FieldType)));
                return r;
            }
            /// <summary>
            /// A field whose type, or whose array or List element type, derives from Object is left
            /// out of the JSON entirely, unlike Unity, which writes such references as an
            /// instanceID.
            /// </summary>
            static bool Allowed(Type t)
            {
                var e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t;
                return Cloner.Serializable(t) && !typeof(Object).IsAssignableFrom(e);
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                p.ValueProvider = new NoNulls(p.ValueProvider, p.PropertyType);
                return p;
            }
            // Unity lists only arrays and List<T>: any other serializable class is written as an object, even if enumerable.
            protected override JsonContract CreateContract(Type t)
                => t.IsClass && t != typeof(string) && !typeof(IList).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && typeof(IEnumerable).IsAssignableFrom(t) ? CreateObjectContract(t) : base.CreateContract(t);
            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var c = base.CreateObjectContract(t);
                if (c.DefaultCreator == null && !t.IsAbstract) c.DefaultCreator = () => Activator.CreateInstance(t, true) ?? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }
        // Unity writes no nulls: a null string is "", a null list or serializable object is written empty.
        sealed class NoNulls : IValueProvider
        {
            readonly IValueProvider inner; readonly Type type;
            public NoNulls(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
            public void SetValue(object target, object value) => inner.SetValue(target, value);
            public object GetValue(object target)
            {
                var v = inner.GetValue(target);
                if (v != null || type.IsValueType) return v;
                if (type == typeof(string)) return "";
                if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                try { return Activator.CreateInstance(type, true); } catch (Exception) { return null; }
            }
        }
        /// <summary>
        /// A reference cycle is cut here by skipping the repeated object, unlike Unity, which has
        /// no cycle handling and stops at a nesting depth of ten with a warning.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore, ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            FloatFormatHandling = FloatFormatHandling.Symbol,
        };
        static readonly JsonSerializerSettings pretty = new JsonSerializerSettings
        {
            ContractResolver = settings.ContractResolver, ObjectCreationHandling = ObjectCreationHandling.Replace, ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor, Formatting = Formatting.Indented,
        };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || obj is IList) return "{}";
            return JsonConvert.SerializeObject(obj, prettyPrint ? pretty : settings);
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type.IsPrimitive || type == typeof(string) || typeof(IList).IsAssignableFrom(type) || typeof(IDictionary).IsAssignableFrom(type)) throw new ArgumentException("JSON must represent an object type.");
            // Only a JSON object fills fields: other text (e.g. a bare array) gives the type's defaults.
            if (!json.TrimStart().StartsWith("{")) return Activator.CreateInstance(type, true);
            try { return JsonConvert.DeserializeObject(json, type, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null || !json.TrimStart().StartsWith("{")) return;
            try { JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
