/*
 * Holds the serialized arrays of voxel metadata and block groups and serves them through static
 * dictionaries keyed by FriendlyId. The shared instance is taken from the DataCollectionManager
 * singleton on first use. Each dictionary is built from its array the first time it is read, then
 * reused until PopulateItemDB or PopulateGroupDB runs again. The static lookups by id, by id list
 * or by voxel type, and the gizmo queries used by VoxelMetadata's alert logic, all read these
 * dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;

[CreateAssetMenu(fileName = "VoxelMetadataCollection", menuName = "UGenData/Collections/VoxelMetadataCollection", order = 20)]
public class VoxelMetadataCollection : SerializedScriptableObject
{
    [PropertySpace(16)]
    [SerializeField]
    [InlineProperty]
    [ListDrawerSettings(DraggableItems = false, ShowIndexLabels = true, HideAddButton = true, HideRemoveButton = true, NumberOfItemsPerPage = 1)]
    [TabGroup("Voxel Metadata Collection", false, 10)]
    protected VoxelMetadata[] voxelMetadataCollection;

    [PropertySpace(16)]
    [TabGroup("Voxel Metadata Collection", false, 10)]
    [SerializeField]
    [InlineProperty]
    [LabelText("Block Group Collection")]
    [ListDrawerSettings(DraggableItems = false, ShowIndexLabels = true, NumberOfItemsPerPage = 1)]
    public BlockGroup[] blockGroupData;

    #region Collections
    /// <summary>
    /// Null until first read; ClearCollection does not reset these, so they keep the entries built
    /// earlier.
    /// </summary>
    private static Dictionary<string, VoxelMetadata> m_voxelDataDB;
    private static Dictionary<string, BlockGroup> m_blockGroupDataDB;
    #endregion

    private static VoxelMetadataCollection m_instance;
    /// <summary>
    /// Resolved once from DataCollectionManager and cached; later changes to the manager's field
    /// are not picked up.
    /// </summary>
    public static VoxelMetadataCollection instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = SingleMonoBehaviour<DataCollectionManager>.instance.VoxelMetadata;
            }
            return m_instance;
        }
    }
    public VoxelMetadata[] GetCollection()
    {
        return voxelMetadataCollection;
    }

    public void ClearCollection()
    {
        voxelMetadataCollection = null;
    }
    /// <summary>
    /// Returns the same array reference viewed as Object[], not a copy.
    /// </summary>
    public Object[] GetCollectionAsObjects()
    {
        Object[] ret = voxelMetadataCollection;
        return ret;
    }

    public Dictionary<string, VoxelMetadata> GetVoxelDataDB()
    {
        return VoxelDataDB;
    }

    public Dictionary<string, BlockGroup> GetBlockGroupDataDB()
    {
        return BlockGroupDataDB;
    }

    #region DB
    /// <summary>
    /// Builds a new list from the dictionary values on every read.
    /// </summary>
    public static List<VoxelMetadata> VoxelItems
    {
        get
        {
            return VoxelDataDB.Values.ToList();
        }
    }

    private static Dictionary<string, VoxelMetadata> VoxelDataDB
    {
        get
        {
            if (m_voxelDataDB == null)
            {
                PopulateItemDB();
            }
            return m_voxelDataDB;
        }
    }

    internal int GetUnlockableBlockCount()
    {
        return VoxelDataDB.Count;
    }

    /// <summary>
    /// For example, at level 5 with blocks unlocking at levels 1, 3, 5 and 7, only the blocks at 3
    /// and 5 are counted, giving 2.
    /// </summary>
    internal int GetUnlockedBlockCount(int level)
    {
        int count = 0;
        foreach (KeyValuePair<string, VoxelMetadata> blocks in VoxelDataDB)
        {
            // The lower bound is exclusive, so level-1 blocks are not counted; blocks unlocking
            // exactly at level are counted.
            if (blocks.Value.unlockLevel > 1 && blocks.Value.unlockLevel <= level)
            {
                count++;
            }
        }
        return count;
    }

    public static List<BlockGroup> BlockGroups
    {
        get
        {
            return BlockGroupDataDB.Values.ToList();
        }
    }
    private static Dictionary<string, BlockGroup> BlockGroupDataDB
    {
        get
        {
            if (m_blockGroupDataDB == null)
            {
                PopulateGroupDB();
            }
            return m_blockGroupDataDB;
        }
    }
    /// <summary>
    /// The output length always matches the input; an id with no entry yields a null element.
    /// </summary>
    public static VoxelMetadata[] GetItems(params string[] ids)
    {
        List<VoxelMetadata> items = new List<VoxelMetadata>();
        if (ids == null)
            return items.ToArray();
        for (int i = 0; i < ids.Length; i++)
        {
            items.Add(GetItem(ids[i]));
        }
        return items.ToArray();
    }
    /// <summary>
    /// Only the dictionary keys are used; the int values are ignored.
    /// </summary>
    public static VoxelMetadata[] GetItems(Dictionary<string, int> ids)
    {
        List<VoxelMetadata> items = new List<VoxelMetadata>();
        if (ids == null)
        {
            return items.ToArray();
        }
        foreach (KeyValuePair<string, int> item in ids)
        {
            items.Add(GetItem(item.Key));
        }
        return items.ToArray();
    }

    public static List<VoxelMetadata> GetItems(List<string> ids)
    {
        List<VoxelMetadata> items = new List<VoxelMetadata>();
        if (ids == null)
            return items;
        for (int i = 0; i < ids.Count; i++)
        {
            items.Add(GetItem(ids[i]));
        }
        return items;
    }

    /// <summary>
    /// Scans every item for the first one with this voxelType, then returns it through its
    /// FriendlyId. Returns null when no item is found or its FriendlyId is not in the dictionary.
    /// Unlike VoxelMetadata.GetMeta, this lookup does not use the static array.
    /// </summary>
    public static VoxelMetadata GetItem(VoxelType type)
    {
        VoxelMetadata item = (from metadata in VoxelItems where metadata.voxelType.Equals(type) select metadata).FirstElement();
        if (item != null && VoxelDataDB.ContainsKey(item.FriendlyId))
        {
            return VoxelDataDB[item.FriendlyId];
        }
        else
        {
            return null;
        }
    }

    public static List<VoxelMetadata> GetAvailableGizmoItems()
    {
        // Uses the same quantity >= 0 rule as VoxelMetadata.IsGizmoBlock.
        return (from i in VoxelItems.WhereNotNull() where i.quantity >= 0 select (VoxelMetadata)i).ToList();
    }
    public static List<VoxelMetadata> GetAvailableGizmoStatsItems()
    {
        return (from i in VoxelItems.WhereNotNull() where i.HasGizmoStats select (VoxelMetadata)i).ToList();
    }
    public static Dictionary<VoxelType, int> GetGizmoBlocksQuantities()
    {
        // Keyed by voxelType, so two gizmo items sharing a voxelType would make ToDictionary
        // throw.
        return (from m in GetAvailableGizmoItems() select new KeyValuePair<VoxelType, int>(m.voxelType, m.quantity)).ToDictionary(m => m.Key, m => m.Value);
    }
    /// <summary>
    /// Finds the item the same way GetItem(VoxelType) does, and does nothing when no item is found.
    /// </summary>
    public static void SetGizmoBlockNewAlert(VoxelType type, bool isNew)
    {
        VoxelMetadata item = (from metadata in VoxelItems where metadata.voxelType.Equals(type) select metadata).FirstElement();
        if (item != null && VoxelDataDB.ContainsKey(item.FriendlyId))
        {
            VoxelDataDB[item.FriendlyId].IsNewAlert = isNew;
        }
    }
    public static VoxelMetadata GetItem(string index)
    {
        if (VoxelDataDB == null)
        {
            return null;
        }
        if (VoxelDataDB.ContainsKey(index))
        {
            return VoxelDataDB[index];
        }
        else
        {
            return null;
        }
    }
    #endregion

    public static BlockGroup[] GetGroups(string[] ids)
    {
        List<BlockGroup> items = new List<BlockGroup>();
        if (ids == null)
            return items.ToArray();
        for (int i = 0; i < ids.Length; i++)
        {
            items.Add(GetGroup(ids[i]));
        }
        return items.ToArray();
    }
    public static BlockGroup GetGroup(string index)
    {
        if (BlockGroupDataDB.ContainsKey(index))
            return BlockGroupDataDB[index];
        else
            return null;
    }

    #region DB Population
    /// <summary>
    /// The empty dictionary is assigned before the loop, so the VoxelDataDB getter used inside it
    /// sees a non-null field and does not rebuild. Items that are null or lack a FriendlyId are
    /// skipped, and a later item with the same FriendlyId replaces an earlier one.
    /// </summary>
    public static void PopulateItemDB()
    {
        m_voxelDataDB = new Dictionary<string, VoxelMetadata>();
        for (int i = 0; i < instance.voxelMetadataCollection.Length; i++)
        {
            VoxelMetadata data = instance.voxelMetadataCollection[i];
            if (data == null || data.FriendlyId.IsNullOrEmpty())
            {
                continue;
            }
            if (VoxelDataDB.ContainsKey(data.FriendlyId))
            {
                VoxelDataDB[data.FriendlyId] = data;
            }
            else
            {
                VoxelDataDB.Add(data.FriendlyId, data);
            }
        }
    }
    /// <summary>
    /// Follows the same pattern as PopulateItemDB, except that only null entries are skipped, not
    /// entries with an empty FriendlyId.
    /// </summary>
    public static void PopulateGroupDB()
    {
        m_blockGroupDataDB = new Dictionary<string, BlockGroup>();
        for (int i = 0; i < instance.blockGroupData.Length; i++)
        {
            BlockGroup data = instance.blockGroupData[i];
            if (data == null) continue;
            if (BlockGroupDataDB.ContainsKey(data.FriendlyId))
            {
                BlockGroupDataDB[data.FriendlyId] = data;
            }
            else
            {
                BlockGroupDataDB.Add(data.FriendlyId, data);
            }
        }
    }
    #endregion
}
