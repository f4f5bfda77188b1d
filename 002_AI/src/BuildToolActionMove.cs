/*
 * The selection step matches the copy action exactly, sound included. Only the paste trigger
 * differs: it counts a move and calls Move on the selection manager instead of Paste.
 */
using UnityEngine;

public class BuildToolActionMove : BuildToolSelectionAction
{
  public override SelectionActionType type => SelectionActionType.move;

  void Awake()
  {
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.moveAction = this;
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
    // The voxels and pivot this acts on were handed over earlier by ProcessSelection through
    // StartPaste.
    SingleMonoBehaviour<SelectionStateManager>.instance.moves++;
    SingleMonoBehaviour<SelectionStateManager>.instance.Move();
  }
}
