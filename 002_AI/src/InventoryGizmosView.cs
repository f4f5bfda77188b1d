/*
 * Shows the player's saved gizmo records as a grid of slot elements, with an optional row of demo
 * gizmos below it. Taps on a slot lead to building a new gizmo, opening the inspector, or editing
 * the starter gizmo. UpdateViewRoutine waits for isUpdateGameState, then rebuilds the slots from
 * InventoryManager.GizmoRecordCache only when no slots exist, the counts differ or an update is
 * forced. Slot i is paired with cache entry i by index, so alert checks, thumbnails and the
 * inspector index all depend on the cache order. New-alert state is stored under a per-gizmo key
 * and is recomputed from each record's IsNewAlert flag.
 */
using System;
using Sirenix.Serialization;
using System.Collections.Generic;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using MiniGame;

public class InventoryGizmosView : InventoryBaseView<GizmoRecord>
{
    #region SerializeFields and Properties

    [SerializeField] InventorySlotElement createNewGizmoSlotElement;

    Transform gizmoSlotElementParentTransform => createNewGizmoSlotElement.transform.parent;

    [SerializeField] InventorySlotColorData gizmoSlotColorData;

    [SerializeField] Transform demoGizmoSlotElementParentTransform;

    [SerializeField] GameObject gizmoMarketplaceHeader;
    /// <summary>
    /// Upper limit on generated slots; CreateAllSlotElements stops at cache index 60, so records
    /// beyond that get no slot.
    /// </summary>
    const int maxGizmosAllowed = 60;

    /// <summary>
    /// Also used as the index for a brand-new gizmo in BuildGizmo; it is 0 while slotElements is
    /// null.
    /// </summary>
    public int GizmoCount => slotElements?.Count ?? 0;
    #endregion

    #region InventoryBaseView Methods

    /// <summary>
    /// For a record with id 7 this yields the prefix followed by "Gizmo_7"; the same key also
    /// becomes the slot's GameObject name.
    /// </summary>
    protected override string GetNewAlertLookupKey(GizmoRecord item)
    {
        return newAlertLookupKeyPrefix + "Gizmo_" + item.id;
    }

    /// <summary>
    /// Slot i is compared against cache record i, so the check only runs when both are non-empty
    /// and equally long; otherwise it returns false. Every slot is visited, and any single slot in
    /// the New state makes the result true.
    /// </summary>
    protected override bool HasChildrenNewAlertsOn()
    {
        var gizmos = InventoryManager.GizmoRecordCache;
        if(gizmos.IsGreaterThanZero() && slotElements.IsGreaterThanZero() && gizmos.Length == slotElements.Count)
        {
            var result = false;

            slotElements.For((i, element) =>
            {
                var alertLookupKey = GetNewAlertLookupKey(gizmos[i]);
                var isOn = element.GetNewAlertIsOn(alertLookupKey);
                if (isOn == NewAlertState.New)
                {
                    result = true;
                }
            });

            return result;
        }

        return false;
    }

    #endregion

    #region InventoryBaseView Overrides

    public override void Show(Action onShow = null)
    {
        // Only acts when the canvas group is inactive, so a repeated Show does not reset alerts
        // again; the drag cleanup below runs on every call.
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
        // Stops any pending view update before hiding, and only when visible; CleanupAllViews
        // below runs even if the view was already hidden.
        if (CanvasHider.IsActiveSelf(CanvasGroup))
        {
            isShown = false;
            StopUpdateView();
            SetAllAlerts();
            base.Hide(onHide);
        }

        SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
    }
    #endregion

    // Unity Event
    public void UE_CreateNewGizmo()
    {
        // Loadouts are saved first because the branch below can leave the inventory to load the
        // gizmo builder.
        InventoryManager.SaveCurrentLoadouts();

        if (LoginManager.hasSavedGizmo)
        {
            UGen.GALogEvent("GizmoAdd");

            // GizmoCount is one past the last slot, so FindGizmoRecord normally finds nothing
            // there and BuildGizmo starts a new, freshly named gizmo.
            BuildGizmo(GizmoCount);

            UGen.GALogTimedEvent("InventoryExit", "EntryInInventory");
            // Each Commons timed event is only closed when its start time was recorded, meaning a
            // value above zero.
            if (GameStateManager.IsCommonsOutpost && UGen.GetEventTime("MiscEnterCommons") > 0)
            {
                UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons");
            }
            if (GameStateManager.IsCommonsOutpost && UGen.GetEventTime("InventoryEnterCommons") > 0)
            {
                UGen.GALogTimedEvent("InventoryExitCommons", "InventoryEnterCommons");
            }
        }
        else
        {
            // edit starter gizmo
            EditStarterGizmo();
        }
    }

    void EditStarterGizmo()
    {
        var instance = PersistantSingletonMonobehaviour<NUXManager>.instance;
        // While onboarding is active and the PlayAssociation target is not completed, a
        // notification replaces the editor.
        if (instance.isActive && !instance.HasCompletedTarget(NUXTarget.PlayAssociation))
        {
            var widgetTransform = SingleWindow<InventoryMenuController>.instance.transform.parent;
            // Placing the notification right after the widget makes it draw above it; for example,
            // a widget at sibling index 3 puts the notification at 4.
            var onTopIndex = widgetTransform.GetSiblingIndex() + 1;
            SingleWindow<GenericNotificationManager>.instance.ShowAndSetParent("To build Gizmos", "Play a Battle Match", widgetTransform, onTopIndex);
        }
        else
        {
            SingleMonoBehaviour<SaveLoadManager>.instance?.EditStarterGizmo();
        }
    }

    private void BuildGizmo(int index)
    {
        InventoryManager.IsReturningFromGizmoBuild = true;

        var record = SaveLoadManager.FindGizmoRecord(index);
        // An existing record at the index is reopened; otherwise a LevelId is made from a new name
        // from GetNewGizmoName.
        var levelId = record != null ? new LevelId(record) : new LevelId(InventoryManager.GetNewGizmoName());

        SingleMonoBehaviour<GameStateManager>.instance.LoadGizmo(levelId);
    }

    #region CreateButtonsRoutine Methods

    protected override IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null)
    {
        // Waits one frame, then polls each frame until the game state update flag is set, before
        // reading the caches.
        yield return null;

        while (!isUpdateGameState)
        {
            yield return null;
        }

        var gizmos = InventoryManager.GizmoRecordCache;

        if (gizmos.IsGreaterThanZero())
        {
            RefreshLoadouts();

            // Example: with 5 slots and a cache of 6 after a new gizmo is saved, the counts
            // differ, so every slot is destroyed and rebuilt. With equal counts and no force, the
            // existing slots stay and only their alerts are refreshed.
            if (!slotElements.IsGreaterThanZero())
            {
                CreateAllSlotElements(gizmos);
            }
            else if (slotElements.Count != gizmos.Length || forceUpdate)
            {
                CleanupSlotElements();
                CreateAllSlotElements(gizmos);
            }

            SetupAllAlertsOnStartup(gizmos);
        }

        var hasUsedGizmoDemo = PlayerPrefs.GetInt("hasUsedGizmoDemoKey", 0) > 0;

        gizmos = InventoryManager.DemoGizmoRecordCache;
        // The demo row is built at most once per view, because of the null check, and only after
        // the "hasUsedGizmoDemoKey" pref is set.
        if (hasUsedGizmoDemo && gizmos.IsGreaterThanZero() && demoSlotElements == null)
        {
            CreateAllDemoSlotElements(gizmos);
        }

        // In PvP outposts the demo row and the marketplace header are hidden.
        demoGizmoSlotElementParentTransform.gameObject.SetActive(!GameStateManager.IsPvPOutpost);
        gizmoMarketplaceHeader.SetActive(hasUsedGizmoDemo && !GameStateManager.IsPvPOutpost);
        // Rebuilds the slots' grandparent layout immediately instead of waiting for Unity's
        // deferred pass, before the scroll position is reset.
        LayoutRebuilder.ForceRebuildLayoutImmediate(gizmoSlotElementParentTransform.parent as RectTransform);
        ResetScrollRect();
    }

     protected override void CreateAllSlotElements(GizmoRecord[] gizmos)
     {
        for (int i = 0, length = gizmos.Length; i < length; i++)
        {
            if (i >= maxGizmosAllowed)
                break;

             var newSlotElement = SingleWindow<InventoryMenuController>.instance.CreateNewInventorySlotElement(gizmoSlotElementParentTransform);
             newSlotElement.EnableNewAlertElement(false);
             newSlotElement.EnableQuantityText(false);

             // Each slot first copies all of the create-new template's data, then overrides the
             // slot data, colors and image size.
             newSlotElement.UpdateAllSlotData(createNewGizmoSlotElement);
             newSlotElement.UpdateSlotData(GetCurrentSlotData());
             newSlotElement.UpdateSlotColorData(gizmoSlotColorData);
             newSlotElement.ResizePrimaryImage(newSlotElement.RectTransform.GetWidth() * primaryImageSizeMultipliier);
             SetupSlotElementThumbnail(i, newSlotElement);

             newSlotElement.ElementIndex = i;
             newSlotElement.ElementId = gizmos[i].id;

             // The handler looks the record up by the stored ElementId rather than by the loop
             // index, so it reads the cache as it is at tap time. If a loadout element is waiting
             // for a tap-to-select and this slot has a draggable child, the tap fills that loadout
             // instead of opening the inspector.
             newSlotElement.AddInfoButtonEvent(() =>
             {
                var gizmoRecord = InventoryManager.GetGizmoRecordById(newSlotElement.ElementId);
                if(gizmoRecord != null)
                {
                    gizmoRecord.IsNewAlert = false;
                    SetNewAlert(gizmoRecord, newSlotElement);
                }
                

                var shouldResetToggles = true;
                if (IsAnyLoadoutElementTappedToSelect())
                {
                    var draggableElement = newSlotElement.GetComponentInChildren<InventoryDraggableElement>(true);
                     if (draggableElement != null)
                     {
                        shouldResetToggles = false;
                        UpdateLoadoutElementTappedToSelect(draggableElement);
                     }
                }

                if (shouldResetToggles)
                {
                    ResetLoadoutElementTappedToSelectToggles();

                    InventoryManager.CurrentGizmoIndex = newSlotElement.ElementIndex;
                    if (LoginManager.hasSavedGizmo)
                    {
                        // Lists every cache index for the inspector to slide through; for example,
                        // 3 records give [0, 1, 2].
                        SingleWindow<GizmoInspector>.instance.slideIndices = new List<int>();
                        for (int gizmoIndex = 0; gizmoIndex < InventoryManager.GizmoRecordCache.Length; gizmoIndex++)
                        {
                            SingleWindow<GizmoInspector>.instance.slideIndices.Add(gizmoIndex);
                        }
                        SingleWindow<GizmoInspector>.instance?.OpenOwened();
                    }
                    else
                    {
                        EditStarterGizmo();
                    }
                }
             });

             var alertLookupKey = GetNewAlertLookupKey(gizmos[i]);
             newSlotElement.gameObject.name = alertLookupKey;
             SetNewAlert(gizmos[i], newSlotElement);
             AddNewSlotElement(newSlotElement);
         }

         // Keeps the create-new template ahead of all the generated slots in the layout order.
         createNewGizmoSlotElement.transform.SetAsFirstSibling();
     }

    protected void CreateAllDemoSlotElements(GizmoRecord[] gizmos)
    {
        // Replaces any previous list with one demo element per record.
        demoSlotElements = new List<InventoryDemoGizmoElement>();
        for (int i = 0; i < gizmos.Length; i++)
        {
            var newDemoSlotElement = SingleWindow<InventoryMenuController>.instance.CreateNewDemoGizmoElement(demoGizmoSlotElementParentTransform);
            newDemoSlotElement.SetDemoGizmoRecord(gizmos[i]);
            demoSlotElements.Add(newDemoSlotElement);
        }
    }

    void SetNewAlert(GizmoRecord gizmoRecord, InventorySlotElement element)
    {
        var alertLookupKey = GetNewAlertLookupKey(gizmoRecord);
        var isOn = element.GetNewAlertIsOn(alertLookupKey);

        // Starter gizmos have their flag cleared on the record itself, so they never show a new
        // alert; the stored state is always overwritten from IsNewAlert.
        if (gizmoRecord.IsStarterGizmo)
        {
            gizmoRecord.IsNewAlert = false;
        }

        isOn = gizmoRecord.IsNewAlert ? NewAlertState.New : NewAlertState.Seen;

        element.SetNewAlertIsOn(alertLookupKey, isOn);
    }

    protected override void SetupSlotElementThumbnail(int index, InventorySlotElement gizmoSlotElement)
    {
        var dataId = index;
        GizmoRecord gizmoRecord = null;
        if (InventoryManager.GizmoRecordCache.IsGreaterThan(dataId))
        {
            gizmoRecord = InventoryManager.GizmoRecordCache[dataId];
        }

        // The image is cleared to transparent first, so a slot with no record at its index stays
        // blank. SetThumbnail delivers the sprite through a callback.
        var clearColor = Color.clear;

        gizmoSlotElement.UpdatePrimaryImage(null, clearColor);

        if (gizmoRecord == null)
            return;

        gizmoRecord?.SetThumbnail(sprite => {

            gizmoSlotElement?.UpdatePrimaryImage(sprite);

        });
    }
    #endregion
}
