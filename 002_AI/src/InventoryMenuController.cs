/*
 * Runs the inventory window as a singleton with five tabbed views: gadgets, gizmos, gizmo blocks,
 * gizmo stats blocks and currency. Each view is reached through a toggle and a lazily built
 * dictionary keyed by InventoryType. Opening or closing the window first clears every view's
 * canvases and drag state. Closing also saves loadouts and prefs and logs timed analytics events
 * paired with the ones logged on entry. The controller merges every view's new-item flag into one
 * navigation alert, builds slot elements from prefabs, and steps through slot shape and colour
 * data with static indices shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using EvviNex;
using UnityEngine;

public class InventoryMenuController : SingleWindow<InventoryMenuController>
{
	[SerializeField]
	private InventoryGadgetsView gadgetsView;
	
	[SerializeField]
	private InventoryGizmosView gizmosView;
	
	[SerializeField]
	private InventoryGizmoStatsBlocksView gizmoStatsBlocksView;

	[SerializeField]
	private InventoryGizmoBlocksView gizmoBlocksView;
	
	[SerializeField]
	private InventoryCurrencyView currencyView;
	[SerializeField]
	private RectTransform loadoutViewsPanel;
	
	[SerializeField]
	private CanvasGroup infoPanelsParent;
	
	[SerializeField]
	private UGenToggle defaultToggle;

	[SerializeField]
	private ButtonEvent closeButton;
	
	[SerializeField]
	private UGenToggle[] toggles;
	
	[SerializeField]
	[AssetsOnly]
	private InventorySlotElement inventorySlotElementPrefab;
	
	[SerializeField]
	private InventoryDemoGizmoElement inventoryDemoGizmoElementPrefab;
	
	[SerializeField]
	private CanvasGroup[] infoPanels;

	private static int slotDataLength => (SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetCollection()).Length;

	/// <summary>
	/// Built on first access through ViewDictionary and rebuilt whenever it is null or empty;
	/// values are the serialized views and may be null, so callers use ?. on them.
	/// </summary>
	private Dictionary<InventoryType, IInventoryView> viewDictionary;
	private Dictionary<InventoryType, IInventoryView> ViewDictionary => GetViewDictionary();

	private Dictionary<InventoryType, IInventoryView> GetViewDictionary()
	{
		if (viewDictionary.IsNullOrEmpty())
		{
			viewDictionary = new Dictionary<InventoryType, IInventoryView>();
			viewDictionary.Add(InventoryType.Gadgets, gadgetsView);
			viewDictionary.Add(InventoryType.Gizmos, gizmosView);
			viewDictionary.Add(InventoryType.GizmoBlocks, gizmoBlocksView);
			viewDictionary.Add(InventoryType.GizmoStatsBlocks, gizmoStatsBlocksView);
			viewDictionary.Add(InventoryType.Currency, currencyView);			
		}

		return viewDictionary;
	}
	

	
	public static InventorySlotData CurrentSlotData => GetCurrentSlotData();

	private static int slotColorDataLength => (SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotColorData.GetCollection()).Length;

	public static InventorySlotColorData CurrentSlotColorData => GetCurrentSlotColorData();

	/// <summary>
	/// Both indices start at -1 so the first increment lands on 0 before wrapping; every read of
	/// CurrentSlotData or CurrentSlotColorData advances them, so reading a property twice yields
	/// two different entries.
	/// </summary>
	private static int currentSlotDataIndex = -1;
	private static int currentSlotColorDataIndex = -1;
	
	/// <summary>
	/// With isDebug false here, Push(bool) always opens the gizmos tab and ignores its argument.
	/// </summary>
	public override bool isDebug => false;
	
	public override void Push(bool isModal = false)
	{
		if (isDebug)
		{
			PushGizmoStatsBlocksView();
			return;
		}
		PushGizmosView();
		
	}

	public void PushGadgetsView()
	{
		Push(InventoryType.Gadgets);
	}
	
	public void PushGizmosView()
	{
		Push(InventoryType.Gizmos);
	}

	public void QuickAccessBuildNew()
	{
		gizmosView.UE_CreateNewGizmo();
	}
	
	public void PushGizmoStatsBlocksView()
	{
		Push(InventoryType.GizmoStatsBlocks);
	}
	
	public void PushGizmoBlocksView()
	{
		Push(InventoryType.GizmoBlocks);
	}
	
	public void PushCurrencyView()
	{
		Push(InventoryType.Currency);
	}

	public void Push(InventoryType type)
	{
		// These event names are the keys that Pop later passes to GALogTimedEvent and
		// GetEventTime, so renaming one here breaks the matching exit timing.
		UGen.GALogCohortEvent("EntryInInventory");
		if (LoginManager.IsD0)
		{
			BellaRenAnalytics.SendCohortEvent("D0EntryInInventory");
		}

		if (GameStateManager.IsCommonsOutpost)
		{
			BellaRenAnalytics.SendCohortEvent("MiscEnterCommons");
			
			UGen.GALogEvent("InventoryEnterCommons");
		}
		
		UpdateCloseButtonPositionZ(0f);
		// Order matters: views are cleared and gizmos data is refreshed before the base window
		// shows. ResetToggles then hides every view and clears all toggles, so only the toggle set
		// below ends up on.
		ResetAllViewCanvases();
		UpdateInventory();
		// isModal is not a parameter of this overload; it resolves to a member inherited from the
		// base window.
		base.Push(isModal);
		ResetToggles(false);
		UpdateNewAlerts();

		// The type's integer value minus one picks the toggle, so toggles must be ordered by
		// InventoryType value starting at 1; for example, a value of 2 turns on toggles[1].
		int index = ((type.ToInt() - 1));
		toggles[index].Toggle.isOn = true;
	}
	
	public override void Pop()
	{
		UpdateCloseButtonPositionZ(0f);
		ResetAllViewCanvases();
		base.Pop();
		ResetToggles(false);
		gizmoStatsBlocksView?.ForceHide();
		gizmoBlocksView?.ForceHide();
		// Saving happens after the views are hidden and cleaned, so loadouts and prefs are written
		// once per close, including any changes made while the window was open.
		InventoryManager.SaveCurrentLoadouts();
		TokenRecord.SavePrefs();
		VoxelMetadata.SaveGizmoBlocksPrefs();
		
		UGen.GALogTimedEvent("InventoryExit", "EntryInInventory", false);
		
		if (GameStateManager.IsCommonsOutpost)
		{
			// Exit timings are logged only when the matching entry event has a recorded time above
			// zero, so no exit is paired with a missing entry.
			if (UGen.GetEventTime("MiscEnterCommons", true) > 0f) 
			{
				UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons", false);
			}

			if (UGen.GetEventTime("InventoryEnterCommons", true) > 0f)
			{
				UGen.GALogTimedEvent("InventoryExitCommons", "InventoryEnterCommons", false);
			}
		}

		
		// Loadouts that IsLessThanValue(3) accepts are reported as having empty slots.
		if (InventoryManager.CurrentGadgetLoadout.IsLessThanValue(3))
		{
			UGen.GALogEvent("GadgetSlotsEmpty");
		}
		
		if (InventoryManager.CurrentGizmoLoadout.IsLessThanValue(3))
		{
			UGen.GALogEvent("GizmoSlotsEmpty"); 
		}
		
	}
	
	public override void OnModalWindow(bool modalOpened = true)
	{
		gizmoBlocksView?.OnModalWindow(modalOpened);
		gizmoStatsBlocksView?.OnModalWindow(modalOpened);
	}
	
	public override void OnNetworkError()
	{
		ResetAllViewCanvases();
		base.OnNetworkError();
		// Block game objects are switched off after the base error handling, in addition to the
		// canvas reset.
		gizmoBlocksView?.EnableGizmoBlocksGameObjects(false);
		gizmoStatsBlocksView?.EnableGizmoBlocksGameObjects(false);

	}

	private void UpdateInventory()
	{
		UpdateInventory(InventoryType.Gizmos, true);
	}

	public void UpdateNewAlerts()
	{
		// Uses non-short-circuit |, so every view's UpdateParentNewAlertElement runs and refreshes
		// its own alert, even after an earlier view has already returned true.
		var gadgetShowAlert = gadgetsView.UpdateParentNewAlertElement();
		var gizmoShowAlert = gizmosView.UpdateParentNewAlertElement();
		var gizmoStatsBlockShowAlert = gizmoStatsBlocksView.UpdateParentNewAlertElement();
		var gizmoBlockShowAlert = gizmoBlocksView.UpdateParentNewAlertElement();
		var currencyShowAlert = currencyView.UpdateParentNewAlertElement();
		var showAlert = gadgetShowAlert | gizmoShowAlert | 
		                gizmoStatsBlockShowAlert | gizmoBlockShowAlert | currencyShowAlert;
		
		HUDBehaviour<NavigationPanel>.instance.ShowAlertFor(NavigationNotificationType.Inventory, showAlert);
	}

	/// <summary>
	/// onComplete reaches only the gadgets view, in its own case and in the default case; for other
	/// types this method never invokes it. The default case refreshes both gadgets and gizmos.
	/// </summary>
	public void UpdateInventory(InventoryType type, bool forceUpdate, Action onComplete = null)
	{
		switch (type)
		{
			case InventoryType.None:
				break;
			case InventoryType.Gadgets:
				gadgetsView?.UpdateView(forceUpdate, onComplete);
				break;
			case InventoryType.Gizmos:
				gizmosView?.UpdateView(forceUpdate);
				break;
			case InventoryType.GizmoStatsBlocks:
				gizmoStatsBlocksView?.UpdateView(forceUpdate);
				break;
			case InventoryType.GizmoBlocks:
				gizmoBlocksView?.UpdateView(forceUpdate);
				break;
			case InventoryType.Currency:
				currencyView?.UpdateView(forceUpdate);
				break;
			default:
				gadgetsView?.UpdateView(forceUpdate, onComplete);
				gizmosView?.UpdateView(forceUpdate);
				break;
		}
		
		UpdateNewAlerts();
	}

	
	private void HideAllViews()
	{
		// Keys are copied to an array first, and ViewDictionary is looked up again for each key
		// through the getter.
		var keyArray = ViewDictionary.Keys.ToArray();
		if (keyArray == null) return;
		keyArray.ForEach(k => 
		{
			ViewDictionary[k]?.Hide();
		});

	}

	/// <summary>
	/// Turns off each view's canvas group, loadout view and info panel and runs its Cleanup, then
	/// clears any drag-and-drop item still in progress.
	/// </summary>
	private void ResetAllViewCanvases()
	{
		var keyArray = ViewDictionary.Keys.ToArray();
		if (keyArray == null) return;
		keyArray.ForEach(k => 
		{
			var view = ViewDictionary[k];
			view?.EnableCanvasGroup(false);
			view?.EnableLoadoutView(false);
			view?.EnableInfoPanel(false);
			view?.Cleanup();
		});
		
		DragAndDropItem.ForceCleanup();
	}

	public void CleanupAllViews()
	{
		ResetAllViewCanvases();
	}

	private void ResetToggles(bool isDefaultToggle)
	{
		HideAllViews();
		toggles?.ForEach(t =>
		{
			t.Toggle.isOn = false;
		});
		// Set after all toggles are cleared, so the default toggle ends in the requested state;
		// every call here passes false.
		defaultToggle.Toggle.isOn = isDefaultToggle;
	}

	public void EnableLoadoutViews(bool enabled)
	{
		loadoutViewsPanel.gameObject.SetActive(enabled);
	}
	
	public void EnableInfoPanelsParent(bool enabled)
	{
		infoPanelsParent.Enable(enabled);
	}

	public void EnableInfoPanels(bool enabled)
	{
		infoPanels.ForEach(item =>
		{
			item.Enable(enabled);	
		});
	}

	public void UpdateCloseButtonPositionZ(float newPositionZ)
	{
		closeButton?.SetLocalPositionZ(newPositionZ);
	}

	public void EnableGizmoStatsBlocksGameObjects(bool enabled)
	{
		gizmoStatsBlocksView?.EnableGizmoBlocksGameObjects(enabled);
	}

	public InventoryDemoGizmoElement CreateNewDemoGizmoElement(Transform newParent = null)
	{
		return Instantiate(inventoryDemoGizmoElementPrefab, newParent);
	}

	public InventorySlotElement CreateNewInventorySlotElement(Transform newParent = null)
	{
		return Instantiate(inventorySlotElementPrefab, newParent);
	}

	public InventorySlotElement CreateNewInventorySlotElement(InventorySlotData slotData, 
		InventorySlotColorData colorData, Transform newParent = null)
	{
		var slot = Instantiate(inventorySlotElementPrefab, newParent);
		slot.UpdateAllSlotData(slotData, colorData);
		return slot;
	}
	
	public InventorySlotElement CreateNewInventorySlotElement(InventorySlotData slotData, 
		InventorySlotColorData colorData, Sprite primarySprite, Transform newParent = null)
	{
		var slot = Instantiate(inventorySlotElementPrefab, newParent);
		// The primary sprite is assigned before the slot and colour data are applied.
		slot.UpdatePrimarySprite(primarySprite);
		slot.UpdateAllSlotData(slotData, colorData);
		return slot;
	}
	
	
	
	private static InventorySlotData GetCurrentSlotData()
	{
		currentSlotDataIndex++;
		currentSlotDataIndex = currentSlotDataIndex.WrapIndex((SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetCollection()));
		// Mathf.Max(1, …) means entry 0 of the slot data collection is never returned; a wrapped
		// result of 0 becomes 1.
		currentSlotDataIndex = Mathf.Max(1, currentSlotDataIndex);
		return SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetData(currentSlotDataIndex);
	}
	
	private static InventorySlotColorData GetCurrentSlotColorData()
	{
		var slotColorData = (SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotColorData.GetCollection());
		currentSlotColorDataIndex++;
		// Unlike slot data, index 0 is allowed here, so colour entries are used from the first
		// onward.
		currentSlotColorDataIndex = currentSlotColorDataIndex.WrapIndex(slotColorData);
		return slotColorData[currentSlotColorDataIndex];
	}

	public void GetPlayersGadgets(Action onComplete = null)
	{
		gadgetsView?.GetPlayersGadgets(onComplete);
	}

	public void RefreshGadgetThumbnails()
	{
		gadgetsView?.RefreshLoadoutElements();
	}

	public void OnStartup()
	{
		// Events are initialised before gizmos, and the gizmos view is then force-refreshed.
		InventoryManager.InitalizeEventsOnStartup();
		InventoryManager.InitializeGizmosOnStartup();
		UpdateInventory(InventoryType.Gizmos, true);

	}
	
	#region Dev_Cheats

	/// <summary>
	/// Shows the current player level read-only in the Odin inspector.
	/// </summary>
	[OdinSerialize, ReadOnly]
	public int PlayerLevel => (InventoryManager.PlayerCurrentLevel);
	
	public void DecreasePlayerLevel()
	{
		// Subtracts 10 minus the remainder: level 23 has remainder 3, drops by 7 and becomes 16,
		// so no refresh; level 20 drops by 10 to 10 and gadgets are refreshed.
		var tenths_remainder = InventoryManager.PlayerCurrentLevel % 10;
		InventoryManager.PlayerCurrentLevel -= (10 - tenths_remainder);
		if (InventoryManager.PlayerCurrentLevel % 10 == 0)
		{
			InventoryManager.UpdateInventory(InventoryType.Gadgets, true);
		}
	}
	
	public void IncreasePlayerLevel()
	{
		// Rounds up to the next multiple of 10: level 23 rises by 7 to 30, and level 20 rises to
		// 30; both trigger the gadgets refresh.
		var tenths_remainder = InventoryManager.PlayerCurrentLevel % 10;
		InventoryManager.PlayerCurrentLevel += (10 - tenths_remainder);
		if (InventoryManager.PlayerCurrentLevel % 10 == 0)
		{
			InventoryManager.UpdateInventory(InventoryType.Gadgets, true);
		}
	}
	
	#endregion
}
