using System.Globalization;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

/// <summary>
/// Discounts are stored as multiplier strings, where 1 means no discount.
/// </summary>
[System.Serializable]
public class SimpleCurrencyRecord
{
    [OdinSerialize]
    [ReadOnly]
    public string credit;
    
    [OdinSerialize]
    [ReadOnly]
    public string crystal;

    /// <summary>
    /// Converts the multiplier to a percent off. For example, "0.75" gives 25. The cast truncates,
    /// and a multiplier above 1 gives a negative percent.
    /// </summary>
    [JsonIgnore]
    public int CreditDiscountPercentage
    {
        get
        {
            return (int)((1f - CreditDiscount) * 100);
        }
    }

    [JsonIgnore]
    public int CrystalDiscountPercentage
    {
        get
        {
            return (int) ((1f - CrystalDiscount) * 100);
        }
    }
    
    /// <summary>
    /// A null or unparsable string falls back to 1. Parsing uses the invariant culture, so the
    /// stored multiplier is read with a dot as the decimal separator on every device.
    /// </summary>
    [JsonIgnore]
    public float CreditDiscount
    {
        get
        {
            if (credit == null)
                return 1;
            
            float result = 1;
            if (float.TryParse(credit, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return 1;
        }
    }

    [JsonIgnore]
    public float CrystalDiscount
    {
        get
        {
            if (crystal == null)
            {
                return 1;
            }
            float result = 1;
            if (float.TryParse(crystal, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
                return result;
            return 1;
        }
    }
}
