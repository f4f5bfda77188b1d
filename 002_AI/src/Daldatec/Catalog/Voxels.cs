/*
 * Keeps static block and block-group metadata, owned by the DataCollectionManager singleton, and
 * merges server records into it in place. OnStartup runs GetRecords. That routine waits for login,
 * scene and player, then fetches the "blocks" catalog and applies groups, blocks and stats.
 * Without a saved gizmo it seeds starter quantities, then applies the player's block records and
 * loads the demo and main gizmos. Each updater looks entries up by id in the shared dictionaries
 * and skips ids not already present. They all write into the same metadata objects, so later calls
 * build on earlier ones.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using EvviNex;
using EvviNex.TRoutines;

namespace Daldatec.Catalog
{
    public static class Voxels
    {
        // Collection of block metadata
        public static VoxelMetadataCollection Collection => SingleMonoBehaviour<DataCollectionManager>.instance?.VoxelMetadata;
        // Collection of block metadata in a simple array format
        public static VoxelMetadata[] Metadata => Collection?.GetCollection();

        // Dictionary of block metadata stored by block id
        private static Dictionary<string, VoxelMetadata> VoxelDataDB => Collection.GetVoxelDataDB();
        /// <summary>
        /// Unlike Metadata, these two accessors have no null guard. They need DataCollectionManager
        /// and its VoxelMetadata to exist, or they throw a NullReferenceException.
        /// </summary>
        private static Dictionary<string, global::BlockGroup> BlockGroupDataDB => Collection.GetBlockGroupDataDB();

        [HideInInspector]
        public static bool IsInitialized = false;

        /// <summary>
        /// Update Voxel List with server refresh for info
        /// </summary>
        public static void UpdateBlocks(BlocksResponse.BlockRecord[] blockList)
        {
            string groupPrefix = BuildPaletteSubGroup.blockSubGroupPrefix;
            if (blockList == null)
            {
                return;
            }

            for (int i = 0; i < blockList.Length; i++)
            {
                var block0 = blockList[i];
                // Server records for ids that have no local metadata are ignored, so this call
                // only updates existing blocks.
                if (VoxelDataDB.ContainsKey(block0.id))
                {
                    if (block0.content != null && block0.content.en != null)
                    {
                        VoxelDataDB[block0.id].SetLabel(block0.content.en.title);
                    }
                    // Description precedence: a non-empty English description from the server
                    // comes first. Otherwise the description of the block's group is used, if that
                    // group is known and its description is non-empty. Otherwise the current
                    // description stays.
                    if (block0.content != null && block0.content.en != null && !UGen.IsNullOrEmpty(block0.content.en.desc))
                    {
                        VoxelDataDB[block0.id].SetDescription(block0.content.en.desc);
                    }
                    else if (BlockGroupDataDB.ContainsKey(block0.group))
                    {
                        var blockGroup = BlockGroupDataDB[block0.group];
                        if (!UGen.IsNullOrEmpty(blockGroup.description))
                        {
                            VoxelDataDB[block0.id].SetDescription(blockGroup.description);
                        }
                    }
                    // Every refresh resets ownership to false and quantity to -1.
                    // UpdateOwnedBlocks and the quantity helpers set them again from the player's
                    // data.
                    VoxelDataDB[block0.id].owned = false;
                    // A level of zero or less becomes 999. For example, ff_unlock 0 gives 999 and
                    // ff_unlock 5 gives 5. grantLevel follows the same rule.
                    VoxelDataDB[block0.id].unlockLevel = block0.ff_unlock > 0 ? block0.ff_unlock : 999;
                    VoxelDataDB[block0.id].grantLevel = block0.ff_grant > 0 ? block0.ff_grant : 999;
                    VoxelDataDB[block0.id].cards_required = block0.cards_required;
                    VoxelDataDB[block0.id].card_cost = block0.card_cost;
                    VoxelDataDB[block0.id].sort = block0.sort;
                    VoxelDataDB[block0.id].quantity = -1;

                    if(block0.meta != null) {
                        // server override for mass
                        if(block0.meta.Mass != null) {
                            // Index 0 holds the base value and index 1 the gizmo value. Only
                            // positive entries override. For example, Mass [0, 12] keeps mass and
                            // sets gizmoMass to 12, and a one-element array leaves gizmoMass
                            // unchanged. Durability below follows the same rule.
                            if(block0.meta.Mass.Length > 0 && block0.meta.Mass[0] > 0) {
                                VoxelDataDB[block0.id].mass = block0.meta.Mass[0];
                            }
                            // server override for gizmo mass
                            if(block0.meta.Mass.Length > 1 && block0.meta.Mass[1] > 0) {
                                VoxelDataDB[block0.id].gizmoMass = block0.meta.Mass[1];
                            }
                        }
                        // server override for durability
                        if(block0.meta.Durability != null) {
                            if(block0.meta.Durability.Length > 0 && block0.meta.Durability[0] > 0) {
                                VoxelDataDB[block0.id].durability = block0.meta.Durability[0];
                            }
                            // server override for gizmo durability
                            if(block0.meta.Durability.Length > 1 && block0.meta.Durability[1] > 0) {
                                VoxelDataDB[block0.id].gizmoDurability = block0.meta.Durability[1];
                            }
                        }
                    }              
                }
            }
        }

        /// <summary>
        /// Cleared and refilled by each UpdateOwnedBlocks call with the ids of the known blocks in
        /// that response.
        /// </summary>
        static List<string> cachedOwnedList = new List<string>();

        /// <summary>
        /// Update Voxel List with server refresh for owned
        /// </summary>
        public static void UpdateOwnedBlocks(BlocksResponse.BlockRecord[] blockList, bool additive = false)
        {
            if (blockList == null)
            {
                return;
            }

            cachedOwnedList.Clear();
            for (int i = 0; i < blockList.Length; i++)
            {
                var block0 = blockList[i];
                if (VoxelDataDB.ContainsKey(block0.id))
                {
                    VoxelDataDB[block0.id].cards = block0.cards;
                    // A block is owned when the player holds a positive Quantity, or when
                    // Available is negative. The inline comment treats a negative Available as
                    // "infinite".
                    VoxelDataDB[block0.id].owned = block0.Quantity > 0 || block0.Available < 0; // server should return -1 for "infinite"
                    if (block0.Available >= 0)
                    {
                        // In additive mode, blocks outside the starter dictionary are zeroed
                        // first, so they end up with exactly Available. Starter blocks keep their
                        // seeded count and add to it. For example, a starter count of 10, minus a
                        // demo count of 4, plus Available 3 gives 9. A non-starter block holding 5
                        // ends with 3.
                        if (additive && !InventoryManager.StartingGizmoBlocksDictionary.ContainsKey(block0.id))
                        {
                            VoxelDataDB[block0.id].quantity = 0;
                        }
                        VoxelDataDB[block0.id].quantity = additive ? VoxelDataDB[block0.id].quantity + block0.Available : block0.Available;
                    }
                    // A negative Quantity leaves ownedQuantity at its previous value.
                    if (block0.Quantity >= 0)
                    {
                        VoxelDataDB[block0.id].ownedQuantity = block0.Quantity;
                    }
                    cachedOwnedList.Add(block0.id);
                }
            }
        }

        /// <summary>
        /// Called from otherwise inaccessible systems to update blocks.
        /// </summary>
        public static void UpdateBlockQuantities(Dictionary<string, int> dictionary, bool forceOwnership = false)
        {
            if (dictionary == null)
            {
                return;
            }

            // Overwrites quantity and ownedQuantity with the given value. forceOwnership can set
            // owned to true but never clears it, and unknown keys are skipped.
            CollectionEx.ForEach(dictionary, item =>
            {
                if (VoxelDataDB.ContainsKey(item.Key))
                {
                    VoxelDataDB[item.Key].quantity = item.Value;
                    VoxelDataDB[item.Key].ownedQuantity = item.Value;
                    if (forceOwnership)
                    {
                        VoxelDataDB[item.Key].owned = true;
                    }
                }
            });
        }

        public static void AddBlockQuantities(Dictionary<string, int> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }

            CollectionEx.ForEach(dictionary, item =>
            {
                if (VoxelDataDB.ContainsKey(item.Key))
                {
                    // Changes quantity only. ownedQuantity and owned stay unchanged.
                    VoxelDataDB[item.Key].quantity += item.Value;
                }
            });
        }

        public static void SubtractBlockQuantities(Dictionary<string, int> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }

            foreach (var item in dictionary)
            {
                if (VoxelDataDB.ContainsKey(item.Key))
                {
                    // There is no lower bound, so subtracting more than the current count leaves a
                    // negative quantity.
                    VoxelDataDB[item.Key].quantity -= item.Value;
                }
            }
        }

        public static void UpdateBlockGroups(BlocksResponse.BlockRecord[] blockGroupList)
        {
            if (blockGroupList == null)
            {
                return;
            }

            for (int i = 0; i < blockGroupList.Length; i++)
            {
                var blockGroup0 = blockGroupList[i];
                if (BlockGroupDataDB.ContainsKey(blockGroup0.id))
                {
                    if (blockGroup0.content != null && blockGroup0.content.en != null)
                    {
                        // The group description is replaced even when the server's desc is null or
                        // empty. UpdateBlocks only copies a non-empty group description onto a
                        // block.
                        BlockGroupDataDB[blockGroup0.id].description = blockGroup0.content.en.desc;
                    }
                    BlockGroupDataDB[blockGroup0.id].unlockLevel = blockGroup0.ff_unlock > 0 ? blockGroup0.ff_unlock : 999;
                    BlockGroupDataDB[blockGroup0.id].grantLevel = blockGroup0.ff_grant > 0 ? blockGroup0.ff_grant : 999;
                    BlockGroupDataDB[blockGroup0.id].sort = blockGroup0.sort;
                }
            }
        }

        public static void UpdateStats(BlocksResponse.StatsBlockRecord[] statsList)
        {
            var dcmRef = SingleMonoBehaviour<DataCollectionManager>.instance;
            // Uses the singleton without a null check, so DataCollectionManager must exist before
            // stats arrive.
            dcmRef.GizmoData.UpdateRecords(statsList);
        }

        // ================================================================================


        public static void OnGetPlayersBlocksSucceeded(BlocksResponse response)
        {
            if (response != null)
            {
                // Runs before any quantity in this handler changes, so it sees the values from
                // before this response.
                VoxelMetadata.StoreOldGizmoBlocksCache();

                // Without a saved gizmo, quantities are rebuilt: the starter counts are set with
                // ownership forced and the demo counts are subtracted. UpdateOwnedBlocks then adds
                // the server's Available on top. With a saved gizmo, Available replaces the
                // quantity instead.
                if (!LoginManager.hasSavedGizmo)
                {
                    // Add the derived StarterGizmoBlocksDictionary before updating with records
                    UpdateBlockQuantities(InventoryManager.StartingGizmoBlocksDictionary, true);
                    Dictionary<string, int> demoGizmoData = JsonConvert.DeserializeObject<Dictionary<string, int>>(Config.starterGizmoBlocks);
                    SubtractBlockQuantities(demoGizmoData);
                }

                // update block owned properties
                UpdateOwnedBlocks(response.blocks, !LoginManager.hasSavedGizmo);

                // store off gizmo block cache
                InventoryManager.UpdateGizmoBlocksCache(response.blocks);

                // update palette
                if (GameStateManager.isStateConstruction)
                {
                    SingleMonoBehaviour<BuildPaletteController>.instance?.RefreshGroups();
                    SingleMonoBehaviour<BuildPaletteController>.instance?.UpdateTabState();
                    SingleMonoBehaviour<BuildPaletteController>.instance?.UpdateInfo();
                    BuildPaletteGroup.CurrentGroup?.ShowGroup(true);
                }
            }
        }

        public static void RefreshPlayerBlocks()
        {
            u.Server.GetPlayerBlocks(OnGetPlayersBlocksSucceeded, null);
        }

        static IEnumerator GetRecords()
        {
            yield return new WaitUntil(() => { return LoginManager.isLoggedInAndIsSceneLoaded && LoginManager.playerIsLoaded; });
            yield return u.Server.Send<BlocksResponse>("blocks",
            (BlocksResponse response) =>
            {
                // Groups are applied before blocks so that the description fallback in
                // UpdateBlocks reads the refreshed group text.
                UpdateBlockGroups(response.groups);
                UpdateBlocks(response.blocks);
                UpdateStats(response.stats);

            }, null, false);

            if (!LoginManager.hasSavedGizmo)
            {
                // Add the derived StarterGizmoBlocksDictionary BEFORE updating with records
                UpdateBlockQuantities(InventoryManager.StartingGizmoBlocksDictionary, true);
                // Waits until the starter configuration is non-empty, because it is deserialized
                // on the next line. OnGetPlayersBlocksSucceeded deserializes it without waiting.
                yield return TRoutine.WaitCondition(() => { return !UGen.IsNullOrEmpty(Config.starterGizmoBlocks); }, 0f);
                Dictionary<string, int> demoGizmoData = JsonConvert.DeserializeObject<Dictionary<string, int>>(Config.starterGizmoBlocks);
                SubtractBlockQuantities(demoGizmoData);
            }

            // When there is no saved gizmo, the handler repeats the starter seeding.
            // UpdateBlockQuantities overwrites rather than adds, so the repeat gives the same
            // counts instead of doubling them.
            yield return u.Server.GetPlayerBlocks(OnGetPlayersBlocksSucceeded, null);
            yield return SingleMonoBehaviour<SaveLoadManager>.instance.LoadDemoGizmosOnStartupRoutine(); // load demos before main gizmo
            yield return SingleMonoBehaviour<SaveLoadManager>.instance.LoadGizmoBlocksOnStartupRoutine();
            IsInitialized = true;
        }

        public static void OnStartup()
        {
            TRoutine.Start(GetRecords(), true);
        }

    }
}
