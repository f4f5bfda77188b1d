/*
 * Drives the window that inspects one gizmo, either owned or a demo offered for purchase.
 * OpenOwened and OpenDemo set the selection and demo flag. Open then locates the selection in
 * slideIndices, fills the stat view and buttons in LoadGizmo and pushes the window; the arrows
 * step through slideIndices and reload. Action buttons deploy, put away, test drive, edit, recycle
 * or buy, and most end by popping this window and the inventory menu. A delete panel lists the
 * gizmo's blocks in two lists that Pop and the panel's close tear down.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;

public class GizmoInspector : SingleWindow<GizmoInspector>
{
    [SerializeField] Components _components;
    [SerializeField] Data _data;

    [System.Serializable] class Components
    {
        [SerializeField] internal GameObject gizmoMeshContainer;
        [SerializeField] internal GameObject startGizmoNameContainer;
        [SerializeField] internal GameObject recycleButton;
        [SerializeField] internal GameObject deployButton;
        [SerializeField] internal GameObject testDriveButton;
        [SerializeField] internal GameObject putAwayButton;
        [SerializeField] internal GameObject editButton;
        [SerializeField] internal GameObject purchaseButton;
        [SerializeField] internal Image purchaseButtonImage;
        [SerializeField] internal TextMeshProUGUI purchaseButtonText;
        [SerializeField] internal GizmoStatView gizmoStatView;
        [SerializeField] internal GameObject purchasableNameLabelContainer;
        [SerializeField] internal TextMeshProUGUI purchasableNameLabel;
        [SerializeField] internal GameObject leftArrow;
        [SerializeField] internal GameObject rightArrow;
    }

    [System.Serializable] class Data
    {
        [SerializeField] internal Color purchaseButtonCoinColor;
        [SerializeField] internal Color purchaseButtonCrystalColor;

        [SerializeField] internal string coinCurrencySpritePrefix;
        [SerializeField] internal string crystalCurrencySpritePrefix;

        internal bool demo;

        /// <summary>
        /// Position of gizmoIndex within slideIndices.
        /// </summary>
        internal int slide;
        /// <summary>
        /// Time.time before which arrow presses are ignored.
        /// </summary>
        internal float nextAllowSlideTime;
        
        /// <summary>
        /// Owned gizmo index, or demo gizmo id when demo is set; -1 after the gizmo is put away.
        /// </summary>
        internal int gizmoIndex = -1;
    }

    [SerializeField, Sirenix.OdinInspector.AssetsOnly] Sprite defaultGizmoThumbnail;
    public Sprite DefaultGizmoThumbnail { get { return defaultGizmoThumbnail; } }

    [SerializeField] RectTransform popUpPanel;
    [SerializeField] RectTransform gizmoBlocksPanel;
    [SerializeField, Sirenix.OdinInspector.AssetsOnly] InventorySlotElement gizmoBlocksElementPrefab;
    [SerializeField, Sirenix.OdinInspector.AssetsOnly] InventorySlotColorData gizmoBlocksSlotColorData;

    /// <summary>
    /// Looked up again on each access from the marketplace SKU for gizmoIndex, so it follows the
    /// arrows; only read in demo mode.
    /// </summary>
    SkuData demoGizmoSkuData { get { return SkuData.GetSkuById(MarketplaceController.instance.GetSkuByGizmoId(_data.gizmoIndex).id); } }

    /// <summary>
    /// Slot elements in the delete panel; the next list holds the block preview objects placed
    /// inside them.
    /// </summary>
    List<InventorySlotElement> gizmoBlocksList = new List<InventorySlotElement>();
    List<GameObject> gizmoBlocksGameObjects = new List<GameObject>();

    /// <summary>
    /// Gizmo indices the arrows cycle through; a null list hides both arrows.
    /// </summary>
    internal List<int> slideIndices = new List<int>();

    /// <summary>
    /// Pops the inventory menu only when it is pushed, so callers can use it whether or not the
    /// inventory is open.
    /// </summary>
    void PopInventoryMenu() { if (SingleWindow<InventoryMenuController>.instance.isPushed) SingleWindow<InventoryMenuController>.instance.Pop(); }

    public void UE_PutAwayGizmo(int index)
    {
        _data.gizmoIndex = -1;
        SaveLoadManager.KillDeployedGizmos();
        Pop();
        UGen.GALogEvent("GizmoPutAway");
        GizmoLoadoutTray.instance.PutAway();
    }

    public void UE_BuildCurrentSelectedGizmo()
    {
        // Without a saved gizmo, editing the starter gizmo replaces the normal build flow.
        if (!LoginManager.hasSavedGizmo)
        {
            SaveLoadManager.instance?.EditStarterGizmo();
            return;
        }

        // A negative current index such as -1 becomes 0 before building.
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, InventoryManager.CurrentGizmoIndex);
        UE_BuildGizmo(InventoryManager.CurrentGizmoIndex, true);
        MatchQueue.instance.Exit();
    }

    #region Gizmo Blocks

    public void CreateGizmoBlocksElements()
    {
        // Clearing first keeps repeated opens from stacking duplicate slots.
        ClearGizmoBlockElements();

        // Each entry maps a block item name to the quantity shown on its slot.
        var gizmoDict = InventoryManager.CurrentGizmoRecord.GetBlocksForDeleting();

        if (gizmoDict == null) { return; }

        gizmoDict.ForEach(item =>
        {
            var itemName = item.Key;
            var quantity = item.Value;

            var voxelMetadata = VoxelMetadataCollection.GetItem(itemName);

            // Blocks without metadata, or whose metadata quantity is negative, get no slot.
            if (voxelMetadata == null || voxelMetadata.quantity < 0) { return; }

            var gizmoBlocksElement = Instantiate(gizmoBlocksElementPrefab, gizmoBlocksPanel.transform);

            gizmoBlocksElement.UpdateAllSlotData(InventoryMenuController.CurrentSlotData, gizmoBlocksSlotColorData);
            gizmoBlocksElement.EnableNewAlertElement(false);

            gizmoBlocksElement.EnableQuantityText(true);
            gizmoBlocksElement.Quantity = quantity;

            gizmoBlocksElement.PrimaryCardImage.enabled = false;
            gizmoBlocksElement.UpdatePrimarySprite(null);

            var buildPaletteItem = gizmoBlocksElement.AddComponentIfNull<BuildPaletteItem>();
            buildPaletteItem.SetParent(gizmoBlocksElement.transform);
            buildPaletteItem.SetVoxelMetadata(voxelMetadata);

            if (voxelMetadata != null)
            {
                var adddedItem = voxelMetadata.Create(buildPaletteItem);
                adddedItem.transform.SetParent(gizmoBlocksElement.PrimaryCardImage.transform);
                // Position is reset before only Z is set, so the preview sits centred at z -100
                // with scale 60.
                adddedItem.transform.ResetLocalPosition();
                adddedItem.transform.ResetLocalScale();

                adddedItem.transform.SetLocalPositionZ(-100);
                adddedItem.transform.SetLocalScale(60);

                if (!gizmoBlocksGameObjects.Contains(adddedItem))
                {
                    gizmoBlocksGameObjects.Add(adddedItem);
                }

                // With the preview at z -100, the quantity text goes to z -200.
                gizmoBlocksElement.SetQuantityTextZPosition(adddedItem.transform.localPosition.z - 100);
            }

            gizmoBlocksList.Add(gizmoBlocksElement);
            gizmoBlocksPanel.ResetRectTransform();
        });
    }

    public void ClearGizmoBlockElements()
    {
        gizmoBlocksList.ForEach(item =>
        {
            // Unity's null check skips objects that were already destroyed.
            if (item != null && item.gameObject)
            {
                DestroyImmediate(item.gameObject);
            }
        });

        gizmoBlocksList.Clear();
    }

    public void ClearGizmoBlockGameObjects()
    {
        gizmoBlocksGameObjects.ForEach(item =>
        {
            // Previews are children of slot elements, so after ClearGizmoBlockElements many
            // entries here are already destroyed and pass the null check untouched.
            if (item != null && item.gameObject)
            {
                DestroyImmediate(item.gameObject);
            }
        });

        gizmoBlocksGameObjects.Clear();
    }

    #endregion

    #region Open/Pop

    public override void Push(bool isModal = false)
    {
        // Pushed as a multi-window tied to whether the inventory is open, matching
        // PopAsMultiWindow in Pop.
        PushAsMultiWindow(InventoryManager.InventoryIsOpen);
    }

    public override void OnModalWindow(bool modalOpened = true)
    {
        base.OnModalWindow(modalOpened);
        // The 3D model is hidden while another modal window covers this one and shown again when
        // it closes.
        _components.gizmoStatView.ShowModel(!modalOpened);
    }

    internal void OpenOwened()
    {
        // Inspects whichever owned gizmo is currently selected in the inventory.
        _data.gizmoIndex = InventoryManager.CurrentGizmoIndex;
        Open(false);
    }

    internal void OpenDemo(int index)
    {
        // For demos the value is an id passed to GetDemoGizmoRecordById, not a list position.
        _data.gizmoIndex = index;
        Open(true);
    }

    void Open(bool demo)
    {
        // Set before LoadGizmo, which branches on it for the record source and button set.
        _data.demo = demo;

        PrepSliding();
        LoadGizmo();

        Push();

        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
        {
            UGen.GALogCohortEvent("MiscEnterCommons", true);
        }
    }

    void PrepSliding()
    {
        _components.rightArrow.SetActive(slideIndices != null);
        _components.leftArrow.SetActive(slideIndices != null);

        // If gizmoIndex is not in the list, slide keeps its previous value.
        if (slideIndices != null)
        {
            for (var i = 0; i < slideIndices.Count; i++)
            {
                if (slideIndices[i] == _data.gizmoIndex)
                {
                    _data.slide = i;
                    break;
                }
            }
        }
    }

    void LoadGizmo()
    {
        var gizmoRecord = _data.demo ? InventoryManager.GetDemoGizmoRecordById(_data.gizmoIndex) : InventoryManager.GetGizmoRecordByIndex(_data.gizmoIndex);

        // An owned gizmo also becomes the inventory's current selection, which the deploy, edit
        // and recycle handlers read.
        if (!_data.demo) InventoryManager.UpdateCurrentGizmoIndexFromGizmoRecord(gizmoRecord);

        // A record with id 0 is the starter gizmo: it gets no recycle or edit button and shows its
        // name container.
        var isStartGizmo = gizmoRecord != null && gizmoRecord.id == 0;

        _components.gizmoStatView.Populate(gizmoRecord);

        // True when the local player already has this record deployed.
        var currentUserGizmo = PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.GetGizmo() != null && PlayerCharacter.localInstance.GetGizmo().GizmoRecord == gizmoRecord;
        // Recycling needs more than one cached gizmo. For example, a deployed owned non-starter
        // gizmo shows put away and edit but hides deploy and recycle. A demo shows only test
        // drive, purchase and its name label.
        _components.recycleButton.SetActive(InventoryManager.GizmoRecordCache.Length > 1 && !isStartGizmo && !currentUserGizmo && !_data.demo);
        _components.deployButton.SetActive(!currentUserGizmo && !GameStateManager.IsPvPOutpost && !_data.demo);
        _components.testDriveButton.SetActive(_data.demo && !currentUserGizmo);
        _components.editButton.SetActive(!isStartGizmo && !_data.demo);
        _components.startGizmoNameContainer.SetActive(isStartGizmo);
        _components.putAwayButton.SetActive(currentUserGizmo);

        _components.purchaseButton.SetActive(_data.demo);
        _components.purchasableNameLabelContainer.SetActive(_data.demo);

        if (_data.demo)
        {
            _components.purchasableNameLabel.text = demoGizmoSkuData.Label;
            // Credit-priced SKUs get the coin colour and prefix, others the crystal ones; the text
            // is that prefix followed by the base price.
            _components.purchaseButtonImage.color = demoGizmoSkuData.HasCreditPrice ? _data.purchaseButtonCoinColor : _data.purchaseButtonCrystalColor;
            var currencyPrefix = demoGizmoSkuData.HasCreditPrice ? _data.coinCurrencySpritePrefix : _data.crystalCurrencySpritePrefix;
            _components.purchaseButtonText.text = currencyPrefix + demoGizmoSkuData.BasePrice.ToString();
        }
    }

    public override void Pop()
    {
        // Teardown before the multi-window pop: alerts refreshed, delete panel emptied and closed,
        // orthographic mode off.
        SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();

        ClearGizmoBlockElements();
        ClearGizmoBlockGameObjects();
        UE_CloseDeleteGizmoPanel();

        UIManager.SetOrthographic(false);

        PopAsMultiWindow(InventoryManager.InventoryIsOpen);

        // The exit timing is logged only when Open recorded an enter time.
        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons && UGen.GetEventTime("MiscEnterCommons") > 0)
        {
            UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons");
        }
    }

    public void PopWithAnalytics()
    {
        Pop();
    }

    public override void OnEscapeBack() { PopWithAnalytics(); }

    public override void OnNetworkError()
    {
        // Same teardown as Pop, but the base class does the closing and no analytics are logged.
        ClearGizmoBlockElements();
        ClearGizmoBlockGameObjects();
        UE_CloseDeleteGizmoPanel();

        UIManager.SetOrthographic(false);

        base.OnNetworkError();
    }
    #endregion

    #region Left/Right Arrow

    public void UE_Right()
    {
        // Arrows are throttled to one step per second of Time.time.
        if (Time.time < _data.nextAllowSlideTime) return;
        _data.nextAllowSlideTime = Time.time + 1f;
        _data.slide++;
        // With three indices, Right from slide 2 wraps to 0 and Left from slide 0 wraps to 2.
        if (_data.slide >= slideIndices.Count) _data.slide = 0;
        _data.gizmoIndex = slideIndices[_data.slide];
        LoadGizmo();
    }

    public void UE_Left()
    {
        if (Time.time < _data.nextAllowSlideTime) return;
        _data.nextAllowSlideTime = Time.time + 1f;
        _data.slide--;
        if (_data.slide < 0) _data.slide = slideIndices.Count - 1;
        _data.gizmoIndex = slideIndices[_data.slide];
        LoadGizmo();
    }
    #endregion

    public void UE_DeployCurrentSelectedGizmo()
    {
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, InventoryManager.CurrentGizmoIndex);
        UE_DeployGizmo(InventoryManager.CurrentGizmoIndex);
    }

    public void UE_DeployGizmo(int index)
    {
        var playerCharacter = PlayerCharacter.localInstance;
        if (playerCharacter == null) return;

        // The selection is clamped before CurrentGizmoRecord is read, so the deployed record
        // matches the clamped index.
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, index);
        var gizmoRecord = InventoryManager.CurrentGizmoRecord;
        playerCharacter.DeployGizmo(gizmoRecord.id, false, null);

        _data.gizmoIndex = index;
        Pop();
        PopInventoryMenu();

        // The loadout tray shows the deployed record after both windows close.
        GizmoLoadoutTray.instance.Show(gizmoRecord);
    }

    public void UE_TestDrive()
    {
        var playerCharacter = PlayerCharacter.localInstance;
        if (playerCharacter == null) return;

        // The second argument is true when the inventory is closed.
        var demoGizmoRecord = playerCharacter.DeployDemoGizmo(_data.gizmoIndex, !InventoryManager.InventoryIsOpen);

        Pop();
        PopInventoryMenu();

        GizmoLoadoutTray.instance.Show(demoGizmoRecord);
    }

    /// <summary>
    /// InspectButton event for recycling gizmo in the inspector.
    /// </summary>
    public void UE_DeleteCurrentSelectedGizmo()
    {
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, InventoryManager.CurrentGizmoIndex);
        UE_Recycle(InventoryManager.CurrentGizmoIndex);
    }

    /// <summary>
    /// Used by inventory menu to recycle the gizmo at selected recycle slot
    /// </summary>
    public void UE_Recycle(int index)
    {
        _components.recycleButton.SetActive(false);
        // The clamped index becomes the current selection just before the delete request; the
        // panel then closes and the window pops.
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, index);
        SaveLoadManager.instance?.DeleteCurrentGizmo();
        UE_CloseDeleteGizmoPanel();
        PopWithAnalytics();
    }

    public void UE_Exit()
    {
        PopWithAnalytics();
    }

    /// <summary>
    /// ExportButton event for clicking the "Gizmo Build" button in the inspector, or opening an old gizmo from save history.
    /// </summary>
    public void UE_BuildGizmo(int index, bool fromMenu = false)
    {
        InventoryManager.CurrentGizmoIndex = Mathf.Max(0, index);
        var gizmoRecord = InventoryManager.CurrentGizmoRecord;
        var newName = "";
        // A missing record or the starter gizmo (id 0) is not edited; a new gizmo under a
        // generated name is built instead.
        if (gizmoRecord == null || gizmoRecord.id == 0)
        {
            gizmoRecord = null;
            newName = InventoryManager.GetNewGizmoName();
        }
        // Read before Pop and PopInventoryMenu, which can close the inventory, then stored in
        // IsReturningFromGizmoBuild.
        var prevInventoryOpenState = InventoryManager.InventoryIsOpen;
        Pop();
        PopInventoryMenu();
        InventoryManager.IsReturningFromGizmoBuild = prevInventoryOpenState;
        GameStateManager.instance.LoadGizmo(gizmoRecord != null ? new LevelId(gizmoRecord) : new LevelId(newName));

        // Edit analytics are logged only for the inspector's build button path.
        if (fromMenu)
        {
            UGen.GALogEvent("GizmoEdit");
            UGen.GALogEventWithCondition("D0GizmoEdit", LoginManager.IsD0);
        }
    }

    #region Gizmo Deletion Panel

    public void UE_OpenDeleteGizmoPanel()
    {
        // The 3D gizmo mesh is hidden and the UI switched to orthographic while the block previews
        // are shown.
        _components.gizmoMeshContainer.SetActive(false);
        CreateGizmoBlocksElements();
        UIManager.SetOrthographic(true);
        popUpPanel?.gameObject?.SetActive(true);
    }

    public void UE_CloseDeleteGizmoPanel()
    {
        UIManager.SetOrthographic(false);
        _components.gizmoMeshContainer.SetActive(true);
        // Only the previews are destroyed here; slot elements stay until Pop or the next
        // CreateGizmoBlocksElements.
        ClearGizmoBlockGameObjects();

        popUpPanel?.gameObject?.SetActive(false);
    }
    #endregion

    #region Marketplace
    public void UE_PurchaseGizmo()
    {
        // After the purchase, RefreshGizmosForPurchase reloads the gizmo list and deploys the new
        // gizmo.
        MarketplaceController.instance.PurchaseIntentWithCallback(demoGizmoSkuData, 0, RefreshGizmosForPurchase);
    }

    void RefreshGizmosForPurchase()
    {
        // Snapshot of the cache before the reload, compared afterwards to find the new gizmo.
        var oldGizmoList = InventoryManager.GizmoRecordCache;
        SaveLoadManager.instance.LoadGizmosFromServerCoroutine(() =>
        {
            InventoryManager.UpdateGizmosCache();

            GizmoRecord lastChildInList = null;
            // If several records are new, the loop keeps the last one in cache order.
            if (InventoryManager.GizmoRecordCache.Length > oldGizmoList.Length)
            {
                // find the entry not present in oldGizmoList
                for (int i = 0; i < InventoryManager.GizmoRecordCache.Length; ++i)
                {
                    GizmoRecord gr = InventoryManager.GizmoRecordCache[i];
                    if (!oldGizmoList.Any((item) => { return item.id == gr.id; }))
                    {
                        lastChildInList = gr;
                    }
                }
            }
            else
            {
                // the gizmos seem to be listed newest first, so this should be our purchased gizmo
                lastChildInList = InventoryManager.GizmoRecordCache[0];
            }

            if (lastChildInList != null)
            {
                // Deploys only when there is a local player; loadouts are saved before the
                // selection moves to the new gizmo.
                if (PlayerCharacter.localInstance)
                {
                    InventoryManager.SaveCurrentLoadouts();
                    InventoryManager.UpdateCurrentGizmoIndexFromGizmoRecord(lastChildInList);

                    SingleWindow<GizmoInspector>.instance.UE_DeployGizmo(InventoryManager.CurrentGizmoIndex);
                }
            }

            // Both windows are popped whether or not a gizmo was deployed.
            Pop();
            PopInventoryMenu();
        });

        // Logged when the reload starts, not when it finishes.
        UGen.GALogEvent("ToyGizmoPurchased");
    }

    #endregion
}
