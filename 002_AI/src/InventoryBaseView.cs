/*
 * Generic base for an inventory tab whose slots represent items of type T, shown and hidden
 * through its CanvasGroup together with an info panel and a loadout view. Hide also restarts the
 * slot-style cycle and calls SaveLoadoutToServer, which subclasses override. Subclasses build slot
 * elements through CreateAllSlotElements and AddNewSlotElement. The alert helpers pair
 * slotElements[i] with the i-th item to form new-alert lookup keys. UpdateView runs the virtual
 * UpdateViewRoutine through a TRoutine restarted on each call. GetCurrentSlotData cycles through
 * the global InventorySlotData collection so that successive slots receive different styles.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvviNex.UI;
using Sirenix.OdinInspector;
using Null = EvviNex.TRoutines.TRoutine;
using EvviNex.TRoutines;
using static UGen;
using EvviNex;

/// <summary>
/// Base class that represents a view of a inventory window. 
/// </summary>
public class InventoryBaseView<T> : BellaRenUIBaseBehaviour, IInventoryView
{
    #region Fields
    [SerializeField] protected float primaryImageSizeMultipliier = 1.6f;
    [SerializeField] private CanvasGroup loadoutView;

    /// <summary>
    /// Not read or written anywhere in this class.
    /// </summary>
    protected bool isShown = false;
    private InventoryLoadoutElement[] loadoutElements;

   
    [SerializeField] protected CanvasGroup infoPanel;
    [SerializeField] protected NewAlertElement parentNewAlertElement;

    // This is the index the found and used on startup to show default information on the inventory
    private const int defaultSlotDataIndex = 2;

    protected InventoryLoadoutElement[] LoadoutElements => this.GetLoadoutElements();
    /// <summary>
    /// Searches loadoutView on first use, including inactive children, and caches the array.
    /// Loadout elements added later are not picked up, and a null loadoutView yields null and is
    /// searched again on the next call.
    /// </summary>
    private InventoryLoadoutElement[] GetLoadoutElements() 
    {
        if (loadoutElements == null) 
        {
            loadoutElements = loadoutView?.GetComponentsInChildren<InventoryLoadoutElement>(true);
        }
        return loadoutElements;
    }

    /// <summary>
    /// Sent to the menu controller as the close button's Z position each time the loadout view is
    /// toggled.
    /// </summary>
    [PropertyOrder(95), SerializeField] private float loadoutOffsetZ;

    // slotElements stores the size of the full grid itself
    [PropertyOrder(125), SerializeField, ReadOnly] protected List<InventorySlotElement> slotElements;
    protected List<InventoryDemoGizmoElement> demoSlotElements;

    protected virtual bool HasChildrenNewAlertsOn()
    {
        return false;
    }

    /// <summary>
    /// When slotElements is null, this reports true (Unvisited) without asking
    /// HasChildrenNewAlertsOn. The key is the runtime type name plus a suffix, for example
    /// "InventoryGizmosViewNewAlertElement".
    /// </summary>
    public virtual bool UpdateParentNewAlertElement()
    {
        bool hasChildAlertsOn = true;
        if (slotElements != null) 
        {
            hasChildAlertsOn = HasChildrenNewAlertsOn();
        }
        
        this.parentNewAlertElement.SetState(this.GetType().ToString() + "NewAlertElement", hasChildAlertsOn ? NewAlertState.Unvisited : NewAlertState.Visited);

        return hasChildAlertsOn;
    }

    public void SetParentNewAlertElementToVisited() 
    {
        this.parentNewAlertElement.SetState(this.GetType().ToString() + "NewAlertElement", NewAlertState.Visited);
    }

    /// <summary>
    /// Starts at the default, but GetCurrentSlotData increments before reading, so the first style
    /// read after a reset is index 3 when the collection is large enough.
    /// </summary>
    private int currentSlotDataIndex = defaultSlotDataIndex;

    private int slotDataLength => SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetCollection().Length;

    /// <summary>
    /// Not a plain getter: every read advances currentSlotDataIndex and can return a different
    /// asset.
    /// </summary>
    public InventorySlotData CurrentSlotData => GetCurrentSlotData();
    protected bool isUpdateGameState => (LoginManager.user.isActivated && SingleMonoBehaviour<SplashScreen>.instance.IsVisible) || OvermapManager.IsStartup
                                        || (NetworkManager.isPreLobby && (WindowManager.hasAnyOpenWindow || OvermapManager.IsOverMapVisible) && (GameStateManager.IsInOutpost || GameStateManager.IsBuildOutpost))
                                        || NetworkManager.isPersonalDaldatec;

    private TRoutine updateViewTRoutine = Null.Null;
    protected bool isStartup = true;
    #endregion

    protected virtual int minCurrentSlotDataIndex => 1;
    protected virtual string newAlertLookupKeyPrefix => "InventorySlotElement";
    protected virtual string GetNewAlertLookupKey(T item) => item.ToString();

    protected void ResetGetCurrentSlotDataIndex()
    {
        currentSlotDataIndex = defaultSlotDataIndex;
    }

    protected InventorySlotData GetCurrentSlotData()
    {
        ++currentSlotDataIndex;
        // Keeps the index between minCurrentSlotDataIndex (1 by default) and the collection's last
        // index, so index 0 is never chosen unless a subclass lowers the minimum.
        currentSlotDataIndex = currentSlotDataIndex.Wrap(minCurrentSlotDataIndex, SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetCollection().Length - 1);
        return SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotData.GetData(currentSlotDataIndex);
    }

    protected void ResetScrollRect()
    {
        var scrollRect = this.GetComponentInChildren<ScrollRect>(true);
        if (scrollRect != null)
        {
            // A value of 1 scrolls the ScrollRect to its top.
            scrollRect.verticalNormalizedPosition = 1;
        }
    }

    public virtual void EnableInfoPanel(bool enabled)
    {
        SingleWindow<InventoryMenuController>.instance?.EnableInfoPanelsParent(enabled);
        infoPanel?.Enable(enabled);
    }

    public void EnableLoadoutView(bool enabled) 
    {
        EnableLoadoutViewCanvasGroup(enabled);
        loadoutView?.SetActive(enabled);

        SingleWindow<InventoryMenuController>.instance?.UpdateCloseButtonPositionZ(loadoutOffsetZ);
    }

    public void EnableLoadoutViewCanvasGroup(bool enabled)
    {
        loadoutView?.Enable(enabled);
    }

    public bool IsAnyLoadoutElementTappedToSelect()
    {
        return LoadoutElements?.Any(element => element.IsTapToSelect) ?? false;
    }


    public void SetLoadoutElementTappedToSelect(int index)
    {
        if (this.LoadoutElements != null)
        {
            // Clamps the requested index into the array's range, and only clicks the element if it
            // is not already in tap-to-select mode.
            int i = index.ClampIndex(this.LoadoutElements);

            if (this.LoadoutElements[i].IsTapToSelect == false)
            {
                this.LoadoutElements[i]?.UE_OnButtonClicked();
            }
        }
    }

    protected void ResetLoadoutElementTappedToSelectToggles()
    {
        this.LoadoutElements?.ForEach(element =>
        {
            element?.ResetElementForTapToSelectToggles();
        });
    }

    protected void RefreshLoadouts()
    {
        this.LoadoutElements?.ForEach(element =>
        {
            element?.RefreshLoadoutIfElementIsDeleted();
        });
    }

    protected virtual void UpdateLoadoutElementTappedToSelect(InventoryDraggableElement element)
    {
        if (this.LoadoutElements == null || element == null) { return; }

        // Picks the first non-null loadout element in tap-to-select mode, or -1 if there is none.
        // It then places the dragged element into that slot without the extra behaviour the false
        // argument turns off, and resets its toggles.
        var selectedIndex = this.LoadoutElements.Select((s, i) => new
                                                    {
                                                        i,
                                                        s
                                                    })
                                                    .Where(t => t.s != null && t.s.IsTapToSelect)
                                                    .Select(t => t.i)
                                                    .FirstElement(-1);

        if (selectedIndex != -1)
        {
            this.LoadoutElements[selectedIndex].UpdateElementInLoadout(element, false);
            this.LoadoutElements[selectedIndex].ResetElementForTapToSelectToggles();
        }
    }

    public virtual void Show(Action onShow = null)
    {
        // Returns early when the group is already active, in which case onShow is not invoked.
        if (base.CanvasGroup.IsActiveSelf()) { return; }

        // Logs one cohort event that depends on which concrete inventory view is opening.
        GALogCohortEventWithCondition("EntryInInvGizmos", this.GetType() == typeof(InventoryGizmosView), true);
        GALogCohortEventWithCondition("EntryInInvParts", this.GetType() == typeof(InventoryGizmoBlocksView), true);
        GALogCohortEventWithCondition("EntryInInvTokens", this.GetType() == typeof(InventoryCurrencyView), true);

        ResetScrollRect();
        EnableInfoPanel(false);
        // Resets scroll and info panel and shows the loadout before the view's own canvas group is
        // enabled.
        EnableLoadoutView(true);

        this.CanvasGroup.Enable(true);
        onShow?.Invoke();
    }

    public virtual void Hide(Action onHide = null)
    {
        // Returns early when already hidden, skipping both the save and onHide.
        if (this.CanvasGroup.IsActiveSelf() == false) { return; }

        EnableInfoPanel(false);
        EnableLoadoutView(false);

        this.CanvasGroup.Enable(false);

        // Resets the style index so the next show starts the slot-style cycle from the default
        // again.
        ResetGetCurrentSlotDataIndex();

        SaveLoadoutToServer();
        onHide?.Invoke();
    }

    public virtual void Cleanup() { }

    public void UE_Show()
    {
        Show();
    }

    public void UE_Hide()
    {
        Hide();
    }

    public virtual void SaveLoadoutToServer() { }

    protected void StopUpdateView()
    {
        updateViewTRoutine.Stop();
    }

    public void UpdateView(bool forceViewUpdate, Action onComplete = null)
    {
        // Each call restarts updateViewTRoutine with a new UpdateViewRoutine, passing
        // executeInline as false.
        updateViewTRoutine = updateViewTRoutine.Restart(UpdateViewRoutine(forceUpdate: forceViewUpdate, onComplete), executeInline: false);
    }

    protected virtual IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null)
    {
        yield return null;
    }

    protected virtual void CreateAllSlotElements(T[] dataForSlotElements) { }

    protected virtual void AddNewSlotElement(InventorySlotElement newSlotElement)
    {
        if (slotElements == null)
        {
            slotElements = new();
        }

        // Adding the same element twice has no effect, and the list is created on first use.
        if (!slotElements.Contains(newSlotElement))
        {
            slotElements.Add(newSlotElement);
        }
    }

    protected virtual void CleanupSlotElements()
    {
        if (slotElements.IsGreaterThanZero())
        {
            // Destroys each slot's GameObject immediately before clearing the list; when the list
            // has no entries it is replaced with a new empty one.
            slotElements.ForEach(g => DestroyImmediate(g.gameObject));
            slotElements.Clear();
        }
        else
        {
            slotElements = new();
        }
    }

    protected virtual void SetupSlotElementThumbnail(int index, InventorySlotElement slotElement) { }

    public void HideAllAlerts()
    {
        this.slotElements?.ForEach(e =>
        {
            e.EnableNewAlertElement(false);
        });
    }

    public void SetAllAlerts()
    {
        this.slotElements?.ForEach(e =>
        {
            SetElementAlert(e);
        });
    }

    public virtual void OnStartup() { }

    protected void SetupAllAlertsOnStartup(T[] elements) 
    {
        // Runs only once per instance. elements is indexed in step with slotElements, so it needs
        // at least as many entries as there are slots.
        if (isStartup) 
        {
            if (this.slotElements != null)
            {
                this.slotElements.For((i, element) =>
                {
                    var lookupId = GetNewAlertLookupKey(elements[i]);
                    element.SetupNewAlertOnStartup(lookupId);
                });
            }

            isStartup = false;
        }
    }

    protected void ResetAllAlerts(T[] elements) 
    {
        if (this.slotElements != null)
        {
            // Unlike the startup setup, this runs on every call and marks every slot Unvisited
            // under its item's lookup key, with the same index pairing.
            this.slotElements.For((i, element) =>
            {
                var lookupId = GetNewAlertLookupKey(elements[i]);
                element.SetNewAlertIsOn(lookupId, NewAlertState.Unvisited);
            });
        }
    }

    protected virtual void SetElementAlert(InventorySlotElement element) { }

    public virtual void OnModalWindow(bool modalOpened = true) { }

    public void EnableCanvasGroup(bool enabled)
    {
        base.CanvasGroup?.Enable(enabled);
    }
}
