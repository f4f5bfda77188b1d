/*
 * On a selection, plays a sound and hands the overlap's voxels and pivot to the selection manager
 * to start a paste. Each paste trigger then counts a paste and calls Paste, while the inherited
 * touch-pad handler drops the copied set.
 */
using UnityEngine;

public class BuildToolActionCopy : BuildToolSelectionAction
{
  public override SelectionActionType type => SelectionActionType.copy;
  void Awake()
  {
    // Registration is skipped when the controller singleton doesn't exist yet at the time of this
    // Awake.
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.copyAction = this;
  }

  public override void ProcessSelection(Collider[] overlap)
  {
    DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("copy");
    System.Collections.Generic.List<GameObject> toCopy = SingleMonoBehaviour<SelectionStateManager>.instance.GetVoxelsInOverlap(overlap);
    Vector3 pivot = SingleMonoBehaviour<SelectionStateManager>.instance.GetOverlapPivot(overlap);
    SingleMonoBehaviour<SelectionStateManager>.instance.StartPaste(pivot, toCopy);
  }

  public override void PasteTriggerDown()
  {
    SingleMonoBehaviour<SelectionStateManager>.instance.pastes++;
    SingleMonoBehaviour<SelectionStateManager>.instance.Paste();
  }
}
