/*
 * Drives one node on an overmap: it builds the node's visuals from prefabs under a billboard
 * pivot, switches them between locked, unlocked, enabled and disabled looks, and shows popups,
 * banners, scale presets and a vertical bob. InstantiatePrefab has to run before most other calls,
 * because it creates the mesh, glow, text, banner, alert, lock, popup, beacon, selector and line
 * markers, and it caches per-node material copies. DisableOvermapNode overwrites those copies with
 * the parent OvermapView's disabled color and shader, and ResetMeshRenderers, called from
 * EnableOvermapNode, puts the cached color and shaders back. Most methods return at once when
 * NodeType is None.
 */
using System.Collections.Generic;
using EvviNex;
using EvviNex.DataTypes;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class OvermapNode : MonoBehaviour
{
    /// <summary>
    /// Labels for the Odin BoxGroup attributes below; they only arrange fields and buttons in the
    /// inspector.
    /// </summary>
    private const string nodePrefabsGroup = "Node Prefabs";
    private const string nodeObjectsGroup = "Node Objects";
    private const string nodeSettingsGroup = "Node Settings";
    private const string nodeTypeGroup = "Node Type";
    private const string nodeColorGroup = "Node Colors";
    private const string nodeSelectorGroup = "Node Selector Radius";
    private const string nodeScaleGroup = "Node Scale";
    private const string textSettingsGroup = "Text Settings";
    private const string nodeEditorOnlyGroup = "Editor Helper Buttons";

    #region Private Variables

    /// <summary>
    /// Root clone of nodeMeshPrefab. InstantiatePrefab builds nothing while this is set, and
    /// DestroyPrefab destroys it.
    /// </summary>
    private GameObject instantiatedNodeMesh = null;
    /// <summary>
    /// GameObject of the first active child MeshRenderer under the node mesh, not counting the
    /// root. LockOvermapNode hides it and UnlockOvermapNode shows it.
    /// </summary>
    private GameObject instantiatedInnerMesh = null;

    /// <summary>
    /// meshColor as written into the root's material copy during caching. ResetMeshRenderers
    /// restores it after DisableOvermapNode has painted the disabled color over it.
    /// </summary>
    private Color cachedParentColor = Color.white;

    /// <summary>
    /// Each child renderer paired with the shader its material copy had when cached, so the
    /// disabled shader can be swapped in and later reverted. Stays null when the node mesh has no
    /// child renderers.
    /// </summary>
    private List<Tuple<MeshRenderer, Shader>> cachedMeshRendererShaders = null;

    /// <summary>
    /// Found lazily through the TextMeshPro property or created by InstantiatePrefab.
    /// UpdateTextScale only acts once this is set.
    /// </summary>
    private TMPro.TextMeshPro textMeshPro = null;

    /// <summary>
    /// Glow renderer; its enabled flag is the glow's on/off state.
    /// </summary>
    private MeshRenderer overmapSelectionGlow = null;

    private OvermapNodeSelector overmapNodeSelector = null;

    /// <summary>
    /// Inside the marker loop of InstantiatePrefab this is overwritten each pass, so it ends up
    /// holding only the last marker created.
    /// </summary>
    private Graphic overmapNodeLineMarker = null;

    #endregion
    #region Component References

    /// <summary>
    /// Each prefab below is cloned under the billboard pivot by InstantiatePrefab. A null prefab
    /// skips that piece.
    /// </summary>
    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeMeshPrefab = null;
    
    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeTextMeshPrefab = null;
    
    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeSelectorPrefab = null;

    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeSelectionGlowPrefab = null;
    
    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeLineMarkerPrefab = null;

    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeNewOutpostPrefab = null;

    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeNewAlertPrefab = null;

    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeLockedPrefab = null;

    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodePopupMessagePrefab = null;
    
    [SerializeField]
    [BoxGroup(nodePrefabsGroup)]
    private GameObject nodeBeaconPrefab = null;

    /// <summary>
    /// Replaced by the pivot that InstantiatePrefab creates. FaceTowardsCamera rotates it, and
    /// DestroyPrefab destroys its GameObject together with all children.
    /// </summary>
    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    private Transform billboardPivotTransform = null;
    
    [HideInInspector]
    public Transform Node0Transform = null;
    [HideInInspector]
    public Transform Node1Transform = null;
    
    [BoxGroup(nodeObjectsGroup)]
    public Material LineMaterial = null;

    /// <summary>
    /// Taken from the node mesh during InstantiatePrefab and set as a trigger. EnableRaycasting
    /// needs both this and OvermapRaycastObject.
    /// </summary>
    [BoxGroup(nodeObjectsGroup)]
    public SphereCollider SphereCollider = null;

    [BoxGroup(nodeObjectsGroup)]
    public OvermapRaycastObject OvermapRaycastObject = null;
    
    /// <summary>
    /// InstantiatePrefab clones each of these objects only while the field is null, so a reference
    /// set in the inspector stops the clone from being made.
    /// </summary>
    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    public GameObject NodeNewOutpostObject = null;

    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    public GameObject NodeNewAlertObject = null;
    
    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    public GameObject NodeLockedObject = null;
    
    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    public OvermapNodePopupMessage NodePopupMessageObject = null;
    
    [SerializeField]
    [BoxGroup(nodeObjectsGroup)]
    public GameObject NodeBeaconObject = null;

    #endregion
    #region Component Settings

    [BoxGroup(nodeSettingsGroup)]
    public bool IsUnlocked = false;

    [BoxGroup(nodeSettingsGroup)]
    public bool HasNewBanner = false;

    [BoxGroup(nodeSettingsGroup)]
    public bool HasNewAlert = false;
    
    /// <summary>
    /// Passed as the second argument of every EnablePopupMessage call on the popup.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    public bool IsPrimaryPopupMessage = true;
    
    /// <summary>
    /// Line markers are created only when this is true and NodeLineWorldPositions has entries.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    public bool IsConnectedToOtherNodes = false;
    
    /// <summary>
    /// When true, the local Y euler angle of every child renderer is set to 0 during caching.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    public bool UseParentYRotation = true;
    
    /// <summary>
    /// Applied as world euler angles to the inner mesh, and iconMeshRotation to its first child. A
    /// zero vector means the prefab's own rotation is kept.
    /// </summary>
    [SerializeField]
    [BoxGroup(nodeSettingsGroup)]
    private Vector3 innerMeshRotation = Vector3.zero;
    [SerializeField]
    [BoxGroup(nodeSettingsGroup)]
    private Vector3 iconMeshRotation = Vector3.zero;

    /// <summary>
    /// Written into the banner's TextMeshPro only when the banner is created.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    public string NodeBannerText = "NEW OUTPOST";

    /// <summary>
    /// The header and body texts are copied into both the primary and the secondary popup slots
    /// when the popup is created.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    [Sirenix.OdinInspector.MultiLineProperty(lines: 3)]
    public string PopupMessageHeaderText = "";
    
    [BoxGroup(nodeSettingsGroup)]
    [Sirenix.OdinInspector.MultiLineProperty(lines: 3)]
    public string PopupMessageBodyText = "";
    
    /// <summary>
    /// When true, InstantiatePrefab builds only in the editor outside play mode.
    /// </summary>
    [BoxGroup(nodeSettingsGroup)]
    public bool IsEditorOnlyNode = false;

    #endregion
    #region Node Type

    [BoxGroup(nodeTypeGroup)]
    public int NodeIndex = -1;

    /// <summary>
    /// None turns most methods into no-ops. IsMiscNode also tests for None, so the MiscType field
    /// is shown only for None nodes.
    /// </summary>
    [BoxGroup(nodeTypeGroup)]
    public OvermapNodeType NodeType = OvermapNodeType.None;

    /// <summary>
    /// The ShowIf strings name the bool methods below; renaming one of those methods breaks its
    /// inspector condition without a compile error.
    /// </summary>
    [BoxGroup(nodeTypeGroup)]
    [ShowIf("IsHomeBaseNode")]
    public OvermapHomeBaseType HomeBaseType = OvermapHomeBaseType.None;

    [BoxGroup(nodeTypeGroup)]
    [ShowIf("IsCommonsNode")]
    public OvermapOutpostType OutpostType = OvermapOutpostType.None;

    [BoxGroup(nodeTypeGroup)]
    [ShowIf("IsGameModeNode")]
    public OvermapGameModeType GameModeType = OvermapGameModeType.None;

    [BoxGroup(nodeTypeGroup)]
    [ShowIf("IsMiscNode")]
    public OvermapMiscType MiscType = OvermapMiscType.None;

    [SerializeField]
    [BoxGroup(nodeTypeGroup)]
    private string nodeName = "";

    #endregion
    #region Component Colors

    [SerializeField]
    [BoxGroup(nodeColorGroup)]
    private Color meshColor = Color.white;
    [SerializeField]
    [BoxGroup(nodeColorGroup)]
    private Color textMeshColor = Color.white;
    [SerializeField]
    [BoxGroup(nodeColorGroup)]
    private Color selectedTextMeshColor = Color.cyan;
    [SerializeField]
    [BoxGroup(nodeColorGroup)]
    private Color nodeSelectionGlowColor = Color.white;

    #endregion
    #region Component Sizing

    /// <summary>
    /// RadialLayout.fDistance of the selector for each scale preset. FormerlySerializedAs keeps
    /// data saved under the old field name.
    /// </summary>
    [SerializeField]
    [BoxGroup(nodeSelectorGroup)]
    private float smallSelectorCircleRadius = 1.0f;
    [SerializeField]
    [BoxGroup(nodeSelectorGroup)]
    [FormerlySerializedAs("selectorCircleRadius")]
    private float normalSelectorCircleRadius = 1.2f;
    [SerializeField]
    [BoxGroup(nodeSelectorGroup)]
    private float largeSelectorCircleRadius = 1.32f;
    
    /// <summary>
    /// Uniform scale factors; for example, SetToNormalScale sets localScale to (1.25, 1.25, 1.25).
    /// </summary>
    [SerializeField]
    [BoxGroup(nodeScaleGroup)]
    private float smallNodeScale = 1f;
    [SerializeField]
    [BoxGroup(nodeScaleGroup)]
    private float normalNodeScale = 1.25f;
    [SerializeField]
    [BoxGroup(nodeScaleGroup)]
    private float largeNodeScale = 1.75f;

    #endregion
    #region Text Styling

    [SerializeField]
    [BoxGroup(textSettingsGroup)]
    private float fontSize = 3.5f;

    #endregion
    #region Overmap Node Position


    public OvermapNodeSelector OvermapNodeSelector { get { return overmapNodeSelector; } }

    /// <summary>
    /// Only the localPosition of each entry is copied, by SetToPresetPosition.
    /// </summary>
    [FormerlySerializedAs("NodePositionTransforms")]
    public List<Transform> NodePositionPresets = new List<Transform>();

    public List<LineRenderer> NodeLineReferences = new List<LineRenderer>();
    [FormerlySerializedAs("NodeLinePositions")]
    public List<Transform> NodeLineTransforms = new List<Transform>();
    /// <summary>
    /// One line marker is created per entry, placed at that world position and then flattened to
    /// local Z 0 inside the pivot.
    /// </summary>
    public List<Vector3> NodeLineWorldPositions = new List<Vector3>();
    
    public Graphic OvermapNodeLineMarker { get { return overmapNodeLineMarker; } }

    /// <summary>
    /// Bobbing routine set by StartBobbing. Lock, unlock and EnableOvermapNodeGameObject pause or
    /// resume it, and StopBobbing stops it.
    /// </summary>
    private TRoutine nodeVerticalBobbingTRoutine = TRoutine.Null;

    #endregion
    #region Events

    /// <summary>
    /// Relayed through SendRaycastHitEvent. It is hooked up only when it has persistent listeners
    /// at instantiation time.
    /// </summary>
    [SerializeField]
    private UnityEvent onRaycastHitColliderEvent = null;

    #endregion
    #region Bool Functions

    public bool IsCommonsNode()
    {
        return NodeType == OvermapNodeType.Commons;
    }

    public bool IsHomeBaseNode()
    {
        return NodeType == OvermapNodeType.HomeBase;
    }

    public bool IsGameModeNode()
    {
        return NodeType == OvermapNodeType.GameMode;
    }

    /// <summary>
    /// Same test as IsTypeNone.
    /// </summary>
    public bool IsMiscNode()
    {
        return NodeType == OvermapNodeType.None;
    }

    #endregion
    #region Properties

    public string NodeName
    {
        get { return nodeName; }
    }

    public Transform CameraTransform
    {
        // Null when no CameraManager instance exists, because of the ?. access.
        get { return SingleMonoBehaviour<CameraManager>.instance?.targetCameraTransform; }
    }

    public bool IsTypeNone => NodeType == OvermapNodeType.None;

    private OvermapView overmapView = null;

    /// <summary>
    /// Looked up through GetComponentInParentIfNull, which gets the overmapView field by ref so the
    /// result can be kept there.
    /// </summary>
    public OvermapView OvermapView => this.GetComponentInParentIfNull(ref overmapView);

    /// <summary>
    /// True only for a Commons node of Commons outpost type while the NUX target is
    /// GizmoBuildAssociation. A missing NUXManager gives false through short-circuit evaluation.
    /// </summary>
    private bool IsWaitingForgizmoBuild()
    {
        return NodeType == OvermapNodeType.Commons
            && OutpostType == OvermapOutpostType.Commons
            && PersistantSingletonMonobehaviour<NUXManager>.instance != null
            && PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.GizmoBuildAssociation;
    }

    /// <summary>
    /// The first access with no cached text searches the children and also writes nodeName into
    /// whatever it finds.
    /// </summary>
    public TMPro.TextMeshPro TextMeshPro
    {
        get
        {
            if (textMeshPro == null)
            {
                textMeshPro = GetComponentInChildren<TMPro.TextMeshPro>();
                UpdateTextName();
            }

            return textMeshPro;
        }
    }
    #endregion

    #region MonoBehaviour Functions
    /// <summary>
    /// Typed nodes start bobbing around whatever local Y they have at Awake time.
    /// </summary>
    private void Awake()
    {
        if (IsTypeNone)
        {
            return;
        }

        this.StartBobbing();
    }

    #endregion
    #region Mesh Renderer Functions

    /// <summary>
    /// Falls back to a child search when nothing is cached yet. If no TextMeshPro exists at all,
    /// nothing changes.
    /// </summary>
    private void UpdateTextName()
    {
        if (textMeshPro == null)
        {
            textMeshPro = GetComponentInChildren<TMPro.TextMeshPro>();
        }

        if (textMeshPro != null)
        {
            textMeshPro.text = nodeName;
        }
    }

    /// <summary>
    /// Gives each renderer under the node mesh its own material copy, built from the shader and
    /// then filled with the original's properties, so color and shader changes affect only this
    /// node and not the shared asset. The root gets meshColor, layer 0 and the node's local Y
    /// angle. The glow gets nodeSelectionGlowColor and a fixed placement. Child renderers get their
    /// copies and have their shaders recorded for later reverting.
    /// </summary>
    private void CacheMeshRendererShaders(GameObject parentGameObject)
    {
        if (IsTypeNone)
        {
            return;
        }

        MeshRenderer parentMeshRenderer = parentGameObject.GetComponent<MeshRenderer>();
        if (parentMeshRenderer != null)
        {
            Material matCopy = new Material(parentMeshRenderer.sharedMaterial.shader);
            matCopy.CopyPropertiesFromMaterial(parentMeshRenderer.sharedMaterial);
            parentMeshRenderer.sharedMaterial = matCopy;
            parentMeshRenderer.sharedMaterial.color = meshColor;
            cachedParentColor = parentMeshRenderer.sharedMaterial.color;

            parentMeshRenderer.DisableLightingAndReflections();
            UGen.SetLayer(parentMeshRenderer.gameObject, 0, true);
            parentMeshRenderer.transform.SetLocalEulerAngleY(transform.localEulerAngles.y);
        }
        if (overmapSelectionGlow)
        {
            Material matCopy = new Material(overmapSelectionGlow.sharedMaterial.shader);
            matCopy.CopyPropertiesFromMaterial(overmapSelectionGlow.sharedMaterial);
            overmapSelectionGlow.sharedMaterial = matCopy;
            overmapSelectionGlow.sharedMaterial.color = nodeSelectionGlowColor;

            overmapSelectionGlow.DisableLightingAndReflections();
            UGen.SetLayer(overmapSelectionGlow.gameObject, 0, true);
            // Fixed glow placement in pivot space: pushed to local Z 2 and turned 90° on X and
            // 180° on Y.
            overmapSelectionGlow.transform.SetLocalPositionZ(2f);
            overmapSelectionGlow.transform.SetLocalEulerAngleX(90f);
            overmapSelectionGlow.transform.SetLocalEulerAngleY(180f);

        }

        // The true argument includes inactive children, while the root renderer is excluded. This
        // differs from the inner-mesh lookup, which passes false.
        MeshRenderer[] childMeshRenderers = parentGameObject.GetComponentsInChildrenWithoutParent<MeshRenderer>(true);
        if (childMeshRenderers.IsGreaterThanZero())
        {
            // Rebuilt on each call, so only the renderers from the latest caching can be reverted.
            cachedMeshRendererShaders = new List<Tuple<MeshRenderer, Shader>>();
            childMeshRenderers.ForEach(mr =>
            {
                Material matCopy = new Material(mr.sharedMaterial.shader);
                matCopy.CopyPropertiesFromMaterial(mr.sharedMaterial);
                mr.sharedMaterial = matCopy;
                mr.DisableLightingAndReflections();

                if (this.UseParentYRotation)
                {
                    mr.transform.SetLocalEulerAngleY(0f);
                }

                cachedMeshRendererShaders.Add(new Tuple<MeshRenderer, Shader>(mr, mr.sharedMaterial.shader));
            });
        }
    }

    /// <summary>
    /// Undoes DisableOvermapNode. It restores the root color and puts each child material's
    /// recorded shader back, skipping renderers or materials that have been destroyed.
    /// </summary>
    private void ResetMeshRenderers()
    {
        if (IsTypeNone)
        {
            return;
        }

        SetNodeMeshParentColor(cachedParentColor);

        if (cachedMeshRendererShaders.IsGreaterThanZero())
        {
            cachedMeshRendererShaders.ForEach(mr =>
            {
                if (mr != null && mr.First != null && mr.First.sharedMaterial != null)
                {
                    mr.First.sharedMaterial.shader = mr.Second;
                }
            });
        }
    }

    /// <summary>
    /// Only the root renderer of the node mesh is recolored. Before InstantiatePrefab this does
    /// nothing.
    /// </summary>
    private void SetNodeMeshParentColor(Color newColor)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (instantiatedNodeMesh != null)
        {
            MeshRenderer parentMeshRenderer = instantiatedNodeMesh.GetComponent<MeshRenderer>();
            if (parentMeshRenderer != null && parentMeshRenderer.sharedMaterial != null)
            {
                parentMeshRenderer.sharedMaterial.color = newColor;
            }
        }
    }

    /// <summary>
    /// Applies one shader to every cached child material. The root keeps its shader and is only
    /// recolored.
    /// </summary>
    private void SetCachedMeshRendererShaders(Shader newShader)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (cachedMeshRendererShaders.IsGreaterThanZero())
        {
            cachedMeshRendererShaders.ForEach(mr =>
            {
                if (mr != null && mr.First != null && mr.First.sharedMaterial != null)
                {
                    mr.First.sharedMaterial.shader = newShader;
                }
            });
        }
    }
    #endregion
    #region OvermapNode Functions

    /// <summary>
    /// Uses the component's enabled flag as the state, since EnableOvermapNode and
    /// DisableOvermapNode set it.
    /// </summary>
    public void ToggleEnabledState()
    {
        if (this.enabled)
        {
            this.DisableOvermapNode();
        }
        else
        {
            this.EnableOvermapNode();
        }
    }

    /// <summary>
    /// Locks the node. It drops to local Z 0 (unlocked nodes sit at -5), hides the inner mesh,
    /// shows the lock and greys the node out. The raycast object is then turned back on after
    /// DisableOvermapNode switched it off, so a locked node still receives raycasts. Finally
    /// bobbing pauses.
    /// </summary>
    [Button("Lock OvermapNode")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void LockOvermapNode()
    {
        if (IsTypeNone)
        {
            return;
        }

        IsUnlocked = false;
        transform.SetLocalPositionZ(0f);
        EnableOvermapInnerMesh(false);
        EnableOvermapLock(true);
        DisableOvermapNode();

        if (OvermapRaycastObject != null)
        {
            OvermapRaycastObject.enabled = true;
        }
        nodeVerticalBobbingTRoutine.Pause();
    }

    [Button("Unlock OvermapNode")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void UnlockOvermapNode()
    {
        if (IsTypeNone)
        {
            return;
        }

        IsUnlocked = true;
        if (OvermapRaycastObject != null)
        {
            OvermapRaycastObject.enabled = true;
        }
        transform.SetLocalPositionZ(-5f);
        EnableOvermapInnerMesh(true);
        EnableOvermapLock(false);
        EnableOvermapNode();
        EnableOvermapPopupMessage(false);
        nodeVerticalBobbingTRoutine.Resume();
    }

    /// <summary>
    /// Uses the popup's activeSelf as the current state and calls the popup directly. Unlike
    /// EnableOvermapPopupMessage, it neither hides other popups nor rewrites the body text.
    /// </summary>
    [Button("Toggle PopupMessage")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void TogglePopupMessage()
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodePopupMessageObject != null)
        {
            NodePopupMessageObject.EnablePopupMessage(!NodePopupMessageObject.gameObject.activeSelf, IsPrimaryPopupMessage);
        }
    }
    
    /// <summary>
    /// Turns the raycast object and this component back on, restores the cached color and shaders,
    /// and sets the text alpha to 1. The TextMeshPro property is read twice on the last line, and
    /// the ?. guards only the first read.
    /// </summary>
    [Button("Enable OvermapNode")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void EnableOvermapNode()
    {
        if (IsTypeNone)
        {
            return;
        }

        if (OvermapRaycastObject != null)
        {
            OvermapRaycastObject.enabled = true;
        }
        this.enabled = true;
        ResetMeshRenderers();
        TextMeshPro?.SetColor(TextMeshPro.color.SetAlpha(1f));
    }

    /// <summary>
    /// Hides the glow, stops raycasting and disables this component. It then takes the disabled
    /// color and shader from the parent OvermapView; without a view only the toggles and the text
    /// alpha of 0.25 change.
    /// </summary>
    [Button("Disable OvermapNode")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void DisableOvermapNode()
    {
        if (IsTypeNone)
        {
            return;
        }

        EnableOvermapSelectionGlow(false);
        if (OvermapRaycastObject != null)
        {
            OvermapRaycastObject.enabled = false;
        }
        this.enabled = false;
        if (OvermapView != null)
        {
            SetNodeMeshParentColor(OvermapView.OvermapNodeDisabledColor);
            SetCachedMeshRendererShaders(OvermapView.OvermapNodeDisabledShader);
        }
        TextMeshPro?.SetColor(TextMeshPro.color.SetAlpha(0.25f));
        
    }

    /// <summary>
    /// The GameObject is activated before the node is enabled and bobbing resumes. When turning
    /// off, bobbing pauses and the node is disabled before the GameObject is deactivated.
    /// </summary>
    public void EnableOvermapNodeGameObject(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (gameObject == null)
        {
            return;
        }

        if (enabled)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(enabled);
            }
            EnableOvermapNode();
            nodeVerticalBobbingTRoutine.Resume();
        }
        else
        {
            nodeVerticalBobbingTRoutine.Pause();
            DisableOvermapNode();
            if (gameObject != null)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void EnableOvermapInnerMesh(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (instantiatedInnerMesh == null)
        {
            return;
        }
        
        instantiatedInnerMesh.SetActive(enabled);
    }

    /// <summary>
    /// Skips the None check itself, but EnableOvermapInnerMesh still applies it.
    /// </summary>
    [Button("Toggle OvermapInnerMesh")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void ToggleInnerMesh()
    {
        if (instantiatedInnerMesh != null)
        {
            EnableOvermapInnerMesh(!instantiatedInnerMesh.activeSelf);
        }
    }

    /// <summary>
    /// When either the collider or the raycast object is missing, neither is changed.
    /// </summary>
    public void EnableRaycasting(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (SphereCollider == null || OvermapRaycastObject == null)
        {
            return;
        }

        SphereCollider.enabled = enabled;
        OvermapRaycastObject.enabled = enabled;
    }

    public void EnableOvermapSelectionGlow(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (overmapSelectionGlow == null)
        {
            return;
        }

        overmapSelectionGlow.enabled = enabled;
    }

    [Button("Toggle OvermapSelectionGlow")]
    [BoxGroup(nodeEditorOnlyGroup)]
    public void ToggleSelectionGlow()
    {
        if (overmapSelectionGlow != null)
        {
            EnableOvermapSelectionGlow(!overmapSelectionGlow.enabled);
        }
    }

    /// <summary>
    /// Replaces the whole color, so an alpha of 0.25 set by DisableOvermapNode is replaced by the
    /// configured color's alpha.
    /// </summary>
    public void EnableOvermapSelectionText(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (TextMeshPro == null)
        {
            return;
        }

        TextMeshPro.color = enabled ? selectedTextMeshColor : textMeshColor;
    }

    public void EnableOvermapNewOutpostBanner(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodeNewOutpostObject == null)
        {
            return;
        }

        NodeNewOutpostObject.gameObject.SetActive(enabled);
    }

    public void EnableOvermapNewAlert(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodeNewAlertObject == null)
        {
            return;
        }

        NodeNewAlertObject.gameObject.SetActive(enabled);
    }

    public void EnableOvermapLock(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodeLockedObject == null)
        {
            return;
        }

        NodeLockedObject.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// When showing, every other popup on the OvermapView is hidden first, so only one is visible.
    /// The body text is then rewritten according to the node type even when hiding, and an
    /// analytics event is logged only when showing.
    /// </summary>
    public void EnableOvermapPopupMessage(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodePopupMessageObject == null)
        {
            return;
        }

        if (enabled)
        {
            OvermapView?.HideAllPopupMessages();
        }

        NodePopupMessageObject.EnablePopupMessage(enabled, IsPrimaryPopupMessage);

        // Commons outposts pick their body text from the current NUX target; a missing
        // NUXManager.instance counts as no target.
        if (NodeType == OvermapNodeType.Commons && OutpostType == OvermapOutpostType.Commons)
        {
            // A negative value pulls the two lines of the primary body text closer together.
            NodePopupMessageObject.PrimaryBodyText.lineSpacing = -8f;
            // Example: a Commons outpost with the NUX target GizmoTestDriveAssociation shows
            // "Test-Drive\nA Gizmo". With GizmoBuildAssociation it shows "Build A\nGizmo", and
            // otherwise "Play\nBattle".
            bool testDrive = PersistantSingletonMonobehaviour<NUXManager>.instance != null && PersistantSingletonMonobehaviour<NUXManager>.instance.target == NUXTarget.GizmoTestDriveAssociation;
            NodePopupMessageObject.PrimaryBodyMessage = testDrive ? "Test-Drive\nA Gizmo" : IsWaitingForgizmoBuild() ? "Build A\nGizmo" : "Play\nBattle";
        }
        else if (OutpostType == OvermapOutpostType.Discovery)
        {
            // The secondary body shows the outpost's unlock level as a number string.
            NodePopupMessageObject.SecondaryBodyMessage = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.Discovery).ToString();
        }
        else if (OutpostType == OvermapOutpostType.Movement)
        {
            NodePopupMessageObject.SecondaryBodyMessage = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.Movement).ToString();
        }
        else if (BackyardBrawlUtils.IsPvP(OutpostType))
        {
            // Every PvP outpost type shows the unlock level of PVP_0.
            NodePopupMessageObject.SecondaryBodyMessage = ProgressionFeatureManager.AB_OutpostUnlockLevel(OvermapOutpostType.PVP_0).ToString();
        }

        if (enabled)
        {
            if (OutpostType == OvermapOutpostType.Discovery)
            {
                UGen.GALogEvent("MapCheckLockedFF", AnalyticsEventFlags.None);
            }
            else if (OutpostType == OvermapOutpostType.Movement)
            {
                UGen.GALogEvent("MapCheckLockedRace", AnalyticsEventFlags.None);
            }
            else if (BackyardBrawlUtils.IsPvP(OutpostType))
            {
                UGen.GALogEvent("MapCheckLockedByB", AnalyticsEventFlags.None);
            }
            else if (OutpostType == OvermapOutpostType.Commons)
            {
                UGen.GALogEvent("MapCheckLockedCom", AnalyticsEventFlags.None);
            }
        }
    }

    public void EnableOvermapBeaconObject(bool enabled)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodeBeaconObject == null)
        {
            return;
        }

        NodeBeaconObject.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// The primary and secondary headers always receive the same text.
    /// </summary>
    public void UpdatePopupMessageHeaderText(string newText)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodePopupMessageObject == null)
        {
            return;
        }

        NodePopupMessageObject.PrimaryHeaderMessage = newText;
        NodePopupMessageObject.SecondaryHeaderMessage = newText;
    }

    /// <summary>
    /// The primary and secondary bodies always receive the same text.
    /// </summary>
    public void UpdatePopupMessageBodyText(string newText)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodePopupMessageObject == null)
        {
            return;
        }

        NodePopupMessageObject.PrimaryBodyMessage = newText;
        NodePopupMessageObject.SecondaryBodyMessage = newText;
    }

    /// <summary>
    /// Needs both a camera and a pivot. For None nodes it returns after those checks.
    /// </summary>
    private void FaceTowardsCamera()
    {
        if (CameraTransform != null && billboardPivotTransform != null)
        {
            if (IsTypeNone)
            {
                return;
            }
            billboardPivotTransform.BillboardLookat(CameraTransform);
        }
    }

    /// <summary>
    /// Sets the small uniform scale and selector radius, then rescales the text against the new
    /// node scale.
    /// </summary>
    public void SetToSmallScale()
    {
        if (IsTypeNone)
        {
            return;
        }

        transform.localScale = Vector3.one * smallNodeScale;

        if (overmapNodeSelector != null && overmapNodeSelector.RadialLayout != null)
        {
            overmapNodeSelector.RadialLayout.fDistance = smallSelectorCircleRadius;
        }

        UpdateTextScale();
    }

    public void SetToNormalScale()
    {
        if (IsTypeNone)
        {
            return;
        }

        transform.localScale = Vector3.one * normalNodeScale;

        if (overmapNodeSelector != null && overmapNodeSelector.RadialLayout != null)
        {
            overmapNodeSelector.RadialLayout.fDistance = normalSelectorCircleRadius;
        }

        UpdateTextScale();
    }

    public void SetToLargeScale()
    {
        if (IsTypeNone)
        {
            return;
        }

        transform.localScale = Vector3.one * largeNodeScale;

        if (overmapNodeSelector != null && overmapNodeSelector.RadialLayout != null)
        {
            overmapNodeSelector.RadialLayout.fDistance = largeSelectorCircleRadius;
        }

        UpdateTextScale();
    }

    /// <summary>
    /// The index goes through WrapIndex with the list before use. A null entry at that index leaves
    /// the position unchanged.
    /// </summary>
    public void SetToPresetPosition(int positionIndex)
    {
        if (IsTypeNone)
        {
            return;
        }

        if (NodePositionPresets.IsGreaterThanZero())
        {
            positionIndex = positionIndex.WrapIndex(NodePositionPresets);
            if (NodePositionPresets[positionIndex] != null)
            {
                transform.localPosition = NodePositionPresets[positionIndex].localPosition;
            }
        }
    }
    
    private void SendRaycastHitEvent()
    {
        onRaycastHitColliderEvent.SendEvent();
    }

    /// <summary>
    /// Cancels the scale of the text's grandparent, so the text keeps a steady size when the node
    /// is rescaled. Example: after SetToLargeScale the grandparent's x scale is 1.75, so the text
    /// gets 1/1.75 ≈ 0.571. Only the x component is read, which fits the uniform scales set above.
    /// </summary>
    private void UpdateTextScale()
    {
        if (textMeshPro != null)
        {
            textMeshPro.transform.localScale = Vector3.one;
            textMeshPro.transform.localScale *= 1f / textMeshPro.transform.parent.parent.localScale.x;
        }
    }
    #endregion

    #region Instantiation

    /// <summary>
    /// Builds the node's visuals once, while instantiatedNodeMesh is null. A new pivot is created
    /// and the mesh is cloned under it. The inner mesh is found, the glow is created and the
    /// materials are cached, with the glow created first because caching configures it. After that
    /// the raycast hookup, text, banner, alert, lock, popup, beacon, selector and line markers are
    /// added. Apart from the mesh, the glow and the caching, each piece is skipped for None nodes.
    /// </summary>
    public void InstantiatePrefab()
    {
        if (IsEditorOnlyNode)
        {
            // Editor-only nodes return here in builds and in play mode.
            if (!Application.isEditor || Application.isPlaying)
            {
                return;
            }
        }

        if (nodeMeshPrefab != null && instantiatedNodeMesh == null)
        {
            // pivot for billboarding, as it only really works around the z axis...
            GameObject billboardPivotObj = new GameObject("Pivot_");
            billboardPivotObj.transform.SetParent(transform);
            billboardPivotObj.transform.ResetLocal();
            instantiatedNodeMesh = Instantiate(nodeMeshPrefab, billboardPivotObj.transform);
            // The clone's prefab rotation and scale are saved, cleared by ResetLocal during setup
            // and restored afterwards. The restore replaces the Y angle that caching gave the
            // root.
            var preservedEulerAngles = instantiatedNodeMesh.transform.localEulerAngles;
            var preservedLocalScale = instantiatedNodeMesh.transform.localScale;

            //Find the inner mesh reference
            string baseName = instantiatedNodeMesh.name.Replace("(Clone)", "_");
            instantiatedNodeMesh.transform.ResetLocal();
            instantiatedNodeMesh.name = baseName + "Mesh";
            // Inactive children are skipped here, so the first active child renderer becomes the
            // inner mesh.
            MeshRenderer[] childMeshRenderers = instantiatedNodeMesh.GetComponentsInChildrenWithoutParent<MeshRenderer>(false);
            MeshRenderer childMeshRenderer = null;
            if (childMeshRenderers.IsGreaterThanZero())
            {
                childMeshRenderer = childMeshRenderers.FirstElement();
            }
            instantiatedInnerMesh = childMeshRenderer?.gameObject;
            UpdateInnerMeshRotation();

            InstantiateNodeSelectionGlow(baseName, billboardPivotObj);

            CacheMeshRendererShaders(instantiatedNodeMesh);

            instantiatedNodeMesh.transform.localEulerAngles = preservedEulerAngles;
            instantiatedNodeMesh.transform.localScale = preservedLocalScale;
            if (!IsTypeNone)
            {
                // HomeBase nodes whose HomeBaseType is None get no raycast object and no collider
                // lookup.
                if (NodeType != OvermapNodeType.HomeBase || HomeBaseType != OvermapHomeBaseType.None)
                {
                    OvermapRaycastObject = instantiatedNodeMesh.AddComponentIfNoneExists<OvermapRaycastObject>();
                    if (OvermapRaycastObject != null && onRaycastHitColliderEvent != null && onRaycastHitColliderEvent.GetPersistentEventCount() > 0)
                    {
                        // The listener is removed before it is added, so repeated instantiation
                        // never registers it twice.
                        OvermapRaycastObject.OnRaycastHitColliderEvent.RemoveListener(SendRaycastHitEvent);
                        OvermapRaycastObject.OnRaycastHitColliderEvent.AddListener(SendRaycastHitEvent);
                    }
                    SphereCollider = instantiatedNodeMesh.GetComponent<SphereCollider>();
                    if (SphereCollider != null)
                    {
                        SphereCollider.isTrigger = true;
                    }
                }
            }

            billboardPivotObj.name = baseName + "Pivot";
            billboardPivotTransform = billboardPivotObj.transform;
            // No text is created when one is already cached, for example after the TextMeshPro
            // property found an existing child.
            if (!IsTypeNone && textMeshPro == null && nodeTextMeshPrefab != null)
            {
                string nodeTextName = baseName + "Text";
                textMeshPro = Instantiate(nodeTextMeshPrefab, billboardPivotObj.transform, false).GetComponent<TMPro.TextMeshPro>();
                textMeshPro.gameObject.name = nodeTextName;
                textMeshPro.color = textMeshColor;
                textMeshPro.transform.SetLocalEulerAngleY(0f);
                UpdateTextName();

                UpdateTextScale();
            }

            if (!IsTypeNone && NodeNewOutpostObject == null && nodeNewOutpostPrefab != null)
            {
                string nodeNewOutpostObjectName = baseName + "NewOutpostBanner";
                NodeNewOutpostObject = Instantiate(nodeNewOutpostPrefab, billboardPivotObj.transform, false);
                NodeNewOutpostObject.name = nodeNewOutpostObjectName;
                // This local shadows the textMeshPro field and only sets the banner's own text.
                TMPro.TextMeshPro textMeshPro = NodeNewOutpostObject.GetComponentInChildren<TMPro.TextMeshPro>(true);
                if (textMeshPro != null)
                {
                    textMeshPro?.SetText(NodeBannerText);
                }
                NodeNewOutpostObject.gameObject.SetActive(false);
            }
            if (!IsTypeNone && NodeNewAlertObject == null && nodeNewAlertPrefab != null)
            {
                string nodeNewOutpostObjectName = baseName + "NewAlert";
                NodeNewAlertObject = Instantiate(nodeNewAlertPrefab, billboardPivotObj.transform, false);
                NodeNewAlertObject.name = nodeNewOutpostObjectName;
                NodeNewAlertObject.gameObject.SetActive(false);
            }
            if (!IsTypeNone && NodeLockedObject == null && nodeLockedPrefab != null)
            {
                string nodeLockedObjectName = baseName + "Lock";
                NodeLockedObject = Instantiate(nodeLockedPrefab, billboardPivotObj.transform, false);
                NodeLockedObject.name = nodeLockedObjectName;
                NodeLockedObject.transform.ResetLocal();
                NodeLockedObject.transform.SetLocalEulerAngleY(180f);
                NodeLockedObject.gameObject.SetActive(false);
                MeshRenderer lockMeshRenderer = NodeLockedObject.GetComponent<MeshRenderer>();
                if (lockMeshRenderer != null)
                {
                    // The lock's material copy is tinted cyan and switched to the view's
                    // screen-space shader. OvermapView is dereferenced directly here, so a lock
                    // prefab needs an OvermapView on a parent.
                    Material matCopy = new Material(lockMeshRenderer.sharedMaterial.shader);
                    matCopy.CopyPropertiesFromMaterial(lockMeshRenderer.sharedMaterial);
                    matCopy.color = Color.cyan;
                    matCopy.shader = OvermapView.OvermapScreenspaceUIShader;
                    lockMeshRenderer.sharedMaterial = matCopy;
                }
            }
            if (!IsTypeNone && NodePopupMessageObject == null && nodePopupMessagePrefab != null)
            {
                string nodePopupMessageName = baseName + "PopupMessage";
                GameObject popupMessageGameObject = Instantiate(nodePopupMessagePrefab, billboardPivotObj.transform, false);
                if (popupMessageGameObject != null)
                {
                    NodePopupMessageObject = popupMessageGameObject.GetComponent<OvermapNodePopupMessage>();
                    if (NodePopupMessageObject != null)
                    {
                        NodePopupMessageObject.name = nodePopupMessageName;
                        // The popup is created hidden at 0.02 scale, with the inspector texts in
                        // both slots.
                        NodePopupMessageObject.transform.SetLocalScale(0.02f);
                        NodePopupMessageObject.gameObject.SetActive(false);
                        NodePopupMessageObject.PrimaryHeaderMessage = PopupMessageHeaderText;
                        NodePopupMessageObject.PrimaryBodyMessage = PopupMessageBodyText;
                        NodePopupMessageObject.SecondaryHeaderMessage = PopupMessageHeaderText;
                        NodePopupMessageObject.SecondaryBodyMessage = PopupMessageBodyText;
                    }
                }
            }
            if (!IsTypeNone && NodeBeaconObject == null && nodeBeaconPrefab != null)
            {
                string nodeBeaconObjectName = baseName + "Beacon";
                NodeBeaconObject = Instantiate(nodeBeaconPrefab, billboardPivotObj.transform, false);
                NodeBeaconObject.name = nodeBeaconObjectName;
                NodeBeaconObject.transform.ResetLocal();
                NodeBeaconObject.gameObject.SetActive(false);
            }

            // The selector is created even when overmapNodeSelector is already set. It starts at
            // the normal radius with its canvas group disabled.
            if (!IsTypeNone && nodeSelectorPrefab != null)
            {
                string nodeSelectorName = baseName + "Selector";
                overmapNodeSelector = Instantiate(nodeSelectorPrefab, billboardPivotObj.transform).GetComponent<OvermapNodeSelector>();
                overmapNodeSelector.gameObject.name = nodeSelectorName;
                overmapNodeSelector.RadialLayout.fDistance = normalSelectorCircleRadius;
                overmapNodeSelector.EnableCanvasGroup(false);
            }

            if (!IsTypeNone && nodeLineMarkerPrefab != null && IsConnectedToOtherNodes && NodeLineWorldPositions.IsGreaterThanZero())
            {
                int numLineMarkers = NodeLineWorldPositions.Count;
                for (int i = 0; i < numLineMarkers; i++)
                {
                    string nodeLineMarkerName = baseName + "Marker" + i;
                    overmapNodeLineMarker = Instantiate(nodeLineMarkerPrefab, billboardPivotObj.transform).GetComponent<Graphic>();
                    overmapNodeLineMarker.gameObject.name = nodeLineMarkerName;
                    overmapNodeLineMarker.transform.position = NodeLineWorldPositions[i];
                    // The world position is taken first, then local Z inside the pivot is
                    // flattened to 0.
                    overmapNodeLineMarker.transform.SetLocalPositionZ(0f);
                }
            }
        }
    }

    /// <summary>
    /// The glow starts disabled; EnableOvermapSelectionGlow turns it on.
    /// </summary>
    private void InstantiateNodeSelectionGlow(string baseName, GameObject pivotGameObject)
    {
        if (!IsTypeNone && nodeSelectionGlowPrefab != null)
        {
            string selectionGlowObjName = baseName + "Glow";
            overmapSelectionGlow = Instantiate(nodeSelectionGlowPrefab, pivotGameObject.transform).GetComponent<MeshRenderer>();
            overmapSelectionGlow.gameObject.name = selectionGlowObjName;
            overmapSelectionGlow.enabled = false;
        }
    }

    /// <summary>
    /// World euler angles are set here, not local ones. The icon is taken as the inner mesh's first
    /// child.
    /// </summary>
    private void UpdateInnerMeshRotation()
    {
        if (instantiatedInnerMesh != null)
        {
            if (innerMeshRotation != Vector3.zero)
            {
                instantiatedInnerMesh.transform.eulerAngles = innerMeshRotation;
            }
            if (iconMeshRotation != Vector3.zero && instantiatedInnerMesh.transform.childCount > 0)
            {
                instantiatedInnerMesh.transform.GetChild(0).eulerAngles = iconMeshRotation;
            }
        }
    }

    /// <summary>
    /// Restores the node's look with EnableOvermapNode and then destroys the mesh, text and pivot.
    /// Edit mode needs DestroyImmediate because Destroy is meant for play mode. The fields are not
    /// cleared. Once Unity has destroyed the objects they compare equal to null, so
    /// InstantiatePrefab can build again; after a deferred Destroy that happens only at the end of
    /// the frame.
    /// </summary>
    public void DestroyPrefab()
    {
        if (instantiatedNodeMesh != null)
        {
            EnableOvermapNode();

            if (Application.isEditor && !Application.isPlaying)
            {
                DestroyImmediate(instantiatedNodeMesh);
                if (textMeshPro != null && textMeshPro.gameObject != null)
                {
                    DestroyImmediate(textMeshPro.gameObject);
                }
                if (billboardPivotTransform != null && billboardPivotTransform.gameObject != null)
                {
                    DestroyImmediate(billboardPivotTransform.gameObject);
                }
            }
            else
            {
                Destroy(instantiatedNodeMesh);
                if (textMeshPro != null && textMeshPro.gameObject != null)
                {
                    Destroy(textMeshPro.gameObject);
                }
                if (billboardPivotTransform != null && billboardPivotTransform.gameObject != null)
                {
                    Destroy(billboardPivotTransform.gameObject);
                }
            }
        }
    }
    #endregion
    #region Bobbing Vertical Position

    public void StopBobbing()
    {
        nodeVerticalBobbingTRoutine.Stop();
    }

    /// <summary>
    /// Bobs the node around its current local Y. The down and up offsets are picked separately
    /// within ±0.02–0.15, and the duration within 2–4 seconds, all smoothed and played back and
    /// forth. Example: y = 1 with offsets -0.1 and 0.12 moves between 0.9 and 1.12. Calling this in
    /// mid-bob makes the current bobbed Y the new center.
    /// </summary>
    public void StartBobbing()
    {
        float initialYPosition = transform.localPosition.y;
        float randomNegativeOffset = UnityEngine.Random.Range(-0.15f, -0.02f);
        float randomPositiveOffset = UnityEngine.Random.Range(0.02f, 0.15f);
        float randomDuration = UnityEngine.Random.Range(2f, 4f);
        float randomDelay = UnityEngine.Random.Range(0.1f, 2f);
        var nodeVerticalBobbingTween = Tween.Value(
             randomNegativeOffset,
             randomPositiveOffset,
             tweenedFloat => 
             {
                 transform.SetLocalPositionY(initialYPosition + tweenedFloat); 
             },
             Mathf.Lerp,
             randomDuration
         );
         nodeVerticalBobbingTween.YoyoLoop(false);
         nodeVerticalBobbingTween.Ease(Curve.SmoothStep);
         // Restart replaces any running bobbing routine with the new tween.
         nodeVerticalBobbingTRoutine = nodeVerticalBobbingTRoutine.Restart(this, nodeVerticalBobbingTween);
    }

    #endregion
}
