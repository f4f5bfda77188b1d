/*
 * Deletes every box in a selection overlap as one undoable step and counts the clear. On Awake it
 * registers itself with the mobile build tool controller when that singleton exists.
 */
using UnityEngine;

public class BuildToolActionClear : BuildToolSelectionAction
{
  public override SelectionActionType type => SelectionActionType.clear;

  void Awake()
  {
    if (SingleMonoBehaviour<MobileBuildToolController>.instance != null)
      SingleMonoBehaviour<MobileBuildToolController>.instance.clearAction = this;
  }

  public override void ProcessSelection(Collider[] overlap)
  {
    SingleMonoBehaviour<SelectionStateManager>.instance.clears++;
    UndoStack.Action action = new UndoStack.Action();
    // Each box is recorded before it is removed, and the whole overlap goes into one undo entry.
    // An empty overlap still counts a clear and pushes an empty entry.
    foreach (Collider collider in overlap)
    {
      action.AddBoxRecord(collider.gameObject, false);
      ConstructionManager.Remove(collider.gameObject);
    }
    UndoStack.PushUndo(action);
  }
}
