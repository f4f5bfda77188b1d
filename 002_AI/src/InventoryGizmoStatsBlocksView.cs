/*
 * Shows the player's gizmo stats blocks as inventory slots grouped into tier panels, and puts a
 * rotated 3D model of each block inside its slot card. UpdateViewRoutine waits for save, catalog
 * and progression data, then builds the tier panels, the slot elements and their alerts. The
 * sorted block array is rebuilt from InventoryManager.GizmoStatsBlocksCache on every read, and
 * slot element i is always paired with entry i of that order. The 3D models are kept in one list
 * and shown or hidden with the view, but they stay hidden while the info menu is pushed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class InventoryGizmoStatsBlocksView : InventoryBaseView<VoxelMetadata>
{
	[SerializeField, Sirenix.OdinInspector.AssetsOnlyAttribute]
	private InventorySlotColorData infoPanelSlotColorData = null;

	[SerializeField, Sirenix.OdinInspector.AssetsOnlyAttribute]
	private InventorySlotColorData gizmoStatsBlocksNoQuantitySlotColorData = null;

	[SerializeField, Sirenix.OdinInspector.AssetsOnlyAttribute]
	private Shader gizmoStatsBlocksNoQuantityShader = null;

	[SerializeField]
	private Transform gizmoStatsTierPanelsParentTransform = null;

	[SerializeField, Sirenix.OdinInspector.AssetsOnlyAttribute]
	private InventoryGizmoStatsTierPanel gizmoStatsTierPanelPrefab = null;

	[SerializeField]
	private Sprite[] tierSprites = null;

	private EvviNex.TRoutines.TRoutine updateGizmoStatsBlocksTRoutine = EvviNex.TRoutines.TRoutine.Null;

	[SerializeField, Sirenix.OdinInspector.ReadOnlyAttribute]
	private List<InventoryGizmoStatsTierPanel> gizmoStatsTierPanels = null;

	private List<GameObject> gizmoBlocksGameObjects = null;

	/// <summary>
	/// Base depth for the block models; the other depths are multiples of it. With -100, the
	/// quantity text foreground is -200, the info panel is -400 and the info panel block is -500.
	/// </summary>
	[SerializeField]
	private float blockUIPositionZ = -100f;

	private const float uiOffsetZ = 2f;

	[SerializeField, Sirenix.OdinInspector.ReadOnlyAttribute]
	private float foregroundUIPositionZ => 2f * blockUIPositionZ;

	[SerializeField]
	private float blockUISmallScale = 360f;

	[SerializeField]
	private float blockUILargeScale = 1200f;

	[SerializeField]
	private float newAlertUIPositionZ = -300f;

	private VoxelMetadata infoPanelGizmoBlock = null;

	[SerializeField, Sirenix.OdinInspector.ReadOnlyAttribute]
	private float gizmoBlocksInfoPanelPositionZ => 4f * blockUIPositionZ;

	[SerializeField, Sirenix.OdinInspector.ReadOnlyAttribute]
	private float gizmoBlocksInfoPanelBlockUIPositionZ => 5f * blockUIPositionZ;

	public override bool isDebug => false;

	/// <summary>
	/// Every read re-sorts the cache, so callers that index it several times take a local copy
	/// first, as UpdateViewRoutine does.
	/// </summary>
	private VoxelMetadata[] gizmoStatsBlocksVoxelMetadata => GetGizmoStatsBlocksVoxelMetadata();

	private VoxelMetadata[] GetGizmoStatsBlocksVoxelMetadata()
	{
		var gizmoStats = InventoryManager.GizmoStatsBlocksCache?.ToArray();
		if (isDebug && gizmoStats.IsGreaterThanZero() && gizmoStats != null)
		{
			gizmoStats.ForEach(i =>
			{
			});
		}

		// Sorts by owned status, then rarity, tier, block state and the sort field, so later keys
		// only break ties. This order sets the slot index of each block, and it returns null when
		// the cache is null.
		return gizmoStats?
			.OrderBy(x => x.OwnedStatusForSorting)
			.ThenBy(x => x.rarity)
			.ThenBy(x => x.GizmoStatsTier)
			.ThenBy(z => z.GizmoStatsBlockState)
			.ThenBy(y => y.sort)
			.Select(z => z)
			.ToArray();
	}

	/// <summary>
	/// Builds one key per block from its FriendlyId, so blocks with the same FriendlyId share one
	/// alert state.
	/// </summary>
	protected override string GetNewAlertLookupKey(VoxelMetadata item) => newAlertLookupKeyPrefix + $"GizmoStatsBlocks_{item.FriendlyId}";

	protected override bool HasChildrenNewAlertsOn()
	{
		var gizmoStatsBlocks = gizmoStatsBlocksVoxelMetadata;
		// The pairing of element i with block i holds only when the counts match; if they differ,
		// no alert is reported.
		if (gizmoStatsBlocks.IsGreaterThanZero() && slotElements.IsGreaterThanZero() && gizmoStatsBlocks.Length == slotElements.Count)
		{
			var isOn = false;
			slotElements.For((i, element) =>
			{
				var key = GetNewAlertLookupKey(gizmoStatsBlocks[i]);
				if (element.GetNewAlertIsOn(key) == NewAlertState.New) { isOn = true; }
			});

			return isOn;
		}
		return false;
	}

	private void SetNewAlert(VoxelMetadata voxelMetadata, InventorySlotElement element)
	{
		// Looks up the first block in the current sorted list with the same voxelType and sets its
		// alert to New or NotNew from its IsNewAlert flag.
		var matchingVoxelMetdata = gizmoStatsBlocksVoxelMetadata.Where(i => i.voxelType == voxelMetadata.voxelType).FirstElement();
		var keyName = GetNewAlertLookupKey(matchingVoxelMetdata);
		var oldAlertState = element.GetNewAlertIsOn(keyName);
		var newAlertState = oldAlertState = matchingVoxelMetdata.IsNewAlert ? NewAlertState.New : NewAlertState.NotNew;
		element.SetNewAlertIsOn(keyName, newAlertState);
	}

	/// <summary>
	/// Sets an explicit state; the tap handler uses it to mark a block as Visited.
	/// </summary>
	private void SetNewAlert(VoxelMetadata voxelMetadata, InventorySlotElement element, NewAlertState state)
	{
		var keyName = GetNewAlertLookupKey(voxelMetadata);
		element.SetNewAlertIsOn(keyName, state);
	}

	public override void EnableInfoPanel(bool enabled)
	{
		// Enables the shared container but turns every info panel off, so that only this view's
		// own panel is switched on.
		SingleWindow<InventoryMenuController>.instance?.EnableInfoPanelsParent(enabled);
		SingleWindow<InventoryMenuController>.instance?.EnableInfoPanels(false);
		infoPanel?.Enable(enabled);
	}

	public void UpdateInfoPanelColorData()
	{
	}

	protected int GetElementIndex(InventorySlotElement element)
	{
		int elementIndex = -1;
		// IndexOf gives -1 for an element that isn't in the list, so both paths return -1 when
		// there is no match.
		if (slotElements.IsGreaterThanZero()) { return slotElements.IndexOf(element); }
		return elementIndex;
	}

	public override void Show(Action onShow = null)
	{
		// The canvas check means alerts, models and orthographic mode are set up only when the
		// view goes from hidden to shown. Drag cleanup runs on every call.
		if (!CanvasGroup.IsActiveSelf())
		{
			isShown = true;
			SetAllAlerts();
			EnableGizmoBlocksGameObjects(true);
			UIManager.SetOrthographic(true);
			base.Show(onShow);
		}
		DragAndDropItem.ForceCleanup();
	}

	public override void Hide(Action onHide = null)
	{
		if (CanvasGroup.IsActiveSelf())
		{
			isShown = false;
			// Alerts are refreshed before the parent alert so the parent shows their latest state.
			// Prefs are saved on every real hide.
			SetAllAlerts();
			UpdateParentNewAlertElement();
			EnableGizmoBlocksGameObjects(false);
			UIManager.SetOrthographic(false);
			VoxelMetadata.SaveGizmoBlocksPrefs();
			base.Hide(onHide);
		}
		SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
	}

	public override void Cleanup()
	{
		ForceHide();
	}

	/// <summary>
	/// Restores only the models and the camera mode; the canvas and isShown are left as they are.
	/// </summary>
	public void ForceHide()
	{
		EnableGizmoBlocksGameObjects(false);
		UIManager.SetOrthographic(false);
	}

	protected override void SetElementAlert(InventorySlotElement element)
	{
		/* DISABLING THIS BECAUSE THE CALL TO THIS METHOD WAS BASED ON THE "SetNewAlerts" METHOD IN INVENTORY BASE VIEW,
		 * WHICH RESULTS IN NEW ALERTS GETTING SET WHEN REHIDRATING THE INVENTORY MENU */
	}

	protected override IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null)
	{
		// The first yield delays by one frame. The loop then checks every frame until save
		// prefabs, game state, the cache and the voxel catalog are all ready.
		yield return null;
		while (!SaveLoadManager.HasPrefabs || !isUpdateGameState || InventoryManager.GizmoStatsBlocksCache == null
			|| Daldatec.Catalog.Voxels.Metadata == null || !Daldatec.Catalog.Voxels.IsInitialized)
		{
			yield return null;
		}

		yield return new WaitUntil(() => ProgressionDataManager.HasForceFactorResponse);
		if (gizmoStatsBlocksVoxelMetadata.IsGreaterThanZero())
		{
			ResetGetCurrentSlotDataIndex();
			UpdateInfoPanelColorData();
			infoPanel?.transform?.SetLocalPositionZ(gizmoBlocksInfoPanelPositionZ);
			// onComplete fires before the tier panels and slots are built, so the caller resumes
			// while the slot list may still be empty or stale.
			onComplete?.Invoke();

			CreateGizmoStatsTierPanels();
			var gizmoStatsBlocksVoxelMetadataComplete = gizmoStatsBlocksVoxelMetadata;

			// Slots are rebuilt only when none exist yet, when the block count has changed, or
			// when forceUpdate is set; otherwise the existing ones are kept.
			if (!slotElements.IsGreaterThanZero())
			{
				CreateAllSlotElements(gizmoStatsBlocksVoxelMetadataComplete);
			}
			else if (slotElements.Count != gizmoStatsBlocksVoxelMetadataComplete.Length || forceUpdate)
			{
				CleanupSlotElements();
				CreateAllSlotElements(gizmoStatsBlocksVoxelMetadataComplete);
			}

			SetupAllAlertsOnStartup(gizmoStatsBlocksVoxelMetadataComplete);
		}
	}

	private void CreateGizmoStatsTierPanels()
	{
		// The panels are created only once, one per entry of the unlock-level lookup and in that
		// lookup's order. Later calls only re-check whether each tier is unlocked.
		if (!gizmoStatsTierPanels.IsGreaterThanZero())
		{
			var unlockLevelToTierLookup = DataCollectionManager.instance.GizmoData.UnlockLevelToTierLookup;
			var count = unlockLevelToTierLookup.Count;
			gizmoStatsTierPanels ??= new List<InventoryGizmoStatsTierPanel>();
			unlockLevelToTierLookup?.ForEach(item =>
			{
				var tierPanelListCount = gizmoStatsTierPanels.Count;
				var newTierPanel = Instantiate(gizmoStatsTierPanelPrefab, gizmoStatsTierPanelsParentTransform);
				newTierPanel.LevelToUnlock = item.Key;
				newTierPanel.Tier = item.Value;
				// The position in the panel list picks the tier sprite, clamped against
				// tierSprites.
				var index = tierPanelListCount.ClampIndex(tierSprites);
				newTierPanel.UpdateTierImage(tierSprites[index]);
				newTierPanel.ProcessIfTierUnlocked();
				newTierPanel.gameObject.name = $"GizmoStatsTierPanel_{newTierPanel.Tier}-{item.Key}";
				gizmoStatsTierPanels.Add(newTierPanel);
				// Panels from the fifth one on are created but deactivated; for the fifth panel,
				// tierPanelListCount is 4.
				if (tierPanelListCount >= 4) { newTierPanel.SetActive(false); }
			});
		}
		else
		{
			gizmoStatsTierPanels.ForEach(item =>
			{
				item.ProcessIfTierUnlocked();
			});
		}
	}

	private InventoryGizmoStatsTierPanel GetTierPanel(int tier) =>
		gizmoStatsTierPanels.Where(item => item.Tier == tier).FirstElement();

	/// <summary>
	/// Each non-null block gets a slot under the panel of its tier. ElementIndex keeps its sorted
	/// position, which SetupSlotElementAndThumbnail reads back.
	/// </summary>
	protected override void CreateAllSlotElements(VoxelMetadata[] gizmoStats)
	{
		if (gizmoStats.IsGreaterThanZero())
		{
			var count = gizmoStats.Length;
			for (var i = 0; i < count; i++)
			{
				if (gizmoStats[i] != null)
				{
					var parent = GetTierPanel(gizmoStats[i].GizmoStatsTier);
					var newElement = SingleWindow<InventoryMenuController>.instance.CreateNewInventorySlotElement(parent.SlotElementParentTransform);
					newElement.EnableNewAlertElement(false);
					// A negative quantity hides the quantity text; zero still shows it.
					var shouldShowTextOnAlert = gizmoStats[i].quantity >= 0;
					newElement.EnableQuantityText(shouldShowTextOnAlert);
					newElement.Quantity = gizmoStats[i].quantity;
					var slotData = GetCurrentSlotData();
					newElement.ElementIndex = i;
					newElement.UpdateSlotData(slotData);
					newElement.ResizePrimaryImage(newElement.RectTransform.GetWidth() * primaryImageSizeMultipliier);
					newElement.ResizeHiddenImage(newElement.RectTransform.GetWidth() * primaryImageSizeMultipliier);
					SetupSlotElementAndThumbnail(i, newElement);
					SetNewAlert(gizmoStats[i], newElement);
					AddNewSlotElement(newElement);
				}
			}

			// Tier panels are re-processed after the slots are added, because their unlocked
			// height is set from the number of slot children.
			gizmoStatsTierPanels?.ForEach(t => t.ProcessIfTierUnlocked());
		}

		var canvasIsEnabled = CanvasGroup.IsActiveSelf();
		// New models take on the canvas state, so slots built while the view is hidden don't show
		// their models.
		EnableGizmoBlocksGameObjects(canvasIsEnabled);
	}

	public void SetupSlotElementAndThumbnail(int index, InventorySlotElement slotElement)
	{
		slotElement.UpdatePrimaryImage(Color.clear);
		VoxelMetadata gizmoStatsBlock = null;

		// The slot is named before the null check, so a slot without a block still gets a readable
		// name.
		if (gizmoStatsBlocksVoxelMetadata.IsGreaterThan(index)) { gizmoStatsBlock = gizmoStatsBlocksVoxelMetadata[index]; }
		var gizmoStatsRecord = gizmoStatsBlocksVoxelMetadata[index];
		var voxelLabel = gizmoStatsRecord.label;

		slotElement.gameObject.name = $"GizmoStatsSlotElement_{voxelLabel}";

		if (gizmoStatsBlock == null) { return; }
		var areStatsHidden = gizmoStatsBlock.GizmoStatsBlockState == GizmoStatsBlockState.HIDDEN;

		// Creates a holder under the card image, turns it 15 degrees about Y and builds the block
		// model through a BuildPaletteItem. The model is then scaled to blockUISmallScale and
		// moved back to blockUIPositionZ.
		var parentGO = new GameObject($"{gizmoStatsBlock.FriendlyId}_Parent");
		parentGO.transform.SetParent(slotElement.PrimaryCardImage.transform);
		var noColor = Color.clear;
		slotElement.UpdatePrimaryImage(null, noColor);

		parentGO.transform.SetLocalEulerAngleY(parentGO.transform.localEulerAngles.y + -15f);
		var item = parentGO.AddComponentIfNull<BuildPaletteItem>();
		item.SetParent(parentGO.transform);
		item.SetVoxelMetadata(gizmoStatsBlock);
		var block = gizmoStatsBlock.Create(item);
		item.transform.ResetLocalScale();
		item.transform.SetLocalScale(blockUISmallScale);
		item.transform.ResetLocalPosition();
		item.transform.SetLocalPositionZ(blockUIPositionZ);

		// Blocks with hidden stats keep their model but have its holder deactivated.
		if (areStatsHidden) { parentGO.SetActive(false); }
		// Moves the quantity text to twice the block depth so it draws in front of the model.
		slotElement.SetQuantityTextZPosition(foregroundUIPositionZ);
		AddNewGizmoBlocksGameObject(block);

		System.Action tapAction = () =>
		{
			// Only owned or unlocked blocks are marked Visited and update the parent alert. Models
			// are hidden before the info menu is pushed so they don't show through it.
			if (gizmoStatsRecord.GizmoStatsBlockState.IsEqualToOneOfThese(
				new GizmoStatsBlockState[2] { GizmoStatsBlockState.OWNED, GizmoStatsBlockState.UNLOCKED }))
			{
				SetNewAlert(gizmoStatsRecord, slotElement, NewAlertState.Visited);
				UpdateParentNewAlertElement();
			}
			ResetLoadoutElementTappedToSelectToggles();
			EnableGizmoBlocksGameObjects(false);
			SingleWindow<InventoryGizmoStatsBlocksInfoMenuController>.instance?.Push(gizmoStatsRecord, false);
		};

		System.Action toggleAction = () =>
		{
			// Pushes the info menu with two callbacks: the first hides the slot's
			// ready-to-purchase panel and the second shows it.
			SingleWindow<InventoryGizmoStatsBlocksInfoMenuController>.instance?.Push(gizmoStatsRecord, false, 
				() =>
				{
					slotElement.EnableReadyToPurchasePanel(false);
				}, 
				() =>
				{
					slotElement.EnableReadyToPurchasePanel(true);
				});
		};

		slotElement.UpdateGizmoStatsSlotElement(gizmoStatsRecord, tapAction, toggleAction);
	}

	public void EnableGizmoBlocksGameObjects(bool enabled)
	{
		if (enabled)
		{
			var gizmoStatsInfoMenu = SingleWindow<InventoryGizmoStatsBlocksInfoMenuController>.instance;
			// A request to show the models is changed to hide while the info menu is pushed.
			// Destroyed entries are skipped.
			if (gizmoStatsInfoMenu != null && gizmoStatsInfoMenu.isPushed) { enabled = false; }
		}
		if (gizmoBlocksGameObjects.IsGreaterThanZero())
		{
			gizmoBlocksGameObjects.ForEach(item =>
			{
				if (item != null)
				{
					item.SetActive(enabled);
				}
			});
		}
	}

	public void CleanupGizmoBlocksGameObjects()
	{
		if (gizmoBlocksGameObjects.IsGreaterThanZero())
		{
			gizmoBlocksGameObjects.ForEach(item =>
			{
				if (item != null && item.gameObject != null)
				{
					// Destroys the objects at once, not at the end of the frame.
					DestroyImmediate(item.gameObject);
				}
			});
		}
	}

	public void AddNewGizmoBlocksGameObject(GameObject newGameObject)
	{
		// An empty list is also replaced, and duplicate objects are ignored.
		if (gizmoBlocksGameObjects.IsNullOrEmpty()) { gizmoBlocksGameObjects = new List<GameObject>(); }
		if (!gizmoBlocksGameObjects.Contains(newGameObject)) { gizmoBlocksGameObjects.Add(newGameObject); }
	}

	public override void OnModalWindow(bool modalOpened = true)
	{
		if (!modalOpened)
		{
			// When a modal closes, the models come back only if the info panel is fully opaque.
			if (infoPanel?.alpha == 1)
			{
				EnableGizmoBlocksGameObjects(true);
			}
		}
	}

	private void SetCurrencyPurchaseModalPositionZ(float offset) =>
		SingleMonoBehaviour<MarketplaceController>.instance?.SetPositionZOffsetForPurchaseConfirmModal(offset);
}
