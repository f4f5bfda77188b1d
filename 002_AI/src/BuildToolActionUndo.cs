/*
 * The undo counter and the sound happen only when UndoStack.Undo returns true, so a press that
 * undoes nothing is silent.
 */
using UnityEngine;

public class BuildToolActionUndo : BuildToolAction
{
  void Awake()
  {
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.undoAction = this;
  }

  public override void OnPointerUp()
  {
    if (UndoStack.Undo())
    {
      SingleMonoBehaviour<SelectionStateManager>.instance.undos++;
      DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("undo", transform.position);
    }
  }
}
