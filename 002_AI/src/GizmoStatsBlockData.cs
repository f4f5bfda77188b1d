/*
 * Wraps one GizmoStatsBlockRecord as an asset and exposes its stats by type. It also carries
 * inventory mass and durability, which GizmoDataCollection.TryGetStatBlock fills from voxel
 * metadata. UpdateRecord swaps in server values while keeping the local identity. The static
 * helper finds the block for a voxel type through the shared data collection.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using EvviNex;

/// <summary>
/// Class which stores a stat block.
/// </summary>
[CreateAssetMenu(fileName = "GizmoStatsBlockData", menuName = "BellaRenData/Objects/GizmoStatsBlockData", order = 2)]
public class GizmoStatsBlockData : SerializedScriptableObject
{
    [SerializeField, PropertyOrder(1), TabGroup("Stats Block", false, 20)]
    [ListDrawerSettings(DraggableItems = true, NumberOfItemsPerPage = 16)]
    protected GizmoStatsBlockRecord _statsBlockRecord;

    public float InventoryMass;
    public float InventoryDurability;

    public string Id
    {
        get { return _statsBlockRecord.Id; }
    }

    /// <summary>
    /// Replaces the record with the server config, then restores the local Id and Rarity. This
    /// keeps the Id keys already held in GizmoDataCollection's record map valid, and rarity stays
    /// as authored.
    /// </summary>
    public void UpdateRecord(BlocksResponse.StatsBlockRecord record)
    {
        var rarity = _statsBlockRecord.Rarity;
        var id = _statsBlockRecord.Id;
        _statsBlockRecord = record.config;
        _statsBlockRecord.Id = id;
        _statsBlockRecord.Rarity = rarity;
    }

    /// <summary>
    /// Delegates to the record, which throws for HitPoints; read durability from
    /// InventoryDurability instead.
    /// </summary>
    public float this[GizmoStatType key]
    {
        get { return _statsBlockRecord[key]; }
    }

    /// <summary>
    /// Returns the values we should show in the inventory.
    /// The key is a lookup in text mapping.
    /// </summary>
    public Dictionary<string, float> AllInventoryStats
    {
        get { return GetAllInventoryStats(); }
    }
    
    public const string InventoryDurabilityLabel = "Durability";
    public const string InventoryMightLabel = "Might";
    public const string InventoryAccelerationLabel = "Acceleration";
    public const string InventoryTopSpeedLabel = "Engine Power";
    public const string InventoryHandlingLabel = "Handling";
    public const string InventoryMassLabel = "Weight";
    public const string InventorySupportedMassLabel = "Supported Weight";

    /// <summary>
    /// Builds a fresh dictionary of seven entries on every access. Durability and Weight come from
    /// the inventory fields set during TryGetStatBlock, because the record holds no hit points
    /// value. The other entries are read through the indexer.
    /// </summary>
    private Dictionary<string, float> GetAllInventoryStats()
    {
        var stats = new Dictionary<string, float>();
        stats.Add(InventoryDurabilityLabel, InventoryDurability);
        stats.Add(InventoryMightLabel, this[GizmoStatType.Might]);
        stats.Add(InventoryAccelerationLabel, this[GizmoStatType.Acceleration]);
        stats.Add(InventoryTopSpeedLabel, this[GizmoStatType.TopSpeed]);
        stats.Add(InventoryHandlingLabel, this[GizmoStatType.Handling]);
        stats.Add(InventoryMassLabel, InventoryMass);
        stats.Add(InventorySupportedMassLabel, this[GizmoStatType.SupportedMass]);
        return stats;
    }
    
    private static GizmoDataCollection gizmoDataCollection
    {
        get { return SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData; }
    }

    /// <summary>
    /// Returns null when the voxel type has no stat block. A hit also refreshes the block's
    /// inventory mass and durability from voxel metadata.
    /// </summary>
    public static GizmoStatsBlockData GetStatsFromVoxelType(VoxelType voxelType)
    {
        GizmoStatsBlockData blockData = null;
        gizmoDataCollection.TryGetStatBlock(voxelType, out blockData);
        return blockData;
    }

    public int Rarity
    {
        get { return _statsBlockRecord.Rarity; }
    }
}
