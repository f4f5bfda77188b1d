/*
 * Lookup asset over TrophyData entries, keyed by TrophyType or its int id through the base
 * GetData, exposing each entry's fields and building TrophyRecords.
 */
using UnityEngine;
using EvviNex;
using System.Linq;


[CreateAssetMenu(fileName = "TrophyDataCollection", menuName = "BellaRenData/Collections/TrophyDataCollection", order = 4)]
public class TrophyDataCollection : UGenBaseDataCollectionObject<TrophyData, TrophyType>
{
    /// <summary>
    /// Pairs the asset data for type with the first entry in results of the same type;
    /// useAlternateName goes to TrophyRecord unchanged.
    /// </summary>
    public TrophyRecord GetTrophyRecord(TrophyResults results, TrophyType type, bool useAlternateName)
    {
        TrophyData data = GetData(type);
        TrophyResults.Entry entry = results.EntryCollection.Where(e => e.type == type).FirstElement();
        
        return new TrophyRecord(data, entry, useAlternateName);
    }
    
    /// <summary>
    /// The int overloads resolve the asset through GetData(int), the TrophyType ones through
    /// GetData(TrophyType).
    /// </summary>
    public string GetAlternateTextName(int typeId)
    {
        return GetData(typeId).AlternateTextName;
    }

    public string GetAlternateTextName(TrophyType type)
    {
        return GetData(type).AlternateTextName;
    }
    
    public string GetTrophyIdText(int typeId)
    {
        return GetData(typeId).TrophyIdText;
    }
    
    public string GetTrophyIdText(TrophyType type)
    {
        return GetData(type).TrophyIdText;
    }
    
    public string GetMetricName(int typeId)
    {
        return GetData(typeId).MetricName;
    }

    public string GetMetricName(TrophyType type)
    {
        return GetData(type).MetricName;
    }
}
