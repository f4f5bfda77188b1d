/*
 * Switches the construction view between three modes: birds-eye, first-person and construction
 * play. Each switch keeps the icons, camera, ground plane, grid scale, block highlighting,
 * orthographic UI flag, top bar and HUD/mobile controls in step. isOn records the last mode set:
 * false after first-person, true after birds-eye or play. Both toggle methods branch on it, so
 * ToggleBuildMode alternates first-person and birds-eye, and UE_ToggleBuildPlayMode alternates
 * first-person and play.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildModeToggle : MonoBehaviour
{
    public enum BuildMode { BirdsEye, FirstPerson, ConstructionPlay }

    [SerializeField] private Image birdseyeIconToggle;
    [SerializeField] private Image fpIconToggle;
    [SerializeField] private Image birdseyeIcon;
    [SerializeField] private Image fpIcon;
    [SerializeField] private Color onColor = Color.white;
    [SerializeField] private Color offColor = Color.black;

    /// <summary>
    /// Starts true while the mode starts as FirstPerson, so the first toggle call of either kind
    /// goes to first-person.
    /// </summary>
    private bool isOn = true;
    public bool IsOn => isOn;

    private BuildMode currentBuildMode = BuildMode.FirstPerson;
    /// <summary>
    /// Each analytics event is logged with isLevelGizmo passed as its condition.
    /// </summary>
    public void ToggleBuildMode()
    {
        if (isOn)
        {
            SetFirstPerson();
            UGen.GALogEventWithCondition("Gizmo3rdPerson", SaveLoadManager.isLevelGizmo);
        }
        else
        {
            SetBirdsEye();
            UGen.GALogEventWithCondition("GizmoBirdseye", SaveLoadManager.isLevelGizmo);
        }
    }

    /// <summary>
    /// Leaving for play mode logs no analytics event, unlike the other transitions.
    /// </summary>
    public void UE_ToggleBuildPlayMode()
    {
        if (isOn)
        {
            SetFirstPerson();
            UGen.GALogEventWithCondition("Gizmo3rdPerson", SaveLoadManager.isLevelGizmo);
        }
        else
        {
            SetConstructionPlay();
        }
    }

    /// <summary>
    /// Reapplies the HUD and control visibility for the current mode without changing the mode
    /// itself.
    /// </summary>
    public void Refresh()
    {
        UpdateRelatedUI(currentBuildMode == BuildMode.ConstructionPlay);
    }

    /// <summary>
    /// Any value other than BirdsEye or ConstructionPlay, including FirstPerson, ends in
    /// SetFirstPerson.
    /// </summary>
    public void SetBuildMode(BuildMode buildMode)
    {
        switch (buildMode)
        {
            case BuildMode.BirdsEye:
                SetBirdsEye();
                break;
            case BuildMode.ConstructionPlay:
                SetConstructionPlay();
                break;
            default:
                SetFirstPerson();
                break;
        }
    }

    internal void SetFirstPerson()
    {
        currentBuildMode = BuildMode.FirstPerson;
        birdseyeIcon.color = offColor;
        fpIcon.color = onColor;
        birdseyeIconToggle.gameObject.SetActive(false);
        fpIconToggle.gameObject.SetActive(true);

        // First-person and play set the grid scale with false and true respectively. Birds-eye
        // leaves it as the previous mode set it.
        SingleMonoBehaviour<GameStateManager>.instance.UpdateGridScale(false);

        SingleMonoBehaviour<GameStateManager>.instance.groundPlaneConstruction.enabled = true;
        SingleMonoBehaviour<GameStateManager>.instance.groundPlaneGizmo.SetActive(true);

        CameraManager.instance.SetConstructionCamera(BuildMode.FirstPerson);

        isOn = false;
        // Highlighting follows outpost building here and in birds-eye, and is forced off in play
        // mode.
        ConstructionManager.HightlightMyBlocks(GameStateManager.IsBuildOutpost);
        UIManager.SetOrthographic(true);
        BuildTopBar.instance.UpdateTopBarVisibility();
        UpdateRelatedUI(false);

        var player = PlayerCharacter.localInstance;
        if (player)
        {
            // On gizmo levels the player is repositioned before the height clamp below.
            if (SaveLoadManager.isLevelGizmo)
            {
                player.PlaceForGizmoLevel();
            }
            // In personal-daldatec mode the player is lowered to at most height 50.
            if (NetworkManager.isPersonalDaldatec && player.tr.position.y > 50.0f)
            {
                Vector3 pos = player.tr.position;
                pos.y = 50.0f;
                player.tr.position = pos;
            }
        }
    }

    /// <summary>
    /// Unlike the other two modes, this one sets neither grid scale, the construction ground plane
    /// nor HUD/control visibility, so those keep the values of the mode set before it.
    /// </summary>
    internal void SetBirdsEye()
    {
        currentBuildMode = BuildMode.BirdsEye;

        birdseyeIcon.color = onColor;
        fpIcon.color = offColor;
        birdseyeIconToggle.gameObject.SetActive(true);
        fpIconToggle.gameObject.SetActive(false);
        SingleMonoBehaviour<GameStateManager>.instance.groundPlaneGizmo.SetActive(true);
        CameraManager.instance.SetConstructionCamera(BuildMode.BirdsEye, true);

        isOn = true;

        ConstructionManager.HightlightMyBlocks(GameStateManager.IsBuildOutpost);

        UIManager.SetOrthographic(true);
        BuildTopBar.instance.UpdateTopBarVisibility();
    }

    private void SetConstructionPlay()
    {
        currentBuildMode = BuildMode.ConstructionPlay;

        birdseyeIcon.color = onColor;
        fpIcon.color = offColor;
        birdseyeIconToggle.gameObject.SetActive(true);
        fpIconToggle.gameObject.SetActive(false);

        CameraManager.instance.SetConstructionCamera(BuildMode.FirstPerson);

        SingleMonoBehaviour<GameStateManager>.instance.UpdateGridScale(true);

        SingleMonoBehaviour<GameStateManager>.instance.groundPlaneConstruction.enabled = false;
        SingleMonoBehaviour<GameStateManager>.instance.groundPlaneGizmo.SetActive(false);

        // isOn is true here as in birds-eye, so the next toggle goes back to first-person.
        isOn = true;
        ConstructionManager.HightlightMyBlocks(false);

        UIManager.SetOrthographic(false);
        BuildTopBar.instance.UpdateTopBarVisibility();

        UpdateRelatedUI(true);
        // Flight is turned off for the local player on entering play mode.
        PlayerCharacter.localInstance.ForceOffFlight();
    }

    private void UpdateRelatedUI(bool playControlsOn)
    {
        // While the overmap, a window or the menu is open, HUD and control visibility are left
        // alone.
        if (OvermapManager.IsOverMapVisible || Window.HasOpenWindow || SingleMonoBehaviour<GameStateManager>.instance.menuOn)
        {
            return;
        }

        // Play mode shows the HUD and hides the construction controls. First-person does the
        // reverse.
        HUDBase.instance.SetVisible(playControlsOn);
        MobileInputCanvasController.instance.EnableConstructionControls(!playControlsOn);

    }
}
