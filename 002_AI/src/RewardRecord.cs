using Sirenix.Serialization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Data type that can be serialized by Newtonsoft JSON library used in project for general purpose
/// </summary>
public class RewardRecord {
    /// <summary>
    /// Snake_case names match JSON keys directly under Newtonsoft's default member-name mapping.
    /// </summary>
    public int id;
    public int sku;
    public bool available;
    public int available_delay;
    public FrequencyRecord frequency;
    public ContextRecord context;

    /// <summary>
    /// Nested types are deserialized from nested JSON objects.
    /// </summary>
    public class FrequencyRecord {
        public int duration;
    }
    
    public class ContextRecord {
        public string type;
    }
}
