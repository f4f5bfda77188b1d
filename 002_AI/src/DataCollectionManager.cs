/*
 * A scene singleton that holds references to the game's data collection assets, so other code
 * reaches them through one shared instance. Each collection is set in the Unity inspector on a
 * private serialized field. It is exposed through a read-only property that returns the stored
 * reference as is. No property loads, copies or validates anything, so callers get whatever
 * reference the scene or prefab assigned.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class DataCollectionManager : SingleMonoBehaviour<DataCollectionManager> {
    /// <summary>
    /// Every field starts as default, which is null for these reference types. A getter therefore
    /// returns null until the field is assigned in the inspector, and callers that dereference the
    /// result depend on that assignment.
    /// </summary>
    [SerializeField]
    OutpostDataCollection outpostDataCollection = default;

    public OutpostDataCollection OutpostData {
        get { return outpostDataCollection; }
    }

    [SerializeField]
    EmojiDataCollection emojiDataCollection = default;

    public EmojiDataCollection EmojiData {
        get { return emojiDataCollection; }
    }

    [SerializeField]
    GameModeDataCollection gameModeDataCollection = default;

    public GameModeDataCollection GameModeData {
        get { return gameModeDataCollection; }
    }

    [SerializeField]
    TokenDataCollection tokenDataCollection = default;
    public TokenDataCollection TokenData {
        get { return tokenDataCollection; }
    }

    [SerializeField]
    TrophyDataCollection trophyDataCollection = default;
    public TrophyDataCollection TrophyData {
        get { return trophyDataCollection; }
    }

    [SerializeField]
    GadgetItemDataCollection gadgetItemDataCollection = default;
    public GadgetItemDataCollection GadgetItemData {
        get { return gadgetItemDataCollection; }
    }

    [SerializeField]
    GizmoDataCollection gizmoDataCollection = default;
    public GizmoDataCollection GizmoData {
        get { return gizmoDataCollection; }
    }

    [SerializeField]
    InventorySlotDataCollection inventorySlotDataCollection = default;
    public InventorySlotDataCollection InventorySlotData {
        get { return inventorySlotDataCollection; }
    }

    [SerializeField]
    InventorySlotColorDataCollection inventorySlotColorDataCollection = default;
    public InventorySlotColorDataCollection InventorySlotColorData {
        get { return inventorySlotColorDataCollection; }
    }

    [SerializeField]
    InventoryCurrencyDataCollection inventoryCurrencyDataCollection = default;
    public InventoryCurrencyDataCollection InventoryCurrencyData {
        get { return inventoryCurrencyDataCollection; }
    }

    [SerializeField]
    TxtAssetDataCollection textAssetDataCollection = default;
    /// <summary>
    /// The backing field is named textAssetDataCollection but holds a TxtAssetDataCollection; the
    /// property exposes it under the name TextAssetData.
    /// </summary>
    public TxtAssetDataCollection TextAssetData { get { return textAssetDataCollection; } }

    /// <summary>
    /// The Odin AssetsOnly attribute limits what the inspector accepts to project assets, so a
    /// scene object cannot be dropped into this field.
    /// </summary>
    [SerializeField]
    [AssetsOnly]
    ScreenshotSettingsDataCollection screenshotSettingsDataCollection = default;

    public ScreenshotSettingsDataCollection ScreenshotSettings {
        get { return screenshotSettingsDataCollection; }
    }

    [SerializeField]
    RoleplaySetDataCollection roleplaySetDataCollection = default;
    public RoleplaySetDataCollection RoleplaySetData { get { return roleplaySetDataCollection; } }

    [SerializeField]
    AvatarItemDataCollection avatarItemCollection = default;

    public AvatarItemDataCollection AvatarItemData {
        get { return avatarItemCollection; }
    }

    [SerializeField]
    AvatarItemLookupCollection avatarLookupCollection = default;

    public AvatarItemLookupCollection AvatarLookuData {
        get { return avatarLookupCollection; }
    }

    [SerializeField]
    VoxelMetadataCollection voxelMetadataCollection = default;

    public VoxelMetadataCollection VoxelMetadata {
        get { return voxelMetadataCollection; }
    }

    [SerializeField]
    GlobalConstsCollection globalConstsCollection = default;

    public GlobalConstsCollection GlobalConsts {
        get { return globalConstsCollection; }
    }

}
