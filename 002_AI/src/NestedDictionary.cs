/*
 * A tree of dictionaries: reading a missing key creates and stores an empty child, so chained
 * indexing builds levels, and each level holds a Value.
 */
using System.Collections.Generic;

public class NestedDictionary<K, V> : Dictionary<K, NestedDictionary<K, V>>
{
    public V Value { get; set; }

    public new NestedDictionary<K, V> this[K key]
    {
        get
        {
            if (!ContainsKey(key))
                base[key] = new NestedDictionary<K, V>();
            return base[key];
        }
        set { base[key] = value; }
    }
}
