/*
 * One slice of the radial build menu, holding either a block (voxel metadata plus a block object)
 * or an action. Selecting it highlights the slice, plays a click, picks the block's voxel type and
 * switches construction to paint mode; deselecting undoes the highlight. Clicking a block slice
 * dismisses the palette, while action slices leave that to their own handlers.
 */
using UnityEngine;
using Photon.Pun;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(RadialMenuItem))]
public class BuildToolItem : MonoBehaviour
{
  public BuildToolItemComponents components;

  private GameObject m_block;
  private VoxelMetadata m_voxelMetadata;
  private BuildToolAction m_action;

  public GameObject block => m_block;
  public void SetBlock(GameObject _block)
  {
    m_block = _block;
  }

  public VoxelMetadata voxelMetadata => m_voxelMetadata;
  public void SetVoxelMetadata(VoxelMetadata _voxelMetadata)
  {
    m_voxelMetadata = _voxelMetadata;
  }

  public BuildToolAction action => m_action;
  public void SetAction(BuildToolAction _action)
  {
    m_action = _action;
  }

  public MobileBuildToolController buildToolController => SingleMonoBehaviour<MobileBuildToolController>.instance;
  private BuildToolDescriptionText description => buildToolController.components.description;
  public RadialMenuItem radial => GetComponent<RadialMenuItem>();
  /// <summary>
  /// Both parts must be set, so a slice can be a block, an action or neither.
  /// </summary>
  public bool isBlock => voxelMetadata != null && block != null;
  public bool isAction => action != null;

  public void OnSelect()
  {
    components.sliceFill.SetAlpha(buildToolController.sliceFillSelectAlpha);
    // In simulated VR the selected slice moves to local z −0.1, and OnDeselect returns it to 0.
    if (SingleMonoBehaviour<UIManager>.instance.simulateVR)
      transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.1f);

    MasterAudio.PlaySoundAndForget("click");
    UpdateDescription();
    ShowDescription();
    if (isBlock)
      SelectBlock();

    ConstructionManager.SetBuildState(ConstructionManager.BuildState.Paint);
    // The null-conditional skips the toggle when no mobile construction controller exists.
    SingleMonoBehaviour<MobileConstructionController>.instance?.SetToggle(0);
  }

  public void OnDeselect()
  {
    components.sliceFill.SetAlpha(buildToolController.sliceFillAlpha);
    if (SingleMonoBehaviour<UIManager>.instance.simulateVR)
      transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
    if (isBlock)
      DeselectBlock();
  }

  public void OnClick()
  {
    // Action slices return early, so the palette stays open for the action's own release handling.
    if (isAction)
      return;

    buildToolController.SetPaletteOpen(false);
    SingleMonoBehaviour<MobilePaletteToggle>.instance?.ForceToggle(false);
    ConstructionManager.SetJustDismissedPalette(true);
  }

  public void SelectBlock()
  {
    // A null metadata fails this check and logs an error instead of selecting.
    if (m_voxelMetadata)
    {
      ConstructionManager.SelectConstructionPrefab(m_voxelMetadata.voxelType);
    }
    else
    {
      Debug.LogError("Invalid call to select Block");
    }
  }

  public void DeselectBlock()
  {
  }

  public void UpdateDescription()
  {
  }

  public void ShowDescription()
  {
  }

  public void HideDescription()
  {
  }
}
