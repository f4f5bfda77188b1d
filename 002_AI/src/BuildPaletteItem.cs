/*
 * Holds what one palette slot shows and stands for: the block object, its voxel metadata and its
 * build action, set through the setters and read back through the properties.
 */
using UnityEngine;

public class BuildPaletteItem : MonoBehaviour {
    [SerializeField] Transform blockParent;
    GameObject block;
    VoxelMetadata voxelMetadata;
    BuildToolAction action;
    public Transform BlockParent => blockParent;
    public GameObject Block => block;
    public VoxelMetadata VoxelMetaData => voxelMetadata;
    public BuildToolAction Action => action;

    /// <summary>
    /// Gives the shared material of the block's Renderer, or null if it has none; a block must
    /// already be set, or the lookup throws.
    /// </summary>
    public Material BlockMat => 
        block.GetComponent<Renderer>() == null
            ? null 
            : block.GetComponent<Renderer>().sharedMaterial;

    [SerializeField] GameObject _nuxObject;

    public void SetBlock(GameObject _block) { 
        block = _block; 
        // Passing false keeps the block's local transform, so it sits relative to blockParent
        // rather than at its old world position.
        block.transform.SetParent(blockParent, false);

        if (_nuxObject != null) {
            VoxelData data = _block.GetComponent<VoxelData>();
            _nuxObject.SetActive(
                data.voxelType == VoxelType.gizmoGunMount
            );

        }
    }
    public void SetVoxelMetadata(VoxelMetadata _voxelMetadata) {
        voxelMetadata = _voxelMetadata;
    }
    public void SetParent(Transform newParent) {
        blockParent = newParent;
    }
    public void SetAction(BuildToolAction _action) {
        action = _action;
    }
    public void SetBlockMat(Material _mat) {
        if (block.GetComponent<MeshRenderer>() != null) {
            block.GetComponent<MeshRenderer>().sharedMaterial = _mat;
        }
    }
}
