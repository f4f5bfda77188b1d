/*
 * Shows the player's gizmo blocks as a grid of inventory slots. The blocks are the cached gizmo
 * blocks that have no gizmo stats, or the whole voxel item collection when isDebug is set. Each
 * slot holds a live 3D block model placed at a chosen depth in front of the UI, and clicking its
 * info button fills an info panel with a larger model, the label and the quantity. An update
 * coroutine waits for prefabs and game state, then builds the slots, or rebuilds them when the
 * block count changes or a rebuild is forced. Every spawned slot model is kept in one list so that
 * Show, Hide, ForceHide and the modal callback can toggle them all together. The info panel's
 * block and model are kept in two fields that the buy-more action and the close action read and
 * clear.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UHandy;
using EvviNex;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class InventoryGizmoBlocksView : InventoryBaseView<VoxelMetadata> {
    /// <summary>
    /// Twice blockUIPositionZ: with the default -100 this is -200, the depth given to each slot's
    /// quantity text so it sits apart from the block model.
    /// </summary>
    [SerializeField, ReadOnly]
    private float foregroundUIPositionZ { get { return 2 * blockUIPositionZ; } }

    /// <summary>
    /// Base depth of each slot's block model. The foreground, info panel and info-panel block
    /// depths are multiples of it (2x, 4x, 5x), so changing it moves all of them.
    /// </summary>
    [SerializeField]
    private float blockUIPositionZ = -100f;
    /// <summary>
    /// Local scale given to each slot's block model. The info panel model uses blockUILargeScale
    /// instead.
    /// </summary>
    [SerializeField]
    private float blockUISmallScale = 360f;
    [SerializeField]
    private float blockUILargeScale = 1200f;
    [SerializeField]
    private float newAlertUIPositionZ = -300f;

    [SerializeField, Sirenix.OdinInspector.AssetsOnly]
    private InventorySlotColorData infoPanelSlotColorData;
    /// <summary>
    /// Four times blockUIPositionZ (-400 by default). It is applied to the info panel and also
    /// passed as the depth offset for the purchase confirmation modal.
    /// </summary>
    [SerializeField, ReadOnly]
    private float gizmoBlocksInfoPanelPositionZ { get { return 4 * blockUIPositionZ; } }

    /// <summary>
    /// Colors used instead of infoPanelSlotColorData for any block whose quantity is 0, both in
    /// slots and in the info panel.
    /// </summary>
    [SerializeField, Sirenix.OdinInspector.AssetsOnly]
    private InventorySlotColorData gizmoBlocksNoQuantitytSlotColorData;
    [SerializeField, Sirenix.OdinInspector.AssetsOnly]
    private Shader gizmoBlocksNoQuantityShader;

    [SerializeField]
    private InventoryInfoElement gizmoBlocksInfoElement;
    /// <summary>
    /// Model built for the info panel. It is destroyed when the panel closes and is hidden and
    /// shown around the purchase modal.
    /// </summary>
    private GameObject currentInfoPanelGameObject = null;
    [SerializeField]
    private TextMeshProUGUI gizmoBlocksInfoPanelText = null;
    [SerializeField]
    private ButtonEvent gizmoBlocksBuyMoreButton = null;

    /// <summary>
    /// Five times blockUIPositionZ (-500 by default), the depth of the info panel's block model.
    /// </summary>
    [SerializeField, ReadOnly]
    private float gizmoBlocksInfoPanelBlockUIPositionZ { get { return 5 * blockUIPositionZ; } }

    [SerializeField]
    private Transform gizmoBlocksSlotElementParentTransform = null;
    /// <summary>
    /// Every slot block model created by SetupSlotElementThumbnail. The list is created lazily in
    /// AddNewGizmoBlocksGameObject.
    /// </summary>
    private List<GameObject> gizmoBlocksGameObjects = null;
    /// <summary>
    /// Block currently shown in the info panel, or null when none is shown. Show, Hide, ForceHide
    /// and closing the panel all reset it.
    /// </summary>
    private VoxelMetadata infoPanelGizmoBlock = null;

    private EvviNex.TRoutines.TRoutine updateGizmoBlocksTRoutine = EvviNex.TRoutines.TRoutine.Null;

    public override bool isDebug => false;

    /// <summary>
    /// Recomputed on every read: each access filters, sorts and copies into a new array. Slot index
    /// i matches element i only while the cache stays unchanged between reads.
    /// </summary>
    private VoxelMetadata[] gizmoBlocksVoxelMetadata => GetGizmoBlocksVoxelMetadata();
    private const float uiOffsetZ = 2f;

    /// <summary>
    /// Sorts by unlockLevel, then by sort. For example, blocks with (level, sort) of (2,0), (1,5)
    /// and (1,3) come out as (1,3), (1,5), (2,0). If the cache is null, the ?. chain returns null.
    /// </summary>
    private VoxelMetadata[] GetGizmoBlocksVoxelMetadata() {
        var items = isDebug 
            ? VoxelMetadataCollection.VoxelItems.ToArray() 
            : InventoryManager.GizmoBlocksCache?.Where(gb => !gb.HasGizmoStats).ToArray();

        return items?
               .OrderBy(x => x.unlockLevel)
               .ThenBy(y => y.sort)
               .Select(z => z)
               .ToArray();
    }

    /// <summary>
    /// Produces the prefix, then "GizmoBlocks_", then FriendlyId. A block with FriendlyId "Stone"
    /// gets "{prefix}GizmoBlocks_Stone".
    /// </summary>
    protected override string GetNewAlertLookupKey(VoxelMetadata item) {
        var key = $"{newAlertLookupKeyPrefix}GizmoBlocks_{item.FriendlyId}";
        return key;
    }

    /// <summary>
    /// Pairs slot i with block i by position, so it only checks when both lists are non-empty and
    /// the same length. Otherwise it returns false. It returns true if any slot's state for its key
    /// is New.
    /// </summary>
    protected override bool HasChildrenNewAlertsOn() {
        var gizmoBlocks = gizmoBlocksVoxelMetadata;
        if (gizmoBlocks.IsGreaterThanZero() && slotElements.IsGreaterThanZero() && gizmoBlocks.Length == slotElements.Count) {
            bool isOn = false;
            slotElements.For((i, element) => {
                var key = GetNewAlertLookupKey(gizmoBlocks[i]);
                if (element.GetNewAlertIsOn(key) == NewAlertState.New) {
                    isOn = true;
                }
            });
            return isOn;
        }
        return false;
    }

    /// <summary>
    /// Finds the first block in the current list with the same voxelType and uses its key. It
    /// writes New or Visited onto the slot from that block's IsNewAlert flag.
    /// </summary>
    private void SetNewAlert(VoxelMetadata voxelMetadata, InventorySlotElement element) {
        var authoredItem = gizmoBlocksVoxelMetadata.Where(i => i.voxelType == voxelMetadata.voxelType).FirstElement();
        var key = GetNewAlertLookupKey(authoredItem);
        var state = element.GetNewAlertIsOn(key);
        state = authoredItem.IsNewAlert ? NewAlertState.New : NewAlertState.Visited;
        element.SetNewAlertIsOn(key, state);
    }

    /// <summary>
    /// Writes the given state directly, with no lookup in the block list.
    /// </summary>
    private void SetNewAlert(VoxelMetadata voxelMetadata, InventorySlotElement element, NewAlertState state) {
        var key = GetNewAlertLookupKey(voxelMetadata);
        element.SetNewAlertIsOn(key, state);
    }


    /// <summary>
    /// Toggles the shared info panel parent and switches all info panels off before setting this
    /// view's panel, so this view's panel is set last.
    /// </summary>
    public override void EnableInfoPanel(bool enabled) {
        SingleWindow<InventoryMenuController>.instance?.EnableInfoPanelsParent(enabled);
        SingleWindow<InventoryMenuController>.instance?.EnableInfoPanels(false);
        infoPanel?.Enable(enabled);
    }

    /// <summary>
    /// Does nothing unless an info element exists and a block is shown. A block with quantity 0
    /// gets the no-quantity colors. Label, quantity and white text color are then set directly
    /// after the color data is applied.
    /// </summary>
    public void UpdateInfoPanelColorData() {
        if (gizmoBlocksInfoElement != null && infoPanelGizmoBlock != null) {
            var slotColorData = infoPanelSlotColorData;
            if (infoPanelGizmoBlock.quantity == 0) {
                slotColorData = gizmoBlocksNoQuantitytSlotColorData;
            }
            gizmoBlocksInfoElement.SlotColorDataUpdatesText = false;
            gizmoBlocksInfoElement.UpdateSlotColorData(slotColorData);
            gizmoBlocksInfoElement.UpdateText(infoPanelGizmoBlock.label, infoPanelGizmoBlock.quantity.ToString());
            gizmoBlocksInfoElement.UpdateTextColor(Color.white, Color.white);
        }
    }

    /// <summary>
    /// Returns -1 when there are no slots, and also when the element is not in the list (IndexOf
    /// gives -1).
    /// </summary>
    protected int GetElementIndex(InventorySlotElement element) {
        int result = -1;
        if (slotElements.IsGreaterThanZero()) {
            result = slotElements.IndexOf(element);
        }
        return result;
    }

    /// <summary>
    /// The show sequence runs only when the canvas group is inactive, so repeated calls do not show
    /// twice. Drag-and-drop cleanup runs on every call.
    /// </summary>
    public override void Show(Action onShow = null) {
        infoPanelGizmoBlock = null;
        if (!CanvasGroup.IsActiveSelf()) {
            isShown = true;
            SetAllAlerts();
            EnableGizmoBlocksGameObjects(true);
            UIManager.SetOrthographic(true);
            base.Show(onShow);
        }
        DragAndDropItem.ForceCleanup();
    }

    /// <summary>
    /// Mirrors Show: when active, it refreshes alerts, hides the models, leaves orthographic mode
    /// and saves block prefs before the base Hide. CleanupAllViews runs on every call.
    /// </summary>
    public override void Hide(Action onHide = null) {
        infoPanelGizmoBlock = null;
        if (CanvasGroup.IsActiveSelf()) {
            isShown = false;
            SetAllAlerts();
            UpdateParentNewAlertElement();
            EnableGizmoBlocksGameObjects(false);
            UIManager.SetOrthographic(false);
            VoxelMetadata.SaveGizmoBlocksPrefs();
            base.Hide(onHide);
        }
        SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
    }

    public override void Cleanup() {
        ForceHide();
    }

    /// <summary>
    /// Skips the canvas-group check and the base Hide. It closes the info panel, hides the slot
    /// models and turns orthographic mode off without saving prefs.
    /// </summary>
    public void ForceHide() {
        infoPanelGizmoBlock = null;
        UE_CloseGizmoBlocksInfoPanel();
        EnableGizmoBlocksGameObjects(false);
        UIManager.SetOrthographic(false);
    }

    /// <summary>
    /// Left empty; slot alerts in this view are written by SetNewAlert during slot creation and
    /// info-button clicks.
    /// </summary>
    protected override void SetElementAlert(InventorySlotElement element) {
    }

    /// <summary>
    /// Alerts are refreshed before the state is cleared. DestroyImmediate removes the info panel
    /// model at once rather than at the end of the frame.
    /// </summary>
    public void UE_CloseGizmoBlocksInfoPanel() {
        SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();
        infoPanelGizmoBlock = null;
        DestroyImmediate(currentInfoPanelGameObject);
        EnableInfoPanel(false);
    }

    /// <summary>
    /// Both waits poll once per frame. The routine then creates slots when none exist, or destroys
    /// and recreates them when the count differs or forceUpdate is set. For example, 12 slots
    /// against 13 blocks triggers a rebuild, but the same count with different contents keeps the
    /// old slots unless forced.
    /// </summary>
    protected override IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null) {
        //Wait for prefab index to be ready
        while (!SaveLoadManager.HasPrefabs) {
            yield return null;
        }

        //Wait until gamestate is updated
        while (!isUpdateGameState) {
            yield return null;
        }

        var gizmoBlocks = gizmoBlocksVoxelMetadata;
        if (gizmoBlocks.IsGreaterThanZero()) {
            ResetGetCurrentSlotDataIndex();
            UpdateInfoPanelColorData();
            infoPanel?.transform.SetLocalPositionZ(gizmoBlocksInfoPanelPositionZ);
            // Read again so the slots are built from the list as it is after the info panel
            // update.
            gizmoBlocks = gizmoBlocksVoxelMetadata;

            if (gizmoBlocks.IsGreaterThanZero()) {
                if (!slotElements.IsGreaterThanZero()) {
                    CreateAllSlotElements(gizmoBlocks);
                }
                else if (slotElements.Count != gizmoBlocks.Length || forceUpdate) {
                    CleanupSlotElements();
                    CreateAllSlotElements(gizmoBlocks);
                }
                SetupAllAlertsOnStartup(gizmoBlocks);
            }
        }
    }

    /// <summary>
    /// Builds one slot per block in list order. ElementIndex is set to the loop index, and the info
    /// button later uses it to look the block up again, so slot order must match
    /// gizmoBlocksVoxelMetadata.
    /// </summary>
    protected override void CreateAllSlotElements(VoxelMetadata[] gizmoBlocks) {
        var count = gizmoBlocks.Length;
        for (int i = 0; i < count; i++) {
            var data = CurrentSlotData;
            var colorData = infoPanelSlotColorData;

            var isZeroQuantity = gizmoBlocks[i].quantity == 0;
            if (isZeroQuantity) {
                colorData = gizmoBlocksNoQuantitytSlotColorData;
            }

            var slotElement = SingleWindow<InventoryMenuController>.instance.CreateNewInventorySlotElement(data, colorData, gizmoBlocksSlotElementParentTransform);
            slotElement.RemovedDragAndDropElements();
            slotElement.EnableNewAlertElement(false);

            // Quantity text is shown for 0 and above and hidden only for negative quantities.
            var quantVisible = gizmoBlocks[i].quantity >= 0;
            slotElement.EnableQuantityText(quantVisible, 0);
            slotElement.Quantity = gizmoBlocks[i].quantity;
            // Lerp of white and clear at 0.5 gives (0.5, 0.5, 0.5, 0.5), so a zero quantity's text
            // is dimmed and half transparent.
            var targetColor = isZeroQuantity
                                ? Color.Lerp(Color.white, Color.clear, 0.5f)
                                : Color.white;
            slotElement.UpdateQuantityTextColor(targetColor);
            slotElement.SetNewAlertElementZPosition(newAlertUIPositionZ);
            // The primary image is widened to 1.6 times the slot width, e.g. 100 becomes 160.
            slotElement.ResizePrimaryImage(slotElement.RectTransform.GetWidth() * 1.6f);

            SetupSlotElementThumbnail(i, slotElement);

            slotElement.ElementIndex = i;
            SetupInfoPanel(i, slotElement, data, colorData);

            slotElement.gameObject.name = "GizmoBlockSlotElement_" + gizmoBlocks[i].FriendlyId;
            SetNewAlert(gizmoBlocks[i], slotElement);

            AddNewSlotElement(slotElement);
        };

        // New models follow the view's current visibility, so building while hidden leaves them
        // hidden. This local variable is separate from the isShown field.
        var isShown = CanvasGroup.IsActiveSelf();
        EnableGizmoBlocksGameObjects(isShown);
    }

    /// <summary>
    /// Looks the block up by index again and builds no model if the index is out of range. The
    /// model goes under a new parent on the slot's card image, whose own image is cleared to
    /// transparent.
    /// </summary>
    protected override void SetupSlotElementThumbnail(int index, InventorySlotElement slotElement) {
        VoxelMetadata voxelMetadata = null;
        if (gizmoBlocksVoxelMetadata.IsGreaterThan(index)) {
            voxelMetadata = gizmoBlocksVoxelMetadata[index];
        }

        if (voxelMetadata == null) { return; }

        var isZeroQuantity = voxelMetadata.quantity == 0;

        GameObject thumbnailsParentGameObject = new GameObject(voxelMetadata.FriendlyId + "_Parent");
        thumbnailsParentGameObject.transform.SetParent(slotElement.PrimaryCardImage.transform);

        var color = Color.clear;
        slotElement.UpdatePrimaryImage(null, color);

        // Turns the model 15 degrees about Y from its current angle. The info panel model gets the
        // same turn.
        thumbnailsParentGameObject.transform.SetLocalEulerAngleY(thumbnailsParentGameObject.transform.localEulerAngles.y + -15f);
        BuildPaletteItem bpi = thumbnailsParentGameObject.AddComponentIfNull<BuildPaletteItem>();
        bpi.SetParent(thumbnailsParentGameObject.transform);

        bpi.SetVoxelMetadata(voxelMetadata);
        GameObject go = voxelMetadata.Create(bpi);

        bpi.transform.ResetLocalScale();
        bpi.transform.SetLocalScale(blockUISmallScale);
        bpi.transform.ResetLocalPosition();
        bpi.transform.SetLocalPositionZ(blockUIPositionZ);

        // Renderer.material gives each renderer its own material instance, so swapping in the
        // no-quantity shader affects only this block's meshes.
        var meshList = go.GetComponentsInChildren<MeshRenderer>();
        if (meshList != null) {
            meshList.ForEach((r) => {
                if (r != null && r.material != null && isZeroQuantity) {
                    r.material.shader = gizmoBlocksNoQuantityShader;
                }
            });
        }

        // The quantity text goes to foregroundUIPositionZ, twice the model's depth, so it stays
        // apart from the block.
        slotElement.SetQuantityTextZPosition(foregroundUIPositionZ);

        // Registered so that Show, Hide and the modal callback toggle it with the rest.
        AddNewGizmoBlocksGameObject(go);
    }

    /// <summary>
    /// If the panel is already open, refreshes its text for the block shown. It then registers an
    /// info-button handler that finds the slot's block by ElementIndex, marks it visited, and fills
    /// the info element. It also builds the large model and sets up the buy button.
    /// </summary>
    private void SetupInfoPanel(int index,
        InventorySlotElement newSlotElement, InventorySlotData data, InventorySlotColorData colorData) {
        if (infoPanel.gameObject.activeSelf && infoPanelGizmoBlock != null) {
            gizmoBlocksInfoElement?.UpdateText(infoPanelGizmoBlock.label, infoPanelGizmoBlock.quantity.ToString());
        }

        newSlotElement.AddInfoButtonEvent(() => {
            EnableInfoPanel(true);

            VoxelMetadata gb = null;
            if (gizmoBlocksVoxelMetadata.IsGreaterThan(newSlotElement.ElementIndex)) {
                gb = gizmoBlocksVoxelMetadata[newSlotElement.ElementIndex];
            }

            if (gb != null) {
                gb.IsNewAlert = false;
                SetNewAlert(gb, newSlotElement, NewAlertState.Visited);
                UpdateParentNewAlertElement();
            }

            if (gizmoBlocksInfoElement != null) {
                gizmoBlocksInfoElement.SlotColorDataUpdatesText = false;
                gizmoBlocksInfoElement.UpdateAllSlotData(data, colorData);
                // gb is null for an out-of-range index, so the text is only updated for a found block.
                if (gb != null) {
                    gizmoBlocksInfoElement.UpdateText(gb.label, gb.quantity.ToString());
                }
                gizmoBlocksInfoElement.UpdateTextColor(Color.white, Color.white);
            }

            // Cleared first so that a lookup that finds nothing leaves no block in the panel, and
            // UE_BuyMoreGizmoBlocks then returns early.
            infoPanelGizmoBlock = null;

            if (gb != null) {
                // The panel model goes under the info element's card image, scaled to
                // blockUILargeScale and placed at the 5x depth.
                GameObject infoPanelParentGameObject = new GameObject(gb.FriendlyId + "_Parent");
                infoPanelParentGameObject.transform.SetParent(gizmoBlocksInfoElement.PrimaryCardImage.transform);

                var color = Color.clear;
                gizmoBlocksInfoElement.UpdatePrimaryImage(null, color);

                BuildPaletteItem bpi = infoPanelParentGameObject.AddComponentIfNull<BuildPaletteItem>();
                bpi.SetParent(infoPanelParentGameObject.transform);

                bpi.SetVoxelMetadata(gb);
                GameObject go = gb.Create(bpi);

                bpi.transform.ResetLocalScale();
                bpi.transform.ResetLocalPosition();
                infoPanelParentGameObject.transform.SetLocalPositionZ(
                    gizmoBlocksInfoPanelBlockUIPositionZ);
                infoPanelParentGameObject.transform.SetLocalScale(blockUILargeScale);
                infoPanelParentGameObject.transform.SetLocalEulerAngleY(
                    infoPanelParentGameObject.transform.localEulerAngles.y +
                    -15f);

                currentInfoPanelGameObject = go;

                // Places the info text 1000 units below the model's local Z.
                gizmoBlocksInfoElement?.UpdateTextPositonZ(go.transform.localPosition.z - 1000f);
                infoPanelGizmoBlock = gb;

                // The buy-more button is shown only when the block's FriendlyId has an SKU entry.
                // Its listeners are cleared so clicks from earlier blocks do not pile up.
                var hasSku = SkuData.BlockIdToSku.ContainsKey(infoPanelGizmoBlock.FriendlyId);
                gizmoBlocksBuyMoreButton.SetActive(hasSku);
                gizmoBlocksBuyMoreButton.RemoveAllListeners();
                gizmoBlocksBuyMoreButton.AddListener(() => {
                });
            }
        });
    }

    /// <summary>
    /// Null entries are skipped; destroyed Unity objects compare equal to null.
    /// </summary>
    public void EnableGizmoBlocksGameObjects(bool enabled) {
        if (gizmoBlocksGameObjects.IsGreaterThanZero()) {
            gizmoBlocksGameObjects.ForEach(item => {
                if (item != null) {
                    item.SetActive(enabled);
                }
            });
        }
    }

    /// <summary>
    /// Entries stay in the list after being destroyed. Later toggles pass over them through the
    /// null check.
    /// </summary>
    public void CleanupGizmoBlocksGameObjects() {
        if (gizmoBlocksGameObjects.IsGreaterThanZero()) {
            gizmoBlocksGameObjects.ForEach(item => {
                if (item != null && item.gameObject != null) {
                    GameObject.DestroyImmediate(item.gameObject);
                }
            });
        }
    }

    /// <summary>
    /// The list is created when null or empty, and a model already in it is not added twice.
    /// </summary>
    public void AddNewGizmoBlocksGameObject(GameObject newGameObject) {
        if (gizmoBlocksGameObjects.IsNullOrEmpty()) {
            gizmoBlocksGameObjects = new List<GameObject>();
        }
        if (!gizmoBlocksGameObjects.Contains(newGameObject)) {
            gizmoBlocksGameObjects.Add(newGameObject);
        }
    }

    /// <summary>
    /// Acts only when a modal closes and the info panel is fully opaque. It brings back the slot
    /// models and the panel model that UE_BuyMoreGizmoBlocks hid.
    /// </summary>
    public override void OnModalWindow(bool modalOpened = true) {
        if (!modalOpened) {
            if (infoPanel?.alpha == 1f) {
                EnableGizmoBlocksGameObjects(true);
                currentInfoPanelGameObject?.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns unless a block is shown whose non-empty FriendlyId maps to an SKU. The 3D models are
    /// hidden before the purchase starts, and the info panel depth is passed as the modal's Z
    /// offset.
    /// </summary>
    public void UE_BuyMoreGizmoBlocks() {
        if (infoPanelGizmoBlock == null || infoPanelGizmoBlock.FriendlyId.IsNullOrEmpty() || !SkuData.BlockIdToSku.ContainsKey(infoPanelGizmoBlock.FriendlyId)) {
            return;
        }
        SkuData gizmoBlockSku = SkuData.BlockIdToSku[infoPanelGizmoBlock.FriendlyId];

        if (gizmoBlockSku != null) {
            EnableGizmoBlocksGameObjects(false);
            currentInfoPanelGameObject?.SetActive(false);
            var quantityPerPurchase = gizmoBlockSku.Package.Quantity;
            SingleMonoBehaviour<MarketplaceController>.instance.ExpressPurchaseIntentNoCheck(gizmoBlockSku, 0);
            SetCurrencyPurchaseModalPositionZ(gizmoBlocksInfoPanelPositionZ);
        }
    }

    /// <summary>
    /// Forwards the offset to the marketplace controller when an instance exists.
    /// </summary>
    private void SetCurrencyPurchaseModalPositionZ(float offset) {
        SingleMonoBehaviour<MarketplaceController>.instance?.SetPositionZOffsetForPurchaseConfirmModal(offset);
    }
}
