/*
 * Handles gizmo buttons in the play HUD: deploying a gizmo slot on the local player, starting a
 * new gizmo build, opening the gizmo inspector, and hiding a gizmo submenu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GizmoDeployController : MonoBehaviour
{
    [SerializeField] GameObject gizmoSubmenu;

    [SerializeField] RectTransform activeOverlay;

    /// <summary>
    /// Open state is read straight from the submenu's active flag, so there is no separate field to
    /// keep in sync.
    /// </summary>
    public bool menuIsOpen { get { return gizmoSubmenu.activeSelf; } }

    public void UE_DeployGizmo(int index)
    {
        var playerCharacter = PlayerCharacter.localInstance;
        if (playerCharacter == null) return;

        // Slots are limited to 0..2, so 5 deploys slot 2 and -1 deploys slot 0.
        var adjustedIndex = Mathf.Clamp(index, 0, 2);

        playerCharacter.DeployGizmo(adjustedIndex);

        HideMenu();
    }

    public void UE_BuildGizmo(int index)
    {
        // An existing level record under the generated name is loaded; otherwise a new level
        // starts with that name.
        var newLevelName = InventoryManager.GetNewGizmoName();
        var newLevelRecord = SaveLoadManager.FindLevelRecord(newLevelName);
        GameStateManager.instance.LoadGizmo(newLevelRecord != null ? new LevelId(newLevelRecord) : new LevelId(newLevelName));
    }

    public void UE_ToggleMenu()
    {
        UGen.GALogEvent("GizmoButton");
        SingleWindow<GizmoInspector>.instance?.Push();
    }

    public void UE_CloseMenu() { HideMenu(); }

    void ShowMenu() { gizmoSubmenu.SetActive(true); }

    void HideMenu() { gizmoSubmenu.SetActive(false); }

    void Update()
    {
    }

    void HideIfClickedOutside()
    {
        if (!menuIsOpen || activeOverlay == null) return;

        bool clicked = Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1);
        
        if (!clicked) return;

        // Hides the submenu only when a left or right click lands outside the overlay rectangle,
        // measured with the UI camera.
        if (clicked && activeOverlay &&
            !RectTransformUtility.RectangleContainsScreenPoint(activeOverlay, Input.mousePosition, CameraManager.uiCamera))
        {
            HideMenu();
        }
    }
}
