/*
 * Base for actions that work on a selected box region. Releasing the button enters select mode one
 * frame later, after the selection manager is told which action to run. Subclasses override
 * ProcessSelection and PasteTriggerDown, and a touch-pad press clears the copied voxels.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class BuildToolSelectionAction : BuildToolAction, ISelectionAction
{
  public virtual SelectionActionType type => SelectionActionType.none;

  public virtual void ProcessSelection(Collider[] overlap)
  {
  }

  public override void OnPointerUp()
  {
    base.OnPointerUp();
    StartCoroutine(StartSelect());
  }

  private IEnumerator StartSelect()
  {
    yield return null; //Don't allow selection on the same frame as a build. Never know where Unity might listen for that event.

    // Sets this action as the one the selection manager will run, then enters the select phase and
    // turns the wand on.
    SingleMonoBehaviour<SelectionStateManager>.instance.selectAction = this;
    SingleMonoBehaviour<SelectionStateManager>.instance.SetPhaseSelect();
    SingleMonoBehaviour<SelectionStateManager>.instance.pcWandOn = true;
    // The placeholder's voxel type is captured before the held prefab is set to invalid.
    SingleMonoBehaviour<SelectionStateManager>.instance.lastUsedVoxel = ConstructionManager.placeholderBlock.GetVoxelType();
    ConstructionManager.SelectConstructionPrefab(VoxelType.invalid);

    tool.Close();
  }

  public virtual void PasteTriggerDown()
  {
  }

  public virtual void PasteTouchPadDown()
  {
    SingleMonoBehaviour<SelectionStateManager>.instance.ClearCopied();
  }
}
