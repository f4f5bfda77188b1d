/*
 * Collection asset of OutpostData keyed by OvermapOutpostType. Each property looks up one fixed
 * type through the base GetData, so callers can reach the PvP, Commons, Discovery, Movement and
 * Build entries without naming the enum themselves.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OutpostDataCollection", menuName = "BellaRenData/Collections/OutpostDataCollection", order = 0)]
public class OutpostDataCollection : UGenBaseDataCollectionObject<OutpostData, OvermapOutpostType>
{
    #region Getters / Setters
    public OutpostData PvPOutpostData
    {
        get
        {
            // The PvP property returns the PVP_1 entry.
            return GetData(OvermapOutpostType.PVP_1);
        }
    }

    public OutpostData CommonsOutpostData
    {
        get
        {
            return GetData(OvermapOutpostType.Commons);
        }
    }

    public OutpostData DiscoveryOutpostData
    {
        get
        {
            return GetData(OvermapOutpostType.Discovery);
        }
    }

    public OutpostData MovementOutpostData
    {
        get
        {
            return GetData(OvermapOutpostType.Movement);
        }
    }

    public OutpostData BuildOutpostData
    {
        get
        {
            return GetData(OvermapOutpostType.Build);
        }
    }

    #endregion
}
