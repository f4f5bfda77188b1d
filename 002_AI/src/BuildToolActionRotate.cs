/*
 * On release, closes the tool, enters rotate mode and selects the invalid voxel type so no block
 * stays held. BuildToolController.Open turns rotate mode off again.
 */
using UnityEngine;

public class BuildToolActionRotate : BuildToolAction
{
  void Awake()
  {
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.rotateAction = this;
  }

  public override void OnPointerUp()
  {
    tool.Close();
    ConstructionManager.isInRotateMode = true;
    ConstructionManager.SelectConstructionPrefab(VoxelType.invalid);
  }
}
