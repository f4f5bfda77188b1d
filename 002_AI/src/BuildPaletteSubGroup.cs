/*
 * Drives one sub-group entry of the build palette: it shows name, cost, remaining quantity, lock
 * state and a buy button, and turns toggle selection into block selection. Init must run before
 * selection or the unlock display, since both use the parent group it stores, and it seeds
 * currentMetadata from the item on this object. On selection, SetBlock either feeds the item to
 * the replace flow or builds a preview, records the sub-group index and, if the block is owned,
 * sets the paint prefab and build state. Ownership, unlock and purchase checks combine the
 * player's level, login roles and the SKU table.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using static ConstructionManager;
public class BuildPaletteSubGroup : MonoBehaviour {
    
    [SerializeField] TextMeshProUGUI blockGroupName;
    [SerializeField] TextMeshProUGUI blockGroupCost;
    [SerializeField] TextMeshProUGUI blockGroupQty;
    [SerializeField] TextMeshProUGUI blockGroupDurability;
    /// <summary>
    /// Starts at -1 until SetIndex runs; SetBlock reports it to the controller as the current
    /// sub-group index.
    /// </summary>
    int orderIndex = -1;

    [SerializeField] GameObject buyButton;
    [SerializeField] Graphic buyButtonBackground;
    [SerializeField] TextMeshProUGUI buyButtonText;

    [SerializeField] GameObject lockOverlay;
    [SerializeField] GameObject unlockLevelDisplay;
    [SerializeField] TextMeshProUGUI unlockLevelLabel;

    [SerializeField] Toggle subGroupToggle;
    private BuildPaletteGroup paletteGroup;
    private const bool useMarketInfo = true;

    /// <summary>
    /// The visited key for a block is this prefix followed by its FriendlyId, and it is used for
    /// every new-alert state read and write here.
    /// </summary>
    public static string blockSubGroupPrefix = "blockSubGroupKey";

    public BuildPaletteItem PaletteItem => GetComponent<BuildPaletteItem>();
    public string Name => blockGroupName.text;
    public Toggle Toggle => subGroupToggle;
    public BuildPaletteItem GroupItem => GetComponent<BuildPaletteItem>();
    public BuildPaletteCategory PaletteCategory => paletteCategory;
    public BuildToolItemMetadata GroupMeta => groupMeta;
    public int OrderIndex => orderIndex;
    
    VoxelMetadata currentMetadata;
    BuildPaletteCategory paletteCategory;
    BuildToolItemMetadata groupMeta;
    BlockGroup groupInfo;
    GameObject previewBlock;

    Action onSelect;
    int groupItemIndex;
    bool toggleState;

    NewAlertElement newAlert => GetComponent<NewAlertElement>();

    /// <summary>
    /// Unlocked once the player's level reaches the item's unlockLevel, or for admin or builder
    /// logins; for example, level 5 against unlockLevel 7 stays locked.
    /// </summary>
    bool IsUnlocked => ProgressionDataManager.PlayerLevel >= GroupItem.VoxelMetaData.unlockLevel
                        || LoginManager.isAdmin
                        || LoginManager.isBuilder;
    GizmoDataCollection gizmoDataCollection => DataCollectionManager.instance.GizmoData;
    public bool IsPurchasable => currentMetadata.IsPurchasable && !LoginManager.isBuilder;
    /// <summary>
    /// A block with no SKU entry counts as owned, as does any block for a builder login.
    /// </summary>
    public bool IsOwned => currentMetadata.owned 
                            || !(SkuData.BlockIdToSku.ContainsKey(currentMetadata.FriendlyId)) 
                            || LoginManager.isBuilder;
    public bool HasGizmoStats => gizmoDataCollection.HasStatblock(currentMetadata.voxelType);

    public bool HasBeenVisited { 
                               get {
                                   string visited_key = blockSubGroupPrefix + currentMetadata.FriendlyId;
                                   return newAlert.GetState(visited_key) == NewAlertState.Visited;
                               } 
                           }
    /// <summary>
    /// Stops with an error when the block has no SKU; otherwise it marks the block visited before
    /// asking the marketplace to start the purchase.
    /// </summary>
    public void UE_OpenPurchaseConfirm() {
        var friendlyId = currentMetadata.FriendlyId;

        if (!SkuData.BlockIdToSku.ContainsKey(friendlyId)) {
            Debug.LogError($"No Skudata for block with friendly id <{friendlyId}> !");
            return;
        }

        newAlert.SetState(blockSubGroupPrefix + currentMetadata.FriendlyId, NewAlertState.Visited);
        SingleMonoBehaviour<MarketplaceController>.instance.ExpressPurchaseIntent(SkuData.BlockIdToSku[friendlyId]);
    }

    public void UE_ShowUnlockLevel(bool show) {

        paletteGroup.RefreshGroupItems();

        unlockLevelDisplay.SetActive(show);
        // While the level display is shown, the lock overlay is hidden even if the block is still
        // locked.
        lockOverlay.SetActive(!IsUnlocked && !show);

    }


    public void SetName(string _name) {
        blockGroupName.SetText(_name);
    }

    public void SetCost(int _costText) {
        blockGroupCost.SetText($"{_costText.ToString()} build points");

    }

    public void SetQuantity(VoxelMetadata _meta) {
        // A negative maxQty hides the label; otherwise it shows maxQty minus the placed count from
        // GetVoxelCount, so 10 minus 3 reads "7 owned".
        if (_meta.maxQty < 0) {
            blockGroupQty.gameObject.SetActive(false);
        } else {
            blockGroupQty.gameObject.SetActive(true);

            var qty = _meta.maxQty - GetVoxelCount(_meta.voxelType);

            blockGroupQty.SetText($"{qty} owned");

        }

    }

    public void SetCategory(BuildPaletteCategory _paletteCategory) {
        paletteCategory = _paletteCategory;
    }

    public void SetToggleGroup(ToggleGroup _toggleGroup) {
        Toggle.group = _toggleGroup;
    }
    public void SetIndex(int _index) {
        orderIndex = _index;
    }

    /// <summary>
    /// The stored callback acts only while the palette is open: it selects the item here and in the
    /// parent group, then reports the index set by SetMemory.
    /// </summary>
    public void SetOnSelect(Action<BuildPaletteItem> _onSelect, Action<int> _setMemory) {
        onSelect = () => {
            if (SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen) {
                SetBlock(PaletteItem);
                paletteGroup.SetBlock(PaletteItem);
                _setMemory(groupItemIndex);
            }
        };

        // Two listeners are added after clearing: one runs the stored selection and the visited
        // marking, and the other goes through ShowGroup, so turning the toggle on reaches SetBlock
        // through both.
        Toggle.onValueChanged.RemoveAllListeners();
        Toggle.onValueChanged.AddListener((a) => ToggleValueChanged(Toggle));
        Toggle.onValueChanged.AddListener((a) => ShowGroup(a));
        
    }
    public void SetMemory(int _index) {
        groupItemIndex = _index;
    }


    /// <summary>
    /// Does nothing while the palette is closed, so a toggle change made while it is hidden leaves
    /// the selection alone.
    /// </summary>
    public void SetBlock() {
        if (!SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen) {
            return;
        }

        SetBlock(GroupItem);
    }

    public void SetBlock(BuildPaletteItem _item) {
        // In the replace phase, the item only becomes the replacement voxel and the confirm
        // panel's after preview; no preview, index or paint state is set here.
        if (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace) {
            SingleMonoBehaviour<BuildPaletteController>.instance.SetReplaceInfo(_item.VoxelMetaData);
            SingleMonoBehaviour<BuildSelectionConfirm>.instance.SetAfterBlock(_item.VoxelMetaData);
            SingleMonoBehaviour<SelectionStateManager>.instance.replaceVoxel = _item.VoxelMetaData.voxelType;
            SingleMonoBehaviour<BuildSelectionConfirm>.instance.Refresh();
            return;
        }

        currentMetadata = _item.VoxelMetaData;
        // The previous preview is destroyed at once, before the new one is created under this
        // entry.
        if (previewBlock != null) {
            DestroyImmediate(previewBlock);
        }

        previewBlock = _item.VoxelMetaData.Create(GroupItem);

        SingleMonoBehaviour<BuildPaletteController>.instance.SetCurrentSubGroupIndex(orderIndex);

        // An unowned block still gets a preview and an index, but it doesn't become the paint
        // prefab or switch the build state.
        if (IsOwned) {
            SingleMonoBehaviour<BuildPaletteController>.instance.SetBlockPreview(currentMetadata);
            SelectConstructionPrefab(_item.VoxelMetaData.voxelType);
            SingleMonoBehaviour<MobileConstructionController>.instance.SetBuildState(BuildState.Paint);

        }


        RefreshTabState();
    }

    public void RefreshGroupInfo() {

        // Skips the refresh while there is no metadata yet.
        if (currentMetadata == null) { return; }
        UpdateBuyButton();
        UpdateLockIcon();
    }

    public void UpdateLockIcon() {
        lockOverlay.SetActive(!IsUnlocked);
        unlockLevelDisplay.SetActive(false);

    }

    
    public void UpdateNewIcon() {
        string visited_key = blockSubGroupPrefix + currentMetadata.FriendlyId;
        int playerLevel = ProgressionDataManager.PlayerLevel;

        // A block is marked new only if it hasn't been visited, the player is above level 1, the
        // block needs a level above 1 and the player has reached it; player level 4 with
        // unlockLevel 3 qualifies, while unlockLevel 1 does not.
        if (newAlert.GetState(visited_key) != NewAlertState.Visited
            && playerLevel > 1
            && GroupItem.VoxelMetaData.unlockLevel > 1
            && playerLevel >= GroupItem.VoxelMetaData.unlockLevel
        ) {
            newAlert.SetState(visited_key, NewAlertState.New);
        }
        newAlert.ShowIfNew( visited_key );

    }
    public bool HasNew() {
        string visited_key = blockSubGroupPrefix + currentMetadata.FriendlyId;
        return newAlert.GetState(visited_key) == NewAlertState.New;
    }
    
    public void UpdateBuyButton() {
        // The button shows only for unlocked, purchasable blocks whose SKU has a currency; a
        // missing SKU entry logs an error and leaves the button as it was.
        if (IsUnlocked && IsPurchasable) {

            if (!SkuData.BlockIdToSku.ContainsKey(currentMetadata.FriendlyId)) {
                Debug.LogError($"No SKU data for FriendlyId <{currentMetadata.FriendlyId}> !!");
                return;
            }

            SkuData sku = SkuData.BlockIdToSku[currentMetadata.FriendlyId];

            if (sku.Currency == null) {
                buyButton.SetActive(false);
                return;
            }

            buyButtonBackground.color = sku.Currency.color;
            buyButtonText.color = sku.Currency.textColor;
            buyButtonText.text = sku.PriceText;

            buyButton.SetActive(true);
        } else {
            buyButton.SetActive(false);
        }
    }

    public void RefreshTabState() {
        SingleMonoBehaviour<BuildPaletteController>.instance.UpdateTabState();
    }

    public void Init(BuildPaletteGroup _paletteGroup) {
        paletteGroup = _paletteGroup;
        groupInfo = _paletteGroup.GroupInfo;
        currentMetadata = GroupItem.VoxelMetaData;
        unlockLevelLabel.SetText(currentMetadata.unlockLevel.ToString());
    }

    public void SetToggle(bool isOn) => Toggle.isOn = isOn; 

    /// <summary>
    /// Turning on reselects the block through SetBlock, which only acts while the palette is open.
    /// </summary>
    public void ShowGroup(bool isOn) {
        if(isOn) {
            AnalyticsEvents();
            SetBlock();
        }
    }

    void ToggleValueChanged(Toggle change) {

        // Turning off hides the unlock-level display and resets the lock overlay through
        // UE_ShowUnlockLevel(false).
        if (change.isOn) {  
            onSelect();
            newAlert.SetState(blockSubGroupPrefix + currentMetadata.FriendlyId, NewAlertState.Visited);
            AnalyticsEvents();
        } else {

            UE_ShowUnlockLevel(false);
        }

    }



    void AnalyticsEvents() {
        if(groupInfo.HasSingleVariant) {  }
    }

}
