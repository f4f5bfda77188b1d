using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A string-keyed map that Unity can serialize, stored as two parallel lists because Unity does not
/// serialize dictionaries.
/// </summary>
[Serializable]
class SerializableStatsCollection<T> : ISerializationCallbackReceiver, IEnumerable<KeyValuePair<string, T>>
{
    [NonSerialized]
    Dictionary<string, T> _statMap = new Dictionary<string, T>();
    
    [SerializeField]
    List<string> _serializedKeys;
    [SerializeField]
    List<T> _serializedValues;

    public void OnBeforeSerialize()
    {
        // BeforeSerialize is called right before the object is serialized.
        // Convert the map to two lists the deserializer can understand.
        _serializedKeys = new List<string>(_statMap.Keys);
        _serializedValues = new List<T>(_statMap.Values);
    }

    public void OnAfterDeserialize()
    {
        // AfterDeserialize is called after a new object has been deserialized.
        _statMap.Clear();

        // Handle loading a (Remote)PlayerGameStats that was serialized before _serializedKeys and _serializedValues were added.
        if (_serializedKeys == null)
            return;
        
        // This assumes both lists have the same length and the keys are unique; Add throws on a
        // duplicate key.
        for (int i = 0; i < _serializedKeys.Count; i++)
            _statMap.Add(_serializedKeys[i], _serializedValues[i]);
    }

    public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => _statMap.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// A missing key returns default(T) instead of throwing, so readers cannot tell a missing entry
    /// from a zero one.
    /// </summary>
    public T this[string key]
    {
        get
        {
            _statMap.TryGetValue(key, out var result);
            return result;
        }
        set => _statMap[key] = value;
    }

    /// <summary>
    /// Overwrites an existing key instead of throwing, unlike Dictionary.Add.
    /// </summary>
    public void Add(string key, T value)
    {
        _statMap[key] = value;
    }

    /// <summary>
    /// The key is a format string, and arg fills its {0} placeholder.
    /// </summary>
    public void Add(string key, string arg, T value)
    {
        Add(string.Format(key, arg), value);
    }

    public T GetValue(string key)
    {
        return this[key];
    }
    
    public T GetValue(string key, string arg)
    {
        return GetValue(string.Format(key, arg));
    }

    public bool TryGetValue(string key, string arg, out T value)
    {
        return TryGetValue(string.Format(key, arg), out value);
    }

    public bool TryGetValue(string key, out T value)
    {
        return _statMap.TryGetValue(key, out value);
    }
}
