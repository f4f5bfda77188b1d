/*
 * Describes one placeable voxel block as a Unity asset: its build, physics and draw flags, its
 * gizmo stats, its inventory quantity and price, and how it appears in build menus. Each asset
 * puts itself into the static all array through RegisterSelf, indexed by its voxel type, and
 * GetMeta reads it back from there. Gizmo stats, tier and rarity are not stored on the asset: they
 * are fetched on each access from the DataCollectionManager singleton and the static stats lookup.
 * The static gizmo-count methods compare current block quantities with a snapshot saved in
 * PlayerPrefs for each player, and use the result to raise or clear each block's IsNewAlert flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using u;
using EvviNex;
using UnityEngine;

[Serializable]
[InlineEditor(Expanded = true, ObjectFieldMode = InlineEditorObjectFieldModes.Boxed)]
[CreateAssetMenu(fileName = "VoxelMetadata", menuName = "UGenData/Objects/VoxelMetadata", order = 20)]
public class VoxelMetadata : BuildToolItemMetadata
{
    [SerializeField]
    string friendlyId;
    [SerializeField]
    string m_label;
    [TextArea(5, 5)]
    [SerializeField]
    string m_description;

    /// <summary>
    /// Indexed by casting voxelType to int, so every VoxelType value used by an asset must fall
    /// below this array's length; slots for types that no asset registers stay null.
    /// </summary>
    public static VoxelMetadata[] all = new VoxelMetadata[465];
    public VoxelType voxelType;
    public List<VoxelType> associatedVoxelTypes;
    public List<VoxelCategories> VoxelCategories;
    public int grantLevel;
    public int cost = 4;
    /// <summary>
    /// A negative maxQty means there is no cap; see IsUnderMaxQty.
    /// </summary>
    public int maxQty = -1;
    /// <summary>
    /// A value of zero or more marks the block as a gizmo block for IsGizmoBlock and
    /// GetAvailableGizmoItems; the default of -1 leaves it out of both.
    /// </summary>
    public int quantity = -1;
    public int ownedQuantity = -1;
    public int unlockLevel = 21;
    /// <summary>
    /// Defaults to the infinity constant, so canDistanceCull stays false until a smaller distance
    /// is set.
    /// </summary>
    public float maxDrawDistance = maxDrawDistanceInfinity;
    public const float maxDrawDistanceInfinity = 16384;
    public bool lodHasNormalMap;
    public bool lodHasSpecular;
    public bool disableMerge;
    public bool doesNotStickToMovingPlatforms;
    public bool isOccluder;
    public bool disableGrab;
    public bool allowOverlap;
    public bool isLegacy;
    public bool isIndestructible = true;
    public bool canMergePhysics = true;
    public bool isOpaqueCollider = true;
    public bool isDrivable = true;
    public bool isClimable = true;
    public float mass = 8f;
    public float gizmoMass = 8f;
    public float durability = 600f;
    public float gizmoDurability = 20f;
    public int scoreValue = 200;
    public VoxelDynamics dynamics;
    public RotationMode rotationMode;
    public Vector3 voxelOffset;
    public SoundEvent actionSound = SoundEvent.impact;
    public Vector3 voxelSize = new Vector3(1f, 1f, 1f);
    public float buildToolScale = 0.15f;
    public Vector3 BuildToolRotation = new Vector3(08f, -120f, 08f);
    public Vector3 worldspaceRotationOffset = Vector3.zero;
    public Vector3 BuildToolPositionOffset = Vector3.zero;
    /// <summary>
    /// The build-tool placeholder uses this rotation only while simulateVR is on; otherwise it uses
    /// BuildToolRotation.
    /// </summary>
    static Vector3 defaultRotation = new Vector3(0, -90f, 90f);
    public int cards;
    public int cards_required;
    public int card_cost;
    /// <summary>
    /// GetGizmoStatsBlocksPipPrice treats a value of zero or below as 1.
    /// </summary>
    public static int GizmoStatsBlocksPipPrice = -1;

    Dictionary<int, int> unlockLevelGizmStatsTier;
    GizmoStatsBlockData gizmoStats;
    GizmoAggregateStats gizmoAggregateStats;

    [HideInInspector] public override string itemType { get => "VoxelMetadata"; }
    public string FriendlyId { get => friendlyId; }
    public override string label { get => m_label; }
    public override string description { get => m_description; }
    public bool canDistanceCull { get => maxDrawDistance < maxDrawDistanceInfinity; }
    /// <summary>
    /// Merging needs a static, indestructible block whose disableMerge flag is off.
    /// </summary>
    internal bool canMerge => !disableMerge && dynamics == VoxelDynamics.static_ && isIndestructible;
    internal bool lodHasNormalMapAndSpecular => lodHasNormalMap && lodHasSpecular;
    /// <summary>
    /// All five conditions must hold, so a block that is dynamic, destructible, non-opaque,
    /// non-merging or allowed to overlap cannot join combined colliders.
    /// </summary>
    public bool canBlockTogetherColliders => isOpaqueCollider && dynamics == VoxelDynamics.static_ && isIndestructible && canMergePhysics && !allowOverlap;
    /// <summary>
    /// Read through GizmoStatsBlockData, which is looked up again on every access; the value is
    /// then cast to InventorySlotColorType to pick the slot color.
    /// </summary>
    public int rarity => GizmoStatsBlockData.Rarity;
    public InventorySlotColorType RarityColorType => (InventorySlotColorType)rarity;
    public InventorySlotColorData ColorData => SingleMonoBehaviour<DataCollectionManager>.instance?.InventorySlotColorData.GetData(RarityColorType);
    public int CurrentPipsObtained => cards;
    public int TotalPipsRequired => cards_required;
    public string UnlockPriceText => VoxelSkuData == null ? "" : VoxelSkuData.PriceText;
    public string CrystalPriceTextForButtons => GetCrystalPriceForButtons(crystalPrice);
    public string CrystalPriceText => GetCrystalPriceText(crystalPrice);
    public int CrystalPriceValue => crystalPrice;

    /// <summary>
    /// The price is the pip price times the remaining cards times card_cost. For example, with the
    /// pip price unset (treated as 1), cards 3, cards_required 5 and card_cost 10, the price is 1 *
    /// 2 * 10 = 20.
    /// </summary>
    int crystalPrice => GetGizmoStatsBlocksPipPrice() * (cards_required - cards) * card_cost;

    private int GetGizmoStatsBlocksPipPrice()
    {
        if (GizmoStatsBlocksPipPrice <= 0)
        {
            return 1;
        }
        return GizmoStatsBlocksPipPrice;
    }
    public int GizmoStatsTier => GetGizmoStatsTier();
    public string GizmoStatsDescription => description;

    /// <summary>
    /// Keeps only the categories whose integer value is 1 through 7, in their original order, and
    /// drops every other value; a fresh list is built on each read.
    /// </summary>
    public List<VoxelCategories> GizmoBlockCategories
    {
        get
        {
            List<VoxelCategories> categories = new List<VoxelCategories>();
            for (int i = 0; i < VoxelCategories.Count; i++)
            {
                int index = (int)VoxelCategories[i];
                switch (index)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        categories.Add(VoxelCategories[i]);
                        break;
                    default:
                        break;
                }
            }
            return categories;
        }
    }

    private int GetGizmoStatsTier()
    {
        if (HasGizmoStats)
        {
            // Returns -1 when the block has no stat block or the gizmo data is not available;
            // otherwise the tier is derived from unlockLevel.
            return gizmoDataCollection == null ? -1 : gizmoDataCollection.GetTierFromUnlockLevel(this.unlockLevel);
        }
        else
            return -1;
    }

    GizmoDataCollection gizmoDataCollection => SingleMonoBehaviour<DataCollectionManager>.instance?.GizmoData;
    public GizmoAggregateStats GizmoAggregateStats => GetGizmoAggregateStats();
    public GizmoStatsBlockData GizmoStatsBlockData => GetGizmoStatsBlockData();
    public GizmoStatsBlockState GizmoStatsBlockState => GetGizmoStatsBlockState();

    public Dictionary<string, float> AllInventoryGizmoStats => GizmoStatsBlockData.AllInventoryStats;

    /// <summary>
    /// A block without a stat block is NONE, and a legacy block is only OWNED or NONE. Any other
    /// block is HIDDEN below its unlock level and otherwise OWNED or UNLOCKED. The level used here
    /// is ProgressionDataManager.PlayerLevel, not the access level that isUnlocked uses.
    /// </summary>
    private GizmoStatsBlockState GetGizmoStatsBlockState()
    {
        if (HasGizmoStats)
        {
            if (isLegacy)
            {
                return owned ? GizmoStatsBlockState.OWNED : GizmoStatsBlockState.NONE;
            }
            else
            {
                if (!IsUnlocked(ProgressionDataManager.PlayerLevel))
                {
                    return GizmoStatsBlockState.HIDDEN;
                }
                else
                {
                    return owned ? GizmoStatsBlockState.OWNED : GizmoStatsBlockState.UNLOCKED;
                }
            }
        }
        else
        {
            return GizmoStatsBlockState.NONE;
        }
    }

    /// <summary>
    /// Created on the first read and kept for the life of this instance.
    /// </summary>
    private GizmoAggregateStats GetGizmoAggregateStats()
    {
        if (gizmoAggregateStats == null)
        {
            gizmoAggregateStats = new GizmoAggregateStats(voxelType);
        }
        return gizmoAggregateStats;
    }

    private GizmoStatsBlockData GetGizmoStatsBlockData()
    {
        return GizmoStatsBlockData.GetStatsFromVoxelType(voxelType);
    }

    /// <summary>
    /// Returns -1 as a marker when the block has no stat block or no stats data is found for its
    /// voxel type.
    /// </summary>
    public float GetGizmoStat(GizmoStatType gizmoStatType)
    {
        if (HasGizmoStats)
        {
            if (GizmoStatsBlockData == null)
            {
                return -1f;
            }
            return GizmoStatsBlockData[gizmoStatType];
        }
        return -1f;
    }

    /// <summary>
    /// Each price string is a rich-text sprite tag that names the currency key, followed by the
    /// amount.
    /// </summary>
    private string GetCreditsPriceText(int price)
    {
        return $"<sprite name=\"{MarketplaceController.Credits.key}\" tint=1> {price}";
    }

    private string GetCrystalPriceText(int price)
    {
        return $"<sprite name=\"{MarketplaceController.Crystals.key}\" tint=1> {price}";
    }

    public string GetCrystalPriceForButtons(int price)
    {
        var currencyData = MarketplaceController.Crystals;
        return $"<sprite name=\"{currencyData.key}\" tint=1> {price}";
    }

    /// <summary>
    /// The group and subgroup stay null until SetGroup or SetSubGroup is called, and Category is
    /// null while Group is null.
    /// </summary>
    BuildPaletteSubGroup subGroup;
    public void SetSubGroup(BuildPaletteSubGroup _subGroup)
    {
        subGroup = _subGroup;
    }
    public BuildPaletteSubGroup SubGroup => subGroup;

    BuildPaletteGroup group;
    public void SetGroup(BuildPaletteGroup _group)
    {
        group = _group;
    }
    public BuildPaletteGroup Group => group;

    public BuildPaletteCategory Category =>
        Group == null ? null :
        Group.PaletteCategory;

    public bool IsGizmoBlock => quantity >= 0;

    /// <summary>
    /// False when the DataCollectionManager singleton is missing, so the members that check it fall
    /// back to -1 or NONE.
    /// </summary>
    public bool HasGizmoStats => SingleMonoBehaviour<DataCollectionManager>.instance && SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData.HasStatblock(voxelType);

    /// <summary>
    /// Call this before quantities change so that the next UpdateGizmoBlocksPrefs compares against
    /// this snapshot.
    /// </summary>
    public static void StoreOldGizmoBlocksCache()
    {
        oldGizmoBlocksQuantities = VoxelMetadataCollection.GetGizmoBlocksQuantities();
    }

    /// <summary>
    /// Null until the first UpdateGizmoBlocksPrefs call, which uses the null to load the saved
    /// counts only once.
    /// </summary>
    static Dictionary<VoxelType, int> previousGizmoBlocksCount = null;

    static Dictionary<VoxelType, int> oldGizmoBlocksQuantities = null;

    /// <summary>
    /// Refreshes the inventory caches first. On the first call it seeds the old snapshot from the
    /// counts saved for this player; on later calls it saves the old snapshot instead. A block
    /// found in both the current and old counts gets IsNewAlert set when its quantity rose and its
    /// stats are absent, UNLOCKED or OWNED; any other outcome clears the flag. For example, old 2
    /// and current 5 with stats UNLOCKED sets the alert, while old 5 and current 5 clears it.
    /// Blocks missing from the old counts are left untouched.
    /// </summary>
    public static void UpdateGizmoBlocksPrefs()
    {
        InventoryManager.GizmoBlocksCache = VoxelMetadataCollection.GetAvailableGizmoItems();
        InventoryManager.GizmoStatsBlocksCache = VoxelMetadataCollection.GetAvailableGizmoStatsItems();
        Dictionary<VoxelType, int> gizmoBlocksQuantities = VoxelMetadataCollection.GetGizmoBlocksQuantities();
        if (previousGizmoBlocksCount == null)
        {
            previousGizmoBlocksCount = PlayerPrefsX.GetDictionary<VoxelType, int>("prevGizmoBlocksCount" + LoginManager.player.ugid, null);
            oldGizmoBlocksQuantities = previousGizmoBlocksCount.ToDictionary(t => t.Key, t => t.Value);
        }
        else
        {
            SavePreviousGizmoBlocksCount(oldGizmoBlocksQuantities);
        }

        gizmoBlocksQuantities.ForEach(i =>
        {
            if (oldGizmoBlocksQuantities.ContainsKey(i.Key))
            {
                var previousQuantityOfBlock = oldGizmoBlocksQuantities[i.Key];
                var currentQuantityOfBlock = i.Value;
                VoxelMetadata meta = VoxelMetadataCollection.GetItem(i.Key);
                if (meta != null)
                {
                    var hasUnlockedStatsMatrix = meta.GizmoStatsBlockState.IsEqualToOneOfThese(GizmoStatsBlockState.UNLOCKED, GizmoStatsBlockState.OWNED);
                    // A rise on a block whose stats are HIDDEN falls to the else branch, so its
                    // alert is cleared.
                    if (currentQuantityOfBlock > previousQuantityOfBlock && (meta.HasGizmoStats == false || hasUnlockedStatsMatrix))
                    {
                        if (currentQuantityOfBlock != 0)
                        {
                            meta.IsNewAlert = true;
                        }
                    }
                    else
                    {
                        meta.IsNewAlert = false;
                    }
                }
            }
        });
    }

    public static void SaveGizmoBlocksPrefs()
    {
        Dictionary<VoxelType, int> gizmoBlocksQuantities = VoxelMetadataCollection.GetGizmoBlocksQuantities();
        SavePreviousGizmoBlocksCount(gizmoBlocksQuantities);
    }

    /// <summary>
    /// The PlayerPrefs key includes the player's ugid, so each player keeps separate counts;
    /// PlayerPrefs.Save writes them out at once.
    /// </summary>
    private static void SavePreviousGizmoBlocksCount(Dictionary<VoxelType, int> gizmoBlocksQuantities)
    {
        PlayerPrefsX.SetDictionary<VoxelType, int>("prevGizmoBlocksCount" + LoginManager.player.ugid, gizmoBlocksQuantities);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A sort value of zero or below becomes 999, so those blocks order after the ones with an
    /// explicit sort value.
    /// </summary>
    public float SortForSorting =>
        sort > 0 ? sort : 999;

    /// <summary>
    /// Null when SkuData has no entry for this friendlyId.
    /// </summary>
    public SkuData VoxelSkuData
    {
        get
        {
            if (SkuData.BlockIdToSku.ContainsKey(friendlyId) == false)
            {
                return null;
            }
            return SkuData.BlockIdToSku[friendlyId];
        }
    }

    /// <summary>
    /// A block is purchasable only when it is not owned and has a SKU; a missing friendlyId logs an
    /// error and returns false.
    /// </summary>
    public bool IsPurchasable
    {
        get
        {
            var hasBeenPurchased = owned;
            if (friendlyId == null)
            {
                Debug.LogError("Voxel Metadata <" + label + "> doesn't have a friendlyId!");
                return false;
            }
            var canBePurchased = SkuData.BlockIdToSku.ContainsKey(friendlyId);
            return !hasBeenPurchased && canBePurchased;
        }
    }

    /// <summary>
    /// Marked NonSerialized, so the alert is not kept in the asset and starts as false on each
    /// load.
    /// </summary>
    [NonSerialized]
    [HideInInspector] public bool IsNewAlert = false;

    /// <summary>
    /// Uses the player access level from LoginManager; through IsUnlocked, admins and builders
    /// always count as unlocked.
    /// </summary>
    public bool isUnlocked => this.IsUnlocked(LoginManager.GetPlayerAccessLevel());

    public void SetLabel(string lbl) { m_label = lbl; }
    public void SetDescription(string desc) { m_description = desc; }

    /// <summary>
    /// An unlocked block sorts as 0 and a locked one sorts by its unlock level; an unowned block
    /// sorts after owned ones through OwnedStatusForSorting.
    /// </summary>
    public int UnlockLevelForSorting => !isUnlocked ? this.unlockLevel : 0;
    public int OwnedStatusForSorting => !owned ? 1 : 0;
    public int PriceForSorting => VoxelSkuData == null ? 0 : VoxelSkuData.BasePrice;

    public static VoxelMetadata GetMeta(VoxelType _type)
    {
        return all[(int)_type];
    }

    /// <summary>
    /// A second asset with the same voxelType logs an error but still replaces the earlier one, so
    /// the last asset registered wins.
    /// </summary>
    public override void RegisterSelf()
    {
        if (all[(int)voxelType] != null)
        {
            Debug.LogError($"VoxelMetaData {name} is duplicate {voxelType}:{m_label}:{all[(int)voxelType].label}");
        }
        all[(int)voxelType] = this;
    }

    [HideInInspector] public float sort;
    public const short currentVersion = 2;
    public short version;

    [HideInInspector] public bool owned;
    internal Material material;
    internal MeshCache meshCache;

    /// <summary>
    /// During VR simulation the fixed default rotation is used, and otherwise BuildToolRotation.
    /// The placeholder is then rescaled and placed at BuildToolPositionOffset shifted by -0.15 on
    /// local z. Both the block and this metadata are then handed to the item.
    /// </summary>
    public override GameObject Create(BuildToolItem item)
    {
        var defaultRotation = Quaternion.Euler(VoxelMetadata.defaultRotation.x, VoxelMetadata.defaultRotation.y, VoxelMetadata.defaultRotation.z);
        if (!SingleMonoBehaviour<UIManager>.instance.simulateVR)
            defaultRotation = Quaternion.Euler(BuildToolRotation.x, BuildToolRotation.y, BuildToolRotation.z);
        var go = UGen.CreateMenuPlaceholder(voxelType, item.components.block.transform, 5, buildToolScale, defaultRotation);
        go.transform.localScale = buildToolScale._xxx();
        go.transform.localPosition = new Vector3(BuildToolPositionOffset.x, BuildToolPositionOffset.y, BuildToolPositionOffset.z - 0.15f);
        item.SetBlock(go);
        item.SetVoxelMetadata(this);
        return go;
    }

    /// <summary>
    /// Always uses BuildToolRotation and the offset unchanged. For king-of-the-hill and team-marker
    /// blocks, the FX_Beacon child is switched off in the palette preview when it is found.
    /// </summary>
    public override GameObject Create(BuildPaletteItem item)
    {
        var defaultRotation = Quaternion.Euler(BuildToolRotation.x, BuildToolRotation.y, BuildToolRotation.z);
        var go = UGen.CreateMenuPlaceholder(voxelType, item.BlockParent, 5, buildToolScale, defaultRotation);
        go.transform.localScale = buildToolScale._xxx();
        go.transform.localPosition = new Vector3(BuildToolPositionOffset.x, BuildToolPositionOffset.y, BuildToolPositionOffset.z);
        item.SetBlock(go);
        item.SetVoxelMetadata(this);
        switch (voxelType)
        {
            case VoxelType.kingOfTheHill:
            case VoxelType.teamMarker:
                Transform beacon = go.transform.FindDeepChild("FX_Beacon");
                if (beacon != null)
                {
                    beacon.gameObject.SetActive(false);
                }
                break;
        }
        return go;
    }

    /// <summary>
    /// With the default unlockLevel of 21, a level-20 player is locked out unless they are an admin
    /// or builder.
    /// </summary>
    public override bool IsUnlocked(int playerLevel)
    {
        return unlockLevel <= playerLevel || LoginManager.isAdmin || LoginManager.isBuilder;
    }

    internal bool canStaticallyMerge => dynamics == VoxelDynamics.static_ && isIndestructible;
    internal bool CanMergePhysics()
    {
        return canStaticallyMerge && canMergePhysics;
    }
    internal bool IsUnderMaxQty(int qty)
    {
        // -1 and lower equals infinite quantity
        if (maxQty < 0) return true;
        // The cap is exclusive: with maxQty 3, a qty of 2 passes and a qty of 3 fails.
        return qty < maxQty;
    }
    /// <summary>
    /// The limit applies only while SaveLoadManager.isLevelGizmo is set; then quantity must exceed
    /// newCount, so a quantity of 4 allows a newCount of 3 but not 4.
    /// </summary>
    internal bool IsUnderQty(int newCount)
    {
        // -1 and lower equals infinite available count.
        if (!SaveLoadManager.isLevelGizmo || quantity < 0)
            return true;

        return quantity > newCount;
    }
    internal bool isKinematic => dynamics == VoxelDynamics.kinematic;
}
