/*
 * Tracks the build-selection phase and runs move, paste and replace on blocks chosen through
 * ConstructionManager. StartMove or StartPaste copies a block list and spawns a tinted placeholder
 * per block; Update then keeps those placeholders on the grid-aligned camera look-at point, turned
 * by quarter-turns about the saved pivot, until Paste or Move places real blocks there. Replace
 * works on a list SetReplaceList builds from the current selection. Paste, Move and Replace each
 * gather their changes into one UndoStack action, so one undo reverts the whole operation.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The phases of build-mode selection (select, menu, confirm, move, paste, choose, replace), the
/// copy/move preview that follows the build cursor, replace-by-type, and the session edit counters.
/// </summary>
public class SelectionStateManager : SingleMonoBehaviour<SelectionStateManager>
{
    public enum SelectPhase { select, menu, confirm, move, paste, choose, replace }

    [SerializeField] private Color previewColor = Color.cyan;

    public int undos, redos, pastes, clears, moves;
    public bool pcWandOn;
    public VoxelType lastUsedVoxel = VoxelType.invalid;
    public VoxelType replaceVoxel = VoxelType.invalid;
    public BuildToolSelectionAction selectAction;

    private SelectPhase phase = SelectPhase.select;
    /// <summary>
    /// UpdatePreviews, Paste and Move pair previews[i] with copied[i] by index.
    /// </summary>
    private readonly List<GameObject> copied = new List<GameObject>();
    private readonly List<GameObject> previews = new List<GameObject>();
    private readonly List<GameObject> replaceList = new List<GameObject>();
    private Vector3 pivot;
    /// <summary>
    /// Kept in 0..3 by RotatePastePreview.
    /// </summary>
    private int quarterTurns;

    public bool isPhaseSelect => phase == SelectPhase.select;
    public bool isPhaseMenu => phase == SelectPhase.menu;
    public bool isPhaseMove => phase == SelectPhase.move;
    public bool isPhasePaste => phase == SelectPhase.paste;
    public bool isPhaseChoose => phase == SelectPhase.choose;
    public bool isPhaseReplace => phase == SelectPhase.replace;
    public int ReplaceCount => replaceList.Count;

    public SelectPhase GetSelectPhase() => phase;

    public void SetPhaseSelect() => phase = SelectPhase.select;
    /// <summary>
    /// Leaving for the menu destroys the placeholders but keeps the copied list.
    /// </summary>
    public void SetPhaseMenu() { phase = SelectPhase.menu; ClearPreviews(); }
    /// <summary>
    /// Entering choose drops any earlier replace list and target type.
    /// </summary>
    public void SetPhaseChoose() { phase = SelectPhase.choose; replaceList.Clear(); replaceVoxel = VoxelType.invalid; }
    public void SetPhaseReplace() => phase = SelectPhase.replace;

    public void ResetToPhaseSelect()
    {
        ClearSelectionThings();
        phase = SelectPhase.select;
    }

    /// <summary>Confirmed: the selecting tool action runs on the selected blocks' colliders.</summary>
    public void ProcessSelection(bool confirmed)
    {
        if (confirmed && selectAction != null)
        {
            var colliders = new List<Collider>();
            // Gathers the colliders of each selected block and all its children.
            foreach (var b in ConstructionManager.SelectedBlockList) colliders.AddRange(b.GetComponentsInChildren<Collider>());
            selectAction.ProcessSelection(colliders.ToArray());
        }
        // The phase becomes menu whether or not the selection was confirmed.
        phase = SelectPhase.menu;
    }

    public List<GameObject> GetVoxelsInOverlap(Collider[] overlap)
    {
        var list = new List<GameObject>();
        if (overlap == null) return list;
        foreach (var c in overlap)
        {
            var vd = c.GetComponentInParent<VoxelData>();
            // Walks up from each collider to its VoxelData owner, so a block with several
            // colliders is listed once.
            if (vd != null && !list.Contains(vd.gameObject)) list.Add(vd.gameObject);
        }
        return list;
    }

    /// <summary>
    /// The pivot is the centre of the overlapped blocks, snapped to the grid.
    /// </summary>
    public Vector3 GetOverlapPivot(Collider[] overlap) => Grid.GetWorldPosAlignedToGrid(UGen.GetCenter(GetVoxelsInOverlap(overlap)));

    public void StartMove(Vector3 selectionPivot, List<GameObject> blocks) => Begin(SelectPhase.move, selectionPivot, blocks);
    public void StartPaste(Vector3 selectionPivot, List<GameObject> blocks) => Begin(SelectPhase.paste, selectionPivot, blocks);

    private void Begin(SelectPhase p, Vector3 selectionPivot, List<GameObject> blocks)
    {
        // Earlier placeholders are destroyed before new ones are made for this list.
        ClearPreviews();
        copied.Clear();
        copied.AddRange(blocks);
        pivot = selectionPivot;
        // Each new move or paste starts unrotated.
        quarterTurns = 0;
        foreach (var b in copied)
        {
            if (b == null) continue;
            var preview = ConstructionManager.CreatePlaceholderBlock(b.GetVoxelType(), previewColor, true);
            previews.Add(preview);
        }
        phase = p;
        // Places the placeholders at once instead of waiting for the next Update.
        UpdatePreviews();
    }

    private void Update()
    {
        if ((isPhaseMove || isPhasePaste) && previews.Count > 0) UpdatePreviews();
    }

    private Vector3 target => Grid.GetWorldPosAlignedToGrid(CameraManager.Data.targetLookAtPosition);
    private Quaternion turn => Quaternion.Euler(0f, 90f * quarterTurns, 0f);

    private void UpdatePreviews()
    {
        for (int i = 0; i < previews.Count && i < copied.Count; i++)
        {
            if (copied[i] == null || previews[i] == null) continue;
            var t = copied[i].transform;
            // Block at (5,0,3), pivot (4,0,3), one quarter turn, target (10,0,10): offset (1,0,0)
            // turned 90 degrees about Y is (0,0,-1), so the placeholder lands at (10,0,9).
            previews[i].transform.SetPositionAndRotation(target + turn * (t.position - pivot), turn * t.rotation);
        }
    }

    public void RotatePastePreview(int direction)
    {
        // Adding 4 keeps the sum non-negative before the modulo: 0 with direction -1 gives 3, not
        // -1.
        quarterTurns = (quarterTurns + direction + 4) % 4;
        UpdatePreviews();
    }

    /// <summary>Places copies of the copied blocks at the previews (one undo step).</summary>
    public void Paste()
    {
        // Placeholders are brought to the current target first so blocks land where the cursor is
        // now.
        UpdatePreviews();
        var action = new UndoStack.Action();
        for (int i = 0; i < previews.Count && i < copied.Count; i++)
        {
            if (copied[i] == null || previews[i] == null) continue;
            var type = copied[i].GetVoxelType();
            var p = previews[i].transform;
            // Spots CanPlace rejects are skipped, so an undo record is added only for blocks
            // actually spawned.
            if (!ConstructionManager.CanPlace(p.position, p.rotation, type, false, copied)) continue;
            action.AddBoxRecord(p.position, p.rotation, type, true);
            ConstructionManager.SpawnConstructionPrefab(p.position, p.rotation, type, LoginManager.ugid);
        }
        // Pushed once after the loop, so every placed block undoes together.
        UndoStack.PushUndo(action);
    }

    /// <summary>Moves the copied blocks to the previews: originals are removed, copies placed (one undo step).</summary>
    public void Move()
    {
        UpdatePreviews();
        var action = new UndoStack.Action();
        for (int i = 0; i < previews.Count && i < copied.Count; i++)
        {
            if (copied[i] == null || previews[i] == null) continue;
            var type = copied[i].GetVoxelType();
            var p = previews[i].transform;
            // The old block is recorded as removed and the new one as added, in the same order as
            // the calls below.
            action.AddBoxRecord(copied[i], false);
            action.AddBoxRecord(p.position, p.rotation, type, true);
            ConstructionManager.Remove(copied[i]);
            ConstructionManager.SpawnConstructionPrefab(p.position, p.rotation, type, LoginManager.ugid);
        }
        UndoStack.PushUndo(action);
        ConstructionManager.DeselectAll();
        // Unlike Paste, which keeps its placeholders for further pastes, Move deselects and drops
        // the copied blocks and placeholders.
        ClearCopied();
    }

    /// <summary>Picks every selected block of this type as the blocks to replace.</summary>
    public void SetReplaceList(VoxelType type)
    {
        replaceList.Clear();
        foreach (var b in ConstructionManager.SelectedBlockList)
            if (b.GetVoxelType() == type) replaceList.Add(b);
        SingleMonoBehaviour<BuildSelectionConfirm>.instance?.Refresh();
    }

    /// <summary>Swaps every block in the replace list for replaceVoxel, keeping position and rotation.</summary>
    public void Replace()
    {
        // Nothing happens until a target type has been chosen.
        if (replaceVoxel == VoxelType.invalid) return;
        var action = new UndoStack.Action();
        foreach (var b in replaceList)
        {
            if (b == null) continue;
            var t = b.transform;
            action.AddBoxRecord(b, false);
            action.AddBoxRecord(t.position, t.rotation, replaceVoxel, true);
            // Position and rotation are read before Remove so the new block takes the old one's
            // place.
            var (pos, rot) = (t.position, t.rotation);
            ConstructionManager.Remove(b);
            ConstructionManager.SpawnConstructionPrefab(pos, rot, replaceVoxel, LoginManager.ugid);
        }
        UndoStack.PushUndo(action);
        replaceList.Clear();
        // Cleared so the next replace starts from a fresh choice.
        replaceVoxel = VoxelType.invalid;
    }

    public void ClearCopied()
    {
        ClearPreviews();
        copied.Clear();
    }

    private void ClearPreviews()
    {
        // Placeholders already destroyed elsewhere are skipped before the list is emptied.
        foreach (var p in previews) if (p != null) Destroy(p);
        previews.Clear();
    }

    public void ClearSelectionThings()
    {
        ClearCopied();
        replaceList.Clear();
        replaceVoxel = VoxelType.invalid;
        ConstructionManager.DeselectAll();
    }
}
