/*
 * Drives the mobile construction HUD: it shows or hides the elevation slider, flight controls,
 * build actions, mode toggle and palette according to selection, camera and replace-phase state.
 * Button handlers forward to ConstructionManager, UndoStack and ElevationSliderController and log
 * analytics events. SetBuildState keeps the manager's state and the highlighted toggle in the
 * build-actions group in step. LateUpdate eases the build cursor every frame toward the grid cell
 * under the camera's look-at point, and a coroutine slides a save reminder in for a set time that
 * HideSaveReminder can cut short.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class MobileConstructionController : SingleMonoBehaviour<MobileConstructionController>
{
    [SerializeField]
    BuildTutorialController buildTutorial = null;
    [SerializeField]
    CanvasGroup saveReminder = null;
    [SerializeField]
    Transform buildCursor = null;
    [SerializeField]
    u.MatExplosion blockDestroyEffectPrefab = null;

    [SerializeField] TextMeshProUGUI heightLabel = null;
    [Space(8f)]
    [SerializeField] GameObject elevationSlider = null;

    [SerializeField] GameObject fpControls = null;
    [SerializeField] GameObject buildActions = null;
    [SerializeField] GameObject buildModeToggle = null;
    [SerializeField] GameObject selectionBar = null;
    [SerializeField] GameObject buildTopBar = null;
    [SerializeField] GameObject buildPalette = null;
    [SerializeField] GameObject selectActionButton = null;
    [SerializeField] GameObject flightControls = null;

    /// <summary>
    /// These properties call GetComponent on every access; none of them cache the result.
    /// </summary>
    private BuildModeToggle buildToggle
    {
        get { return buildModeToggle.GetComponentInChildren<BuildModeToggle>(); }
    }

    private ToggleGroupObjects toggleGroup
    {
        get { return buildActions.GetComponent<ToggleGroupObjects>(); }
    }

    private CanvasGroup fpControlsCanvasGroup
    {
        get { return fpControls.GetComponent<CanvasGroup>(); }
    }

    private CanvasGroup buildActionsCanvasGroup
    {
        get { return buildActions.GetComponent<CanvasGroup>(); }
    }

    private Vector3 targetCursorPos = Vector3.zero;

    private Vector3 targetPos = Vector3.zero;
    private float saveReminderOffPosition = 120;
    private float saveReminderOnAlpha = .85f;
    private float saveReminderDuration = 10;
    /// <summary>
    /// Stays at the float default of 0 unless assigned, so the reminder moves between y 120 when
    /// hidden and this value when shown.
    /// </summary>
    private float saveReminderOnPosition;
    private float saveReminderTimer;
    private float fpControlsInPos = 180f;
    /// <summary>
    /// Together with cursorSharpness, sets how fast LateUpdate pulls the cursor toward its grid
    /// target, independent of frame rate.
    /// </summary>
    private float cursorSmoothing = 16f;
    private float cursorSharpness = .55f;

    protected override void Awake()
    {
        base.Awake();
        UGen.SetUiCameraToCanvas(gameObject);
    }

    public void SetBuildMode(global::BuildModeToggle.BuildMode buildMode)
    {
        buildToggle.SetBuildMode(buildMode);
    }

    public void EnableFPControls(bool show)
    {
        // First-person controls and the slider/cursor pair are mutually exclusive.
        fpControls.SetActive(show);
        elevationSlider.SetActive(!show);
        buildCursor.gameObject.SetActive(!show);
    }

    public void SetBuildControlsVisible()
    {
        CanvasHider.SetAlpha(fpControlsCanvasGroup, 1);
        CanvasHider.SetAlpha(buildActionsCanvasGroup, 1);
    }

    public void SetBuildControlsNotSoVisible()
    {
        // Dims both groups to a quarter opacity instead of hiding them, so they stay on screen.
        CanvasHider.SetAlpha(fpControlsCanvasGroup, .25f);
        CanvasHider.SetAlpha(buildActionsCanvasGroup, .25f);
        
    }

    public void TriggerBlockDestroyEffect(Vector3 pos) 
    {
        u.MatExplosion.Add(blockDestroyEffectPrefab.gameObject, pos, Unity.Mathematics.quaternion.identity);
    }

    public void ShowBuildCursor(bool show)
    {
        buildCursor.GetComponent<Renderer>().enabled = show;
    }

    public void ShowBuildControls(bool show, bool forceShowPalette=false)
    {
        // While blocks are selected, the slider and build actions hide and the flight controls
        // stay on, e.g. show=true with a selection and no replace phase leaves only the flight
        // controls, plus the palette if forceShowPalette is set.
        var selecting = ConstructionManager.HasSelectedBlocks;
        elevationSlider.SetActive(!CameraManager.isThirdPerson && show && !selecting);
        flightControls.SetActive(show || selecting);

        buildActions.SetActive(show && !selecting);
        
        SingleMonoBehaviour<UndoController>.instance?.ShowUndoGroup(show && !SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace && !GameStateManager.IsBuildOutpost);
        buildModeToggle.SetActive(show && !SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace && !GameStateManager.IsBuildOutpost);
        // && binds tighter than ||, so forceShowPalette alone is enough to show the palette.
        EvviNex.GameObjectEx.SetActiveIfInactive(buildPalette, forceShowPalette || show && (!selecting || SingleMonoBehaviour<SelectionStateManager>.instance.isPhaseReplace));
        // Read after buildActions.SetActive above, so the flight controls move to x 0 beside
        // visible build actions, or to x 180 when those are hidden.
        float flightControlsTargetPos = buildActions.activeSelf ? 0.0f : fpControlsInPos;

        var flightControlsPos = flightControls.transform.position;
        flightControlsPos.x = flightControlsTargetPos;
        flightControls.transform.position = flightControlsPos;
    }

    public void ToggleControls(bool show)
    {
        // Called by MobileBuildToolController with the opposite of its menu state, so the slider
        // and undo group hide while the palette menu is open.
        SingleMonoBehaviour<UndoController>.instance?.ShowUndoGroup(show && !GameStateManager.IsBuildOutpost);
        elevationSlider.SetActive(show);
    }

    public void SetToggle(int index)
    {
        toggleGroup.TogglObject(index);
    }

    public void ShowSaveReminder()
    {
        CanvasHider.SetAlpha(saveReminder, saveReminderOnAlpha);
        // Sets the end time; the coroutine reads it every frame, so HideSaveReminder takes effect
        // by moving this time to now.
        saveReminderTimer = UnityEngine.Time.time + saveReminderDuration;
        StartCoroutine(SaveReminderCoroutine());
    }
    public void HideSaveReminder() => saveReminderTimer = UnityEngine.Time.time;

    private IEnumerator SaveReminderCoroutine()
    {
        var rt = saveReminder.transform as RectTransform;
        LeanTween.moveY(rt, saveReminderOnPosition, 1f);
        while(Time.time < saveReminderTimer) yield return null;
        LeanTween.moveY(rt, saveReminderOffPosition, 1f);
        // Waits for the 1 second tween to finish before making the reminder transparent.
        yield return UGen.waitFor1Second;
        CanvasHider.SetAlpha0(saveReminder);
    }

    public void ReplayTutorial()
    {
        // PlayTutorial runs only if the dialog is confirmed.
        SingleModalContent<DialogBox>.instance.Open("Replay the Build Tutorial?", PlayTutorial, "Yes");
    }

    public void CheckTutorial()
    {
        // Plays the tutorial for users who have not completed it; otherwise both deactivates it
        // and zeroes its alpha.
        if (!LoginManager.user.meta.BuildTutorialCompleted()) PlayTutorial();
        else
        {
            buildTutorial.gameObject.SetActive(false);
            CanvasHider.SetAlpha0(buildTutorial.GetComponent<CanvasGroup>());
        }
    }

    private void PlayTutorial()
    {
        SingleMonoBehaviour<BuildTopBar>.instance.SetHambergerAndTutorialVisible(false);
        buildTutorial.gameObject.SetActive(true);
        CanvasHider.SetAlpha1(buildTutorial.GetComponent<CanvasGroup>());
        buildTutorial.Init();
    }

    public void UpdateMagCamera(Vector3 pos) => targetPos = pos;

    private void Start()
    {
        (saveReminder.transform as RectTransform).anchoredPosition = new Vector2(0, saveReminderOffPosition);
        // The controller starts in Move state with the selection confirm panel hidden.
        ConstructionManager.SetBuildState(ConstructionManager.BuildState.Move);
        SingleMonoBehaviour<BuildSelectionConfirm>.instance.Hide();

        buildTutorial.gameObject.SetActive(false);
        CanvasHider.SetAlpha0(buildTutorial.GetComponent<CanvasGroup>());
    }

    public void Undo()
    {
        UndoStack.Undo();
    }

    public void Redo()
    {
        UndoStack.Redo();
    }

    public void SetPaintState()
    {
        ConstructionManager.SetPaintState();
        UGen.GALogEvent("BuildTapPlace");
    }

    public void SetDeleteState()
    {
        UGen.GALogEventWithCondition("HBBD_Delete", NetworkManager.isPersonalDaldatec);
        ConstructionManager.SetDeleteState();
        UGen.GALogEvent("BuildTapDelete");
    }

    public void SetMoveState()
    {
        UGen.GALogEventWithCondition("GizmoMove", SaveLoadManager.isLevelGizmo);
        ConstructionManager.SetMoveState();
    }

    public void SetRotateState()
    {
        // Logged before TryAdvanceTarget, because after advancing the target would no longer match
        // this step.
        if (NUXManager.instance.target == NUXTarget.VoxelRotationUIAssociation)
        {
            UGen.GALogEvent("GizmoTutGunMountToRotate");
        }

        NUXManager.instance.TryAdvanceTarget(NUXTarget.VoxelRotationUIAssociation);

        ConstructionManager.SetRotateState();
        UGen.GALogEvent("BuildTapRotate");
    }

    public void SetSelectState()
    {
        ConstructionManager.SetSelectState();
        UGen.GALogEvent("BuildTapSelect");
    }

    public void SetCopyState()
    {
        ConstructionManager.SetEyedropperState();
        UGen.GALogEvent("BuildTapSample");
    }

    /// <summary>
    /// Casting maps the index onto BuildState, then the enum overload highlights the matching
    /// toggle and sets the state again.
    /// </summary>
    public void SetBuildState(int index)
    {
        ConstructionManager.SetBuildState(index);
        SetBuildState((ConstructionManager.BuildState)index);
    }

    public void SetBuildState(ConstructionManager.BuildState buildState)
    {
        // Toggle positions follow the build-actions layout; position 4 has no state here, and
        // unlisted states leave the toggle unchanged.
        switch (buildState)
        {
            default:
                break;
            case ConstructionManager.BuildState.Paint:
                SetToggle(0);
                break;
            case ConstructionManager.BuildState.Delete:
                SetToggle(1);
                break;
            case ConstructionManager.BuildState.Rotate:
                SetToggle(2);
                break;
            case ConstructionManager.BuildState.Move:
                SetToggle(3);
                break;
            case ConstructionManager.BuildState.Select:
                SetToggle(5);
                break;
            case ConstructionManager.BuildState.Eyedropper:
                SetToggle(6);
                break;
        }

        ConstructionManager.SetBuildState(buildState);
    }

    public void ToggleFPBuildMode()
    {
        CameraManager.instance.ToggleFPBuildMode();
    }

    public void UE_PaintButtonAction()
    {
        ConstructionManager.ProcessPaint();
    }

    public void UE_DeleteButtonAction()
    {
        ConstructionManager.ProcessDelete();
    }

    public void UE_CopyButtonAction()
    {
        ConstructionManager.ProcessEyedropper();
    }

    public void AddToHeight(float amt)
    {
        SingleMonoBehaviour<ElevationSliderController>.instance.AddElevationValue(amt);
    }

    public void UpdateHeight(float val)
    {
        SingleMonoBehaviour<ElevationSliderController>.instance.UpdateElevationValue(val);
    }

    public void OnSliderChange(float val)
    {
        SingleMonoBehaviour<ElevationSliderController>.instance.UE_OnSliderChanged(val);
    }

    void LateUpdate()
    {
        // Frame-rate independent smoothing: at 60 fps, dt≈0.0167 gives 0.45^0.267≈0.81, so s≈0.19
        // and the cursor covers about 19% of the remaining distance per frame.
        float s = 1 - Mathf.Pow(1 - cursorSharpness, cursorSmoothing * Time.deltaTime);

        // The target is snapped to the grid, so the cursor glides between cells instead of
        // following the continuous look-at point.
        var worldPosAligned = Grid.GetWorldPosAlignedToGrid(CameraManager.Data.targetLookAtPosition);
        buildCursor.position = Vector3.Lerp(buildCursor.position, worldPosAligned, s);
    }
}
