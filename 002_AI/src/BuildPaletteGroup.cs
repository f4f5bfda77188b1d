/*
 * Drives one block group entry in the build palette. It shows the group's name, cost, quantity,
 * unlock level, buy button, pip progress, lock overlay and new-alert icon, and it owns the
 * BuildPaletteSubGroup variant rows that it instantiates. Setup runs InitVariants, which sets
 * groupInfo and builds one row per variant. Init then wires the toggle and picks the first
 * eligible metadata as current; Init reads groupInfo, so it must come after InitVariants or
 * AddGroupInfo. Turning the toggle on runs ShowGroup, which expands the rows, selects a variant
 * through GetCurrentPaletteItem and SetBlock, and pushes stats and unlock info to the palette
 * controller. The static CurrentGroup holds whichever group last ran SetBlock or Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvviNex;
using EvviNex.TRoutines;

public class BuildPaletteGroup : MonoBehaviour
{
    /// <summary>
    /// Variant rows for this group. InitVariants replaces the list, and ShowPaletteItems treats
    /// fewer than two rows as nothing to expand.
    /// </summary>
    List<BuildPaletteSubGroup> groupItems = new List<BuildPaletteSubGroup>();
    /// <summary>
    /// Stays -1 until SetIndex is called. SetBlock passes it to the controller as the current group
    /// index.
    /// </summary>
    int orderIndex = -1;

    public string Name
    {
        get
        {
            // Reads the label text, which Init sets to groupInfo.label, so the name is only
            // meaningful after Init.
            return blockGroupName.text;
        }
    }

    #region public ui refs

    public Toggle Toggle {
        get {
            return groupToggle;
        }
    } // this now returns sub group toggle

    public ToggleGroup ToggleGroup {
        get {
            // Looked up on each access. InitVariants hands this same group to every row, so only
            // one variant row can be on at a time.
            return GetComponent<ToggleGroup>();
        }
    }

    public BuildPaletteItem GroupItem {
        get {
            return GetComponent<BuildPaletteItem>();
        }
    }   // reference to the paletteitem on the main gameobject

    public BlockGroup GroupInfo {
        get
        {
            return groupInfo;
        }
    }
    public VoxelMetadata VoxelMetaData
    {
        get
        {
            // Logs an error but still returns null when no metadata is set yet, that is, before
            // Init or SetBlock.
            if (currentMetadata == null)
            {
                Debug.LogError("BuildPaletteGroup metadata is null! <" + name + ">");
            }

            return currentMetadata;
        }
    }

    public bool ToggleIsActige
    {
        get
        {
            return toggleIsActive;
        }
    }

    public List<BuildPaletteSubGroup> PaletteItems {
        get {
            return groupItems;
        }
    }
    public BuildPaletteCategory PaletteCategory
    {
        get {
            return paletteCategory;
        }
    }

    public BuildToolItemMetadata GroupMeta
    {
        get {
            return groupMeta;
        }
    }

    public int OrderIndex
    {
        get
        {
            return orderIndex;
        }
    }
    // set from controller on intialization

    #endregion

    // NEW ALERT ICON
    // Group is New = single with item in new state
    // or any of the items inside is in the new state
    NewAlertElement newAlert { get { return GetComponent<NewAlertElement>(); } }


    [SerializeField] BuildPaletteSubGroup groupItemPrefab;

    // should be moved into the get info
    [SerializeField] TextMeshProUGUI blockGroupName;
    [SerializeField] TextMeshProUGUI blockGroupCost;
    [SerializeField] TextMeshProUGUI blockGroupQty;

    [SerializeField] TextMeshProUGUI blockGroupDurability;

    [SerializeField] GameObject buyButton;
    [SerializeField] Graphic buyButtonBackground;
    [SerializeField] TextMeshProUGUI buyButtonText;

    [SerializeField] BuildPaletteGroupPipProgress pipProgress;

    [SerializeField] GameObject lockedIcon;
    [SerializeField] GameObject blockOptionsIcon;

    [SerializeField] GameObject lockOverlay;
    [SerializeField] GameObject unlockLevelDisplay;
    [SerializeField] TextMeshProUGUI unlockLevelLabel;

    [SerializeField] Toggle groupToggle;

    // we want to store this at all times
    public static BuildPaletteGroup CurrentGroup;
    static BuildPaletteGroup previousGroup;

    BlockGroup groupInfo;
    VoxelMetadata currentMetadata;

    Vector2 closedSize = Vector2.zero;
    Vector2 openSize = Vector2.zero;


    const bool useMarketInfo = true;

    bool toggleIsActive = false;
    BuildPaletteCategory paletteCategory;
    BuildToolItemMetadata groupMeta;

    [SerializeField] EvviNex.TRoutines.Curve showCurve;
    [SerializeField] EvviNex.TRoutines.Curve hideCurve;

    public static BuildToolItemMetadata currentBuildTooItemMetaData;
    GameObject previewBlock;

    int localQty = -1;

    bool canUseToggle = true;

    private bool toggleState;
    public bool IsUnlocked
    {
        get
        {
            // Reads IsOwned, which dereferences currentMetadata, so this needs Init or SetBlock to
            // have run. Admin or builder logins always count as unlocked.
            return IsOwned || groupInfo.IsUnlocked || (LoginManager.isAdmin || LoginManager.isBuilder);
        }
    }

    public bool UsesPipsToUnlock
    {
        get
        {
            // Pips apply only when metadata exists and cards_required is positive. For example, 2
            // cards of 5 required means UsesPipsToUnlock and HasPipsLeft are both true.
            return VoxelMetaData && VoxelMetaData.cards_required > 0;
        }
    }
    public bool HasPipsLeft
    {
        get
        {
            return UsesPipsToUnlock && VoxelMetaData.cards < VoxelMetaData.cards_required;
        }
    }
    public bool IsOwned
    {
        get
        {
            // A block with no SKU entry for its FriendlyId has nothing to buy, so it counts as
            // owned. Builder logins also count as owners.
            return currentMetadata.owned || !SkuData.BlockIdToSku.ContainsKey(currentMetadata.FriendlyId) || (LoginManager.isBuilder);
        }
    }
    public bool IsPurchasable
    {
        get
        {
            // Blocks purchase while pips are still being collected. For example, 4 of 5 cards is
            // not purchasable, while 5 of 5 is, if the group allows it.
            return groupInfo.IsPurchasable && !HasPipsLeft && !LoginManager.isBuilder;
        }
    }
    public bool HasGizmoStats
    {
        get
        {
            return gizmoDataCollection.HasStatblock(currentMetadata.voxelType);
        }
    }

    GizmoDataCollection gizmoDataCollection
    {
        get
        {
            return SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData;
        }
    }


    #region INTERFACE FUNCTIONS

    public bool HasNewChildren()
    {
        // Single-variant groups always report false here; their new state comes from IsNew and the
        // alert key instead.
        if (GroupInfo.HasSingleVariant)
            return false;
        else
        {
            for (int i = 0; i < PaletteItems.Count; i++)
            {
                if (PaletteItems[i].HasNew())
                {
                    return true;
                }
            }
            return false;
        }
    }

    #endregion INTERFACE FUNCTIONS
    #region Unity Events

    public void UE_OpenPurchaseConfirm()
    {
        // The SKU is looked up by the group's metadata FriendlyId. When there is no entry, the
        // method logs and returns before touching the static field.
        string skuID = GroupInfo.Metadata.FriendlyId;
        if (!SkuData.BlockIdToSku.ContainsKey(skuID))
        {
            Debug.LogError("No Skudata for block with friendly id <" + skuID + "> !");
            return;
        }
        // The static field is set before the purchase intent is raised.
        currentBuildTooItemMetaData = GroupInfo.Metadata;
        SingleMonoBehaviour<MarketplaceController>.instance.ExpressPurchaseIntent(SkuData.BlockIdToSku[skuID], MarketplaceController.PurchaseIntentMethod.BuildPaletteGroup);
    }

    public void UE_ShowUnlockLevel(bool show)
    {
        // When showing, the method refreshes this group and the controller info and then opens the
        // group. The overlay is hidden while the unlock level is on screen; otherwise the overlay
        // follows IsUnlocked.
        if (show)
        {
            RefreshGroupInfo();
            SingleMonoBehaviour<BuildPaletteController>.instance.UpdateInfo();
            ShowGroup(true);
        }

        unlockLevelDisplay.SetActive(show);
        lockOverlay.SetActive(!IsUnlocked && !show);
    }

    #endregion Unity Events
    #region Setters
    public void SetName(string _name)
    {
        blockGroupName.SetText(_name);
    }

    public void SetCost(int _costText)
    {
        blockGroupCost.SetText(_costText.ToString() + " build points");
    }

    public void SetUnlockLevel(int _unlockLevel)
    {
        unlockLevelLabel.SetText(_unlockLevel.ToString());
    }

    public void SetQuantity(VoxelMetadata itemMeta)
    {
        if (itemMeta == null)
        {
            blockGroupQty.gameObject.SetActive(false);
            return;
        }
        // Quantity is limited only for gizmo blocks while the palette is in Gizmo mode.
        bool limitedQty = SingleMonoBehaviour<BuildPaletteController>.instance.BuildPaletteType == BuildPaletteController.PaletteType.Gizmo && itemMeta.IsGizmoBlock;

        // The count is hidden for unowned blocks, and for unlimited blocks (maxQty negative)
        // outside the limited gizmo case.
        if (!IsOwned || (!limitedQty && itemMeta.maxQty < 0))
        // owned and either it's not a gizmo controller or it has a set qty
        // returned unlimited
        {
            blockGroupQty.gameObject.SetActive(false);
            return;
        }
        blockGroupQty.gameObject.SetActive(true);

        // we don't want it to be negative X -3
        int currentProgress = ConstructionManager.GetVoxelCount(itemMeta.voxelType);
        int localProgress = ConstructionManager.GetUnsavedVoxelCount(itemMeta.voxelType);

        // Normal blocks use maxQty minus placed voxels: maxQty 10 with 3 placed gives 7. Limited
        // gizmos use quantity minus unsaved voxels: 5 with 2 unsaved gives 3.
        int diff = itemMeta.maxQty - currentProgress;
        if (limitedQty)
        {
            diff = itemMeta.quantity - localProgress;
        }
        // Stored before UpdateLockIcon because that method hides the lock overlay whenever
        // localQty is positive.
        localQty = diff;
        UpdateLockIcon();

        // Negative remainders display as zero, so a diff of -3 shows "x0".
        blockGroupQty.SetText(string.Format("x{0}", Math.Max(diff, 0)));
    }

    public void SetCategory(BuildPaletteCategory _paletteCategory)
    {
        paletteCategory = _paletteCategory;
    }

    public void SetToggleGroup(ToggleGroup _toggleGroup)
    {
        Toggle.group = _toggleGroup;
    }

    public void SetIndex(int _index)
    {
        orderIndex = _index;
    }

    #endregion Setters

    public void UpdateLockIcon()
    {
        // A positive remaining quantity overrides the lock. localQty starts at -1, so nothing
        // overrides until SetQuantity computes a value.
        lockOverlay.SetActive(!IsUnlocked);
        if (localQty > 0)
        {
            lockOverlay.SetActive(false);
        }

        unlockLevelDisplay.SetActive(false);
    }

    string blockGroupPrefix
    {
        get
        {
            return BuildPaletteSubGroup.blockSubGroupPrefix;
        }
    }


    public bool IsNew
    {
        get
        {
            // New means unlocked, owned and not yet visited.
            return !HasBeenVisited && IsUnlocked && IsOwned;
        }
    }

    public bool HasBeenVisited
    {
        get
        {
            // Prefix plus FriendlyId is the alert key; NewAlertIsNew, UpdateNewIcon and ShowGroup
            // build the same key.
            string voxelKey = blockGroupPrefix + currentMetadata.FriendlyId;

            // Single-variant groups read their own alert state. Multi-variant groups count as
            // visited once any row has been visited.
            if (GroupInfo.HasSingleVariant)
                return newAlert.GetState(voxelKey) == NewAlertState.Visited;
            else
            {
                for (int i = 0; i < PaletteItems.Count; i++)
                {
                    if (PaletteItems[i].HasBeenVisited)
                        return true;
                }
                return false;
            }
        }
    }

    public bool NewAlertIsNew()
    {
        string voxelKey = blockGroupPrefix + currentMetadata.FriendlyId;
        return newAlert.GetState(voxelKey) == NewAlertState.New;
    }

    public void UpdateNewIcon()
    {
        if (GroupInfo == null)
            return;

        // Multi-variant groups show the icon when any child is new. Single-variant groups mark
        // their key New when IsNew holds and then show it if it is new.
        if (!GroupInfo.HasSingleVariant)
        {
            newAlert.EnableObjectsToToggleOn(HasNewChildren());
        }
        else
        {
            string voxelKey = blockGroupPrefix + currentMetadata.FriendlyId;

            if (IsNew)
            {
                newAlert.SetState(voxelKey, NewAlertState.New);
            }

            newAlert.ShowIfNew(voxelKey);
        }
    }
    public void UpdateBuyButton()
    {
        // Pips show only for unowned blocks that are still collecting cards.
        ShowPips(!IsOwned && UsesPipsToUnlock && HasPipsLeft);

        // The buy button appears only for unlocked, purchasable groups that have an SKU with a
        // currency. Its colours and price text come from that SKU.
        if (IsUnlocked && IsPurchasable)
        {
            if (SkuData.BlockIdToSku.ContainsKey(GroupInfo.Metadata.FriendlyId))
            {
                SkuData skuData = SkuData.BlockIdToSku[GroupInfo.Metadata.FriendlyId];

                if (skuData.Currency == null) { buyButton.SetActive(false); return; }

                buyButtonBackground.color = skuData.Currency.color;
                buyButtonText.color = skuData.Currency.textColor;
                buyButtonText.text = skuData.PriceText;
                buyButton.SetActive(true);

                // Have to do this after the text is set or we see the text on init seconds before the skuData is ready
                // then the text disappears and becomes interactable
                buyButton.GetComponent<Button>().interactable = false;
                buyButton.GetComponent<Button>().enabled = false;
                buyButton.GetComponent<NonDrawingGraphic>().enabled = false;
            }
            else
            {
                buyButton.SetActive(false);
            }
        }
        else
        {
            buyButton.SetActive(false);
        }
    }

    public void ShowPips(bool state)
    {
        // The pip count is set from TotalPipsRequired and then filled to CurrentPipsObtained.
        pipProgress.gameObject.SetActive(state);

        if (state)
        {
            pipProgress.InitPips(VoxelMetaData.TotalPipsRequired);
            pipProgress.UpdatePipProgress(VoxelMetaData.CurrentPipsObtained);
        }

    }

    public void SetBlock()
    {
        SetBlock(GroupItem);
    }

    public void SetBlock(BuildPaletteItem _item)
    {
        // CurrentGroup is set in both branches. In the replace phase, only the item's metadata is
        // forwarded to the replace flow, and currentMetadata stays unchanged.
        CurrentGroup = this;

        if (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace)
        {
            SingleMonoBehaviour<BuildPaletteController>.instance.SetReplaceInfo(_item.VoxelMetaData);
            SingleMonoBehaviour<BuildSelectionConfirm>.instance.SetAfterBlock(_item.VoxelMetaData);
            SingleMonoBehaviour<SelectionStateManager>.instance.replaceVoxel = _item.VoxelMetaData.voxelType;
            SingleMonoBehaviour<BuildSelectionConfirm>.instance.Refresh();
        }
        else
        {
            // The preview is built from this group's own palette item, not from _item. The
            // sub-group index resets to -1.
            currentMetadata = _item.VoxelMetaData;
            CreatePreview(GroupItem); 
            SingleMonoBehaviour<BuildPaletteController>.instance.SetCurrentGroupIndex(orderIndex);
            SingleMonoBehaviour<BuildPaletteController>.instance.SetCurrentSubGroupIndex(-1);

            // Only owned blocks become the construction prefab and switch the builder to Paint.
            if (IsOwned)
            {
                SingleMonoBehaviour<BuildPaletteController>.instance.SetBlockPreview(currentMetadata);
                ConstructionManager.SelectConstructionPrefab(_item.VoxelMetaData.voxelType);
                SingleMonoBehaviour<MobileConstructionController>.instance.SetBuildState(ConstructionManager.BuildState.Paint);
            }

            RefreshGroupInfo();

            RefreshTabState();
            SingleMonoBehaviour<BuildPaletteController>.instance.UpdateInfo();
        }
    }

    public void CreatePreview(BuildPaletteItem bpi)
    {
        // The old preview is destroyed immediately so only one preview exists. groupMeta is
        // assigned in Init, so Init must run before this.
        if (previewBlock != null)
        {
            DestroyImmediate(previewBlock);
        }

        previewBlock = groupMeta.Create(bpi);
    }

    public void AddGroupInfo(BlockGroup _groupInfo)
    {
        groupInfo = _groupInfo;
    }

    // refreshes group (single mostly) that has all metadata gets updated in a single group
    // could be attached to a single
    public void RefreshGroupInfo()
    {
        // Returns early without metadata, and returns silently while this object is inactive.
        if (currentMetadata == null)
        {
            Debug.LogError("Palette group item metadata is null or missing!");
            return;
        }

        if (!gameObject.activeSelf)
        {
            return;
        }

        // Order matters: SetQuantity updates localQty and the lock icon before the controller
        // refreshes all lock states and the buy button.
        SetCost(currentMetadata.cost);
        SetQuantity(currentMetadata);
        SetUnlockLevel(groupInfo.UnlockLevel);

        SingleMonoBehaviour<BuildPaletteController>.instance.RefreshAllLockStatus();
        UpdateBuyButton();

        RefreshGroupItems();
    }

    public void RefreshTabState()
    {
        SingleMonoBehaviour<BuildPaletteController>.instance.UpdateTabState();
    }

    public void RefreshGroupItems()
    {
        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].RefreshGroupInfo();
        }
    }


    /// <summary>
    /// Records the opened group and runs onFinish before rows are shown. ShowGroup uses onFinish to
    /// hide the category's other rows first.
    /// </summary>
    public void ShowPaletteItems(Action onFinish = null)
    {
        previousGroup = this;
        toggleIsActive = true;
        if (onFinish != null)
            onFinish();

        // With one row or none, nothing expands.
        if (groupItems.Count < 2)
            return;

        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].gameObject.SetActive(true);
            groupItems[i].RefreshGroupInfo();
        }

    }

    public void HidePaletteItems()
    {
        toggleIsActive = false;
        for (int i = 0; i < groupItems.Count; i++)
        {
            groupItems[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Index of the last selected variant. Rows report it through the SetMemory callback registered
    /// in InitVariants.
    /// </summary>
    int groupItemMemory = 0;

    public BuildPaletteSubGroup GetCurrentPaletteItem()
    {
        // Clamps a remembered index that is past the end; for example, 4 with 3 rows becomes 2.
        // ShowGroup calls this only when rows exist.
        int voxelIndex = Mathf.Clamp(groupItemMemory, 0, groupItems.Count - 1);
        BuildPaletteSubGroup subgroup = groupItems[voxelIndex];
        // The remembered row is kept if it can be bought, has stats, is owned, or the login is
        // admin or builder. Otherwise the first owned or stats row replaces the memory, and null
        // means none qualify.
        if (subgroup.IsPurchasable || subgroup.HasGizmoStats || subgroup.IsOwned || LoginManager.isAdmin || LoginManager.isBuilder)
        {
            return subgroup;
        }
        else
        {
            for (int i = 0; i < groupItems.Count; i++)
            {
                if (groupItems[i].IsOwned || groupItems[i].HasGizmoStats)
                {
                    groupItemMemory = i;
                    return groupItems[i];
                }
            }
        }
        return null;
    }

    #region Init

    public void Init()
    {
        // Existing listeners are cleared so that calling Init again does not stack ShowGroup
        // handlers.
        Toggle.onValueChanged.RemoveAllListeners();
        Toggle.onValueChanged.AddListener(delegate (bool isOn) { ShowGroup(isOn); });

        // Skips null, non-voxel and over-level-cap metadata; admins and owners bypass the cap. The
        // first survivor becomes groupMeta and currentMetadata, and the loop then breaks.
        for (int i = 0; i < groupInfo.SortedMetadataList.Count; i++)
        {
            BuildToolItemMetadata metadata = groupInfo.SortedMetadataList[i];
            if (metadata == null) continue;
            VoxelMetadata voxelMetadata = metadata as VoxelMetadata;
            if (voxelMetadata == null) continue;

            if (!LoginManager.isAdmin && !voxelMetadata.owned && voxelMetadata.unlockLevel > Config.levelCap)
            {
                continue;
            }

            BuildPaletteItem newItem = GroupItem;
            groupMeta = voxelMetadata;
            blockGroupName.SetText(groupInfo.label); // set to main groupName; this is the FIRST item[0]
            Animator anim = newItem.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
            currentMetadata = voxelMetadata;
            CurrentGroup = this;
            RefreshGroupInfo();

            if (i > 0)
            {
                Debug.LogWarning("BuildPaletteGroup::Init -- Setting non-zeroth item as current metadata!");
            }

            UpdateNewIcon();

            break;
        }
    }
    #endregion Init

    #region Init Variants
    public void InitVariants(BlockGroup _groupData, Action<BuildPaletteItem> onSelectEvent, Transform subGroupParent=null)
    {
        // Unlike Init, this applies no level-cap filter. Every non-null entry gets a row under
        // subGroupParent, and the metadata builds its visual into the row and records both group
        // and row.
        groupInfo = _groupData;
        groupItems = new List<BuildPaletteSubGroup>();
        int index = 0;
        // Both counters advance once per row, so a row's memory index equals its list index.
        int newIndex = 0;
        for (int i = 0; i < groupInfo.SortedMetadataList.Count; i++)
        {
            BuildToolItemMetadata metadata = groupInfo.SortedMetadataList[i];
            if (metadata == null) continue;
            VoxelMetadata voxelMetadata = (VoxelMetadata)metadata;
            if (voxelMetadata == null) continue;

            GameObject groupItem = GameObject.Instantiate(groupItemPrefab.gameObject, subGroupParent);
            Animator anim = groupItem.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
            BuildPaletteSubGroup newItem = groupItem.GetComponent<BuildPaletteSubGroup>();
            anim = newItem.PaletteItem.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
            }
            voxelMetadata.Create(newItem.PaletteItem);
            voxelMetadata.SetGroup(this);
            voxelMetadata.SetSubGroup( newItem );            
            newItem.Init(this);
            newItem.SetToggleGroup(ToggleGroup);
            newItem.SetMemory(index++);
            // Selecting a row calls onSelectEvent and writes its index back into groupItemMemory.
            newItem.SetOnSelect(onSelectEvent, SetMemory);
            newItem.name = voxelMetadata.name;
            groupItems.Add(newItem);
            newItem.SetIndex( newIndex++ );
        }
        // The options icon appears only when there is more than one variant.
        blockOptionsIcon.SetActive(groupItems.Count > 1);
        RectTransform rt = (RectTransform)this.transform;
        // Captures the current rect size as open; closed keeps the same width with zero height.
        openSize = rt.sizeDelta;
        closedSize = new Vector2(openSize.x, 0);
    }

    void SetMemory(int index)
    {
        groupItemMemory = index;
    }

    #endregion Init Variants

    #region Toggle

    public void SetToggle(bool isOn)
    {
        Toggle.isOn = isOn;
    }

    public void ShowGroup(bool isOn)
    {
        // Ignored while hidden in the hierarchy, or after Disabletoggle until the next OnEnable.
        if (!gameObject.activeInHierarchy || !canUseToggle)
        {
            return;
        }

        if (isOn)
        {
            SingleMonoBehaviour<BuildPaletteController>.instance.SelecteCategoryToggles(false, false);
            Toggle.SetIsOn(true, false);

            // For the gun mount, an event is logged during the related tutorial steps and the
            // tutorial is asked to advance.
            if (VoxelMetaData.voxelType == VoxelType.gizmoGunMount)
            {
                if (NUXManager.instance.target == NUXTarget.QuickPalleteAssociation || !NUXManager.instance.HasCompletedTarget(NUXTarget.BuildSaveAssociation))
                {
                    UGen.GALogEvent("GizmoTutGunMountTapped");
                }
                NUXManager.instance.TryAdvanceTarget(NUXTarget.QuickPalleteAssociation);
            }

            // The callback hides the category's other palette rows before this group's rows
            // appear.
            ShowPaletteItems(() =>
            {
                paletteCategory.HideAllPaletteItems(null);
            });

            AnalyticsEvents();

            SingleMonoBehaviour<BuildPaletteController>.instance.SetForSingle(false);

            // Arguments: whether the level is a gizmo level, whether there is a single row, and
            // whether the block is an engine.
            SingleMonoBehaviour<BuildPaletteController>.instance.ToggleBlockStats(SaveLoadManager.isLevelGizmo, this.PaletteItems.Count == 1, VoxelMetaData.VoxelCategories.Contains(VoxelCategories.Engine));

            // With rows, the chosen row is switched on and selected. With no rows, an owned group
            // selects its own item.
            if (PaletteItems.Count > 0)
            {
                BuildPaletteSubGroup paletteItem = GetCurrentPaletteItem();
                if (paletteItem != null )
                {
                    paletteItem.Toggle.isOn = true;
                    SetBlock(paletteItem.PaletteItem);

                    if (PaletteItems.Count == 1)
                        SingleMonoBehaviour<BuildPaletteController>.instance.SetForSingle(true, GroupInfo);
                }
            }
            else if (groupInfo.IsOwned) // single
            {
                SetBlock();
                SingleMonoBehaviour<BuildPaletteController>.instance.SetForSingle(true, GroupInfo);
            }

            // Runs after selection, so stats, durability and mass describe the variant just
            // chosen.
            GizmoStatsBlockData statBlock = null;
            gizmoDataCollection.TryGetStatBlock(currentMetadata.voxelType, out statBlock);
            SingleMonoBehaviour<BuildPaletteController>.instance.SetBlockStats(statBlock, currentMetadata.gizmoDurability, currentMetadata.gizmoMass);

            SingleMonoBehaviour<BuildPaletteController>.instance.ToggleUnlockInfo(IsUnlocked, groupInfo.UnlockLevel);

            if (GroupInfo.HasSingleVariant)
            {
                // Opening an owned single-variant group marks its alert key Visited.
                if (IsOwned)
                    newAlert.SetState(blockGroupPrefix + currentMetadata.FriendlyId, NewAlertState.Visited);

                SingleMonoBehaviour<BuildPaletteController>.instance.RefreshCurrentTabState();
            }
        }
        else
        {
            // The off path re-asserts the toggle on and hides the unlock level display.
            Toggle.SetIsOn(true);
            UE_ShowUnlockLevel(false);
        }
    }

    public void Disabletoggle()
    {
        // Stays disabled until OnEnable re-enables the toggle.
        canUseToggle = false;
    }
    #endregion Toggle

    void AnalyticsEvents()
    {
    }

    #region MonoBehaviour

    void OnEnable()  // called on load
    {
        // Re-evaluates the new icon and re-enables the toggle each time the object becomes
        // enabled.
        UpdateNewIcon();
        canUseToggle = true;
    }

    public void Cleanup()
    {
        // Destroys every row object, but the list keeps its entries.
        for (int i = groupItems.Count - 1; i >= 0; i--)
        {
            Destroy(groupItems[i].gameObject);
        }
    }

    #endregion MonoBehaviour

}
