/*
 * Holds the authored gizmo data arrays (stats, stat blocks, voxel-to-block and
 * voxel-to-enhancement mappings, and the tier lookup) and answers lookups through private
 * dictionaries built lazily on first use. Each map is NonSerialized and nothing in the class
 * resets it, so edits to the arrays made after the first lookup are not seen by later lookups.
 * Server data comes in through UpdateRecords, which routes stat block records by id, and
 * UpdateStats, which maps server stat names to local stat types and overwrites base and max
 * values. These updates change the stat objects held in the arrays, so every caller of GetStat or
 * TryGetStatBlock sees the new values.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;

[CreateAssetMenu(fileName = "GizmoDataCollection", menuName = "BellaRenData/Collections/GizmoDataCollection", order = 20)]
public class GizmoDataCollection : SerializedScriptableObject
{
    /// <summary>
    /// Every stat definition; GetStat indexes these by StatType, and a later entry with the same
    /// type replaces an earlier one.
    /// </summary>
    [SerializeField, PropertyOrder(1), TabGroup("Stats", false, 1)]
    [ListDrawerSettings(DraggableItems = true, NumberOfItemsPerPage = 6)]
    protected GizmoStatData[] statCollection;
    
    /// <summary>
    /// Only blocks listed here can be reached by UpdateRecords, keyed by their Id; a block that
    /// appears only in voxelStatCollection is not updated from the server.
    /// </summary>
    [SerializeField, PropertyOrder(2), TabGroup("Stat Blocks", false, 2)]
    [ListDrawerSettings(DraggableItems = false, NumberOfItemsPerPage = 20)]
    protected GizmoStatsBlockData[] statBlockCollection;

    /// <summary>
    /// Pairs each voxel type with its base stat block for TryGetStatBlock and HasStatblock.
    /// </summary>
    [SerializeField, PropertyOrder(3), TabGroup("Stat Block Map", false, 3)]
    [ListDrawerSettings(DraggableItems = true, NumberOfItemsPerPage = 15)]
    protected GizmoVoxelToStatBlockData[] voxelStatCollection;

    [SerializeField, PropertyOrder(4), TabGroup("Enhancements", false, 4)]
    [ListDrawerSettings(DraggableItems = true, NumberOfItemsPerPage = 4)]
    protected GizmoEnhancementData[] enhancementCollection;

    /// <summary>
    /// Each entry assigns one enhancement to a group of voxel types.
    /// </summary>
    [SerializeField, PropertyOrder(5), TabGroup("Enhancements Map", false, 5)]
    [ListDrawerSettings(DraggableItems = true, NumberOfItemsPerPage = 8)]
    protected GizmoEnhancementToVoxelData[] voxelEnhancementCollection;

    [SerializeField, PropertyOrder(5), TabGroup("Tiers", false, 10)]
    protected int maxUnlockLevel = 30;
    
    /// <summary>
    /// Maps an unlock level to a tier, read through GetTierFromUnlockLevel.
    /// </summary>
    [SerializeField, PropertyOrder(5), TabGroup("Tiers", false, 10)]
    protected Dictionary<int, int> unlockLevelToTierLookup = new Dictionary<int, int>();
    public Dictionary<int, int> UnlockLevelToTierLookup
    {
        get { return unlockLevelToTierLookup; }
    }

    /// <summary>
    /// Returns -1 when there is no tier. An empty lookup returns it silently, while a level missing
    /// from a filled lookup logs an error first, because local and backend unlock levels then
    /// disagree.
    /// </summary>
    public int GetTierFromUnlockLevel(int unlockLevel)
    {
        if (unlockLevelToTierLookup.IsNullOrEmpty())
        {
            return -1;
        }
        if (unlockLevelToTierLookup.ContainsKey(unlockLevel))    
        {
            return unlockLevelToTierLookup[unlockLevel];
        }
        Debug.LogError("GizmoDataCollection GetTierFromUnlockLevel does not contain unlockLevel! Either update the unlock levels locally, or fix the backend unlock level!");
        return -1;
    }

    /// <summary>
    /// Matches each server record id against the Id of the blocks in statBlockCollection. A record
    /// with an unknown id is logged and skipped, so the remaining records still apply. The id map
    /// is built on the first call and reused afterwards.
    /// </summary>
    public void UpdateRecords(BlocksResponse.StatsBlockRecord[] records)
    {
        Debug.LogError("Updating GizmoStat records from server");
        if (_recordIdToStatBlockMap == null)
        {
            InitializeRecordIdToStatBlockMap();
        }
        for (var i = 0; i < records.Length; i++)
        {
            if (!_recordIdToStatBlockMap.TryGetValue(records[i].id, out var statBlock))
            {
                Debug.LogError("No id found for " + records[i].id);
            }
            else
            {
                statBlock.UpdateRecord(records[i]);
            }
        }
    }

    /// <summary>
    /// Translates server stat names into local stat types and copies base and max values onto the
    /// matching GizmoStatData. For example, a record with Stat "EnginePower" updates TopSpeed, and
    /// "MaximumWeight" updates SupportedMass. Unknown names are logged and skipped, and a null
    /// array does nothing.
    /// </summary>
    public void UpdateStats(BlockStatRecord[] statRecords)
    {
        if (statRecords == null)
        {
            return;
        }
        for (var i = 0; i < statRecords.Length; i++)
        {
            BlockStatRecord record = statRecords[i];
            GizmoStatType statType = GizmoStatType.None;
            switch (record.Stat)
            {
                case "Durability":
                    statType = GizmoStatType.HitPoints;
                    break;
                case "Might":
                    statType = GizmoStatType.Might;
                    break;
                case "Acceleration":
                    statType = GizmoStatType.Acceleration;
                    break;
                case "Deceleration":
                    statType = GizmoStatType.Deceleration;
                    break;    
                case "EnginePower":
                    statType = GizmoStatType.TopSpeed;
                    break;
                case "Handling":
                    statType = GizmoStatType.Handling;
                    break;
                case "MaximumWeight":
                    statType = GizmoStatType.SupportedMass;
                    break;
                case "OverweightPenalty":
                    statType = GizmoStatType.OverweightPenalty;
                    break;
                default:
                    Debug.LogError("Stat " + record.Stat + " not found");
                    break;
            }
            
            // None here marks a name the switch did not recognize, so nothing is written for it.
            if (statType != GizmoStatType.None)
            {
                GizmoStatData stat = GetStat(statType);
                stat.BaseStatValue = record.BaseStatValue;
                stat.MaxStatValue = record.MaxStatValue;
            }
        }
    }

    #region Stat Functions

    [NonSerialized]
    private Dictionary<GizmoStatType, GizmoStatData> _statMap;
    
    private void InitializeRecordIdToStatBlockMap()
    {
        _recordIdToStatBlockMap = new Dictionary<string, GizmoStatsBlockData>(statBlockCollection.Length);
        for (var i = 0; i < statBlockCollection.Length; i++)
        {
            _recordIdToStatBlockMap[statBlockCollection[i].Id] = statBlockCollection[i];
        }
    }
    
    /// <summary>
    /// Builds the stat map on the first call. A type with no entry in statCollection throws
    /// KeyNotFoundException rather than returning null, which also applies to recognized names
    /// passed in by UpdateStats.
    /// </summary>
    public GizmoStatData GetStat(GizmoStatType key) 
    {
        if (_statMap == null)
        {
            InitializeStatMap();
        }
        return _statMap[key];
    }

    private void InitializeStatMap()
    {
        _statMap = new Dictionary<GizmoStatType, GizmoStatData>(statCollection.Length);
        for (var i = 0; i < statCollection.Length; i++)
        {
            _statMap[statCollection[i].StatType] = statCollection[i];
        }
    }
    
    #endregion

    #region Object Functions

    [NonSerialized]
    private Dictionary<VoxelType, GizmoStatsBlockData> _voxelToStatBlockMap;
    
    /// <summary>
    /// Gets the *base* stat block from the data collection. For stat blocks with enhancements, you will then need to
    /// add the enhancement modifier.
    /// </summary>
    public bool TryGetStatBlock(VoxelType key, out GizmoStatsBlockData value)
    {
        if (_voxelToStatBlockMap == null)
        {
            InitializeVoxelToStatBlockMap();
        }
        
        var hasKey = _voxelToStatBlockMap.TryGetValue(key, out value);

        if (hasKey)
        {
            // On a hit, the voxel's metadata mass and durability are written onto the stat block
            // object itself. Every voxel that maps to the same block therefore shares whatever
            // values the most recent lookup set. If no metadata is found, the previous inventory
            // values stay.
            var metadata = VoxelMetadataCollection.GetItem(key);

            if (metadata != null)
            {
                value.InventoryMass = metadata.gizmoMass;
                value.InventoryDurability = metadata.gizmoDurability;
            }
        }

        return hasKey;
    }

    /// <summary>
    /// Checks the mapping only and, unlike TryGetStatBlock, leaves inventory mass and durability
    /// untouched.
    /// </summary>
    public bool HasStatblock(VoxelType key)
    {
        if (_voxelToStatBlockMap == null)
        {
            InitializeVoxelToStatBlockMap();
        }
        return _voxelToStatBlockMap.ContainsKey(key);
    }

    /// <summary>
    /// Keyed by stat block Id and filled from statBlockCollection; only UpdateRecords uses it.
    /// </summary>
    [NonSerialized]
    private Dictionary<string, GizmoStatsBlockData> _recordIdToStatBlockMap;
    /// <summary>
    /// A voxel type listed twice keeps the stat block from its last entry.
    /// </summary>
    private void InitializeVoxelToStatBlockMap()
    {
        _voxelToStatBlockMap = new Dictionary<VoxelType, GizmoStatsBlockData>(voxelStatCollection.Length);
        for (var i = 0; i < voxelStatCollection.Length; i++)
        {
            _voxelToStatBlockMap[voxelStatCollection[i].VoxelType] = voxelStatCollection[i].StatBlock;
        }
    }

    #endregion

    #region Enhancement Functions

    [NonSerialized]
    private Dictionary<GizmoEnhancementType, GizmoEnhancementData> _enhancementMap;
    /// <summary>
    /// Throws KeyNotFoundException when the type has no entry in enhancementCollection.
    /// </summary>
    public GizmoEnhancementData GetEnhancement(GizmoEnhancementType key)
    {
        if (_enhancementMap == null)
        {
            InitializeEnhancementMap();
        }

        return _enhancementMap[key];
    }

    private void InitializeEnhancementMap()
    {
        _enhancementMap = new Dictionary<GizmoEnhancementType, GizmoEnhancementData>(enhancementCollection.Length);
        for (var i = 0; i < enhancementCollection.Length; i++)
        {
            _enhancementMap[enhancementCollection[i].EnhancementType] = enhancementCollection[i];
        }
    }

    [NonSerialized]
    private Dictionary<VoxelType, GizmoEnhancementType> _voxelToEnhancementMap;

    /// <summary>
    /// Returns false for a voxel with no enhancement, and value is left at the enum's default.
    /// </summary>
    public bool TryGetEnhancement(VoxelType key, out GizmoEnhancementType value)
    {
        if (_voxelToEnhancementMap == null)
        {
            InitializeVoxelToEnhancementMap();
        }

        return _voxelToEnhancementMap.TryGetValue(key, out value);
    }

    /// <summary>
    /// Flattens the groups into one voxel-to-enhancement map. A voxel listed in several groups ends
    /// up with the enhancement of the last group.
    /// </summary>
    private void InitializeVoxelToEnhancementMap()
    {
        _voxelToEnhancementMap = new Dictionary<VoxelType, GizmoEnhancementType>();
        
        for (var i = 0; i < voxelEnhancementCollection.Length; i++)
        {
            var toVoxel = voxelEnhancementCollection[i];
            for (var j = 0; j < toVoxel.VoxelTypes.Length; j++)
            {
                _voxelToEnhancementMap[toVoxel.VoxelTypes[j]] = toVoxel.Enhancement;
            }
        }
    }
    
    #endregion
    
    #region Serialized Types

    [Serializable]
    public class GizmoVoxelToStatBlockData
    {
        public VoxelType VoxelType;
        public GizmoStatsBlockData StatBlock;
    }
    
    [Serializable]
    public class GizmoEnhancementToVoxelData
    {
        public GizmoEnhancementType Enhancement;
        public VoxelType[] VoxelTypes;
    }

    #endregion
}
