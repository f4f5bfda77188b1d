using System; //For: Nullable<_>
using Sirenix.Serialization;
using Newtonsoft.Json;

/// <summary>
/// Data type that can be serialized by Newtonsoft JSON library used in project for general purpose
/// </summary>
[Serializable]
public class PriceRecord {
    /// <summary>
    /// Nullable fields stay null when JSON omits them instead of becoming 0.
    /// </summary>
    public int? base_price;
    public int? discounted_price;
    public float? discount;
    public DateTime? expiry;
}
