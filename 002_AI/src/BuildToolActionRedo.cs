/*
 * On release, asks the undo stack to redo. Only when that succeeds does it count the redo and play
 * a sound at the button's position.
 */
using UnityEngine;

public class BuildToolActionRedo : BuildToolAction
{
  void Awake()
  {
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.redoAction = this;
  }

  public override void OnPointerUp()
  {
    if (UndoStack.Redo())
    {
      SingleMonoBehaviour<SelectionStateManager>.instance.redos++;
      DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("redo", transform.position);
    }
  }
}
