/*
 * Groups block variants into one buyable, sortable entry of a build palette and derives shop and
 * progression state from its members. The properties ending in ForSorting turn owned, unlock,
 * price and manual sort state into keys where smaller values come first. BlockPalette uses these
 * keys to order groups, and SortedMetadataList uses them to order members. SKU lookup checks a
 * single member's own id before the group id. Metadata reads metadataList[0], so callers of it
 * need a non-empty list of VoxelMetadata.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[InlineEditor(InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes.Boxed, Expanded =true, ObjectFieldMode = InlineEditorObjectFieldModes.Boxed)]
[CreateAssetMenu(menuName = "Build/Block Group")]
public class BlockGroup : ScriptableObject
{
    public string friendlyId;
    public string label;
    public int cost;
    public int durability;
    public int unlockLevel;
    public int grantLevel;
    
    /// <summary>
    /// Manual order value; zero or negative counts as unset.
    /// </summary>
    [HideInInspector]
    public float sort;
    [TextArea(3, 3)]
    public string description;
    public List<BuildToolItemMetadata> metadataList;

    /// <summary>
    /// Rebuilt by SortMetadataList and holds only non-null entries.
    /// </summary>
    private List<VoxelMetadata> sortedMetadataList;

    public string FriendlyId { get => friendlyId;}

    /// <summary>
    /// IsWheelForSorting, IsLegacy, IsOwned and the single-member SKU checks read Metadata only
    /// after this returns true.
    /// </summary>
    public bool HasSingleVariant { get => metadataList.Count == 1; }

    /// <summary>
    /// The explicit cast throws if the first entry is not a VoxelMetadata, and an empty list throws
    /// on the index.
    /// </summary>
    public VoxelMetadata Metadata { get => (VoxelMetadata)(metadataList[0]); }

    public int UnlockLevelForSorting
    {
        // Unlocked groups share key 0; locked ones sort by their lowest member unlock level, so 3
        // comes before 7.
        get => IsUnlocked ? 0 : UnlockLevel;
    }

    public int OwnedStatusForSorting
    {
        // Owned groups come before unowned ones.
        get=> IsOwned ? 0 : 1;
    }

    public int PriceForSorting
    {
        get
        {
            // A group with no SKU sorts as if free.
            return BlockGroupSkuData == null ? 0: BlockGroupSkuData.BasePrice;
        }
    }

    public float SortForSorting
    {
        // Unset values go to 999 so they follow any positive sort: 0 becomes 999, while 2.5 stays
        // 2.5.
        get=> sort <= 0 ? 999f : sort;
    }

    public int IsWheelForSorting
    {
        // A one-member group whose member id is "b110008" gets key 0, and BlockPalette's second
        // sort moves it ahead of all others.
        get => HasSingleVariant && Metadata.FriendlyId.Equals("b110008") ? 0 : 1;
    }

    public bool IsLegacy
    {
        get => HasSingleVariant && Metadata.isLegacy;
    }

    public SkuData BlockGroupSkuData
    {
        get
        {
            //Some blocks have a group sku with the suffix
            //to purchase a group that has a single member. 
            if (HasSingleVariant && SkuData.BlockIdToSku.ContainsKey(Metadata.FriendlyId))
            {
                // The member's own SKU wins over a group SKU, so a group that has both reports the
                // member's price.
                return SkuData.BlockIdToSku[Metadata.FriendlyId];
            }
            if (SkuData.BlockIdToSku.ContainsKey(friendlyId))
            {   
                return SkuData.BlockIdToSku[friendlyId];
            }
            // Null when neither id is listed; PriceForSorting then treats the group as price 0.
            return null;
        }
    }

    public List<VoxelMetadata> SortedMetadataList
    { 

        get
        {
            // The list is rebuilt and sorted on every read, so hold the result instead of
            // re-reading it inside loops.
            SortMetadataList();
            return sortedMetadataList;
        }


    }
    private void SortMetadataList()
    {
        sortedMetadataList = new List<VoxelMetadata>();

        for(int i = 0; i < metadataList.Count; i++)
        {
            // Null slots are logged and left out instead of stopping the build.
            if(metadataList[i] == null)
            {
                Debug.LogError("Missing voxelmetadata in BlockGroup metadata list! <" + label + ">");
                continue;
            }
            sortedMetadataList.Add((VoxelMetadata)metadataList[i]);
        }

        // FriendlyId comes before SortForSorting, so the manual sort only breaks ties between
        // members with the same id.
        sortedMetadataList = sortedMetadataList.OrderBy(x => x.OwnedStatusForSorting)
                  .ThenBy(x => x.UnlockLevelForSorting)
                  .ThenBy(x => x.PriceForSorting)
                 .ThenBy(x => x.FriendlyId).ThenBy(y => y.SortForSorting)
                  .ToList();
    }

    public bool IsOwned
    {
        get
        {
            // Ownership is tracked only for one-member groups; larger groups always report not
            // owned.
            return (HasSingleVariant && Metadata.owned);
        }
    }

    public bool IsUnlocked
    {
        get
        {
            // True as soon as any non-null member is unlocked at the player's current level.
            int playerLevel = ProgressionDataManager.PlayerLevel;

            for (int i = 0; i < metadataList.Count; i++)
            {
                if (metadataList[i] == null)
                {
                    Debug.LogError("Missing voxelmetadata in BlockGroup metadata list! <" + label + ">");
                    continue;
                }
                if (metadataList[i].IsUnlocked(playerLevel))
                {
                    return true;
                }

            }
            return false;
        }
    }

    public int UnlockLevel
    {
        get
        {
            
            // Rebuilds the member list, then takes the lowest unlockLevel: members at 5 and 3 give
            // 3, and with no valid members the result stays 99.
            SortMetadataList();

            if (sortedMetadataList == null)
            {
                return 99;
            }
            int lowestLevel = 99;

            for (int i = 0; i < sortedMetadataList.Count; i++)
            {
                if (sortedMetadataList[i]==null)
                {
                    Debug.LogError("Missing voxelmetadata in BlockGroup metadata list! <" + label + ">");
                    continue;
                }
                if (sortedMetadataList[i].unlockLevel < lowestLevel)
                {
                    lowestLevel = sortedMetadataList[i].unlockLevel;
                }
            }
            return lowestLevel;
        }
    }


    public bool IsPurchasable
    {
        get
        {
            // Checks run in order: missing id, already owned, group SKU, then a single member's
            // SKU; the first match decides.
            if (friendlyId == null)
            {
                Debug.LogError("Block group <" + label + "> doesn't have a friendlyId!");
                return false;
            }

            //Some blocks have a group sku with the suffix
            //to purchase a group that has a single member.
            if (IsOwned)
            {
                return false;
            }
            if (SkuData.BlockIdToSku.ContainsKey(friendlyId))
            {
                
                return true;
            }
            if (HasSingleVariant && SkuData.BlockIdToSku.ContainsKey(Metadata.FriendlyId))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Scans the non-null members and returns true at the first whose voxel type matches; an empty
    /// list gives false.
    /// </summary>
    public bool HasMetaData(VoxelType _voxelType)
    {
        for (int i = 0; i < metadataList.Count; i++)
        {
            if (metadataList[i] == null)
            {
                Debug.LogError("Missing voxelmetadata in BlockGroup metadata list! <" + label + ">");
                continue;
            }
            VoxelMetadata voxelMetadata = (VoxelMetadata)metadataList[i];
            if (voxelMetadata == null) continue;
            if (voxelMetadata.voxelType == _voxelType)
            {
                return true;
            }
        }

        return false;
    }
}
