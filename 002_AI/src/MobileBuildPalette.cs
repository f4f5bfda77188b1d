/*
 * Builds and shows one radial build palette. SetUpItems creates a BuildToolItem from the item
 * prefab for each unlocked entry in paletteInfo and tints voxel items by unlock tier. Open and
 * Close show or hide the palette, and Close also deselects its items. Horizontal swipes either
 * change menus or rotate the paste preview, depending on the selection phase.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(RadialMenu))]
public class MobileBuildPalette : MonoBehaviour, ISwipeLTRHandler, ISwipeRTLHandler {
    [HideInInspector]
    public BuildToolPalette paletteInfo;

    /// <summary>
    /// Fetched on every access; RequireComponent keeps a RadialMenu on the same object.
    /// </summary>
    public RadialMenu radialMenu { get { return GetComponent<RadialMenu>(); } }
    public MobileBuildToolController tool { get { return MobileBuildToolController.instance; } }

    private List<BuildToolItem> m_items;
    /// <summary>
    /// Null until SetUpItems runs, so Clear and Close need SetUpItems called first.
    /// </summary>
    public List<BuildToolItem> items { get { return m_items; } }

    public void Init() {
    }
    
    public void OnSwipeLTR(TouchPadEventData data) {
        // A left-to-right swipe opens the next menu in the menu phase and rotates the paste
        // preview by -1 in the paste phase; other phases ignore it.
        if (SelectionStateManager.instance.isPhaseMenu) {
            MobileBuildToolController.instance.OpenNextMenu();
        } else if (SelectionStateManager.instance.isPhasePaste) {
            SelectionStateManager.instance.RotatePastePreview(-1);
        }
    }
    
    public void OnSwipeRTL(TouchPadEventData data) {
        if (SelectionStateManager.instance.isPhaseMenu) {
            MobileBuildToolController.instance.OpenPrecedingMenu();
        } else if (SelectionStateManager.instance.isPhasePaste) {
            SelectionStateManager.instance.RotatePastePreview(1);
        }
    }

    public void Clear() {
        foreach(var i in items) {
            Destroy(i.gameObject);
        }
        items.Clear();
    }

    public void SetUpItems() {
        // A new list replaces the old one without destroying its items; Clear destroys them.
        m_items = new List<BuildToolItem>();
        foreach(var metadata in paletteInfo.metadataList) {
            // Null entries are logged and skipped, and locked entries are skipped silently, so the
            // item count can be smaller than metadataList.
            if ( metadata == null ) {
                Debug.LogError("Unspecified item in build palette!");
                continue;
            }
            if ( !metadata.IsUnlocked(LoginManager.GetPlayerAccessLevel() )) {
                continue;
            }
            var instance = Instantiate(MobileBuildToolController.instance.prefabs.ItemPrefab, transform, false);
            instance.name = metadata.label;
            var bti = instance.GetComponent<BuildToolItem>();
            metadata.Create(bti);
            this.items.Add(bti);
            //make sure radial menu icons don't animate.
            var anim = instance.GetComponentInChildren<Animator>();
            if (anim != null) {
                anim.enabled = false;
            }

            // itemType is compared with the type name before the cast to VoxelMetadata.
            if (metadata.itemType == nameof(VoxelMetadata)) {
                var voxelMeta = (VoxelMetadata)metadata;            
                // The first tier that matches in public, builder, admin order sets the color; a
                // level above admin keeps the prefab's colors.
                if (voxelMeta.unlockLevel <= LoginManager.PublicAccessLevel) {
                    bti.components.sliceStroke.color = tool.publicSliceColor;
                    bti.components.sliceFill.color = tool.publicSliceColor;     
                    bti.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
                } else if (voxelMeta.unlockLevel <= LoginManager.BuilderAccessLevel) {
                    bti.components.sliceStroke.color = tool.makerSliceColor;
                    bti.components.sliceFill.color = tool.makerSliceColor;   
                    bti.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
                } else if (voxelMeta.unlockLevel <= LoginManager.AdminAccessLevel) {
                    bti.components.sliceStroke.color = tool.adminSliceColor;
                    bti.components.sliceFill.color = tool.adminSliceColor;
                    bti.components.sliceFill.SetAlpha(tool.sliceFillAlpha);
                }
            }
        }
        radialMenu.enabled = true;
    }

    public void Toggle(bool isOn) {
        if (isOn) {
            Open();
        } else {
            Close();
        }
    }

    public void Open() {
        this.gameObject.SetActive(true);
        // Copies this palette's title and category onto the shared hub.
        tool.components.hub.title = paletteInfo.title;
        tool.components.hub.category = paletteInfo.category;
    }

    public void Close() {
        // Each item is deselected before the palette is hidden.
        foreach (var item in items) {
            item.OnDeselect();
        }
        this.gameObject.SetActive(false);
    }

}
