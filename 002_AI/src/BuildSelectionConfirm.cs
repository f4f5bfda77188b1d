/*
 * Runs the confirm panel for block-selection operations. Its accept and cancel handlers branch on
 * the SelectionStateManager phase, then carry out or abandon the operation, and most branches hide
 * the panel. Show hides the selection bar, build controls and top bar; Hide brings the controls
 * back unless the palette is open. Refresh picks which controls appear and whether accept is
 * allowed for the current phase. For replace, it also keeps before and after preview blocks built
 * from metadata.
 */
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;

public class BuildSelectionConfirm : SingleMonoBehaviour<BuildSelectionConfirm> {

    [SerializeField] BuildPaletteItem beforeBlock;
    [SerializeField] BuildPaletteItem afterBlock;
    [SerializeField] Button acceptButton;
    [SerializeField] GameObject replacePreview;
    [SerializeField] GameObject rotateControls;
    GameObject beforeBlockObj;
    GameObject afterBlockObj;

    public void UE_ConfirmSelection() {

        // Confirm processes the selection; paste, move and replace apply the operation and go to
        // the menu phase; choose advances to the replace phase without hiding the panel.
        switch(SingleMonoBehaviour<SelectionStateManager>.instance.GetSelectPhase()) {
            case SelectionStateManager.SelectPhase.confirm: {
                    SingleMonoBehaviour<SelectionStateManager>.instance.ProcessSelection(true);
                    Hide();
                    break;
                }
            case SelectionStateManager.SelectPhase.paste: {
                    SingleMonoBehaviour<SelectionStateManager>.instance.Paste();
                    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
                    Hide();
                    break;
                }
            case SelectionStateManager.SelectPhase.move: {
                SingleMonoBehaviour<SelectionStateManager>.instance.Move();
                SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
                    Hide();
                    break;
                }
            case SelectionStateManager.SelectPhase.choose: {
                    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseReplace();
                    SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
                    SingleMonoBehaviour<BuildPaletteController>.instance.ShowPalette(false);
                    break;
                }
            case SelectionStateManager.SelectPhase.replace: {
                    SingleMonoBehaviour<SelectionStateManager>.instance.Replace();
                    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
                    // HideAndDeselect deselects all blocks and resets the phase to select,
                    // overriding the menu phase set just above.
                    SingleMonoBehaviour<BuildSelectionController>.instance.HideAndDeselect();
                    SingleMonoBehaviour<BuildPaletteController>.instance.ShowPaletteTab(true);
                    SingleMonoBehaviour<BuildPaletteController>.instance.HidePalette(0.5f);
                    Hide();
                    break;
                }
        }
        // Runs after every branch, so the selection bar shows or hides to match the new phase and
        // selection.
        SingleMonoBehaviour<BuildSelectionController>.instance.RefreshVisibility();
    }

    public void UE_CancelSelection() {

        // Cancelling in confirm only goes back to selecting; every other phase, including unlisted
        // ones, restores the palette tab, hides the palette and returns to the menu phase.
        switch(SingleMonoBehaviour<SelectionStateManager>.instance.GetSelectPhase()) {
            case SelectionStateManager.SelectPhase.confirm: {
                    SingleMonoBehaviour<SelectionStateManager>.instance.ResetToPhaseSelect();
                    Hide();
                    break;
                }
            case SelectionStateManager.SelectPhase.paste: 
            case SelectionStateManager.SelectPhase.move: 
            case SelectionStateManager.SelectPhase.choose: 
            case SelectionStateManager.SelectPhase.replace: 
            default: {
                    SingleMonoBehaviour<BuildPaletteController>.instance.ShowPaletteTab(true);
                    SingleMonoBehaviour<BuildPaletteController>.instance.HidePalette(0.5f);
                    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseMenu();
                    Hide();
                    break;
                }

        }
        SingleMonoBehaviour<BuildSelectionController>.instance.RefreshVisibility();
    }

    /// <summary>
    /// Left passes +1 to the paste-preview rotation and right passes -1.
    /// </summary>
    public void UE_RotateLeft() {
        SingleMonoBehaviour<SelectionStateManager>.instance.RotatePastePreview(1);
    }

    public void UE_RotateRight() {
        SingleMonoBehaviour<SelectionStateManager>.instance.RotatePastePreview(-1);
    }


    /// <summary>
    /// Takes the same steps as accepting in the choose phase, without going through the button.
    /// </summary>
    public void AutoConfirmReplaceSelection() {
        SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseReplace();
        SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
        SingleMonoBehaviour<BuildPaletteController>.instance.ShowPalette(false);
    }

    public void Show() {

        // The selection bar and build controls are hidden before the panel appears, and then
        // Refresh sets its controls for the phase.
        SingleMonoBehaviour<BuildSelectionController>.instance.HideIfOpen();
        SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(false, false);
        SingleMonoBehaviour<BuildTopBar>.instance.HideAll(true);
        gameObject.SetActive(true);

        Refresh();

    }

    public void Hide() {

        // Build controls come back only while the palette is closed and a
        // MobileConstructionController instance exists.
        if (SingleMonoBehaviour<MobileConstructionController>.instance
            && !SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen
        ) {
            SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
        }

        if(SingleMonoBehaviour<BuildTopBar>.instance) {
            SingleMonoBehaviour<BuildTopBar>.instance.UpdateTopBarVisibility();
        }
        gameObject.SetActive(false);
    }

    public void Refresh() {

        rotateControls.SetActive(SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseMove || SingleMonoBehaviour<SelectionStateManager>.instance.isPhasePaste);
        replacePreview.SetActive(SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseChoose || SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace);

        // Accept is disabled in replace until a voxel type other than invalid is chosen, and in
        // choose while ReplaceCount is below 1.
        if((SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace && SingleMonoBehaviour<SelectionStateManager>.instance.replaceVoxel == VoxelType.invalid) ||
            (SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseChoose && SingleMonoBehaviour<SelectionStateManager>.instance.ReplaceCount < 1)) {

            acceptButton.interactable = false;
        } else {
            acceptButton.interactable = true;
        }
    }
    

    /// <summary>
    /// Rebuilds the before preview from the metadata, destroying the old one first, and turns off
    /// its animator so the preview stays still.
    /// </summary>
    public void SetBeforeBlock(BuildToolItemMetadata meta) {
        if (beforeBlockObj != null) {
            DestroyImmediate( beforeBlockObj );
        }
        beforeBlockObj = meta.Create(beforeBlock);

        Animator animator = beforeBlockObj.GetComponentInChildren<Animator>();
        if ( animator != null ) {
            animator.enabled = false;
        }
    }

    /// <summary>
    /// Works like SetBeforeBlock for the after preview; the sub-group's SetBlock calls it in the
    /// replace phase.
    /// </summary>
    public void SetAfterBlock(BuildToolItemMetadata meta) {
        if ( afterBlockObj != null ) {
            DestroyImmediate( afterBlockObj );
        }
        afterBlockObj = meta.Create(afterBlock);

        Animator animator = afterBlockObj.GetComponentInChildren<Animator>();
        if ( animator != null ) {
            animator.enabled = false;
        }
    }

    /// <summary>
    /// Destroys both previews; the fields keep the destroyed objects, which Unity's null comparison
    /// then treats as null.
    /// </summary>
    public void ClearReplaceBlockPreviews() {
        if ( beforeBlockObj != null ) {
            DestroyImmediate(beforeBlockObj);
        }
        if ( afterBlockObj != null ) {
            DestroyImmediate(afterBlockObj);
        }
    }

}
