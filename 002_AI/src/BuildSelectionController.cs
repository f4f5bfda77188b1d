/*
 * Controls the sliding bar of selection actions; each action button hands off to
 * ConstructionManager or the confirm panel, and most also switch off the bar's input. Show and
 * Hide tween the bar between Y 0 and -600, swap block highlighting between the selection and the
 * player's own blocks, and flip the top bar's build toggle. isOpen tracks the intended state, so
 * ShowIfNotOpen, HideIfOpen and RefreshVisibility call Show or Hide only on a change.
 * RefreshVisibility shows the bar only while blocks are selected outside the replace phase.
 */
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;

public class BuildSelectionController : SingleMonoBehaviour<BuildSelectionController> {
    
    const float openedPosition = 0;
    const float closedPosition = -600;
    /// <summary>
    /// Starts true; Start calls Hide, which sets it to false and slides the bar to the closed
    /// position.
    /// </summary>
    bool isOpen = true;

    /// <summary>
    /// Reused through Restart for each show and hide tween, and Hide(true) stops it before snapping
    /// into place.
    /// </summary>
    TRoutine animRoutine = TRoutine.Null;

    [SerializeField] private RectTransform _selectionCountContainer;
    /// <summary>
    /// Y positions for the selection count container, chosen by PositionSelectionCount.
    /// </summary>
    [SerializeField] private float _selectionPositionOverlapShown;
    [SerializeField] private float _selectionPositionOverlapHidden;

    [SerializeField] GameObject _selectionUndo;
    [SerializeField] CanvasGroup _canvasGroup;
    [SerializeField] TextMeshProUGUI blockCostLabel;


    [SerializeField] Curve showCurve;
    [SerializeField] Curve hideCurve;
    private void Start() {
        Hide(false);
    }

    /// <summary>
    /// Unlike copy, rotate and replace, move leaves the bar's input enabled when it opens the
    /// confirm panel.
    /// </summary>
    public void UE_DoMoveAction() {
        SingleMonoBehaviour<BuildSelectionConfirm>.instance.Show();
        ConstructionManager.MoveBlockSelection();
    }

    public void UE_DoCopyAction() {
        _canvasGroup.interactable = false;
        SingleMonoBehaviour<BuildSelectionConfirm>.instance.Show();
        ConstructionManager.CopyBlockSelection();
    }

    public void UE_DoRotateAction() {
        _canvasGroup.interactable = false;
        SingleMonoBehaviour<BuildSelectionConfirm>.instance.Show();
    }

    public void UE_DoFillAction() {
        _canvasGroup.interactable = false;
        ConstructionManager.FillBlockSelection();
    }

    public void UE_DoReplaceAction() {
        _canvasGroup.interactable = false;
        SingleMonoBehaviour<BuildSelectionConfirm>.instance.Show();
        ConstructionManager.ReplaceBlockSelection();
    }

    public void UE_DoSaveAction() {
        _canvasGroup.interactable = false;
        ConstructionManager.SaveBlockSelection();
    }

    public void UE_DoDeleteAction() {
        _canvasGroup.interactable = false;
        ConstructionManager.DeleteBlockSelection();
    }

    public void UE_DoSelectionVolume() {
        _canvasGroup.interactable = false;
    }

    public void UE_DoUndoSelection() {
        ConstructionManager.UndoSelection();
    }



    public void Toggle() {
        if (isOpen) {
            Hide(false);
        } else {
            Show();
        }
    }

    public void Show() {
        // Show re-enables the input that the actions turned off and puts the count container at
        // its hidden-overlap position.
        PositionSelectionCount(overlapShown: false);
        _canvasGroup.interactable = true;
        isOpen = true;
        // Slides up to Y 0 over 0.5 with showCurve, while hiding uses .75 with hideCurve.
        Tween showTween = TweenShortcuts.AnchorPosTo((RectTransform)transform, new Vector2(0, openedPosition), 0.5f, Axis.Y);
        showTween.Ease(showCurve);
        animRoutine = animRoutine.Restart(showTween, false);

        SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
        ConstructionManager.HighlightSelectedBlocks();
        SingleMonoBehaviour<BuildTopBar>.instance.ToggleBuildToggle(false);
        RefreshBlockCount();
        _selectionUndo.SetActive(false);
    }

    internal void PositionSelectionCount(bool overlapShown) {
        _selectionCountContainer.anchoredPosition = 
            new Vector2(_selectionCountContainer.anchoredPosition.x,
                overlapShown 
                    ? _selectionPositionOverlapShown 
                    : _selectionPositionOverlapHidden);
    }

    public void ShowIfNotOpen() {
        if (!isOpen) {
            Show();
        }
    }

    /// <summary>
    /// With instant set, Hide stops any running tween and snaps to -600; otherwise it slides there.
    /// Either way the side effects below run, even if the bar was already hidden.
    /// </summary>
    public void Hide(bool instant = false) {
        isOpen = false;
        RectTransform rect = (RectTransform)transform;
        if(instant) {
            animRoutine.Stop();
            rect.anchoredPosition = new Vector2(0, closedPosition);
        } else {

            Tween hideTween = TweenShortcuts.AnchorPosTo(rect, new Vector2(0, closedPosition), .75f, Axis.Y);
            hideTween.Ease(hideCurve);
            animRoutine = animRoutine.Restart(hideTween, false);
        }

        // Build controls return only while the palette is closed.
        if (!SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen) {
            SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
        }
        ConstructionManager.HightlightMyBlocks(GameStateManager.IsBuildOutpost);
        SingleMonoBehaviour<BuildTopBar>.instance.ToggleBuildToggle(true);
        SingleMonoBehaviour<SelectionOverlapMenu>.instance.Close();
    }

    /// <summary>
    /// Works like an animated Hide, but it also deselects all blocks, resets the selection phase
    /// and shows build controls whatever the palette state.
    /// </summary>
    public void HideAndDeselect() {
        isOpen = false;
        Tween hideTween = TweenShortcuts.AnchorPosTo((RectTransform)transform, new Vector2(0, closedPosition), .75f, Axis.Y);
        hideTween.Ease(hideCurve);
        animRoutine = animRoutine.Restart(hideTween, false);

        ConstructionManager.DeselectAll();

        SingleMonoBehaviour<SelectionStateManager>.instance.ResetToPhaseSelect();

        SingleMonoBehaviour<MobileConstructionController>.instance.ShowBuildControls(true, false);
        ConstructionManager.HightlightMyBlocks(GameStateManager.IsBuildOutpost);
        SingleMonoBehaviour<BuildTopBar>.instance.ToggleBuildToggle(true);
        SingleMonoBehaviour<SelectionOverlapMenu>.instance.Close();
    }

    public void HideIfOpen(bool instant = false) {
        if (isOpen) {
            Hide(instant);
        }
    }
    public void RefreshBlockCount() {

        // The label shows the cost of the current selection, not its block count.
        blockCostLabel.SetText(ConstructionManager.GetSelectedBlockCost().ToString());

    }
    public void RefreshVisibility() {
        // The bar shows while blocks are selected, except in the replace phase; a selection made
        // during replace hides it.
        if (ConstructionManager.HasSelectedBlocks
            && !SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace) {
            ShowIfNotOpen();
        } else {
            HideIfOpen();
        }
    }
}
