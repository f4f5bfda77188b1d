/*
 * Serializable set of raw stat values for one stat block, readable by stat type through the
 * indexer. Clone copies every field except Rarity, so a clone's Rarity is 0.
 */
using System;
using UnityEngine;

[Serializable]
public class GizmoStatsBlockRecord
{
    public string Id;

    public float Might;

    public float Acceleration;

    public float Deceleration;

    public float TopSpeed;

    public float Handling;

    public float SupportedMass;
    
    [Tooltip("This is a percentage, represented as a float from [0..100])")]
    [Range(0, 100)]
    public float OverweightPenalty;
    
    /// <summary>
    /// Kept across server updates by GizmoStatsBlockData.UpdateRecord.
    /// </summary>
    public int Rarity;

    public GizmoStatsBlockRecord Clone()
    {
        return new GizmoStatsBlockRecord()
        {
            Id = Id,
            Might = Might,
            Acceleration = Acceleration,
            Deceleration = Deceleration,
            TopSpeed = TopSpeed,
            Handling = Handling,
            SupportedMass = SupportedMass,
            OverweightPenalty = OverweightPenalty,
        };
    }

    /// <summary>
    /// Maps each stat type to its field. HitPoints throws because durability is held in voxel
    /// metadata, not here. Any other unlisted type, including None, throws as unknown.
    /// </summary>
    public float this[GizmoStatType key]
    {
        get
        {
            switch (key)
            {
                case GizmoStatType.Acceleration:
                    return Acceleration;
                case GizmoStatType.Deceleration:
                    return Deceleration;
                case GizmoStatType.Handling:
                    return Handling;
                case GizmoStatType.Might:
                    return Might;
                case GizmoStatType.SupportedMass:
                    return SupportedMass;
                case GizmoStatType.OverweightPenalty:
                    return OverweightPenalty;
                case GizmoStatType.TopSpeed:
                    return TopSpeed;
                case GizmoStatType.HitPoints:
                    throw new ArgumentException(string.Format("Value for {0} should be retrieved from VoxelMetadata", key));
                default:
                    throw new ArgumentException(string.Format("Unknown key: {0}", key));
            }
        }
    }    
}
