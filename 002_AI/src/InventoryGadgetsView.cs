/*
 * Drives the gadget tab of the inventory: it fetches the player's gadgets from the server, stores
 * them in InventoryManager, builds one tier panel per entry in the level-to-tier dictionary, and
 * puts one slot element per gadget under the panel for its tier. UpdateViewRoutine runs these
 * steps in order: it waits for manager data, refetches, waits for the game-state flag, then builds
 * the panels and creates or rebuilds the slot elements. Each gadget's new-alert state is keyed by
 * tier and tier index, and HasChildrenNewAlertsOn rolls these up. Tapping a slot either fills a
 * loadout slot that is waiting for a selection or opens the gadget info menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using EvviNex.TRoutines;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.Assertions;
public class InventoryGadgetsView : InventoryBaseView<GadgetRecord>
{
    /// <summary>
    /// One routine handle is shared by GetPlayersGadgets and UpdateViewRoutine, so each fetch goes
    /// through Restart on the same handle.
    /// </summary>
    private TRoutine getPlayersGadgetsTRoutine = TRoutine.Null;

    [SerializeField] private Transform gadgetsTierPanelsParentTransform;
    [SerializeField] [AssetsOnly] private InventoryGadgetsTierPanel gadgetsTierPanelPrefab;
    [SerializeField] private Sprite[] tierSprites;
    [ReadOnly] [SerializeField] private List<InventoryGadgetsTierPanel> gadgetsTierPanels;

    protected List<GadgetState> previousGadgetStates;

    protected override int minCurrentSlotDataIndex => 1;
    /// <summary>
    /// For tier 2, index 3 the key is the prefix followed by "Gadget_2-3".
    /// </summary>
    protected override string GetNewAlertLookupKey(GadgetRecord item) => $"{newAlertLookupKeyPrefix}Gadget_{item.GetTierAndTierIndex().tier}-{item.GetTierAndTierIndex().tierIndex}";

    protected override bool HasChildrenNewAlertsOn()
    {
        var gadgetCache = InventoryManager.GadgetRecordCache;

        // Slot element i is matched to cache entry i, so the check runs only when both are
        // non-empty and the same length; any mismatch reports no alerts.
        if(gadgetCache.IsGreaterThanZero() && slotElements.IsGreaterThanZero() && gadgetCache.Length == slotElements.Count)
        {
            var isOn = false;
            // Every element is visited, and the result is true if at least one reports New.
            slotElements.For((i, element) =>
            {
                var lookupKey = GetNewAlertLookupKey(gadgetCache[i]);

                if(element.GetNewAlertIsOn(lookupKey) == NewAlertState.New)
                    isOn = true;
            });

            return isOn;
        }
        return false;
    }

    private void SetNewAlert(GadgetRecord gadgetRecord, InventorySlotElement element)
    {
        var lookupKey = GetNewAlertLookupKey(gadgetRecord);
        var current = element.GetNewAlertIsOn(lookupKey);

        // The first two tier-1 gadgets are forced to Visited and never show an alert. Owned or
        // unlocked gadgets stay Visited once visited and are otherwise New. All other gadgets are
        // Unvisited.
        if(gadgetRecord.GetTierAndTierIndex().tier == 1 && gadgetRecord.GetTierAndTierIndex().tierIndex.IsEqualToOneOfThese(1, 2))
        {
            current = NewAlertState.Visited;
        }
        else if(gadgetRecord.State.IsEqualToOneOfThese(GadgetState.OWNED, GadgetState.UNLOCKED))
        {
            current = current == NewAlertState.Visited ? NewAlertState.Visited : NewAlertState.New;
        }
        else
        {
            current = NewAlertState.Unvisited;
        }

        element.SetNewAlertIsOn(lookupKey, current);
    }

    /// <summary>
    /// Writes the given state directly, without the rules above; the tap handler uses it to mark a
    /// gadget Visited.
    /// </summary>
    private void SetNewAlert(GadgetRecord gadgetRecord, InventorySlotElement element, NewAlertState state)
    {
        var lookupKey = GetNewAlertLookupKey(gadgetRecord);
        element.SetNewAlertIsOn(lookupKey, state);
    }

    public override void Show(Action onShow = null)
    {
        // The alerts and the base Show run only when the canvas is not already active; drag
        // cleanup runs on every call.
        if (!CanvasHider.IsActiveSelf(CanvasGroup))
        {
            isShown = true;

            SetAllAlerts();

            base.Show(onShow);
        }
        DragAndDropItem.ForceCleanup();
    }

    public override void Hide(Action onHide = null)
    {
        // The same guard applies when hiding, while the menu controller's view cleanup runs on
        // every call.
        if (CanvasHider.IsActiveSelf(CanvasGroup))
        {
            isShown = false;

            StopUpdateView();
            
            SetAllAlerts();

            base.Hide(onHide);
        }
        SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
    }

    public void GetPlayersGadgets(Action onComplete = null)
    {
        getPlayersGadgetsTRoutine = getPlayersGadgetsTRoutine.Restart(GetPlayersGadgetsRoutine(onComplete));
    }

    IEnumerator GetPlayersGadgetsRoutine(Action onComplete = null)
    {
        // There is no failure callback; only the success handler writes the caches. A two-frame
        // wait then runs before onComplete.
        yield return u.Server.GetPlayersGadgets(OnGetPlayersGadgetsSucceeded, null);
        yield return TRoutine.WaitFrames(2);

        onComplete?.Invoke();
    }

    protected override IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null)
    {
        yield return null;

        // The cache must already be non-empty, along with the other two flags, before the refetch
        // below replaces it.
        yield return new WaitUntil(() => InventoryManager.GadgetsInitialized && ProgressionDataManager.HasForceFactorResponse && !UGen.IsNullOrEmpty(InventoryManager.GadgetRecordCache));

        getPlayersGadgetsTRoutine = getPlayersGadgetsTRoutine.Restart(GetPlayersGadgetsRoutine());
        yield return getPlayersGadgetsTRoutine.Wait();

        yield return TRoutine.WaitFrames(2);

        // Polls the game-state flag once per frame.
        while (!isUpdateGameState)
            yield return null;

        var gadgets = InventoryManager.GadgetRecordCache;

        if(gadgets.IsGreaterThanZero())
        {
            ResetGetCurrentSlotDataIndex();

            // The callback runs before panels and slot elements are built, so callers cannot
            // expect the elements to exist yet.
            onComplete?.Invoke();

            CreateGadgetsTierPanels();

            //Filter out the 'null' gadget
            var gadgetFilteredCache = InventoryManager.GadgetRecordCache
                                    .Where(item => item != null && item.GadgetItemData != null).ToArray();

            // With no elements, they are created. If the count differs or forceUpdate is set (the
            // non-short-circuit | evaluates both sides), everything is rebuilt. Otherwise the
            // existing elements are kept.
            if(!slotElements.IsGreaterThanZero())
            {
                CreateAllSlotElements(gadgetFilteredCache);
            }
            else if (!(slotElements.Count == gadgetFilteredCache.Length) | forceUpdate)
            {
                CleanupSlotElements();
                CreateAllSlotElements(gadgetFilteredCache);
            }

            SetupAllAlertsOnStartup(gadgets);
        }
    }

    private void CreateGadgetsTierPanels()
    {
        // Panels are instantiated only once; later calls just re-check each panel's lock state
        // against the current level.
        if(!gadgetsTierPanels.IsGreaterThanZero())
        {
            gadgetsTierPanels = gadgetsTierPanels ?? new List<InventoryGadgetsTierPanel>();

            InventoryManager.PlayerLevelToShowGadgetTierDictionary.ForEach(item =>
            {
                var gadgetsTierPanel = Instantiate(gadgetsTierPanelPrefab, gadgetsTierPanelsParentTransform);
                gadgetsTierPanel.Tier = item.Key;
                gadgetsTierPanel.LevelToUnlock = item.Value;

                // The sprite index is the number of panels added so far, passed through ClampIndex
                // against tierSprites.
                var spriteIndex = gadgetsTierPanels.Count.ClampIndex(tierSprites);
                gadgetsTierPanel.UpdateTierImage(tierSprites[spriteIndex]);

                // Called after LevelToUnlock is assigned, because the unlock check compares
                // against it.
                gadgetsTierPanel.ProcessIfTierUnlocked();

                // Tier 2 with unlock level 10 is named "GadgetsTierPanel_2-10".
                gadgetsTierPanel.name = $"GadgetsTierPanel_{gadgetsTierPanel.Tier}-{item.Value}";
                gadgetsTierPanels.Add(gadgetsTierPanel);
            });
        }
        else
        {
            gadgetsTierPanels.ForEach(item => item.ProcessIfTierUnlocked());
        }
    }

    private InventoryGadgetsTierPanel GetTierPanel(int tier)
    {
        // Matches on the Tier value assigned in CreateGadgetsTierPanels, so each gadget's tier
        // needs a panel there.
        return gadgetsTierPanels.Where(item => item.Tier == tier).FirstElement();
    }

    protected override void CreateAllSlotElements(GadgetRecord[] gadgets)
    {
        if (gadgets.IsGreaterThanZero())
        {
            var count = gadgets.Length;
            for (var i = 0; i < count; i++)
            {
                if (gadgets[i] == null)
                    continue;

                //Find the Panel to add to based on the tier
                var gadgetTierPanel = GetTierPanel(gadgets[i].tier);

                // The element is parented under its tier panel's slot container, not under a
                // shared list.
                var element = SingleWindow<InventoryMenuController>.instance.CreateNewInventorySlotElement(gadgetTierPanel.SlotElementParentTransform);
                element.EnableNewAlertElement(false);
                element.EnableQuantityText(false);

                var data = GetCurrentSlotData();
                element.ElementIndex = i;
                element.UpdateSlotData(data);
                // Both images become slot width × multiplier × the gadget's own scale; width 100,
                // multiplier 0.8 and scale 1.25 give 100.
                element.ResizePrimaryImage(element.RectTransform.GetWidth() * primaryImageSizeMultipliier * gadgets[i].GadgetItemData.SpriteImageScale);
                element.ResizeHiddenImage(element.RectTransform.GetWidth() * primaryImageSizeMultipliier * gadgets[i].GadgetItemData.SpriteImageScale);

                // i is used here as an index into InventoryManager.GadgetRecordCache, so the array
                // passed in must line up with that cache position by position.
                SetupSlotElementAndThumbnail(i, element);
                SetNewAlert(gadgets[i], element);
                AddNewSlotElement(element);
            }
        }
    }


    /// <summary>
    /// Clears the primary image to transparent, looks up the record by index in the cache, and
    /// wires two closures that capture both the record and the element.
    /// </summary>
    public void SetupSlotElementAndThumbnail(int index, InventorySlotElement gadgetSlotElement)
    {
        gadgetSlotElement.UpdatePrimaryImage(Color.clear);

        //Get this gadget from the Gadget Record
        var gadgetRecord = InventoryManager.GadgetRecordCache[index];

        var tierAndIndex = GadgetItemData.GetTierAndIndexLookupString(gadgetRecord.GadgetItemData);
        gadgetSlotElement.name = $"GadgetSlotElement_{tierAndIndex}";

        //This click action is to see if a button is clicked to select a gadget piece for the loadout
        System.Action tappedAction = () => 
        {
            //NOTE: Should only set to 'Visited' when the player pops up the gadget info, as it basically says they acknowledged the gadget info
            if (gadgetRecord.State.IsEqualToOneOfThese(GadgetState.OWNED, GadgetState.UNLOCKED))
            {
                // Only owned or unlocked gadgets are marked Visited on tap; the parent tab's alert
                // is then recomputed.
                SetNewAlert(gadgetRecord, gadgetSlotElement, NewAlertState.Visited);
                UpdateParentNewAlertElement();
            }

            //PROCESS TAP ON A GADGET TO EQUIP FOR LOADOUT
            //Only do it if the player tapped on a Slot Element, NOT the View Button
            var isToPushGadgetInfoMenu = true;
            // When a loadout slot is waiting for a selection and this slot's draggable element
            // allows dragging, the tap assigns the gadget to that slot instead of opening the info
            // menu.
            if (IsAnyLoadoutElementTappedToSelect())
            {
                var inventoryDraggableElement = gadgetSlotElement.GetComponentInChildren<InventoryDraggableElement>(true);
                if(inventoryDraggableElement != null && inventoryDraggableElement.IsDragAllowed)
                {
                    isToPushGadgetInfoMenu = false;
                    UpdateLoadoutElementTappedToSelect(inventoryDraggableElement);
                }
            }

            if(isToPushGadgetInfoMenu)
            {
                ResetLoadoutElementTappedToSelectToggles();
                SingleWindow<InventoryGadgetInfoMenuController>.instance?.Push(gadgetRecord);
            }
        };

        //This click action is for the VIEW button
        System.Action viewAction = () =>
        {
            // The two callbacks turn the ready-to-purchase panel off and back on around the info
            // menu.
            SingleWindow<InventoryGadgetInfoMenuController>.instance?.Push(gadgetRecord, () =>
            {
                //Turn Off Ready To Purchase
                gadgetSlotElement.EnableReadyToPurchasePanel(false);
            }, () =>
            {
                //Turn On Ready to Purchase
                gadgetSlotElement.EnableReadyToPurchasePanel(true);
            });
        };

        gadgetSlotElement.UpdateGadgetSlotElement(gadgetRecord, tappedAction, viewAction);
    }

    public void RefreshLoadoutElements()
    {
        var count = LoadoutElements.Length;
        for (var i = 0; i < count; i++)
        {
            var loadoutElement = LoadoutElements[i];
            // A null entry ends the loop, so elements after it are not refreshed.
            if (loadoutElement == null)
                return;

            loadoutElement.RefreshThumbnail();
        }
    }

    void OnGetPlayersGadgetsSucceeded(GadgetsResponse response)
    {
        // A null response leaves all caches unchanged.
        if (response == null)
        {
            return;
        }

        InventoryManager.NonFilteredGadgetRecordCache = response.gadgets;
        // The unfiltered cache keeps every entry. The filtered one drops the first entry, entries
        // without item data, and entries with LevelToShowAt above 20, so 20 is kept and 21 is not.
        InventoryManager.GadgetRecordCache = response.gadgets.Skip(1).Where(item => item.GadgetItemData != null && item.LevelToShowAt <= 20).ToArray();

        // ToDictionary throws if two rarities or two tiers share a key.
        InventoryManager.GadgetRaritiesDictionary = response.rarities.Select(item => item.idTitlePair).ToDictionary(t => t.Key, t => t.Value);
        InventoryManager.GadgetTiersDictionary = response.tiers.Select(item => item.idTitlePair).ToDictionary(t => t.Key, t => t.Value);
    }
}
