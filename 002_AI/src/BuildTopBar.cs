/*
 * Runs the top bar of build, preview, gizmo and gameplay screens. UpdateTopBarVisibility chooses
 * one layout method from the game state, and each layout method sets every bar element itself. The
 * exit buttons go to a gizmo flow, a home-base flow or a return from preview, chosen by level
 * type. The save and discard paths reset the unsaved voxel count and the level's change flag
 * before leaving. A gizmo save either plays the assembly or runs SaveGizmoRoutine, which frames
 * the camera, submits or deletes the gizmo, and then leaves for the outpost or pre-lobby.
 */
using System.Collections;
using UnityEngine;

public class BuildTopBar : SingleMonoBehaviour<BuildTopBar>
{
    
    /// <summary>
    /// Holds the gizmo stat view. gizmoStats exposes it, and only SetForGizmo can show it, and only
    /// outside preview mode.
    /// </summary>
    [SerializeField] private Components _components;
    [SerializeField] private GameObject menuButton;
    [SerializeField] private GameObject tutButton;
    [SerializeField] private GameObject returnButton;
    [SerializeField] private GameObject previewButton;
    [SerializeField] private GameObject buildButton;
    [SerializeField] private GameObject buildPoints;
    [SerializeField] private GameObject replaceLabelParent;
    [SerializeField] private GameObject buildPlayToggle;
    [SerializeField] private TMPro.TextMeshProUGUI replaceLabel;
    [SerializeField] private TMPro.TextMeshProUGUI returnLabel;
    [SerializeField] private Animation _constructionLevelAnimation;

    /// <summary>
    /// exitText labels the return button in preview; saveAndExitText labels it in the gizmo and
    /// personal-base layouts.
    /// </summary>
    private const string exitText = "Exit";
    private const string saveAndExitText = "Save and Exit";

    internal BuildTopBarGizmoStatView gizmoStats { get { return _components.gizmoStats; } }
    public bool buildtoggleIsOn { get { return buildToggle.IsOn; } }
    /// <summary>
    /// Looked up again on every access; the true argument includes inactive children, so it still
    /// resolves while buildPlayToggle is hidden.
    /// </summary>
    private BuildModeToggle buildToggle { get { return buildPlayToggle.GetComponentInChildren<BuildModeToggle>(true); } }

    /// <summary>
    /// Hides through the CanvasGroup via CanvasHider, not SetActive, so the object's active state,
    /// which the layout methods control, is left alone.
    /// </summary>
    public void ToggleBuildToggle(bool show) {
        if (show) {
            CanvasHider.Activate(buildPlayToggle.GetComponent<CanvasGroup>());
        } else {
            CanvasHider.Deactivate(buildPlayToggle.GetComponent<CanvasGroup>());
        }
    }

    public void UE_EnterBuildMode() {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateConstructionWrapper();
    }

    /// <summary>
    /// Gizmo levels are checked before home base, so a gizmo level takes the gizmo save flow even
    /// if isPersonalDaldatec is also true.
    /// </summary>
    public void UE_ExitBuildMode() {
        if (SaveLoadManager.isLevelGizmo) {
            ExitGizmoBuidMode();
        } else if (NetworkManager.isPersonalDaldatec) {
            ExitPQBuildMode();
        } else {
            // Neither a gizmo level nor a home base, so the button returns from preview to the
            // build state.
            ExitPreviewMode();
        }
    }

    public void UE_ReplayTutorial() {
        MobileConstructionController.instance?.ReplayTutorial();
    }

    internal void SetHambergerAndTutorialVisible(bool value) {
        menuButton.SetActive(value);
        tutButton.SetActive(value);
    }

    public void UE_LoadPreviewMode() {
        // Checked before TryAdvanceTarget, so the tutorial event is logged against the target as
        // it was when the button was pressed.
        if (NUXManager.instance.target == NUXTarget.BuildPreviewAssociation) {
            UGen.GALogEvent("GizmoTutPreview");
        }
        NUXManager.instance.TryAdvanceTarget(NUXTarget.BuildPreviewAssociation);
        // Preview entered from this button always has weapons.
        GameStateManager.isPreviewWeaponless = false;
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestatePreviewWrapper();
        UGen.GALogEventWithCondition("GizmoPreview", SaveLoadManager.isLevelGizmo);
        if (SaveLoadManager.isLevelGizmo) {
            PlayerCharacter.localInstance.PlaceForGizmoLevel();
        }
    }

    public void UE_LoadGizmoBuildMode() {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateFromPreviewToBuildWrapper();
    }

    public void SetBuildPlayMode(BuildModeToggle.BuildMode buildMode) {
        buildToggle.SetBuildMode(buildMode);
    }

    private void ExitPQBuildMode() {
        // With no changes the base is reloaded without a prompt; otherwise the dialog sends "Yes"
        // to SavePQAndExit and "Discard" to DiscardPQAndExit.
        if (!SaveLoadManager.instance.LevelHasChanges) {
            DiscardPQAndExit();
        } else {
            var message = "Would you like to save your \nchanges to your Home Base?";
            SingleModalContent<DialogBox>.instance.Open(message, SavePQAndExit, "Yes", DiscardPQAndExit, "Discard");
        }
    }

    private void ExitPreviewMode() {
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateFromPreviewToBuildWrapper();
    }

    public void ExitGizmoPublic() {
        ExitGizmoBuidMode();
    }

    /// <summary>
    /// The first matching branch wins: an empty gizmo level with active id 0 is discarded; a player
    /// with no saved gizmo saves without a prompt; an unchanged level is discarded; more than 200
    /// active blocks shows a notice and stays in build; otherwise a save prompt opens if
    /// ValidateGizmoStats passes. For example, 250 blocks with changes on a saved gizmo keeps the
    /// player building.
    /// </summary>
    private void ExitGizmoBuidMode() {
        if (!SaveLoadManager.instance.LevelHasChanges) {
            // Logged for any unchanged exit before the branches run, so it is also logged when a
            // later branch saves.
            UGen.GALogEvent("GizmoExitDirect");
        }
        int activeBlockCount = ConstructionManager.GetAllActiveVoxelCount();
        if (SaveLoadManager.isLevelGizmo && activeBlockCount == 0 && SaveLoadManager.active.id == 0) {
            DiscardGizmoAndExit();
        } else if (!LoginManager.hasSavedGizmo) {
            SaveGizmoAndExit();
        } else if (!SaveLoadManager.instance.LevelHasChanges) {
            DiscardGizmoAndExit();
        } else if (activeBlockCount > 200) {
            UGen.GALogEvent("TooManyGizmoBlocks");
            SingleModalContent<DialogBox>.instance.OpenNotification("You have too many blocks! Please delete some.");
        } else if (SingleWindow<GizmoMissingPartsAlert>.instance.ValidateGizmoStats()) {
            var message = SaveLoadManager.isLevelGizmo ? "Save changes to your Gizmo before exiting?" : "Save changes to your DALDATEC before exiting?";
            SingleModalContent<DialogBox>.instance.Open(message, SaveGizmoAndExit, "Yes", DiscardGizmoAndExit, "Discard");
        }
    }

    internal void SaveGizmoAndExit() {
        // The HasCompletedTarget guard limits the tutorial step, its log and the palette reset to
        // the first save only.
        if (!NUXManager.instance.HasCompletedTarget(NUXTarget.BuildSaveAssociation)) {
            NUXManager.instance.SetTarget(NUXTarget.BuildSaveAssociation);
            NUXManager.instance.TryAdvanceTarget(NUXTarget.BuildSaveAssociation);
            UGen.GALogTutEvent("tut_7_GizmoSaved");
            SingleMonoBehaviour<BuildPaletteController>.instance.ResetDefaultPalette();
        }
        // Returns to the construction state before the assembly or save routine runs.
        if (!GameStateManager.isStateConstruction) {
            SingleMonoBehaviour<GameStateManager>.instance.SetGamestateFromPreviewToBuildWrapper();
        }
        UGen.GALogEvent("SmartBlockUsed", GizmoRecord.GetBlockCount());
        // Only non-empty gizmo levels play the assembly and an empty gizmo runs the save routine
        // directly; nothing here exits for other levels.
        if (ConstructionManager.GetAllActiveVoxelCount() > 0 && SaveLoadManager.isLevelGizmo) {
            SingleMonoBehaviour<GizmoAssemblyManager>.instance.PlayAssembly();
        } else if (SaveLoadManager.isLevelGizmo) {
            StartCoroutine(SaveGizmoRoutine());
        }
    }

    /// <summary>
    /// Reads the build's upper bound before switching to a free camera. After the end of the frame
    /// it places the camera: if bound y &lt; 7 it uses camPos (-15,7,15), else upperCamPos
    /// (-18,12,18), both rotated to (15,135,0); for example, y = 9 picks the upper position. It
    /// submits when voxels remain, otherwise deletes the gizmo under the same active id.
    /// </summary>
    internal IEnumerator SaveGizmoRoutine() {
        Vector3 boundUpperLimits = ConstructionManager.GetUpperBound();
        
        SingleMonoBehaviour<CameraManager>.instance.SetFreeCamera(true);
        yield return new WaitForEndOfFrame();
        CameraManager.camera.transform.position = (boundUpperLimits.y < upperThreshold) ? camPos : upperCamPos;
        CameraManager.camera.transform.rotation = Quaternion.Euler(camRot);
        if (ConstructionManager.GetAllActiveVoxelCount() > 0) {
            SingleMonoBehaviour<SaveLoadManager>.instance.SubmitGizmo(SaveLoadManager.active.id);
        } else {
            SingleMonoBehaviour<SaveLoadManager>.instance.DeleteGizmo(SaveLoadManager.active.id);
        }
        // Yields once more before restoring the camera and leaving.
        yield return 2;
        SingleMonoBehaviour<CameraManager>.instance.SetFreeCamera(false);
        ConstructionManager.ResetUnsavedVoxelCount();
        SingleMonoBehaviour<SaveLoadManager>.instance.ResetChanges();
        ExitToPreLobby();
    }

    internal void DiscardGizmoAndExit() {
        GameStateManager.isPreviewWeaponless = false;
        // The level backup is deleted only when the level was not loaded from it.
        if (!SaveLoadManager.instance.loadedWithBackup) {
            SingleMonoBehaviour<SaveLoadManager>.instance.DeleteLevelBackup();
        }
        ConstructionManager.ResetUnsavedVoxelCount();
        SaveLoadManager.instance.ResetChanges();
        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
    }

    private void SavePQAndExit() {
        // Resets the change tracking first, then writes the level file, then switches to the
        // destruction state.
        NUXManager.instance.TryAdvanceTarget(NUXTarget.GizmoBuildAssociation);
        GameStateManager.isPreviewWeaponless = false;
        ConstructionManager.GetAllVoxelCount();
        ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.HomebaseRennovated, 1);
        ConstructionManager.ResetUnsavedVoxelCount();
        SaveLoadManager.instance.ResetChanges();
        SingleMonoBehaviour<SaveLoadManager>.instance.SaveLevelToFile(SingleMonoBehaviour<SaveLoadManager>.instance.GetLevelNameWithoutInst());
        SingleMonoBehaviour<GameStateManager>.instance.SetGamestateDestructionWrapper();
    }

    private void DiscardPQAndExit() {
        ConstructionManager.ResetUnsavedVoxelCount();
        SaveLoadManager.instance.ResetChanges();
        // Discarding reloads the active personal base rather than changing the game state here.
        SaveLoadManager.LoadPersonalDaldatec(SaveLoadManager.active);
    }

    private void ExitToPreLobby() {
        // During startup the exit leads to the Commons outpost instead of the pre-lobby.
        if (OvermapManager.IsStartup) {
            SingleMonoBehaviour<GameStateManager>.instance.ExitToOutpost(OvermapOutpostType.Commons);
        } else {
            SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
        }
    }

    public void SetForBuildMode() {
        // Each layout method sets every bar element itself, so whichever one runs last decides the
        // whole bar.
        menuButton.SetActive(true);
        tutButton.SetActive(false);
        returnButton.SetActive(false);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        buildPlayToggle.SetActive(false);
        buildPoints.SetActive(true);
        _components.gizmoStats.gameObject.SetActive(false);
    }

    public void SetForBuildOutpost() {
        // Refreshes the toggle only under the same condition that shows it below.
        if (!OvermapManager.IsOverMapVisible && !Window.HasOpenWindow && !SingleMonoBehaviour<GameStateManager>.instance.menuOn) {
            buildToggle.Refresh();
        }
        menuButton.SetActive(false);
        tutButton.SetActive(false);
        returnButton.SetActive(false);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(false);
        buildPlayToggle.SetActive(!OvermapManager.IsOverMapVisible && !Window.HasOpenWindow && !SingleMonoBehaviour<GameStateManager>.instance.menuOn);
        // Build points appear only while the build toggle is off.
        buildPoints.SetActive(!buildToggle.IsOn);
    }

    public void SetForPersonalDaldatec() {
        menuButton.SetActive(false);
        tutButton.SetActive(false);
        // The return button and build points are shown only to the base's owner.
        returnButton.SetActive(NetworkManager.isPersonalDaldatecOwner);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        buildPlayToggle.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(false);
        buildPoints.SetActive(NetworkManager.isPersonalDaldatecOwner);
        returnLabel.SetText(saveAndExitText);
        if (PlayerCharacter.localInstance) {
            PlayerCharacter.localInstance.ForceOffFlight();
        }
    }

    public void SetForGizmo() {
        menuButton.SetActive(false);
        tutButton.SetActive(false);
        returnButton.SetActive(true);
        // The preview and build buttons swap with preview mode, and stats show only while
        // building.
        previewButton.SetActive(!GameStateManager.isPreviewMode);
        buildButton.SetActive(GameStateManager.isPreviewMode);
        buildPlayToggle.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(!GameStateManager.isPreviewMode);
        buildPoints.SetActive(false);
        returnLabel.SetText(saveAndExitText);
        if (PlayerCharacter.localInstance) {
            PlayerCharacter.localInstance.ForceOffFlight();
        }
    }

    public void SetForPreview() {
        menuButton.SetActive(false);
        tutButton.SetActive(false);
        returnButton.SetActive(true);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        buildPoints.SetActive(false);
        buildPlayToggle.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(false);
        returnLabel.SetText(exitText);
        if (PlayerCharacter.localInstance) {
            PlayerCharacter.localInstance.ForceOffFlight();
        }
    }

    public void SetForGameplay() {
        // The menu button is hidden during race challenges.
        menuButton.SetActive(!ScoreManager.isRaceChallenge);
        tutButton.SetActive(false);
        returnButton.SetActive(false);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        buildPoints.SetActive(false);
        buildPlayToggle.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(false);
        if (PlayerCharacter.localInstance) {
            PlayerCharacter.localInstance.ForceOffFlight();
        }
    }

    public void SetReplaceLabelText(string txt) {
        replaceLabel.SetText(txt);
        // An empty string hides the label's parent; UpdateTopBarVisibility always clears the label
        // this way.
        replaceLabelParent.SetActive(!txt.Equals(""));
    }

    public void HideAll(bool showGameObject = false) {
        menuButton.SetActive(false);
        tutButton.SetActive(false);
        returnButton.SetActive(false);
        previewButton.SetActive(false);
        buildButton.SetActive(false);
        buildPoints.SetActive(false);
        buildPlayToggle.SetActive(false);
        _components.gizmoStats.gameObject.SetActive(false);
    }

    bool forceHide {
        get {
            // True while the build tutorial, the game menu, the overmap or the build palette is
            // showing.
            return BuildTutorialController.IsActive || SingleMonoBehaviour<GameStateManager>.instance.menuOn || OvermapManager.IsOverMapVisible || SingleMonoBehaviour<BuildPaletteController>.instance.PaletteIsOpen;
        }
    }
    
    public void UpdateTopBarVisibility() {
        // Gizmo levels are checked first, whatever the game state. forceHide then overrides any
        // chosen layout with HideAll.
        if (SaveLoadManager.isLevelGizmo) {
            SetForGizmo();
        } else if (GameStateManager.isStateConstruction && NetworkManager.isPersonalDaldatec) {
            SetForPersonalDaldatec();
        } else if (GameStateManager.isStateConstruction && GameStateManager.IsBuildOutpost) {
            SetForBuildOutpost();
        } else if (GameStateManager.isStateConstruction) {
            SetForBuildMode();
        } else if (GameStateManager.isInActiveMatch) {
            SetForGameplay();
        } else if (GameStateManager.isPreviewMode) {
            SetForPreview();
        } else {
            HideAll();
        }
        if (forceHide) {
            HideAll();
        }
        SetReplaceLabelText("");
    }
    
    /// <summary>
    /// Compared with the y of the construction upper bound to choose the camera position in
    /// SaveGizmoRoutine.
    /// </summary>
    private float upperThreshold = 7f;
    private Vector3 camPos = new Vector3(-15f, 7, 15f);
    private Vector3 upperCamPos = new Vector3(-18f, 12f, 18f);
    private Vector3 camRot = new Vector3(15f, 135f, 0);

    [System.Serializable]
    private class Components {
        [SerializeField] internal BuildTopBarGizmoStatView gizmoStats;
    }
}
