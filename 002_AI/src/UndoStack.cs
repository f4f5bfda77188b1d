/*
 * Records build edits as actions made of box add/remove and block move records, and replays them
 * backwards to undo or forwards to redo. PushUndo stores a new action and empties the redo stack.
 * Undo plays the newest action backwards and moves it to the redo stack, and Redo plays it
 * forwards and moves it back. Both collections are static, so every instance shares one history.
 * Blocks are found again by position in the current level rather than by reference, so replay
 * still works after a box has been destroyed and respawned.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Build-mode undo/redo. An Action is a list of records: boxes added or removed (type, position,
/// rotation) and blocks moved or rotated. Undo plays a record backwards, Redo forwards.
/// </summary>
public class UndoStack : SingleMonoBehaviour<UndoStack>
{
    /// <summary>
    /// Only the undo list is capped: when a push brings it to 65 actions, PushUndo drops the
    /// oldest.
    /// </summary>
    const int maxDepth = 64;

    /// <summary>
    /// This is a List rather than a Stack so the oldest entry can be dropped from the front.
    /// </summary>
    static readonly List<Action> undos = new List<Action>();
    static readonly Stack<Action> redos = new Stack<Action>();

    public class Action
    {
        struct Record
        {
            public bool isMove, added;
            public VoxelType type;
            public Vector3 position, newPosition;
            public Quaternion rotation, newRotation;
        }

        readonly List<Record> records = new List<Record>();

        /// <summary>Records a box that was placed (added) or is about to be removed.</summary>
        public void AddBoxRecord(GameObject box, bool added)
        {
            if (box == null) return;
            records.Add(new Record { added = added, type = box.GetVoxelType(), position = box.transform.position, rotation = box.transform.rotation });
        }

        public void AddBoxRecord(Vector3 position, Quaternion rotation, VoxelType type, bool added) =>
            records.Add(new Record { added = added, type = type, position = position, rotation = rotation });

        public void AddMoveRecord(Vector3 oldPosition, Quaternion oldRotation, Vector3 newPosition, Quaternion newRotation) =>
            records.Add(new Record { isMove = true, position = oldPosition, rotation = oldRotation, newPosition = newPosition, newRotation = newRotation });

        internal void Play(bool forward)
        {
            for (int i = 0; i < records.Count; i++)
            {
                // Backwards play walks the records from last to first, so an action with several
                // records is unwound in reverse order.
                var r = records[forward ? i : records.Count - 1 - i];
                // A move is undone by finding the block at its new position and putting it back,
                // and redone by finding it at its old position. For box records, added == forward
                // picks spawning, and the else branch deletes.
                if (r.isMove)
                {
                    var block = FindBlock(forward ? r.position : r.newPosition);
                    if (block != null)
                        block.transform.SetPositionAndRotation(forward ? r.newPosition : r.position, forward ? r.newRotation : r.rotation);
                }
                else if (r.added == forward)
                    ConstructionManager.SpawnUndoAddPrefab(r.position, r.rotation, r.type);
                else
                {
                    // This branch deletes: either an added box being undone, or a removed box
                    // being redone.
                    var block = FindBlock(r.position);
                    if (block != null) ConstructionManager.Remove(block);
                }
            }
        }
    }

    public class BoxAction : Action
    {
        public BoxAction(GameObject box, bool added) => AddBoxRecord(box, added);

        public BoxAction(GameObject[] boxes, bool added)
        {
            foreach (var b in boxes) AddBoxRecord(b, added);
        }

        /// <summary>A box of this type placed at position.</summary>
        public BoxAction(Vector3 position, Quaternion rotation, VoxelType type) => AddBoxRecord(position, rotation, type, true);
    }

    public class MoveAction : Action
    {
        public MoveAction(Vector3 oldPosition, Quaternion oldRotation, Vector3 newPosition, Quaternion newRotation) =>
            AddMoveRecord(oldPosition, oldRotation, newPosition, newRotation);
    }

    /// <summary>The level block whose position is within a few centimetres of position.</summary>
    static GameObject FindBlock(Vector3 position)
    {
        var level = ConstructionGameStateManager.level;
        if (level == null) return null;
        foreach (var vd in level.GetComponentsInChildren<VoxelData>())
            if ((vd.transform.position - position).sqrMagnitude < 0.01f) return vd.gameObject;
        return null;
    }

    public static void PushUndo(Action action)
    {
        if (action == null) return;
        undos.Add(action);
        // Example: with 64 actions stored, a push makes 65, and the oldest is removed.
        if (undos.Count > maxDepth) undos.RemoveAt(0);
        // A new edit invalidates anything that was undone, so the redo history is discarded.
        redos.Clear();
    }

    public static bool Undo()
    {
        if (undos.Count == 0) return false;
        var action = undos[undos.Count - 1];
        undos.RemoveAt(undos.Count - 1);
        action.Play(false);
        redos.Push(action);
        return true;
    }

    public static bool Redo()
    {
        if (redos.Count == 0) return false;
        var action = redos.Pop();
        action.Play(true);
        undos.Add(action);
        return true;
    }

    public void Clear()
    {
        undos.Clear();
        redos.Clear();
    }
}
