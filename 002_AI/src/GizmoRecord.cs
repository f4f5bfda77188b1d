/*
 * Describes a saved gizmo build, a LevelRecord whose blocks map block friendly ids to counts.
 * Instance methods turn those ids into display labels or per-category totals through
 * VoxelMetadataCollection, and those totals decide whether the gizmo may join a loadout. Static
 * methods take the current construction from ConstructionManager, keep only gizmo blocks and
 * return the id-to-count map, its total or its JSON for saving. Thumbnails load asynchronously
 * through AvatarPortraitCache and fall back to the inventory default image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using UnityEngine;

[System.Serializable]
public class GizmoRecord : LevelRecord
{
    public string GizmoName => title;

    public override bool IsGizmoRecord => true;

    [HideInInspector]
    public bool IsNewAlert;

    public bool isStarterGizmo;

    public bool IsDemoGizmo;
    /// <summary>
    /// Reads the flag from meta text rather than the isStarterGizmo field; any value whose
    /// lowercase form contains "true", such as "True", counts.
    /// </summary>
    public bool IsStarterGizmo => (meta != null && !string.IsNullOrEmpty(meta.isStarterGizmo)) ? meta.isStarterGizmo.ToLower().Contains("true") : false;

    /// <summary>
    /// Works with labels, not ids; with no blocks the default list is used, which has a steering
    /// wheel, so this is true.
    /// </summary>
    internal bool hasSteeringWheel
    {
        get
        {
            var gizmoBlocks = GetGizmoBlocks();
            return (gizmoBlocks.Count > 0) ? gizmoBlocks.ContainsKey("Steering Wheel") : false;
        }
    }

    /// <summary>
    /// An empty category table returns false with an empty missing list, so callers cannot rely on
    /// the list alone to explain a refusal.
    /// </summary>
    internal bool CanAddToLoadout(out List<VoxelCategories> _missingCats)
    {
        var missingCats = new List<VoxelCategories>();

        var categories = GetCategoryCounts();
        if(categories.Count <= 0)
        {
            _missingCats = missingCats;
            return false;
        }

        // Every absent category is reported, even when the rule below is met, e.g. a steering
        // wheel plus wheels returns true yet still lists Propeller.
        if (!categories.ContainsKey(VoxelCategories.SteeringWheel))
        {
            missingCats.Add(VoxelCategories.SteeringWheel);
        }
        if (!categories.ContainsKey(VoxelCategories.Wheel))
        {
            missingCats.Add(VoxelCategories.Wheel);
        }
        if (!categories.ContainsKey(VoxelCategories.Propeller))
        {
            missingCats.Add(VoxelCategories.Propeller);
        }

        _missingCats = missingCats;

        // Needs a steering wheel and at least one means of motion, wheels or propellers.
        return categories.ContainsKey(VoxelCategories.SteeringWheel) && (categories.ContainsKey(VoxelCategories.Wheel) || categories.ContainsKey(VoxelCategories.Propeller));
       
    }
    /// <summary>
    /// Unparseable strings become -1 and are then dropped with any negative numbers, so ["3", "x",
    /// "-2"] gives [3].
    /// </summary>
    public static int[] ConvertStringsToIntIds(string[] stringIds)
    {
        return stringIds.Select(item => {

            int intValue = -1;
            if (!int.TryParse(item, out intValue)) return -1;

            return intValue;

        }).Where(item => item >= 0).ToArray();
    }

    public Meta meta;
    /// <summary>
    /// Set in the constructor and returned by GetGizmoBlocks only when blocks is null.
    /// </summary>
    SortedList<string, int> defaultBlockList;

    /// <summary>
    /// Re-keys counts by display label in sorted order; ids with no metadata are logged and
    /// skipped.
    /// </summary>
    public SortedList<string, int> GetGizmoBlocks()
    {
        if (blocks == null)
        {
            Debug.LogError("Returning Default Blocks...");
            return defaultBlockList;
        }

        var retList = new SortedList<string, int>();

        foreach (var item in blocks)
        {
            // Block keys are friendly ids, the same form GetBlocks writes.
            VoxelMetadata vmd = VoxelMetadataCollection.GetItem(item.Key);
            if (vmd == null)
            {
                Debug.LogError("vmd is null...");
                continue;
            }
            if (item.Key == null)
            {
                Debug.LogError("kvp.Key is null...");
            }
            if (vmd.label == null)
            {
                Debug.LogError("vmd.label is null...");
            }

            retList.Add(vmd.label, item.Value);
        }

        return retList;
    }

    /// <summary>
    /// A block listed under several categories adds its full count to each one, e.g. 4 blocks in
    /// two categories add 4 to both.
    /// </summary>
    public SortedList<VoxelCategories, int> GetCategoryCounts()
    {
        if(blocks == null)
        {
            Debug.LogError("No 'blocks' on data record, returning empty.");
            return new SortedList<VoxelCategories, int>();
        }


        var retList = new SortedList<VoxelCategories, int>();

        foreach (var item in blocks)
        {
            VoxelMetadata vmd = VoxelMetadataCollection.GetItem(item.Key);
            if (vmd == null)
            {
                Debug.LogError("vmd is null...");
                continue;
            }
            if (item.Key == null)
            {
                Debug.LogError("kvp.Key is null...");
            }
            if (vmd.label == null)
            {
                Debug.LogError("vmd.label is null...");
            }

            for (int i = 0; i < vmd.VoxelCategories.Count; i++)
            {
                var cat = vmd.VoxelCategories[i];

                if(retList.ContainsKey(cat))
                {
                    retList[cat] += item.Value;
                }
                else
                {
                    retList.Add(cat, item.Value);
                }
            }

           
        }

        return retList;
    }


    /// <summary>
    /// JSON of the same id-to-count map that GetBlocksForSaving writes.
    /// </summary>
    public string GetBlocksSerializedForDeleting()
    {
        return JsonConvert.SerializeObject(blocks);
    }


    /// <summary>
    /// Hands back the live dictionary, so changes made by the caller alter this record.
    /// </summary>
    public Dictionary<string, int> GetBlocksForDeleting()
    {
        return blocks;
    }

    const string gizmoRecordBlocksKey = "gizmoRecordBlocksKey";

    public Dictionary<string, int> blocks;


    /// <summary>
    /// A null result from the construction manager yields an empty map.
    /// </summary>
    public static Dictionary<string, int> GetBlocks()
    {
        var vmdQuantities = ConstructionManager.GetAllVoxelQuantities();

        if (vmdQuantities == null)
        {
            vmdQuantities = new Dictionary<VoxelMetadata, int>();
        }

        // Drops every voxel type that is not a gizmo block before counting.
        vmdQuantities = vmdQuantities.Where(item => item.Key.IsGizmoBlock).ToDictionary(t => t.Key, t => t.Value);


        var newBlocks = new Dictionary<string, int>();

        vmdQuantities.ForEach(item =>
        {
            VoxelMetadata vmd = item.Key;

            // When two metadata entries share a friendly id, the later quantity replaces the
            // earlier one instead of adding to it.
            if (newBlocks.ContainsKey(vmd.FriendlyId))
            {
                newBlocks[vmd.FriendlyId] = item.Value;
            }
            else
            {
                newBlocks.Add(vmd.FriendlyId, item.Value);
            }
        });


        return newBlocks;
    }

    /// <summary>
    /// Sum of all gizmo block quantities in the current construction.
    /// </summary>
    public static int GetBlockCount()
    {
        var blockDic = GetBlocks();
        var count = 0;

        foreach (var item in blockDic)
        {
            count += item.Value;
        }

        return count;
    }
    /// <summary>
    /// Builds the same map as GetBlocks, then serializes it to JSON.
    /// </summary>
    public static string GetBlocksForSaving(int gizmoId)
    {
        var vmdQuantities = ConstructionManager.GetAllVoxelQuantities();

        if(vmdQuantities == null)
        {
            vmdQuantities = new Dictionary<VoxelMetadata, int>();
        }

        vmdQuantities = vmdQuantities.Where(item => item.Key.IsGizmoBlock).ToDictionary(t => t.Key, t => t.Value);
        var newBlocks = new Dictionary<string, int>();

        vmdQuantities.ForEach(item =>
        {
            VoxelMetadata vmd = item.Key;

            if (newBlocks.ContainsKey(vmd.FriendlyId))
            {
                newBlocks[vmd.FriendlyId] = item.Value;
            }
            else
            {
                newBlocks.Add(vmd.FriendlyId, item.Value);
            }
        });


        return JsonConvert.SerializeObject(newBlocks);
    }
    public Dictionary<VoxelMetadata, int> voxelMetaData;

    [Serializable]
    public class Meta
    {
        public string isStarterGizmo;

        public int sort;

    }
    /// <summary>
    /// An empty image name gives the default thumbnail at once; otherwise the callback runs when
    /// the cache answers, and a null sprite is replaced by the default.
    /// </summary>
    public void SetThumbnail(Action<Sprite> onComplete)
    {
        if (string.IsNullOrEmpty(image))
        {
            onComplete(InventoryManager.DefaultGizmoThumbnail);
            return;
        }
        AvatarPortraitCache.Get(image, (sprite) =>
        {
            var retSprite = InventoryManager.DefaultGizmoThumbnail;

            if(sprite == null)
            {
                onComplete(retSprite);
            }
            else
            {
                onComplete(sprite);
            }
            
        });
    }

    /// <summary>
    /// Requests the image with a callback that ignores the sprite.
    /// </summary>
    public void PreloadThumbnail()
    {
        AvatarPortraitCache.Get(image, (sprite) =>
        {
        });
    }
    

    /// <summary>
    /// Default blocks of one steering wheel, four wheels and three cardboard boxes, keyed by label,
    /// used while blocks is null.
    /// </summary>
    public GizmoRecord()
    {
        SortedList<string, int> tempBlockList = new SortedList<string, int>();
        tempBlockList.Add("Steering Wheel", 1);
        tempBlockList.Add("Wheel", 4);
        tempBlockList.Add("Cardboard Box", 3);

        defaultBlockList = tempBlockList;
    }
}
