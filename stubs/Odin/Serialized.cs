// Stand-in for Sirenix Odin Inspector: the Odin-serialized base classes and the value-dropdown list.
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    // Odin serializes fields Unity cannot (dictionaries, interfaces); here objects live in memory, so the fields are simply kept.
    public abstract class SerializedMonoBehaviour : MonoBehaviour { }
    public abstract class SerializedScriptableObject : ScriptableObject { }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;
        public ValueDropdownItem(string text, T value) { Text = text; Value = value; }
        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
    }
}
