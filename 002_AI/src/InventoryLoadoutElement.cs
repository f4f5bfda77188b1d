/*
 * Drives one slot of a gadget or gizmo loadout bar. The slot's position among its siblings is its
 * loadout index, and it mirrors the InventoryManager loadout entry at that index. When an
 * inventory element is dropped or tapped into a slot, the manager's loadout is written first. The
 * slot's image is then updated, or images and borders are swapped with the sibling that already
 * held the same item. Gizmo thumbnails arrive through a callback, so a gizmo slot looks empty
 * until it runs. Tap-to-select is a per-slot flag: selecting one slot clears the others, and the
 * border color shows the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class InventoryLoadoutElement : InventoryBaseElement
{
    [SerializeField] InventoryType categoryType;
    [SerializeField] SkewedImage innerGradientSkewedImage;
    [SerializeField] UIMultiGradient backgroundGradient;
    /// <summary>
    /// Gray fill for the inner gradient image while the slot holds nothing; applied by
    /// EnableEmptySlot.
    /// </summary>
    [SerializeField] Color emptyBackgroundColor = ColorEx.HexToColor("4D4D4D");
    /// <summary>
    /// Border color while the slot is selected; SetTapToSelectBorderColor compares the current
    /// border against it to decide how to restore the unselected color.
    /// </summary>
    [SerializeField] Color tapToSelectOnColor = Color.cyan;
    /// <summary>
    /// Unselected border, also used by UpdateGadgetBorderColor when a gadget slot has no record.
    /// </summary>
    [SerializeField] Color tapToSelectOffColor = ColorEx.HexToColor("8C8C8C");


    (bool, GadgetRecord) CurrentGadgetData;
    /// <summary>
    /// Filled on first use by GetSiblingElements and reused afterwards. Callers index it by loadout
    /// slot, so its order must match sibling indexes.
    /// </summary>
    InventoryLoadoutElement[] siblingElements;

    /// <summary>
    /// Set only by ToggleElementForTapToSelect; UE_SetTapToSelectFromDragAndDrop can show the
    /// highlight without setting it.
    /// </summary>
    bool isTapToSelect;

    public InventoryType CategoryType => categoryType;
    
    float primaryImageSize => GetPrimaryImageSize();
    
    /// <summary>
    /// Scales the slot width by a per-item factor. With a width of 100, the default gives 160; a
    /// gadget whose item data has SpriteImageScale 1.2 gives 120.
    /// </summary>
    float GetPrimaryImageSize()
    {
        float imageSize = RectTransform.GetWidth() * 1.6f;

        // Gizmo slots, and any slot when the gadget cache is empty, keep the default factor of
        // 1.6.
        if (CategoryType != InventoryType.Gizmos && InventoryManager.GadgetRecordCache.IsGreaterThanZero())
        {
            var currentGadget = InventoryManager.GetGadgetRecordByLoadoutIndex(transform.GetSiblingIndex());
            if (currentGadget != null)
            {
                // A gadget record without item data falls back to the same 1.6 factor.
                imageSize = RectTransform.GetWidth() * (currentGadget.GadgetItemData != null ? currentGadget.GadgetItemData.SpriteImageScale : 1.6f);
            }
        }
        return imageSize;
    }
    
    public InventoryLoadoutElement[] SiblingElements => GetSiblingElements();

    InventoryLoadoutElement[] GetSiblingElements()
    {
        if (siblingElements == null)
        {
            siblingElements = transform.GetComponentsInSiblings<InventoryLoadoutElement>();
        }
        return siblingElements;
    }

    public bool IsTapToSelect => isTapToSelect;

    /// <summary>
    /// Sets the initial look before OnEnable's Refresh. Categories other than Gadgets and Gizmos
    /// get no setup here.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        if (CategoryType == InventoryType.Gadgets)
        {
            if (InventoryManager.GadgetRecordCache.IsGreaterThanZero())
            {
                ResizePrimaryImage(primaryImageSize);
            }
            else
            {
                EnableEmptySlot(true);
            }
        }
        else if (CategoryType == InventoryType.Gizmos)
        {
            if (InventoryManager.GizmoRecordCache.IsGreaterThanZero())
            {
                ResizePrimaryImage(primaryImageSize);
            }
            else
            {
                EnableEmptySlot(true);
            }
        }
    }

    protected override void OnEnable()
    {
        // Each re-enable rebuilds the slot from the manager's loadout, which
        // RefreshLoadoutIfElementIsDeleted relies on.
        Refresh();
    }


    void Refresh()
    {
        // Clears selection and reloads this slot's gadget record into CurrentGadgetData before the
        // image is chosen.
        ResetElementForTapToSelectToggles();

        var index = transform.GetSiblingIndex();
        // Starts from the filled look; a missing sprite switches back to empty below.
        EnableEmptySlot(false);
        if (CategoryType == InventoryType.Gadgets)
        {
            GadgetRecord currentGadget = InventoryManager.GetGadgetRecordByLoadoutIndex(index);
            PrimaryCardImage.sprite = currentGadget?.GadgetSprite;

            if (PrimaryCardImage.sprite == null)
            {
                EnableEmptySlot(true);
            }
            else
            {
                ResetElementForTapToSelectToggles();
            }
        }
        else if (CategoryType == InventoryType.Gizmos)
        {
            GizmoRecord record = InventoryManager.GetGizmoRecordByLoadoutIndex(index);
        
            // Shows empty until the thumbnail callback runs; a gizmo with no loadout record stays
            // empty.
            EnableEmptySlot(true);
            if (record == null) return;
            // The callback fills the slot and resizes it, then reverts to empty if the delivered
            // sprite is null.
            record.SetThumbnail(sprite => {
                EnableEmptySlot(false);
                UpdatePrimaryImage(sprite);
                
                ResizePrimaryImage(primaryImageSize);

                if (sprite == null)
                {
                    EnableEmptySlot(true);
                }
            });
        }
    }

    /// <summary>
    /// Fires when the slot's children change, such as when a dragged element is parented here. Null
    /// from GetComponentInChildren is ignored by UpdateLoadoutElement.
    /// </summary>
    void OnTransformChildrenChanged()
    {
        var element = GetComponentInChildren<InventoryDraggableElement>();
        UpdateElementInLoadout(element, true);
    }


    public void UpdateElementInLoadout(InventoryDraggableElement element, bool isDragAndDrop)
    {
        // During an active gadget rental, the change is applied only from the dialog's Yes
        // callback, after the rental timer is stopped. This check applies to gizmo slots too.
        if (AdManager.instance.RentalActive && AdManager.instance.CurrentRentalType == AdManager.AdRewardType.GadgetRental)
        {
            DialogBox.instance.Open("Changing your loadout will cancel your rental - Continue?", () =>
            {
                AdManager.instance.StopRentalTimer();
                UpdateLoadoutElement(element, isDragAndDrop);
            }, "Yes", null, "No");
            return;
        }

        UpdateLoadoutElement(element, isDragAndDrop);
    }


    /// <summary>
    /// Writes the loadout, updates images, plays the sound, clears all selections and destroys the
    /// element. It does all of this even when the drop was rejected or changed nothing.
    /// </summary>
    void UpdateLoadoutElement(InventoryDraggableElement element, bool isDragAndDrop)
    {
        if (element == null) return;
        if (!isDragAndDrop)
        {
            // A tapped element is cloned under this slot, so the clone, not the inventory source,
            // is what gets destroyed at the end.
            element = Instantiate(element, transform);
        }

        var shouldSetNewSlotSprite = true;
        if (CategoryType == InventoryType.Gadgets)
        {
            CurrentGadgetData = DropGadgetElementInLoadout(element);
            shouldSetNewSlotSprite = CurrentGadgetData.Item1;
            
            if (shouldSetNewSlotSprite)
            {
                UGen.GALogEvent("GadgetSlotsChanged");
            }
            
        }
        else if (CategoryType == InventoryType.Gizmos)
        {
            // Gizmo drops carry no gadget record, so the tuple is cleared.
            CurrentGadgetData = new (false, null);
            
            shouldSetNewSlotSprite = DropGizmoElementInLoadout(element);
            if (shouldSetNewSlotSprite)
            {
                UGen.GALogEvent("GizmoSlotsChanged");
            }
        }
        // False when the item was already in this slot, was swapped from another slot, or a gizmo
        // failed its checks; in those cases this slot's sprite is left to other code.
        if (shouldSetNewSlotSprite)
        {
            EnableEmptySlot(false);
            UpdatePrimarySprite(element.slotElementSource.PrimaryCardSprite);
            UpdatePrimaryImage(element.slotElementSource.PrimaryCardSprite);
            ResizePrimaryImage(primaryImageSize);
        }

        MasterAudio.PlaySoundAndForget("DragIntoLoadout");
        ResetAllElementForTapToSelectToggles();
        Destroy(element.gameObject);
    }


    public void RefreshThumbnail()
    {
        // Refresh reloads CurrentGadgetData.Item2 from the loadout at this index, so the record
        // below is the slot's current gadget.
        Refresh();
        if (CategoryType == InventoryType.Gadgets)
        {
            var record = CurrentGadgetData.Item2;
            if (record == null) return;
            UpdatePrimarySprite(record.GadgetSprite);
            UpdatePrimaryImage(record.GadgetSprite);
            ResizePrimaryImage(primaryImageSize);
        }
    }

    ///Refreshes loadout view with active raycasts.  Used to refresh loadout slots after deleting a gizmo.
    public void RefreshLoadoutIfElementIsDeleted()
    {
        if (CategoryType == InventoryType.Gizmos)
        {
            // Turning the component off and on runs OnEnable, so a gizmo slot rebuilds itself from
            // the loadout.
            enabled = false;
            enabled = true;
        }
    }

    /// <summary>
    /// True gives the gray fill, turns off the gradient and clears the image with a transparent
    /// color; false restores only the fill and gradient, leaving the image to the caller.
    /// </summary>
    void EnableEmptySlot(bool enabled)
    {
        innerGradientSkewedImage?.SetColor(enabled ? emptyBackgroundColor : Color.white);
        backgroundGradient.enabled = !enabled;
        if (enabled)
        {
            UpdatePrimaryImage(null, Color.clear);
        }
    }

    /// <summary>
    /// Also pushes the record's color data into the slot before setting the border.
    /// </summary>
    void UpdateGadgetBorderColor(GadgetRecord gadgetRecord)
    {
        if (gadgetRecord != null)
        {
            UpdateSlotColorData(gadgetRecord.ColorData);
            skewedImage?.SetColor(gadgetRecord.ColorData.BorderColor);
        }
        else
        {
            skewedImage?.SetColor(tapToSelectOffColor);
        }
    }

    (bool, GadgetRecord) DropGadgetElementInLoadout(InventoryDraggableElement element)
    {
        // The slot's sibling index is the loadout position written to.
        var dropIndex = transform.GetSiblingIndex();
        ElementIndex = element.slotElementSource.ElementIndex;

        bool shouldSetNewSlotSprite = true;
        var gadgetRecord = InventoryManager.GadgetRecordCache[ElementIndex];

        // Looks up the first loadout position holding a gadget with the same friendlyId, or -1 if
        // none does.
        var indexOfGadgetId = InventoryManager.UnfilteredGadgetLoadout.Select((s, i) => new {i, s}).Where(t => t.s != null && t.s.friendlyId == gadgetRecord.friendlyId).Select(t => t.i).FirstElement(-1);
        // Three cases: not yet in the loadout, so it goes into this slot; already in this slot, so
        // nothing changes; or in another slot, so the two slots swap.
        if (indexOfGadgetId == -1)
        {
            shouldSetNewSlotSprite = true;
        }
        else if (indexOfGadgetId == dropIndex)
        {
            shouldSetNewSlotSprite = false;
        }
        else
        {
            // Example: loadout [A, B, empty], A dropped on slot 2. A is found at 0, so slot 2 gets
            // A, slot 0 gets the empty entry and is drawn empty.
            int alreadyInLoadoutSlotIndex = indexOfGadgetId;
            var dropIndexRecord = InventoryManager.UnfilteredGadgetLoadout[dropIndex];
            var alreadyInLoadoutSlotRecord = InventoryManager.UnfilteredGadgetLoadout[alreadyInLoadoutSlotIndex];
            
            bool isDropIndexEmpty = dropIndexRecord == null;
            bool isAlreadyInLoadoutEmpty = alreadyInLoadoutSlotRecord == null;
            
            // Both records are read before either write, so the swap loses neither.
            InventoryManager.UpdateCurrentGadgetLoadout(dropIndex, alreadyInLoadoutSlotRecord);
            InventoryManager.UpdateCurrentGadgetLoadout(alreadyInLoadoutSlotIndex, dropIndexRecord);
        
            SetLoadoutElementsSprites(isDropIndexEmpty, isAlreadyInLoadoutEmpty, dropIndex, alreadyInLoadoutSlotIndex);
        
            shouldSetNewSlotSprite = false;
        }

        //Calls after since Swap loadout on drag sets primary card image after
        if (shouldSetNewSlotSprite)
        {
            InventoryManager.UpdateCurrentGadgetLoadout(dropIndex, gadgetRecord);
        }
        
        return (shouldSetNewSlotSprite, gadgetRecord);
    }
    
    bool DropGizmoElementInLoadout(InventoryDraggableElement element)
    {
        // Same flow as the gadget drop, but keyed by gizmo id and with a loadout check first.
        var dropIndex = transform.GetSiblingIndex();
        ElementIndex = element.slotElementSource.ElementIndex;
        ElementId = element.slotElementSource.ElementId;

        bool shouldSetNewSlotSprite = true;
        var gizmoRecord = InventoryManager.GetGizmoRecordById(ElementId);

        List<VoxelCategories> voxelCategories;
        // Starter gizmos and id 0 skip CanAddToLoadout; any other gizmo that fails it is rejected
        // without touching the loadout.
        if (!gizmoRecord.isStarterGizmo && gizmoRecord.id != 0 && !gizmoRecord.CanAddToLoadout(out voxelCategories))
        {
            var missingItemsString = voxelCategories.Contains(VoxelCategories.SteeringWheel) ? "\nA Steering Wheel" : "";
            // Wheels/Propellers is listed only when both categories are reported missing.
            if (voxelCategories.Contains(VoxelCategories.Wheel) && voxelCategories.Contains(VoxelCategories.Propeller))
            {
                missingItemsString += "\nWheels/Propellers";
            }

            DialogBox.instance.OpenNotification("Gizmo doesn't meet minimum specs for competitive play!\nThis gizmo is missing: "+ missingItemsString);
            return false;
        }

        // Matches on id, returning the first loadout position holding this gizmo or -1.
        var indexOfGizmoId = InventoryManager.UnfilteredGizmoLoadout.Select((s, i) => new {i, s}).Where(t => t.s != null && t.s.id == gizmoRecord.id).Select(t => t.i).FirstElement(-1);
        if (indexOfGizmoId == -1)
        {
            shouldSetNewSlotSprite = true;
        }
        else if (indexOfGizmoId == dropIndex)
        {
            shouldSetNewSlotSprite = false;
        }
        else
        {
            int alreadyInLoadoutSlotIndex = indexOfGizmoId;
            var dropIndexRecord = InventoryManager.UnfilteredGizmoLoadout[dropIndex];
            var alreadyInLoadoutSlotRecord = InventoryManager.UnfilteredGizmoLoadout[alreadyInLoadoutSlotIndex];
            
            bool isDropIndexEmpty = dropIndexRecord == null;
            bool isAlreadyInLoadoutEmpty = alreadyInLoadoutSlotRecord == null;
            
            InventoryManager.UpdateCurrentGizmoLoadout(dropIndex, alreadyInLoadoutSlotRecord);
            InventoryManager.UpdateCurrentGizmoLoadout(alreadyInLoadoutSlotIndex, dropIndexRecord);
        
            SetLoadoutElementsSprites(isDropIndexEmpty, isAlreadyInLoadoutEmpty, dropIndex, alreadyInLoadoutSlotIndex);
        
            shouldSetNewSlotSprite = false;
        }

        //Calls after since Loadout refresh is called on OnTransformChildrenChanged
        if (shouldSetNewSlotSprite)
        {
            InventoryManager.UpdateCurrentGizmoLoadout(dropIndex, gizmoRecord);
        }

        return shouldSetNewSlotSprite;
    }

    /// <summary>
    /// Swaps images and empty state between two sibling slots, using this slot's primaryImageSize
    /// for both.
    /// </summary>
    void SetLoadoutElementsSprites(bool isDropIndexEmpty, bool isAlreadyInLoadoutEmpty, int dropIndex, int alreadyInLoadoutSlotIndex)
    {
        // Both sprites are captured before any write, since the first slot's update would
        // overwrite what the second needs.
        Sprite alreadyInLoadoutSlotSprite = isAlreadyInLoadoutEmpty ? null : SiblingElements[alreadyInLoadoutSlotIndex].PrimaryCardImage.sprite;
        Sprite dropSlotSprite = isDropIndexEmpty ? null : SiblingElements[dropIndex].PrimaryCardImage.sprite;
        
        SiblingElements[alreadyInLoadoutSlotIndex].UpdatePrimarySprite(dropSlotSprite);
        SiblingElements[alreadyInLoadoutSlotIndex].UpdatePrimaryImage(dropSlotSprite, isDropIndexEmpty ? Color.clear : Color.white);
        SiblingElements[alreadyInLoadoutSlotIndex].ResizePrimaryImage(primaryImageSize);
        SiblingElements[alreadyInLoadoutSlotIndex].EnableEmptySlot(isDropIndexEmpty);
        
        SiblingElements[dropIndex].UpdatePrimarySprite(alreadyInLoadoutSlotSprite);
        SiblingElements[dropIndex].UpdatePrimaryImage(alreadyInLoadoutSlotSprite, isAlreadyInLoadoutEmpty ? Color.clear : Color.white);
        SiblingElements[dropIndex].ResizePrimaryImage(primaryImageSize);
        SiblingElements[dropIndex].EnableEmptySlot(isAlreadyInLoadoutEmpty);
        
        // Runs after the loadout swap, so each index already holds its new record. That is why the
        // record at the old slot index is the one that came from the drop slot.
        if (CategoryType == InventoryType.Gadgets)
        {
            var dropIndexRecord = InventoryManager.UnfilteredGadgetLoadout[alreadyInLoadoutSlotIndex];
            var alreadyInLoadoutSlotRecord = InventoryManager.UnfilteredGadgetLoadout[dropIndex];
            SiblingElements[alreadyInLoadoutSlotIndex].UpdateGadgetBorderColor(dropIndexRecord);
            SiblingElements[dropIndex].UpdateGadgetBorderColor(alreadyInLoadoutSlotRecord);
        }
    }

    /// <summary>
    /// The gadget record is reloaded on each reset; gizmo slots end with null, which makes the
    /// border fall back to the off color.
    /// </summary>
    public void ResetElementForTapToSelectToggles()
    {
        isTapToSelect = false;
        CurrentGadgetData.Item2 = null;
        
        if (CategoryType == InventoryType.Gadgets)
        {
            var gadgetRecord = InventoryManager.GetGadgetRecordByLoadoutIndex(transform.GetSiblingIndex());
            CurrentGadgetData.Item2 = gadgetRecord;
        }
        
        SetTapToSelectBorderColor(false);
    }
    
    public void ResetAllElementForTapToSelectToggles()
    {
        // Only slots currently selected are reset, so unselected slots keep their borders.
        SiblingElements.ForEach(element => {
            if (element.isTapToSelect)
            {
                element.ResetElementForTapToSelectToggles(); 
            }
        });

    }
        

    /// <summary>
    /// Nothing happens without a skewed image. Turning off with a gadget record: if the border
    /// shows the selected color, the record's border color is used; otherwise
    /// UpdateGadgetBorderColor sets the colors and its result is kept.
    /// </summary>
    void SetTapToSelectBorderColor(bool isOn)
    {
        if (skewedImage != null)
        {
            var c = tapToSelectOffColor;
            if (!isOn && CurrentGadgetData.Item2 != null)
            {
                if (skewedImage.color == tapToSelectOnColor)
                {
                    c = CurrentGadgetData.Item2.ColorData.BorderColor;
                }
                else
                {
                    UpdateGadgetBorderColor(CurrentGadgetData.Item2);
                    c = skewedImage.color;
                }
            }
            
            skewedImage.SetColor(isOn ? tapToSelectOnColor : c);

        }
    }

    
    /// <summary>
    /// Shows the highlight for a drag without setting isTapToSelect, so a tap still reads the slot
    /// as unselected.
    /// </summary>
    public void UE_SetTapToSelectFromDragAndDrop(bool enabled)
    {
        ResetElementForTapToSelectToggles();
        if (enabled)
        {
            SetTapToSelectBorderColor(enabled);
        }
    }

    /// <summary>
    /// Selecting turns off every sibling through the same method before setting this slot's flag;
    /// deselecting only clears the flag. The border follows the requested state either way.
    /// </summary>
    void ToggleElementForTapToSelect(bool isOn)
    {
        ResetAllElementForTapToSelectToggles();
        
        if (isOn && !isTapToSelect)
        {
            SiblingElements.ForEach(element => element.ToggleElementForTapToSelect(false));
            isTapToSelect = true;
        }
        else if (!isOn && isTapToSelect) {
            isTapToSelect = false;
        }

        SetTapToSelectBorderColor(isOn);
    }
    
    public void UE_OnButtonClicked()
    {
        // The flag is read before the toggle resets any siblings, so a second tap on a selected
        // slot deselects it.
        ToggleElementForTapToSelect(!isTapToSelect);
    }
}
