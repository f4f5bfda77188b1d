// Stand-in for the Unity engine: TextAsset, ISerializationCallbackReceiver and AOT.MonoPInvokeCallback.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public interface ISerializationCallbackReceiver { void OnBeforeSerialize(); void OnAfterDeserialize(); }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
