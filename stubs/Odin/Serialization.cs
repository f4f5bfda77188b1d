// Stand-in for Sirenix Odin Serializer: the OdinSerialize marker and the formatter types the game names.
using System;
using System.Collections.Generic;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class OdinSerializeAttribute : Attribute { }

    // Marks a type whose Odin data survives prefab modifications; nothing reads it here.
    public interface ISupportsPrefabSerialization { }

    // The game only constructs these to keep the generic types from being stripped (SceneLoader.LinkMeIn).
    public class DictionaryFormatter<TKey, TValue>
    {
        public Type SerializedType => typeof(Dictionary<TKey, TValue>);
    }
    public class ReflectionFormatter<T>
    {
        public Type SerializedType => typeof(T);
    }
}

namespace Sirenix.Utilities
{
    // Odin's utility namespace: three game files import it; what they call from it is declared by EvviNex.
    public static class StringExtensions { }
}
