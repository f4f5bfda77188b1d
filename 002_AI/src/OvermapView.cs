/*
 * Finds the overmap's node components among this object's children, sorts them into categories,
 * and ties the connected commons nodes together with cyan line renderers that form a closed ring.
 * UpdateOvermapNodes is the hub: it rescans the children, rebuilds every category array and then
 * asks for the lines, and it runs whenever the children change, when nodes are enabled or
 * disabled, and after prefabs are created or destroyed. The typed lookup properties search only
 * those category arrays, so they return null until a scan has run. The Lines list holds the node
 * pairs that UpdateOvermapNodeLines later moves to follow the nodes' child transforms. Visitor
 * home base data arrives through two chained callbacks: a level record load, then a profile fetch.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;

using EvviNex;
using System.Runtime.ConstrainedExecution;
using UnityEngine.Assertions;


/// <summary>
/// A scene-wide single instance that owns the node categories, the ring lines and the visitor home
/// base label.
/// </summary>
public class OvermapView : SingleMonoBehaviour<OvermapView>
{
    #region Variables

    [SerializeField] private LineRenderer lineRendererPrefabToInstantiate = null;


    [SerializeField] private Shader overmapNodeDisabledShader = null;

    [SerializeField] private Shader overmapScreenspaceUIShader = null;


    [SerializeField] private Color overmapNodeDisabledColor = new Color();


    [SerializeField] private GameObject overmapNodesParent = null;


    [SerializeField] private GameObject overmapBackgroundParent = null;


    /// <summary>
    /// Serialized, but UpdateOvermapNodes replaces it with every OvermapNode under this object,
    /// including inactive ones.
    /// </summary>
    [SerializeField] private OvermapNode[] overmapNodes = null;


    /// <summary>
    /// Commons-type nodes whose OutpostType is None; these are the only nodes that
    /// CreateLinesBetweenNodes links into the ring.
    /// </summary>
    private OvermapNode[] overmapCommonsNodes = null;


    private OvermapNode[] overmapHomeBaseNodes = null;


    private OvermapNode[] overmapGameModeNodes = null;


    private OvermapNode[] overmapMiscNodes = null;


    /// <summary>
    /// Commons-type nodes that have an OutpostType other than None, split from the same scan as
    /// overmapCommonsNodes.
    /// </summary>
    private OvermapNode[] overmapOutpostNodes = null;


    /// <summary>
    /// Every LineRenderer under overmapNodesParent after the ring is built; while it is non-empty
    /// CreateLinesBetweenNodes returns at once, so CleanupOvermapNodeLines must null it before
    /// lines can be rebuilt.
    /// </summary>
    [SerializeField]
    [ReadOnly]
    private LineRenderer[] overmapNodeLines = null;


    /// <summary>
    /// One entry per ring segment, holding the renderer and its two end nodes; for three connected
    /// nodes A, B and C it holds A to B, B to C and C to A.
    /// </summary>
    List<OvermapLineNodes> Lines = null;


    /// <summary>
    /// Set only by InstantiateAllOvermapNodePrefabs, and only in a player build or in play mode, so
    /// an edit-mode instantiation leaves it unchanged.
    /// </summary>
    [HideInInspector]
    public bool IsInstantiated;


    public Shader OvermapNodeDisabledShader
    {
        get
        {
            return overmapNodeDisabledShader;
        }
    }

    public Shader OvermapScreenspaceUIShader
    {
        get
        {
            return overmapScreenspaceUIShader;
        }
    }

    public Color OvermapNodeDisabledColor
    {
        get
        {
            return overmapNodeDisabledColor;
        }
    }

    public OvermapNode[] OvermapCommonsNodes
	{
		get
		{
			return overmapCommonsNodes;
		}
	}

    public OvermapNode[] OvermapHomeBaseNodes
    {
        get
        {
            return overmapHomeBaseNodes;
        }
    }

    public OvermapNode[] OvermapGameModeNodes
    {
        get
        {
            return overmapGameModeNodes;
        }
    }

    public OvermapNode[] OvermapMiscNodes
    {
        get
        {
            return overmapMiscNodes;
        }
    }

    public OvermapNode[] OvermapOutpostNodes
    {
        get
        {
            return overmapOutpostNodes;
        }
    }

    /// <summary>
    /// Filters out null entries and keeps the outposts whose HasNewBanner is true, building a new
    /// array on each read.
    /// </summary>
    public OvermapNode[] OvermapNewOutpostNodes
    {
        get
        {
            return OvermapOutpostNodes.WhereNotNull().Where(node => node.HasNewBanner).ToArray();
        }
    }

    public LevelRecord LastHomeBaseVisited
    {
        get
        {
            return lastHomeBaseVisited;
        }
    }

    #endregion //Variables

    #region Unity Methods

    /// <summary>
    /// Unity calls this when the direct child list of this transform changes, so adding or removing
    /// a node re-sorts the categories.
    /// </summary>
    protected void OnTransformChildrenChanged()
    {        
        UpdateOvermapNodes();
    }

    #endregion //UnityMethods

    #region Helper Methods


    public OvermapNode HomeBaseNode
    {
        get
        {
            return GetOvermapHomeBaseNodeByValue((int)OvermapHomeBaseType.PersonalHomeBase);
        }
    }

    public OvermapNode BackgroundNode
    {
        get
        {
            return GetOvermapMiscNodeByValue((int)OvermapMiscType.Background);
        }
    }

    public OvermapNode OverlayNode
    {
        get
        {
            return GetOvermapMiscNodeByValue((int)OvermapMiscType.Overlay);
        }
    }

    public OvermapNode PlaygroundNode
    {
        get
        {
            return GetOvermapGameModesNodeByValue((int)OvermapGameModeType.Playground);
        }
    }

    public OvermapNode BattleNode
    {
        get
        {
            return GetOvermapGameModesNodeByValue((int)OvermapGameModeType.Battle);
        }
    }

    public OvermapNode QuickPlayNode
    {
        get
        {
            return GetOvermapGameModesNodeByValue((int)OvermapGameModeType.QuickPlay);
        }
    }

    public OvermapNode HomeBaseVisitorNode
    {
        get
        {
            return GetOvermapHomeBaseNodeByValue((int)OvermapHomeBaseType.VisitorHomeBase);
        }
    }

    public OvermapNode HomeBaseFriendNode
    {
        get
        {
            return GetOvermapHomeBaseNodeByValue((int)OvermapHomeBaseType.FriendHomeBase);
        }
    }

    public OvermapNode PvPNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.PVP_1);
        }
    }

    public OvermapNode CommonsNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Commons);
        }
    }

    public OvermapNode DiscoveryNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Discovery);
        }
    }

    public OvermapNode MovementNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Movement);
        }
    }

    public OvermapNode BuildNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Build);
        }
    }

    public OvermapNode SelfieNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Selfie);
        }
    }

    public OvermapNode ToyboxNode
    {
        get
        {
            return GetOvermapOutpostNodeByValue((int)OvermapOutpostType.Toybox);
        }
    }

    /// <summary>
    /// Returns null rather than an empty array when overmapNodes is null or empty;
    /// UpdateOvermapNodes passes these results on into the category arrays.
    /// </summary>
    public OvermapNode[] GetOvermapNodesByType(OvermapNodeType type)
    {
        if(overmapNodes.IsGreaterThanZero())
        {
            return overmapNodes.Where(o => o.NodeType == type).ToArray();
        }

        return null;
    }

    /// <summary>
    /// Matches the enum value stored on each home base node against the given integer and returns
    /// the first match from FirstElement; it returns null when the category array has not been
    /// built or is empty.
    /// </summary>
    public OvermapNode GetOvermapHomeBaseNodeByValue(int value)
	{
		if(OvermapHomeBaseNodes.IsGreaterThanZero())
		{
			return OvermapHomeBaseNodes.Where(o => (int)o.HomeBaseType == value).FirstElement();
		}

		return null;
	}

    /// <summary>
    /// Casts the enum to its integer value and uses the integer lookup, so both overloads return
    /// the same node.
    /// </summary>
    public OvermapNode GetOvermapHomeBaseNodeByValue(OvermapHomeBaseType value)
    {
        int val = (int)value;
        return GetOvermapHomeBaseNodeByValue(val);
    }

    /// <summary>
    /// Searches only the outpost category, so a commons node whose OutpostType is None is never
    /// found here.
    /// </summary>
    public OvermapNode GetOvermapOutpostNodeByValue(int value)
    {
        if(OvermapOutpostNodes.IsGreaterThanZero())
        {
            return OvermapOutpostNodes.Where(o => (int)o.OutpostType == value).FirstElement();
        }

        return null;
    }

    public OvermapNode GetOvermapOutpostNodeByValue(OvermapOutpostType value)
    {
        int val = (int)value;
        return GetOvermapOutpostNodeByValue(val);
    }

    public OvermapNode GetOvermapGameModesNodeByValue(int value)
    {
        if(OvermapGameModeNodes.IsGreaterThanZero())
        {
            return OvermapGameModeNodes.Where(o => (int)o.GameModeType == value).FirstElement();
        }

        return null;
    }

    public OvermapNode GetOvermapGameModesNodeByValue(OvermapGameModeType value)
    {
        int val = (int)value;
        return GetOvermapGameModesNodeByValue(val);
    }

    public OvermapNode GetOvermapMiscNodeByValue(int value)
    {
        if(OvermapMiscNodes.IsGreaterThanZero())
        {
            return OvermapMiscNodes.Where(o => (int)o.MiscType == value).FirstElement();
        }

        return null;
    }

    public OvermapNode GetOvermapMiscNodeByValue(OvermapMiscType value)
    {
        int val = (int)value;
        return GetOvermapMiscNodeByValue(val);
    }

    /// <summary>
    /// Each call ends in a full rescan of the children before every node is switched on or off.
    /// </summary>
    public void EnableView(bool enabled)
    {
        EnableOvermapNodes(enabled);
    }

    #endregion //Helper Methods

    #region Coroutines

    private void EnableOvermapNodes(bool enabled)
    {
        if(enabled)
        {
            EnableAllOvermapNodes();
        }
        else
        {
            DisableAllOvermapNodes();
        }
    }

    /// <summary>
    /// The visitor node is filled in only when the current personal space is not owned by this
    /// player; the name then arrives asynchronously through OnLoadHomeBaseComplete and
    /// UpdateHomeBaseVisitorNodeData.
    /// </summary>
    public void EnableHomeBaseVisitorNode(bool enabled)
    {
        if(enabled)
        {
            if (NetworkManager.isPersonalDaldatec && !NetworkManager.isPersonalDaldatecOwner)
            {
                SaveLoadManager.GetCurrentPersonalDaldatec(OnLoadHomeBaseComplete);
            }
            else
            {
                // In any other case the visitor label is cleared, and in the player's own personal
                // space the personal home base is recorded as the last selected node instead.
                DisableHomeBaseVisitorNode();

                if (NetworkManager.isPersonalDaldatec)
                {
                    PersistantSingletonMonobehaviour<OvermapManager>.instance?.UpdateLastNodeSelected(OvermapNodeType.HomeBase, (int)OvermapHomeBaseType.PersonalHomeBase);
                }
            }
        }
        else
        {
            DisableHomeBaseVisitorNode();
        }
    }

    /// <summary>
    /// Turns off raycasting and the inner mesh on the friend node and empties its label; the
    /// null-conditional calls let this run when the node is absent.
    /// </summary>
    public void EnableHomeBaseFriendNode(bool enabled)
    {
        HomeBaseFriendNode?.EnableRaycasting(false);
        HomeBaseFriendNode?.EnableOvermapInnerMesh(false);
        HomeBaseFriendNode?.TextMeshPro?.SetText("");
    }

    private void DisableHomeBaseVisitorNode()
    {
        HomeBaseVisitorNode?.EnableRaycasting(false);
        HomeBaseVisitorNode?.EnableOvermapInnerMesh(false);
        HomeBaseVisitorNode?.TextMeshPro?.SetText("");
    }

    /// <summary>
    /// The record is stored even when it is null; in that case no profile is fetched and the
    /// visitor node keeps whatever state it had.
    /// </summary>
    private void OnLoadHomeBaseComplete(LevelRecord levelRecord)
    {
        SetLastHomeBaseVisited(levelRecord);

        if(levelRecord != null)
        {
            ProfileData.Get(levelRecord.owner, UpdateHomeBaseVisitorNodeData);
        }
    }

    /// <summary>
    /// A null profile still shows the visitor node, with an empty label, and still records the
    /// visitor home base as the last selected node.
    /// </summary>
    private void UpdateHomeBaseVisitorNodeData(ProfileData profileData)
    {
        string username = "";

        if(profileData != null)
        {
            username = profileData.name;
        }        

        HomeBaseVisitorNode?.EnableOvermapInnerMesh(true);
        HomeBaseVisitorNode?.TextMeshPro.SetText(username);
        HomeBaseVisitorNode?.EnableRaycasting(true);

        PersistantSingletonMonobehaviour<OvermapManager>.instance?.UpdateLastNodeSelected(OvermapNodeType.HomeBase, (int)OvermapHomeBaseType.VisitorHomeBase);
    }

    /// <summary>
    /// Set from the loaded level record; readable through LastHomeBaseVisited.
    /// </summary>
    private LevelRecord lastHomeBaseVisited;    
    public void SetLastHomeBaseVisited(LevelRecord levelRecord)
    {
        lastHomeBaseVisited = levelRecord;
    }

    public void UnlockAllCommonsNodes()
    {
        OvermapCommonsNodes.ForEach(node => { node.UnlockOvermapNode(); });
    }
    public void LockAllCommonsNodes()
    {
        OvermapCommonsNodes.ForEach(node => { node.LockOvermapNode(); });
    }

    public void UnlockAllNodes()
    {
        overmapNodes.ForEach(node => { node.UnlockOvermapNode(); });
    }

    /// <summary>
    /// Besides locking, each node's selection glow is switched off, which UnlockAllNodes does not
    /// switch back on.
    /// </summary>
    public void LockAllNodes()
    {
        overmapNodes.ForEach(node => {
            node.LockOvermapNode();
            node.EnableOvermapSelectionGlow(false);
        });
    }

    /// <summary>
    /// Iterates only outposts that currently have HasNewBanner set, so banners on other outposts
    /// are not touched.
    /// </summary>
    public void HideAllNewOutpostBanners()
    {
        OvermapNewOutpostNodes?.ForEach( node => {
            if(node != null)
            {
                node?.EnableOvermapNewOutpostBanner(false);
            }     
        });
    }

    /// <summary>
    /// Because the source array keeps only nodes with HasNewBanner true, every node visited here
    /// gets its banner turned on.
    /// </summary>
    public void ShowAllNewOutpostBanners()
    {
        OvermapNewOutpostNodes?.ForEach( node => {
            if(node != null)
            {
                node?.EnableOvermapNewOutpostBanner(node.HasNewBanner);
            }     
        });
    }

    public void HideAllNewAlerts()
    {
        overmapNodes?.ForEach( node => {
            if(node != null)
            {
                node?.EnableOvermapNewAlert(false);
            }     
        });
    }

    /// <summary>
    /// Each node's alert is shown only if its own HasNewAlert flag is set, so the call can also
    /// hide alerts.
    /// </summary>
    public void ShowAllNewAlerts()
    {
        overmapNodes?.ForEach( node => {
            if(node != null)
            {
                node?.EnableOvermapNewAlert(node.HasNewAlert);
            }     
        });
    }

    public void HideAllPopupMessages()
    {
        overmapNodes.ForEach( node => {
            if(node != null)
            {
                node.EnableOvermapPopupMessage(false);
            }     
        });
    }

    public void HideAllBeacons()
    {
        overmapNodes.ForEach( node => {
            if(node != null)
            {
                node.EnableOvermapBeaconObject(false);
            }     
        });
    }

    /// <summary>
    /// Unlike the private EnableAllOvermapNodes, this skips null entries and does not rescan the
    /// children first.
    /// </summary>
    public void EnableAllNodes()
    {
        overmapNodes.ForEach( node => {
            if(node != null)
            {
                node.EnableOvermapNode();
            }     
        });
    }

    public void DisableAllNodes()
    {
        overmapNodes.ForEach( node => {
            if(node != null)
            {
                node.DisableOvermapNode();
            }     
        });
    }

    /// <summary>
    /// Destroys only the LineRenderer components, not their GameObjects; DestroyImmediate is used
    /// in edit mode because Unity's deferred Destroy is meant for play mode.
    /// </summary>
    private void CleanupOvermapNodeLines()
    {
        if(overmapNodeLines.IsGreaterThanZero())
        {
            int count = overmapNodeLines.Length;
            for(int i = 0; i < count; ++i)
            {
                if(overmapNodeLines[i] != null)
                {
                    if(Application.isEditor && !Application.isPlaying)
                    {
                        DestroyImmediate(overmapNodeLines[i]);
                    }
                    else
                    {
                        Destroy(overmapNodeLines[i]);
                    }
                }
            }
        }

        // Clearing the array is what lets the next CreateLinesBetweenNodes rebuild the ring.
        overmapNodeLines = null;
    }

    [Button("Instantiate All Overmap Node Prefabs")]
    public void InstantiateAllOvermapNodePrefabs()
    {
        if(!Application.isEditor || Application.isPlaying)
        {
            IsInstantiated = true;
        }
        

        overmapNodes.ForEach( node => {
            node.InstantiatePrefab();
        });

        UpdateOvermapNodes();

        EnableHomeBaseVisitorNode(false);
        EnableHomeBaseFriendNode(false);

        // CreateLinesBetweenNodes has already read NodeLineWorldPositions as they stood before
        // this step; UpdateOvermapNodeLines later moves the endpoints to the recorded transforms.
        InitializeOvermapNodesLineTransforms();

        if(Application.isEditor && !Application.isPlaying)
        {
            //When editing in edit mode, this is just for visualization purposes in the editor
            OvermapCamera overmapCamera = GetComponentInChildren<OvermapCamera>(true);
            // Only cameras carrying a CameraManager are made orthographic at the OvermapManager's
            // editor size, but every child camera has its local transform reset.
            Camera[] cameras = overmapCamera.GetComponentsInChildren<Camera>(true);
            if(cameras.IsGreaterThanZero())
            {
                cameras.ForEach( c => {
                    if(c.GetComponent<CameraManager>() != null)
                    {
                        c.orthographic = true;
                        c.orthographicSize = GetComponentInParent<OvermapManager>().EditorCameraSize;
                    }

                    c.transform.ResetLocal();
                });
            }
        }
    }

    [Button("Destroy All Overmap Node Prefabs")]
    public void DestroyAllOvermapNodePrefabs()
    {
        EnableAllOvermapNodes();

        overmapNodes.ForEach( node => {
            
            node.DestroyPrefab();
        });

        UpdateOvermapNodes();

        CleanupOvermapNodeLines();

        if(Application.isEditor && !Application.isPlaying)
        {
            //When editing in edit mode, this is just for visualization purposes in the editor

            Transform[] transforms = GetComponentsInChildren<Transform>(true);
            transforms.ForEach( tr => {
                if(tr != null)
                {
                    LineRenderer line = tr.GetComponent<LineRenderer>();
                    if(line != null)
                    {
                        DestroyImmediate(line);
                    }
                    
                    if(tr.gameObject != null && tr.gameObject.name.Contains("Pivot"))
                    {
                        DestroyImmediate(tr.gameObject);
                    }
                }
            });
        }
    }

    [Button("Disable All Overmap Nodes")]
    private void DisableAllOvermapNodes()
    {
        UpdateOvermapNodes();

        overmapNodes.ForEach( node => {
            node.DisableOvermapNode();
        });
    }

    [Button("Enable All Overmap Nodes")]
    private void EnableAllOvermapNodes()
    {
        UpdateOvermapNodes();

        overmapNodes.ForEach( node => {
            node.EnableOvermapNode();
        });
    }

    [Button("Update Overmap Nodes")]
    public void UpdateOvermapNodes()
    {
        overmapNodes = GetComponentsInChildren<OvermapNode>(true);
        overmapHomeBaseNodes = GetOvermapNodesByType(OvermapNodeType.HomeBase);
        OvermapNode[] tempCommonsNodes = GetOvermapNodesByType(OvermapNodeType.Commons);
        overmapCommonsNodes = tempCommonsNodes.Where(node => node.OutpostType == OvermapOutpostType.None).ToArray();
        overmapOutpostNodes = tempCommonsNodes.Where(node => node.OutpostType != OvermapOutpostType.None).ToArray();
        overmapGameModeNodes = GetOvermapNodesByType(OvermapNodeType.GameMode);
        overmapMiscNodes = GetOvermapNodesByType(OvermapNodeType.None);

        CreateLinesBetweenNodes();
    }

    [Button("Update Overmap Nodes Line Positions")]
    public void InitializeOvermapNodesLineTransforms()
    {
        overmapNodes.ForEach( node => {
            if(node != null && node.NodeLineTransforms.IsGreaterThanZero())
            {
                node.NodeLineWorldPositions = new List<Vector3>();
                int count = node.transform.childCount;
                for(int i = 0; i < count; ++i)
                {
                    if(i >= 2)
                    {
                        break;
                    }

                    Vector3 childPos = node.transform.GetChild(i).position;
                    childPos.z = 0;

                    // Inserting at the front leaves the list as [child 1, child 0]: index 0
                    // belongs to Node1Transform and index 1 to Node0Transform, which is the
                    // pairing OvermapLineNodes relies on.
                    node.NodeLineWorldPositions.Insert(0, childPos);

                    if(i == 0)
                    {
                        Transform child = node.transform.GetChild(i);
                        child.SetZPosition(0);
                        node.Node0Transform = child;
                    }
                    else
                    {
                        Transform child = node.transform.GetChild(i);
                        child.SetZPosition(0);
                        node.Node1Transform = child;
                    }
                    
                }
            }
        });
    }

    [Button("Toggle Overmap Selection Glow")]
    public void ToggleSelectionGlow()
    {
        overmapNodes.ForEach( node => {
            node.ToggleSelectionGlow();
        });
    }

    public void CreateLinesBetweenNodes()
    {
        if(overmapNodeLines.IsGreaterThanZero())
        {
            return;
        }

        OvermapNode currentNode = null;
        OvermapNode firstNode = null;
        LineRenderer nodeLineRenderer = null;

        Lines = new List<OvermapLineNodes>();
        OvermapLineNodes lineNode = new OvermapLineNodes();
        int counter = 0;
        // Nulls and unconnected nodes are left out of this count as well as out of the loop, so a
        // gap in the array does not break the ring.
        int connectedCount = OvermapCommonsNodes.Count(n => n != null && n.IsConnectedToOtherNodes);
        OvermapCommonsNodes.ForEach(node => {
            if(node != null && node.IsConnectedToOtherNodes)
            {
                if(currentNode == null)
                {
                    currentNode = node;
                    firstNode = node;

                }

                // From the second connected node on, this completes the previous node's segment:
                // its end point takes index 1 of this node's positions, and the finished pair is
                // copied into Lines.
                if(nodeLineRenderer != null)
                {
                    if(node.NodeLineWorldPositions.IsGreaterThanZero()) 
                    {
                        Vector3 posOne = node.NodeLineWorldPositions[1];
                        nodeLineRenderer.SetPosition(1, node.NodeLineWorldPositions[1]);
                    }

                    lineNode.Node1 = node;
                    Lines.Add(lineNode);
                }

                // Always true once the first connected node is seen, so every connected node gets
                // a renderer, reused if it already has one, and starts a fresh pair with itself as
                // Node0.
                if(currentNode != null)
                {
                    nodeLineRenderer = node.gameObject.AddComponentIfNoneExists<LineRenderer>();
                    
                    if(node.NodeLineWorldPositions.IsGreaterThanZero()) 
                    {
                        Vector3 posZero = node.NodeLineWorldPositions[0];
                        nodeLineRenderer.SetPosition(0, node.NodeLineWorldPositions[0]);
                    }
                    
                    nodeLineRenderer.startColor = EvviNex.ColorEx.cyan;
                    nodeLineRenderer.endColor = EvviNex.ColorEx.cyan;
                    nodeLineRenderer.startWidth = 0.025f;
                    nodeLineRenderer.endWidth = 0.025f;
                    nodeLineRenderer.DisableLightingAndReflections();

                    lineNode = new OvermapLineNodes();
                    lineNode.Line = nodeLineRenderer;
                    lineNode.Node0 = node;

                    if(node.LineMaterial != null)
                    {
                        nodeLineRenderer.sharedMaterial = node.LineMaterial;
                    }
                }

                // The counter only advances for non-null connected nodes. The ring closes when
                // that count reaches the number of connected commons nodes minus one.
                if(counter == connectedCount - 1 && nodeLineRenderer != null)
                {
                    // Closing example with three connected nodes: at counter 2 the third node's
                    // new renderer ends at the first node. With a single connected node the
                    // segment starts and ends at that node, and with none the test never matches.
                    if(firstNode.NodeLineWorldPositions.IsGreaterThanZero())
                    {                        
                        Vector3 posNode1 = firstNode.NodeLineWorldPositions[1];
                        nodeLineRenderer.SetPosition(1, firstNode.NodeLineWorldPositions[1]);
                    }

                    lineNode.Node1 = firstNode;
                    Lines.Add(lineNode);
                }

                ++counter;
            }
        });

        // Gathers every LineRenderer under the nodes parent, not only those made here, and a
        // non-empty result blocks later rebuilds.
        overmapNodeLines = overmapNodesParent.GetComponentsInChildren<LineRenderer>();
    }

    /// <summary>
    /// Moves every ring segment to follow its nodes' child transforms; it has no effect until
    /// CreateLinesBetweenNodes has filled Lines.
    /// </summary>
    public void UpdateOvermapNodeLines()
    {
        if(Lines.IsGreaterThanZero())
        {
            Lines.ForEach(l => {
                l.UpdateOvermapLineNodes();
            });
        }
    }

    #endregion //Coroutines
}

/// <summary>
/// A value type: the copy stored in Lines is separate from the local used while building, but its
/// fields refer to the same renderer and nodes.
/// </summary>
public struct OvermapLineNodes
{
    public LineRenderer Line;
    public OvermapNode Node0;
    public OvermapNode Node1;

    /// <summary>
    /// Each end is refreshed from a live transform and written back into the node's position list
    /// before the renderer is set; a missing node or empty list leaves that end where it was.
    /// </summary>
    public void UpdateOvermapLineNodes()
    {
        if(Line != null)
        {
            if(Node0 != null)
            {
                if(Node0.NodeLineWorldPositions.IsGreaterThanZero()) 
                {
                    Vector3 posZero = Node0.NodeLineWorldPositions[0];
                    if(Node0.Node1Transform != null)
                    {
                        // Index 0 holds the child 1 position from
                        // InitializeOvermapNodesLineTransforms, so it is refreshed from
                        // Node1Transform.
                        Node0.NodeLineWorldPositions[0] = Node0.Node1Transform.position;
                    }

                    Line.SetPosition(0, Node0.NodeLineWorldPositions[0]);
                }
            }
            
            if(Node1 != null)
            {
                if(Node1.NodeLineWorldPositions.IsGreaterThanZero()) 
                {
                    Vector3 posOne = Node1.NodeLineWorldPositions[1];
                    if(Node1.Node0Transform != null)
                    {
                        // Index 1 holds the child 0 position, so the end node is refreshed from
                        // Node0Transform; unlike the stored values, these live positions keep
                        // their z.
                        Node1.NodeLineWorldPositions[1] = Node1.Node0Transform.position;
                    }

                    Line.SetPosition(1, Node1.NodeLineWorldPositions[1]);
                }
            }
        }
    }
}
