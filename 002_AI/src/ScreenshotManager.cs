/*
 * A MonoBehaviour set up in the editor through Odin Inspector attributes, where the
 * ScreenshotState field decides which tabs, fields and buttons appear. Components are fetched from
 * the object's children on demand and kept in private fields. Three ScreenshotCameraSettings
 * instances hold camera setups: the inspector buttons build new instances to move a setup between
 * the current slot and the stored gadget or projectile slots. The file also holds
 * CopyPasteTransform, a plain holder for position, rotation and uniform scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;
using EvviNex.DataTypes;
using UnityEngine.Serialization;
using static GameEnums;
using Object = UnityEngine.Object;

/// <summary>
/// Chooses the inspector layout: every ShowIf here tests only Gadget, so None and Avatar both hide
/// the gadget-only members.
/// </summary>
public enum ScreenshotState
{
    None,
    Gadget,
    Avatar
}
public class ScreenshotManager : MonoBehaviour
{
    #region //  GroupId Consts
    
    /// <summary>
    /// Every TabGroup uses this id, so the sections below become tabs of one group; HorizontalGroup
    /// paths build on it, e.g. "1" + "/" + "Camera Settings" + "/CAM1" gives "1/Camera
    /// Settings/CAM1".
    /// </summary>
    const string tabGroupId = "1";
    const string objectSettingsGroup = "Object Settings";
    const string cameraSettingsGroup = "Camera Settings";
    const string screenshotSettingsGroup = "Screenshot Settings";
    const string hideSettingsGroup = "Hide Settings";
    const string listGroup = "Data Lists";
    
    #endregion

    #region //  Properties
    
    // Components
    DataCollectionManager dataCollectionManager;
    UnityEngine.UI.Image backgroundImage;
    UIMultiGradient multiGradient;
    /// <summary>
    /// The private field is passed by ref so the helper can fill it from the children, and later
    /// calls can use the stored component.
    /// </summary>
    public DataCollectionManager DataCollection                 { get { return ComponentEx.GetComponentInChildrenIfNull(this, ref dataCollectionManager); } }
    /// <summary>
    /// The null-conditional makes this return null when no DataCollectionManager is available,
    /// instead of throwing.
    /// </summary>
    public ScreenshotSettingsDataCollection ScreenshotSettings  { get { return DataCollection?.ScreenshotSettings; } }
    public UnityEngine.UI.Image BackgroundImage                 { get { return ComponentEx.GetComponentInChildrenIfNull(this, ref backgroundImage); } }
    public UIMultiGradient MultiGradient                        { get { return ComponentEx.GetComponentInChildrenIfNull(this, ref multiGradient); } }

    // Singleton-like
    public static bool IsSavingScreenshot;
    static ScreenshotManager editorInstance;
    public static ScreenshotManager EditorInstance { get { return GetEditorInstance(); } }
    /// <summary>
    /// The static field is looked up again whenever it compares equal to null; with Unity's == this
    /// includes an instance that was destroyed, for example by a scene reload.
    /// </summary>
    static ScreenshotManager GetEditorInstance()
    {
        if (editorInstance == null) editorInstance = ComponentEx.FindObjectOfTypeInActiveScene<ScreenshotManager>();
        return editorInstance;
    }

    public bool IsGadgetState => ScreenshotState == ScreenshotState.Gadget;

    public bool IsAvatarState => ScreenshotState == ScreenshotState.Avatar;

    public InventorySlotElement SlotElement => slotElement;
    public GridLayoutGroup SlotElementGrid => slotElementGrid;

    /// <summary>
    /// The two Switch buttons share the CAM1 horizontal group and the two Save buttons share CAM2,
    /// so each pair is drawn on one row.
    /// </summary>
    [ShowIf(nameof(IsGadgetState))]
    [PropertySpace(8)]
    [LabelText("Switch Current Camera to Gadget Camera Settings")]
    [Button(ButtonSizes.Large)]
    [TabGroup(tabGroupId, cameraSettingsGroup), HorizontalGroup(tabGroupId + "/" + cameraSettingsGroup + "/CAM1")]
    public void SwitchCurrentCameraSettingsToGadgetCameraSettings() =>
        currentCameraSettings = new ScreenshotCameraSettings(gadgetCameraSettings);

    [ShowIf(nameof(IsGadgetState))]
    [PropertySpace(8)] 
    [LabelText("Switch Current Camera to Projectile Camera Settings")] 
    [Button(ButtonSizes.Large)]
    [TabGroup(tabGroupId, cameraSettingsGroup), HorizontalGroup(tabGroupId + "/" + cameraSettingsGroup + "/CAM1")]
    public void SwitchCurrentCameraSettingsToProjectileCameraSettings() => 
        currentCameraSettings = new ScreenshotCameraSettings(projectileCameraSettings);

    [ShowIf(nameof(IsGadgetState))]
    [PropertySpace(8)]
    [LabelText("Save Current Camera to Gadget Camera Settings")]
    [Button(ButtonSizes.Large)]
    [TabGroup(tabGroupId, cameraSettingsGroup), HorizontalGroup(tabGroupId + "/" + cameraSettingsGroup + "/CAM2")]
    public void SaveCurrentCameraSettingsToGadgetCameraSettings() =>
        gadgetCameraSettings = new ScreenshotCameraSettings(currentCameraSettings);
    
    [ShowIf(nameof(IsGadgetState))]
    [PropertySpace(8)] [LabelText("Save Current Camera to Projectile Camera Settings")]
    [Button(ButtonSizes.Large)]
    [TabGroup(tabGroupId, cameraSettingsGroup), HorizontalGroup(tabGroupId + "/" + cameraSettingsGroup + "/CAM2")]
    public void SaveCurrentCameraSettingsToProjectileCameraSettings() =>
        projectileCameraSettings = new ScreenshotCameraSettings(currentCameraSettings);
    
    /// <summary>
    /// Unlike ScreenshotSettings, there is no null-conditional here, so this throws a
    /// NullReferenceException when DataCollection is null.
    /// </summary>
    public GadgetItemDataCollection GadgetItemData { get { return DataCollection.GadgetItemData; } }
    
    /// <summary>
    /// activeSelf reads only the object's own active flag, so this can be true while a parent is
    /// inactive.
    /// </summary>
    public bool IsGadgetMenuActive {get {return gadgetsMenuTransform.gameObject.activeSelf; } }

    /// <summary>
    /// PropertyOrder(-100) draws the state selector above the other members, since it controls what
    /// they show.
    /// </summary>
    [PropertyOrder(-100)]
    public ScreenshotState ScreenshotState;
    
    #endregion
    
    #region //  Fields
    
    [TabGroup(tabGroupId, objectSettingsGroup)]     [SerializeField] Camera screenshotCamera;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [SerializeField] Transform spawnPoint;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [SerializeField] Transform gadgetsMenuSpawnPoint;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [SerializeField] Transform gadgetsMenuTransform;
    /// <summary>
    /// AssetsOnly limits the field to project assets, so a prefab must be assigned rather than an
    /// object in the scene.
    /// </summary>
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [AssetsOnly][SerializeField] InventorySlotElement slotElement;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [SerializeField] GridLayoutGroup slotElementGrid;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [SerializeField] [AssetsOnly] Shader blackSilhouetteShader;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [SerializeField] RectTransform gadgetParentPanel;
    [TabGroup(tabGroupId, objectSettingsGroup)]     [ShowIf(nameof(IsGadgetState))] [SerializeField] RectTransform projectileParentPanel;

    [TabGroup(tabGroupId, cameraSettingsGroup)]
    [SerializeField] public ScreenshotCameraSettings currentCameraSettings;
    
    [HideInInspector]
    [TabGroup(tabGroupId, cameraSettingsGroup)]
    [ReadOnly] public ScreenshotCameraSettings gadgetCameraSettings;
    
    [HideInInspector]
    [TabGroup(tabGroupId, cameraSettingsGroup)]
    [ReadOnly] public ScreenshotCameraSettings projectileCameraSettings;

    /// <summary>
    /// Each entry pairs a string with a Texture2D.
    /// </summary>
    public List<EvviNex.DataTypes.Tuple<string, Texture2D>> screenshotTexture2ds = new();
    [HideInInspector] public List<InventorySlotElement> instantiatedSlotElements = new();
    
    [LabelText("Screenshot Resolutions For Gadgets")]
    [ShowIf(nameof(IsGadgetState))] [TabGroup(tabGroupId, screenshotSettingsGroup)] [FormerlySerializedAs("Resolutions")] public Vector2Int[] GadgetResolutions = {new(1920, 1080)};
    [LabelText("Screenshot Resolutions For Ammo")] 
    [ShowIf(nameof(IsGadgetState))] [TabGroup(tabGroupId, screenshotSettingsGroup)] public Vector2Int[] AmmoResolutions = {new(1920, 1080)};

    [TabGroup(tabGroupId, screenshotSettingsGroup)] public int super = 2;
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Crop Transparency")] public bool isTransparencyCropped = false;
    /// <summary>
    /// PropertyRange limits inspector edits to 1 through 15.
    /// </summary>
    [PropertyRange(1, 15)] [TabGroup(tabGroupId, screenshotSettingsGroup)] public int scale = 1;
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Transparent Background")] public bool isTransparentBackground = true;
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Render UI")] public bool renderUI = true;
    [ShowIf(nameof(IsGadgetState))]
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Gadgets Filename Prefix")] public string gadgetsFileNamePrefix = "GALRIVIO-Gadget";
    [ShowIf(nameof(IsGadgetState))]
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Projectiles Filename Prefix")] public string projectilesFileNamePrefix = "GALRIVIO-Projectile";
    /// <summary>
    /// Shown read-only, so it cannot be typed into in the inspector; it starts empty.
    /// </summary>
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [LabelText("Save Path")][ReadOnly] public string path = "";
    [TabGroup(tabGroupId, screenshotSettingsGroup)] [ReadOnly] public string lastScreenshot = "";
    /// <summary>
    /// Hidden from the inspector and true by default.
    /// </summary>
    [HideInInspector] public bool attachResolutionToFileName = true;

    /// <summary>
    /// The empty label draws this read-only string with no caption in the Hide Settings tab.
    /// </summary>
    [TabGroup(tabGroupId, hideSettingsGroup)] [Sirenix.OdinInspector.LabelText("")] [ReadOnly] public string hide = "";

    /// <summary>
    /// -1 starts below any list count, which is never negative, so it cannot equal a real count.
    /// </summary>
    int previousGadgetCount = -1;
    int previousAmmoCount = -1;
    
    #endregion
    
    #region //  Methods

    /// <summary>
    /// Paging shows 8 elements per page, and the add, remove and drag controls are turned off, so
    /// the list is not edited by hand; InlineEditor draws each element's own inspector, expanded.
    /// </summary>
    [PropertySpace(16)][PropertyOrder(50)][ShowIf(nameof(IsGadgetState))][LabelText("Gadgets List")] [SerializeField]
    [InlineEditor(InlineEditorModes.GUIOnly, Expanded = true)] 
    [ListDrawerSettings(ShowPaging = true, HideRemoveButton = true, HideAddButton = true,
        NumberOfItemsPerPage = 8, DraggableItems = false)]
    List<GadgetScreenshotElement> instantiatedGadgetList = new();
    
    [PropertySpace(16)][PropertyOrder(51)][ShowIf(nameof(IsGadgetState))][LabelText("Projectiles List")][SerializeField]
    [InlineEditor(InlineEditorModes.GUIOnly, Expanded = true)] 
    [ListDrawerSettings(ShowPaging = true, HideRemoveButton = true, HideAddButton = true,
        NumberOfItemsPerPage = 8, DraggableItems = false)]
    List<GadgetScreenshotElement> instantiatedAmmoList = new();

    #endregion
}

/// <summary>
/// Plain class, not a component, holding a position, a rotation and one scale value.
/// </summary>
public class CopyPasteTransform
{
    public Vector3 Position = Vector3.zero;
    public Vector3 Rotation = Vector3.zero;
    /// <summary>
    /// A single float, so it holds one uniform factor rather than a scale per axis.
    /// </summary>
    public float Scale = 1;

    /// <summary>
    /// The field initializers are overwritten here, so every instance takes all three values from
    /// its caller.
    /// </summary>
    public CopyPasteTransform(Vector3 newPosition, Vector3 newRotation, float newScale) {
        Position = newPosition;
        Rotation = newRotation;
        Scale = newScale;
    }
}
